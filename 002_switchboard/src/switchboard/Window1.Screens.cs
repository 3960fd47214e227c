using System;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The PBX wrapper's results that no screen receives (pickup completion, local number): they are traced.
    /// </summary>
    public partial class Window1
    {
        /// <summary>
        /// The result is written only while tracing to the buffer is on; otherwise it is dropped.
        /// </summary>
        private void TraceForScreens(string result, object item)
        {
            if (Tracer.traceToBuf) Tracer.WriteLine("Window1: {0} {1} (no screen)", result, item);
        }

        public void GuiPbxUserPickupCompleted(int i, object context) { TraceForScreens("GuiPbxUserPickupCompleted", i); }
        public void GuiPbxUserLocalNumCompleted(string result, object context) { TraceForScreens("GuiPbxUserLocalNumCompleted", result); }
    }
}
