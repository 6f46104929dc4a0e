/*
 * Severity of a status message, ordered from Trace (0) up to Error (4).
 */
namespace App.Events
{
    public enum StatusLevel
    {
        Trace = 0,
        Detail = 1,
        Information = 2,
        Warning = 3,
        Error = 4
    }
}
