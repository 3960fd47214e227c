/*
 * Loads the switchboard settings from swconfig.xml in application data into a flat name-to-string
 * table, writes that table back when it has changed, and turns a few entries into ready objects:
 * an LDAP config, three XML lists and a number-only-dial flag. ReadFromXmlDoc fills the table
 * through SetValue and only then derives those objects, so values set later through SetValue are
 * stored but not re-derived; ConfigNoSoapList is the exception, updating both the list and its
 * stored entry. Password entries stay plain text in memory and are DPAPI-protected in the file.
 * RegexDepartment applies an optional pattern that splits a name into a user name and a
 * department.
 */
using System;
using System.Xml;
using System.Text;

using pelvovo.util;
using pelvovo.ldap;

namespace pelvovo.pbx
{
	internal class Configuration
	{
		internal ILdapConfig ldapConfig;
		internal bool numberOnlyDial;
		ConfigXmlList pbxNoSoapList = null;
		ConfigXmlList pbxPrivacyList = null;
		ConfigXmlList pbxLowerCacheList = null;

		/// <summary>
		/// Holds every setting as a string keyed by element name; 40 is only the initial capacity.
		/// </summary>
		internal System.Collections.Hashtable config = new System.Collections.Hashtable( 40 );
		/// <summary>
		/// Set whenever SetValue changes the table; WriteToXmlDoc does nothing while it is false.
		/// </summary>
		bool dirty = false;

		/// <summary>
		/// Extra entropy for DPAPI; changing it makes passwords already saved unreadable, and
		/// Decrypt then yields null.
		/// </summary>
		const string applicationEntropy = "application loaded";

		/// <summary>
		/// Settings of the regex-department element: the pattern, which name field feeds it
		/// (source), and which fields receive the extracted name (target1, target2).
		/// </summary>
		public class RegexDepartment
		{
			public string regex;
			public string source;
			public string target1;
			public string target2;

			public void SetRegexFromXmlNode( XmlNode regexDepartmentNode )
			{
				if( regexDepartmentNode != null )
				{
					var sourceAttr = regexDepartmentNode.Attributes[ "source" ];
					var target1Attr = regexDepartmentNode.Attributes[ "target1" ];
					var target2Attr = regexDepartmentNode.Attributes[ "target2" ];

					SetRegexPattern( regexDepartmentNode.InnerXml );
					source = ( sourceAttr != null ? sourceAttr.Value : null );
					target1 = ( target1Attr != null ? target1Attr.Value : null );
					target2 = ( target2Attr != null ? target2Attr.Value : null );
				}
			}

			/// <summary>
			/// Parses by member name, so "DisplayName" gives DisplayName; null, a misspelled or an
			/// unknown name lands in the catch and gives Unknown.
			/// </summary>
			private AttributeType StringToAttributeType( string target )
			{
				try
				{
					return (AttributeType) Enum.Parse( typeof( AttributeType ), target );
				}
				catch
				{
					return AttributeType.Unknown;
				}
			}

			/// <summary>
			/// An Unknown target leaves both ref values untouched.
			/// </summary>
			private void ApplyTargetAttributeType( AttributeType targetAttributeType, string val, ref string outName, ref string outDisplay )
			{
				switch( targetAttributeType )
				{
					case AttributeType.LongName:
						outName = val;
						break;

					case AttributeType.DisplayName:
						outDisplay = val;
						break;
				}
			}

			private string GetSourceAttributeType( AttributeType sourceAttributeType, string inputName, string inputDisplay )
			{
				switch( sourceAttributeType )
				{
					case AttributeType.LongName:
						return inputName;

					case AttributeType.DisplayName:
						return inputDisplay;

					default:
						return null;
				}
			}

			/// <summary>
			/// Example: source "DisplayName", target1 "LongName", target2 unset; inputDisplay is
			/// matched, the ${NAME} value goes to outName only, outDisplay keeps its value, and the
			/// ${DEPARTMENT} value is returned. Null comes back with no out changes when there is
			/// no pattern, the source value is empty, or the match fails or leaves NAME empty.
			/// </summary>
			public string UserGetDepartmentByRegex( string inputName, string inputDisplay, ref string outName, ref string outDisplay )
			{
				if( regex == null )
					return null;

				var sourceType = StringToAttributeType( source );
				var sourceValue = GetSourceAttributeType( sourceType, inputName, inputDisplay );
				var targetAttrType1 = StringToAttributeType( target1 );
				var targetAttrType2 = StringToAttributeType( target2 );

				if( string.IsNullOrEmpty( sourceValue ) )
					return null;

				var outUserName = new RegexBackrefWrapper( "${NAME}" );
				var outUserDpt = new RegexBackrefWrapper( "${DEPARTMENT}" ); ;

				if( Util.Regex( sourceValue, regex, true, outUserName, outUserDpt ) && !string.IsNullOrEmpty( outUserName.Value ) )
				{
					ApplyTargetAttributeType( targetAttrType1, outUserName.Value, ref outName, ref outDisplay );
					ApplyTargetAttributeType( targetAttrType2, outUserName.Value, ref outName, ref outDisplay );
					return outUserDpt.Value;
				}

				return null;
			}

