/*
 * Canvas item for one user entry, from which the operator can call the user or transfer a call to
 * them. Identity, selection state and display data live in the BFEntry inside the view model,
 * which is also the binding context. The control itself keeps only its tab, grid cell and
 * selection position. Dragging a call over the entry highlights it by selecting it, dropping the
 * call redirects or parks it at the entry, and a double-click dials the entry through the tab. One
 * tooltip object is shared by all entries and refilled each time one opens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    public partial class BFEntryControl : UserControl, IBFObject
    {
        /// <summary>
        /// Created in Startup. Most members dereference it, so they rely on the constructor having
        /// run Startup first.
        /// </summary>
        internal BFEntryControlViewModel viewModel;

        private BFCanvasControl tab;
        private ulong col;
        private ulong row;

        public object IBFObject_SelfRef {
          get {
            return this;
          }
        }

        public string IBFObject_GetGuid()
        {
            return viewModel.BFEntry.guid;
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

        /// <summary>
        /// Selection is stored on the BFEntry, not in this control. Selecting also records the
        /// current canvas top-left in posOfSelection.
        /// </summary>
        public bool IBFObject_Selected
        {
            get
            {
                return viewModel.BFEntry.Selected;
            }
            set
            {
                viewModel.BFEntry.Selected = value;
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

        public UserControl IBFObject_GetUserControl()
        {
            return this;
        }

        /// <summary>
        /// Besides size and font, passes the layout's template to the view model, which switches
        /// the entry's visual layout.
        /// </summary>
        public void IBFObject_LayoutChanged(BFLayoutParameter layout)
        {
            this.Width = layout.width;
            this.Height = layout.height;
            this.FontSize = layout.fontsize;
            this.viewModel.LayoutSelector = layout.template;
        }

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

        /// <summary>
        /// The view model must exist before IBFObject_LayoutChanged runs, because that method
        /// writes viewModel.LayoutSelector. The tab must already be set, because its curBFLayout is
        /// read here.
        /// </summary>
        private void Startup()
        {
            viewModel = new BFEntryControlViewModel(this);
            this.DataContext = viewModel;

            this.IBFObject_LayoutChanged(IBFObject_Tab.curBFLayout);
        }

        public BFEntryControl(BFCanvasControl parent)
        {
            InitializeComponent();
            this.IBFObject_Tab = parent;
            Startup();
        }

        /* Drag drop ***************************************/
        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Reacts only to drags that carry a DragDropData whose payload is a CallEntry. For those,
        /// the drag text announces a blind transfer and the entry joins the tab's selection as a
        /// drop-target highlight. Handled is set for every drag.
        /// </summary>
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            var ddd = e.Data.GetData(typeof(DragDropData)) as DragDropData;
            var call = ddd != null ? ddd.data as CallEntry : null;
            if (call != null)
            {
                DragDrop.SetDragText(viewModel.BFEntry.GetBlindTransferDragTip());
                IBFObject_Tab.SelectionAdd(this);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Removes the highlight only for call drags, but clears the drag text for any drag that
        /// leaves.
        /// </summary>
        private void UserControl_DragLeave(object sender, DragEventArgs e)
        {
            var ddd = e.Data.GetData(typeof(DragDropData)) as DragDropData;
            var call = ddd != null ? ddd.data as CallEntry : null;
            if (call != null)
            {
                IBFObject_Tab.SelectionRemove(this);
            }
            DragDrop.ClearDragText();
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            var ddd = e.Data.GetData(typeof(DragDropData)) as DragDropData;
            var call = ddd != null ? ddd.data as CallEntry : null;
            if (call != null)
            {
                Dropped_Call(call);
            }
        }

        /// <summary>
        /// Chooses the destination passed to CallRedirectOrPark. If the PBX knows the target user,
        /// the number is first mapped through DestNumberToMainUserLocation; otherwise the raw
        /// number is kept. With nrOnlyDial, the h323 value is dropped. Otherwise a non-empty h323
        /// value is sent and the number is cleared, so a non-empty h323 value is never sent
        /// together with a number.
        /// </summary>
        private void Dropped_Call(CallEntry call)
        {
            BFEntry bfe = viewModel.BFEntry;
            IUser uaTarget = IBFObject_Tab.parent.swApp.pbx.GetUserByGuid(bfe.guid);
            string numberNoH323 = uaTarget != null ? IBFObject_Tab.parent.swApp.DestNumberToMainUserLocation(uaTarget.node, uaTarget.nodenum, bfe.Number) : bfe.Number;
            string h323number = bfe.h323;
            if (IBFObject_Tab.parent.swApp.nrOnlyDial)
            {
                h323number = null;
            }
            else if (!string.IsNullOrEmpty(bfe.h323))
            {
                numberNoH323 = null;
            }
            IBFObject_Tab.parent.swApp.CallRedirectOrPark(call, bfe.guid, bfe.Name, numberNoH323, h323number);
        }

        /* Mouse ************************************************/
        private void BFEntry_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so parent elements do not also act on the double-click.
            e.Handled = true;
            this.IBFObject_Tab.Call_BFEntry(viewModel.BFEntry, null);
        }

        /* Tooltip ****************************************/
        static private ToolTip s_tt = null;

        /// <summary>
        /// The tooltip and its style are created the first time any entry opens a tooltip, then
        /// reused. Each opening points the shared view model at this entry and asks the PBX for
        /// call information to fill it.
        /// </summary>
        private void BFEntryControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (s_tt == null)
            {
                var templateKey = "MyBFEntryToolTipStyle";
                var style = this.FindResource(templateKey) as Style;
                s_tt = new ToolTip();
                s_tt.DataContext = new BFEntryToolTipViewModel();
                s_tt.Style = style;
            }
            this.ToolTip = s_tt;
            BFEntryToolTipViewModel tvm = s_tt.DataContext as BFEntryToolTipViewModel;
            tvm.SetEntry(this.viewModel.BFEntry);
            IBFObject_Tab.parent.PbxGetCallsInfo(this.viewModel.BFEntry, tvm, s_tt);
        }

        private void BFEntryControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The tab's single context menu is rebuilt for the element that raised the event just
            // before it opens.
            this.IBFObject_Tab.bfContextMenu.Populate_ContextMenu(sender as FrameworkElement);
            e.Handled = true;
        }
    }
}
