using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace switchboard
{
  /// <summary>
  /// A button with a drop-down part (PART_DropDown) that opens its context menu. Template: Themes/Generic.xaml.
  /// </summary>
  [TemplatePart(Name = "PART_DropDown", Type = typeof(ButtonBase))]
  public class MySplitButton : Button
  {
    private ButtonBase dropDown;

    static MySplitButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(MySplitButton), new FrameworkPropertyMetadata(typeof(MySplitButton)));
    }

    public override void OnApplyTemplate()
    {
      // Detached before a new template is applied, so the old template's part keeps no handler to
      // this button.
      if (dropDown != null) dropDown.Click -= DropDown_Click;
      base.OnApplyTemplate();
      dropDown = GetTemplateChild("PART_DropDown") as ButtonBase;
      if (dropDown != null) dropDown.Click += DropDown_Click;
    }

    // the items of the drop-down part: menu items of the split button's context menu
    public void SetDropDownItems(IEnumerable items)
    {
      // Created on demand, so the drop-down works without a context menu declared in XAML.
      if (ContextMenu == null) ContextMenu = new ContextMenu();
      ContextMenu.ItemsSource = items;
    }

    private void DropDown_Click(object sender, RoutedEventArgs e)
    {
      // Marked handled so the part's Click does not bubble up and also fire this button's own
      // Click.
      e.Handled = true;
      if (ContextMenu == null) return;
      ContextMenu.PlacementTarget = this;
      ContextMenu.Placement = PlacementMode.Bottom;
      ContextMenu.IsOpen = true;
    }
  }
}
