/*
 * Contract for a data source. ProcessRecord sets it up through its string properties and runs it
 * with Execute. It then reads the result back through ProcessStatus, the Item rows or
 * LastException, while status messages go out through StatusMsg.
 */
using System.Collections.Generic;
using App.Events;
using App.Processing;

namespace App.Injection.Providers
{
    interface IConnector
    {
        event StatusMessageHandler StatusMsg;

        System.Collections.Generic.IList<string> Item { get; }
        string ConnectionString { get; set; }
        string DelimiterString { get; set; }
        string RowItemStringFormat { get; set; }
        string QueryCommand { get; set; }
        ProcessState ProcessStatus { get;        }
        string LastException { get;        }
        string UniqueId { get; set; }
        void GetItems();
        void Execute();
        void OnStatusMsg(StatusLevel statusType, string msg);

    }
}
