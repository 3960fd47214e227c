/*
 * Canvas item that shows an editable text label and follows the same selection, positioning and
 * layout protocol as the other canvas entries. The owning tab is set at construction and supplies
 * width, height and font size through its current layout. The control is its own DataContext, so
 * Selected raises PropertyChanged for its template's bindings. Text passed to the constructor is
 * copied into the embedded editable text block once that block loads, and tooltips read back the
 * live text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace switchboard
{
    public partial class BFLabelControl : UserControl, IBFObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Created lazily by IBFObject_GetGuid and then kept, so a label keeps one identifier for
        /// its lifetime.
        /// </summary>
        internal string guid;
        private bool _selected = false;
        private BFCanvasControl tab;
        private ulong col;
        private ulong row;
        internal MyEditableTextBlockControl editControl;
        internal string initContent;
        bool initialized;

        public object IBFObject_SelfRef
        {
            get
            {
                return this;
            }
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                // Raised on every set, even when the value has not changed, so bindings always
                // refresh.
                NotifyPropertyChanged("Selected");
            }
        }

        public string IBFObject_GetGuid()
        {
            if (string.IsNullOrEmpty(guid))
            {
                guid = System.Guid.NewGuid().ToString();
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

        Point posOfSelection = new Point();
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
            get
            {
                return Selected;
            }
            // Selecting records the current canvas top-left in posOfSelection. Deselecting leaves
            // the last recorded position in place.
            set
            {
                Selected = value;
                if (value)
                {
                    double left;
                    double top;
                    IBFObject_GetCanvasTopLeft(out left, out top);
                    posOfSelection.X = left;
                    posOfSelection.Y = top;
                }
            }
        }

        /// <summary>
        /// Reads the owning tab's current layout, so IBFObject_Tab must be assigned before this
        /// runs, as the constructor does.
        /// </summary>
        private void Startup()
        {
            this.Width = IBFObject_Tab.curBFLayout.width;
            this.Height = IBFObject_Tab.curBFLayout.height;
            this.FontSize = IBFObject_Tab.curBFLayout.fontsize;
            this.DataContext = this;
        }

        public BFLabelControl(BFCanvasControl parent, string initContent)
        {
            InitializeComponent();
            this.initContent = initContent;
            IBFObject_Tab = parent;
            Startup();
        }

        public UserControl IBFObject_GetUserControl()
        {
            return this;
        }

        public void IBFObject_LayoutChanged(BFLayoutParameter layout)
        {
            this.Width = layout.width;
            this.Height = layout.height;
            this.FontSize = layout.fontsize;
        }

        /// <summary>
        /// The raster first converts the pixel position to a grid cell, then the attached
        /// Canvas.Top and Canvas.Left are written. The out arguments are filled row first, then
        /// col.
        /// </summary>
        public void IBFObject_SetCanvasTopLeft(double left, double top, RasterParameters rasterParams)
        {
            rasterParams.RowCol_From_LeftTop(left, top, out row, out col);
            SetValue(Canvas.TopProperty, top);
            SetValue(Canvas.LeftProperty, left);
        }

        public void IBFObject_GetCanvasTopLeft(out double left, out double top)
        {
            left = (double)this.GetValue(Canvas.LeftProperty);
            top = (double)this.GetValue(Canvas.TopProperty);
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree. The initialized flag
        /// applies the starting text only the first time, so later edits are not overwritten by
        /// initContent.
        /// </summary>
        private void edit_Loaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (initialized)
            {
                return;
            }
            initialized = true;
            editControl = sender as MyEditableTextBlockControl;
            if (initContent != null && editControl != null)
            {
                editControl.Text = initContent;
                this.ToolTip = initContent;
            }
        }

        private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Falls back to the construction text when the text block has not loaded yet.
            var txt = editControl != null ? editControl.Text : initContent;
            this.ToolTip = String.Format("Label: {0}", txt);
        }

        /// <summary>
        /// The menu item does not remove the label here. It adds the label to the tab's selection
        /// and opens the top menu panel, which handles the action from there.
        /// </summary>
        private void BFLabelContextMenu_Delete_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            IBFObject_Tab.SelectionAdd(this);
            IBFObject_Tab.parent.topMenuPanelLogic.ShowMenuPanel();
        }
    }
}
