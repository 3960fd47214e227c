/*
 * Shows or hides its template's PART_CountDown element based on two dependency properties. Both
 * properties share one change callback, and OnApplyTemplate looks up the part and applies the
 * current values, so the result is right whichever comes first.
 */
using System.Windows;
using System.Windows.Controls;

namespace switchboard
{
  /// <summary>
  /// Shows the state of the PBX session and, while disconnected, the seconds until the next reconnect
  /// (see SessionReconnect). Its template is in Themes/Generic.xaml.
  /// </summary>
  [TemplatePart(Name = "PART_CountDown", Type = typeof(FrameworkElement))]
  public class SessionOMeterControl : Control
  {
    public enum State { Unknown, Connecting, Connected, ConnectedStandby, Disconnected }

    public static readonly DependencyProperty SessionStateProperty = DependencyProperty.Register(nameof(SessionState),
      typeof(State), typeof(SessionOMeterControl), new UIPropertyMetadata(State.Unknown, OnChanged));

    /// <summary>
    /// The default of -1 keeps the countdown hidden until a positive value is set.
    /// </summary>
    public static readonly DependencyProperty CountDownProperty = DependencyProperty.Register(nameof(CountDown),
      typeof(int), typeof(SessionOMeterControl), new UIPropertyMetadata(-1, OnChanged));

    public State SessionState {
      get { return (State)GetValue(SessionStateProperty); }
      set { SetValue(SessionStateProperty, value); }
    }

    public int CountDown {
      get { return (int)GetValue(CountDownProperty); }
      set { SetValue(CountDownProperty, value); }
    }

    private FrameworkElement countDown;

    static SessionOMeterControl()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(SessionOMeterControl), new FrameworkPropertyMetadata(typeof(SessionOMeterControl)));
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      countDown = GetTemplateChild("PART_CountDown") as FrameworkElement;
      ShowCountDown();
    }

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((SessionOMeterControl)d).ShowCountDown();
    }

    private void ShowCountDown()
    {
      // Before the template is applied, or if the template has no PART_CountDown, there is nothing
      // to show or hide.
      if (countDown != null)
      {
        // Visible only while disconnected and counting: Disconnected with CountDown 0 is hidden,
        // and so is Connected with 5.
        countDown.Visibility = (SessionState == State.Disconnected && CountDown > 0) ? Visibility.Visible : Visibility.Collapsed;
      }
    }
  }
}
