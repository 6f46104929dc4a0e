using System;

public class ElapsedTimer
{
    DateTime yield = new DateTime();
    public ElapsedTimer()
    {
    }
    public void Start()
    {
        yield = DateTime.Now;
        System.Console.WriteLine("TraceStart: {0}, Ticks [ms]: {1}", yield.ToLongTimeString(),yield.Millisecond);
    }
    public void Stop()
    {
        DateTime stopAt = DateTime.Now;
        TimeSpan tsGesamt = stopAt.Subtract(yield);
        System.Console.WriteLine("TraceStart: {0}, Ticks [ms]: {1}, duration: --> {2}", stopAt.ToLongTimeString(), stopAt.Millisecond, tsGesamt.Duration());
    }
}
