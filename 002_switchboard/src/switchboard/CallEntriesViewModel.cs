/*
 * Backs a call list: it holds the CallEntries collection, the selection, and the list's overall
 * and six column widths, and saves and restores those widths and the column order as a named
 * guistate element in an XML document. Calls raises PropertyChanged, while SelectedItem and the
 * widths are dependency properties holding strings. Helper methods look up entries by conference
 * id, collapse an entry's visibility to hide it, and renumber ListIndex after a removal. The
 * constructor keeps the main window as ISwitchboardApp only when it is a Window1, and here that
 * reference is used only to log errors while reading persistence data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// Change notification comes from two mechanisms: Calls raises PropertyChanged, while
    /// SelectedItem and the width properties are dependency properties registered on this type.
    /// </summary>
    public class CallEntriesViewModel : DependencyObject, INotifyPropertyChanged
    {
        CallEntries _calls;
        IList _selectedItems;
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null when no main window exists at construction or it is not exactly a Window1;
        /// ReadPersistenceInfo checks for null before logging.
        /// </summary>
        protected ISwitchboardApp swApp;

        /// <summary>
        /// Tracks the column order of the list registered as "CallList"; it is created after
        /// SetDefaultPersistenceInfo in the constructor, so the null check there skips the reset on
        /// that first call.
        /// </summary>
        internal GridViewColumnOrderContext listViewCallsColumnContext;


        public CallEntries Calls
        {
            get
            {
                return _calls;
            }
            set
            {
                // Raising "Calls" lets bindings switch to a newly assigned collection instance.
                _calls = value;
                NotifyPropertyChanged("Calls");
            }
        }


        /// <summary>
        /// Typed as object with default metadata, so it starts null and accepts any item.
        /// </summary>
        static public readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object),
            typeof(CallEntriesViewModel), new UIPropertyMetadata());

        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }

            set
            {
                 SetValue(SelectedItemProperty, value);
            }
        }




        /// <summary>
        /// Widths are stored as strings; SetDefaultPersistenceInfo puts "NaN" here and numeric text
        /// in the columns, and ReadPersistenceInfo assigns whatever Util.ReadAttribute_Double
        /// returns.
        /// </summary>
        static public readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(string), typeof(CallEntriesViewModel), new UIPropertyMetadata());

        public string Width
        {
            get
            {
                return (string)GetValue(WidthProperty);
            }
            set
            {
                SetValue(WidthProperty, value);
            }
        }


        static public readonly DependencyProperty WidthCol1Property =
            DependencyProperty.Register("WidthCol1", typeof(string), typeof(CallEntriesViewModel), new UIPropertyMetadata());

        public string WidthCol1
        {
            get
            {
                return (string)GetValue(WidthCol1Property);
            }
            set
            {
                SetValue(WidthCol1Property, value);
            }
        }

        static public readonly DependencyProperty WidthCol2Property =
            DependencyProperty.Register("WidthCol2", typeof(string), typeof(CallEntriesViewModel), new UIPropertyMetadata());

        public string WidthCol2
        {
            get
            {
                return (string)GetValue(WidthCol2Property);
            }
            set
            {
                SetValue(WidthCol2Property, value);
            }
        }


        static public readonly DependencyProperty WidthCol3Property =
            DependencyProperty.Register("WidthCol3", typeof(string), typeof(CallEntriesViewModel), new UIPropertyMetadata());

        public string WidthCol3
        {
            get
            {
                return (string)GetValue(WidthCol3Property);
            }
            set
            {
                SetValue(WidthCol3Property, value);
            }
        }


        static public readonly DependencyProperty WidthCol4Property =
            DependencyProperty.Register("WidthCol4", typeof(string), typeof(CallEntriesViewModel), new UIPropertyMetadata());

        public string WidthCol4
        {
            get
            {
                return (string)GetValue(WidthCol4Property);
            }
            set
            {
                SetValue(WidthCol4Property, value);
            }
        }


        static public readonly DependencyProperty WidthCol5Property =
            DependencyProperty.Register("WidthCol5", typeof(string), typeof(CallEntriesViewModel), new UIPropertyMetadata());

        public string WidthCol5
        {
            get
            {
                return (string)GetValue(WidthCol5Property);
            }
            set
            {
                SetValue(WidthCol5Property, value);
            }
        }


        static public readonly DependencyProperty WidthCol6Property =
            DependencyProperty.Register("WidthCol6", typeof(string), typeof(CallEntriesViewModel), new UIPropertyMetadata());

        public string WidthCol6
        {
            get
            {
                return (string)GetValue(WidthCol6Property);
            }
            set
            {
                SetValue(WidthCol6Property, value);
            }
        }


        /// <summary>
        /// A plain property with no notification and no dependency property behind it; it holds
        /// whatever list a caller assigns and starts null.
        /// </summary>
        public IList SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                _selectedItems = value;
            }
        }

        public CallEntriesViewModel()
        {
            // The type comparison is exact, so a window derived from Window1 also leaves swApp
            // null.
            if ((Application.Current.MainWindow != null) && (Application.Current.MainWindow.GetType() == typeof(Window1)))
            {
                swApp = (ISwitchboardApp)Application.Current.MainWindow;
            }

            // Defaults are applied before Calls and the column context exist.
            SetDefaultPersistenceInfo();
            Calls = new CallEntries();
            listViewCallsColumnContext = new GridViewColumnOrderContext("CallList");
        }



       internal void RemoveCall(CallEntry call)
        {
            // After removal the remaining entries are renumbered from 1 in enumeration order: with
            // entries 1, 2, 3 and entry 2 removed, the old 3 becomes 2.
            Calls.RemoveCall(call);

            int i = 1;
            foreach (CallEntry ce in Calls)
            {

                ce.ListIndex = i++;
            }


        }



        internal void TryHideWQCallByConfId(string confId)
        {
            // Only the first entry with a matching confID is hidden; entries with a null confID
            // are skipped, and a null confId argument matches nothing because String.Compare ranks
            // null below every string.
            foreach(CallEntry ce in Calls)
            {
                if(ce.confID != null)
                {
                    if(String.Compare(confId, ce.confID) == 0)
                    {
                         HideWQCall(ce);
                         break;
                    }
                }
            }
        }


        internal void HideWQCall(CallEntry call)
        {
            // Returning early on an already collapsed entry keeps a second call from writing
            // another trace record.
            if (call.CallVisibility == Visibility.Collapsed)
            {
                return;
            }

            call.CallVisibility = Visibility.Collapsed;
            // The hide is traced only while Tracer.traceToBuf is set.
            if (Tracer.traceToBuf)
            {
                call.Trace("call-hide", 0);
            }
        }

        


        internal bool IsConfIdServiced(string confId)
        {
            // Null or empty ids are never reported as serviced, even if an entry carries an empty
            // confID.
            if (String.IsNullOrEmpty(confId))
            {
                return false;
            }

            foreach (CallEntry ce in Calls)
            {
                if (ce.confID != null)
                {
                    // String.Compare here is case-sensitive and culture-aware; the first match
                    // returns true at once, so duplicates make no difference.
                    if (String.Compare(confId, ce.confID) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        /// <summary>
        /// Restores the default widths and, once the column context exists, its default column
        /// order; the constructor calls it first, and later calls reset a loaded layout.
        /// </summary>
        internal void SetDefaultPersistenceInfo()
        {
            Width = "NaN";
   
            WidthCol1 = "50";
            WidthCol2 = "80";
            WidthCol3 = "80";
            WidthCol4 = "80";
            WidthCol5 = "80";
            WidthCol6 = "100";

            if (listViewCallsColumnContext != null)
            {
               listViewCallsColumnContext.ResetIndexes();
            }

        }





        internal void WritePersistenceInfo(XmlDocument doc, XmlNode parent, String name)
        {
            // Produces one guistate element carrying a name attribute, width, widthCol1 to
            // widthCol6 and optionally ColumnIndexes; ReadPersistenceInfo reads the same attribute
            // names back.
            XmlNode node = doc.CreateNode(XmlNodeType.Element, "guistate", null);

            XmlAttribute attr = doc.CreateAttribute("name");
            attr.Value = name;
            node.Attributes.Append(attr);

            Util.WriteAttribute_Double(doc, node, "width", this.Width);

            Util.WriteAttribute_Double(doc, node, "widthCol1", WidthCol1);
            Util.WriteAttribute_Double(doc, node, "widthCol2", WidthCol2);
            Util.WriteAttribute_Double(doc, node, "widthCol3", WidthCol3);
            Util.WriteAttribute_Double(doc, node, "widthCol4", WidthCol4);
            Util.WriteAttribute_Double(doc, node, "widthCol5", WidthCol5);
            Util.WriteAttribute_Double(doc, node, "widthCol6", WidthCol6);

            if (listViewCallsColumnContext != null)
            {
                // A null result leaves ColumnIndexes out, and when reading, a missing attribute
                // leaves the current order untouched.
                string columnIndexesAsStr = listViewCallsColumnContext.GetColumnOrderIfReordered();
                if(columnIndexesAsStr != null)
                {
                    Util.WriteAttribute_Double(doc, node, "ColumnIndexes", columnIndexesAsStr);
                }
            }

            // The element is attached only after all attributes are set; parent has to belong to
            // doc, since the node was created from doc.
            parent.AppendChild(node);
        }



        internal void ReadPersistenceInfo(XmlDocument doc, String name)
        {
            XmlNodeList nl;
            // Searches the whole document for guistate elements under switchboard/guistates with
            // the given name; only the first match is read, and no match leaves every value as it
            // was.
            nl = doc.SelectNodes("//switchboard/guistates/guistate[@name='" + name + "']");

            if ((nl != null) && (nl.Count >= 1))
            {
                // Attribute names match case-sensitively; the name attribute and unknown ones fall
                // through every branch and are ignored.
                foreach (XmlAttribute attr in nl[0].Attributes)
                {
                    // The try sits inside the loop, so one bad attribute is reported and the
                    // remaining ones are still applied.
                    try
                    {
                        if ("width".Equals(attr.Name))
                        {
                            Width = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if ("widthCol1".Equals(attr.Name))
                        {
                            WidthCol1 = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if ("widthCol2".Equals(attr.Name))
                        {
                            WidthCol2 = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if ("widthCol3".Equals(attr.Name))
                        {
                            WidthCol3 = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if ("widthCol4".Equals(attr.Name))
                        {
                            WidthCol4 = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if ("widthCol5".Equals(attr.Name))
                        {
                            WidthCol5 = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if ("widthCol6".Equals(attr.Name))
                        {
                            WidthCol6 = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if ("ColumnIndexes".Equals(attr.Name))
                        {
                            if (listViewCallsColumnContext != null)
                            {
                                // The saved order string goes to the column context unchanged.
                                listViewCallsColumnContext.SetColumnOrder(attr.Value);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Without swApp the exception is dropped silently.
                        if (swApp != null)
                        {
                            swApp.GuiLogException("Reading Persistence Info(" + name + ")", e);
                        }
                    }
                }
            }

        }
    }
}
