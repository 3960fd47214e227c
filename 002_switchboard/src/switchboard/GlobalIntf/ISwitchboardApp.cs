/*
 * Declares the contracts between the main window and its screens: ISwitchboardApp for the shared
 * state, settings, search, journal and call actions, ISwitchboardCallHandler for screens fed
 * calls, ISwitchboardActiveCallHandler for call lists whose call the commands act on, and
 * IAppLayout for the layout choice. Screens depend only on these members, so an implementation
 * must keep their signatures.
 */
using System;
using pelvovo.pbx;

namespace switchboard
{
  /// <summary>
  /// The main window as the screens reach it: (ISwitchboardApp)Application.Current.MainWindow.
  /// </summary>
  public interface ISwitchboardApp
  {
    IPbxWrapper pbx { get; }
    ISwAppUser mainUser { get; }
    JournalControl journalList { get; }
    ISwitchboardScreen currentScreen { get; }
    IAppLayout appLayout { get; }
    string emailDomain { get; }
    bool dirtyCfgWQ1 { get; set; }
    bool wqPickupAsRedirect { get; }
    pelvovo.idx.SwUserIndex index { get; }
    ISwitchboardSearchHandler currentSearchHandler { get; }
    ISearchScreen currentSearchScreen { get; }
    ISearchScreen lastActiveSearchScreen { get; set; }
    int version { get; }
    string location { get; }
    bool exactSearch { get; set; }
    bool nrOnlyDial { get; set; }
    bool rightWriteCF { get; set; }
    bool rightWritePresence { get; set; }
    bool traceOn { get; set; }
    bool autoFocusOnCall { get; set; }
    bool blfDeactivate { get; set; }
    string IpAddress { get; }
    BusyFields busyFields { get; }
    bool blfNoUpdates { get; }
    bool blfHideFromMainMenu { get; set; }

    /// <summary>
    /// each Add_ method takes a handler of the delegate type it names, so a screen can subscribe to
    /// the app's notifications.
    /// </summary>
    void Add_SwNotify_NewConfig(SwNotify_NewConfig handler);
    void Add_SwAppClosing(SwAppClosing handler);
    void Add_SwNotify_CommonAppInfo(SwNotify_CommonAppInfo handler);
    void TrySearchSetInputFocus();
    void GuiLogException(string info, Exception exc);
    void GuiNotify(IPbxNotify notification, string info);
    void GuiLogWarning(string info, Exception exc);
    void GuiClearWarningStatus();
    void GuiStatusText(string text);

    Shortcuts.ActionType IsShortcut(System.Windows.Input.ModifierKeys modifiers, System.Windows.Input.Key key, bool keyDown);
    Shortcuts.ActionType ProcessShortcut(object sender, System.Windows.Input.ModifierKeys modifiers, System.Windows.Input.Key key, bool keyDown);
    string GetShortCutText(Shortcuts.ActionType action);

    void ShowSearchScreen(ISearchScreen screen);
    void RemoveSearchScreen(ISearchScreen screen);
    void ClearCurrentSearchResults();
    void RestoreExactSearch();
    string FetchEmailAddress(string v10Email, string h323, string loc);
    string DestNumberToMainUserLocation(string node, string nodenum, string number);
    bool MainUserNodeEquals(string node);
    bool ShallNumberOnlyDial(string number);
    string DirectoryTryDialableNumberFromInternationalNumber(string number);
    bool IsPrivacyCallFiltered(string h323);
    MessageTemplateConfig ConfigSelectMessageTemplate();
    MessageTemplateConfig[] ConfigGetMessageTemplates();

    void CallRedirectOrPark(CallEntry entry, string guid, string cn, string e164, string h323);
    /// <summary>
    /// recording and greeting are ref, so the implementation can read them and replace them beside
    /// the returned assignment.
    /// </summary>
    PhoneRecordingAssignment GetPhoneRecordingAssignment(ref string recording, ref string greeting);
    void SetPhoneRecordingStatus(PhoneRecordingStatus status);
    void TryHideWQCallByConfId(string confId);
    void TryHideXferCallByConfId(string confId);

    /// <summary>
    /// the two flags are passed through with the call; their effect lies in the implementation.
    /// </summary>
    void JournalAddCall(CallEntry entry, ICall call, bool noStateLimit, bool noTimeLimit);
    void JournalUpdateCall(CallEntry entry, ICall call);
    /// <summary>
    /// the journal is updated either from a call or, by conference id, with a reverse lookup
    /// result, matching the two JournalUpdateEntry overloads.
    /// </summary>
    void JournalUpdateCall(string confId, SearchResultLdapEntry ldapResult);
    void JournalCopyLDAPEntryToCallEntry(CallEntry entry, ICall call);
    SearchResultLdapEntry JournalLdapEntryByConfID(string confId);
    JournalEntry JournalEntryLookupByConfID(string confId);
    /// <summary>
    /// guid, cn, e164 and h323 default to null, so an event can be journalled with only the
    /// conference id and its type.
    /// </summary>
    void JournalTryAddCallDispatchEvent(string confId, CallDispatchEvent.CallDispatchEventType type, string guid = null, string cn = null, string e164 = null, string h323 = null);
    /// <summary>
    /// title, body and e164CallBack are ref: the implementation fills them from the entry and
    /// returns a bool beside them.
    /// </summary>
    bool MailtoURLMessage_FromCall(JournalEntry entry, ref string title, ref string body, ref string e164CallBack);
    void WebClick(string uri);
  }

  /// <summary>
  /// A screen that shows calls: Window1 hands it the calls it stores itself in (ICall "ISwitchboardCallHandler").
  /// </summary>
  public interface ISwitchboardCallHandler
  {
    void SwitchboardAddCall(ICall call, SwitchboardCallContext swCallContext);
    void SwitchboardRemoveCall(ICall call);
    void SwitchboardUpdateCall(ICall call);
    /// <summary>
    /// the lookup arguments are typed object, so a handler must cast them itself.
    /// </summary>
    void SwitchboardUpdateCall(ICall call, object ldap, object ldapConfig, object ldapContext);
    void SwitchboardUserInitializeCompleted(int result, SwAppUserInitializeContext context);
    string SwitchboardGetSupportContext();
  }

  /// <summary>
  /// A list of the operator's own calls (incoming, outgoing) that the call commands act on.
  /// </summary>
  public interface ISwitchboardActiveCallHandler
  {
    int GetActiveCallHandle();
    CallEntry GetActiveCallEntry();
    /// <summary>
    /// callState and isOnHold are ref, handing back the call's state and hold status beside its
    /// handle.
    /// </summary>
    int GetActiveCallHandle(ref ICallState callState, ref bool isOnHold);
    /// <summary>
    /// one and two are ref and receive the two selected handles; the int result is returned beside
    /// them.
    /// </summary>
    int GetTwoSelectedCallHandles(ref int one, ref int two);
  }

  /// <summary>
  /// None and Dark are the only layouts.
  /// </summary>
  public enum IAppLayout
  {
    None
  , Dark
  }
}
