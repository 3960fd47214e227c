/*
 * Buffers formatted trace lines in a queue capped by their total character count, dropping the
 * oldest lines first. ConfirmTrace hands out the queued lines and empties the queue.
 */
using System;
using System.Collections.Generic;

namespace pelvovo.util
{
  internal class TraceDB
  {
    private const int memHigh = 500000; // when reached, free down to 80%
    private const int memLow = 400000;
    /// <summary>
    /// Sum of the Length of every queued string, in characters; every enqueue and dequeue updates
    /// it.
    /// </summary>
    private int memCur;

    private Queue<string> queue = new Queue<string>();
    private object locker = new object();
 
    public TraceDB()
    {
    }

    internal void Add(string info)
    {
      lock (locker)
      {
        // The check runs before adding. At 500000 or more, the oldest lines go until at most
        // 400000 remain, so one long line can push the total past memHigh.
        if (memCur >= memHigh)
        {
          // remove trace down to relaxed level:
          while( queue.Count > 0 && memCur > memLow )
          {
            string removed = queue.Dequeue();
            memCur -= removed.Length;
          }
        }

        memCur += info.Length;
        queue.Enqueue(info);
      }
    }

    internal string[] ConfirmTrace(string context, bool withHeader)
    {
      string[] strings = null;
      int i;

      lock (locker)
      {
        // Returns null, not an empty array, when nothing is queued.
        if( queue.Count > 0 )
        {
          i = 0;
          strings = Tracer.CommonSupportHeader(context, withHeader, queue.Count, ref i);
          while (queue.Count > 0)
          {
            string text = queue.Dequeue();
            memCur -= text.Length;
            strings[i++] = text + "\r\n";
          }
        }
      }
      return strings;
    }

    internal void Clear()
    {
      lock (locker)
      {
        while (queue.Count > 0)
        {
          string removed = queue.Dequeue();
          memCur -= removed.Length;
        }
      }
    }
  }
}
