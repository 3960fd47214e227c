/*
 * Drives an auto-sliding menu Border with two lazily created DispatcherTimers. The show timer
 * waits 250 ms and opens the panel only if the mouse is still over its thumb. The hide timer
 * collapses the panel unless a related context menu is open, in which case it re-arms itself. The
 * base virtuals do nothing. BFTopMenuPanelLogic animates Height up to 30, and BFTabsMenuPanelLogic
 * animates Width up to MaxWidth. Both tick handlers stop their own timer first, so each timer acts
 * as a one-shot that is restarted on demand.
 */
using System;

using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using pelvovo.appwebsocket;

#pragma warning disable 1591

namespace switchboard
{
    class BFMenuPanelLogic
    {
        protected System.Windows.Controls.Border menuPanel;
        protected BFControl bfControl;
        /// <summary>
        /// Duration in milliseconds of both the opening and the closing animation.
        /// </summary>
        protected double panelAnimationMS = 250;
        /// <summary>
        /// Re-arm delay used by the top panel while one of its context menus stays open.
        /// </summary>
        internal int hide_default_ms = 250;
        System.Windows.Threading.DispatcherTimer hideMenuTimer;
        /// <summary>
        /// Interval last applied to hideMenuTimer, so the TimeSpan is only reassigned when a caller
        /// asks for a different delay.
        /// </summary>
        internal int hide_last_ms;
        System.Windows.Threading.DispatcherTimer showMenuTimer;

        public BFMenuPanelLogic(System.Windows.Controls.Border menuPanel, BFControl bfControl)
        {
            this.menuPanel = menuPanel;
            this.bfControl = bfControl;
            // Starts collapsed, so IsMenuPanelOpen reports false until ShowMenuPanel runs.
            this.menuPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Collapses the panel at once, with no animation, and leaves both timers as they are.
        /// </summary>
        internal virtual void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.menuPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// When the panel is closed, it opens it and arms a 5000 ms auto-hide. When it is open, it
        /// animates it shut without touching the timers.
        /// </summary>
        internal void ToggleMenuPanel()
        {
            if (!this.IsMenuPanelOpen())
            {
                ShowMenuPanel();
                this.HideMenuTimerStart(5000);
                return;
            }
            this.HideMenuPanel();
        }

        /// <summary>
        /// On the first call the timer is created with interval_ms. Later calls reassign Interval
        /// only if it differs from hide_last_ms. For example, 5000 then 250 changes the interval to
        /// 250, and hide_last_ms becomes 250.
        /// </summary>
        internal void HideMenuTimerStart(int interval_ms)
        {
            if (hideMenuTimer == null)
            {
                hideMenuTimer = new System.Windows.Threading.DispatcherTimer();
                hideMenuTimer.Tick += new EventHandler(HideMenuTimer_Tick);
                this.hideMenuTimer.Interval = new TimeSpan(0, 0, 0, 0, interval_ms);
                this.hide_last_ms = interval_ms;
            }
            if (hide_last_ms != interval_ms)
            {
                // timeout changed => update interval
                hideMenuTimer.Interval = new TimeSpan(0, 0, 0, 0, interval_ms);
            }
            // save once to enable reuse later
            hide_last_ms = interval_ms;
            hideMenuTimer.Start();
        }

        internal void HideMenuTimerStop()
        {
            if (hideMenuTimer != null)
            {
                this.hideMenuTimer.Stop();
            }
        }

        /// <summary>
        /// The 250 ms delay is fixed and is set only when the timer is created.
        /// </summary>
        internal void ShowMenuTimerStart()
        {
            if (showMenuTimer == null)
            {
                this.showMenuTimer = new System.Windows.Threading.DispatcherTimer();
                this.showMenuTimer.Tick += new EventHandler(ShowMenuTimer_Tick);
                this.showMenuTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            }
            this.showMenuTimer.Start();
        }

        internal void ShowMenuTimerStop()
        {
            if (this.showMenuTimer != null)
            {
                this.showMenuTimer.Stop();
            }
        }

        internal virtual void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The base reports never open, so ToggleMenuPanel on the base class would always take the
        /// show path.
        /// </summary>
        internal virtual bool IsMenuPanelOpen()
        {
            return false;
        }

        internal virtual void HideMenuPanel()
        {
        }

        internal virtual void ShowMenuPanel()
        {
        }

        protected virtual void ShowMenuTimer_Tick(object sender, EventArgs e)
        {
        }

        protected virtual void HideMenuTimer_Tick(object sender, EventArgs e)
        {
        }

    } // endof class BFMenuPanelLogic

    /// <summary>
    /// Slides the top menu vertically by animating Height.
    /// </summary>
    class BFTopMenuPanelLogic : BFMenuPanelLogic
    {
        public BFTopMenuPanelLogic(System.Windows.Controls.Border menuPanel, BFControl bfControl)
            : base(menuPanel, bfControl)
        {
        }

        internal override void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the panel's current Visibility rather than the event arguments, and refreshes
            // the erase button tooltip whenever the panel is visible.
            Visibility newVal = this.menuPanel.Visibility;
            if (newVal == Visibility.Visible)
            {
                this.bfControl.SetEraseButtonToolTip();
            }
        }

        internal override bool IsMenuPanelOpen()
        {
            // Requires both conditions because hiding only animates Height to 0 and leaves
            // Visibility as Visible. Height reads the animated value, so a fully slid-in panel
            // counts as closed.
            return this.menuPanel.Visibility == Visibility.Visible && this.menuPanel.Height > 0;
        }

