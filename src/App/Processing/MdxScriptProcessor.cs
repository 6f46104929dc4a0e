using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.AnalysisServices;

using App.Events; 
using App.Injection.Providers;
using App.Injection.Models; 

namespace App.Processing
{
    public class MdxScriptProcessor
    {
        #region private class members
        /// <summary>
        /// Created with the instance and connected only in FetchAmoCube; its Name later replaces
        /// the DataSource placeholder in connection strings.
        /// </summary>
        private Server amoServer = new Server();
        /// <summary>
        /// Set by FetchAmoCube and read by ReplaceDataSourceToDataSourceObject, so data source
        /// lookups depend on a prior successful connect.
        /// </summary>
        private Database amoDatabase;
        /// <summary>
        /// Keyed by UniqueId; the first record seen for an ID is kept and later duplicates are only
        /// reported.
        /// </summary>
        private Dictionary<string, InjectionRecord> m_InjectionRecords = new Dictionary<string, InjectionRecord>();
        private string m_CatalogName;
        private string m_ServerInstanceName;
        private ProcessMethod m_ProcessMethode;
        /// <summary>
        /// Working copy of the script text; ProcessRecord and ProcessInjectionRecords each replace
        /// it with their edited version, so every later step sees the earlier edits.
        /// </summary>
        private string m_CalculationScript;
        private Cube amoCube;
        private MdxScript amoMdxScript;
        private string m_CubeName;
        #endregion
        #region public accessors
        public event StatusMessageHandler StatusMsg;
        public string CatalogName
        {
            get { return m_CatalogName; }
            set { m_CatalogName = value; }
        }
        public string CubeName
        {
            get { return m_CubeName; }
            set { m_CubeName = value; }
        }
        public ProcessMethod ProcessMethode
        {
            get { return m_ProcessMethode; }
            set { m_ProcessMethode = value; }
        }

        public string ServerInstanceName
        {
            get { return m_ServerInstanceName; }
            set { m_ServerInstanceName = value; }
        }
        #endregion

        #region public class methods
        /// <summary>
        /// Call after ServerInstanceName, CatalogName, CubeName and ProcessMethode are set. Failure
        /// is signalled through status messages and a process exit code of -1 rather than an
        /// exception.
        /// </summary>
        public void RunScript()
        {
            OnStatusMsg(StatusLevel.Information, string.Format(eResources.CubeAccess, m_CubeName));

            amoCube = FetchAmoCube();
            // A failed fetch yields the fresh, empty Cube from FetchAmoCube, which has no scripts
            // and so lands in the error branch.
            if (amoCube.MdxScripts.Count > 0)
            {
                amoMdxScript = amoCube.MdxScripts[0];
                // Only the first command of the first script is read, and it is the same command
                // written back later.
                m_CalculationScript = amoMdxScript.Commands[0].Text;

                OnStatusMsg(StatusLevel.Information, string.Format(eResources.DetectInjectionRecords));
                DetectInjectionRecords();
                OnStatusMsg(StatusLevel.Information, string.Format(eResources.ProcessInjectionRecords));
                ProcessInjectionRecords();
            }
            else
            {
                OnStatusMsg(StatusLevel.Error, string.Format(eResources.NoCubeLocated, ""));
                Environment.ExitCode = -1;
            }
        }

        /// <summary>
        /// On an AmoException the error is reported, the exit code is set to -1, and the blank Cube
        /// created at the start is returned instead of null; other exception types propagate to the
        /// caller.
        /// </summary>
        private Cube FetchAmoCube()
        {
            Cube ret_amoCube = new Cube();
            try
            {
                amoServer.Connect(ServerInstanceName);
                amoDatabase = amoServer.Databases.GetByName(m_CatalogName);
                ret_amoCube = amoDatabase.Cubes.GetByName(m_CubeName);
            }
            catch (AmoException amo_ex)
            {
                OnStatusMsg(StatusLevel.Error, string.Format(eResources.AmoError, amo_ex.Source, amo_ex.Message));
                Environment.ExitCode = -1;
            }
            return ret_amoCube;
        }

