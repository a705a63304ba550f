#pragma warning disable 1591

namespace Solveto.RegSvc {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RegSvcSoap", Namespace="http://vendor.example/Regist")]
    public class RegSvc : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public RegSvc() {
            // Default endpoint; callers can assign Url after construction to send every later call
            // to another server.
            this.Url = "http://www.vendor.example/Regist/RegSvc.asmx";
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/ValidateUser", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OrderState ValidateUser(Mode mode, string prod, string mail, string key, int id, string appVer, string appCfgVer) {
            // Invoke finds the SOAP action and namespaces through the attribute on the method
            // named here. The array must list the values in the same order as that method's
            // parameters, because they are matched by position. A SOAP fault from the server
            // surfaces as a SoapException.
            object[] results = this.Invoke("ValidateUser", new object[] {
                        mode,
                        prod,
                        mail,
                        key,
                        id,
                        appVer,
                        appCfgVer});
            // Element 0 of the result array holds the operation's return value, already
            // deserialized.
            return ((OrderState)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginValidateUser(Mode mode, string prod, string mail, string key, int id, string appVer, string appCfgVer, System.AsyncCallback callback, object asyncState) {
            // Starts the same request without blocking. The callback runs when the reply arrives,
            // and the returned IAsyncResult must later be passed to EndValidateUser.
            return this.BeginInvoke("ValidateUser", new object[] {
                        mode,
                        prod,
                        mail,
                        key,
                        id,
                        appVer,
                        appCfgVer}, callback, asyncState);
        }
        
        /// <remarks/>
        public OrderState EndValidateUser(System.IAsyncResult asyncResult) {
            // EndInvoke waits if the call has not finished and rethrows any failure of the
            // request, so asynchronous errors appear here rather than in Begin.
            object[] results = this.EndInvoke(asyncResult);
            return ((OrderState)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/ValidateUser2", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OrderState ValidateUser2(Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer) {
            // Same shape as ValidateUser, with macid, OSVersion and IEVersion inserted between id
            // and appVer; the array order has to match the parameter list exactly.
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
        
        /// <remarks/>
        public System.IAsyncResult BeginValidateUser2(Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer, System.AsyncCallback callback, object asyncState) {
            // Pair each call with exactly one EndValidateUser2 on the returned IAsyncResult.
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
        
        /// <remarks/>
        public OrderState EndValidateUser2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OrderState)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/ValidateUser3", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public OrderState ValidateUser3(int lcid, Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer) {
            // lcid comes first, ahead of mode, so the array starts with it to keep positions
            // aligned with the parameters.
            object[] results = this.Invoke("ValidateUser3", new object[] {
                        lcid,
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
        
        /// <remarks/>
        public System.IAsyncResult BeginValidateUser3(int lcid, Mode mode, string prod, string mail, string key, int id, string macid, string OSVersion, string IEVersion, string appVer, string appCfgVer, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ValidateUser3", new object[] {
                        lcid,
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
        
        /// <remarks/>
        public OrderState EndValidateUser3(System.IAsyncResult asyncResult) {
            // Waits for and unpacks the ValidateUser3 reply; failures of the request are rethrown
            // here.
            object[] results = this.EndInvoke(asyncResult);
            return ((OrderState)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor.example/Regist/AppMessage", RequestNamespace="http://vendor.example/Regist", ResponseNamespace="http://vendor.example/Regist", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AppMessage(string p, string x) {
            // The result array is ignored because the operation returns void. Invoke still waits
            // for the HTTP reply and throws on a fault.
            this.Invoke("AppMessage", new object[] {
                        p,
                        x});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAppMessage(string p, string x, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AppMessage", new object[] {
                        p,
                        x}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndAppMessage(System.IAsyncResult asyncResult) {
            // Nothing is returned, but calling this still matters because it is where an error
            // from the request is thrown.
            this.EndInvoke(asyncResult);
        }
    }
}
