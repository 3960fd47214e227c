/*
 * Manages the tabs (canvases) that hold entries: creating, renaming, removing, showing and cycling
 * them, and passing PBX and persistence events on to them. Tabs are indexed twice: by name in a
 * sorted list that sets cycling order, and by guid in a hashtable, and add, remove and rename
 * update both together. Entries from every tab share one table keyed by guid, which enforces the
 * global limit. Shortcut entries are also tracked separately so their text-edit lock can be
 * switched all at once. ShowTab keeps only curTab in the host panel, mainTab receives users that
 * have no tab yet, and RemoveTab never removes the main tab. Changes to the tab set raise a flag,
 * so the view model is resorted only when SortByName is next called.
 */
using pelvovo.pbx;
using pelvovo.ldap;
using pelvovo.util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Timers;
using System.Collections;
using System.Collections.Generic;

namespace switchboard
{
    public class BFTabs
    {
        /// <summary>
        /// The threshold is one less than the maximum, so CanAdd warns at 2000 entries and still
        /// allows the 2001st.
        /// </summary>
        private const int maxEntriesHigh = 2001;
        private const int maxEntriesThreshhold = maxEntriesHigh - 1;

        /// <summary>
        /// Name and guid of the tab created when no main tab exists. The guid is generated once per
        /// process run, and ReadPersistenceInfo reuses it for a saved tab with the default name but
        /// no guid.
        /// </summary>
        internal static string defaultTabName = "/";
        internal static string defaultTabGuid = Guid.NewGuid().ToString();

        private SortedList<string, BFCanvasControl> tabsByName = new SortedList<string, BFCanvasControl>();
        private Hashtable tabsByGuid = new Hashtable(100);
        /// <summary>
        /// Every entry on every tab, keyed by guid. Its count drives CanAdd.
        /// </summary>
        private Hashtable entries = new Hashtable(4000);
        /// <summary>
        /// Shortcut entries only, kept so ToggleTextLockableEntries can reach them without scanning
        /// all entries.
        /// </summary>
        private Hashtable textLockableEntries = new Hashtable(1000);
        /// <summary>
        /// Only users of these types are processed by GuiUserDBUpdate; all others are ignored.
        /// </summary>
        private Hashtable userTypes = new Hashtable(15);

        private BFCanvasControl curTab;
        private BFCanvasControl mainTab;
        private BFControl bfControl;

        internal BFTabsViewModel viewModel;
        /// <summary>
        /// Set by AddTab, RemoveTab and RenameTab, and cleared by SortByName.
        /// </summary>
        private bool isResortingNeeded;

        public BFTabs(BFControl bfControl)
        {
            // The view model is created before InitWithMainTab, because AddTab registers the new
            // tab through viewModel.AddTab.
            this.viewModel = new BFTabsViewModel(this);
            this.bfControl = bfControl;
            InitWithMainTab();

            bfControl.SetTabsViewModel(viewModel);

            userTypes.Add(IUserType.Ep, IUserType.Ep);
            userTypes.Add(IUserType.None, IUserType.None);
            userTypes.Add(IUserType.Waiting, IUserType.Waiting);
        }

        /// <summary>
        /// Counts are checked against 2000. Below it, the method returns true. At exactly 2000, it
        /// logs a warning and still returns true, allowing the 2001st entry. At 2001 or more, it
        /// returns false.
        /// </summary>
        internal bool CanAdd()
        {
            if (entries.Count >= maxEntriesThreshhold)
            {
                if (entries.Count == maxEntriesThreshhold)
                {
                    String s = string.Format("{0}: Maximum {1}!!", ResMan.GetString("strBusyField"), maxEntriesHigh);
                    bfControl.swApp.GuiLogWarning(s, null);
                    return true;
                }
                return false;
            }
            return true;
        }

        internal void EntryAdded(IBFObject bfo)
        {
            // Hashtable.Add throws on a duplicate key, so a guid can be registered only once until
            // EntryRemoved takes it out.
            entries.Add(bfo.IBFObject_GetGuid(), bfo);
            BFShortcutControl bfsc = bfo as BFShortcutControl;
            if (bfsc != null)
            {
                ShortcutEntryAdded(bfsc);
            }
        }

        internal void EntryRemoved(IBFObject bfo)
        {
            entries.Remove(bfo.IBFObject_GetGuid());
            BFShortcutControl bfsc = bfo as BFShortcutControl;
            if (bfsc != null)
            {
                ShortcutEntryRemoved(bfsc);
            }
        }

        private void ShortcutEntryAdded(BFShortcutControl bfsc)
        {
            // A new shortcut adopts the current lock setting, so it matches the shortcuts already
            // registered.
            bfsc.viewModel.TextAllowEdit = bfControl.viewModel.TextAllowEdit;
            textLockableEntries.Add(bfsc.IBFObject_GetGuid(), bfsc);
        }

