/*
 * Holds the main window's layout and a few display flags for data binding, and saves and restores
 * them as a "guistate" XML element. Sizes, positions and grid proportions are string dependency
 * properties, which the constructor fills with defaults through SetDefaultPersistenceInfo. Title
 * and the visibility flags are plain properties that raise PropertyChanged. WritePersistenceInfo
 * appends a guistate node named MainWindow under a parent the caller supplies, and
 * ReadPersistenceInfo finds that node by XPath and copies its attributes back. A stored fullscreen
 * flag is not applied at once: reading starts a one-second DispatcherTimer whose tick stops the
 * timer and toggles the host window into full screen.
 */
namespace switchboard
{
    using System;
    using System.Windows;
    using System.Xml;
    using System.ComponentModel;
    using pelvovo.util;

    /// <summary>
    /// viewmodel for MainWindow
    /// </summary>
    internal class MainWindowViewModel : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// create MainViewmodel
        /// </summary>
        public MainWindowViewModel()
        {
            // MainWindow may still be null while the application starts, and only an instance
            // whose exact type is Window1 is taken as the host; otherwise swApp stays null and
            // ReadPersistenceInfo cannot log its exceptions.
            if(Application.Current.MainWindow != null
                && Application.Current.MainWindow.GetType() == typeof(Window1))
            {
                this.swApp = (ISwitchboardApp)Application.Current.MainWindow;
            }
            // _buttonBLFVisibility is not set here, so it keeps the default enum value 0, which is
            // Visibility.Visible.
            this._title = null;
            // Collapsed means full screen is off; WritePersistenceInfo reads this same flag to
            // decide whether to store fullscreen.
            this._buttonFullScreenEndVisibility = Visibility.Collapsed;
            this._encryptionKeyVisibility = Visibility.Collapsed;
            // Called last so that every layout property holds a string before any saved state is
            // read over it.
            this.SetDefaultPersistenceInfo();
        }

        /// <summary>
        /// PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region fields

        /// <summary>
        /// Host window used for the layout setting, exception logging and the full-screen toggle;
        /// null when the main window is not a Window1.
        /// </summary>
        private ISwitchboardApp swApp;
        private string _title;
        private Visibility _buttonFullScreenEndVisibility;
        private Visibility _encryptionKeyVisibility;
        private Visibility _buttonBLFVisibility;
        /// <summary>
        /// Created on the first FullscrTimerStart and reused after that.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer fullscrTimer;

        #endregion fields

        #region dependency properties

