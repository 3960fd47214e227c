/*
 * Shows and edits the switchboard's PBX configuration through a view model, with the password
 * boxes read and written directly on the controls. Each time the control's Visibility is set to
 * Visible through this type, ReadCurrentConfig copies the stored values from swApp.pbx into the
 * view model, and QueryNightSwitch starts an asynchronous night-switch query for the first queue.
 * The OK handler checks that the two configuration passwords match, writes every value back
 * through the pbx setters, mirrors some flags onto swApp, writes the file once and raises
 * OkButtonClick. Cancel writes nothing and raises CancelButtonClick.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using pelvovo.util;
using pelvovo.pbx;

namespace switchboard
{
	/// <summary>
	/// Interaction logic for ConfigurationDialogControl.xaml
	/// </summary>
	public partial class ConfigurationDialogControl : UserControl
	{
		/// <summary>
		/// Set only in the constructor; it stays null when the main window is not a Window1 at that
		/// moment, and the load and save paths then skip all pbx work.
		/// </summary>
		private ISwitchboardApp swApp;
		private ConfigurationDialogViewModel viewModel;

		public ConfigurationDialogControl()
		{
			InitializeComponent();
			// The exact type comparison means a window derived from Window1 would not match,
			// leaving swApp null.
			if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(Window1))
			{
				this.swApp = Application.Current.MainWindow as ISwitchboardApp;
			}
			this.viewModel = new ConfigurationDialogViewModel();
			this.DataContext = viewModel;
		}

		#region OK/Cancel-Events
		/// <summary>
		/// A bubbling routed event, so an element that contains this control can react to OK, for
		/// example by hiding the dialog.
		/// </summary>
		public static readonly RoutedEvent OkButtonClickEvent = EventManager.RegisterRoutedEvent("OkButtonClick",
																					  RoutingStrategy.Bubble,
																					  typeof(RoutedEventHandler),
																					  typeof(ConfigurationDialogControl));
		public event RoutedEventHandler OkButtonClick
		{
			add { AddHandler(OkButtonClickEvent, value); }
			remove { RemoveHandler(OkButtonClickEvent, value); }
		}

		private void ButtonOKClicked(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			if (this.swApp != null && this.swApp.pbx != null)
			{
				var b = sender as Button;
				if (b != null)
				{
					// Moving focus to the button makes the previously focused text box lose focus.
					// With WPF's default LostFocus update for TextBox bindings, this pushes any
					// pending text into the view model before the values below are read.
					b.Focus();
				}

				// The passwords are compared only when at least one box has text. If both are
				// empty, nothing is compared and an empty configuration password is saved.
				if (!string.IsNullOrEmpty(cfgPw1.Password) || !string.IsNullOrEmpty(cfgPw2.Password))
				{
					// On a mismatch, the password section is expanded, a box gets focus, a sound
					// plays and a status message is shown. The method then returns without saving
					// and without raising OkButtonClick, so the dialog stays open.
					if (string.Compare(cfgPw1.Password, cfgPw2.Password) != 0)
					{
						this.cfgPwExpander.IsExpanded = true;
						// Focus stays in the second box if the user is already there; otherwise it
						// goes to the first.
						if (!cfgPw2.IsFocused) cfgPw1.Focus();
						System.Media.SystemSounds.Asterisk.Play();
						swApp.GuiStatusText(ResMan.GetString("strTextPasswordsMismatch"));
						return;
					}
				}

				// Values are stored as strings. Flags are written with bool.ToString as "True" or
				// "False", which bool.Parse in ReadCurrentConfig reads back.
				swApp.pbx.ConfigSetValue("account", viewModel.Account);
				swApp.pbx.ConfigSetValue("password", passwordTextBox.Password);
				swApp.pbx.ConfigSetValue("pw-config", cfgPw1.Password);
				swApp.pbx.ConfigSetValue("user", viewModel.Operator);
				swApp.pbx.ConfigSetValue("query_user", viewModel.QueryUser);
				swApp.pbx.ConfigSetValue("hwid", viewModel.HwID);
				swApp.pbx.ConfigSetValue("dyn-pbx", viewModel.DynPBX);
				swApp.pbx.ConfigSetValue("recording-dest-number", viewModel.RecordingDestNumber);
				swApp.pbx.ConfigSetValue("recording-selection", viewModel.GetPhoneRecordingAssignment());
				swApp.pbx.ConfigSetValue("no-master-search", viewModel.NoMasterSearchChecked.ToString());
				swApp.pbx.ConfigSetValue("trace", viewModel.TraceChecked.ToString());
				swApp.pbx.ConfigSetValue("exact-search", viewModel.ExactSearchChecked.ToString());
				swApp.pbx.ConfigSetValue("full-screen-startup", viewModel.FullscreenStartupChecked.ToString());
				swApp.pbx.ConfigSetValue("autofocus-oncall", viewModel.AutoFocusOnCallChecked.ToString());
				swApp.pbx.ConfigSetValue("blf-deactivate", viewModel.BLFDeactivateChecked.ToString());
				swApp.pbx.ConfigSetValue("right-write-cf", viewModel.RightCFWriteChecked.ToString());
				swApp.pbx.ConfigSetValue("right-write-presence", viewModel.RightPresenceWriteChecked.ToString());
				swApp.pbx.ConfigSetValue("ft-rem-diacritics", viewModel.FtRemoveDiacriticsChecked.ToString());
				swApp.pbx.ConfigSetValue("nr-only-dial", viewModel.NumberOnlyDialChecked.ToString());
				swApp.pbx.ConfigSetValue("speedy-call-deletion", viewModel.SpeedyCallDeleteChecked.ToString());
				// Clamps the search size to 5..20 in the view model before saving it. For example,
				// "3" becomes "5" and "25" becomes "20". Text that int.Parse rejects, including
				// null, falls into the catch and becomes "5".
				int size = 0;
				try
				{
					size = int.Parse(viewModel.PbxSearchSize);
					if (size < 5) viewModel.PbxSearchSize = "5";
					if (size > 20) viewModel.PbxSearchSize = "20";
				}
				catch
				{
					viewModel.PbxSearchSize = "5";
				}
				swApp.pbx.ConfigSetValue("pbx-search-size", viewModel.PbxSearchSize);

				// Clamps the alarm timeout to 0..600. For example, "-1" becomes "0" and "900"
				// becomes "600". Text that does not parse becomes "120", the same default
				// ReadCurrentConfig uses when the key is missing.
				int timeout = 0;
				try
				{
					timeout = int.Parse(viewModel.PbxAlarmTimeout);
					if (timeout < 0) viewModel.PbxAlarmTimeout = "0";
					if (timeout > 600) viewModel.PbxAlarmTimeout = "600";
				}
				catch
				{
					viewModel.PbxAlarmTimeout = "120";
				}
				swApp.pbx.ConfigSetValue("pbx-alarm-timeout", viewModel.PbxAlarmTimeout);

				// Only the first character is kept. An empty field stores null, which
				// ReadCurrentConfig later shows as ",".
				string charStr = viewModel.FtTerminatingEqualityCharacter;
				char c = '\0';
				if (!string.IsNullOrEmpty(charStr))
				{
					c = charStr[0];
				}
				swApp.pbx.ConfigSetValue("ft-term-eq-char", c != '\0' ? c.ToString() : null);
				// These flags are copied onto the app as well as saved, so the running switchboard
				// uses them without rereading the configuration.
				swApp.traceOn = viewModel.TraceChecked;

				swApp.exactSearch = viewModel.ExactSearchChecked;
				swApp.autoFocusOnCall = viewModel.AutoFocusOnCallChecked;
				swApp.blfDeactivate = viewModel.BLFDeactivateChecked;
				swApp.nrOnlyDial = viewModel.NumberOnlyDialChecked;
				swApp.rightWriteCF = viewModel.RightCFWriteChecked;
				swApp.rightWritePresence = viewModel.RightPresenceWriteChecked;

				string url = "/PBX0/user.soap";
				string dynPbx = viewModel.DynPBX;
				if (dynPbx != null) dynPbx = dynPbx.Trim();
				if (!string.IsNullOrEmpty(dynPbx))
				{
					url = string.Format("/PBX0-{0}/user.soap", dynPbx);
				}
				if (viewModel.Url != null) viewModel.Url = viewModel.Url.Trim();
				// When the main address is empty, the "url" key is not written and keeps its
				// previous value. An empty standby address, by contrast, stores null.
				if (!string.IsNullOrEmpty(viewModel.Url))
				{
					string cUrl = (viewModel.TLSChecked ? "https://" : "http://") + viewModel.Url + url;
					swApp.pbx.ConfigSetValue("url", cUrl);
				}
				if (viewModel.StandbyUrl != null) viewModel.StandbyUrl = viewModel.StandbyUrl.Trim();
				// The standby URL uses the same scheme and path as the main URL, so both follow
				// the TLS box and dyn-pbx.
				string standbyUrl = !string.IsNullOrEmpty(viewModel.StandbyUrl) ? (viewModel.TLSChecked ? "https://" : "http://") + viewModel.StandbyUrl + url : null;
				swApp.pbx.ConfigSetValue("standby-url", standbyUrl);

				// The LDAP bind password comes from its password box rather than from the view
				// model; all other LDAP fields come from the view model.
				swApp.pbx.ConfigSetLdapConfig(viewModel.Server, viewModel.LdapTLSChecked,
					viewModel.BindUser,
					bindPasswordTextBox.Password,
					viewModel.BaseDN,
					viewModel.NumberAttrs,
					viewModel.NameAttrs,
					viewModel.DisplayAttrs,
					viewModel.DetailAttrs,
					viewModel.CountryCode,
					viewModel.AreaCode,
					viewModel.PrefixCol,
					viewModel.PrefixNTP,
					viewModel.PrefixITP,
					viewModel.Filter,
					viewModel.Subscribers);

				// Only one queue configuration is edited. It is wrapped in a one-element array,
				// and ReadCurrentConfig likewise reads only element 0.
				WqConfig wqConfig = viewModel.viewModelWQConfig.GetWqConfig();
				WqConfig[] wqsConfig = new WqConfig[] { wqConfig };

				wqConfig.Trace("CFG-DLG-WriteFile");
				swApp.pbx.ConfigSetWqConfig(wqsConfig);
				swApp.dirtyCfgWQ1 = true;
				swApp.pbx.ConfigSetValue("config-master", Util.Trim(viewModel.ConfigurationMaster));

				MessageTemplateConfig[] messageEntries = viewModel.viewModelMessagesConfig.GetEntries();
				swApp.pbx.ConfigSetMessageTemplates(messageEntries);

				// The file is written once, after all setters, so it contains every value changed
				// above.
				swApp.pbx.ConfigWriteToFile();
			}
			swApp.GuiStatusText(null);
			// Raised after saving, and also without saving when swApp.pbx is null.
			RaiseEvent(new RoutedEventArgs(OkButtonClickEvent));
		}

		public static readonly RoutedEvent CancelButtonClickEvent = EventManager.RegisterRoutedEvent("CancelButtonClick",
																					  RoutingStrategy.Bubble,
																					  typeof(RoutedEventHandler),
																					  typeof(ConfigurationDialogControl));
		public event RoutedEventHandler CancelButtonClick
		{
			add { AddHandler(CancelButtonClickEvent, value); }
			remove { RemoveHandler(CancelButtonClickEvent, value); }
		}

		/// <summary>
		/// Nothing is written, so edits are discarded. The next time the control is shown, the
		/// stored configuration is read again.
		/// </summary>
		private void ButtonCancelClicked(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			this.swApp.GuiStatusText(null);
			RaiseEvent(new RoutedEventArgs(CancelButtonClickEvent));
		}
		#endregion

		#region Misc Events
		/// <summary>
		/// Opens the application data folder through the HyperLink command, with the main window as
		/// the command target.
		/// </summary>
		private void ButtonAppDataClicked(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			string dir = UtilFileIO.GetApplicationDataPath();
			SwitchboardCommands.HyperLink.Execute(dir, this.swApp as Window1);
		}

		/// <summary>
		/// Fills the view model from the stored configuration. The TLS and rights defaults are set
		/// first, so they apply even when there is no pbx. Any exception, such as bool.Parse
		/// failing on a stored value that is not a boolean, stops the remaining fields from loading
		/// and is logged instead.
		/// </summary>
		private void ReadCurrentConfig()
		{
			try
			{
				viewModel.TLSChecked = false;
				viewModel.RightCFWriteChecked = true;
				viewModel.RightPresenceWriteChecked = true;

				if (this.swApp != null && this.swApp.pbx != null)
				{
					viewModel.Account = this.swApp.pbx.ConfigGetValue("account") as string;

					this.passwordTextBox.Password = this.swApp.pbx.ConfigGetValue("password") as string;

					string cfgpass = this.swApp.pbx.ConfigGetValue("pw-config") as string;
					this.cfgPw1.Password = cfgpass;
					this.cfgPw2.Password = cfgpass;

					viewModel.Operator = this.swApp.pbx.ConfigGetValue("user") as string;
					viewModel.QueryUser = this.swApp.pbx.ConfigGetValue("query_user") as string;
					viewModel.HwID = this.swApp.pbx.ConfigGetValue("hwid") as string;
					viewModel.DynPBX = this.swApp.pbx.ConfigGetValue("dyn-pbx") as string;
					viewModel.RecordingDestNumber = this.swApp.pbx.ConfigGetValue("recording-dest-number") as string;
					viewModel.SetPhoneRecordingAssignment(this.swApp.pbx.ConfigGetValue("recording-selection") as string);
					string chkBoxValueStr = this.swApp.pbx.ConfigGetValue("no-master-search") as string;
					// Missing or empty flags default to false. The right-write-cf and
					// right-write-presence keys below are the exception and default to true.
					bool chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : false;
					viewModel.NoMasterSearchChecked = chkBoxValue;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("trace") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : false;
					viewModel.TraceChecked = chkBoxValue;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("exact-search") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : false;
					viewModel.ExactSearchChecked = chkBoxValue;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("full-screen-startup") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : false;
					viewModel.FullscreenStartupChecked = chkBoxValue;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("autofocus-oncall") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : false;
					viewModel.AutoFocusOnCallChecked = chkBoxValue;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("blf-deactivate") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : false;
					viewModel.BLFDeactivateChecked = chkBoxValue;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("speedy-call-deletion") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : false;
					viewModel.SpeedyCallDeleteChecked = chkBoxValue;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("right-write-cf") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : true;
					viewModel.RightCFWriteChecked = chkBoxValue;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("right-write-presence") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : true;
					viewModel.RightPresenceWriteChecked = chkBoxValue;

					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("pbx-search-size") as string;
					// Stored values are shown as they are, without the range clamping that the OK
					// handler applies; only missing values get the defaults "5" and "120".
					if (string.IsNullOrEmpty(chkBoxValueStr)) chkBoxValueStr = "5";
					viewModel.PbxSearchSize = chkBoxValueStr;

					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("pbx-alarm-timeout") as string;
					if (string.IsNullOrEmpty(chkBoxValueStr)) chkBoxValueStr = "120";
					viewModel.PbxAlarmTimeout = chkBoxValueStr;

					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("ft-term-eq-char") as string;
					if (string.IsNullOrEmpty(chkBoxValueStr)) chkBoxValueStr = ",";
					else chkBoxValueStr = chkBoxValueStr[0].ToString();
					viewModel.FtTerminatingEqualityCharacter = chkBoxValueStr;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("ft-rem-diacritics") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : false;
					viewModel.FtRemoveDiacriticsChecked = chkBoxValue;
					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("nr-only-dial") as string;
					chkBoxValue = !string.IsNullOrEmpty(chkBoxValueStr) ? bool.Parse(chkBoxValueStr) : false;
					viewModel.NumberOnlyDialChecked = chkBoxValue;

					// When the app has no IP address, an empty account and query user get default
					// names.
					if (this.swApp.IpAddress == null)
					{
						if (string.IsNullOrEmpty(viewModel.Account)) viewModel.Account = "admin";
						if (string.IsNullOrEmpty(viewModel.QueryUser)) viewModel.QueryUser = "_TAPI_";
					}

					Regex r = new Regex(@"((?<SCHEME>http://)|(?<SCHEME>https://))(?<IP>[^/]*)(?<PATH>[^/]*)");
					string url = this.swApp.pbx.ConfigGetValue("url") as string;
					if (url != null)
					{
						Match m = r.Match(url);
						if (m != null && m.Success)
						{
							string scheme = m.Result("${SCHEME}");
							// The scheme is compared case-insensitively, and the TLS box is set
							// from the main URL only.
							viewModel.TLSChecked = scheme != null ? 0 == string.Compare("https://", scheme, true) : false;
							viewModel.Url = m.Result("${IP}");
						}
					}

					string standbyUrl = this.swApp.pbx.ConfigGetValue("standby-url") as string;
					if (standbyUrl != null)
					{
						Match m = r.Match(standbyUrl);
						if (m != null && m.Success)
						{
							// Only the host part of the standby URL is shown; its scheme is
							// ignored.
							viewModel.StandbyUrl = m.Result("${IP}");
						}
					}

					string ldapServer = null;
					bool ldapIsTC = false;
					string ldapBindUser = null;
					string ldapBindPassword = null;
					string ldapBaseDN = null;
					string ldapNumberAttrs = null;
					string ldapNameAttrs = null;
					string ldapDisplayAttrs = null;
					string ldapDetailAttrs = null;
					string ldapCountryCode = null;
					string ldapAreaCode = null;
					string ldapPrefixCol = null;
					string ldapPrefixNTP = null;
					string ldapPrefitITP = null;
					string ldapFilter = null;
					string ldapSubscribers = null;
					// The pbx fills these locals through ref parameters, and they are then copied
					// into the view model and the bind password box.
					this.swApp.pbx.ConfigGetLdapConfig(ref ldapServer, ref ldapIsTC, ref ldapBindUser, ref ldapBindPassword, ref ldapBaseDN,
						ref ldapNumberAttrs, ref ldapNameAttrs, ref ldapDisplayAttrs, ref ldapDetailAttrs, ref ldapCountryCode, ref ldapAreaCode,
						ref ldapPrefixCol, ref ldapPrefixNTP, ref ldapPrefitITP, ref ldapFilter, ref ldapSubscribers);
					viewModel.BindUser = ldapBindUser;
					this.bindPasswordTextBox.Password = ldapBindPassword;
					viewModel.BaseDN = ldapBaseDN;
					viewModel.NumberAttrs = ldapNumberAttrs;
					viewModel.NameAttrs = ldapNameAttrs;
					viewModel.DisplayAttrs = ldapDisplayAttrs;
					viewModel.DetailAttrs = ldapDetailAttrs;
					viewModel.CountryCode = ldapCountryCode;
					viewModel.AreaCode = ldapAreaCode;
					viewModel.PrefixCol = ldapPrefixCol;
					viewModel.PrefixNTP = ldapPrefixNTP;
					viewModel.PrefixITP = ldapPrefitITP;
					viewModel.Server = ldapServer;
					viewModel.LdapTLSChecked = ldapIsTC;
					viewModel.Filter = ldapFilter;
					viewModel.Subscribers = ldapSubscribers;

					// Only the first queue configuration is shown.
					WqConfig[] wqsConfig = this.swApp.pbx.ConfigGetWqConfig();
					if (wqsConfig != null)
					{
						WqConfig firstWqConfig = wqsConfig[0];
						if (firstWqConfig != null) firstWqConfig.Trace("CFG-DLG-ReadFromFile");

						viewModel.viewModelWQConfig.SetWqConfig(wqsConfig[0]);
					}

					chkBoxValueStr = this.swApp.pbx.ConfigGetValue("config-master") as string;
					viewModel.ConfigurationMaster = chkBoxValueStr;

					// The message templates are read through swApp itself rather than through its
					// pbx.
					MessageTemplateConfig[] msgs = this.swApp.ConfigGetMessageTemplates();
					viewModel.viewModelMessagesConfig.SetEntries(msgs);
				}
			}
			catch (Exception exc)
			{
				if (this.swApp != null) this.swApp.GuiLogException("Reading current config", exc);
			}
		}

		/// <summary>
		/// Resets the first queue model's state to 0, then starts an asynchronous query when the
		/// first queue configuration has a name. The public GuiWqQueryNightSwitchResult passes a
		/// result on to the queue view model.
		/// </summary>
		private void QueryNightSwitch()
		{
			if (swApp != null && this.swApp.pbx != null)
			{
				WqConfig[] wqsConfig = this.swApp.pbx.ConfigGetWqConfig();
				var wqConfig = wqsConfig != null ? wqsConfig[0] : null;
				if (wqConfig != null && !string.IsNullOrEmpty(wqConfig.wqName))
				{
					viewModel.WQ1Model.CurrentBoolState = 0;
					this.swApp.pbx.WqQueryNightSwitchAsync(wqConfig.wqName, false, null);
				}
			}
		}

		/// <summary>
		/// A null configuration is ignored.
		/// </summary>
		public void GuiWqQueryNightSwitchResult(WqConfig wqConfig, object context)
		{
			if (wqConfig != null)
			{
				viewModel.viewModelWQConfig.GuiWqQueryNightSwitchResult(wqConfig, context);
			}
		}

		/// <summary>
		/// Declared with new, so it hides UIElement.Visibility. Only code that sets Visibility
		/// through a ConfigurationDialogControl reference runs this setter. Setting it through a
		/// base-typed reference, a style or a binding changes the property without reloading the
		/// configuration.
		/// </summary>
		public new Visibility Visibility
		{
			get {return base.Visibility; }
			set
			{
				base.Visibility = value;
				// Every showing reloads the stored configuration, takes focus and starts a new
				// night-switch query, in that order.
				if (this.Visibility == Visibility.Visible)
				{
					ReadCurrentConfig();
					this.Focus();
					QueryNightSwitch();
				}
			}
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
		}

		/// <summary>
		/// The view model loads its flow documents whenever an expander wired to this handler
		/// expands.
		/// </summary>
		private void Expander_Expanded(object sender, RoutedEventArgs e)
		{
			viewModel.LoadFlowDocuments();
		}

		/// <summary>
		/// Fills preset values according to the command parameter. The comparisons are
		/// case-sensitive, and an unknown parameter changes nothing.
		/// </summary>
		private void HelpDefault_Command_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			string parameter = e.Parameter as string;
			if (parameter != null)
			{
				// The location preset sets the country code, area code and dialing prefixes, and
				// clears Subscribers.
				if (0 == string.Compare(parameter, "DefaultLdapLoc"))
				{
					viewModel.CountryCode = "49";
					viewModel.AreaCode = "30";
					viewModel.PrefixCol = "0";
					viewModel.PrefixNTP = "0";
					viewModel.PrefixITP = "00";
					viewModel.Subscribers = null;
				}
				else if (0 == string.Compare(parameter, "DefaultLdapEstos"))
				{
					// The directory presets replace the server, base DN and attribute lists.
					// Filter, LDAP TLS and the bind password box are left unchanged.
					viewModel.BindUser = null;
					viewModel.BaseDN = "dc=meta";
					viewModel.NumberAttrs = "telephoneNumber,mobile,homePhone";
					viewModel.NameAttrs = "company,sn,givenName,c";
					viewModel.DisplayAttrs = "sn,company";
					viewModel.DetailAttrs = "title,c,l,st,streetAddress,postalCode,mail,url,info,department,description";
					viewModel.Server = "192.168.0.5:712";
				}
				else if (0 == string.Compare(parameter, "DefaultLdapEstos35"))
				{
					viewModel.BindUser = null;
					viewModel.BaseDN = "dc=meta";
					viewModel.NumberAttrs = "searchNumber";
					viewModel.NameAttrs = "searchContact";
					viewModel.DisplayAttrs = "sn,company";
					viewModel.DetailAttrs = "givenName,title,c,l,st,streetAddress,postalCode,mail,url,info,department,description,telephoneNumber,mobile,homePhone,privateAddressStreet,privateAddressPostalCode,privateAddressCity,privateAddressCountry";
					viewModel.Server = "192.168.0.5:712";
				}
				else if (0 == string.Compare(parameter, "DefaultPelvovoDirectory"))
				{
					// Unlike the other directory presets, this one sets a bind user instead of
					// clearing it.
					viewModel.BindUser = "example.test\\contacts";
					viewModel.BaseDN = "dc=entries";
					viewModel.NumberAttrs = "metaSearchNumber";
					viewModel.NameAttrs = "metaSearchText";
					viewModel.DisplayAttrs = "sn,company";
					viewModel.DetailAttrs = "givenName,title,country,city,street,postalCode,email,url,info,department,description,roomnumber,telephoneNumber,mobile,homePhone,facsimiletelephonenumber,e164,privateStreet,privatePostalCode,privateCity,privateCountry";
					viewModel.Server = "192.168.0.5";
				}
			}
		}

		/// <summary>
		/// Toggles the help expander that belongs to the selected tab, so a second call closes it
		/// again. A tab not listed here does nothing.
		/// </summary>
		internal void HelpWindow_Command_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			TabItem selectedItem = this.Configuration.SelectedItem as TabItem;
			if (selectedItem != null)
			{
				Expander exp = null;
				if (selectedItem.Equals(this.tabItemGeneral))
				{
					exp = this.expanderHelpGeneral;
				}
				else if (selectedItem.Equals(this.tabItemLdap))
				{
					exp = this.expanderHelpLdap;
				}
				else if (selectedItem.Equals(this.tabItemLdapLoc))
				{
					exp = this.expanderHelpLdapLoc;
				}
				else if (selectedItem.Equals(this.tabItemMessages))
				{
					exp = this.expanderHelpMessages;
				}
				else if (selectedItem.Equals(this.tabItemRights))
				{
					exp = this.expanderHelpRights;
				}
				else if (selectedItem.Equals(this.tabItemMisc))
				{
					exp = this.expanderHelpMisc;
				}
				else if (selectedItem.Equals(this.tabItemWQ))
				{
					exp = this.expanderHelpWQ;
				}
				if (exp != null)
				{
					exp.IsExpanded = !exp.IsExpanded;
				}
			}
		}

		/// <summary>
		/// Each radio button sets its own flag in the view model when it becomes checked.
		/// </summary>
		private void noneRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			viewModel.RecordNoneChecked = true;
		}

		private void recordingRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			viewModel.RecordRecordingChecked = true;
		}

		private void greetingRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			viewModel.RecordGreetingChecked = true;
		}
		#endregion
	}
}