        private void DetectInjectionRecords()
        {
            string[] arrSeparator = new string[] { "/*", "*/" };
            string[] arrOfBlockCommands = m_CalculationScript.Split(arrSeparator, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in arrOfBlockCommands)
            {
                InjectionRecord tag_InjectionRecord = null;
                Type tag_type = typeof(InjectionRecord);
                XmlSerializer tag_xmlSerializer = new XmlSerializer(tag_type);
                StringReader tag_strRead;
                XmlTextReader tag_xmlRead;

                // Only pieces holding both an opening and a closing InjectionRecord element are
                // parsed; every other piece is ignored.
                if (true == item.Contains("<" + tag_type.Name))
                    if (true == item.Contains(@"</" + tag_type.Name + @">"))
                    {
                        tag_strRead = new StringReader(item);
                        tag_xmlRead = new XmlTextReader(tag_strRead);
                        // A null resolver keeps the reader from fetching external resources
                        // referenced by the XML.
                        tag_xmlRead.XmlResolver = null;
                        try
                        {
                            tag_InjectionRecord = (InjectionRecord)tag_xmlSerializer.Deserialize(tag_xmlRead);
                            // The raw piece, surrounding whitespace included, is kept so
                            // ProcessInjectionRecords can find and replace exactly this text
                            // later.
                            tag_InjectionRecord.OriginalXmlSerializeion = item;
                            if (false == m_InjectionRecords.ContainsKey(tag_InjectionRecord.UniqueId))
                            {
                                m_InjectionRecords.Add(tag_InjectionRecord.UniqueId, tag_InjectionRecord);
                                OnStatusMsg(StatusLevel.Information, string.Format(eResources.InjectionRecordFound, tag_InjectionRecord.UniqueId));
                            }
                            else
                            {
                                OnStatusMsg(StatusLevel.Information, string.Format(eResources.InjectionRecordFound, tag_InjectionRecord.UniqueId));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parse failure is reported three times: with the message, with the
                            // inner message (or empty), and with the raw piece. The loop then
                            // continues with the next piece.
                            OnStatusMsg(StatusLevel.Error, string.Format(eResources.AmoError, ex.Source, ex.Message));
                            OnStatusMsg(StatusLevel.Error, string.Format(eResources.AmoError, ex.Source, ex.InnerException != null ? ex.InnerException.Message : ""));
                            OnStatusMsg(StatusLevel.Error, string.Format(eResources.AmoError, ex.Source, item));
                        }
                        // Reached both on success and after a handled failure, since the catch
                        // absorbs every Exception.
                        tag_strRead.Close();
                        tag_xmlRead.Close();
                    }
            }
        }

        private void ProcessInjectionRecords()
        {
            string streamBack = m_CalculationScript;
            
            foreach (KeyValuePair<string, InjectionRecord> entry in m_InjectionRecords)
            {
                InjectionRecord record = entry.Value;

                // Tags are looked up in the current script, which earlier records in this loop may
                // already have changed.
                if (InjectionTagsArePresent(record))
                {
                    switch (this.m_ProcessMethode)
                    {
                        // Skip reruns records stored as Failed or Idle, Full only Failed ones, and
                        // Incremental every record, so Completed and Working records run again
                        // only under Incremental.
                        case ProcessMethod.Skip:
                            if (ProcessState.Failed == record.ProcessStatus
                                || ProcessState.Idle == record.ProcessStatus)
                                record = ProcessRecord(record);
                            break;
                        case ProcessMethod.Full:
                            if (ProcessState.Failed == record.ProcessStatus)
                            {
                                record = ProcessRecord(record);
                            }
                            break;
                        case ProcessMethod.Incremental:
                            record = ProcessRecord(record);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // A record whose tags are missing is marked Failed with an empty message, so a
                    // later Skip or Full run picks it up again.
                    record.ProcessStatus = ProcessState.Failed;
                    record.StatusMessage = "";
                }

                // Re-read here because ProcessRecord may have replaced m_CalculationScript with
                // the injected text.
                streamBack = m_CalculationScript;
                OnStatusMsg(StatusLevel.Detail, String.Format(eResources.InjectionRecordProcessed, record.UniqueId, record.ProcessStatus.ToString("F")));

                record.LastHandling = DateTime.Now;

                StringWriter stringWriter = new StringWriter();
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                XmlWriter xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true });
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(InjectionRecord));

                // Mapping an empty prefix to an empty namespace keeps the serializer from adding
                // its default xsi and xsd declarations.
                ns.Add(string.Empty, string.Empty); // shuts off namespaces as attributes of any declaration

                xmlSerializer.Serialize(xmlWriter, record, ns);

                string serializedRecord = stringWriter.ToString();

                streamBack = streamBack.Replace(record.OriginalXmlSerializeion, serializedRecord);
                m_CalculationScript = streamBack;

                // The server is updated once per record, so each record's changes reach the cube
                // before the next record is handled.
                amoCube.MdxScripts[0].Commands[0].Text = streamBack;
                OnStatusMsg(StatusLevel.Information, String.Format(eResources.MdxScriptUpdate, m_CubeName, record.UniqueId));
                amoCube.MdxScripts[0].Update();

                stringWriter.Flush();
            }
        }

