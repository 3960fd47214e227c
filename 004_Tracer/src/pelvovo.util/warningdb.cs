/*
 * Keeps warnings the same way: callers build WarningContext objects with text and an optional
 * exception. AddWarning queues them under a lock with the same trimming from over 100 down to 50.
 * ConfirmWarnings drains them into a string array after a Tracer.CommonSupportHeader header.
 */
using System;
using System.Collections.Generic;

namespace pelvovo.util
{
  #region class def
  public class WarningContext
  {
    private DateTime time;
    private Exception exception;
    /// <summary>
    /// The field is public, so callers can change the text until GetText renders it.
    /// </summary>
    public string text;

    internal string GetText()
    {
      String s = "\r\n" + string.Format("Warning, date={0}, info={1}\r\n", this.time.ToString(), this.text); ;
      s += "================================================================\r\n";

      // The exception is optional; without one, only the header and separator are written.
      if (exception != null)
      {
        if (exception.Message != null) s += exception.Message + "\r\n";
        if (exception.StackTrace != null) s += exception.StackTrace + "\r\n";

        Exception innerException = exception.InnerException;
        while (innerException != null)
        {
          s += "----Inner Exception-\r\n";
          if (innerException.Message != null) s += innerException.Message + "\r\n";
          if (innerException.StackTrace != null) s += innerException.StackTrace + "\r\n";
          innerException = innerException.InnerException;
        }
      }
      return s;
    }

    #region public methods
    public WarningContext(string text, Exception exc)
    {
      this.text = text;
      exception = exc;
      time = System.DateTime.Now;
    }

    public void Clear()
    {
      text = null;
      exception = null;
    }
    #endregion
  }
  #endregion


  internal class WarningDB
  {
    #region fields
    private Queue<WarningContext> queue = new Queue<WarningContext>();
    private object locker = new object();
    #endregion

    internal bool HasWarnings
    {
      get { return queue.Count > 0; }
      set { }
    }

    internal void AddWarning(WarningContext warning)
    {
      lock (locker)
      {
        if (queue.Count > 100)
        {
          while (queue.Count > 50) queue.Dequeue().Clear();
        }
        // The caller's own object is queued, so trimming, draining or Clear later calls Clear on
        // that same instance.
        queue.Enqueue(warning);
      }
    }

    internal string[] ConfirmWarnings(string context)
    {
      string[] strings;
      int i;

      lock (locker)
      {
        i = 0;
        strings = Tracer.CommonSupportHeader(context, true, queue.Count, ref i);
        while (queue.Count > 0)
        {
          WarningContext wc = queue.Dequeue();
          // Each warning gets an extra leading line break on top of the one that GetText already
          // starts with.
          strings[i++] = "\r\n" + wc.GetText();
          wc.Clear();
        }
        queue.Clear();
      }
      return strings;
    }

    internal void Clear()
    {
      lock (locker)
      {
        while (queue.Count > 0) queue.Dequeue().Clear();
      }
    }
  }
}
