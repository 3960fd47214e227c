using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace switchboard
{
  /// <summary>
  /// A button with a drop-down part (PART_DropDown) that opens its context menu. In Dropdown mode
  /// the whole button opens the menu; in Button mode it is a plain button. Template: Themes/Generic.xaml.
  /// </summary>
  [TemplatePart(Name = "PART_DropDown", Type = typeof(ButtonBase))]
  public class MySplitButton : Button
  {
    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode),
      typeof(MySplitButtonMode), typeof(MySplitButton), new UIPropertyMetadata(MySplitButtonMode.Split));

    public MySplitButtonMode Mode {
      get { return (MySplitButtonMode)GetValue(ModeProperty); }
      set { SetValue(ModeProperty, value); }
    }

    private ButtonBase dropDown;

    static MySplitButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(MySplitButton), new FrameworkPropertyMetadata(typeof(MySplitButton)));
    }

    public override void OnApplyTemplate()
    {
      if (dropDown != null) dropDown.Click -= DropDown_Click;
      base.OnApplyTemplate();
      dropDown = GetTemplateChild("PART_DropDown") as ButtonBase;
      if (dropDown != null)
      {
        dropDown.Click += DropDown_Click;
        dropDown.Visibility = Mode == MySplitButtonMode.Split ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    protected override void OnClick()
    {
      if (Mode == MySplitButtonMode.Dropdown) OpenDropDown();
      else base.OnClick();
    }

    private void DropDown_Click(object sender, RoutedEventArgs e)
    {
      OpenDropDown();
      e.Handled = true;
    }

    private void OpenDropDown()
    {
      if (ContextMenu == null) return;
      ContextMenu.PlacementTarget = this;
      ContextMenu.Placement = PlacementMode.Bottom;
      ContextMenu.IsOpen = true;
    }
  }
}