        private void ShortcutEntryRemoved(BFShortcutControl bfsc)
        {
            textLockableEntries.Remove(bfsc.IBFObject_GetGuid());
        }

        /// <summary>
        /// Pushes the current TextAllowEdit flag to each registered shortcut. The loop stops at the
        /// first value that is not a BFShortcutControl.
        /// </summary>
        internal void ToggleTextLockableEntries()
        {
            bool allowEdit = bfControl.viewModel.TextAllowEdit;
            var ie = textLockableEntries.GetEnumerator();
            while (ie.MoveNext())
            {
                var dictEntry = (DictionaryEntry)ie.Current;
                BFShortcutControl bfsc = dictEntry.Value as BFShortcutControl;
                if (bfsc == null)
                {
                    break;
                }
                bfsc.viewModel.TextAllowEdit = allowEdit;
            }
        }

        internal void ShowTabMain()
        {
            BFCanvasControl bfc = GetMainTab();
            if (bfc != null)
            {
                ShowTab(bfc);
            }
        }

        /// <summary>
        /// Scans the guid index for a tab flagged isMainTab, caches it in mainTab, and returns null
        /// when no tab is flagged.
        /// </summary>
        internal BFCanvasControl GetMainTab()
        {
            var ie = tabsByGuid.GetEnumerator();
            while (ie.MoveNext())
            {
                var dictEntry = (DictionaryEntry)ie.Current;
                BFCanvasControl bfc = dictEntry.Value as BFCanvasControl;
                if (bfc.isMainTab)
                {
                    mainTab = bfc;
                    return bfc;
                }
            }
            return null;
        }

        internal int CountTabs()
        {
            return (tabsByGuid == null ? 0 : tabsByGuid.Count);
        }

        /// <summary>
        /// When no main tab exists, creates the default "/" tab as main, then shows whichever tab
        /// is main.
        /// </summary>
        internal void InitWithMainTab()
        {
            BFCanvasControl bfc = GetMainTab();
            if (bfc == null)
            {
                AddTab(defaultTabName, defaultTabGuid, true);
            }
            ShowTabMain();
        }

        /// <summary>
        /// Takes the previous tab out of the host panel before adding the new one, so only one
        /// canvas sits in the panel. If bfc is already current, it is removed and added back.
        /// </summary>
        internal void ShowTab(BFCanvasControl bfc)
        {
            if (bfc != null)
            {
                if (curTab != null)
                {
                    curTab.Visibility = Visibility.Hidden;
                    if (bfControl.bfControlPanel.Children.Contains(curTab))
                    {
                        bfControl.bfControlPanel.Children.Remove(curTab);
                    }
                }
                curTab = bfc;
                bfControl.bfControlPanel.Children.Add(curTab);
                curTab.Visibility = Visibility.Visible;
                SetTitle_CanvasName();
                // Assigns the property its own value, which runs its setter again for the tab now
                // shown.
                curTab.BFEntryLayOutSelector = curTab.BFEntryLayOutSelector;
            }
        }

        internal void ShowTabByName(string tabName)
        {
            if (tabsByName.ContainsKey(tabName))
            {
                BFCanvasControl bfc = tabsByName[tabName];
                ShowTab(bfc);
            }
        }

        internal void ShowTabByGuid(string guid)
        {
            if (tabsByGuid.ContainsKey(guid))
            {
                BFCanvasControl bfc = tabsByGuid[guid] as BFCanvasControl;
                ShowTab(bfc);
            }
        }

        internal void SetTitle_CanvasName()
        {
            bfControl.parent.SetTitle_CanvasName(curTab.canvasName);
        }

        internal BFCanvasControl GetTabByName(string tabName)
        {
            return tabsByName.ContainsKey(tabName) ? tabsByName[tabName] : null;
        }

        internal BFCanvasControl GetCurrentTab()
        {
            return curTab;
        }

