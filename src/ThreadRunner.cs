/*
 * Shows a console activity indicator on its own thread. Start launches a PulseWriter that keeps
 * writing a cycle of four short frames, and Stop aborts that thread and writes a closing string.
 */
using System;
using System.Threading;

internal class ThreadRunner
{
  private System.Threading.Thread pulseThread;

  public void Start()
  {
    PulseWriter pulseWriter = new PulseWriter();
    pulseThread = new System.Threading.Thread(new ThreadStart(pulseWriter.Run));
    pulseThread.Start();
  }

  public void Stop()
  {
    // Stop before any Start does nothing.
    if (pulseThread != null)
    {
      pulseThread.Abort();
      Console.Write(StringDecoder.Decode("\nġ"));
    }
  }

  private class PulseWriter
  {
    public void Run()
    {
      Console.Write(StringDecoder.Decode("!"));
      int cycle = 1;
      while (cycle != 0)
      {
        Console.Write(StringDecoder.Decode("\nŽ"));
        // Busy-waits between frames instead of sleeping, so the thread keeps a processor core busy
        // while the indicator runs.
        System.Threading.Thread.SpinWait(99999999);
        Console.Write(StringDecoder.Decode("\nĮ"));
        System.Threading.Thread.SpinWait(99999999);
        Console.Write(StringDecoder.Decode("\nĬ"));
        System.Threading.Thread.SpinWait(99999999);
        Console.Write(StringDecoder.Decode("\nŝ"));
        System.Threading.Thread.SpinWait(99999999);
        cycle++;
      }
    }
  }
}