        /// <summary>
        /// Returns the same record it was given, updated with state, result and message; on success
        /// it also rewrites m_CalculationScript.
        /// </summary>
        private InjectionRecord ProcessRecord(InjectionRecord item)
        {
            int injectionBeginTagPos = 0;
            int injectionEndTagPos = 0;
            string tempStreamBack = m_CalculationScript;
            string stringAllreadyPersisted = null;
            string stringReplaceOn = null;

            IConnector qp;
            // The connection string selects the connector: "Faking;" picks XmlDataSource,
            // "Faking2;" picks StubDataSource with no connection string, and anything else a
            // DatabaseDataSource. Only the database connector forwards its status messages to this
            // class's subscribers.
            if (item.ConnectionString.Contains("Faking;"))
            {
                qp = new XmlDataSource();
                qp.ConnectionString = item.ConnectionString;
            }
            else
                if (item.ConnectionString.Contains("Faking2;"))
                {
                    qp = new StubDataSource();
                }
                else
                {
                    qp = new DatabaseDataSource();
                    qp.ConnectionString = ReplaceDataSourceToDataSourceObject(item.ConnectionString);
                    qp.StatusMsg += StatusMsg;
                }
            qp.DelimiterString = item.DelimiterString;
            qp.RowItemStringFormat = item.RowItemStringFormat;
            qp.QueryCommand = item.QueryCommand;
            qp.UniqueId = item.UniqueId;

            qp.Execute();

            item.ProcessStatus = qp.ProcessStatus;
            if (ProcessState.Failed != qp.ProcessStatus)
            {
                // Rows are appended, in order, to whatever QueryResult the record already holds.
                foreach (string aString in qp.Item)
                {
                    item.QueryResult = item.QueryResult + aString;
                }
                // Cuts from the first begin tag through the end of the first end tag. Example: in
                // "X <B>old<E> Y", begin is 2 and end is 8 + 3 = 11, so Substring(2, 9) is
                // "<B>old<E>", which becomes "<B>" + result + "<E>". The first end tag must follow
                // the first begin tag, or the length goes negative and Substring throws.
                injectionBeginTagPos = tempStreamBack.IndexOf(item.InjectionBeginTag);
                injectionEndTagPos = item.InjectionEndTag.Length + tempStreamBack.IndexOf(item.InjectionEndTag);
                stringAllreadyPersisted = tempStreamBack.Substring(injectionBeginTagPos, injectionEndTagPos - injectionBeginTagPos);
                stringReplaceOn = String.Format("{0}{1}{2}", item.InjectionBeginTag, item.QueryResult, item.InjectionEndTag);

                m_CalculationScript = tempStreamBack.Replace(stringAllreadyPersisted, stringReplaceOn);
                item.StatusMessage = "";
                OnStatusMsg(StatusLevel.Information, String.Format(eResources.InjectionRecordProcessed, item.UniqueId));
            }
            else
            {
                // On failure the script is left untouched and the connector's last exception text
                // is stored on the record.
                item.StatusMessage = qp.LastException;
                OnStatusMsg(StatusLevel.Error, String.Format(eResources.InjectionRecordProcessed, item.UniqueId));
            }
            return item;
        }

        /// <summary>
        /// If the value is a data source name or ID in the connected database, that data source's
        /// connection string is used instead. Then every literal "DataSource" becomes the connected
        /// server's name, so "Server=DataSource" turns into "Server=" followed by amoServer.Name.
        /// </summary>
        private string ReplaceDataSourceToDataSourceObject(string value)
        {

            if (amoDatabase.DataSources.ContainsName(value) || amoDatabase.DataSources.Contains(value))
            {
                value = (amoDatabase.DataSources.ContainsName(value) ? amoDatabase.DataSources.GetByName(value) : amoDatabase.DataSources[value]).ConnectionString;
            }
            value = value.Replace(@"DataSource",amoServer.Name);
            return value;
        }

        /// <summary>
        /// True only when both tags occur somewhere in the script; their order is not checked.
        /// </summary>
        private bool InjectionTagsArePresent(InjectionRecord msg)
        {
            bool resultBeginTag = false, resultEndTag = false;
            resultBeginTag = m_CalculationScript.Contains(msg.InjectionBeginTag);
            resultEndTag = m_CalculationScript.Contains(msg.InjectionEndTag);
            if (resultBeginTag)
                if (resultEndTag)
                    return true;
                else
                    return false;
            else
                return false;
        }

        /// <summary>
        /// With no subscribers the message is dropped.
        /// </summary>
        public void OnStatusMsg(StatusLevel statusType, string msg)
        {
            if (StatusMsg != null)
            {
                StatusMsg(this, new StatusEventArgs(statusType, msg));
            }
        }
        #endregion

    }
}