        /// <summary>
        /// An existing tab with the same guid, or otherwise the same name, is returned unchanged,
        /// with the guid checked first. A request for a main tab when one already exists reuses
        /// that tab and renames it only if the names differ ignoring case. Otherwise a new canvas
        /// is created and registered in both indexes.
        /// </summary>
        internal BFTabsViewModel.BFTabEntry AddTab(string tabName, string Guid, bool isMainTab)
        {
            BFCanvasControl bfc = null;

            if (tabsByGuid.ContainsKey(Guid))
            {
                bfc = tabsByGuid[Guid] as BFCanvasControl;
                return bfc.tabEntry;
            }
            else if (tabsByName.ContainsKey(tabName))
            {
                bfc = tabsByName[tabName];
                return bfc.tabEntry;
            }

            BFCanvasControl oldMainTab = GetMainTab();
            if (isMainTab && oldMainTab != null)
            {
                bfc = oldMainTab;
                if (String.Compare((oldMainTab.canvasName), tabName, true) != 0)
                {
                    RenameTab(oldMainTab, tabName);
                    isResortingNeeded = true;
                }
            }
            else
            {
                isResortingNeeded = true;

                // The last constructor argument is true only for the first tab ever added.
                bfc = new BFCanvasControl(bfControl, tabName, Guid, tabsByName.Count == 0);
                bfc.isMainTab = isMainTab;
                // A new tab takes the main tab's size, so all canvases match.
                if (mainTab != null)
                {
                    bfc.Width = mainTab.Width;
                    bfc.Height = mainTab.Height;
                }
                tabsByGuid.Add(Guid, bfc);
                tabsByName.Add(tabName, bfc);
                if (tabsByName.Count == 1 || bfc.isMainTab)
                {
                    mainTab = bfc;
                }
                if (curTab == null)
                {
                    curTab = bfc;
                }
                // The title is refreshed once a second tab exists.
                if (tabsByName.Count == 2)
                {
                    SetTitle_CanvasName();
                }

                return viewModel.AddTab(bfc);
            }
            return bfc.tabEntry;
        }
        /// <summary>
        /// The main tab is never removed. For other tabs, each index is searched by value and then
        /// cleared by the tab's stored Guid and canvasName.
        /// </summary>
        internal void RemoveTab(BFCanvasControl bfCanvas)
        {
            if (bfCanvas.isMainTab)
            {
                return;
            }

            if (tabsByGuid.ContainsValue(bfCanvas))
            {
                tabsByGuid.Remove(bfCanvas.Guid);
            }
            if (tabsByName.ContainsValue(bfCanvas))
            {
                tabsByName.Remove(bfCanvas.canvasName);
            }

            viewModel.RemoveTab(bfCanvas);
            isResortingNeeded = true;
        }

        /// <summary>
        /// Rejects an empty name and any name already in the name index, including the tab's own
        /// current name. A rejected rename leaves the indexes untouched.
        /// </summary>
        internal bool RenameTab(BFCanvasControl bfCanvas, string newName)
        {
            var isOkay = !string.IsNullOrEmpty(newName);
            BFCanvasControl otherName = null;
            if (isOkay)
            {
                otherName = tabsByName.ContainsKey(newName) ? tabsByName[newName] : null;
            }
            if (otherName != null || !isOkay)
            {
                // Assigns TabName its stored value rather than newName, which runs its setter
                // again with the name that stays in effect.
                bfCanvas.tabEntry.TabName = bfCanvas.tabEntry.TabName;
                return false;
            }
            if (tabsByName.ContainsValue(bfCanvas))
            {
                tabsByName.Remove(bfCanvas.canvasName);
                bfCanvas.canvasName = newName;
                bfCanvas.tabEntry.TabName = newName;
                tabsByName.Add(bfCanvas.canvasName, bfCanvas);
            }

            SetTitle_CanvasName();
            isResortingNeeded = true;
            return true;
        }

        /// <summary>
        /// Returns null when there are fewer than two tabs; otherwise returns an array of Count-1
        /// tabs in name order. For example, tabs A, B and C with nameSelf "B" give [A, C]. With
        /// nameSelf "X", the array fills with A and B and C is left out.
        /// </summary>
        internal BFCanvasControl[] GetTabsExceptSelf(string nameSelf)
        {
            int size = tabsByName.Count - 1;
            if (size < 0x01)
            {
                return null;
            }
            BFCanvasControl[] aryVal = new BFCanvasControl[size];
            int i = 0;

            foreach (var value in tabsByName.Values)
            {
                BFCanvasControl bfc = value;
                if (String.Compare(bfc.tabEntry.TabName, nameSelf) != 0)
                {
                    if (size-- <= 0)
                    {
                        break;
                    }
                    aryVal[i++] = bfc;
                }
            }

            return aryVal;
        }

        internal void SetSize(double Width, double Height)
        {
            var ie = tabsByName.Values.GetEnumerator();
            while (ie.MoveNext())
            {
                BFCanvasControl bfCanvas = ie.Current;
                bfCanvas.SetSize(Width, Height);
            }
        }

        internal void SetBFEntryLayOut(int layout)
        {
            curTab.SetBFEntryLayOut(layout);
        }

        internal int GetBFEntryLayOut()
        {
            return curTab.BFEntryLayOutSelector;
        }


