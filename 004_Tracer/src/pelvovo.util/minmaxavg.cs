using System;
using System.Globalization;

namespace pelvovo.util
{
  /// <summary>
  /// Minimum, maximum and moving average of sampled values (e.g. request times) for the support
  /// statistics. The average weighs the last "window" samples; values are shown with "decimals" digits.
  /// </summary>
  public class MinMaxAvg
  {
    private double window;
    private int decimals;
    private double min, max, avg;
    private ulong count;
    private bool clearRequested;

    public MinMaxAvg(double window, int decimals)
    {
      this.window = window;
      this.decimals = decimals;
      Clear();
    }

    public void Sample(double value)
    {
      lock (this)
      {
        // The clear is done here under the lock, so the sample that follows is the first of the
        // new series.
        if (clearRequested) Clear();

        // With count 0 the first sample sets both min and max, so the 0.0 left by Clear never
        // counts as a value.
        if (count == 0 || value < min) min = value;
        if (count == 0 || value > max) max = value;
        count++;
        // Until count reaches window this is the exact mean of all samples; after that each sample
        // moves avg by 1/window of its distance. With window 10 and avg 20, a sample of 30 gives
        // 21.
        avg += (value - avg) / Math.Min(count, window);
      }
    }

    /// <summary>
    /// The values are cleared with the next sample.
    /// </summary>
    public void PrepareClear()
    {
      // Only sets the flag; the old values stay readable until the next Sample.
      clearRequested = true;
    }

    public void Clear()
    {
      lock (this)
      {
        min = max = avg = 0.0;
        count = 0;
        clearRequested = false;
      }
    }

    public string GetSupportContext(string name, string unit)
    {
      lock (this)
      {
        return string.Format("{0}-count={1} {0}-min={2}{5} {0}-max={3}{5} {0}-avg={4}{5}", name, count,
          Format(min), Format(max), Format(avg), unit);
      }
    }

    private string Format(double value)
    {
      return Math.Round(value, decimals).ToString("F" + decimals, CultureInfo.InvariantCulture);
    }
  }
}
