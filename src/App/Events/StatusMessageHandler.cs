/*
 * Signature for StatusMsg handlers, which receive the sender and a StatusEventArgs.
 */
namespace App.Events
{
    public delegate void StatusMessageHandler(object sender, StatusEventArgs e);
}
