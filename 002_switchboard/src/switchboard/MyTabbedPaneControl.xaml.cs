/*
 * A templated WPF control that shows its content in a pane with a tab strip and an optional resize
 * thumb. OnApplyTemplate finds the named parts in the applied template, wires the thumb's drag to
 * resize the control's logical parent, and sets the visibility of the thumb and the tab-strip
 * elements. The tab-strip choice depends on whether TabPanel is set: the alternative presenter
 * replaces the default tab content. Visibility is only recomputed when the template is applied,
 * and for the thumb also when thumbMode is set through its wrapper.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using pelvovo.util;

namespace switchboard
{
   /// <summary>
   /// XAML child elements placed inside this control are assigned to Content.
   /// </summary>
   [ContentProperty("Content")]
   [TemplatePart(Name = "PART_DefaultTabPanelContent", Type = typeof(Border))]
   [TemplatePart(Name = "PART_WorkBorder", Type = typeof(Border))]
   [TemplatePart(Name = "PART_AlternativeTabPanelPresenter", Type = typeof(ContentPresenter))]
   [TemplatePart(Name = "PART_TabTextBlock", Type = typeof(TextBlock))]
   public class MyTabbedPaneControl : Control
   {

      public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content),
         typeof(object), typeof(MyTabbedPaneControl), new UIPropertyMetadata());

      public object Content {
         get { return GetValue(ContentProperty); }
         set { SetValue(ContentProperty, value); }
      }

      public static readonly DependencyProperty tabTextProperty
         = DependencyProperty.Register(nameof(tabText), typeof(string), typeof(MyTabbedPaneControl), new UIPropertyMetadata());

      public string tabText {
         get { return (string)GetValue(tabTextProperty); }
         set { SetValue(tabTextProperty, value); }
      }

      public static readonly DependencyProperty thumbModeProperty = DependencyProperty.Register(nameof(thumbMode),
         typeof(MyThumbMode), typeof(MyTabbedPaneControl), new UIPropertyMetadata());
      /// <summary>
      /// Visibility is refreshed only when the value is set through this wrapper. Bindings, styles
      /// and XAML attributes call SetValue directly, so their value takes effect at the next
      /// OnApplyTemplate.
      /// </summary>
      public MyThumbMode thumbMode {
         get { return (MyThumbMode)GetValue(thumbModeProperty); }
         set { SetValue(thumbModeProperty, value); SetThumbVisibility(); }
      }

      public static readonly DependencyProperty ButtonPanelProperty = DependencyProperty.Register(nameof(ButtonPanel),
         typeof(Panel), typeof(MyTabbedPaneControl), new UIPropertyMetadata());
      public Panel ButtonPanel {
         get { return (Panel)GetValue(ButtonPanelProperty); }
         set { SetValue(ButtonPanelProperty, value); }
      }

      public static readonly DependencyProperty TabPanelProperty = DependencyProperty.Register(nameof(TabPanel), typeof(Panel),
         typeof(MyTabbedPaneControl), new UIPropertyMetadata());
      public Panel TabPanel {
         get { return (Panel)GetValue(TabPanelProperty); }
         set { SetValue(TabPanelProperty, value); }
      }

      FrameworkElement defaultTabPanelContent;
      FrameworkElement alternativeTabPanelPresenter;
      object workBorder; //could be border or panel
      TextBlock tabTextBlock;
      Thumb thumb;


      static MyTabbedPaneControl()
      {
         // Makes WPF look up the default style and template keyed by this type instead of the base
         // Control's.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(MyTabbedPaneControl),
             new FrameworkPropertyMetadata(typeof(MyTabbedPaneControl)));
      }


      public override void OnApplyTemplate()
      {


         base.OnApplyTemplate();
         defaultTabPanelContent = (FrameworkElement)GetTemplateChild("PART_DefaultTabPanelContent");
         alternativeTabPanelPresenter = (FrameworkElement)GetTemplateChild("PART_AlternativeTabPanelPresenter");
         workBorder = GetTemplateChild("PART_WorkBorder");
         tabTextBlock = (TextBlock)GetTemplateChild("PART_TabTextBlock");
         // The thumb part is optional and everything that uses it checks for null. The two
         // tab-panel parts must exist, because SetTabPanelVisibility dereferences them without a
         // check.
         thumb = (Thumb)GetTemplateChild("PART_Thumb");
         if (thumb != null) {
            thumb.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
         }
         // Runs after all parts are fetched, because both helpers work on the fields filled above.
         SetThumbVisibility();
         SetTabPanelVisibility();
      }

      /// <summary>
      /// Shows exactly one of the two tab-strip elements. A non-null TabPanel selects the
      /// alternative presenter; otherwise the default content is shown.
      /// </summary>
      private void SetTabPanelVisibility()
      {
         if (TabPanel != null) {
            defaultTabPanelContent.Visibility = Visibility.Collapsed;
            alternativeTabPanelPresenter.Visibility = Visibility.Visible;
         }
         else {
            alternativeTabPanelPresenter.Visibility = Visibility.Collapsed;
            defaultTabPanelContent.Visibility = Visibility.Visible;
         }
      }

      /// <summary>
      /// Resizes the element that logically contains this control, not the control itself. Height
      /// is changed only for DRAG_XY and DRAG_Y_ONLY, and width only for DRAG_XY and DRAG_X_ONLY;
      /// any other mode leaves the size alone.
      /// </summary>
      private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
      {
         Thumb thumb = sender as Thumb;
         FrameworkElement parent = Parent as FrameworkElement;
         if (parent != null) {
            if (thumbMode == MyThumbMode.DRAG_XY || thumbMode == MyThumbMode.DRAG_Y_ONLY ) {
               // The size is clamped so the parent never shrinks below the thumb's desired size.
               // For example, with ActualHeight 200, a drag of -250 and a thumb 12 high, max(-50,
               // 12) gives 12.
               parent.Height = Math.Max(parent.ActualHeight + e.VerticalChange, thumb.DesiredSize.Height);
            }
            if (thumbMode == MyThumbMode.DRAG_XY || thumbMode == MyThumbMode.DRAG_X_ONLY) {
               parent.Width = Math.Max(parent.ActualWidth + e.HorizontalChange, thumb.DesiredSize.Width);
            }
         }
      }

      private void SetThumbVisibility()
      {
         if (thumb != null) {
            switch (thumbMode) {
               case MyThumbMode.DRAG_NO_THUMB:
                  // Hidden rather than Collapsed, so the thumb keeps its layout space while
                  // invisible.
                  thumb.Visibility = Visibility.Hidden;
                  break;
               default:
                  thumb.Visibility = Visibility.Visible;
                  break;
            }
         }
      }
   }
}
