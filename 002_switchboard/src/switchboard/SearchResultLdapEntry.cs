/*
 * Collects what is shown of one LDAP entry: display text, name parts, detail fields and numbers.
 * Values arrive one at a time through ProcessAttribute, and SortNumberEntries then orders the
 * numbers. The left and right buttons step through the numbers cyclically, raising PropertyChanged
 * for SelectedNumber. The second constructor runs this whole sequence for the first object of an
 * LDAP response.
 */
using System.Collections.Generic;
using System.ComponentModel;
using pelvovo.ldap;

namespace switchboard
{
    /// <summary>
    /// A number of an LDAP entry, with the attribute it came from.
    /// </summary>
    public class SearchResultLdapNumber
    {
        public ILdapAttribute Attribute { get; private set; }
        public string Number { get; private set; }

        public SearchResultLdapNumber(ILdapAttribute attribute, string number)
        {
            Attribute = attribute;
            Number = number;
        }
    }

    /// <summary>
    /// An LDAP entry: a result of the LDAP search, or the caller's entry found by the reverse lookup of a call.
    /// </summary>
    public class SearchResultLdapEntry : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string givenName;
        public string sn;

        private readonly List<SearchResultLdapNumber> numbers = new List<SearchResultLdapNumber>();
        private int selectedNumberIndex;

        public string Display { get; set; }
        public string DisplayShort { get; set; }
        public int ListIndex { get; set; }
        public string Detail_department { get; set; }
        public string Detail_mail { get; set; }
        public string Detail_url { get; set; }

        public SearchResultLdapEntry(string display, int listIndex)
        {
            Display = display;
            ListIndex = listIndex;
        }

        /// <summary>
        /// The first entry of an LDAP response (the PBX wrapper's reverse lookup), shown as info.
        /// </summary>
        public SearchResultLdapEntry(string info, object ldap, object ldapConfig, object ldapContext)
            : this(info, 0)
        {
            ILdap _ldap = ldap as ILdap;
            ILdapConfig config = ldapConfig as ILdapConfig;
            // A missing argument, or a response with no object, leaves an entry that shows only
            // info and has no numbers. Only the first object is read.
            if (_ldap == null || config == null || ldapContext == null || !_ldap.GetNextObject(ldapContext)) return;

            string attrName;
            string attrValue;
            while (_ldap.GetNextAttribute(ldapContext, out attrName, out attrValue))
            {
                ILdapAttribute attrType = config.attrPool.GetAttributeTypeByName(attrName);
                ProcessAttribute(attrType, config.attrPool.GetAttributeSemanticByType(attrType), attrValue);
            }
            // Example: givenName "Ada" and sn "Lee" give "Ada Lee"; if either is missing, the
            // short text is the full Display.
            DisplayShort = (sn != null && givenName != null) ? givenName + " " + sn : Display;
            SortNumberEntries(config);
        }

        public SearchResultLdapNumber SelectedNumber
        {
            // Null while there are no numbers. The index stays inside the list because
            // SelectNumber is called only with 0 or a wrapped index.
            get { return numbers.Count > 0 ? numbers[selectedNumberIndex] : null; }
        }

        public void ProcessAttribute(ILdapAttribute attrType, ILdapAttributeSemantic semantic, string value)
        {
            if (string.IsNullOrEmpty(value)) return;

            // A value with the Number semantic goes only to the numbers list, whatever its
            // attribute type, and empty values are dropped. A repeated attribute overwrites the
            // earlier value, and mail and email share one field.
            if (semantic == ILdapAttributeSemantic.Number)
            {
                numbers.Add(new SearchResultLdapNumber(attrType, value));
                return;
            }
            switch (attrType)
            {
                case ILdapAttribute.givenName: givenName = value; break;
                case ILdapAttribute.sn: sn = value; break;
                case ILdapAttribute.mail:
                case ILdapAttribute.email: Detail_mail = value; break;
                case ILdapAttribute.url: Detail_url = value; break;
                case ILdapAttribute.department: Detail_department = value; break;
            }
        }

        // numbers in the order of the configured number attributes; the first is selected
        public void SortNumberEntries(ILdapConfig ldapConfig)
        {
            // With no configured attributes every number counts as unlisted, and the order stays
            // unchanged.
            List<ILdapAttribute> order = new List<ILdapAttribute>(ldapConfig.numberAttrsType ?? new ILdapAttribute[0]);
            List<SearchResultLdapNumber> sorted = new List<SearchResultLdapNumber>();
            foreach (ILdapAttribute attr in order)
            {
                // FindAll keeps the found order, so the sort is stable. With configured order [X,
                // Y] and numbers Y1, Z1, X1, Y2, the result is X1, Y1, Y2, Z1, with numbers of
                // unlisted attributes last.
                sorted.AddRange(numbers.FindAll(n => n.Attribute == attr));
            }
            sorted.AddRange(numbers.FindAll(n => !order.Contains(n.Attribute)));
            numbers.Clear();
            numbers.AddRange(sorted);
            SelectNumber(0);
        }

        // the previous number
        public void LNumButtonClick()
        {
            // Adding Count before the modulo avoids a negative index: from 0 with three numbers,
            // (0 + 3 - 1) % 3 = 2, the last number.
            if (numbers.Count > 0) SelectNumber((selectedNumberIndex + numbers.Count - 1) % numbers.Count);
        }

        // the next number
        public void RNumButtonClick()
        {
            // Wraps from the last number to the first.
            if (numbers.Count > 0) SelectNumber((selectedNumberIndex + 1) % numbers.Count);
        }

        private void SelectNumber(int index)
        {
            selectedNumberIndex = index;
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SelectedNumber"));
        }
    }
}
