/*
 * Three IConnector implementations that turn a query into formatted row strings collected in Item.
 * Each Execute formats every value with RowItemStringFormat and puts DelimiterString in front of
 * each row after the first, so concatenating Item gives one delimited text. Execute never clears
 * the list, so repeated runs append. StubDataSource splits the query text itself,
 * DatabaseDataSource reads the first column through an ADO.NET connection, and XmlDataSource
 * selects nodes from an XML file named by its connection string. Failures set ProcessStatus to
 * Failed, record LastException and set the process exit code, and some also raise an Error status
 * event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using App.Events;
using App.Processing;

namespace App.Injection.Providers
{
  /// <summary>
  /// Needs no connection: ConnectionString throws on any access and LastException is always null.
  /// </summary>
  class StubDataSource : IConnector
  {
    #region class field(s)
    string _QueryCommand;
    string _UniqueId;
    /// <summary>
    /// Default row format, kept until a non-null format is assigned.
    /// </summary>
    string _RowItemStringFormat = StringDecoder.Decode("xĲɼ");
    string _DelimiterString;
    ProcessState _eStatus;
    IList<string> itemList = new List<string>();
    #endregion

    #region events
    public event StatusMessageHandler StatusMsg;
    #endregion

    #region Implemented from interface
    public IList<string> Item
    {
      get { return itemList; }
    }

    public string ConnectionString
    {
      get
      {
        throw new NotImplementedException();
      }
      set
      {
        throw new NotImplementedException();
      }
    }
    
    public string QueryCommand
    {
      get
      {
        return _QueryCommand;
      }
      set
      {
        _QueryCommand = value;
      }
    }

    public ProcessState ProcessStatus
    {
      get { return _eStatus; }
    }

    public string UniqueId
    {
      get
      {
        return _UniqueId;
      }
      set
      {
        _UniqueId = value;
      }
    }
    #endregion

    #region Implemented from abstract
    public void GetItems()
    {
      throw new NotImplementedException();
    }
    
    /// <summary>
    /// Splits the query on DelimiterString and formats each piece. With format "[{0}]" and
    /// delimiter ",", the query "a,b" adds "[a]" and ",[b]" and reports count=2, and a query
    /// without the delimiter yields one row. Status becomes Completed once the loop finishes.
    /// </summary>
    public void Execute()
    {
      int iResult = 0;
      foreach (string sItem in _QueryCommand.Split(new string[] { _DelimiterString }, StringSplitOptions.None))
      {
        String sRow = String.Format(RowItemStringFormat, sItem);
        if (iResult > 0)
        {
          sRow = String.Format("{0}{1}",
            DelimiterString, sRow);
        }
        itemList.Add(sRow);
        iResult++;
      }
      _eStatus = ProcessState.Completed;
      OnStatusMsg(StatusLevel.Information,
        String.Format("Succeed: UniqueId={0} count={1}",
        _UniqueId, iResult));
    }
    #endregion

    #region class method(s)

    #region Event handling
    public void OnStatusMsg(StatusLevel abType, string StatusMsg)
    {
      StatusMessageHandler handler = this.StatusMsg;
      if (null != handler) handler(this ,
        new StatusEventArgs(abType, StatusMsg));
    }
    #endregion
    #endregion

    #region Implemented from abstract
    public string LastException
    {
      get { return null; }
    }
    #endregion

    public string DelimiterString
    {
      get
      {
        return _DelimiterString;
      }
      set
      {
        _DelimiterString = value;
      }
    }

    public string RowItemStringFormat
    {
      get
      {
        return _RowItemStringFormat;
      }
      set
      {
        // A null assignment is ignored, so the previous format, initially the default, stays in
        // place.
        if (value == null) return;
        _RowItemStringFormat = value;
      }
    }
  }

  /// <summary>
  /// Reads the first column of each result row from a database query into Item.
  /// </summary>
  class DatabaseDataSource : IConnector
  {
    #region class field(s)
    string _QueryCommand;
    string _UniqueId;
    string _LastException;
    ProcessState _eStatus;
    /// <summary>
    /// Starts as a SqlConnection; PreCommand may replace it with another connection object during
    /// Execute.
    /// </summary>
    IDbConnection _IDBConnection = new SqlConnection();
    IDbCommand _IDBCommand;
    #endregion

    #region class properties
    #region Property-store
    String _RowItemStringFormat = StringDecoder.Decode("xĲɼ");
    String _DelimiterString = "";
    #endregion

    #region Read-write property(ies)
    public String RowItemStringFormat
    {
      get
      {
        return _RowItemStringFormat;
      }
      set
      {
        if (value == null) return;
        _RowItemStringFormat = value;
      }
    }

    public string DelimiterString
    {
      get
      {
        return _DelimiterString;
      }
      set
      {
        _DelimiterString = value;
      }
    }
    #endregion

    #region Implemented from interface
    #region Read-only property(ies)
    public IList<string> Item
    {
      get { return itemList; }
    }
    #endregion

    public string ConnectionString
    {
      get
      {
        return _Config.ConnectionString;
      }
      set
      {
        _Config.ConnectionString = value;
      }
    }
    
    public string QueryCommand
    {
      get
      {
        return _QueryCommand;
      }
      set
      {
        _QueryCommand = value;
      }
    }

    public ProcessState ProcessStatus
    {
      get { return _eStatus; }
    }

    public string UniqueId
    {
      get
      {
        return _UniqueId;
      }
      set
      {
        _UniqueId = value;
      }
    }
    #endregion
    #endregion

    #region class event implementation
    public event StatusMessageHandler StatusMsg;
    #endregion

    #region Implemented from abstract
    public void GetItems()
    {
      throw new NotImplementedException();
    }
    
    /// <summary>
    /// PreCommand runs first because it may swap the connection object and rewrites the stored
    /// connection string. Only after that is the string copied onto whichever connection is
    /// current.
    /// </summary>
    public void Execute()
    {
      int iResult = 0;
      PreCommand();

      _IDBConnection.ConnectionString = _Config.ConnectionString;
      _IDBCommand = _IDBConnection.CreateCommand();
      _eStatus = ProcessState.Working; //start get data row(s)
      IDataReader dr = null;
        OnStatusMsg(StatusLevel.Trace,
          String.Format("get ItemRefId:{0}", _UniqueId));
        OnStatusMsg(StatusLevel.Trace,
          String.Format("from Database:{0} Query:{1}",
          _UniqueId, _QueryCommand));
      // An open failure is recorded rather than thrown; the state check below then skips the query
      // and leaves Item unchanged.
      try
      {
          _IDBConnection.Open();        
      }
      catch (DbException se)
      {
        _LastException = String.Format(
          "Exception.ErrorCode:{0} Message:{1}",
          se.ErrorCode, se.Message);
        OnStatusMsg(StatusLevel.Error,
          String.Format("Exception.ErrorCode:{0} Message:{1}",
          se.ErrorCode, se.Message));
          _eStatus = ProcessState.Failed;
          // The provider's ErrorCode becomes the process exit code that Main returns.
          System.Environment.ExitCode = se.ErrorCode;
      }

      ConnectionState cs = _IDBConnection.State;

      // Also covers a failed Open: the connection is not Open then, so no command is run.
      if (ConnectionState.Open == cs) //succeed opening connection
      {
        _IDBCommand.CommandText = _QueryCommand;
        _IDBCommand.CommandType = CommandType.Text;
        try
        {
          dr = _IDBCommand.ExecuteReader();
        }
        catch (DbException se)
        {
          // LastException first holds the formatted text sent with the Error event and is then
          // overwritten with the bare message. The connection is closed here because dr stays null
          // and the closing code below is skipped.
          _LastException = String.Format(
            "Exception.ErrorCode:{0} Message:{1}",
            se.ErrorCode, se.Message);
          OnStatusMsg(StatusLevel.Error,
            _LastException);
            _eStatus = ProcessState.Failed;
            _LastException = se.Message;
            System.Environment.ExitCode = se.ErrorCode;
            _IDBConnection.Close();
        }

        if (null != dr)
        {
          // iResult counts every row read, including rejected ones, so the delimiter rule follows
          // read position. If the first row is rejected, the second row still gets the delimiter
          // prefix.
          for (iResult = 0; dr.Read(); iResult++)
          {
            // A DBNull or non-text first column fails the run with exit code -100, but reading
            // continues and later string rows are still added; no Error event is raised for this
            // case.
            if (typeof(string) != dr[0].GetType())
            {
              _LastException =  String.Format("Returned query.0:{0} not a string",
                _UniqueId);
              _eStatus = ProcessState.Failed;
              System.Environment.ExitCode = -100;
              continue;
            }

            String sRow = dr.GetString(0);
            sRow = String.Format(
              RowItemStringFormat, sRow);

            if (iResult > 0)
            {
              sRow = String.Format("{0}{1}",
                DelimiterString, sRow);
            }

            itemList.Add(sRow);
          }
          dr.Close();
          _IDBConnection.Close();
          // The success trace is raised only when no row was rejected; its count is the number of
          // rows read.
          if (ProcessState.Failed != _eStatus)
            OnStatusMsg(StatusLevel.Trace,
              (String.Format("Succeed: CSector={0} rows={1}",
              _UniqueId, iResult)));
        }
      }
    }
    #endregion

    #region Event handling
    public void OnStatusMsg(StatusLevel level, string StatusMsg)
    {
      StatusMessageHandler handler = this.StatusMsg;
      if (null != handler) handler(this, new StatusEventArgs(level, StatusMsg));
    }
    #endregion

    #region class method(s)
    /// <summary>
    /// Rebuilds the stored connection string from its semicolon-separated parts. Each part that
    /// does not mention Extended Properties is kept and ended with ';', so "Server=a;Database=b"
    /// becomes "Server=a;Database=b;". Only parts that do mention it reach the provider checks,
    /// which may replace the connection object.
    /// </summary>
    private void PreCommand()
    {
      IList<string> arrKeys = _Config.ConnectionString.Split(';');

      string ConnStr = "";
      foreach (string sKey in arrKeys)
      {
        if (!sKey.Contains("Extended Properties"))
          ConnStr = ConnStr + sKey + ';';

        else if (sKey.Contains("Data Source"))
          _IDBConnection = new SqlConnection();

        else if (sKey.Contains(StringDecoder.Decode("JňɆ͆у")))
          _IDBConnection = new OleDbConnection();

        else if (sKey.Contains(StringDecoder.Decode("KŇɀ͂")))
          _IDBConnection = new OdbcConnection();

        else
          _IDBConnection = new SqlConnection();
      }
      _Config.ConnectionString = ConnStr;
    }
    #endregion

    #region Implemented from abstract
    public string LastException
    {
      get { return _LastException; }
    }
    #endregion

    #region fields
    /// <summary>
    /// Public, and Execute only appends to it, so rows from earlier runs remain.
    /// </summary>
    public IList<string> itemList =
      new List<string>();

    /// <summary>
    /// Holds only the connection string; no name or provider is set on it here.
    /// </summary>
    private ConnectionStringSettings _Config = new
      ConnectionStringSettings();
    #endregion

  }

  /// <summary>
  /// Treats ConnectionString as the path of an XML file and QueryCommand as an XPath expression
  /// over it.
  /// </summary>
  class XmlDataSource : IConnector
  {
    #region class fields
    string _QueryCommand;
    string _UniqueId;
    string _LastException;
    /// <summary>
    /// Has no default format, unlike the other sources. Without one, String.Format throws inside
    /// Execute and the catch marks the run Failed.
    /// </summary>
    string _RowItemStringFormat;
    string _DelimiterString;
    ProcessState _eStatus;

    public IList<string> itemList = new List<string>();
    XmlDocument xmlDocObj = new XmlDocument();

    ConnectionStringSettings _Config = new
        ConnectionStringSettings();
    #endregion

    #region class properties
    #region Read-only properties
    public IList<string> Item
    {
      get { return itemList; }
    }
    #endregion

    #region Read-write properties
    public string ConnectionString
    {
      get
      {
        return _Config.ConnectionString;
      }
      set
      {
        _Config.ConnectionString = value;
      }
    }
    
    public string QueryCommand
    {
      get
      {
        return _QueryCommand;
      }
      set
      {
        _QueryCommand = value;
      }
    }

    public string UniqueId
    {
      get
      {
        return _UniqueId;
      }
      set
      {
        _UniqueId = value;
      }
    }

    public string DelimiterString
    {
      get
      {
        return _DelimiterString;
      }
      set
      {
        _DelimiterString = value;
      }
    }

    public string RowItemStringFormat
    {
      get
      {
        return _RowItemStringFormat;
      }
      set
      {
        if (value == null) return;
        _RowItemStringFormat = value;
      }
    }

    #endregion
    #endregion

    #region Implemented from abstract
    public void GetItems()
    {
      throw new NotImplementedException();
    }

    public void Execute()
    {
      // A missing file fails the run with exit code -100 and raises no status event; a relative
      // path resolves against the current directory.
      FileInfo fiConfig = new FileInfo(_Config.ConnectionString);
      if (!(fiConfig.Exists))
      {
        _eStatus = ProcessState.Failed;
          _LastException = String.Format(
            "File {0} not exist",
            _Config.ConnectionString);
          System.Environment.ExitCode = -100;
        return;
      }
      int iResult = 0;
      XmlNodeList xmlNodeListObj;

      String sRow = null;
      // A null resolver keeps Load from fetching external DTDs or entities that the file refers
      // to.
      xmlDocObj.XmlResolver = null;
      try
      {
        xmlDocObj.Load(_Config.ConnectionString);
        // Each row uses the node's Value, which is null for element nodes and then formats as
        // empty text. The XPath should therefore select attribute or text nodes, for example
        // //item/@name.
        xmlNodeListObj = xmlDocObj.SelectNodes(_QueryCommand);
        foreach (XmlNode tNode in xmlNodeListObj)
        {
          // Counted before formatting, so the delimiter test below is iResult > 1 rather than > 0.
          iResult++;
          sRow = String.Format(_RowItemStringFormat, tNode.Value);

          if (iResult > 1)
          {
            sRow = String.Format("{0}{1}",
              _DelimiterString, sRow);
          }
          itemList.Add(sRow);
        }
          OnStatusMsg(StatusLevel.Information,
            String.Format("Succeed: UniqueId={0} count={1}",
            _UniqueId, iResult));

      }
      catch (Exception e)
      {
        // Any load, XPath or format error lands here. LastException ends up as the bare message
        // after the formatted text has been sent with the Error event.
        _LastException = String.Format(
          "Exception.Source={0} Exception.Message={1}",
          e.Source, e.Message);
        OnStatusMsg(StatusLevel.Error,
          _LastException);
          _eStatus = ProcessState.Failed;
          _LastException = e.Message;
          System.Environment.ExitCode = -100;
      }
      return;
    }
    #endregion

    #region Implemented from class(abstracting)
    #region Event handling
    public event StatusMessageHandler StatusMsg;
    public void OnStatusMsg(StatusLevel abType, string StatusMsg)
    {
      StatusMessageHandler handler = this.StatusMsg;
      if (null != handler) handler(this,
        new StatusEventArgs(abType, StatusMsg));
    }
    #endregion
    #endregion

    #region Implemented from abstract
    public ProcessState ProcessStatus
    {
      get { return _eStatus; }
    }

    public string LastException
    {
      get { return _LastException; }
    }
    #endregion
  }
}
