/*
 * Prints wall-clock start and stop times to the console. Stop also prints the time elapsed since
 * the last Start, or since DateTime's default value if Start never ran.
 */
using System;

public class ElapsedTimer
{
    DateTime startTime = new DateTime();
    public ElapsedTimer()
    {
    }
    public void Start()
    {
        startTime = DateTime.Now;
        System.Console.WriteLine("TraceStart: {0}, Ticks [ms]: {1}", startTime.ToLongTimeString(),startTime.Millisecond);
    }
    public void Stop()
    {
        DateTime stopAt = DateTime.Now;
        TimeSpan tsGesamt = stopAt.Subtract(startTime);
        System.Console.WriteLine("TraceStart: {0}, Ticks [ms]: {1}, duration: --> {2}", stopAt.ToLongTimeString(), stopAt.Millisecond, tsGesamt.Duration());
    }
}
