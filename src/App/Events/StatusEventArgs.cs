using System;
using App.Processing;

namespace App.Events
{
  public class StatusEventArgs : EventArgs
  {
    public string Message;
    public StatusLevel Level;
    public StatusEventArgs(StatusLevel ces, string s)
    {
      Message = s;
      Level = ces;
    }
  }
}
