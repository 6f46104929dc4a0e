/*
 * Combinable report targets; ConsoleAndFile equals Console | File.
 */
using System;

namespace Reporting
{
    [Flags]
    public enum ReportFlags
    {
        Console = 1,
        File = 2,
        Event = 4,
        None = 0,
        Log = 4,
        ConsoleAndFile = 3,
    }
}
