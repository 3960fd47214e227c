using System;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The PBX wrapper's results for the screens (users, directory, locations). The screens
    /// that receive them are joined into Window1 by their own issues; until then the results are traced.
    /// </summary>
    public partial class Window1
    {
        private void TraceForScreens(string result, object item)
        {
            if (Tracer.traceToBuf) Tracer.WriteLine("Window1: {0} {1} (no screen)", result, item);
        }

        public void GuiAddUser(IUser user) { TraceForScreens("GuiAddUser", user.name); }
        public void GuiRemoveUser(IUser user) { TraceForScreens("GuiRemoveUser", user.name); }
        public void GuiUpdateUser(IUser user) { TraceForScreens("GuiUpdateUser", user.name); }
        public void GuiAsyncFindUserResult(object context, IUser user, IDiversion[] divs, int total, int curZIndex) { TraceForScreens("GuiAsyncFindUserResult", total); }
        public void GuiAsyncGetCallsResult(object context, ICall[] calls) { TraceForScreens("GuiAsyncGetCallsResult", calls.Length); }
        public void GuiAsyncQueryDiversionResult(object context, IDiversion[] diversions, string gi, string description) { TraceForScreens("GuiAsyncQueryDiversionResult", gi); }
        public void GuiDirectoryReverseLookupForNumberResult(object context, string display) { TraceForScreens("GuiDirectoryReverseLookupForNumberResult", display); }
        public void GuiDirectoryReverseLookupForNumberResult(object context, object ldap, object ldapContext, object ldapConfig) { TraceForScreens("GuiDirectoryReverseLookupForNumberResult(ldap)", context); }
        public void GuiAsyncUpdateInfoResult(string type, object val) { TraceForScreens("GuiAsyncUpdateInfoResult", type); }
        public void GuiPbxUserPickupCompleted(int i, object context) { TraceForScreens("GuiPbxUserPickupCompleted", i); }
        public void GuiPbxUserLocalNumCompleted(string result, object context) { TraceForScreens("GuiPbxUserLocalNumCompleted", result); }
        public void GuiUpdateLocationProxy(string url, string location, bool isNewProxy, bool soapExclude, string error, bool removed, bool isRoot) { TraceForScreens("GuiUpdateLocationProxy", location); }
    }
}
