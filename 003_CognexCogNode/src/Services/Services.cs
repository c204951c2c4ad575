/*
 * Declares the WCF contracts a CogNode serves, plus two small helpers. Web-GET contracts map URI
 * templates to operations: an empty template returns node info, data or a redirect, "{*filename}"
 * serves files, and two fixed paths serve cross-domain policy files. Info hands back the
 * CogNodeInfo it was built with. WebOperationContextWrapper reads and writes response fields
 * through WebOperationContext.Current, so callers can set them behind an interface.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Cognex.CogNode.Data;
using System.Net;
namespace Cognex.CogNode.Services
{
  internal interface IService
  {
    void Start();
    void Stop();
    /// <summary>
    /// Write-only, so implementers receive node info but expose no getter for it.
    /// </summary>
    CogNodeInfo Info { set; }
  }

  [ServiceContract]
  internal interface IInfo
  {
    [OperationContract]
    [WebGet(UriTemplate="")]
    CogNodeInfo GetServiceInfo();
  }

  [ServiceContract]
  internal interface ICAPHost
  {
    [OperationContract]
    [WebGet(UriTemplate = "/clientaccesspolicy.xml")]
    Stream GetClientAccessPolicy();

    [OperationContract]
    [WebGet(UriTemplate = "/crossdomain.xml")]
    Stream GetCrossDomainPolicy();
  }

  [ServiceContract]
  internal interface IFileHost
  {
    [OperationContract]
    [WebGet(UriTemplate="{*filename}")]
    Stream GetFile(string filename);
  }

  [ServiceContract]
  internal interface ISilverlightHost : IFileHost
  {
    [OperationContract]
    [WebGet(UriTemplate = "")]
    Stream RedirectToIndex();
  }

  [ServiceContract]
  internal interface IAdvertiser
  {
    [OperationContract]
    bool AddCogNode(CogNodeInfo info);
    
    [OperationContract]
    void RemoveCogNode(string serviceName);

    [OperationContract]
    void AddProtocolRecord(CogNamerProtocolRecord record);

    [OperationContract]
    void RemoveProtocolRecord(string protocolName);
  }

  [ServiceContract]
  internal interface IDataHost<out DATA>
  {
    [OperationContract]
    [WebGet(UriTemplate = "")]
    DATA GetData();
  }

  internal class Info : IInfo
  {
    private readonly CogNodeInfo _info;
    public Info(CogNodeInfo info)
    {
      this._info = info;
    }
    public CogNodeInfo GetServiceInfo()
    {
      return _info;
    }
  }

  internal class WebOperationContextWrapper : IWebOperationContextWrapper
  {
    public string OutgoingResponseContentType
    {
      // Current is set only while a web operation is running; outside one it is null and this
      // access throws.
      get { return WebOperationContext.Current.OutgoingResponse.ContentType; }
      set { WebOperationContext.Current.OutgoingResponse.ContentType = value; }
    }

    public HttpStatusCode OutgoingResponseStatusCode
    {
      get { return WebOperationContext.Current.OutgoingResponse.StatusCode; }
      set { WebOperationContext.Current.OutgoingResponse.StatusCode = value; }
    }
  }

  internal interface IWebOperationContextWrapper
  {
    string OutgoingResponseContentType { get; set; }
    HttpStatusCode OutgoingResponseStatusCode { get; set; }
  }

  public interface IRegisterable
  {
    void RegisterTo(CogNode node);
  }
}
