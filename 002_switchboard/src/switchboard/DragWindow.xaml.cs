/*
 * A borderless, always-on-top window that floats a DragDropAdorner near the pointer during a drag.
 * While the window is shown, the adorner sits in dataGrid. Each text change takes it out, updates
 * it and puts it back.
 */
using System.Windows;
using System.Windows.Controls;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// Interaction logic for DragWindow.xaml
    /// </summary>
    public partial class DragWindow : Window
    {
        DragDropAdorner ddAdorner = null;

        public DragWindow()
        {
            InitializeComponent();
            this.WindowStyle = WindowStyle.None;
            this.Topmost = true;
        }

        internal DragDropAdorner ShowAdorner(DragDropAdorner ddAdorner)
        {
            this.ddAdorner = ddAdorner;
            Show();
            InsertAdorner();
            return this.ddAdorner;
        }

        internal void HideAdorner()
        {
            Hide();
            ExtractAdorner();
            this.ddAdorner = null;
        }

        /// <summary>
        /// Places the window 20 units right of and 40 below the given point, so it does not sit
        /// under the pointer.
        /// </summary>
        internal void SetPos(Point pt)
        {
            this.Left = pt.X + 20;
            this.Top = pt.Y + 40;
        }

        /// <summary>
        /// Valid only between ShowAdorner and HideAdorner, because HideAdorner clears the held
        /// adorner.
        /// </summary>
        internal void SetDragText(string text)
        {
            ExtractAdorner();
            ddAdorner.SetDragText(text);
            InsertAdorner();
        }

        internal void ClearDragText()
        {
            ExtractAdorner();
            ddAdorner.ClearDragText();
            InsertAdorner();
        }

        private void ExtractAdorner()
        {
            dataGrid.Children.Clear();            
        }

        private void InsertAdorner()
        {
            dataGrid.Children.Add(ddAdorner);        
        }
    }
}
