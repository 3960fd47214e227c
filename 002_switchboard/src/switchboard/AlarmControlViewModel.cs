/*
 * Holds the bindable texts of the status line and clears both warning texts ten seconds after the
 * most recent TimerErrorInfo_Start. Each text setter stores its value and raises PropertyChanged
 * under its own name. The trace button's visibility is refreshed only when
 * SetTraceButtonVisibility reads Tracer.traceToBuf again. One DispatcherTimer is created on the
 * first start and reused after that.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// The status line: status text, the last error and the rolling warnings of AlarmControl.
    /// </summary>
    internal class AlarmControlViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string statusText, errorText, curWarningText, newWarningText;
        private Visibility traceButtonVisibility = Visibility.Collapsed;
        private DispatcherTimer timerErrorInfo;

        public string StatusText { get { return statusText; } set { statusText = value; NotifyPropertyChanged("StatusText"); } }
        public string ErrorText { get { return errorText; } set { errorText = value; NotifyPropertyChanged("ErrorText"); } }
        public string CurWarningText { get { return curWarningText; } set { curWarningText = value; NotifyPropertyChanged("CurWarningText"); } }
        public string NewWarningText { get { return newWarningText; } set { newWarningText = value; NotifyPropertyChanged("NewWarningText"); } }
        public Visibility TraceButtonVisibility { get { return traceButtonVisibility; } }

        /// <summary>
        /// The trace button is shown while tracing is on.
        /// </summary>
        internal void SetTraceButtonVisibility()
        {
            // The property has no setter, so a change in tracing shows only after this method is
            // called again.
            traceButtonVisibility = Tracer.traceToBuf ? Visibility.Visible : Visibility.Collapsed;
            NotifyPropertyChanged("TraceButtonVisibility");
        }

        /// <summary>
        /// A timed warning is shown for ten seconds.
        /// </summary>
        internal void TimerErrorInfo_Start()
        {
            if (timerErrorInfo == null)
            {
                timerErrorInfo = new DispatcherTimer();
                timerErrorInfo.Interval = TimeSpan.FromSeconds(10);
                timerErrorInfo.Tick += TimerErrorInfo_Tick;
            }
            // Stop followed by Start restarts the countdown: a second warning 8 seconds after the
            // first stays a full 10 seconds, not 2.
            timerErrorInfo.Stop();
            timerErrorInfo.Start();
        }

        private void TimerErrorInfo_Tick(object sender, EventArgs e)
        {
            // Stopping here makes each start clear the warnings once, instead of firing every ten
            // seconds.
            timerErrorInfo.Stop();
            // Only the two warning texts are cleared; StatusText and ErrorText stay until they are
            // set again.
            CurWarningText = null;
            NewWarningText = null;
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
