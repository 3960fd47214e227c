using System;
using System.Windows;
using System.Windows.Threading;

/*
 * any disconnect while a session is in progress will cut the session
 * - after a specific time the re-connect will be initiated (timer ticks)
 * - if it fails the re-connect will be repeated (up to 100 times)
 * - leaving the Disconnected session state stops timing
 */

namespace switchboard {

	/// <summary>
	/// startup and restart service
	/// for RestartSession() see Window1.cs
	/// </summary>
	internal class SessionReconnect {

		/// <summary>
		/// The timer ticks once a second. Counting down from 15 triggers RestartSession on the 16th
		/// tick, about 16 seconds after Start or Continue.
		/// </summary>
		private int resetValue_countDownReconnecting	= 15;
		private int max_countReconnectContinue			= 100;
		private int countReconnectContinue				= 0;
		internal ulong countRestartSession				= 0;
		internal ulong countConnectedSession			= 0;

		private TimeSpan reconnectTick	= new TimeSpan(0, 0, 0, 0, 1000);
		private DispatcherTimer reconnectTimer;
		private ISwitchboardApp swApp;
		
		public bool isReconnecting;

		/// <summary>
		/// Stored on the session meter, which requires swApp to be a Window1; any other
		/// implementation fails the cast.
		/// </summary>
		private int countDownReconnecting {
			get {
				return ((Window1)swApp).sessionOMeter.CountDown;
			}

			set {
				((Window1)swApp).sessionOMeter.CountDown = value;
			}
		}

		#region private members & functions

		private void ReconnectCountDown() {
			
			switch (swApp.currentScreen) {

				// Configuration

				case ISwitchboardScreen.Configuration:
				case ISwitchboardScreen.ConfigurationLogin: {

					Stop();
				}
				break;

				default: {

					// The post-decrement tests the old value, so the restart fires when 0 is
					// reached.
					if (0 >= countDownReconnecting--) {
						isReconnecting = false;
						countDownReconnecting = 0;
						((Window1)swApp).RestartSession();
					}
				}
				break;
			}
		}

		private void ReconnectTimerStart() {
			ReconnectTimerStop();

			// Created and subscribed once. Later starts reuse it, so Tick is never handled twice.
			if (null == reconnectTimer) {
				reconnectTimer = new DispatcherTimer();
				reconnectTimer.Tick += new EventHandler(ReconnectTimer_Tick);
				reconnectTimer.Interval = reconnectTick;
			}

			reconnectTimer.Start();
		}

		private void ReconnectTimerStop() {
			if (null != reconnectTimer) {
				reconnectTimer.Stop();
			}
		}

		#endregion

		#region Event Handlers

		private void ReconnectTimer_Tick(object sender, EventArgs e) {													// clock for (re-)connect 
			try {
				// Stopped first, and restarted only while the meter is still Disconnected and
				// reconnecting, so any other state ends the timing. An exception also leaves it
				// stopped.
				ReconnectTimerStop();
				if (SessionOMeterControl.State.Disconnected == ((Window1)swApp).sessionOMeter.SessionState && isReconnecting) {
					ReconnectCountDown();
					ReconnectTimerStart();
				}
			} catch {
			}
		}

		#endregion

		public SessionReconnect(ISwitchboardApp swApp) {
			this.swApp = swApp;
		}

		/// <summary>
		/// start the session ReconnectTimer
		/// </summary>
		public void Start() {

			if (((Window1)swApp).demoExpired) {
				return;
			}

			if (SessionOMeterControl.State.Disconnected == ((Window1)swApp).sessionOMeter.SessionState) {
				isReconnecting = true;
				countDownReconnecting = resetValue_countDownReconnecting;
				countReconnectContinue = 0;
				ReconnectTimerStart();
			}
		}

		/// <summary>
		/// delayed restart of the session while it is disconnected,
		/// limited to max_countReconnectContinue attempts
		/// </summary>
		public void Continue() {

			if (((Window1)swApp).demoExpired) {
				return;
			}

			// The counter may run from 0 through 100, allowing up to 101 continues after a Start,
			// which resets it.
			if (SessionOMeterControl.State.Disconnected == ((Window1)swApp).sessionOMeter.SessionState && countReconnectContinue <= max_countReconnectContinue) {
				isReconnecting = true;
				countDownReconnecting = resetValue_countDownReconnecting;
				ReconnectTimerStart();

				countReconnectContinue++;
			}
		}

		public void Stop() {
			ReconnectTimerStop();
			isReconnecting = false;
			countDownReconnecting = -1;
		}
	} // Session Reconnect
} // namespace switchboard
