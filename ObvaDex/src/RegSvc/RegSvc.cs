/*
 * A client proxy for a SOAP web service over HTTP, with three operations, each offered as a
 * blocking call and as a Begin/End pair. Each method packs its arguments into an object array in
 * declared order and passes them to the base class Invoke or BeginInvoke under the operation name,
 * which must match the method's SOAP attribute. Replies come back as an object array whose first
 * item is cast to the return type. OrderState is the reply of both validation calls, and
 * AppMessage's report sending uses the void AppMessage operation.
 */
namespace ObvaDex.RegSvc {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    /// <summary>
    /// Inherits Url, timeouts and credentials from SoapHttpClientProtocol; CreateRemoteObject
    /// builds a fresh instance for each report.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RegSvcSoap", Namespace="http://fabrikam.example/Regist")]
    public class RegSvc : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Sets the default endpoint, which CreateRemoteObject may replace from configuration after
        /// construction.
        /// </summary>
        public RegSvc() {
            this.Url = "http://www.fabrikam.example/Regist/RegSvc.asmx";
        }
        
        /// <summary>
        /// Array order must follow the parameter list, as the base class pairs the values with the
        /// wrapped request elements by position; Invoke blocks until the reply arrives and throws
        /// on a SOAP fault.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://fabrikam.example/Regist/ValidateUser", RequestNamespace="http://fabrikam.example/Regist", ResponseNamespace="http://fabrikam.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OrderState ValidateUser(Mode mode, string prod, string mail, string key, int id, string appVer, string appCfgVer) {
            object[] results = this.Invoke("ValidateUser", new object[] {
                        mode,
                        prod,
                        mail,
                        key,
                        id,
                        appVer,
                        appCfgVer});
            return ((OrderState)(results[0]));
        }
        
        /// <summary>
        /// Starts the same request without blocking; callback and asyncState pass through, and
        /// EndValidateUser must get the returned handle to yield the result or the error.
        /// </summary>
        public System.IAsyncResult BeginValidateUser(Mode mode, string prod, string mail, string key, int id, string appVer, string appCfgVer, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ValidateUser", new object[] {
                        mode,
                        prod,
                        mail,
                        key,
                        id,
                        appVer,
                        appCfgVer}, callback, asyncState);
        }
        
        /// <summary>
        /// The return value is the first item of the reply array.
        /// </summary>
        public OrderState EndValidateUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OrderState)(results[0]));
        }
        
        /// <summary>
        /// Like ValidateUser with three more values after id; the array still has to follow the
        /// declared parameter order.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://fabrikam.example/Regist/ValidateUser2", RequestNamespace="http://fabrikam.example/Regist", ResponseNamespace="http://fabrikam.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OrderState ValidateUser2(Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer) {
            object[] results = this.Invoke("ValidateUser2", new object[] {
                        mode,
                        prod,
                        mail,
                        key,
                        id,
                        macid,
                        OSVersion,
                        IEVersion,
                        appVer,
                        appCfgVer});
            return ((OrderState)(results[0]));
        }
        
        public System.IAsyncResult BeginValidateUser2(Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ValidateUser2", new object[] {
                        mode,
                        prod,
                        mail,
                        key,
                        id,
                        macid,
                        OSVersion,
                        IEVersion,
                        appVer,
                        appCfgVer}, callback, asyncState);
        }
        
        /// <summary>
        /// Same unpacking as EndValidateUser, for the ValidateUser2 reply.
        /// </summary>
        public OrderState EndValidateUser2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OrderState)(results[0]));
        }
        
        /// <summary>
        /// AppMessage.Send passes the product name as p and the report text as x; the reply carries
        /// no values, but faults still throw from Invoke.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://fabrikam.example/Regist/AppMessage", RequestNamespace="http://fabrikam.example/Regist", ResponseNamespace="http://fabrikam.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AppMessage(string p, string x) {
            this.Invoke("AppMessage", new object[] {
                        p,
                        x});
        }
        
        public System.IAsyncResult BeginAppMessage(string p, string x, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AppMessage", new object[] {
                        p,
                        x}, callback, asyncState);
        }
        
        /// <summary>
        /// Still needed with no result, because errors from the asynchronous call surface in
        /// EndInvoke.
        /// </summary>
        public void EndAppMessage(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
    
    /// <summary>
    /// Reply type filled by XML deserialization; its public fields map to elements in the service
    /// namespace, and appSettings keeps its element as raw XML.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://fabrikam.example/Regist")]
    public class OrderState {
        
        public StateValues State;
        
        public string StateDetail;
        
        public System.DateTime Expire;
        
        public System.DateTime Now;
        
        public int id;
        
        public System.Xml.XmlElement appSettings;
    }
}
