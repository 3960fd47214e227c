/*
 * Tests the static Tracer. Exceptions and warnings are collected until confirmed, and confirming
 * returns them with the given header and clears them. A TracerIO buffer keeps lines only while
 * traceToBuf is on. Per-context throttles count accesses until confirmation resets them. Tracer
 * state is static, so it carries across tests in the same run.
 */
using System;
using pelvovo.util;
using Xunit;

namespace pelvovo.Tests
{
  public class TracerTests
  {
    [Fact]
    public void ExceptionsAndWarningsAreConfirmedOnceWithTheSupportHeader()
    {
      Tracer.LogException(new InvalidOperationException("socket closed"), "poll");
      Tracer.LogWarning(new WarningContext("LDAP", new TimeoutException("no answer")));
      Assert.True(Tracer.HasErrorAlarms());
      Assert.True(Tracer.HasWarnings());

      string exceptions = string.Concat(Tracer.ConfirmExceptions("support"));
      Assert.Contains("support", exceptions);
      Assert.Contains("CLR:", exceptions);
      Assert.Contains("socket closed", exceptions);
      Assert.Contains("poll", exceptions);
      Assert.False(Tracer.HasErrorAlarms());

      string warnings = string.Concat(Tracer.ConfirmWarnings("support"));
      Assert.Contains("info=LDAP", warnings);
      Assert.Contains("no answer", warnings);
      Assert.False(Tracer.HasWarnings());
    }

    [Fact]
    public void TraceKeepsLinesOnlyWhileTracingAndCutsLongLines()
    {
      TracerIO io = new TracerIO();
      io.WriteLineBounded("dropped {0}", 1);
      // The finally block turns tracing off again even when a write throws, so later tests don't
      // trace into buffers.
      Tracer.traceToBuf = true;
      try
      {
        io.WriteLineBounded("kept {0}", 2);
        // A 2000-character line comes back shorter than 1100 characters and is marked with its
        // original length.
        io.WriteLineBounded(new string('x', 2000));
      }
      finally
      {
        Tracer.traceToBuf = false;
      }

      string trace = string.Concat(io.ConfirmTrace("ctx"));
      Assert.DoesNotContain("dropped 1", trace);
      Assert.Contains("kept 2", trace);
      Assert.Contains("..(len-orig)=", trace);
      Assert.DoesNotContain(new string('x', 1100), trace);
      // Confirming empties the buffer, so a second call returns null.
      Assert.Null(io.ConfirmTrace("ctx"));
    }

    [Fact]
    public void ThrottledContextGrantsAccessUpToItsMaximumUntilConfirmed()
    {
      // Each context has its own count: the third access to "wq" with a maximum of 2 is refused,
      // while "other" still gets in.
      Assert.True(Tracer.ThrottleContextAccess("wq", 2));
      Assert.True(Tracer.ThrottleContextAccess("wq", 2));
      Assert.False(Tracer.ThrottleContextAccess("wq", 2));
      Assert.True(Tracer.ThrottleContextAccess("other", 2));

      // ConfirmExceptions also resets the throttle counts, here with a null header.
      Tracer.ConfirmExceptions(null);
      Assert.True(Tracer.ThrottleContextAccess("wq", 2));
    }
  }
}
