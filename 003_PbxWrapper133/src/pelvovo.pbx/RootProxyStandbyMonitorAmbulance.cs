using System;
using pelvovo.util;
using pelvovo.ldap;
using System.Windows.Threading;

namespace pelvovo.pbx
{
    /// <summary>
    /// This class is used for keeping PBX contact when upper is temporarily not available.
    /// </summary>
    // ------------------------------------------------------------------------
    internal class RootProxyStandbyMonitorAmbulance
    {
        private string pbx_url;
        private string user;
        private string password;
        private string operatorUser;

		private DispatcherTimer timer;


        /// <summary>
        /// Construct
        /// </summary>
        // ------------------------------------------------------------------
        internal RootProxyStandbyMonitorAmbulance()
        {
        }

        
        /// <summary>
        /// Change the variables to use when trying to contact upper
        /// </summary>
        /// <param name="pbx_url">The upper url</param>
        /// <param name="user">login user of upper</param>
        /// <param name="password">login password of upper</param>
        /// <param name="operatorUser">group of operator to lookup</param>
        /// --------------------------------------------------------------
        internal void SetConfig(string pbx_url, string user, string password, string operatorUser)
        {
            this.pbx_url = pbx_url;
            this.user = user;
            this.password = password;
            this.operatorUser = operatorUser;
        }


        /// <summary>
        /// Start monitoring service.
        /// </summary>
        // ------------------------------------------------------------------
        internal void Start()
        {
            TimerStart();
        }

        /// <summary>
        /// Stop monitoring service.
        /// </summary>
        // ------------------------------------------------------------------
        internal void Stop()
        {
            TimerStop();
        }

        /// <summary>
        /// Start the timer
        /// </summary>
        // ------------------------------------------------------------------
        private void TimerStart()
        {
            if (Tracer.traceToBuf)
            {
                Tracer.WriteLine("Standby: Ambulance Timer Start");
            }

            // The timer is created once, so the Tick handler is attached only once however often
            // Start is called.
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Tick += new EventHandler(Timer_Tick);
                timer.Interval = new TimeSpan(0, 0, 15); // number of seconds between attemtps to start helper proxy to upper
            }
            timer.Start();
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        // ------------------------------------------------------------------
        private void TimerStop()
        {
            if (Tracer.traceToBuf)
            {
                Tracer.WriteLine("Standby: Ambulance Timer Stop");
            }

            // Stop may be called before any Start, when no timer exists yet.
            if (timer != null)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Timer event tick
        /// </summary>
        // ------------------------------------------------------------------
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (Tracer.traceToBuf)
            {
                Tracer.WriteLine("Standby: Ambulance Timeout");
            }

            // Stop first so no further tick fires while the monitor is being reset; a tick that
            // returns early leaves the timer stopped until Start is called again.
            TimerStop();
            // With no upper url there is nothing to retry, so ticking ends here rather than
            // reconnecting with empty settings.
            if (string.IsNullOrEmpty(pbx_url))
            {
                return;
            }

            // Same as before, but we timed out (reset)
            RootProxyStandbyMonitor.CreateOrStop(null, null, null, null);
            // Uses whatever the last SetConfig stored, so new values take effect on the next tick.
            RootProxyStandbyMonitor.CreateOrStop(pbx_url, user, password, operatorUser);
            // Restart only after the reset, giving another attempt every 15 seconds.
            TimerStart();
        }
    }
}
