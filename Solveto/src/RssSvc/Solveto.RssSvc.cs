/*
 * SOAP client for a remote RSS service with a single operation, FindUrls, which sends a name and a
 * URL and returns an XML node. The blocking call and the BeginFindUrls/EndFindUrls pair use the
 * same operation name and argument order. The endpoint is set in the constructor and can be
 * replaced through Url before any call.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Solveto.RssSvc {
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RssSvcSoap", Namespace="http://solveto.co.jp/Rss/WebServices/")]
    public class RssSvc : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public RssSvc() {
            // Default endpoint; to reach another server, reassign Url after construction.
            this.Url = "http://www.solveto.example/Rss/RssSvc.asmx";
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://solveto.co.jp/Rss/WebServices/FindUrls", RequestNamespace="http://solveto.co.jp/Rss/WebServices/", ResponseNamespace="http://solveto.co.jp/Rss/WebServices/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode FindUrls(string name, string url) {
            object[] results = this.Invoke("FindUrls", new object[] {
                        name,
                        url});
            // The wrapped response carries one result, the returned XML, which is cast here to
            // XmlNode.
            return ((System.Xml.XmlNode)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginFindUrls(string name, string url, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("FindUrls", new object[] {
                        name,
                        url}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlNode EndFindUrls(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult returned by BeginFindUrls; the result is unpacked the same way
            // as in FindUrls.
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
