/*
 * Holds the editable LDAP filter terms as a bindable list and fills their values from a filter
 * preview string. FilterTerms.Set rebuilds one FilterTermEntry per configured attribute name when
 * it gets a different array. It then clears every value and copies values out of the preview by
 * position. Each entry looks up its attribute type in the LDAP configuration's attribute pool when
 * it is created, and raises PropertyChanged on every property set, so bound views refresh as Set
 * and ClearValues run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using pelvovo.util;

namespace switchboard
{
    public class FilterTermEntry : System.ComponentModel.INotifyPropertyChanged
    {        
        private string _attrName;
        private pelvovo.ldap.ILdapAttribute _attrType;
        private string _attrValue;

        /// <summary>
        /// The attribute type is looked up once here by name; it is not refreshed if AttrName is
        /// changed later.
        /// </summary>
        public FilterTermEntry(string _attrName, string _attrValue, pelvovo.ldap.ILdapConfig ldapConfig)
        {            
            this.AttrName = _attrName;
            this.AttrType = ldapConfig.attrPool.GetAttributeTypeByName(_attrName);
            this.AttrValue = _attrValue;
        }

        #region Properties        
        public string AttrName
        {
            get { return _attrName; }
            set { _attrName = value; NotifyPropertyChanged("AttrName"); }
        }

        public pelvovo.ldap.ILdapAttribute AttrType
        {
            get { return _attrType; }
            set { _attrType = value; NotifyPropertyChanged("AttrType"); }
        }

        public string AttrValue
        {
            get { return _attrValue; }
            set { _attrValue = value; NotifyPropertyChanged("AttrValue"); }
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        #endregion        
        #endregion
    }

    public class FilterTerms : System.Collections.ObjectModel.ObservableCollection<FilterTermEntry>
    {
        private string[] configTerms;

        public FilterTerms()
        {            
        }

        internal void Set(string[] configTerms, string curPreview, char separator, pelvovo.ldap.ILdapConfig ldapConfig)
        {
            if (configTerms == null || curPreview == null) return;
            // Array Equals compares references, so only a different array instance rebuilds the
            // entries. Passing the same instance keeps the existing entries and only refills their
            // values.
            if (this.configTerms == null || !this.configTerms.Equals(configTerms))
            {
                this.configTerms = configTerms;
                this.Clear();
                foreach (string part in this.configTerms)
                {
                    FilterTermEntry param = new FilterTermEntry(part, null, ldapConfig);
                    this.Add(param);
                }
            }
            if (this.configTerms != null && this.configTerms.Length > 0)
            {
                // Values are reset first, so entries with no matching preview term end up null
                // instead of keeping an earlier value.
                ClearValues();                
                // A zero separator means the preview is a single term, and the whole string goes
                // into the first entry without parsing.
                if (separator == (char)0)
                {
                    this[0].AttrValue = curPreview;                        
                }
                else
                {
                    // for each term of the preview fill the corresponding term filter
                    if (curPreview != null)
                    {
                        string[] previewTerms = curPreview.Split(new char[] { separator });
                        int i = 0;
                        foreach(string buf in previewTerms)
                        {                            
                            // Turns the escaped asterisk sequence back into a literal star, so the
                            // field shows a wildcard.
                            string term = buf.Replace("\\2a", "*");
                            string[] termParts = term.Split(new char[] { '=' }); // in case the value contains an "="-char                            
                            // Values are matched by position, not by the attribute name before the
                            // '='. A piece without '=' is skipped but still uses up its slot, so
                            // later pieces stay aligned.
                            if (termParts.Length >= 2)
                            {
                                if (termParts.Length > 2)
                                {
                                    // Rejoins everything after the first '=': for "cn=a=b" the
                                    // parts are cn, a and b, and the value becomes "a=b".
                                    for (int j = 2; j < termParts.Length; j++)
                                    {
                                        termParts[1] += "=" + termParts[j];                                        
                                    }
                                }
                                // Preview pieces beyond the number of configured entries are
                                // ignored.
                                if (i >= Count) {
                                    break;
                                }
                                this[i].AttrValue = termParts[1];
                            }
                            i++;
                        }
                    }
                }
            }
        }

        internal void ClearValues()
        {
            foreach(FilterTermEntry param in this)
            {
                param.AttrValue = null;
            }
        }        
    }
}
