using System;
using System.Timers;
using System.Diagnostics;

namespace pelvovo.util
{
  /// <summary>
  /// Static front for the one TracerIO instance. Every call goes through a wrapper that checks for
  /// null.
  /// </summary>
  public static class Tracer
  {
    private static TracerIO tracer = new TracerIO();
    private static bool startupClear = false;

    /// <summary>
    /// When this is false, WriteLine does nothing, even if a debugger is attached.
    /// </summary>
    public static bool traceToBuf = false;
    public static Exception[] startupExceptions;

    // public text representation of the config object. It is written together with the
    // exception, warning and trace files:
    public static string configForTrace = null;

    private static void _WriteLine(string s, params object[] arg)
    {
      if (tracer != null) tracer.WriteLineBounded(s, arg);
    }

    private static void _LogException(Exception exc, string info)
    {
      if (tracer != null) tracer.LogException(exc, info);
    }

    /// <summary>
    /// The first call only arms the flag and keeps everything logged so far. Later calls clear the
    /// exception and trace stores, but not warnings.
    /// </summary>
    private static void _Clear()
    {
      if( !startupClear )
      {
        startupClear = true;
        return;
      }

      if (tracer != null) tracer.Clear();
    }

    private static string[] _ConfirmExceptions(string context)
    {
      return tracer != null ? tracer.ConfirmExceptions(context) : null;
    }

    private static string[] _ConfirmWarnings(string context)
    {
      return tracer != null ? tracer.ConfirmWarnings(context) : null;
    }

    /// <summary>
    /// Write exceptions and traces to the application data path "swexceptions.txt" and open the file.
    /// </summary>
    private static void _ConfirmExceptionsToShell(string context)
    {
      string fileName = UtilFileIO.GetApplicationDataPath();
      fileName += @"\swexceptions.txt";

      if (tracer != null)
      {
        string[] exceptions = tracer.ConfirmExceptions(context);
        // Confirming drains the trace queue. The lines end up only in this file.
        string[] traces = tracer.ConfirmTrace(context);

        // The exception list always carries the header, so it is never null here and the file is
        // always written. StreamWriter overwrites any earlier file.
        if (exceptions != null || traces != null)
        {
          using (System.IO.TextWriter tw = new System.IO.StreamWriter(fileName))
          {
            if (exceptions != null)
            {
              foreach (string s in exceptions)
              {
                tw.Write(s);
              }
            }

            if (configForTrace != null)
            {
              tw.Write("\r\nConfig:\r\n");
              tw.Write("================================================================\r\n");
              tw.Write(configForTrace);
            }

            if (traces != null)
            {
              tw.Write("\r\nTrace:\r\n");
              tw.Write("================================================================\r\n");
              foreach (string s in traces) { tw.Write(s); }
            }

            tw.Flush(); tw.Close();
          }

          // The file is opened with whatever program the shell associates with .txt.
          Process.Start(fileName);
        }
      }
    }

    /// <summary>
    /// Write warnings to the application data path "swwarnings.txt".
    /// </summary>
    private static void _ConfirmWarningsToShell(string context)
    {
      string fileName = UtilFileIO.GetApplicationDataPath();
      fileName += @"\swwarnings.txt";

      if (tracer != null)
      {
        string[] warnings = tracer.ConfirmWarnings(context);
        // Traces are drained here even when no warnings exist and no file is written. Those lines
        // are then gone.
        string[] traces = tracer.ConfirmTrace(context);

        // Never false, because the warning list always carries the header.
        if (warnings != null)
        {
          using (System.IO.TextWriter tw = new System.IO.StreamWriter(fileName))
          {
            if (warnings != null)
            {
              foreach (string s in warnings) { tw.Write(s); }
            }

            if (configForTrace != null)
            {
              tw.Write("\r\nConfig:\r\n");
              tw.Write("================================================================\r\n");
              tw.Write(configForTrace);
            }

            if (traces != null)
            {
              tw.Write("\r\nTrace:\r\n");
              tw.Write("================================================================\r\n");
              foreach (string s in traces) { tw.Write(s); }
            }

            tw.Flush(); tw.Close();
          }

          Process.Start(fileName);
        }
      }
    }

