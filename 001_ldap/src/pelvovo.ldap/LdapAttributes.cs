/*
 * Maps the enumerated attribute types to semantic categories once, at construction, and answers
 * name-to-type and type-to-semantic lookups. The constructor walks every value of ILdapAttribute
 * and puts only the values listed in its switch into a Hashtable. Callers first turn a configured
 * attribute name into a type with GetAttributeTypeByName, then pass that type to
 * GetAttributeSemanticByType. Both lookups fall back to UNKNOWN instead of throwing.
 */
using System;
using System.Collections;

namespace pelvovo.ldap
{
    public class LdapAttributePool : ILdapAttributePool
    {
        public LdapAttributePool()
        {
            foreach (ILdapAttribute type in Enum.GetValues(typeof(ILdapAttribute)))
            {
                switch (type)
                {
                    case ILdapAttribute.telephoneNumber:
                    case ILdapAttribute.mobile:
                    case ILdapAttribute.homePhone:
                    case ILdapAttribute.facsimileTelephoneNumber:
                    case ILdapAttribute.otherTelephoneNumber:
                    case ILdapAttribute.otherTelephone:
                    case ILdapAttribute.otherMobile:
                    case ILdapAttribute.otherHomePhone:
                    case ILdapAttribute.e164:

                        semanticByType.Add(type, ILdapAttributeSemantic.Number);
                        break;
                    case ILdapAttribute.info:
                    case ILdapAttribute.description:
                    case ILdapAttribute.roomNumber:
                    case ILdapAttribute.h323:

                        semanticByType.Add(type, ILdapAttributeSemantic.Info);
                        break;
                    case ILdapAttribute.l:
                    case ILdapAttribute.city:
                    case ILdapAttribute.st:
                    case ILdapAttribute.streetAddress:
                    case ILdapAttribute.street:
                    case ILdapAttribute.postalCode:
                    case ILdapAttribute.c:
                    case ILdapAttribute.country:
                    case ILdapAttribute.department:

                        semanticByType.Add(type, ILdapAttributeSemantic.Address);
                        break;
                    // The privateAddress* names and the shorter private* names both fall into
                    // PrivateAddress.
                    case ILdapAttribute.privateAddressPostalCode:
                    case ILdapAttribute.privateAddressStreet:
                    case ILdapAttribute.privateAddressCity:
                    case ILdapAttribute.privateAddressCountry:

                    case ILdapAttribute.privatePostalCode:
                    case ILdapAttribute.privateStreet:
                    case ILdapAttribute.privateCity:
                    case ILdapAttribute.privateCountry:

                        semanticByType.Add(type, ILdapAttributeSemantic.PrivateAddress);
                        break;
                    case ILdapAttribute.mail:
                    case ILdapAttribute.email:
                    case ILdapAttribute.url:

                        semanticByType.Add(type, ILdapAttributeSemantic.Web);
                        break;
                    case ILdapAttribute.searchContact:
                    case ILdapAttribute.searchNumber:
                    case ILdapAttribute.searchIndividual:

                        semanticByType.Add(type, ILdapAttributeSemantic.Meta);
                        break;
                    // MetaAsOneEqualityTerm makes LdapConfig's full-text search send the whole
                    // input as one equality term on the first name attribute, instead of splitting
                    // it into words.
                    case ILdapAttribute.metaSearchText:
                    case ILdapAttribute.metaSearchNumber:

                        semanticByType.Add(type, ILdapAttributeSemantic.MetaAsOneEqualityTerm);
                        break;
                    // Types not listed get no table entry, so GetAttributeSemanticByType reports
                    // UNKNOWN for them.
                    default:
                        break;
                }
            }
        }

        public ILdapAttribute GetAttributeTypeByName(string attr)
        {
            try
            {
                // Parsing ignores case, so "Mail" and "MAIL" both give mail. A name the
                // enumeration lacks, an empty string or null makes Enum.Parse throw, and the catch
                // turns that into UNKNOWN.
                return (ILdapAttribute)Enum.Parse(typeof(ILdapAttribute), attr, true);
            }
            catch
            {
                return ILdapAttribute.UNKNOWN;
            }
        }

        public ILdapAttributeSemantic GetAttributeSemanticByType(ILdapAttribute attrType)
        {
            try
            {
                // Contains guards the indexer, because a Hashtable returns null for a missing key
                // and unboxing that null would throw. The empty catch sends any other failure to
                // the UNKNOWN result below.
                if (semanticByType.Contains(attrType))
                    return (ILdapAttributeSemantic)semanticByType[attrType];
            }
            catch
            {
            }
            return ILdapAttributeSemantic.UNKNOWN;
        }

        /// <summary>
        /// Keys are ILdapAttribute values and values are boxed ILdapAttributeSemantic values. Only
        /// the constructor fills it, but it is internal, so other code in the assembly can also
        /// reach it.
        /// </summary>
        internal Hashtable semanticByType = new Hashtable(30);
    }
}
