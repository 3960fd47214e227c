/*
 * Drives an indeterminate progress bar by animating a Border's Width from zero up to its measured
 * width and back again. This repeats until StopAnimation hides the panel and stops the storyboard.
 * The storyboard is built on the first StartAnimation and reused by later starts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace switchboard
  {
  class ProgressbarLogic
    {
    public bool IsRunning
      {
      get
        {
        return this.isRunning;
        }
      }

    Border progressPanel;
    double actualWidth;
    DoubleAnimation animWidth;
    Storyboard storyBoard;
    bool isRunning;
    double panelAnimationMS = 2000; // [ms]

    public ProgressbarLogic(Border progressPanel)
      {
      this.progressPanel = progressPanel;
      // Hidden rather than Collapsed keeps the border in layout, so its ActualWidth is still
      // measured while it is invisible.
      this.progressPanel.Visibility = System.Windows.Visibility.Hidden;
      }

    internal void StartAnimation()
      {
      if (this.progressPanel != null)
        {
        // Below 0.1 means the width has not been measured yet, so it is taken from the laid-out
        // panel. Because the animation is created only once, the first width captured stays its
        // maximum even if the panel is resized later.
        if (this.actualWidth < 0.1)
          {
          this.actualWidth = this.progressPanel.ActualWidth;
          }

        double maxWidth = this.actualWidth;
        this.progressPanel.Width = 0;
        this.progressPanel.Visibility = System.Windows.Visibility.Visible;
        TimeSpan panelAnimationDuration = TimeSpan.FromMilliseconds(this.panelAnimationMS);
        if (this.animWidth == null)
          {
          this.animWidth = new DoubleAnimation(0, maxWidth, panelAnimationDuration);
          this.animWidth.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath(Border.WidthProperty));
          this.storyBoard = new Storyboard();
          this.storyBoard.Children.Add(this.animWidth);
          // Each pass grows for 2000 ms and AutoReverse shrinks it for another 2000 ms. With both
          // ratios at 0.3, the first and last 600 ms of each pass accelerate and decelerate.
          this.storyBoard.RepeatBehavior = RepeatBehavior.Forever;
          this.storyBoard.AutoReverse = true;
          this.storyBoard.AccelerationRatio = 0.3;
          this.storyBoard.DecelerationRatio = 0.3;
          this.storyBoard.Completed += StoryBoard_Completed;
          }
        this.isRunning = true;
        this.progressPanel.BeginStoryboard(this.storyBoard);
        }
      }

    private void StoryBoard_Completed(object sender, EventArgs e)
      {
      this.isRunning = false;
      }

    internal void StopAnimation()
      {
      if (this.progressPanel != null)
        {
        this.progressPanel.Visibility = System.Windows.Visibility.Hidden;
        if (this.storyBoard != null)
          {
          this.storyBoard.Stop();
          }
        }
      }
    }
  }
