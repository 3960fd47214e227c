/*
 * Shows a string in a TextBlock and swaps it for a TextBox so the user can edit it in place. A
 * double-click, a left-button release, a Return or Tab key release, or a call to Edit() enters
 * edit mode, but only when AllowEdit is set. Edit mode hides the block, focuses the box, saves
 * Text and captures the mouse. While editing, every change in the box is copied into Text. Lost
 * focus, Escape, Return or a mouse press ends editing and may restore the saved text. A routed
 * event reports each mode change and each Return or Tab pressed inside the box.
 */
namespace switchboard
{
    #region Includes

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    #endregion


    /// <summary>
    /// The template must supply both named parts; if either is missing, the matching field stays
    /// null.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class MyEditableTextBlockControl : Control
    {
		#region Template Parts

		#region Parts

		/// <summary>
		/// Both part fields are fetched again on every template application, and the box's handlers
		/// follow the current TextBox.
		/// </summary>
		private TextBox textBox;
        private TextBlock textBlock;

        #endregion

        #region Members

        /// <summary>
        /// Only IndicateEditMode writes this field, and it derives the value from the TextBox's
        /// visibility.
        /// </summary>
        private bool isInEditMode;
        /// <summary>
        /// Holds Text as it was when edit mode began. Escape, a cancelled edit, and an emptied
        /// value under ForbidEmpty restore this value.
        /// </summary>
        private string savedText;
        /// <summary>
        /// Counts Return and Tab presses inside the box during the current edit session. It is
        /// reset to 0 on entering edit mode, and any positive count stops ToggleToIdleMode from
        /// restoring savedText.
        /// </summary>
        private int EnterReceived;

        #endregion

        #region Properties
        public bool IsInEditMode { get { return this.isInEditMode; } }

        /// <summary>
        /// With no default value given, the bool properties default to false. AllowEdit is
        /// therefore off until it is set.
        /// </summary>
        public static readonly DependencyProperty textProperty = DependencyProperty.Register("Text", typeof(string), typeof(MyEditableTextBlockControl), new UIPropertyMetadata());
        public static readonly DependencyProperty allowEditProperty = DependencyProperty.Register("AllowEdit", typeof(bool), typeof(MyEditableTextBlockControl), new UIPropertyMetadata());
        public static readonly DependencyProperty forbidEmptyProperty = DependencyProperty.Register("ForbidEmpty", typeof(bool), typeof(MyEditableTextBlockControl), new UIPropertyMetadata());
        public static readonly DependencyProperty EditForegroundBrushProperty = DependencyProperty.Register("EditForegroundBrush", typeof(Brush), typeof(MyEditableTextBlockControl), new UIPropertyMetadata());
        public static readonly DependencyProperty KeepTextOnLostFocusProperty = DependencyProperty.Register("KeepTextOnLostFocus", typeof(bool), typeof(MyEditableTextBlockControl), new UIPropertyMetadata());
        public static readonly DependencyProperty HiddenHeightProperty = DependencyProperty.Register("HiddenHeight", typeof(double), typeof(MyEditableTextBlockControl), new UIPropertyMetadata());

        public string Text { get { return (string)this.GetValue(textProperty); } set { this.SetValue(textProperty, value); } }
        public bool AllowEdit { get { return (bool)this.GetValue(allowEditProperty); } set { this.SetValue(allowEditProperty, value); } }
        public bool ForbidEmpty { get { return (bool)this.GetValue(forbidEmptyProperty); } set { this.SetValue(forbidEmptyProperty, value); } }
        public Brush EditForegroundBrush { get { return (Brush)this.GetValue(EditForegroundBrushProperty); } set { this.SetValue(EditForegroundBrushProperty, value); } }
        public bool KeepTextOnLostFocus { get { return (bool)this.GetValue(KeepTextOnLostFocusProperty); } set { this.SetValue(KeepTextOnLostFocusProperty, value); } }
        public double HiddenHeight { get { return (double)this.GetValue(HiddenHeightProperty); } set { this.SetValue(HiddenHeightProperty, value); } }

		#endregion
        #endregion


        #region Construction

        static MyEditableTextBlockControl()
        {
            // Makes the control look up its default style by its own type, which is where the
            // template with the two parts comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MyEditableTextBlockControl), new FrameworkPropertyMetadata(typeof(MyEditableTextBlockControl)));
        }
        /// <summary>
        /// Counts template applications so the control-level key and mouse handlers are attached
        /// only once. Later re-templating would otherwise add duplicate subscriptions.
        /// </summary>
        int applied = 0;
        public override void OnApplyTemplate()
        {
            if (applied++ == 0)
            {
                this.KeyDown += Control_OnKeyDown;
                this.KeyUp += Control_OnKeyUp;
                this.PreviewMouseDown += Control_PreviewMouseDown;
            }
            // Detaches from the previous TextBox so an old template part can no longer write Text
            // or end editing.
            if (textBox != null)
            {
                this.textBox.LostFocus -= this.OnTextBoxLostFocus;
                this.textBox.TextChanged -= this.OnTextChanged;
                this.textBox.KeyDown -= this.TextBox_OnKeyDown;
            }
            base.OnApplyTemplate();
            this.textBox = this.GetTemplateChild("PART_TextBox") as TextBox;
            if (this.textBox != null)
            {
                this.textBox.LostFocus += this.OnTextBoxLostFocus;
                this.textBox.TextChanged += this.OnTextChanged;
                this.textBox.KeyDown += TextBox_OnKeyDown;
            }

            this.textBlock = this.GetTemplateChild("PART_TextBlock") as TextBlock;

            // Each new template starts in display mode. IndicateEditMode then raises NonEditing if
            // the control was editing before.
            if (this.textBox != null)
            {
                this.textBox.Visibility = Visibility.Hidden;
            }

            if (this.textBlock != null)
            {
                this.textBlock.Visibility = Visibility.Visible;
            }
            IndicateEditMode();
        }

        public void Edit()
        {
            ToggleToEditMode();
        }
        /// <summary>
        /// Returns true only when it actually switched modes, so mouse handlers mark an event
        /// handled only in that case.
        /// </summary>
        private bool ToggleToEditMode()
        {
            if (this.IsInEditMode == false &&
                this.AllowEdit == true)
            {
                if (this.textBlock != null)
                {
                    this.textBlock.Visibility = Visibility.Hidden;
                }
                if (this.textBox != null)
                {
                    this.savedText = this.Text;
                    this.textBox.Visibility = Visibility.Visible;
                    if (this.EditForegroundBrush != null)
                    {
                        this.textBox.Foreground = this.EditForegroundBrush;
                    }
                    this.textBox.Focus();
                    // Puts the caret after the last character; for "abc", CaretIndex becomes 3.
                    if (textBox.Text != null &&
                        textBox.Text.Length > 0)
                    {
                        this.textBox.CaretIndex = textBox.Text.Length;
                    }
                }
                this.IndicateEditMode();
                // Capturing the mouse routes clicks outside the control here, where
                // PreviewMouseDown ends the edit.
                this.CaptureMouse();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The allowRestore flag asks for the text to revert to savedText unless a Return or Tab
        /// was received this session.
        /// </summary>
        private void ToggleToIdleMode(bool allowRestore)
        {
            if (this.ForbidEmpty == true && string.IsNullOrEmpty(this.Text))
            {
                this.Text = this.savedText;
            }
            this.ReleaseMouseCapture(); 
            textBox.Visibility = Visibility.Hidden;
            textBlock.Visibility = Visibility.Visible;
            this.IndicateEditMode();

            // Example: Return pressed once sets EnterReceived to 1, so the text is kept even when
            // allowRestore is true. Escape alone leaves it at 0, so savedText comes back.
            if (this.EnterReceived <= 0)
            {
                if (allowRestore)
                {
                    this.Text = this.savedText;
                }
            }
        }

        /// <summary>
        /// Only EnterPressed carries the current and saved text; the other modes carry just the
        /// control name and the mode.
        /// </summary>
        private void SendModeEvent(MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode mode)
        {
            RoutedEventArgs arg;
            if (mode == MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.EnterPressed)
            {
                arg = new MyEditableTextBlockModeChangedArgs(this.Name, mode, this.Text, this.savedText);
            }
            else
            {
                arg = new MyEditableTextBlockModeChangedArgs(this.Name, mode);
            }
            arg.RoutedEvent = MyEditableTextBlockEvents.MyEditableTextBlockModeEvent;
            this.RaiseEvent(arg);
        }

        private void IndicateEditMode()
        {
            bool enterEditMode = this.isInEditMode;
            this.isInEditMode = this.textBox != null && this.textBox.Visibility == Visibility.Visible;
            // The event fires only on a real transition, so repeated calls with unchanged
            // visibility raise nothing.
            if (enterEditMode != this.isInEditMode)
            {
                SendModeEvent(this.isInEditMode ? MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.Editing : MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.NonEditing);
            }
            if (this.isInEditMode)
            {
                EnterReceived = 0;
            }
        }
        #endregion


        #region Event Handling

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            e.Handled = this.ToggleToEditMode();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            e.Handled = this.ToggleToEditMode();
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // When KeepTextOnLostFocus is true, restore is disallowed and the typed text survives
            // losing focus.
            this.ToggleToIdleMode(!KeepTextOnLostFocus);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                // Text tracks every keystroke, so while editing it already holds the unconfirmed
                // value; only savedText can undo it.
                this.Text = tb.Text;
                e.Handled = true;
            }
        }

        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only unmodified keys count, so Shift+Tab or Ctrl+Return neither confirm nor restore.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                    case Key.Return:
                        EnterReceived++;
                        this.SendModeEvent(MyEditableTextBlockModeChangedArgs.MyEditableTextBlockMode.EnterPressed);
                        break;

                    case Key.Escape:
                        // The Escape key also bubbles to Control_OnKeyDown, which then leaves edit
                        // mode with restore.
                        this.Text = this.savedText;
                        break;
                }
            }
        }
        private void Control_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // Return is swallowed on key down; the mode switch happens on key up in
                    // Control_OnKeyUp.
                    case Key.Return:
                        e.Handled = true;
                        break;

                    case Key.Escape:
                        if (this.isInEditMode)
                        {
                            e.Handled = true;
                            this.ToggleToIdleMode(true);
                        }
                        break;
                }
            }
        }
        private void Control_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    // While editing, the box's key-down handler has already raised EnterReceived.
                    // The idle switch with restore requested therefore keeps the edited text.
                    case Key.Return:
                        e.Handled = true;
                        if (this.IsInEditMode == false)
                        {
                            this.ToggleToEditMode();
                        }
                        else
                        {
                            this.ToggleToIdleMode(true);
                        }
                        break;

                    // Tab only opens editing here; inside the box it was already counted as a
                    // confirmation on key down.
                    case Key.Tab:
                        if (this.IsInEditMode == false)
                        {
                            e.Handled = true;
                            this.ToggleToEditMode();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// This is a preview handler and the mouse is captured while editing. Any press reaching
        /// the control then ends the session, honouring KeepTextOnLostFocus.
        /// </summary>
        private void Control_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.isInEditMode)
            {
                ToggleToIdleMode(!KeepTextOnLostFocus);
            }
        }
        #endregion
    }
}