    /// <summary>
    /// Write trace to the application data path "swtrace.txt".
    /// </summary>
    private static void _ConfirmTraceToShell(string context)
    {
      string fileName = UtilFileIO.GetApplicationDataPath();
      fileName += @"\swtrace.txt";

      if (tracer != null)
      {
        string[] traces = tracer.ConfirmTrace(context);

        if (traces != null)
        {
          using (System.IO.TextWriter tw = new System.IO.StreamWriter(fileName))
          {
            if (configForTrace != null)
            {
              tw.Write("\r\nConfig:\r\n");
              tw.Write("================================================================\r\n");
              tw.Write(configForTrace);
            }

            if (traces != null)
            {
              tw.Write("\r\nTrace:\r\n");
              tw.Write("================================================================\r\n");
              foreach (string s in traces) { tw.Write(s); }
            }

            tw.Flush();
            tw.Close();
          }

          Process.Start(fileName);
        }
      }
    }

    private static bool _HasErrorAlarms()
    {
      return (tracer != null && tracer.HasErrorAlarms);
    }

    private static void _LogWarning(WarningContext warning)
    {
      if (tracer != null) tracer.LogWarning(warning);
    }

    private static bool _HasWarnings()
    {
      return (tracer != null && tracer.HasWarnings);
    }


    #region Internal Functions
    /// <summary>
    /// With a header the layout is: product line, OS, CLR, Env, then the context block, and i is
    /// advanced by 5. Without a header the array is exactly queue_count long and i is left alone.
    /// Callers start i at 0.
    /// </summary>
    internal static string[] CommonSupportHeader(string context, bool withHeader, int queue_count, ref int i)
    {
      string[] strings = null;

      if (!withHeader)
      {
        strings = new string[queue_count];   // count of traces
      }
      else
      {
        strings = new string[5 + queue_count];

        string configuration;
        FileVersionInfo fileInfo = UtilFileIO.GetApplicationVersion(out configuration);

        strings[i++] = String.Format("{0}, {1} {2}[{3}]\r\n", DateTime.Now, configuration, fileInfo.ProductName, fileInfo.ProductVersion);
        strings[i++] = String.Format("\r\nOS:\t{0}\r\n", Environment.OSVersion.VersionString);
        strings[i++] = String.Format("CLR:\t{0}\r\n", Environment.Version.ToString());
        strings[i++] = String.Format("Env:\tproc={0} work-set={1}\r\n", Environment.ProcessorCount, Environment.WorkingSet);
        // An empty string rather than null, so writers output nothing for a missing context.
        strings[i++] = context != null ? "\r\n" + context + "\r\n\r\n" : "";
      }

      return strings;
    }
    #endregion

    /// <summary>
    /// This method can be called before the tracer instance is available. All startup exceptions are traced by calling Clear().
    /// </summary>
    public static void AddStartupException(Exception exc)
    {
      // Holds at most 5 startup exceptions. Any further ones are dropped without notice.
      if (startupExceptions == null) startupExceptions = new Exception[5];

      for (int i = 0; i < startupExceptions.Length; i++)
      {
        if (startupExceptions[i] == null) { startupExceptions[i] = exc; return; }
      }
    }

    /// <summary>
    /// Add a trace to the tracer. The trace is cached in an internal queue.
    /// </summary>
    public static void WriteLine(string s, params object[] arg)
    {
      if (traceToBuf) _WriteLine(s, arg);
    }