        internal override void HideMenuPanel()
        {
            // Heights of 0.1 or less are treated as already closed and are not animated.
            if (this.menuPanel != null && this.menuPanel.Height > 0.1) // low values create harmless but useless animation
            {
                TimeSpan duration = TimeSpan.FromMilliseconds(this.panelAnimationMS);
                DoubleAnimation animation = new DoubleAnimation(this.menuPanel.Height, 0, duration);
                this.menuPanel.BeginAnimation(FrameworkElement.HeightProperty, animation);
            }
        }

        internal override void ShowMenuPanel()
        {
            if (this.IsMenuPanelOpen())
            {
                return;
            }

            double newHeight = 30;
            // Stops a pending hide countdown so that it cannot close the panel that is being
            // opened.
            this.HideMenuTimerStop();
            if (this.menuPanel != null)
            {
                // Height is reset to 0 before the panel becomes visible so the animation grows it
                // from nothing to the fixed 30.
                this.menuPanel.Height = 0;
                this.menuPanel.Visibility = Visibility.Visible;

                TimeSpan duration = TimeSpan.FromMilliseconds(this.panelAnimationMS);
                DoubleAnimation animation = new DoubleAnimation(0, newHeight, duration);
                this.menuPanel.BeginAnimation(FrameworkElement.HeightProperty, animation);
            }
        }

        protected override void ShowMenuTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.ShowMenuTimerStop();
                // Opens only if the pointer is still on the thumb when the 250 ms delay ends. Any
                // exception in the tick is swallowed.
                if (bfControl.topMenuPanelThumb.IsMouseOver)
                {
                    ShowMenuPanel();
                    return;
                }
            }
            catch
            {
            }
        }

        protected override void HideMenuTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.HideMenuTimerStop();
                // A null ContextMenu counts as closed.
                bool pop_conditionAdd = this.bfControl.layoutButton.ContextMenu != null && this.bfControl.layoutButton.ContextMenu.IsOpen;
                bool pop_conditionOption = this.bfControl.optionsButtonInApp.ContextMenu != null && this.bfControl.optionsButtonInApp.ContextMenu.IsOpen;
                bool pop_condition = pop_conditionAdd || pop_conditionOption;
                // While either menu is open, the timer polls again every hide_default_ms (250 ms)
                // instead of hiding the panel under the menu.
                if (pop_condition)
                {
                    this.HideMenuTimerStart(hide_default_ms);
                    return;
                }
                this.HideMenuPanel();
            }
            catch
            {
            }
        }
    } // endof class BFTopMenuPanelLogic

    /// <summary>
    /// Slides the tabs menu horizontally by animating Width.
    /// </summary>
    class BFTabsMenuPanelLogic : BFMenuPanelLogic
    {
        public BFTabsMenuPanelLogic(System.Windows.Controls.Border menuPanel, BFControl bfControl)
            : base(menuPanel, bfControl)
        {
        }

        internal override void IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        internal override bool IsMenuPanelOpen()
        {
            // Width plays the role that Height plays for the top panel, since hiding animates
            // Width to 0 and keeps the panel Visible.
            return this.menuPanel.Visibility == Visibility.Visible && this.menuPanel.Width > 0;
        }

        internal override void HideMenuPanel()
        {
            if (this.menuPanel != null && this.menuPanel.Width > 0.1) // low values create harmless but useless animation
            {
                TimeSpan duration = TimeSpan.FromMilliseconds(this.panelAnimationMS);
                DoubleAnimation animation = new DoubleAnimation(this.menuPanel.Width, 0, duration);
                this.menuPanel.BeginAnimation(FrameworkElement.WidthProperty, animation);
            }
        }

        internal override void ShowMenuPanel()
        {
            if (this.IsMenuPanelOpen())
            {
                return;
            }

            this.HideMenuTimerStop();
            if (this.menuPanel != null)
            {
                // Before each opening, the tabs are sorted by name and the add-button menu is
                // rebuilt, so the panel reflects the current tabs.
                this.bfControl.bfTabs.SortByName();
                this.bfControl.Populate_AddButtonMenu();
                // The target width is the panel's MaxWidth, and it is read each time the panel
                // opens.
                double newWidth = this.menuPanel.MaxWidth;
                this.menuPanel.Width = 0;
                this.menuPanel.Visibility = Visibility.Visible;

                TimeSpan duration = TimeSpan.FromMilliseconds(this.panelAnimationMS);
                DoubleAnimation animation = new DoubleAnimation(0, newWidth, duration);
                this.menuPanel.BeginAnimation(FrameworkElement.WidthProperty, animation);
            }
        }

        protected override void ShowMenuTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.ShowMenuTimerStop();
                if (bfControl.tabsMenuPanelThumb.IsMouseOver)
                {
                    ShowMenuPanel();
                    return;
                }
            }
            catch
            {
            }
        }

        protected override void HideMenuTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                this.HideMenuTimerStop();
                // While the add-button context menu is open, the panel stays and the check repeats
                // after 4000 ms.
                if (this.bfControl.addBFButton.ContextMenu.IsOpen)
                {
                    this.HideMenuTimerStart(4000);
                    return;
                }
                this.HideMenuPanel();
            }
            catch
            {
            }
        }
    } // endof class BFTabsMenuPanelLogic

}
