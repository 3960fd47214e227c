/*
 * A WPF tile that stands for one shortcut on a canvas tab, holding a name and a destination number
 * in its view model. The constructor sets the owning tab first, then Startup sizes the control
 * from the tab's current layout and creates the view model, and only then are name and number
 * assigned. Double-clicking dials the destination through the tab, and dropping a call entry hands
 * that call plus the destination to the app's redirect-or-park routine. Drag enter and leave add
 * the tile to or remove it from the tab's selection. Setting selection raises PropertyChanged and
 * records the tile's canvas position.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using pelvovo.ldap;
using pelvovo.util;


namespace switchboard
{
    /// <summary>
    /// Interaction logic for BFShortcutControl.xaml
    /// </summary>
    public partial class BFShortcutControl : System.Windows.Controls.UserControl, INotifyPropertyChanged, IBFObject
    {
        #region data

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing field for Selected; writes should go through the property so PropertyChanged is
        /// raised.
        /// </summary>
        private bool _selected;
        /// <summary>
        /// Canvas left/top captured whenever IBFObject_Selected is set to true; it is a struct
        /// field, so the X/Y assignments update it in place.
        /// </summary>
        private Point posOfSelection = new Point();
        private BFCanvasControl tab;
        /// <summary>
        /// Grid column and row, filled by IBFObject_SetCanvasTopLeft from the pixel position.
        /// </summary>
        private ulong col;
        private ulong row;
        /// <summary>
        /// Empty until IBFObject_GetGuid first assigns it.
        /// </summary>
        internal string guid;
        /// <summary>
        /// Null until Startup creates it.
        /// </summary>
        internal BFShortcutControlViewModel viewModel;

        #endregion data

        #region Lifecycle

        public BFShortcutControl(BFCanvasControl parent, string initContentName, string initContentNumber)
        {
            InitializeComponent();

            // Must come before Startup, which reads the tab's current layout.
            IBFObject_Tab = parent;

            Startup();

            // Valid only after Startup has created viewModel; assigning earlier would throw a
            // NullReferenceException.
            viewModel.Name = initContentName;
            viewModel.Dest = initContentNumber;
        }

        #endregion Lifecycle

        #region event handling
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        #region Tooltip
        private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            string sContentName = viewModel.Name;
            string sContentNumber = viewModel.Dest;
            // Rebuilt on every opening so it shows current values, e.g. the shortcut label, a "--"
            // line, then the name and the number on their own lines.
            ToolTip = string.Format("{0}:\n--\n{1}\n{2}",
                                        ResMan.GetString("strTipShortcut"),
                                        sContentName,
                                        sContentNumber
                                        );
        }
        #endregion Tooltip

        #region ContextMenu
        private void BFShortcutControlContextMenu_Delete_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Nothing is removed here: the tile is only added to the tab's selection and the top
            // menu panel is shown.
            IBFObject_Tab.SelectionAdd(this);
            IBFObject_Tab.parent.topMenuPanelLogic.ShowMenuPanel();
        }
        #endregion ContextMenu

        #region DnD
        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
        }

        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            // Only a DragDropData payload whose data is a CallEntry triggers the tip and
            // selection; any other payload is still marked handled.
            DragDropData ddd = e.Data.GetData(typeof(DragDropData)) as DragDropData;
            CallEntry call = (ddd != null) ? ddd.data as CallEntry : null;
            if (call != null)
            {
                DragDrop.SetDragText(GetBlindTransferDragTip());
                IBFObject_Tab.SelectionAdd(this);
            }
            e.Handled = true;
        }
        private void UserControl_DragLeave(object sender, DragEventArgs e)
        {
            DragDropData ddd = e.Data.GetData(typeof(DragDropData)) as DragDropData;
            CallEntry call = (ddd != null) ? ddd.data as CallEntry : null;
            if (call != null)
            {
                // Selection is undone only for call drags, but the drag text is cleared for any
                // payload.
                IBFObject_Tab.SelectionRemove(this);
            }
            DragDrop.ClearDragText();
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            DragDropData ddd = e.Data.GetData(typeof(DragDropData)) as DragDropData;
            CallEntry call = (ddd != null) ? ddd.data as CallEntry : null;
            if (call != null)
            {
                // Non-call payloads are ignored on drop.
                Dropped_Call(call);
            }
        }
        #endregion DnD

        private void BFShortcut_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // The destination number is dialed through the tab, with null as the second argument.
            IBFObject_Tab.Call_BFShortcut(viewModel.Dest, null);
        }

        private void BFShortcutControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu is filled on each opening from the element that raised the event.
            IBFObject_Tab.bfContextMenu.Populate_ContextMenu(sender as FrameworkElement);
            e.Handled = true;
        }

        private void MyEditableTextBlockControl_Loaded(object sender, RoutedEventArgs e)
        {
            MyEditableTextBlockControl emled = sender as MyEditableTextBlockControl;
            if( emled != null )
            {
                // The editable text block binds to the same view model as the tile, so edits reach
                // Name and Dest.
                emled.DataContext = viewModel;
            }
        }
        #endregion event handling

        #region Interface IBFObject
        public object IBFObject_SelfRef
        {
            get { return this; }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                NotifyPropertyChanged("Selected");
            }
        }

        public string IBFObject_GetGuid()
        {
            // Created once and reused afterwards; a non-empty guid set from elsewhere in the
            // assembly is kept as it is.
            if (string.IsNullOrEmpty(guid))
            {
                guid = Guid.NewGuid().ToString();
            }
            return guid;
        }

        public BFCanvasControl IBFObject_Tab
        {
            get
            {
                return tab;
            }
            set
            {
                tab = value;
            }
        }
        public ulong IBFObject_Col
        {
            get
            {
                return col;
            }
            set
            {
                col = value;
            }
        }
        public ulong IBFObject_Row
        {
            get
            {
                return row;
            }
            set
            {
                row = value;
            }
        }

        public Point IBFObject_PosOfSelection
        {
            get
            {
                return posOfSelection;
            }
            set
            {
                posOfSelection = value;
            }
        }

        public bool IBFObject_Selected
        {
            get { return Selected; }
            set
            {
                Selected = value;
                // The position is recorded only on selection; deselecting leaves the last recorded
                // values.
                if (value)
                {
                    double x, y;
                    IBFObject_GetCanvasTopLeft(out x, out y);
                    posOfSelection.X = x;
                    posOfSelection.Y = y;
                }
            }
        }
        #endregion Interface IBFObject

        #region Misc

        private void Startup()
        {
            // Size is set here and again by IBFObject_LayoutChanged, which can only run once
            // viewModel exists because it writes LayoutSelector.
            Width = IBFObject_Tab.curBFLayout.width;
            Height = IBFObject_Tab.curBFLayout.height;
            FontSize = IBFObject_Tab.curBFLayout.fontsize;
            viewModel = new BFShortcutControlViewModel(this);
            DataContext = viewModel;

            IBFObject_LayoutChanged(IBFObject_Tab.curBFLayout);
        }

        private void Dropped_Call(CallEntry call)
        {
            string number = viewModel.Dest;
            // The drop target supplies only the destination number; the other arguments to the
            // redirect-or-park call stay null.
            IBFObject_Tab.parent.swApp.CallRedirectOrPark(call, null, null, number, null);
        }

        internal string GetBlindTransferDragTip()
        {
            String strTip = ResMan.GetString("strTipDragBlindTransfer");
            // Builds, for example, "<blind transfer text>. <destination label>:\r\n<number>".
            strTip += String.Format(". {0}:\r\n{1}", ResMan.GetString("strDestination"), viewModel.Dest);
            return strTip;
        }

        #endregion Misc

        #region Model Implementation

        public System.Windows.Controls.UserControl IBFObject_GetUserControl()
        {
            return this; // this is a UserControl
        }

        public void IBFObject_LayoutChanged(BFLayoutParameter layout)
        {
            // apply new layout info to this instance
            Width = layout.width;
            Height = layout.height;
            FontSize = layout.fontsize;
            // Needs a non-null viewModel, so a layout change before Startup would throw.
            viewModel.LayoutSelector = layout.template;
        }

        public void IBFObject_SetCanvasTopLeft(double left, double top, RasterParameters rasterParams)
        {
            // Row and column are derived from the pixel position before the control is placed.
            rasterParams.RowCol_From_LeftTop(left, top, out row, out col);

            SetValue(Canvas.TopProperty, top);
            SetValue(Canvas.LeftProperty, left);
        }

        public void IBFObject_GetCanvasTopLeft(out double left, out double top)
        {
            // An unplaced control returns NaN here, since WPF's default for Canvas.Left and
            // Canvas.Top is NaN.
            left = (double)GetValue(Canvas.LeftProperty);
            top = (double)GetValue(Canvas.TopProperty);
        }

        #endregion Model Implementation

        #region INotifyPropertyChanged Members

        private void NotifyPropertyChanged(String info)
        {
            // Skips raising the event when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion INotifyPropertyChanged Members
    }
}
