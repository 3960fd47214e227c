/*
 * Implements IPbxGui for the tests by recording what the PBX wrapper reports. Log and notify calls
 * and user additions, removals and updates go as text into one notifications list. Added and
 * removed calls and night-switch query results each go into their own list. Every other callback
 * does nothing. Tests build a wrapper around an instance and assert on these lists afterwards.
 */
using System;
using System.Collections.Generic;
using pelvovo.pbx;

namespace pelvovo.Tests
{
  // The wrapper's GUI for the tests: records what the wrapper reports.
  class RecordingPbxGui : IPbxGui
  {
    /// <summary>
    /// Entries take the forms "exception info: message", "warning info", the notification value
    /// then its info, "add name", "remove name" and "update name e164". Tests compare these strings
    /// exactly, so changing a format breaks them.
    /// </summary>
    public readonly List<string> notifications = new List<string>();
    public readonly List<ICall> addedCalls = new List<ICall>();
    public readonly List<ICall> removedCalls = new List<ICall>();
    public readonly List<WqConfig> nightSwitchResults = new List<WqConfig>();

    public void GuiLogException(string info, Exception exc) { notifications.Add("exception " + info + ": " + exc.Message); }
    /// <summary>
    /// Only the info is kept for a warning, not the exception message.
    /// </summary>
    public void GuiLogWarning(string info, Exception exc) { notifications.Add("warning " + info); }
    public void GuiNotify(IPbxNotify notification, string info) { notifications.Add(notification + " " + info); }
    public void GuiAddCall(ICall call) { addedCalls.Add(call); }
    public void GuiRemoveCall(ICall call) { removedCalls.Add(call); }

    public void GuiAddUser(IUser user) { notifications.Add("add " + user.name); }
    public void GuiRemoveUser(IUser user) { notifications.Add("remove " + user.name); }
    public void GuiUpdateUser(IUser user) { notifications.Add("update " + user.name + " " + user.e164); }
    public void GuiUpdateCall(ICall call) { }
    public void GuiUpdateCall(ICall call, object ldap, object ldapConfig, object ldapContext) { }
    public void GuiAsyncFindUserResult(object context, IUser user, IDiversion[] divs, int total, int curZIndex) { }
    public void GuiAsyncGetCallsResult(object context, ICall[] calls) { }
    public void GuiAsyncQueryDiversionResult(object context, IDiversion[] diversions, string gi, string description) { }
    public void GuiDirectoryReverseLookupForNumberResult(object context, string display) { }
    public void GuiDirectoryReverseLookupForNumberResult(object context, object ldap, object ldapContext, object ldapConfig) { }
    public void GuiAsyncUpdateInfoResult(string type, object val) { }
    public void GuiPbxSetupCompleted(bool b, string info) { }
    public void GuiPbxUserInitializeCompleted(int i, object context) { }
    public void GuiPbxUserPickupCompleted(int i, object context) { }
    public void GuiVersionCompleted(string firmwarVersion, string gkID, string location, string serialNumber, int version) { }
    public void GuiPbxUserLocalNumCompleted(string result, object context) { }
    public void GuiUpdateLocationProxy(string url, string location, bool isNewProxy, bool soapExclude, string error, bool removed, bool isRoot) { }
    /// <summary>
    /// Results are kept in arrival order, so tests index them in the order of their queries.
    /// </summary>
    public void GuiWqQueryNightSwitchResult(WqConfig wqConfig, object context) { nightSwitchResults.Add(wqConfig); }
    public void GuiUserDBUpdate(string ip, string location, IUser user, IUserDBUpdateAction action, IGroup[] oldGroups) { }
  }
}
