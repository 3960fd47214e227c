/*
 * Extends CallEntry with what the operator needs for an incoming call: the SwitchboardCallContext
 * it arrived with, whether it was greeted, and the bindable recording checkbox and button
 * visibilities. The greeting button stays collapsed until a caller sets it. The record button's
 * visibility is decided once in the constructor.
 */
using System.Windows;
using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// An incoming call of the operator, with its recording and greeting state.
    /// </summary>
    public class ActiveCallInEntry : CallEntry
    {
        internal SwitchboardCallContext swCallContext;
        internal bool wasGreeted;

        private bool _recordingChecked;
        private Visibility _greetingButtonVisibility = Visibility.Collapsed;
        private Visibility _recordButtonVisibility;

        public ActiveCallInEntry(SwitchboardCallContext swCallContext, ICall call, string _from, string _for, string _info, int _callstate,
            bool _isDiverted, int _listIndex, bool hasRecordConfig)
            : base(call, _from, _for, _info, _callstate, _isDiverted, _listIndex)
        {
            this.swCallContext = swCallContext;
            // RecordButtonVisibility has no setter and raises no change, so this choice holds for
            // the life of the entry.
            _recordButtonVisibility = hasRecordConfig ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool RecordingChecked
        {
            get { return _recordingChecked; }
            // Uses the base class's NotifyPropertyChanged, so a bound checkbox follows changes
            // made in code.
            set { _recordingChecked = value; NotifyPropertyChanged("RecordingChecked"); }
        }

        public Visibility GreetingButtonVisibility
        {
            get { return _greetingButtonVisibility; }
            set { _greetingButtonVisibility = value; NotifyPropertyChanged("GreetingButtonVisibility"); }
        }

        // the record button is shown where a recording number is configured
        public Visibility RecordButtonVisibility
        {
            get { return _recordButtonVisibility; }
        }
    }
}
