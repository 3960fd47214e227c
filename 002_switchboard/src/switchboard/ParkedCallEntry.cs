/*
 * A parked call entry that marks itself as timed out once its parking time reaches the parent
 * control's alarm limit.
 */
using System;
using pelvovo.pbx;

namespace switchboard {

	public class ParkedCallEntry : CallEntry {

		private ParkedCallsControl parent;
		private bool isTimeouted;
		public bool IsTimeouted {
			get { return isTimeouted; }
			set {
				isTimeouted = value;
				NotifyPropertyChanged("IsTimeouted");
			}
		}

		internal String guidTargetUser;

		public ParkedCallEntry(ParkedCallsControl parent, ICall call, String _from, String _for, String _info, int _callstate,
			bool _isDiverted, int _listIndex)
            : base(call, _from, _for, _info, _callstate, _isDiverted, _listIndex) {
            
			this.parent =					parent;
		}

		/// <summary>
		/// The flag is set only once, so the parent's count rises once per entry; with alarmTimeout
		/// 60 it flips at the first update at or past 60 seconds, and a limit of 0 or less turns
		/// the check off.
		/// </summary>
		protected override void DurationUpdated() {
			if (!IsTimeouted) {
				if (parent.alarmTimeout > 0) {
					if (TimeDuration.TotalSeconds >= parent.alarmTimeout) {
						IsTimeouted = true;
						parent.IncrementTimeoutedCallsCount();
					}
				}
			}
		}
	}
}