			/// <summary>
			/// InnerXml keeps &amp;lt; and &amp;gt; escaped and keeps CDATA markers, so they are
			/// undone here to get the raw pattern; null or empty input is stored as it is.
			/// </summary>
			private void SetRegexPattern( string _regex )
			{
				if( !string.IsNullOrEmpty( _regex ) )
				{
					regex = _regex.Replace( "&lt;", "<" );
					regex = regex.Replace( "&gt;", ">" );
					regex = regex.Replace( "<![CDATA[", "" );
					regex = regex.Replace( "]]>", "" );
				}
				else
				{
					regex = _regex;
				}
			}

			public enum AttributeType
			{
				Unknown = 0,
				LongName = 1,
				DisplayName = 2
			};
		};

		public RegexDepartment regexDepartment = null;

		public Configuration()
		{
		}

		/// <summary>
		/// True only when nr-only-dial was read as true and the number is non-empty.
		/// </summary>
		internal bool ShallNumberOnlyDial( string number )
		{
			return
				( numberOnlyDial && !String.IsNullOrEmpty( number ) );
		}

		internal void ReadFromXmlDoc()
		{
			XmlDocument doc = UtilFileIO.ReadFromApplicationData( "swconfig.xml" );

			// The tracer receives the file text as read, with passwords still in their protected
			// form.
			Tracer.configForTrace = doc.InnerXml;

			foreach( XmlNode ch1 in doc.ChildNodes )
			{
				// Nodes named "xml", such as the declaration, are skipped; of the rest only a
				// switchboard element is walked, and inside it only config children.
				if( ( ch1.NodeType != XmlNodeType.XmlDeclaration &&
					ch1.NodeType != XmlNodeType.Element ) || !( ch1.Name.Equals( "xml" ) ) )
				{
					if( ch1.NodeType == XmlNodeType.Element && ch1.Name.Equals( "switchboard" ) )
					{
						foreach( XmlNode ch2 in ch1.ChildNodes )
						{
							if( ch2.NodeType == XmlNodeType.Element && ch2.Name.Equals( "config" ) )
							{
								foreach( XmlNode ch3 in ch2.ChildNodes )
								{
									string val = null;
									// A value attribute takes precedence over element content.
									XmlAttribute valAttr = ch3.Attributes != null ? ch3.Attributes[ "value" ] : null;
									if( valAttr != null )
										val = valAttr.Value;
									else if( ch3.InnerText != null && ch3.InnerText.Length > 0 )
									{
										// These two names, compared case-insensitively, keep their
										// inner markup because their content is nested XML; other
										// elements use plain text.
										if( 0 == string.Compare( "message-templates", ch3.Name, true ) ||
											0 == string.Compare( "regex", ch3.Name, true ) )
										{
											val = ch3.InnerXml;
										}
										else
										{
											val = ch3.InnerText;
										}
									}
									else if( ch3.InnerXml != null )
										val = ch3.InnerXml;

									if( "password".Equals( ch3.Name ) || "pw-config".Equals( ch3.Name ) )
									{
										// Text that cannot be base64-decoded or unprotected comes
										// back null, so the entry is left out of the table.
										val = Decrypt( val );
									}
									else if( "regex".Equals( ch3.Name ) )
									{
										// The department pattern is taken from a regex-department
										// child; the whole regex element is still stored as a
										// setting below.
										var regexDeptNode = ch3.SelectSingleNode( "./regex-department" );
										if( regexDeptNode != null )
										{
											if( regexDepartment == null )
												regexDepartment = new RegexDepartment();

											regexDepartment.SetRegexFromXmlNode( regexDeptNode );
										}
									}

									// Names beginning with # are dropped by SetValue.
									SetValue( ch3.Name, val );
								}
							}
						}
					}
				}
			}

			{ //convert values
				string serializedList = GetValue( "query" ) as string;
				if( serializedList != null )
					ldapConfig = ILdapUtil.ConfigFromXml( serializedList );
				else
					ldapConfig = null;

				serializedList = GetValue( "nosoap" ) as string;
				if( serializedList != null )
				{
					pbxNoSoapList = new ConfigXmlList();
					pbxNoSoapList.FromXml( "nosoap", serializedList );
				}
				else
					pbxNoSoapList = null;

				serializedList = GetValue( "privacy" ) as string;
				if( serializedList != null )
				{
					pbxPrivacyList = new ConfigXmlList();
					pbxPrivacyList.FromXml( "privacy", serializedList );
				}
				else
					pbxPrivacyList = null;

				serializedList = GetValue( "lower-cache" ) as string;
				if( serializedList != null )
				{
					pbxLowerCacheList = new ConfigXmlList();
					pbxLowerCacheList.FromXml( "lower-cache", serializedList );
				}
				else
					pbxLowerCacheList = null;

				serializedList = GetValue( "nr-only-dial" ) as string;
				// Boolean.Parse accepts only true or false in any case and throws on other text.
				numberOnlyDial = ( serializedList != null ) ? Boolean.Parse( serializedList ) : false;


				// The SetValue calls above marked the table dirty; clearing it keeps an unchanged,
				// freshly loaded file from being rewritten.
				dirty = false;
			}
		}

