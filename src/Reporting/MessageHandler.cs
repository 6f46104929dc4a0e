/*
 * Callback signature that takes only the message text, with no sender or level.
 */
namespace Reporting
{
    public delegate void MessageHandler(string message);
}