    // -------------------------------------------------------------------------
    #region Access control by a named context ------------------------------=---
    /// <summary>
    /// Implements context relevant access control by a counter per context. The caller should
    /// supply a context name and a maximum number of maybe concurrent accesses.
    /// </summary>
    /// <returns>Returns True if the caller is allowed access.</returns>
    private static System.Collections.Hashtable s_ThrottleContext = new  System.Collections.Hashtable(30);
    /// <summary>
    /// One ThrottleContext is kept per name. max is used only when the context is first created, so
    /// later calls with another max keep the first one. The table is reset by the Confirm methods
    /// except ConfirmWarnings.
    /// </summary>
    public static bool ThrottleContextAccess(string contextName, int max)
    {
      ThrottleContext the_context = null;

      if (s_ThrottleContext.Contains(contextName))
      {
        // Existent throttle context, use it:
        the_context = (ThrottleContext) s_ThrottleContext[contextName];
      }
      else
      {
        // Forgotten or vanished, create and remember a new throttle context:
        the_context = new ThrottleContext(contextName, max);
        s_ThrottleContext.Add(contextName, the_context);
      }

      // Use the context to control the access:
      return the_context.Access();
    }

    public static void ThrottleContextClearAll()
    {
      s_ThrottleContext.Clear();
    }
    #endregion


    /// <summary>
    /// Add a exception to the tracer. An exception-entry with the exception text contains the message, stacktrace and innerexceptions
    /// </summary>
    public static void LogException(Exception exc, string info)
    {
      _LogException(exc, info);
    }

    /// <summary>
    /// Writes all exceptions that are currently in the exception database to a list of strings.
    /// These strings should be writen to shell.
    /// </summary>
    public static string[] ConfirmExceptions(string context)
    {
      // Clearing the throttle contexts lets their counters start over once the user has confirmed.
      ThrottleContextClearAll();
      return _ConfirmExceptions(context);
    }

    /// <summary>
    /// Writes all exceptions that are currently in the exception database to a file in application data
    /// and opens that file.
    /// </summary>
    public static void ConfirmExceptionsToShell(string context)
    {
      ThrottleContextClearAll();
      _ConfirmExceptionsToShell(context);
    }

    /// <summary>
    /// Writes all warnings that are currently in the warning database to a file in application data
    /// and opens that file.
    /// </summary>
    public static void ConfirmWarningsToShell(string context)
    {
      ThrottleContextClearAll();
      _ConfirmWarningsToShell(context);
    }

    /// <summary>
    /// Writes all traces that are currently in the trace database to a file in application data
    /// and opens that file.
    /// </summary>
    public static void ConfirmTraceToShell(string context)
    {
      ThrottleContextClearAll();
      _ConfirmTraceToShell(context);
    }

    /// <summary>
    /// Add a warning to the tracer. A warning-entry with the warning text contains the message
    /// </summary>
    public static void LogWarning(WarningContext warning)
    {
      _LogWarning(warning);
    }

    /// <summary>
    /// Writes all warnings that are currently in the warning database to a list of strings.
    /// These strings should be writen to shell.
    /// </summary>
    public static string[] ConfirmWarnings(string context)
    {
      // Unlike the other Confirm methods, this one leaves the throttle contexts in place.
      return _ConfirmWarnings(context);
    }

    /// <summary>
    /// Clears exception and trace database.
    /// Clears all messages from the tracer. Should be called by the rigth application startup process.
    /// Trace and Exceptions are will dropped away.
    /// </summary>
    public static void Clear()
    {
      // The stores are cleared first, so the startup exceptions logged below survive in the
      // exception store.
      _Clear();

      if (startupExceptions != null)
      {
        for (int i = 0; i < startupExceptions.Length; i++ )
        {
          if (startupExceptions[i] != null) LogException(startupExceptions[i], "Start-Up problem:");
        }
        // Reset to null so that a later AddStartupException starts a new array and a later Clear
        // does not log these again.
        startupExceptions = null; // not needed anymore
      }
    }

    public static bool HasErrorAlarms()
    {
      return _HasErrorAlarms();
    }

    public static bool HasWarnings()
    {
      return _HasWarnings();
    }
  }
}