		internal void WriteToXmlDoc()
		{
			if( !dirty ) return;
			XmlDocument doc = new XmlDocument();

			XmlDeclaration decl = doc.CreateXmlDeclaration( "1.0", "UTF-8", null );
			XmlNode root = doc.CreateNode( XmlNodeType.Element, "switchboard", null );
			XmlNode root1 = doc.CreateNode( XmlNodeType.Element, "config", null );

			doc.AppendChild( decl );
			doc.AppendChild( root );
			root.AppendChild( root1 );

			// Entries are written in Hashtable order, not in the order the file had.
			foreach( System.Collections.DictionaryEntry e in config )
			{
				string text = (string) e.Value;
				XmlNode node = doc.CreateNode( XmlNodeType.Element, (string) e.Key, null );

				if( "password".Equals( (string) e.Key ) || "pw-config".Equals( (string) e.Key ) )
				{
					text = Encrypt( (string) e.Value );
				}

				// Values wrapped in angle brackets, such as the serialized lists, are inserted as
				// child markup; anything else is escaped as text.
				if( text.Length >= 1 && '<' == text[ 0 ] && '>' == text[ text.Length - 1 ] )
					node.InnerXml = text;
				else
					node.InnerText = text;

				root1.AppendChild( node );
			}

			UtilFileIO.WriteToApplicationData( "swconfig.xml", doc );
			doc.RemoveAll();
			dirty = false;
		}

		/// <summary>
		/// Example: the table holds "5" for n; SetValue(n, 5) compares int 5 with string "5", finds
		/// them unequal both ways, and rewrites the entry, setting dirty. A null or empty value
		/// removes an existing key and adds nothing.
		/// </summary>
		internal void SetValue( string name, object val )
		{
			if( name.StartsWith( "#" ) ) return;

			if( config.Contains( name ) )
			{
				object old = config[ name ];
				if( ( null != val && val.Equals( old ) ) || ( null != old && old.Equals( val ) ) )
					return;
				config.Remove( name );
				dirty = true;
			}

			string valname = ( null != val ) ? val.ToString() : null;

			if( valname != null && valname.Length > 0 )
			{
				config.Add( name, val.ToString() );
				dirty = true;
			}
		}

		internal object GetValue( string name )
		{
			// A missing key gives null, as the Hashtable indexer does.
			object o = config[ name ];
			return o;
		}

		/// <summary>
		/// This and the other two list searches return false while their list is not configured.
		/// </summary>
		internal bool SearchPbxNoSoapList( string node, string attr, string value )
		{

			return ( pbxNoSoapList != null ) && pbxNoSoapList.SearchNode( node, attr, value );
		}

		/// <summary>
		/// Creates an empty no-SOAP list on first use. When AddNode or RemoveNode reports a change,
		/// the list is serialized back under nosoap, marking the table dirty for the next
		/// WriteToXmlDoc; the return value is that report.
		/// </summary>
		internal bool ConfigNoSoapList( string pbxName, bool noSoap )
		{
			bool r = false;
			if( pbxNoSoapList == null )
			{
				pbxNoSoapList = new ConfigXmlList();
				pbxNoSoapList.FromXml( "nosoap", "" );
			}
			if( !noSoap )
				r = pbxNoSoapList.RemoveNode( "pbx", "name", pbxName );
			else
				r = pbxNoSoapList.AddNode( "pbx", "name", pbxName );

			if( r )
			{
				string serializedList = pbxNoSoapList.ToXmlString();
				SetValue( "nosoap", serializedList );
			}
			return r;
		}

		internal bool SearchPbxPrivacyList( string node, string attr, string value )
		{
			return ( pbxPrivacyList != null ) && pbxPrivacyList.SearchNode( node, attr, value );
		}

		internal bool SearchLowerCacheList( string node, string attr, string value )
		{
			return ( pbxLowerCacheList != null ) && pbxLowerCacheList.SearchNode( node, attr, value );

		}

		/// <summary>
		/// Protects with DPAPI for the current Windows user plus the fixed entropy, so only the
		/// same user can unprotect it; base64 makes the bytes storable as XML text.
		/// </summary>
		private string Encrypt( string plaintext )
		{
			byte[] data = Encoding.UTF8.GetBytes( plaintext );
			byte[] entropy = Encoding.UTF8.GetBytes( applicationEntropy );

			byte[] encrypted = System.Security.Cryptography.ProtectedData.Protect( data, entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser );
			return Convert.ToBase64String( encrypted );
		}

		private string Decrypt( string base64Ciphertext )
		{
			try
			{
				byte[] data = Convert.FromBase64String( base64Ciphertext );
				byte[] entropy = Encoding.UTF8.GetBytes( applicationEntropy );

				byte[] decrypted = System.Security.Cryptography.ProtectedData.Unprotect( data, entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser );
				return Encoding.UTF8.GetString( decrypted );
			}
			catch
			{
				return null;
			}
		}
	}
}
