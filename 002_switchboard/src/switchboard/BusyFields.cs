/*
 * Manages the busy-field control (BFControl) and moves it between three hosts: a separate
 * BFWindow, the centre of the main window, or the main window's left panel. Controls are kept in a
 * hashtable keyed by location, and the callers shown here look them up under the default location.
 * BFWindowConfig holds the separate window's geometry, which is saved in the main settings
 * document. The position, column widths, flags and each control's content go to swbusyfield.xml,
 * which is rewritten only when its XML differs from the copy loaded at startup. Setting
 * BFControlPosition first detaches the control from its current parent panel, since a WPF element
 * can have only one parent. PBX notifications and asynchronous call and directory results are
 * routed to the default control or to the objects carried in the context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Collections;
using System.Xml;
using pelvovo.util;
using pelvovo.pbx;

namespace switchboard
{
	/// <summary>
	/// Holds the separate window's state and geometry. Until values are read from the settings
	/// document or captured from a live window, it holds Normal, 0,0 and 800x600.
	/// </summary>
	public class BFWindowConfig
	{
		internal WindowState windowState;

		/// <summary>
		/// Applied to the window on creation, and refreshed from the live window when it is saved
		/// or closed.
		/// </summary>
		internal double left, top, width, height;

		// last location
		internal String lastLocation;

		public BFWindowConfig()
		{
			SetConfig(null, true);
		}

		internal void SetDefaultPersistenceInfo()
		{
			SetConfig(null, true);
		}

		/// <summary>
		/// SetConfig first captures the live window; with a null window the last stored values are
		/// written. It then appends one guistate element named BFWindow under parent, and leaves
		/// out last-location when it is empty.
		/// </summary>
		internal void WritePersistenceInfo(XmlDocument doc, XmlNode parent, BFWindow bfWindow)
		{
			SetConfig(bfWindow, false);
			XmlNode node = doc.CreateNode(XmlNodeType.Element, "guistate", null);
			XmlAttribute attr = doc.CreateAttribute("name");

			attr.Value = "BFWindow";
			node.Attributes.Append(attr);

			attr = doc.CreateAttribute("windowState");
			attr.Value = windowState.ToString();
			node.Attributes.Append(attr);

			Util.WriteAttribute_Double(doc, node, "width", width);
			Util.WriteAttribute_Double(doc, node, "height", height);
			Util.WriteAttribute_Double(doc, node, "left", left);
			Util.WriteAttribute_Double(doc, node, "top", top);
			if ((lastLocation != null) && (lastLocation.Length > 0))
			{
				attr = doc.CreateAttribute("last-location");
				attr.Value = lastLocation;
				node.Attributes.Append(attr);
			}

			parent.AppendChild(node);
		}

		/// <summary>
		/// Only the first guistate named BFWindow is used, and attributes it does not contain keep
		/// their current values. A malformed number or state name throws from Double.Parse or
		/// Enum.Parse.
		/// </summary>
		internal void ReadPersistenceInfo(XmlDocument doc)
		{
			XmlNodeList list;

			list = doc.SelectNodes("//switchboard/guistates/guistate[@name='BFWindow']");

			if ((list != null) && (list.Count >= 1))
			{
				foreach (XmlAttribute attr in list[0].Attributes)
				{
					if ("width".Equals(attr.Name))
					{
						width = Double.Parse(attr.Value);
					}
					else if ("height".Equals(attr.Name))
					{
						height = Double.Parse(attr.Value);
					}
					else if ("left".Equals(attr.Name))
					{
						left = Double.Parse(attr.Value);
					}
					else if ("top".Equals(attr.Name))
					{
						top = Double.Parse(attr.Value);
					}
					else if ("windowState".Equals(attr.Name))
					{
						windowState = (WindowState)Enum.Parse(typeof(WindowState), attr.Value);
					}
					else if ("last-location".Equals(attr.Name))
					{
						lastLocation = attr.Value;
					}
				}
			}
		}

		/// <summary>
		/// Only position and size are set here. When the state is Maximized, BusyFields applies it
		/// later through its timer.
		/// </summary>
		internal void ApplyConfig(BFWindow bfWindow)
		{
			if (bfWindow == null)
			{
				return;
			}

			bfWindow.Left = left;
			bfWindow.Top = top;
			bfWindow.Width = width;
			bfWindow.Height = height;
		}

		/// <summary>
		/// With forceInit the window is ignored and defaults are restored. Otherwise a null window
		/// leaves the stored values unchanged.
		/// </summary>
		internal void SetConfig(BFWindow bfWindow, bool forceInit)
		{
			if (forceInit)
			{
				windowState = WindowState.Normal;
				left  = top = 0.0;
				width = 800.0;
				height = 600.0;
				return;
			}

			if (bfWindow == null)
			{
				return;
			}

			windowState = bfWindow.WindowState;
			left = bfWindow.Left;
			top = bfWindow.Top;
			width = bfWindow.Width;
			height = bfWindow.Height;
		}
	}

	public class BusyFields : ISwitchboardPersistenceHandler
	{
		/// <summary>
		/// Key under which the busy-field control is stored and looked up.
		/// </summary>
		private String defaultLocation = "allinone";
		internal ISwitchboardApp swApp;
		/// <summary>
		/// Controls keyed by location string; the constructor creates the entry for the default
		/// location.
		/// </summary>
		private Hashtable bfs = new Hashtable(20);

		internal BFWindow bfWindow;
		internal BFWindowConfig bfConfig = new BFWindowConfig();
		/// <summary>
		/// Set when reading the configuration throws. WritePersistenceInfo checks it so that a
		/// failed start does not overwrite the saved files.
		/// </summary>
		private bool fatalError_ConfigRead = false;
		#region PersistenceInfo-Identifier

		private String _persistenceInfoName = null;

		public String persistenceInfoName
		{
			get { return _persistenceInfoName; }
			set { _persistenceInfoName = value; }
		}

		#endregion

		private BFControlPosition bfControlPosition = BFControlPosition.unknown;

		/// <summary>
		/// The setter performs the move at once. Assigning SeparateWindow re-shows the window even
		/// if it is already there. Both main-window cases do nothing when the value is unchanged,
		/// and unknown only stores the value.
		/// </summary>
		internal BFControlPosition BFControlPosition
		{
			get
			{
				return bfControlPosition;
			}
			set
			{
				BFControlPosition bfControlPositionOld = bfControlPosition;
				bfControlPosition = value;

				switch (bfControlPosition)
				{
					case BFControlPosition.SeparateWindow:
					// The busy field leaves the main window's search screens, so the PBX search is
					// shown there instead.
					swApp.RemoveSearchScreen(ISearchScreen.BusyField);
					swApp.ShowSearchScreen(ISearchScreen.PbxSearch);
					ShowSeparateWindow(null);
					if (swApp.currentSearchHandler != null)
					{
						swApp.currentSearchHandler.SwSearchSetFocusOnSearchBox();
					}
					break;

					case BFControlPosition.InMainWindow:
						if(value == bfControlPositionOld){break;} // Already in main window
					ShowInAppWindow();
					swApp.ShowSearchScreen(ISearchScreen.BusyField);
					break;

					case BFControlPosition.InMainWindowLeft:
						if (value == bfControlPositionOld){break;} // Already in left window
						// Only the centre placement shows the BusyField search screen, so it is
						// removed only when the control leaves that placement.
						if(bfControlPositionOld == switchboard.BFControlPosition.InMainWindow)
					{
						swApp.RemoveSearchScreen(ISearchScreen.BusyField);
					}
					swApp.ShowSearchScreen(ISearchScreen.PbxSearch);
					ShowInAppWindowLeft();
					if (swApp.currentSearchHandler != null)
					{
						swApp.currentSearchHandler.SwSearchSetFocusOnSearchBox();
					}
					break;
				}
			}
		}

		/// <summary>
		/// The constructor sets this to true. It is saved only when false, so a missing attribute
		/// means true.
		/// </summary>
		private Boolean onAcceptSwitchToSearchScreen;
		internal Boolean OnAcceptSwitchToSearchScreen
		{
			get
			{
				return onAcceptSwitchToSearchScreen;
			}
			set
			{
				onAcceptSwitchToSearchScreen = value;
			}
		}

		/// <summary>
		/// Expects the application's main window to be a Window1 acting as ISwitchboardApp, because
		/// swApp is used at once to register for the app-closing notification.
		/// </summary>
		public BusyFields()
		{
			persistenceInfoName = "bf";

			if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(switchboard.Window1))
			{
				swApp = (ISwitchboardApp) Application.Current.MainWindow;
			}

			swApp.Add_SwAppClosing(new SwAppClosing(SwNotify_AppClosing));

			GetOrAddBF(defaultLocation);
			OnAcceptSwitchToSearchScreen = true;
		}

		/// <summary>
		/// The live window is reset to 200,200 at 800x600, while the stored config is reset to 0,0.
		/// </summary>
		public void SetDefaultPersistenceInfo()
		{
			bfConfig.SetDefaultPersistenceInfo();
			if (bfs == null)
			{
				return;
			}

			if (bfWindow != null)
			{
				bfWindow.Left   = 200.0;
				bfWindow.Top    = 200.0;
				bfWindow.Width  = 800.0;
				bfWindow.Height = 600.0;
				bfWindow.WindowState = WindowState.Normal;
			}

			// The loop stops at the first entry that is not a BFControl rather than skipping it.
			foreach (DictionaryEntry item in bfs)
			{
				BFControl bf = item.Value as BFControl;
				if (bf == null)
				{
					break;
				}

				bf.SetDefaultPersistenceInfo();
			}
		}

		/// <summary>
		/// Copy of swbusyfield.xml as loaded at startup, used to avoid rewriting an unchanged file.
		/// </summary>
		private XmlDocument docBusyField = null;

		/// <summary>
		/// Writes the window geometry into the caller's main document. The position, flags and each
		/// control's content go into a separate document saved as swbusyfield.xml in application
		/// data.
		/// </summary>
		public void WritePersistenceInfo(XmlDocument mainDoc, XmlNode mainNode)
		{
			if (this.fatalError_ConfigRead == true)
			{
				// Shutdown. Do not overwrite an valid persistent-File because of an invalid config on startup.
				return;
			}

			XmlDocument bfDoc = new XmlDocument();
			XmlDeclaration xmldecl;
			xmldecl = bfDoc.CreateXmlDeclaration("1.0","UTF-8",null);
			XmlNode swNode = bfDoc.CreateNode(XmlNodeType.Element, "switchboard", null);
			XmlNode statesNode = bfDoc.CreateNode(XmlNodeType.Element, "guistates", null);

			bfDoc.AppendChild(xmldecl);
			bfDoc.AppendChild(swNode);
			swNode.AppendChild(statesNode);

			WriteGlobalPersistenceInfo(bfDoc, statesNode);

			// BFControl - Config
			bfConfig.WritePersistenceInfo(mainDoc, mainNode, bfWindow);

			// BFControl-Content
			if (bfs == null)
			{
				return;
			}
			foreach (DictionaryEntry item in bfs)
			{
				BFControl bf = item.Value as BFControl;
				if (bf == null)
				{
					break;
				}

				bf.WritePersistenceInfo(bfDoc, statesNode);
			}

			String xmlDocAsString = bfDoc.OuterXml;
			// If nothing changed since startup the strings are equal and the file is not written.
			// If the file was never loaded, it is always written.
			if (xmlDocAsString != null && ((docBusyField == null) || (String.Compare(xmlDocAsString, docBusyField.OuterXml) != 0)))
			{
				UtilFileIO.WriteToApplicationData("swbusyfield.xml", bfDoc);
			}
			bfDoc.RemoveAll();
		}

		/// <summary>
		/// Column widths are stored as the WidthCol1 strings of both in-app panels and read back as
		/// strings.
		/// </summary>
		private void WriteGlobalPersistenceInfo(XmlDocument bfDoc, XmlNode statesNode)
		{
			XmlNode node;
			XmlAttribute attr;

			// <bf>
			node = bfDoc.CreateNode(XmlNodeType.Element, "bf", null);

			attr = bfDoc.CreateAttribute("bfcontrol-pos");
			attr.Value = BFControlPosition.ToString();
			node.Attributes.Append(attr);

			Window1 window1 = swApp as Window1;
			if(window1 != null)
			{
				attr = bfDoc.CreateAttribute("bfinapp-widthCol1");
				attr.Value = window1.bfInAppMainControl.viewModel.WidthCol1.ToString();
				node.Attributes.Append(attr);

				attr = bfDoc.CreateAttribute("bfinapp-left-widthCol1");
				attr.Value = window1.bfInAppLeftControl.viewModel.WidthCol1.ToString();
				node.Attributes.Append(attr);
			}

			if (this.OnAcceptSwitchToSearchScreen != true)
			{
				attr = bfDoc.CreateAttribute("OnAcceptSwitchToSearchScreen");
				attr.Value = OnAcceptSwitchToSearchScreen.ToString();
				node.Attributes.Append(attr);
			}

			// Retrieve text allow edit
			BFControl bfc = GetOrAddBF(defaultLocation);
			// GetOrAddBF creates the control if it is missing, so this check does not skip the
			// attribute.
			if (bfc != null)
			{
				attr = bfDoc.CreateAttribute("TextAllowEdit");
				attr.Value = bfc.viewModel.TextAllowEdit.ToString();
				node.Attributes.Append(attr);
			}

			// </bf>
			statesNode.AppendChild(node);
		}

		/// <summary>
		/// Applies the attributes of a bf element and ignores unknown ones. The position is only
		/// passed out through bfControlPos, so the caller decides when to move the control. A bad
		/// enum or boolean value throws.
		/// </summary>
		private void ReadGlobalPersistenceInfo(XmlNode bfNode, ref BFControlPosition bfControlPos)
		{
			// <bf>
			foreach (XmlAttribute attr in bfNode.Attributes)
			{
				if ("bfcontrol-pos".Equals(attr.Name))
				{
					bfControlPos = (BFControlPosition)Enum.Parse(typeof(BFControlPosition), attr.Value);
				}
				else if ("bfinapp-widthCol1".Equals(attr.Name))
				{
					Window1 w1 = swApp as Window1;
					if (w1 != null)
					{
						w1.bfInAppMainControl.viewModel.WidthCol1 = attr.Value;
					}

				}
				else if ("bfinapp-left-widthCol1".Equals(attr.Name))
				{
					Window1 w1 = swApp as Window1;
					if (w1 != null)
					{
						w1.bfInAppLeftControl.viewModel.WidthCol1 = attr.Value;
					}
				}
				else if ("OnAcceptSwitchToSearchScreen".Equals(attr.Name))
				{
					OnAcceptSwitchToSearchScreen = (attr.Value != null) ? Boolean.Parse(attr.Value) : true;
				}
				else if ("TextAllowEdit".Equals(attr.Name))
				{
					BFControl bfc = GetOrAddBF(defaultLocation);
					bfc.viewModel.TextAllowEdit = (attr.Value != null) ? Boolean.Parse(attr.Value) : true;
				}
			}
		}

		/// <summary>
		/// Geometry comes from the main document and everything else from swbusyfield.xml. The bf
		/// element supplies the global attributes; bf-entries supplies them only when no bf element
		/// exists. Control content is read only when bf-entries is present. Any exception is
		/// logged, marks the read as failed and is rethrown.
		/// </summary>
		public void ReadPersistenceInfo(XmlDocument mainDoc)
		{
			try
			{
				fatalError_ConfigRead = false;
				GetOrAddBF(defaultLocation);

				// BFWindowsConfig
				bfConfig.ReadPersistenceInfo(mainDoc);
				BFControlPosition bfControlPos = switchboard.BFControlPosition.unknown;

				// BFControl-Liste
				docBusyField = UtilFileIO.ReadFromApplicationData("swbusyfield.xml");
				Boolean readFromMain = true;

				// NOTE: Both: mainConfig and config within seperate BF-config-File can be valid. If the file-version-number doesn't match
				//  then the new config will be used.

				// -> "//switchboard/guistates/bf"
				String xPath = String.Format("//switchboard/guistates/bf");
				XmlNodeList bfNodeList = docBusyField.SelectNodes(xPath);
				// Indexing past the end of an XmlNodeList yields null, so bfNode is null when the
				// file has no bf element.
				XmlNode bfNode = (bfNodeList != null)? bfNodeList[0] : null;

				if (bfNode != null)
				{
					readFromMain = false; // Read from this node:
					ReadGlobalPersistenceInfo(bfNode, ref bfControlPos);
				}

				// -> "//switchboard/guistates/bf-entries"
				xPath = String.Format("//switchboard/guistates/bf-entries");
				bfNodeList = docBusyField.SelectNodes(xPath);
				if (bfNodeList != null && bfNodeList.Count >= 1)
				{
					if (readFromMain == true)
					{
						// From main document.  In order not to break the processing,
						//  it will be read as usual after an extension.
						bfNode = bfNodeList[0];
						ReadGlobalPersistenceInfo(bfNode, ref bfControlPos);
					}

					// BFControl-Content
					GetOrAddBF(defaultLocation);
					if (bfs == null)
					{
						return;
					}

					foreach (DictionaryEntry item in bfs)
					{
						BFControl bf = item.Value as BFControl;
						if (bf == null)
						{
							break;
						}

						bf.ReadPersistenceInfo(docBusyField);
					}
				}

				// display:
				if (!String.IsNullOrEmpty(bfConfig.lastLocation))
				{
					// The saved position is applied only if a last location came from the main
					// document; otherwise the control stays unplaced (unknown).
					BFControlPosition = bfControlPos;
				}
			}
			catch(Exception ex)
			{
				swApp.GuiLogException("BF: cfg-read failed!", ex);
				fatalError_ConfigRead = true;
				throw ex;
			}
		}

		/// <summary>
		/// Treats null as the default location, and creates and registers a control on first use.
		/// It either returns a control or throws from Add, so it never returns null.
		/// </summary>
		internal BFControl GetOrAddBF(String location)
		{
			BFControl bf;
			if (location == null)
			{
				location = defaultLocation;
			}

			bf = bfs[location] as BFControl;
			if (bf != null)
			{
				return bf;
			}

			bf = new BFControl(this, "", location);

			bfs.Add(location, bf);

			return bf;
		}

		/// <summary>
		/// Ignored while swApp.blfNoUpdates is set. Otherwise the update goes to the default
		/// control, whatever location is passed.
		/// </summary>
		public void GuiUserDBUpdate(string ip, string location, IUser user, IUserDBUpdateAction action, IGroup[] oldGroups)
		{
			if (swApp.blfNoUpdates)
			{
				return;
			}

			String bfLocation = defaultLocation; // Always use set pbx/location
			BFControl bf = bfs[bfLocation] as BFControl;
			if (bf == null)
			{
				bf = new BFControl(this, ip, bfLocation);
				bfs.Add(location, bf);
			}

			bf.GuiUserDBUpdate(ip, location, user, action, oldGroups);
		}

		public void GuiNotify(IPbxNotify notification, string info)
		{
			String bfLocation = defaultLocation; // Always use local
			BFControl bf = bfs[bfLocation] as BFControl;
			if (bf != null)
			{
				bf.GuiNotify(notification, info);
			}
		}

		/// <summary>
		/// Stale or foreign contexts are ignored. If gcti.tt is not open or no calls arrived, the
		/// calls in gcti.vm are cleared. Otherwise, each entry not yet flagged gets a reverse
		/// lookup for e164, or failing that this_e164, if the PBX finds the number eligible. The
		/// entry is then flagged so later updates don't repeat the lookup.
		/// </summary>
		public void GuiAsyncGetCallsResult(object context, ICall[] calls)
		{
			BFGetCallsContextInfo gcti = context as BFGetCallsContextInfo;
			if(gcti != null && gcti.IsCurrent())
			{
				if(!gcti.tt.IsOpen || calls == null || calls.Length <= 0)
				{
					gcti.vm.ClearCalls();
				}
				else
				{
					gcti.vm.UpdateCalls(calls);

					if(gcti.vm.Calls != null && gcti.vm.Calls.Count > 0)
					{
						foreach(CallsResultEntry entry in gcti.vm.Calls)
						{
							// The loop stops at the first entry without a ConfId.
							if(entry.ConfId == null){ break;}

							if(!entry.IsReversLookupTriggered)
							{
								BFDirectoryLookupContextInfo bfdlcti =
									new BFDirectoryLookupContextInfo(entry.ConfId, gcti.bfe, gcti.vm, gcti.tt);
	
								if(entry.e164 != null && swApp.pbx.DirectoryIsNumberEligiblibleForLookup(entry.e164))
								{
									swApp.pbx.DirectoryReverseLookupForNumber(bfdlcti, entry.e164);
									entry.IsReversLookupTriggered = true;
								}
								else if(entry.this_e164 != null
									&& swApp.pbx.DirectoryIsNumberEligiblibleForLookup(entry.this_e164))
								{
									swApp.pbx.DirectoryReverseLookupForNumber(bfdlcti, entry.this_e164);
									entry.IsReversLookupTriggered = true;
								}
							}
						}
					}
				}
			}
			// The context is cleared in every case, including stale ones.
			if(gcti != null)
			{
				gcti.Clear();
			}
		}

		/// <summary>
		/// The display text goes into the Info of the entry with the matching ConfId, only while
		/// dlti.tt is open and the text is non-empty. The context is cleared afterwards either way.
		/// </summary>
		public void GuiDirectoryReverseLookupForNumberResult(object context, string display)
		{
			BFDirectoryLookupContextInfo dlti = context as BFDirectoryLookupContextInfo;
			if(dlti != null && dlti.tt.IsOpen && display != null && display.Length > 0)
			{
				CallsResultEntry entry = dlti.vm.Calls.GetEntryByConfId(dlti.confID);// confID
				if(entry != null)
				{
					entry.Info = display;
				}
			}
			if(dlti != null)
			{
				dlti.Clear();
			}
		}

		/// <summary>
		/// From unknown it opens the separate window. In the separate window it restores and raises
		/// the window, or shows it again if hidden. In the centre it switches to the busy-field
		/// screen. If the field was already in view (mouse over the separate window, centre screen
		/// already current, or the left panel), it also switches the tab and moves input focus back
		/// to search.
		/// </summary>
		internal void BusyFieldCommand()
		{
			Boolean restoreFocusTextbox = false;
			switch (BFControlPosition)
			{
				case BFControlPosition.unknown:
					BFControlPosition = BFControlPosition.SeparateWindow;
					break;
				case BFControlPosition.SeparateWindow:
					if ((bfWindow != null) && (bfWindow.Visibility == Visibility.Visible))
					{
						if (WindowState.Minimized == bfWindow.WindowState)
						{
							bfWindow.WindowState = WindowState.Normal;
						}
						BringBusFieldToFront();
					}
					else
					{
						BFControlPosition = BFControlPosition.SeparateWindow;
					}
					// bfWindow is set here: either it was visible, or assigning SeparateWindow
					// above created and showed it.
					if (bfWindow.IsMouseOver) { restoreFocusTextbox = true; }
					break;
				case BFControlPosition.InMainWindow:
					restoreFocusTextbox = ((ISearchScreen.BusyField == swApp.currentSearchScreen));
					swApp.ShowSearchScreen(ISearchScreen.BusyField);
					break;
				case BFControlPosition.InMainWindowLeft:
					restoreFocusTextbox = true;
					break;
			}

			if (restoreFocusTextbox)
			{
				swApp.busyFields.ToggleBFTab();
				swApp.TrySearchSetInputFocus();
			}
		}

		internal void ToggleBFTab()
		{
			String location = defaultLocation; // Always use the default bf_control

			BFControl bfc = bfs[location] as BFControl;
			if (bfc != null)
			{
				bfc.ToggleBFTab();
			}
		}

		internal Int32 GetNumTabs()
		{
			Int32 numOfTabs = 0;
			String location = defaultLocation; // Always use the default bf_control

			BFControl bfc = bfs[location] as BFControl;
			if (bfc != null)
			{
				numOfTabs = bfc.GetNumTabs();
			}

			return numOfTabs;
		}

		internal void BringBusFieldToFront()
		{
			if (bfWindow == null)
			{
				return;
			}

			if (BFControlPosition == BFControlPosition.SeparateWindow)
			{
				// Turning Topmost on and straight off raises the window above the others without
				// pinning it there.
				bfWindow.BringIntoView();
				bfWindow.Topmost = true;
				bfWindow.Topmost = false;
			}
		}

		/// <summary>
		/// Always uses the default location and ignores the argument. It detaches the control,
		/// hides the left panel, and on first use creates the window with the saved geometry. It
		/// then docks the control and shows the window.
		/// </summary>
		internal void ShowSeparateWindow(String location)
		{
			location = defaultLocation; // Only one BF-Control. Use default

			BFControl bfc = bfs[location] as BFControl;
			Panel bfcParent = (bfc != null) ? bfc.Parent as Panel : null;
			if (bfcParent != null)
			{
				bfcParent.Children.Remove(bfc);
			}

			HideInAppWindowLeft();
			if (bfWindow == null)
			{
				bfWindow = new BFWindow();

				Window1 w1 = (Window1) swApp;
				if (w1 != null && bfc != null)
				{
					bfc.bfTabs.SetTitle_CanvasName();
				}

				bfConfig.ApplyConfig(bfWindow);
				bfWindow.busyFields = this;

				if (bfConfig.windowState == WindowState.Maximized)
				{
					// otherwise: layout-problems
					FullscrTimerStart();
				}
			}

			if (bfWindow.Visibility == Visibility.Visible)
			{
				bfWindow.bfWindowPanel.Children.Clear();
			}

			if (bfc != null)
			{
				bfc.bfTwoWindowsButton.IsChecked = true;

				// Erst das Panel leeren, dann das neue BF-Control zuordnen
				if (bfWindow.bfWindowPanel != null && bfWindow.bfWindowPanel.Children.Count > 0)
				{
					bfWindow.bfWindowPanel.Children.Clear();
				}
				bfWindow.bfWindowPanel.Children.Add(bfc);

				bfConfig.lastLocation = location;
			}

			bfc.SetVisibility_OptionsButtonInApp(Visibility.Collapsed);

			bfWindow.Show();
			swApp.blfHideFromMainMenu = false;
		}

		/// <summary>
		/// Moves the control into the main window's centre panel after hiding the separate window;
		/// the left panel is collapsed last.
		/// </summary>
		internal void ShowInAppWindow()
		{
			String location = defaultLocation; // Center of operator (only one): default

			BFControl bfc = bfs[location] as BFControl;
			Panel bfcParent = (bfc != null) ? bfc.Parent as Panel : null;
			if (bfcParent != null)
			{
				bfcParent.Children.Remove(bfc);
			}

			HideSeparateWindow();

			if (bfc != null)
			{
				bfc.bfOneWindowButton.IsChecked = true;
				bfConfig.lastLocation = location;

				Window1 window1 = swApp as Window1;
				window1.bfInAppMainControl.bfWindowPanel.Children.Add (bfc);
				bfConfig.lastLocation = location;

				bfc.SetVisibility_OptionsButtonInApp(Visibility.Visible);

				swApp.blfHideFromMainMenu = false;
			}

			HideInAppWindowLeft();
		}

		/// <summary>
		/// Moves the control into the main window's left panel: selects layout 1, hides that
		/// panel's search toggle and makes the panel visible. blfHideFromMainMenu is true only for
		/// this placement.
		/// </summary>
		internal void ShowInAppWindowLeft()
		{
			String location = defaultLocation; // Left of operator (only one): default

			BFControl bfc = bfs[location] as BFControl;
			Panel bfcParent = (bfc != null) ? bfc.Parent as Panel : null;
			if (bfcParent != null)
			{
				bfcParent.Children.Remove(bfc);
			}

			HideSeparateWindow();

			if (bfc != null)
			{
				bfc.bfOneWindowLeftButton.IsChecked = true;
				bfConfig.lastLocation = location;


				Window1 window1 = swApp as Window1;
				window1.bfInAppLeftControl.viewModel.LayoutSelector = 1;
				window1.bfInAppLeftControl.bfWindowPanel.Children.Add (bfc);
				window1.bfInAppLeftControl.viewModel.ToggleSearchVisibility = Visibility.Collapsed;
				window1.bfInAppLeftControl.Visibility = Visibility.Visible;
				bfConfig.lastLocation = location;

				bfc.SetVisibility_OptionsButtonInApp(Visibility.Collapsed);

				swApp.blfHideFromMainMenu = true;
			}
		}

		/// <summary>
		/// The separate window uses strBusyField and the in-app panels use strLabelBusyFieldName,
		/// each followed by ": " and the given name.
		/// </summary>
		internal void SetTitle_CanvasName(string s)
		{
			if (bfWindow != null)
			{
				bfWindow.viewModel.Title = ResMan.GetString("strBusyField") + ": " + s;
			}

			Window1 window1 = swApp as Window1;
			s = ResMan.GetString("strLabelBusyFieldName") + ": " + s;
			window1.bfInAppMainControl.viewModel.Title = s;
			window1.bfInAppLeftControl.viewModel.Title = s;

		}

		/// <summary>
		/// Only hides the window; the object is kept so it can be shown again with its state.
		/// </summary>
		internal void HideSeparateWindow()
		{
			if (bfWindow == null)
			{
				return;
			}

			if (bfWindow.Visibility != Visibility.Visible)
			{
				return;
			}

			bfWindow.Hide();
		}

		internal void HideInAppWindowLeft()
		{
			Window1 window1 = swApp as Window1;
			window1.bfInAppLeftControl.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Saves the geometry, then empties the panel so the control can be placed elsewhere.
		/// Dropping the reference makes the next ShowSeparateWindow create a new window. When
		/// called from the window's own Closing handler, isClosing is already set and Close is
		/// skipped.
		/// </summary>
		internal void CloseSeparateWindow()
		{
			if (bfWindow == null)
			{
				return;
			}

			bfConfig.SetConfig(bfWindow, false);

			bfWindow.bfWindowPanel.Children.Clear();
			if (!bfWindow.isClosing)
			{
				bfWindow.Close();
			}

			bfWindow = null;
		}

		#region ISwitchboardAppNotify Members
		public void SwNotify_AppClosing()
		{
			CloseSeparateWindow();
		}
		#endregion

		#region Fullscreen-Delayed

		private DispatcherTimer fullscrTimer = null;

		/// <summary>
		/// The one-second timer is created once and reused on each start.
		/// </summary>
		internal void FullscrTimerStart()
		{
			if (fullscrTimer == null)
			{
				fullscrTimer = new DispatcherTimer();
				fullscrTimer.Tick += new EventHandler(FullscrTimer_Tick);
				fullscrTimer.Interval = new TimeSpan(0, 0, 1);
			}

			fullscrTimer.Start();
		}

		private void FullscrTimerStop()
		{
			if (fullscrTimer != null)
			{
				fullscrTimer.Stop();
			}
		}

		/// <summary>
		/// One-shot: each tick stops the timer first, then applies the stored state once the window
		/// has had time to lay out. Any exception, such as bfWindow having become null, is ignored.
		/// </summary>
		private void FullscrTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				FullscrTimerStop();
				bfWindow.WindowState = bfConfig.windowState;
			}
			catch { }
		}
		#endregion

		/// <summary>
		/// Proxy updates are passed to the default control only.
		/// </summary>
		public void GuiUpdateLocationProxy(String url, String location, bool isNewProxy, bool soapExclude, String error, bool removed, bool isRoot)
		{
			BFControl bfc = bfs[defaultLocation] as BFControl;
			if (bfc != null)
			{
				bfc.GuiUpdateLocationProxy(url, location, isNewProxy, soapExclude, error, removed, isRoot);
			}
		}
	} // End of Busyfield
}
