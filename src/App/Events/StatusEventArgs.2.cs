using System;

namespace App.Events
{
    public partial class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(StatusLevel argMsgType, string argMsg)
        {
            m_statusMsgType = argMsgType;
            m_statusMsg = argMsg;
        }
    }
}
