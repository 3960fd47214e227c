using System;

namespace pelvovo.util
{
  /// <summary>
  /// Counts the accesses of one named context (see Tracer.ThrottleContextAccess). Access is
  /// granted up to the given maximum; the tracer forgets all contexts when traces are confirmed.
  /// </summary>
  internal class ThrottleContext
  {
    private string contextName;
    private int max;
    private int count = 0;

    internal ThrottleContext(string contextName, int max)
    {
      this.contextName = contextName;
      this.max = max;
    }

    /// <returns>Returns True while the number of accesses has not reached the maximum.</returns>
    internal bool Access()
    {
      // The lock keeps two threads from both passing the check when count is max - 1.
      lock (this)
      {
        // With max 0 or less, access is never granted. count stops at max, so it cannot overflow.
        if (count >= max) return false;
        count++;
        return true;
      }
    }
  }
}
