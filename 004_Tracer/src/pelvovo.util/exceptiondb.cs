/*
 * Collects exceptions, each with a note and the time it was added, in a lock-guarded queue kept to
 * a bounded size, and turns them into report text on demand. AddException records an entry,
 * ConfirmExceptions drains every entry into a string array after a header from
 * Tracer.CommonSupportHeader, and Clear discards them all.
 */
using System;
using System.Collections.Generic;

namespace pelvovo.util
{
  internal class ExceptionContext
  {
    private DateTime time;
    private Exception exception;
    private String exceptionInfo;

    public ExceptionContext(Exception exception, string info)
    {
      // Local time at construction, printed in the header line that GetText writes.
      this.time = DateTime.Now;
      this.exception = exception;
      this.exceptionInfo = info;
    }

    internal void Clear()
    {
      exceptionInfo = null;
      exception = null;
    }

    /// <summary>
    /// Writes a header with the date and the info (an empty string when info is null), then a
    /// separator. It then adds the message and stack trace of the exception and of each nested
    /// inner exception in turn, outermost first.
    /// </summary>
    internal string GetText()
    {
      String s = "\r\n" + string.Format("Exception, date={0}, info={1}\r\n", this.time, this.exceptionInfo != null ? this.exceptionInfo : ""); ;
      s += "================================================================\r\n";

      if (exception.Message != null) s += exception.Message + "\r\n";
      if (exception.StackTrace != null) s += exception.StackTrace + "\r\n";

      Exception innerException = exception.InnerException;
      while( innerException != null )
      {
        s += "----Inner Exception-\r\n";
        if (innerException.Message != null) s += innerException.Message + "\r\n";
        if (innerException.StackTrace != null) s += innerException.StackTrace + "\r\n";
        innerException = innerException.InnerException;
      }
      return s;
    }
  }

  internal class ExceptionDB
  {
    private Queue<ExceptionContext> queue = new Queue<ExceptionContext>();
    private object locker = new object();
 
    public ExceptionDB()
    {
    }

    internal bool HasErrorAlarms
    {
      get { return queue.Count > 0; }
      set { }
    }

    internal void AddException(Exception exception, string info)
    {
      lock (locker)
      {
        // Once the queue holds more than 100 entries, the oldest are dropped until 50 remain. With
        // 101 queued, it trims to 50, and the new entry makes 51.
        if (queue.Count > 100)
        {
          while( queue.Count > 50 ) queue.Dequeue().Clear();
        }
        queue.Enqueue(new ExceptionContext(exception, info));
      }
    }

    internal string[] ConfirmExceptions(string context)
    {
      string[] strings;
      int i;

      lock (locker)
      {
        i = 0;
        // The header helper receives the entry count and the write index by ref; the entries are
        // written starting from the index it leaves in i.
        strings = Tracer.CommonSupportHeader(context, true, queue.Count, ref i);
        while (queue.Count > 0)
        {
          ExceptionContext ec = queue.Dequeue();
          strings[i++] = ec.GetText();
          ec.Clear();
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