        internal void GuiUserDBUpdate(string ip, string location, IUser user, IUserDBUpdateAction action, IGroup[] oldGroups)
        {
            // Filters by user type first, then looks up an existing entry by user guid. A known
            // entry is updated on its own tab, or on mainTab if it has no tab. A new user is
            // passed on to mainTab only while CanAdd allows it.
            if (!userTypes.Contains(user.usertype))
            {
                return;
            }

            var bfo = entries[user.guid] as IBFObject;
            BFCanvasControl bfc = bfo == null || bfo.IBFObject_Tab == null ? mainTab : bfo.IBFObject_Tab;

            if (bfo == null)
            {
                if (!CanAdd())
                {
                    return;
                }
            }

            bfc.GuiUserDBUpdate(ip, location, user, action, oldGroups);
        }

        internal void GuiNotify(IPbxNotify notification, string info)
        {
            foreach (var bfCanvas in tabsByName.Values)
            {
                bfCanvas.GuiNotify(notification, info);
            }
        }

        internal int SelectionGetCount()
        {
            return curTab.SelectionGetCount();
        }

        private void Apply_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizes only the current tab, whereas SetSize resizes every tab.
            curTab.SetSize(e.NewSize.Width, e.NewSize.Height);
        }

        internal void SetDefaultPersistenceInfo()
        {
            foreach (var bfc in tabsByName.Values)
            {
                bfc.SetDefaultPersistenceInfo();
            }
        }

        internal void WritePersistenceInfo(XmlDocument doc, XmlNode statesNode)
        {
            foreach (var bfc in tabsByName.Values)
            {
                bfc.WritePersistenceInfo(doc, statesNode);
            }
        }

        /// <summary>
        /// Each saved bf-entries node becomes a tab. A missing tab attribute means the default "/"
        /// tab, while an empty tab attribute causes the node to be skipped. A missing guid becomes
        /// defaultTabGuid for "/" and a fresh guid otherwise.
        /// </summary>
        internal void ReadPersistenceInfo(XmlDocument doc)
        {
            String xpath;
            xpath = String.Format("//switchboard/guistates/bf-entries");
            var nodeList = doc.SelectNodes(xpath);

            foreach (XmlNode n in nodeList)
            {
                bool isMainTab = false;
                var attr = n.Attributes["tab"];
                var tabName = attr != null ? attr.Value : null;
                attr = n.Attributes["guid"];
                var guid = attr != null ? attr.Value : null;
                if (tabName == null)
                {
                    tabName = defaultTabName;
                }
                if (!string.IsNullOrEmpty(tabName))
                {
                    if (string.IsNullOrEmpty(guid))
                    {
                        if (String.Compare(defaultTabName, tabName) == 0)
                        {
                            guid = defaultTabGuid;
                        }
                        else
                        {
                            guid = Guid.NewGuid().ToString();
                        }
                    }
                    attr = n.Attributes["isMainTab"];
                    // bool.Parse accepts only true or false, ignoring case and surrounding spaces,
                    // and throws on any other text.
                    isMainTab = attr != null && attr.Value != null ? bool.Parse(attr.Value) : false;
                    // AddTab returns the existing tab for a known guid or name, so several nodes
                    // for the same tab all read into one canvas.
                    var tabEntry = AddTab(tabName, guid, isMainTab);
                    tabEntry.bfCanvas.ReadPersistenceInfo(doc, n);
                }
            }
        }

        internal void GuiUpdateLocationProxy(string url, string location, bool isNewProxy, bool soapExclude, string error, bool removed, bool isRoot)
        {
            foreach (var bfCanvas in tabsByName.Values)
            {
                bfCanvas.GuiUpdateLocationProxy(url, location, isNewProxy, soapExclude, error, removed, isRoot);
            }
        }

        internal void SelectionDeleteFromDB()
        {
            curTab.SelectionDeleteFromDB();
        }

        internal void SelectionAdd(BFCanvasControl.Select what, string param)
        {
            curTab.SelectionAdd(what, param);
        }

        internal void ToggleBFEntryLayOut()
        {
            curTab.ToggleBFEntryLayOut();
        }

        /// <summary>
        /// Moves to the next tab in sorted name order and wraps around. For example, with three
        /// tabs and the current one at index 2, it shows index 0. If curTab is not in the list,
        /// IndexOfValue gives -1 and the first tab is shown.
        /// </summary>
        internal void ToggleBFTab()
        {
            if (tabsByName.Count > 0x01)
            {
                int index = tabsByName.IndexOfValue(curTab);
                index = (index + 1) % tabsByName.Count;
                var newTab = tabsByName.Values[index];
                if (newTab != null)
                {
                    this.ShowTabByName(newTab.canvasName);
                }
            }
        }

        /// <summary>
        /// Resorts the view model only after a change to the tab set has set the flag.
        /// </summary>
        internal void SortByName()
        {
            if (isResortingNeeded)
            {
                viewModel.SortByName();
                isResortingNeeded = false;
            }
        }

        internal int GetNumTabs()
        {
            return tabsByName.Count;
        }
    }
}