        /// <summary>
        /// Width
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());

        /// <summary>
        /// Height
        /// </summary>
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        /// <summary>
        /// Left
        /// </summary>
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.Register("Left", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        /// <summary>
        /// Top
        /// </summary>
        public static readonly DependencyProperty TopProperty =
            DependencyProperty.Register("Top", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        /// <summary>
        /// HeightActiveArea
        /// </summary>
        public static readonly DependencyProperty HeightActiveAreaProperty =
            DependencyProperty.Register("HeightActiveArea", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        /// <summary>
        /// HeightSearchArea
        /// </summary>
        public static readonly DependencyProperty HeightSearchAreaProperty =
            DependencyProperty.Register("HeightSearchArea", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        /// <summary>
        /// HeightWaitingArea
        /// </summary>
        public static readonly DependencyProperty HeightWaitingAreaProperty =
            DependencyProperty.Register("HeightWaitingArea", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        /// <summary>
        /// Width1ActiveArea
        /// </summary>
        public static readonly DependencyProperty Width1ActiveAreaProperty =
            DependencyProperty.Register("Width1ActiveArea", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        /// <summary>
        /// Width2ActiveArea
        /// </summary>
        public static readonly DependencyProperty Width2ActiveAreaProperty =
            DependencyProperty.Register("Width2ActiveArea", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        /// <summary>
        /// Width3ActiveArea
        /// </summary>
        public static readonly DependencyProperty Width3ActiveAreaProperty =
            DependencyProperty.Register("Width3ActiveArea", typeof(string), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        /// <summary>
        /// WindowState
        /// </summary>
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState", typeof(WindowState), typeof(MainWindowViewModel),
                new UIPropertyMetadata());
        #endregion dependency properties

        #region properties
        /// <summary>
        /// Width
        /// </summary>
        public string Width
        {
            get
            {
                // These properties keep their values in the dependency property system, so
                // bindings see changes without PropertyChanged. The metadata gives no default, so
                // a value would be null until SetDefaultPersistenceInfo runs, which the
                // constructor does.
                return (string)GetValue(MainWindowViewModel.WidthProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.WidthProperty, value);
            }
        }
        /// <summary>
        /// Height
        /// </summary>
        public string Height
        {
            get
            {
                return (string)GetValue(MainWindowViewModel.HeightProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.HeightProperty, value);
            }
        }
        /// <summary>
        /// Left
        /// </summary>
        public string Left
        {
            get
            {
                return (string)GetValue(MainWindowViewModel.LeftProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.LeftProperty, value);
            }
        }
        /// <summary>
        /// Top
        /// </summary>
        public string Top
        {
            get
            {
                return (string)GetValue(MainWindowViewModel.TopProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.TopProperty, value);
            }
        }
        /// <summary>
        /// HeightActiveArea
        /// </summary>
        public string HeightActiveArea
        {
            get
            {
                return (string)GetValue(MainWindowViewModel.HeightActiveAreaProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.HeightActiveAreaProperty, value);
            }
        }
        /// <summary>
        /// HeightSearchArea
        /// </summary>
        public string HeightSearchArea
        {
            get
            {
                return (string)GetValue(MainWindowViewModel.HeightSearchAreaProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.HeightSearchAreaProperty, value);
            }
        }
        /// <summary>
        /// HeightWaitingArea
        /// </summary>
        public string HeightWaitingArea
        {
            get
            {
                return (string)GetValue(MainWindowViewModel.HeightWaitingAreaProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.HeightWaitingAreaProperty, value);
            }
        }
        /// <summary>
        /// Width1ActiveArea
        /// </summary>
        public string Width1ActiveArea
        {
            get
            {
                return (string)GetValue(MainWindowViewModel.Width1ActiveAreaProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.Width1ActiveAreaProperty, value);
            }
        }
        /// <summary>
        /// Width2ActiveArea
        /// </summary>
        public string Width2ActiveArea
        {
            get
            {
                return (string)GetValue(MainWindowViewModel.Width2ActiveAreaProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.Width2ActiveAreaProperty, value);
            }
        }
        /// <summary>
        /// Width3ActiveArea
        /// </summary>
        public string Width3ActiveArea
        {
            get
            {
                return (string)GetValue(MainWindowViewModel.Width3ActiveAreaProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.Width3ActiveAreaProperty, value);
            }
        }
        /// <summary>
        /// WindowState
        /// </summary>
        public WindowState WindowState
        {
            get
            {
                // ReadPersistenceInfo sets this by enum name through Enum.Parse, and
                // WritePersistenceInfo stores it by name.
                return (WindowState)GetValue(MainWindowViewModel.WindowStateProperty);
            }
            set
            {
                SetValue(MainWindowViewModel.WindowStateProperty, value);
            }
        }
        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get
            {
                // Null until something assigns it, since the constructor clears it.
                return this._title;
            }
            set
            {
                // Unlike the layout values, Title is a plain field, so the change event must be
                // raised by hand for bindings to update.
                this._title = value;
                this.NotifyPropertyChanged("Title");
            }
        }
        /// <summary>
        /// ButtonFullScreenEndVisibility
        /// </summary>
        public Visibility ButtonFullScreenEndVisibility
        {
            get
            {
                return this._buttonFullScreenEndVisibility;
            }
            set
            {
                // Setting this to Visible is what marks the window as full screen for
                // WritePersistenceInfo.
                this._buttonFullScreenEndVisibility = value;
                this.NotifyPropertyChanged("ButtonFullScreenEndVisibility");
            }
        }
        /// <summary>
        /// EncryptionKeyVisibility
        /// </summary>
        public Visibility EncryptionKeyVisibility
        {
            get
            {
                return this._encryptionKeyVisibility;
            }
            set
            {
                this._encryptionKeyVisibility = value;
                this.NotifyPropertyChanged("EncryptionKeyVisibility");
            }
        }
        /// <summary>
        /// ButtonBLFVisibility
        /// </summary>
        public Visibility ButtonBLFVisibility
        {
            get
            {
                return this._buttonBLFVisibility;
            }
            set
            {
                this._buttonBLFVisibility = value;
                this.NotifyPropertyChanged("ButtonBLFVisibility");
            }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// raise event PropertyChanged
        /// </summary>
        /// <param name="info"></param>
        protected void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null, and the check keeps it from being invoked.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Set persistence info to default values
        /// </summary>
        internal void SetDefaultPersistenceInfo()
        {
            // "Auto" is passed as it stands to the Util attribute helpers when saving, just like
            // numeric values.
            this.Width = "Auto";
            this.Height = "Auto";
            this.Left = "Auto";
            this.Top = "Auto";
            // Star values split the rows by proportion: 0.315 + 0.421 + 0.264 = 1.0, so the
            // active, search and waiting areas get about 31.5%, 42.1% and 26.4% of the height.
            this.HeightActiveArea = "0.315*";
            this.HeightSearchArea = "0.421*";
            this.HeightWaitingArea = "0.264*";
            this.Width1ActiveArea = "0.38*";                   // 380 : 228 : 392
            // The three column shares likewise add up to 1.0 (0.38 + 0.228 + 0.392).
            this.Width2ActiveArea = "0.228*";
            this.Width3ActiveArea = "0.392*";
            // A saved windowState attribute replaces this value when read.
            this.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Wirte persistence info to xml node
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        internal void WritePersistenceInfo(XmlDocument doc, XmlNode parent)
        {
            // main window GUI state (position, size, layout) is stored under 'switchboard\guistates\guistate' with @name = 'MainWindow'
            XmlNode xnodegs = doc.CreateNode(XmlNodeType.Element, "guistate", null);
            // ReadPersistenceInfo's XPath matches on this name attribute, so the value must stay
            // "MainWindow" for a saved state to be found.
            XmlAttribute xattrnamegs = doc.CreateAttribute("name");
            xattrnamegs.Value = "MainWindow";
            xnodegs.Attributes.Append(xattrnamegs);
            // layout
            switch(this.swApp.appLayout)
            {
                // None and Dark write no layout attribute; every other layout is stored by its
                // enum member name, which ToString gives.
                case IAppLayout.None:
                    break;
                case IAppLayout.Dark:
                    break;
                default:
                // write layout to xml only != None and != Dark
                    xattrnamegs = doc.CreateAttribute("layout");
                    xattrnamegs.Value = this.swApp.appLayout.ToString();
                    xnodegs.Attributes.Append(xattrnamegs);
                    break;      // default:
            }
            // WindowState
            xattrnamegs = doc.CreateAttribute("windowState");
            // Stored by member name, for example "Maximized", which Enum.Parse in
            // ReadPersistenceInfo turns back into the value.
            xattrnamegs.Value = this.WindowState.ToString();
            xnodegs.Attributes.Append(xattrnamegs);
            // fullscreen
            bool fs = (this.ButtonFullScreenEndVisibility == Visibility.Visible)? true : false;
            // Only the full-screen case is written. bool.ToString gives "True", which the reader
            // compares case-insensitively with "true", so the two match.
            if(fs)
            {
                xattrnamegs = doc.CreateAttribute("fullscreen");
                xattrnamegs.Value = fs.ToString();
                xnodegs.Attributes.Append(xattrnamegs);
            }
            // Width
            Util.WriteAttribute_Double(doc, xnodegs, "width", this.Width);
            // Height
            Util.WriteAttribute_Double(doc, xnodegs, "height", this.Height);
            // Left
            Util.WriteAttribute_Double(doc, xnodegs, "left", this.Left);
            // Top
            Util.WriteAttribute_Double(doc, xnodegs, "top", this.Top);
            // HeightActiveArea
            Util.WriteAttribute_Double(doc, xnodegs, "heightActiveArea", this.HeightActiveArea);
            // HeightSearchArea
            Util.WriteAttribute_Double(doc, xnodegs, "heightSearchArea", this.HeightSearchArea);
            // HeightWaitingArea
            Util.WriteAttribute_Double(doc, xnodegs, "heightWaitingArea", this.HeightWaitingArea);
            // Width1ActiveArea
            Util.WriteAttribute_Double(doc, xnodegs, "width1ActiveArea", this.Width1ActiveArea);
            // Width2ActiveArea
            Util.WriteAttribute_Double(doc, xnodegs, "width2ActiveArea", this.Width2ActiveArea);
            // Width3ActiveArea
            Util.WriteAttribute_Double(doc, xnodegs, "width3ActiveArea", this.Width3ActiveArea);
            // add the new guistate node
            parent.AppendChild(xnodegs);
        }

        /// <summary>
        /// Read persistence info from xml node
        /// </summary>
        /// <param name="doc"></param>
        internal void ReadPersistenceInfo(XmlDocument doc)
        {
            // main window GUI state (position, size, layout) is stored under 'switchboard\guistates\guistate' with @name = 'MainWindow'
            try
            {
                // The double slash searches the whole document for guistate nodes named MainWindow
                // under switchboard/guistates.
                XmlNodeList xnodes = doc.SelectNodes("//switchboard/guistates/guistate[@name='MainWindow']");
                // With no saved node, the defaults already set stay in place.
                if( (xnodes != null) && (xnodes.Count >= 1))
                {
                    bool fs = false;
                    // Only the first matching node is read. Attributes are matched by exact,
                    // case-sensitive name in any order, and names not listed here, such as layout,
                    // are ignored.
                    foreach(XmlAttribute attr in xnodes[0].Attributes)
                    {
                        if ("width".Equals(attr.Name))
                        {
                            // Each size value passes through Util.ReadAttribute_Double before it
                            // is stored as a string property.
                            this.Width = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if("height".Equals(attr.Name))
                        {
                            this.Height = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if ("left".Equals(attr.Name))
                        {
                            this.Left = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if("top".Equals(attr.Name))
                        {
                            this.Top = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if("heightActiveArea".Equals(attr.Name))
                        {
                            this.HeightActiveArea = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if("heightSearchArea".Equals(attr.Name))
                        {
                            this.HeightSearchArea = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if("heightWaitingArea".Equals(attr.Name))
                        {
                            this.HeightWaitingArea = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if("width1ActiveArea".Equals(attr.Name))
                        {
                            this.Width1ActiveArea = Util.ReadAttribute_Double(attr.Value);
                        }
                        else
                        if("width2ActiveArea".Equals(attr.Name))
                        {
                            this.Width2ActiveArea = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if("width3ActiveArea".Equals(attr.Name))
                        {
                            this.Width3ActiveArea = Util.ReadAttribute_Double(attr.Value);
                        }
                        else if("windowState".Equals(attr.Name))
                        {
                            // Enum.Parse throws on an unknown name. The catch below then ends the
                            // loop: attributes already applied are kept, the rest are skipped, and
                            // a fullscreen attribute later in the node never starts the timer.
                            this.WindowState = (WindowState)Enum.Parse(typeof(WindowState), attr.Value);
                        }
                        else if("fullscreen".Equals(attr.Name)
                            && "true".Equals(attr.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Full screen is only noted here and acted on after the loop, once
                            // every attribute has been applied.
                            fs = true;
                        }
                    }
                    // Full screen is scheduled only when a fullscreen attribute read true;
                    // otherwise the window keeps the restored state.
                    if(fs)
                    {
                        // async 1 sec call to Window1.ToggleFullScreen()
                        this.FullscrTimerStart();
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions are logged only when a host app is known; when swApp is null they go
                // nowhere.
                if(this.swApp != null)
                {
                    this.swApp.GuiLogException("Reading Persistence Info(MainWindow)", e);
                }
            }
        }

        /// <summary>
        /// FullscrTimerStart
        /// </summary>
        internal void FullscrTimerStart()
        {
            // Because the timer is created only once, the Tick handler is attached a single time,
            // however often this is called.
            if(this.fullscrTimer == null)
            {
                this.fullscrTimer = new System.Windows.Threading.DispatcherTimer();
                this.fullscrTimer.Tick += new EventHandler(this.FullscrTimer_Tick);
                // An interval of one second (hours, minutes, seconds = 0, 0, 1).
                this.fullscrTimer.Interval = new System.TimeSpan(0, 0, 1);
            }
            this.fullscrTimer.Start();
        }

        /// <summary>
        /// Does nothing before the timer has been created.
        /// </summary>
        private void FullscrTimerStop()
        {
            if (this.fullscrTimer != null)
            {
                this.fullscrTimer.Stop();
            }
        }

        /// <summary>
        /// Runs on the UI thread, since a DispatcherTimer raises Tick through the dispatcher.
        /// </summary>
        private void FullscrTimer_Tick(Object sender, EventArgs e)
        {
            try
            {
                // Stopping first makes the timer fire once, so ToggleFullScreen runs once for each
                // FullscrTimerStart instead of every second.
                this.FullscrTimerStop();
                ((Window1)this.swApp).ToggleFullScreen();
            }
            catch
            {
            }
        }
        #endregion methods


    }
}
