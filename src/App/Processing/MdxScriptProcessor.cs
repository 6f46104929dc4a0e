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
        private Server amoServer = new Server();
        private Database amoDatabase;
        private Dictionary<string, InjectionRecord> DictOfBlockProcessHandlings = new Dictionary<string, InjectionRecord>();
        private string m_CatalogName;
        private string m_ServerInstanceName;
        private ProcessMethod m_ProcessMethode;
        private string cr_originalCalculationScript;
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
        public void RunScript()
        {
            OnStatusMsg(StatusLevel.Information, string.Format(eResources.CubeAccess, m_CubeName));

            amoCube = FetchAmoCube();
            int countOfMdxScripts2 = amoCube.MdxScripts.Count;
            if (countOfMdxScripts2 > 0)
            {
                amoMdxScript = amoCube.MdxScripts[0];
                CommandCollection cmdC = this.amoMdxScript.Commands;
                Command cmd = cmdC[0];
                cr_originalCalculationScript = cmd.Text;

                OnStatusMsg(StatusLevel.Information, string.Format(eResources.DetectCalculationScript));
                DetectCalculationScript();
                OnStatusMsg(StatusLevel.Information, string.Format(eResources.ProcessCubeOrDimension));
                CalcSetCollection();
            }
            else
            {
                OnStatusMsg(StatusLevel.Error, string.Format(eResources.NoCubeLocated, ""));
                Environment.ExitCode = -1;
            }
        }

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

        private void DetectCalculationScript()
        {
            string[] arrSeparator = new string[] { "/*", "*/" };
            string[] arrOfBlockCommands = cr_originalCalculationScript.Split(arrSeparator, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in arrOfBlockCommands)
            {
                InjectionRecord tag_BlockProcessHandling = null;
                Type tag_type = typeof(InjectionRecord);
                XmlSerializer tag_xmlSerializer = new XmlSerializer(tag_type);
                StringReader tag_strRead;
                XmlTextReader tag_xmlRead;

                if (true == item.Contains("<" + tag_type.Name))
                    if (true == item.Contains(@"</" + tag_type.Name + @">"))
                    {
                        tag_strRead = new StringReader(item);
                        tag_xmlRead = new XmlTextReader(tag_strRead);
                        tag_xmlRead.XmlResolver = null;
                        try
                        {
                            tag_BlockProcessHandling = (InjectionRecord)tag_xmlSerializer.Deserialize(tag_xmlRead);
                            tag_BlockProcessHandling.OriginalXmlSerializeion = item;
                            if (false == DictOfBlockProcessHandlings.ContainsKey(tag_BlockProcessHandling.UniqueId))
                            {
                                DictOfBlockProcessHandlings.Add(tag_BlockProcessHandling.UniqueId, tag_BlockProcessHandling);
                                OnStatusMsg(StatusLevel.Information, string.Format(eResources.SubPath, tag_BlockProcessHandling.UniqueId));
                            }
                            else
                            {
                                OnStatusMsg(StatusLevel.Information, string.Format(eResources.SubPath, tag_BlockProcessHandling.UniqueId));
                            }
                        }
                        catch (Exception ex)
                        {
                            OnStatusMsg(StatusLevel.Error, string.Format(eResources.AmoError, ex.Source, ex.Message));
                            OnStatusMsg(StatusLevel.Error, string.Format(eResources.AmoError, ex.Source, ex.InnerException != null ? ex.InnerException.Message : ""));
                            OnStatusMsg(StatusLevel.Error, string.Format(eResources.AmoError, ex.Source, item));
                        }
                        tag_strRead.Close();
                        tag_xmlRead.Close();
                    }
            }
        }

        private void CalcSetCollection()
        {
            string streamBack = cr_originalCalculationScript;
            string stringToCompareYield = null;
            InjectionRecord iterateSinglePath = null;
            
            foreach (System.Collections.Generic.KeyValuePair<string, InjectionRecord> tupleWithKeyFilePathString in DictOfBlockProcessHandlings)
            {
                DictOfBlockProcessHandlings.TryGetValue(tupleWithKeyFilePathString.Key, out iterateSinglePath);
                bool containsRelevantCommand = false;
                containsRelevantCommand = KeyIsAvailable(iterateSinglePath);

                if (containsRelevantCommand)
                {
                    switch (this.m_ProcessMethode)
                    {
                        case ProcessMethod.Skip:
                            if (ProcessState.Failed == iterateSinglePath.ProcessStatus
                                || ProcessState.Idle == iterateSinglePath.ProcessStatus)
                                iterateSinglePath = ProcessManager(iterateSinglePath);
                            break;
                        case ProcessMethod.Full:
                            if (ProcessState.Failed == iterateSinglePath.ProcessStatus)
                            {
                                iterateSinglePath = ProcessManager(iterateSinglePath);
                            }
                            break;
                        case ProcessMethod.Incremental:
                            iterateSinglePath = ProcessManager(iterateSinglePath);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    iterateSinglePath.ProcessStatus = ProcessState.Failed;
                    iterateSinglePath.StatusMessage = "";
                }

                streamBack = cr_originalCalculationScript;
                OnStatusMsg(StatusLevel.Detail, String.Format(eResources.ActiveCalculationScript, iterateSinglePath.UniqueId, iterateSinglePath.ProcessStatus.ToString("F")));

                iterateSinglePath.LastHandling = DateTime.Now;

                StringWriter utf8Writer = new StringWriter();
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                XmlWriter xmlWrite = XmlWriter.Create(utf8Writer, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true });
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(InjectionRecord));

                ns.Add(string.Empty, string.Empty); // shuts off namespaces as attributes of any declaration

                xmlSerializer.Serialize(xmlWrite, iterateSinglePath, ns);

                stringToCompareYield = utf8Writer.ToString();

                streamBack = streamBack.Replace(iterateSinglePath.OriginalXmlSerializeion, stringToCompareYield);
                cr_originalCalculationScript = streamBack;

                amoCube.MdxScripts[0].Commands[0].Text = streamBack;
                OnStatusMsg(StatusLevel.Information, String.Format(eResources.MdxScriptUpdate, new string[] { m_CubeName, iterateSinglePath.UniqueId }));
                amoCube.MdxScripts[0].Update();
                stringToCompareYield = "";

                utf8Writer.Flush();
            }
        }

        private InjectionRecord ProcessManager(InjectionRecord item)
        {
            int injectionBeginTagPos = 0;
            int injectionEndTagPos = 0;
            string tempStreamBack = cr_originalCalculationScript;
            string stringAllreadyPersisted = null;
            string stringReplaceOn = null;

            IConnector qp;
            if (item.ConnectionString.Contains(@"Faking" + ";"))
            {
                qp = new XmlDataSource();
                qp.ConnectionString = item.ConnectionString;
            }
            else
                if (item.ConnectionString.Contains(@"Faking2" + ";"))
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
                foreach (string aString in qp.Item)
                {
                    item.QueryResult = item.QueryResult + aString;
                }
                injectionBeginTagPos = tempStreamBack.IndexOf(item.InjectionBeginTag);
                injectionEndTagPos = item.InjectionEndTag.Length + tempStreamBack.IndexOf(item.InjectionEndTag);
                stringAllreadyPersisted = tempStreamBack.Substring(injectionBeginTagPos, injectionEndTagPos - injectionBeginTagPos);
                stringReplaceOn = String.Format("{0}{1}{2}", item.InjectionBeginTag, item.QueryResult, item.InjectionEndTag);

                cr_originalCalculationScript = tempStreamBack.Replace(stringAllreadyPersisted, stringReplaceOn);
                item.StatusMessage = "";
                OnStatusMsg(StatusLevel.Information, String.Format(eResources.ActiveCalculationScript, item.UniqueId));
            }
            else
            {
                item.StatusMessage = qp.LastException;
                OnStatusMsg(StatusLevel.Error, String.Format(eResources.ActiveCalculationScript, item.UniqueId));
            }
            return item;
        }

        private string ReplaceDataSourceToDataSourceObject(string value)
        {

            if (amoDatabase.DataSources.ContainsName(value) || amoDatabase.DataSources.Contains(value))
            {
                string replaceConnectString = (amoDatabase.DataSources.ContainsName(value) ? amoDatabase.DataSources.GetByName(value) : amoDatabase.DataSources[value]).ConnectionString;
                value = replaceConnectString;
            }
            value = value.Replace(@"DataSource",amoServer.Name);
            return value;
        }

        private bool KeyIsAvailable(InjectionRecord msg)
        {
            bool resultBeginTag = false, resultEndTag = false;
            resultBeginTag = cr_originalCalculationScript.Contains(msg.InjectionBeginTag);
            resultEndTag = cr_originalCalculationScript.Contains(msg.InjectionEndTag);
            if (resultBeginTag)
                if (resultEndTag)
                    return true;
                else
                    return false;
            else
                return false;
        }

        public void OnStatusMsg(StatusLevel statusType, string msg)
        {
            if (StatusMsg != null)
            {
                StatusEventArgs result = new StatusEventArgs(statusType, msg);
                StatusMsg(this, result);
            }
        }
        #endregion

    }
}
