/*
 * Defines XML-serializable message and record types for injection work. CodeRequest pairs a code
 * with a unique id, and InjectionMessage exposes its id as an XML attribute and is the base of
 * empty request and response types. InjectionRecord holds a query, its connection string, row
 * formatting and processing state. It rebuilds begin and end marker tags from its id each time the
 * id is set. Members marked XmlIgnore are left out of serialized output; these include the derived
 * tags, the query result and the kept serialization text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using App.Events;
using App.Injection.Settings;
using App.Processing;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Xml.Schema;

namespace App.Injection.Models
{
  /// <summary>
  /// Serializes as a root element with no namespace; IsNullable false means a null instance is not
  /// written as an xsi:nil element.
  /// </summary>
  [Serializable]
  [XmlRootAttribute(Namespace = "", IsNullable = false)]
  [XmlTypeAttribute(AnonymousType = true)]
  [DebuggerStepThrough]
  [DesignerCategory("code")]
  public class CodeRequest
  {
    private string sCodeField;

    private string sUniqueIdField;

    public string Code
    {
      get
      {
        return this.sCodeField;
      }
      set
      {
        this.sCodeField = value;
      }
    }

    public string UniqueId
    {
      get
      {
        return this.sUniqueIdField;
      }
      set
      {
        this.sUniqueIdField = value;
      }
    }
  }

  [XmlRoot()]
  public class InjectionMessage
  {
    string _UniqueId;

    [XmlAttribute()]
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

    #region StatusMsg

    public event StatusMessageHandler StatusMsg;

    #endregion
  }

  public class InjectionRequest : InjectionMessage
  {

  }

  public class InjectionResponse : InjectionMessage
  {

  }

  [XmlRoot()]
  [XmlSchemaProvider("")]
  public class InjectionRecord
  {
    #region string(s)
    /// <summary>
    /// Format strings for the marker tags; the id fills {0} inside single quotes, so an id of 42
    /// gives &lt;InjectionBegin UniqueId='42'/&gt; and &lt;InjectionEnd UniqueId='42'/&gt;.
    /// </summary>
    const string beginTagFormat = "<InjectionBegin UniqueId='{0}'/>";
    const string endTagFormat = "<InjectionEnd UniqueId='{0}'/>";
    #endregion
    #region string field(s)
    string _UniqueId;
    #endregion

    #region Readonly
    /// <summary>
    /// Assigned only by the UniqueId setter, so they stay null until an id is set, including after
    /// reading a document that lacks the UniqueId attribute.
    /// </summary>
    string __InjectionBeginTag;
    string __InjectionEndTag;
    #endregion
    #region ReadWrite
    ProcessState _eProcessStatus;
    DateTime _dLastHandling;
    string _QueryCommand;
    string _QueryResult;
    string _MsgLastHandling;
    string _InjectionOutputString;
    string _sOriginalXmlSerializeion;
    string _DelimiterString;
    string _RowItemStringFormat;
    string _sConnectionString;
    #endregion
    #region flat props
    #region Attributes
    [XmlAttribute()]
    public string UniqueId
    {
      get
      {
        return _UniqueId;
      }
      // Keeps both marker tags in step with the id; XmlSerializer assigns through this setter, so
      // the tags are rebuilt when a record is read back from XML.
      set
      {
        _UniqueId = value;
        __InjectionBeginTag =
          String.Format(beginTagFormat, value);
        __InjectionEndTag =
          String.Format(endTagFormat, value);
      }
    }
    #endregion
    #region Xml Handled(s)
    [XmlElement()]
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

    [XmlElement()]
    public string RowItemStringFormat
    {
      get
      {
        return _RowItemStringFormat;
      }
      set
      {
        _RowItemStringFormat = value;
      }
    }

    [XmlElement()]
    public ProcessState ProcessStatus
    {
      get
      {
        return _eProcessStatus;
      }
      set
      {
        _eProcessStatus = value;
      }
    }

    [XmlElement()]
    public DateTime LastHandling
    {
      get
      {
        return _dLastHandling;
      }

      set
      {
        this._dLastHandling = value;
      }
    }

    [XmlElement()]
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

    [XmlElement()]
    public string StatusMessage
    {
      get
      {
        return _MsgLastHandling;
      }
      set
      {
        _MsgLastHandling = value;
      }
    }

    /// <summary>
    /// Serialized as an element, so the full connection text is written into every serialized
    /// record.
    /// </summary>
    [XmlElement()]
    public string ConnectionString
    {
      get
      {
        return _sConnectionString;
      }
      set
      {
        _sConnectionString = value;
      }
    }
    #region Removed
    /// <summary>
    /// Ignored by the serializer, so a query result never survives a write and read round trip.
    /// </summary>
    [XmlIgnore()]
    public string QueryResult
    {
      get
      {
        return _QueryResult;
      }
      set
      {
        _QueryResult = value;
      }
    }

    [XmlIgnore()]
    public string OriginalXmlSerializeion
    {
      get
      {
        return _sOriginalXmlSerializeion;
      }
      set
      {
        _sOriginalXmlSerializeion = value;
      }
    }

    /// <summary>
    /// Read-only and derived from UniqueId; to change the tag text, edit the format constants above
    /// rather than these properties.
    /// </summary>
    [XmlIgnore()]
    public string InjectionBeginTag
    {
      get
      {
        return __InjectionBeginTag;
      }
    }

    [XmlIgnore()]
    public string InjectionEndTag
    {
      get
      {
        return __InjectionEndTag;
      }
    }
    #endregion
    #endregion
    #endregion

    #region Delegate(s)
    public event StatusMessageHandler StatusMsg;
    #endregion

  }
}
