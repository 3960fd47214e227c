/*
 * A WPF user control that hosts a set of tabs (held by BFTabs) and two auto-hiding menu panels,
 * each driven by a BFMenuPanelLogic. The constructor sets the view model as DataContext, then
 * Startup creates bfTabs and shows the main tab, and only after that are the two panel logic
 * objects built. XAML event handlers and routed commands mostly forward to bfTabs or to the panel
 * logic. The internal methods let the owning code pass PBX updates, proxy updates, persistence
 * reads and writes, and key presses down to bfTabs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Xml;

using pelvovo.util;

namespace switchboard
	{
	public partial class BFControl : UserControl
		{
		/// <summary>
		/// Address and location passed in at construction and kept for the lifetime of the control.
		/// </summary>
		internal string ip;
		internal string location;
		/// <summary>
		/// Also set as the DataContext, so bindings such as TextAllowEdit and EraseButtonToolTip
		/// read and write through it.
		/// </summary>
		internal BFControlViewModel viewModel;
		/// <summary>
		/// The handlers in the two panel regions below forward to these two logic objects, one per
		/// menu panel.
		/// </summary>
		internal BFMenuPanelLogic topMenuPanelLogic;
		internal BFMenuPanelLogic tabsMenuPanelLogic;
		/// <summary>
		/// Set only by SetTabsViewModel, which also binds the tab list to it.
		/// </summary>
		private BFTabsViewModel tabsViewModel;
		internal BusyFields parent;
		internal BFTabs bfTabs;
		/// <summary>
		/// Assigned in Startup only when the main window is a Window1; otherwise it stays null.
		/// </summary>
		internal ISwitchboardApp swApp;

		#region construction

		public BFControl(
			BusyFields parent,
			string ip,
			string location )
			{
			InitializeComponent();

			viewModel = new BFControlViewModel( this );
			this.DataContext = viewModel;

			this.ip = ip;
			this.location = location;

			// Startup creates bfTabs, and nearly every handler below dereferences it, so it has to
			// run inside the constructor and before the panel logic objects are created.
			Startup( parent );

			topMenuPanelLogic = new BFTopMenuPanelLogic( topMenuPanel, this );
			tabsMenuPanelLogic = new BFTabsMenuPanelLogic( tabsMenuPanel, this );
			}

		private void UserControl_SizeChanged( object sender, SizeChangedEventArgs e )
			{
			Apply_SizeChanged( sender, e );
			}

		#region topMenuPanel event handler

		private void topMenuPanel_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
			{
			topMenuPanelLogic.MouseLeftButtonUp( sender, e );
			}

		private void topMenuPanel_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
			{
			topMenuPanelLogic.IsVisibleChanged( sender, e );
			}

		private void topMenuPanel_MouseLeave( object sender, MouseEventArgs e )
			{
			// Leaving the panel starts the hide timer with its default delay, and entering it
			// again stops that timer, so the panel stays open while the pointer is over it;
			// marking the event handled keeps it from travelling further.
			e.Handled = true;
			topMenuPanelLogic.HideMenuTimerStart( topMenuPanelLogic.hide_default_ms );
			}

		private void topMenuPanel_MouseEnter( object sender, MouseEventArgs e )
			{
			e.Handled = true;
			topMenuPanelLogic.HideMenuTimerStop();
			}

		private void topMenuPanelThumb_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
			{
			topMenuPanelLogic.ToggleMenuPanel();
			}

		/// <summary>
		/// Hovering over the thumb only starts a show timer and leaving cancels it, so merely
		/// crossing the thumb does not open the panel, while a click on it toggles the panel at
		/// once.
		/// </summary>
		private void topMenuPanelThumb_MouseEnter( object sender, MouseEventArgs e )
			{
			topMenuPanelLogic.ShowMenuTimerStart();
			}

		private void topMenuPanelThumb_MouseLeave( object sender, MouseEventArgs e )
			{
			topMenuPanelLogic.ShowMenuTimerStop();
			}

		#endregion

		#region tabsMenuPanel event handler

		private void tabsMenuPanel_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
			{
			tabsMenuPanelLogic.MouseLeftButtonUp( sender, e );
			}

		private void tabsMenuPanel_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
			{
			tabsMenuPanelLogic.IsVisibleChanged( sender, e );
			}

		private void tabsMenuPanel_MouseLeave( object sender, MouseEventArgs e )
			{
			e.Handled = true;
			// The tabs panel reuses the top panel's default hide delay.
			tabsMenuPanelLogic.HideMenuTimerStart( topMenuPanelLogic.hide_default_ms );
			}

		private void tabsMenuPanel_MouseEnter( object sender, MouseEventArgs e )
			{
			e.Handled = true;
			tabsMenuPanelLogic.HideMenuTimerStop();
			}

		private void tabsMenuPanelThumb_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
			{
			tabsMenuPanelLogic.ToggleMenuPanel();
			}

		private void tabsMenuPanelThumb_MouseEnter( object sender, MouseEventArgs e )
			{
			tabsMenuPanelLogic.ShowMenuTimerStart();
			}

		private void tabsMenuPanelThumb_MouseLeave( object sender, MouseEventArgs e )
			{
			tabsMenuPanelLogic.ShowMenuTimerStop();
			}

		#endregion

		#region erase button clicked

		private void eraseButton_Click( object sender, RoutedEventArgs e )
			{
			// Removes the currently selected entries from the database, then gives input focus
			// back to the search field.
			bfTabs.SelectionDeleteFromDB();
			swApp.TrySearchSetInputFocus();
			}
		#endregion

		#region text field edit lock handler
		private void lockTextButton_Click( object sender, RoutedEventArgs e )
			{
			viewModel.TextAllowEdit = false;
			}

		private void unlockTextButton_Click( object sender, RoutedEventArgs e )
			{
			viewModel.TextAllowEdit = true;
			}
		#endregion

		#region Layout-Menu
		#region Layout Menu Click
		private void layoutButton_Click( object sender, RoutedEventArgs e )
			{
			e.Handled = true;
			// The main button cycles through layouts via bfTabs, while the items below each set a
			// fixed layout index from 0 to 5.
			bfTabs.ToggleBFEntryLayOut();
			swApp.TrySearchSetInputFocus();
			}

		private void layout0_Click( object sender, RoutedEventArgs e )
			{
			e.Handled = true;
			bfTabs.SetBFEntryLayOut( 0 );
			}

		private void layout1_Click( object sender, RoutedEventArgs e )
			{
			e.Handled = true;
			bfTabs.SetBFEntryLayOut( 1 );
			}

		private void layout2_Click( object sender, RoutedEventArgs e )
			{
			e.Handled = true;
			bfTabs.SetBFEntryLayOut( 2 );
			}

		private void layout3_Click( object sender, RoutedEventArgs e )
			{
			e.Handled = true;
			bfTabs.SetBFEntryLayOut( 3 );
			}

		private void layout4_Click( object sender, RoutedEventArgs e )
			{
			e.Handled = true;
			bfTabs.SetBFEntryLayOut( 4 );
			}

		private void layout5_Click( object sender, RoutedEventArgs e )
			{
			e.Handled = true;
			bfTabs.SetBFEntryLayOut( 5 );
			}
		#endregion

		#region Window Control Buttons
		private void bfTwoWindows_Checked( object sender, RoutedEventArgs e )
			{
			// These three Checked handlers only set the parent's placement property, one value per
			// button.
			parent.BFControlPosition = BFControlPosition.SeparateWindow;
			}

		private void bfOneWindow_Checked( object sender, RoutedEventArgs e )
			{
			parent.BFControlPosition = BFControlPosition.InMainWindow;
			}

		private void bfOneWindowLeft_Checked( object sender, RoutedEventArgs e )
			{
			parent.BFControlPosition = BFControlPosition.InMainWindowLeft;
			}
		#endregion

		#endregion

		#region Erase-Button
		private void eraseButton_MouseEnter( object sender, MouseEventArgs e )
			{
			// Rebuilt on every hover, so the tooltip count matches the selection at that moment.
			SetEraseButtonToolTip();
			}
		#endregion

		#region AddBF - Popup
		private void BFAdd_Click( object sender, RoutedEventArgs e )
			{
			// Takes the same path as the free-text menu item.
			AddBF( "PARAM_FreeText" );
			}
		#endregion

		#region BFTab - Listbox
		/// <summary>
		/// Created once, the first time the menu is populated; later calls clear its children and
		/// refill them.
		/// </summary>
		MenuItem miAdd;

		private void listBoxTabs_SelectionChanged( object sender, SelectionChangedEventArgs e )
			{
			// The tabs view model can still be null when selection events fire, and nothing can be
			// shown then.
			if ( bfTabs.viewModel == null )
				{
				return;
				}

			BFTabsViewModel.BFTabEntry curSelectedItem =
				bfTabs.viewModel.SelectedItem as BFTabsViewModel.BFTabEntry;

			if ( curSelectedItem != null )
				{
				// A null selection, for example after deselecting, is ignored.
				bfTabs.ShowTabByGuid( curSelectedItem.Guid );
				}
			}

		private void listBoxTabs_Loaded( object sender, RoutedEventArgs e )
			{
			// The list's DataContext is set both here on load and in SetTabsViewModel, whichever
			// runs later wins.
			listBoxTabs.DataContext = bfTabs.viewModel;
			}

		internal void SetTabsViewModel( BFTabsViewModel viewModel )
			{
			tabsViewModel = viewModel;
			listBoxTabs.DataContext = viewModel;
			}

		/// <summary>
		/// Handles a mode change of a tab's editable title. Enter and leaving edit mode both commit
		/// the text as the tab's new name; entering edit mode does nothing. Because success starts
		/// as true, only a failed rename restores the saved text, and only when there is saved
		/// text.
		/// </summary>
		private void MyEditableTextBlockModeChanged( object sender, RoutedEventArgs e )
			{
			e.Handled = true; // don't let event control get execute 

			MyEditableTextBlockControl control = e.OriginalSource as MyEditableTextBlockControl;
			BFTabsViewModel.BFTabEntry context = ((control != null)
				? control.DataContext as BFTabsViewModel.BFTabEntry
				: null);

			MyEditableTextBlockModeChangedArgs arg = e as MyEditableTextBlockModeChangedArgs;

			if ( context != null && arg != null )
				{
				bool success = true;

				switch ( arg.modeEvent )
					{
					case MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.EnterPressed:
						{
						success = bfTabs.RenameTab( context.bfCanvas, arg.curText );
						swApp.TrySearchSetInputFocus();
						break;
						}

					case MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.NonEditing:
						{
						success = bfTabs.RenameTab( context.bfCanvas, arg.curText );
						swApp.TrySearchSetInputFocus();
						break;
						}

					case MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.Editing:
						{
						break;
						}
					}

				// if there was a exceptionMessage generated restore initial text
				if ( !success )
					{
					if ( !string.IsNullOrEmpty( arg.savText ) )
						{
						control.Text = arg.savText;
						}
					}
				}
			}
		#region "options" button and its menu

		/// <summary>
		/// Builds the add menu from the current tab: a root item with a free-text child and, when
		/// the tab's group database has groups, a Groups submenu with one item per group. Each
		/// group item's parameter is the prefix plus the name, for example group Sales gives
		/// "PARAM_Group;Sales", which AddBF later strips back to "Sales".
		/// </summary>
		internal void Populate_AddButtonMenu()
			{
			BFCanvasControl bfCanvas = bfTabs.GetCurrentTab();

			// Menu-Items
			if ( miAdd == null )
				miAdd = AddMenuItem(
					null,
					ResMan.GetString( "strTipAddBF" ),
					null,
					null );
			else
				miAdd.Items.Clear();

			AddMenuItem(
				miAdd,
				ResMan.GetString( "strMenuItemFreeText" ),
				SwitchboardCommands.AddItem,
				"PARAM_FreeText" );

			// Groups as sub menu
			if ( bfCanvas.groupDB.groups.Count > 0 )
				{
				MenuItem miGroups = AddMenuItem(
					miAdd,
					ResMan.GetString( "strMenuItemGroups" ),
					null,
					null );

				foreach ( BFGroupDBEntry groupDBEntry in bfCanvas.groupDB.groups.Values )
					{
					AddMenuItem(
						miGroups,
						string.Format( "'{0}'", groupDBEntry.Name ),
						SwitchboardCommands.AddItem,
						"PARAM_Group;" + groupDBEntry.Name );
					}
				}

			{
			// add tabs context 
			List<MenuItem> itemsSelector = new List<MenuItem> { miAdd };
			// The single root item becomes the drop-down of the add button.
			addBFButton.SetDropDownItems( itemsSelector );
			}
			}

		/// <summary>
		/// Creates a menu item and, when root is given, appends it there; with a null root the item
		/// stays detached, which is how the root item miAdd is created.
		/// </summary>
		MenuItem AddMenuItem( MenuItem root, object header, ICommand command, object commandParameter )
			{
			MenuItem mi = new MenuItem();
			mi.Header = header;
			mi.Command = command;
			mi.CommandParameter = commandParameter;

			// Don't forget the Target ...
			if ( command != null )
				{
				// Targeting this control routes the command to the command bindings on this
				// control, such as AddItem_Command_Executed.
				mi.CommandTarget = this;
				}

			if ( root != null )
				{
				root.Items.Add( mi );
				}

			return mi;
			}

		private void AddItem_Command_Executed( object sender, ExecutedRoutedEventArgs e )
			{
			e.Handled = true;

			// The parameter is the string set in Populate_AddButtonMenu; when tracing is on it is
			// logged, with null shown as empty text.
			string param = e.Parameter as string;

			if ( Tracer.traceToBuf )
				{
				Tracer.WriteLine( "CMD: Add Item: param='{0}'", (param != null ? param : "") );
				}

			AddBF( param );
			}

		private void DelItem_Command_Executed( object sender, ExecutedRoutedEventArgs e )
			{
			e.Handled = true;

			string param = e.Parameter as string;

			if ( Tracer.traceToBuf )
				{
				Tracer.WriteLine( "CMD: Delete Item: param='{0}'", (param != null ? param : "") );
				}

			// The tab to remove comes from the DataContext of the element that raised the command;
			// without a tab entry there, nothing happens.
			FrameworkElement control = e.OriginalSource as FrameworkElement;
			BFTabsViewModel.BFTabEntry context = (control != null ? control.DataContext as BFTabsViewModel.BFTabEntry : null);

			if ( context != null )
				{
				bfTabs.RemoveTab( context.bfCanvas );
				}
			}
		#endregion

		/// <summary>
		/// Creates a new tab from a menu parameter and does nothing for a null or empty one. The
		/// group prefix is checked first, so a parameter containing both markers becomes a group
		/// tab named after the text with the prefix removed. A free-text parameter gives a tab with
		/// the default name from resources. Every new tab gets a fresh Guid.
		/// </summary>
		private void AddBF( string param )
			{
			if ( !string.IsNullOrEmpty( param ) )
				{
				// first BFCanvasControl is main Tab
				BFCanvasControl bfMainCanvas = bfTabs.GetMainTab();
				BFTabsViewModel.BFTabEntry bfTabTemp = null;

				if ( param.Contains( "PARAM_Group;" ) )
					{
					string groupname = param.Replace( "PARAM_Group;", "" );
					if ( groupname != null )
						{
						bfTabTemp = bfTabs.AddTab(
							groupname,
							Guid.NewGuid().ToString(),
							false );
						}
					}
				else  if ( param.Contains( "PARAM_FreeText" ) )
					{
					bfTabTemp = bfTabs.AddTab(
						ResMan.GetString( "strDefaultNewBFName" ),
						Guid.NewGuid().ToString(),
						false );
					}

				if ( bfTabTemp != null )
					{
					// The new tab is flagged as new and takes the main tab's layout, so it matches
					// the first tab.
					bfTabTemp.IsNewTab = true;
					bfTabTemp.bfCanvas.SetBFEntryLayOut( bfMainCanvas.BFEntryLayOutSelector );
					swApp.TrySearchSetInputFocus();
					}
				}
			}
		#endregion

		#region "Settings" options Button and its Menu
		/// <summary>
		/// Kept so that optionsButton_Loaded can apply the last requested visibility again whenever
		/// the button is loaded.
		/// </summary>
		private Visibility initOptionsButtonVisibility = Visibility.Visible;
		internal void SetVisibility_OptionsButtonInApp( Visibility visibility )
			{
			initOptionsButtonVisibility = optionsButtonInApp.Visibility = visibility;
			}

		private void optionsButton_Loaded( object sender, RoutedEventArgs e )
			{
			MySplitButton button = sender as MySplitButton;

			// The drop-down items are set again by the view model on every load.
			viewModel.SetBLFOptionsMenuDropDownItems( button );

			// fix visibility which got lost at switch
			button.Visibility = initOptionsButtonVisibility;
			}
		#endregion
		#endregion

		#region Startup # Shutdown
		/// <summary>
		/// The type test is exact, so a subclass of Window1 does not count. When swApp is found,
		/// this control subscribes to the app's common notifications. After that parent is stored,
		/// the tabs are created and the main tab is shown.
		/// </summary>
		private void Startup( BusyFields parent )
			{
			if ( Application.Current.MainWindow != null
					&& Application.Current.MainWindow.GetType() == typeof ( Window1 ) )
				{
				// remember swApp for deliver notification later on
				swApp = Application.Current.MainWindow as ISwitchboardApp;
				}

			if ( swApp != null )
				{
				// attach to Notification from App
				swApp.Add_SwNotify_CommonAppInfo(
					new SwNotify_CommonAppInfo( SwNotify_CommonAppInfo ) );
				}

			this.parent = parent;

			// create the tabs
			bfTabs = new BFTabs( this );

			// initial Default Tab and BFEntry with Entries from Config-File
			bfTabs.ShowTabMain();
			}
		#endregion

		#region Method Exchange with BFTabs
		/// <summary>
		/// Forwards a user database change unchanged to the tabs.
		/// </summary>
		internal void GuiUserDBUpdate(
			string ip,
			string location,
			pelvovo.pbx.IUser user,
			pelvovo.pbx.IUserDBUpdateAction action,
			pelvovo.pbx.IGroup[] oldGroups )
			{
			bfTabs.GuiUserDBUpdate( ip, location, user, action, oldGroups );
			}

		internal void GuiNotify( pelvovo.pbx.IPbxNotify notification, string info )
			{
			bfTabs.GuiNotify( notification, info );
			}

		internal void ToggleBFTab()
			{
			bfTabs.ToggleBFTab();
			}

		internal int GetNumTabs()
			{
			return bfTabs.GetNumTabs();
			}

		/// <summary>
		/// Delete does not remove anything itself; with a non-empty selection it shows the top
		/// panel, which hides again after 5000 ms unless the pointer enters it.
		/// </summary>
		internal void BFControl_KeyUp( object sender, KeyEventArgs e )
			{
			switch ( e.Key )
				{
				case Key.Delete:
					if ( bfTabs.SelectionGetCount() > 0 )
						{
						// show the menu only, if something is selected
						topMenuPanelLogic.ShowMenuPanel();
						topMenuPanelLogic.HideMenuTimerStart( 5000 );
						}

					break;
				}
			}

		#region handle resize event

		private void Apply_SizeChanged( object sender, SizeChangedEventArgs e )
			{
			// Passes the control's new width and height to the tabs.
			bfTabs.SetSize( e.NewSize.Width, e.NewSize.Height );
			}
		#endregion

		internal void SetEraseButtonToolTip()
			{
			// The resource format string receives the number of selected objects as its first
			// argument.
			viewModel.EraseButtonToolTip = string.Format(
				ResMan.GetString( "formatStrDeleteObjects" ),
				bfTabs.SelectionGetCount() );
			}

		internal void SetDefaultPersistenceInfo()
			{
			bfTabs.SetDefaultPersistenceInfo();
			}

		internal void WritePersistenceInfo( XmlDocument doc, XmlNode statesNode )
			{
			bfTabs.WritePersistenceInfo( doc, statesNode );
			}

		internal void ReadPersistenceInfo( XmlDocument doc )
			{
			bfTabs.ReadPersistenceInfo( doc );
			// Persisted state is read first and only then is the tab set initialised with the main
			// tab.
			bfTabs.InitWithMainTab();
			}

		internal void GuiUpdateLocationProxy(
			string url,
			string location,
			bool isNewProxy,
			bool soapExclude,
			string error,
			bool removed,
			bool isRoot )
			{
			bfTabs.GuiUpdateLocationProxy( url, location, isNewProxy, soapExclude, error, removed, isRoot );
			}

		private void SwNotify_CommonAppInfo( ICommonAppInfo info, params object[] arg )
			{
			// Only Activated is handled and brings the parent to the front; every other
			// notification is ignored.
			switch ( info )
				{
				case ICommonAppInfo.Activated:
					parent.BringBusFieldToFront();
					break;
				}
			}

		/// <summary>
		/// Asks the PBX for an entry's calls only when a PBX exists, the entry has Alert or Channel
		/// above zero, and the entry's h323 value is not filtered for privacy. For example, Alert 0
		/// with Channel 1 sends a request if the entry is not filtered. The request runs
		/// asynchronously and carries the entry, the view model and the tooltip as its context. In
		/// every other case the view model's calls are cleared.
		/// </summary>
		internal void PbxGetCallsInfo( BFEntry bfe, BFEntryToolTipViewModel vm, ToolTip tt )
			{
			if ( swApp.pbx != null )
				{
				if ( bfe.Alert > 0 || bfe.Channel > 0 )
					{
					if ( !swApp.IsPrivacyCallFiltered( bfe.h323 ) )
						{
						BFGetCallsContextInfo contextInfo = new BFGetCallsContextInfo( bfe, vm, tt );
						swApp.pbx.PbxGetCallsAsync( contextInfo, bfe.Name, bfe.location );
						return;
						}
					}
				}
			// no request: no calls of an earlier hover are shown
			vm.ClearCalls();
			}
		#endregion
		}
	}
