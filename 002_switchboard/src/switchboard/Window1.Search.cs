/*
 * Serves the search area, where a PBX directory search and an LDAP search take turns with the
 * in-app busy field view. It also keeps a full-text index of PBX users that follows every user the
 * PBX wrapper adds, updates or removes. CreateSearchScreens must run before ShowSearchScreen or
 * any result callback, because those use both search controls directly. The wrapper's asynchronous
 * results come back through the IPbxGui methods, and each is passed on by its context object: to
 * the PBX search, to the busy fields, or to both.
 */
using System;
using System.Windows;
using System.Windows.Input;
using pelvovo.idx;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The search area: the PBX directory search and the LDAP search, one shown at a time, and the full-text
    /// index of the PBX users that the PBX search queries.
    /// </summary>
    public partial class Window1
    {
        private SearchPbxControl searchPbx;
        private SearchLdapControl searchLdap;
        private SwUserIndex _index = new SwUserIndex();
        /// <summary>
        /// No screen is shown until CreateSearchScreens shows the PBX search, so until then
        /// currentSearchHandler is null.
        /// </summary>
        private ISearchScreen _currentSearchScreen = ISearchScreen.None;
        private bool _exactSearch;

        #region ISwitchboardApp: search

        public SwUserIndex index { get { return _index; } }
        public ISearchScreen currentSearchScreen { get { return _currentSearchScreen; } }
        public ISearchScreen lastActiveSearchScreen { get; set; }
        public int version { get; private set; }
        public string location { get; private set; }
        public bool exactSearch { get { return _exactSearch; } set { _exactSearch = value; } }
        public bool nrOnlyDial { get; set; }
        public bool rightWriteCF { get; set; }
        public bool rightWritePresence { get; set; }

        // the search screen shown in the search area
        public ISwitchboardSearchHandler currentSearchHandler
        {
            get
            {
                switch (_currentSearchScreen)
                {
                    case ISearchScreen.PbxSearch: return searchPbx;
                    case ISearchScreen.LdapSearch: return searchLdap;
                    // None and BusyField have no search handler, so every caller checks for null.
                    default: return null;
                }
            }
        }

        public void Add_SwAppClosing(SwAppClosing handler)
        {
            SwAppClosing += handler;
        }

        public void ShowSearchScreen(ISearchScreen screen)
        {
            _currentSearchScreen = screen;
            searchPbx.Visibility = (screen == ISearchScreen.PbxSearch) ? Visibility.Visible : Visibility.Collapsed;
            searchLdap.Visibility = (screen == ISearchScreen.LdapSearch) ? Visibility.Visible : Visibility.Collapsed;
            // BusyField shows the busy field control in the search area and hides both searches.
            bfInAppMainControl.Visibility = (screen == ISearchScreen.BusyField) ? Visibility.Visible : Visibility.Collapsed;
            // The handler is looked up after _currentSearchScreen has changed, so only the screen
            // now shown is told of the change.
            if (currentSearchHandler != null) currentSearchHandler.SwVisibilityChanged();
            TrySearchSetInputFocus();
        }

        // a screen leaves the search area: the search that ran last comes back
        public void RemoveSearchScreen(ISearchScreen screen)
        {
            // A screen that is not the one shown leaves the area unchanged.
            if (_currentSearchScreen == screen)
            {
                // Any last screen other than LDAP, None included, leads back to the PBX search.
                ShowSearchScreen(lastActiveSearchScreen == ISearchScreen.LdapSearch ? ISearchScreen.LdapSearch : ISearchScreen.PbxSearch);
            }
        }

        private void ToggleSearch()
        {
            // From LDAP, BusyField or None this goes to the PBX search; only the PBX search
            // toggles to LDAP.
            ShowSearchScreen(_currentSearchScreen == ISearchScreen.PbxSearch ? ISearchScreen.LdapSearch : ISearchScreen.PbxSearch);
        }

        public void ClearCurrentSearchResults()
        {
            if (currentSearchHandler != null) currentSearchHandler.SwSearchClearResults();
        }

        // paging turns the exact search off; the next search has it as configured
        public void RestoreExactSearch()
        {
            // When exact-search is missing or not parsable as a boolean, the search is not exact.
            _exactSearch = ConfigBool("exact-search");
        }

        // the user's own address, else the h323 name at the operator's e-mail domain
        public string FetchEmailAddress(string v10Email, string h323, string loc)
        {
            if (!string.IsNullOrEmpty(v10Email)) return v10Email;
            string domain = emailDomain;
            return (!string.IsNullOrEmpty(h323) && !string.IsNullOrEmpty(domain)) ? h323 + "@" + domain : null;
        }

        // a number of a user at another node is dialled with the node's number in front
        public string DestNumberToMainUserLocation(string node, string nodenum, string number)
        {
            // If there is no main user, MainUserNodeEquals is false, so the prefix is still added.
            // For example, node "n2", nodenum "9" and number "123" at a different node give
            // "9123".
            if (string.IsNullOrEmpty(number) || string.IsNullOrEmpty(nodenum) || MainUserNodeEquals(node)) return number;
            return nodenum + number;
        }

        public bool MainUserNodeEquals(string node)
        {
            return mainUser != null && mainUser.NodeEquals(node);
        }

        public bool ShallNumberOnlyDial(string number)
        {
            return nrOnlyDial && !string.IsNullOrEmpty(number);
        }

        public string DirectoryTryDialableNumberFromInternationalNumber(string number)
        {
            return pbx.DirectoryTryDialableNumberFromInternationalNumber(number);
        }

        // the calls of the users in the privacy list of swconfig.xml are not shown
        public bool IsPrivacyCallFiltered(string h323)
        {
            // An empty h323 is never filtered, so calls with no name stay visible.
            return !string.IsNullOrEmpty(h323) && pbx.ConfigSearchXmlList("privacy", "user", "h323", h323);
        }

        // the first message template of swconfig.xml, else the default text
        public MessageTemplateConfig ConfigSelectMessageTemplate()
        {
            MessageTemplateConfig[] templates = pbx.ConfigGetMessageTemplates();
            if (templates != null && templates.Length > 0 && templates[0] != null) return templates[0];
            string text = ResMan.GetString("strEmailSubjectDefault");
            // A new fallback object is built on each call, with the default text as its label,
            // subject and body.
            return new MessageTemplateConfig { menuLabel = text, subject = text, body = text };
        }

        public Shortcuts.ActionType IsShortcut(ModifierKeys modifiers, Key key, bool keyDown)
        {
            // keyDown plays no part here: the action is only looked up, never run.
            return shortcuts.TestKeyInput(modifiers, key);
        }

        public Shortcuts.ActionType ProcessShortcut(object sender, ModifierKeys modifiers, Key key, bool keyDown)
        {
            Shortcuts.ActionType action = shortcuts.TestKeyInput(modifiers, key);
            // On key up, or for an unknown key, the action is returned but not run, so callers can
            // still treat the key as handled.
            if (keyDown && action != Shortcuts.ActionType.Unknown) ProcessShortcut(action);
            return action;
        }

        public string GetShortCutText(Shortcuts.ActionType action)
        {
            return shortcuts.GetShortCutText(action);
        }

        #endregion

        private void CreateSearchScreens()
        {
            // Runs before the controls exist, so the first search already uses the configured
            // exactness.
            RestoreExactSearch();
            searchPbx = new SearchPbxControl();
            searchLdap = new SearchLdapControl();
            searchArea.Children.Add(searchPbx);
            searchArea.Children.Add(searchLdap);
            // Makes the PBX search the first current screen and calls its SwVisibilityChanged.
            ShowSearchScreen(ISearchScreen.PbxSearch);
        }

        // the index follows the new config: diacritics and equality terminator (unset: ",", as the configuration dialog shows it)
        private void ConfigureIndex()
        {
            string terminator = pbx.ConfigGetValue("ft-term-eq-char") as string;
            // Only the first character of the setting counts; for example "ab" sets 'a'.
            _index.Configure(ConfigBool("ft-rem-diacritics"), string.IsNullOrEmpty(terminator) ? ',' : terminator[0]);
        }

        // the selected PBX search result gets a message about the incoming call, whose number is the callback
        private void SendMessage()
        {
            string e164 = null, info = null;
            CallEntry entry = null;
            // Nothing happens unless the incoming calls supply a number and text.
            if (inCalls.GetSendMessageInfo(ref e164, ref info, ref entry))
            {
                // The dialog lives in the PBX search control, so that screen is brought forward
                // first.
                ShowSearchScreen(ISearchScreen.PbxSearch);
                searchPbx.ShowSendMessageDialog(e164, info);
            }
        }

        #region IPbxGui: users and directory

        /// <summary>
        /// Each added or updated user also goes through MainUserUpdate, which is how the operator's
        /// full record arrives.
        /// </summary>
        public void GuiAddUser(IUser user) { _index.AddOrUpdate(user); MainUserUpdate(user); }
        public void GuiUpdateUser(IUser user) { _index.AddOrUpdate(user); MainUserUpdate(user); }
        public void GuiRemoveUser(IUser user) { _index.Remove(user); }

        public void GuiAsyncFindUserResult(object context, IUser user, IDiversion[] divs, int total, int curZIndex)
        {
            searchPbx.GuiAsyncFindUserResult(context, user, divs, total, curZIndex);
        }

        public void GuiAsyncGetCallsResult(object context, ICall[] calls)
        {
            // The context's type picks the receiver; a busy field result with no busy fields, or
            // any other context, is dropped.
            if (context is SearchPbxGetCallsContextInfo) searchPbx.GuiAsyncGetCallsResult(context, calls);
            else if (context is BFGetCallsContextInfo && _busyFields != null) _busyFields.GuiAsyncGetCallsResult(context, calls);
        }

        public void GuiAsyncQueryDiversionResult(object context, IDiversion[] diversions, string gi, string description)
        {
            searchPbx.GuiAsyncQueryDiversionResult(context, diversions, gi, description);
        }

        public void GuiDirectoryReverseLookupForNumberResult(object context, string display)
        {
            // A busy field lookup with no busy fields, and every other context, goes to the PBX
            // search.
            if (context is BFDirectoryLookupContextInfo && _busyFields != null) _busyFields.GuiDirectoryReverseLookupForNumberResult(context, display);
            else searchPbx.GuiDirectoryReverseLookupForNumberResult(context, display);
        }

        public void GuiDirectoryReverseLookupForNumberResult(object context, object ldap, object ldapContext, object ldapConfig)
        {
            searchPbx.GuiDirectoryReverseLookupForNumberResult(context, ldap, ldapContext, ldapConfig);
        }

        public void GuiAsyncUpdateInfoResult(string type, object val)
        {
            searchPbx.GuiAsyncUpdateInfoResult(type, val);
        }

        public void GuiUpdateLocationProxy(string url, string location, bool isNewProxy, bool soapExclude, string error, bool removed, bool isRoot)
        {
            // Both the search and the busy fields track location proxies, so each gets the change.
            searchPbx.GuiUpdateLocationProxy(url, location, isNewProxy, soapExclude, error, removed, isRoot);
            if (_busyFields != null) _busyFields.GuiUpdateLocationProxy(url, location, isNewProxy, soapExclude, error, removed, isRoot);
        }

        #endregion
    }
}
