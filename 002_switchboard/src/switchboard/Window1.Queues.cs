using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The waiting queue: a WaitingQueueControl in the waiting area for the first queue of swconfig.xml (wqs),
    /// whose PBX user is initialised after the operator and whose calls and night-switch state go to it.
    /// The queue code is written for one queue (configList[0], dirtyCfgWQ1, the dialog's wqs[0]).
    /// </summary>
    public partial class Window1
    {
        private void CreateWaitingQueues()
        {
            WqConfig[] wqs = pbx.ConfigGetWqConfig();
            // Only the first queue of the config is used; with no config or an empty name no
            // control is made, so waitingQueues stays empty and no queue user is initialised.
            WqConfig wqConfig = (wqs != null && wqs.Length > 0) ? wqs[0] : null;
            if (wqConfig == null || string.IsNullOrEmpty(wqConfig.wqName)) return;

            // the persistence name starts with the queue index (wq1-...), which the queue reads back
            WaitingQueueControl wq = new WaitingQueueControl(wqConfig.wqIndex + "-" + wqConfig.wqName, wqConfig.wqName);
            wq.tabText = string.Format(ResMan.GetString("formatStrTabLabelWQCalls"), wqConfig.wqName);
            waitingArea.Children.Add(wq);
            waitingQueues.Add(wq);
            persistenceHandlers.Add(wq);
        }

        // after the operator: the queues' users, each with the context that brings the result back to its queue
        private void InitializeWaitingQueueUsers()
        {
            WqConfig[] wqs = pbx.ConfigGetWqConfig();
            foreach (WaitingQueueControl wq in waitingQueues)
            {
                WqConfig wqConfig = null;
                // The config is matched by name, and a later match wins; with none, the context
                // carries null.
                foreach (WqConfig cfg in wqs ?? new WqConfig[0])
                {
                    if (cfg != null && cfg.wqName == wq.wqUser) wqConfig = cfg;
                }
                pbx.PbxUserInitializeAsync(new SwAppUserInitializeContext(SwAppUserInitializeContext.UserType.WqUser, wq, wqConfig), false, wq.wqUser, false, null);
            }
        }

        public void GuiWqQueryNightSwitchResult(WqConfig wqConfig, object context)
        {
            foreach (WaitingQueueControl wq in waitingQueues)
            {
                // Every queue of that name gets the result; the configuration dialog gets it only
                // while it is shown.
                if (wqConfig.wqName == wq.wqUser) wq.SwitchboardQueryNightSwitchResult(wqConfig, context);
            }
            if (_currentScreen == ISwitchboardScreen.Configuration) configDialog.GuiWqQueryNightSwitchResult(wqConfig, context);
        }
    }
}
