using System;
using System.Diagnostics;

namespace pelvovo.util
{
  /// <summary>
  /// Owns the exception, trace and warning stores, and mirrors traces to the console when a
  /// debugger is attached.
  /// </summary>
  internal class TracerIO
  {
    /// <summary>
    /// Read once at type initialisation. Attaching a debugger later does not turn console output
    /// on.
    /// </summary>
    private static bool debugger = Debugger.IsAttached;
    private ExceptionDB excDB = new ExceptionDB();
    private TraceDB traceDB = new TraceDB();
    private WarningDB warnDB = new WarningDB();

    public TracerIO()
    {
      if (debugger)
        Console.WriteLine("{0}:\tTracer Starting", DateTime.Now);
    }

    internal bool HasErrorAlarms
    {
      get { return excDB.HasErrorAlarms; }
      set { }
    }

    internal bool HasWarnings
    {
      get { return warnDB.HasWarnings; }
      set { }
    }

    /// <summary>
    /// Writes a trace line with a time-stamp without limiting its length. Used to write huge traces,
    /// big json files or frames etc.
    /// </summary>
    internal void WriteLineUnbounded(string s, params object[] arg)
    {
      string s2 = null;

      // Tracing shall be done if a debugger is attached. Always write to the console:
      if (Tracer.traceToBuf || debugger)
      {
        // s is used as a format string. Literal braces in s make string.Format throw a
        // FormatException.
        s2 = string.Format("{0}:\t{1}", System.DateTime.Now.TimeOfDay, string.Format(s, arg));
      }

      if (!string.IsNullOrEmpty(s2))
      {
        // With a debugger but no traceToBuf, the line goes only to the console.
        if (debugger)
          Console.WriteLine("{0}", s2);

        // Add trace to the TraceDB only if tracing was configured:
        if (Tracer.traceToBuf)
          traceDB.Add(s2);
      }
    }

    /// <summary>
    /// Writes a trace line with a time-stamp. Lines longer than 1024 characters are cut.
    /// </summary>
    internal void WriteLineBounded(string s, params object[] arg)
    {
      string s2 = null;
      int origLen;

      // Tracing shall be done if a debugger is attached. Always write to the console:
      if (Tracer.traceToBuf || debugger)
      {
        s2 = string.Format("{0}:\t{1}", System.DateTime.Now.TimeOfDay, string.Format(s, arg));
      }

      if (!string.IsNullOrEmpty(s2))
      {
        // Example: a 1500-character line keeps its first 1024 characters plus "..(len-orig)=1500",
        // which makes 1041 in total.
        if (s2.Length > 1024)
        {
          origLen = s2.Length;

          s2 = s2.Substring(0, 1024);
          s2 += string.Format("..(len-orig)={0}", origLen);
        }

        if (debugger)
          Console.WriteLine("{0}", s2);

        // Add trace to the TraceDB only if tracing was configured:
        if (Tracer.traceToBuf)
          traceDB.Add(s2);
      }
    }

    internal void LogException(Exception exc, string info)
    {
      // The exception is stored before the trace line is written, so it is kept even when tracing
      // is off.
      excDB.AddException(exc, info);
      WriteLineUnbounded("exception: info='{0}' exc='{1}'", info, exc.Message != null ? exc.Message.ToString() : "");
    }

    internal void LogWarning(WarningContext warning)
    {
      warnDB.AddWarning(warning);
      WriteLineUnbounded("warning={0}", warning.text);
    }

    internal string[] ConfirmExceptions(string context)
    {
      return excDB.ConfirmExceptions(context);
    }

    internal string[] ConfirmTrace(string context)
    {
      return traceDB.ConfirmTrace(context, true);
    }

    internal string[] ConfirmWarnings(string context)
    {
      return warnDB.ConfirmWarnings(context);
    }

    /// <summary>
    /// Warnings are left in place. Only exceptions and traces are cleared.
    /// </summary>
    internal void Clear()
    {
      excDB.Clear();
      traceDB.Clear();
    }
  }
}
