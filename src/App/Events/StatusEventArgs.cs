/*
 * Carries a status level and message text from a sender to status event handlers.
 */
using System;
using App.Processing;

namespace App.Events
{
  public class StatusEventArgs : EventArgs
  {
    public string Message;
    public StatusLevel Level;
    public StatusEventArgs(StatusLevel level, string message)
    {
      Message = message;
      Level = level;
    }
  }
}
