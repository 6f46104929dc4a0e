/*
 * Lets a type expose StatusMsg so callers can subscribe to status messages.
 */
namespace App.Events
{
    public interface IStatusNotifier
    {
        event StatusMessageHandler StatusMsg;

    }
}
