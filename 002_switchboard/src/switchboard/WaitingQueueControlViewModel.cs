/*
 * Extends the call list view model with a switch between a waiting queue view and a night switch
 * view. The ContentView setter drives WQVisibility and NightSwitchVisibility; entering the night
 * switch view loads the first waiting queue configuration from swApp.pbx into the nested
 * WqConfigViewModel, and showing that view starts a 15 second timer that switches back to the
 * queue unless a drag is in progress. ToggleContentView flips between the two views and, when
 * entering the night switch view, resets the configuration state and queries the night switch
 * asynchronously.
 */
using System.Windows;
using System.Windows.Controls;
using pelvovo.pbx;
using pelvovo.util;
using System.Threading;
using System;
using System.Text;


namespace switchboard
{
    internal class WaitingQueueControlViewModel : CallEntriesViewModel
    {
        /// <summary>
        /// Unknown has no branch of its own and is handled like WQ.
        /// </summary>
        public enum ContentViews
        {
            Unknown,
            WQ,
            NightSwitch
        }


        /// <summary>
        /// Runs in User mode and is exposed through WQConfigModel; the tooltip getter also reads
        /// it.
        /// </summary>
        public WqConfigViewModel viewModelWQConfig;

        private Visibility _toggleViewButtonVisibility;
        private Visibility _wqVisibility;
        private Visibility _nightSwitchVisibility;
        private ContentViews _contentView;
        private string nightSwitchButtonToolTip;
        /// <summary>
        /// Created on the first start and reused afterwards.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timerBackToWQ;


        public WaitingQueueControlViewModel()
        {
            ToggleViewButtonVisibility = Visibility.Visible;

            viewModelWQConfig = new WqConfigViewModel();
            viewModelWQConfig.Mode = WqConfigViewModel.ViewMode.User;


            // Running the WQ branch here collapses the night switch view, whose stop call finds no
            // timer yet, and shows the queue.
            ContentView = ContentViews.WQ;
            // Set after viewModelWQConfig exists, because the getter reads it.
            NightSwitchButtonToolTip = ResMan.GetString("strTipButtonContentToggle");
        }


        /// <summary>
        /// Exposes the view model itself through a property path; assignments are ignored.
        /// </summary>
        public object SelfRef
        {
            get
            {
                return this;
            }
            set
            {
            }
        }


        public Visibility ToggleViewButtonVisibility
        {
            get
            {
                return _toggleViewButtonVisibility;
            }
            set
            {
                _toggleViewButtonVisibility = value;
                NotifyPropertyChanged("ToggleViewButtonVisibility");
            }
        }

        public Visibility WQVisibility
        {
            get
            {
                return _wqVisibility;
            }
            set
            {
                _wqVisibility = value;
                NotifyPropertyChanged("WQVisibility");
            }
        }


        public Visibility NightSwitchVisibility
        {
            get
            {
                return _nightSwitchVisibility;
            }
            set
            {
                _nightSwitchVisibility = value;
                NotifyPropertyChanged("NightSwitchVisibility");

                // Any value other than Visible, including Hidden, stops the return timer.
                if (value == Visibility.Visible)
                {
                    TimerBackToWQ_Start();
                }
                else
                {
                    TimerBackToWQ_Stop();
                }
            }
        }

        public ContentViews ContentView
        {
            get
            {
                return _contentView;
            }
            set
            {
                _contentView = value;
                NotifyPropertyChanged("ContentView");

                switch (value)
                {
                    case ContentViews.NightSwitch:
                        {
                            // Requires swApp, which stays null when the main window is not a
                            // Window1.
                            WqConfig[] cfgs = swApp.pbx.ConfigGetWqConfig();
                            if (cfgs != null)
                            {
                                // Only the first configuration is traced and applied.
                                cfgs[0]?.Trace("WQControl-Switch-To-Nightswitch");
                                WQConfigModel.SetWqConfig(cfgs[0]);
                            }
                            // Hidden keeps the queue's layout space, unlike the Collapsed used for
                            // the night switch view.
                            WQVisibility = Visibility.Hidden;  
                            NightSwitchVisibility = Visibility.Visible;
                            break;
                        }
                    case ContentViews.WQ:
                    default:
                        {
                            // Collapsing first stops the return timer before the queue is shown.
                            NightSwitchVisibility = Visibility.Collapsed;
                            WQVisibility = Visibility.Visible;
                            break;
                        }
                }
            }
        }
        

        public WqConfigViewModel WQConfigModel
        {
            get
            {
                return viewModelWQConfig;
            }
            set
            {
            }
        }


        public string NightSwitchButtonToolTip
        {
            get
            {
                // Example: a base text "Toggle" and a state tooltip "On" give "Toggle", then a
                // line with two dashes, then "On".
                string toolTip = String.Format("{0}\r\n--\r\n{1}", nightSwitchButtonToolTip, viewModelWQConfig.GetCurrentBoolStateToolTip());
                return toolTip;
            }
            set
            {
                nightSwitchButtonToolTip = value;
                NotifyPropertyChanged("NightSwitchButtonToolTip");
            }
        }


        internal void UpdateNightSwitchButtonToolTip()
        {
            // Assigning the same value raises PropertyChanged, making bindings reread the getter
            // with the current state tooltip.
            NightSwitchButtonToolTip = nightSwitchButtonToolTip;
        }




        internal void ToggleContentView()
        {
            switch (ContentView)
            {
                case ContentViews.WQ:
                    {
                        ContentView = ContentViews.NightSwitch;
                        // Set after ContentView has applied the first configuration, so that step
                        // cannot replace this value before the asynchronous query for WQName is
                        // sent.
                        WQConfigModel.CurrentBoolState = 0;
                        swApp.pbx.WqQueryNightSwitchAsync(WQConfigModel.WQName, true, null);
                        break;
                    }
                case ContentViews.NightSwitch:
                default:
                    {
                        ContentView = ContentViews.WQ;
                        break;
                    }
            }

            // Runs after either switch.
            swApp.TrySearchSetInputFocus();
        }




        internal void TimerBackToWQ_Start()
        {
            if (timerBackToWQ == null)
            {
                timerBackToWQ = new System.Windows.Threading.DispatcherTimer();
                timerBackToWQ.Tick += new EventHandler(TimerBackToWQ_Tick);
                // 15000 ms gives 15 seconds between a start and the tick.
                timerBackToWQ.Interval = new TimeSpan(0, 0, 0, 0, 15000);
            }
            timerBackToWQ.Start();
        }


        internal void TimerBackToWQ_Stop()
        {
            if (timerBackToWQ != null)
            {
                timerBackToWQ.Stop();
            }
        }


        /// <summary>
        /// Timer Handler for returning to the WQ automatically in case of editing stopped
        /// </summary>
        private void TimerBackToWQ_Tick(object sender, System.EventArgs e)
        {
            // Any exception raised in the handler is swallowed by the empty catch.
            try
            {
                // Stopping first makes each start produce a single tick.
                TimerBackToWQ_Stop();

                // During a drag the timer is restarted, so the check repeats every 15 seconds
                // until the drag ends.
                if (DragDrop.IsDragging())
                {
                    TimerBackToWQ_Start();
                    return;
                }

                if (ContentView != ContentViews.WQ)
                {
                    // Switching to WQ collapses the night switch view, which calls the stop path
                    // again.
                    ContentView = ContentViews.WQ;
                }

            }
            catch
            {
            }
        }
    }
}
