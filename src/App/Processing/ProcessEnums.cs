/*
 * ProcessMethod picks which stored record states get rerun; ProcessState holds a record's outcome,
 * with Failed as -1.
 */
namespace App.Processing
{
    public enum ExecutionMode
    {
        Default = 0,
        Batch = 1,
        Streaming = 2,
    }
    public enum ProcessMethod
    {
        Skip = 0,
        Incremental = 1,
        Full = 2,
    }
    public enum ProcessState
    {
        Idle = 0,
        Completed = 1,
        Failed = -1,
        Working = 2,
    }
}
