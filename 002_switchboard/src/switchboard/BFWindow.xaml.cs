/*
 * Hosts the busy-field control in a separate top-level window and turns keys pressed there into
 * shortcut and menu actions. The view model is the data context, and busyFields must be set by the
 * owner before the window closes. Closing sets isClosing and then hands teardown to
 * BusyFields.CloseSeparateWindow.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using pelvovo.util;
using pelvovo.pbx;

namespace switchboard
{
	/// <summary>
	/// Interaction-Logik für BFWindow.xaml
	/// </summary>
	public partial class BFWindow : Window
	{
		internal BusyFields busyFields;
		internal bool isClosing = false;
		internal BFWindowViewModel viewModel;

		private void BFWindowClosing()
		{
			// Must come before CloseSeparateWindow, which calls Close only when this flag is
			// false, so the window is not closed a second time.
			isClosing = true;
			busyFields.CloseSeparateWindow();
		}

		public BFWindow()
		{
			InitializeComponent();

			viewModel = new BFWindowViewModel();
			this.DataContext = viewModel;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			BFWindowClosing();
		}

		private void Window_DragEnter(Object sender, DragEventArgs e)
		{
			this.Focus();
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Shortcuts
			if (viewModel.swApp != null &&
				0 != viewModel.swApp.ProcessShortcut(viewModel.swApp as Window,
				Keyboard.Modifiers, e.Key, true))
			{
				e.Handled = true;
			}
		}

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			// A null location resolves to the default location, and a control is created if none
			// exists yet.
			BFControl bfc = busyFields.GetOrAddBF(null);

			switch (e.Key)
			{
				case Key.Escape:
					if(bfc != null){
						bfc.topMenuPanelLogic.HideMenuPanel();
					}

					viewModel.swApp.TrySearchSetInputFocus();
					e.Handled = true;
				break;

				case Key.Delete:
					if (bfc != null)
					{
						bfc.BFControl_KeyUp(sender, e);
					}
					e.Handled = true;
				break;

				// Alt combinations and F10 arrive as Key.System, with the real key in SystemKey.
				case Key.System:
					switch (e.SystemKey)
					{
						case Key.F10:
						e.Handled = true;
						if (bfc != null)
						{
							bfc.topMenuPanelLogic.ToggleMenuPanel();
						}
						break;
					}
				break;
			}
		}

	} // end of BFWindow

}
