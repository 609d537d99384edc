namespace GalneRa.Recover.Payment {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="TouchPaymentSoap", Namespace="http://galnera.dk/web/net40/")]
    public partial class TouchPayment : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback StartPaymentOperationCompleted;
        
        private System.Threading.SendOrPostCallback AbortPaymentOperationCompleted;
        
        private System.Threading.SendOrPostCallback CommitPaymentOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckPaymentStatusOperationCompleted;
        
        /// <remarks/>
        public TouchPayment() {
            this.Url = "https://test.vendor.example/web/net40/booking/TouchPayment.asmx";
        }
        
        /// <remarks/>
        public event StartPaymentCompletedEventHandler StartPaymentCompleted;
        
        /// <remarks/>
        public event AbortPaymentCompletedEventHandler AbortPaymentCompleted;
        
        /// <remarks/>
        public event CommitPaymentCompletedEventHandler CommitPaymentCompleted;
        
        /// <remarks/>
        public event CheckPaymentStatusCompletedEventHandler CheckPaymentStatusCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://galnera.dk/web/net40/StartPayment", RequestNamespace="http://galnera.dk/web/net40/", ResponseNamespace="http://galnera.dk/web/net40/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int StartPayment(System.Guid token, System.Guid TouchPayment_GUID) {
            object[] results = this.Invoke("StartPayment", new object[] {
                        token,
                        TouchPayment_GUID});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginStartPayment(System.Guid token, System.Guid TouchPayment_GUID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("StartPayment", new object[] {
                        token,
                        TouchPayment_GUID}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndStartPayment(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void StartPaymentAsync(System.Guid token, System.Guid TouchPayment_GUID) {
            this.StartPaymentAsync(token, TouchPayment_GUID, null);
        }
        
        /// <remarks/>
        public void StartPaymentAsync(System.Guid token, System.Guid TouchPayment_GUID, object userState) {
            if ((this.StartPaymentOperationCompleted == null)) {
                this.StartPaymentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStartPaymentOperationCompleted);
            }
            this.InvokeAsync("StartPayment", new object[] {
                        token,
                        TouchPayment_GUID}, this.StartPaymentOperationCompleted, userState);
        }
        
        private void OnStartPaymentOperationCompleted(object arg) {
            if ((this.StartPaymentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.StartPaymentCompleted(this, new StartPaymentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://galnera.dk/web/net40/AbortPayment", RequestNamespace="http://galnera.dk/web/net40/", ResponseNamespace="http://galnera.dk/web/net40/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AbortPayment(System.Guid token, System.Guid TouchPayment_GUID) {
            object[] results = this.Invoke("AbortPayment", new object[] {
                        token,
                        TouchPayment_GUID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAbortPayment(System.Guid token, System.Guid TouchPayment_GUID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AbortPayment", new object[] {
                        token,
                        TouchPayment_GUID}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndAbortPayment(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void AbortPaymentAsync(System.Guid token, System.Guid TouchPayment_GUID) {
            this.AbortPaymentAsync(token, TouchPayment_GUID, null);
        }
        
        /// <remarks/>
        public void AbortPaymentAsync(System.Guid token, System.Guid TouchPayment_GUID, object userState) {
            if ((this.AbortPaymentOperationCompleted == null)) {
                this.AbortPaymentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAbortPaymentOperationCompleted);
            }
            this.InvokeAsync("AbortPayment", new object[] {
                        token,
                        TouchPayment_GUID}, this.AbortPaymentOperationCompleted, userState);
        }
        
        private void OnAbortPaymentOperationCompleted(object arg) {
            if ((this.AbortPaymentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AbortPaymentCompleted(this, new AbortPaymentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://galnera.dk/web/net40/CommitPayment", RequestNamespace="http://galnera.dk/web/net40/", ResponseNamespace="http://galnera.dk/web/net40/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CommitPayment(System.Guid token, System.Guid TouchPayment_GUID, string CardType, string RefNumber) {
            object[] results = this.Invoke("CommitPayment", new object[] {
                        token,
                        TouchPayment_GUID,
                        CardType,
                        RefNumber});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCommitPayment(System.Guid token, System.Guid TouchPayment_GUID, string CardType, string RefNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CommitPayment", new object[] {
                        token,
                        TouchPayment_GUID,
                        CardType,
                        RefNumber}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndCommitPayment(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CommitPaymentAsync(System.Guid token, System.Guid TouchPayment_GUID, string CardType, string RefNumber) {
            this.CommitPaymentAsync(token, TouchPayment_GUID, CardType, RefNumber, null);
        }
        
        /// <remarks/>
        public void CommitPaymentAsync(System.Guid token, System.Guid TouchPayment_GUID, string CardType, string RefNumber, object userState) {
            if ((this.CommitPaymentOperationCompleted == null)) {
                this.CommitPaymentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCommitPaymentOperationCompleted);
            }
            this.InvokeAsync("CommitPayment", new object[] {
                        token,
                        TouchPayment_GUID,
                        CardType,
                        RefNumber}, this.CommitPaymentOperationCompleted, userState);
        }
        
        private void OnCommitPaymentOperationCompleted(object arg) {
            if ((this.CommitPaymentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CommitPaymentCompleted(this, new CommitPaymentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://galnera.dk/web/net40/CheckPaymentStatus", RequestNamespace="http://galnera.dk/web/net40/", ResponseNamespace="http://galnera.dk/web/net40/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int CheckPaymentStatus(System.Guid Token, System.Guid TouchPayment_GUID) {
            object[] results = this.Invoke("CheckPaymentStatus", new object[] {
                        Token,
                        TouchPayment_GUID});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCheckPaymentStatus(System.Guid Token, System.Guid TouchPayment_GUID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckPaymentStatus", new object[] {
                        Token,
                        TouchPayment_GUID}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndCheckPaymentStatus(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void CheckPaymentStatusAsync(System.Guid Token, System.Guid TouchPayment_GUID) {
            this.CheckPaymentStatusAsync(Token, TouchPayment_GUID, null);
        }
        
        /// <remarks/>
        public void CheckPaymentStatusAsync(System.Guid Token, System.Guid TouchPayment_GUID, object userState) {
            if ((this.CheckPaymentStatusOperationCompleted == null)) {
                this.CheckPaymentStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckPaymentStatusOperationCompleted);
            }
            this.InvokeAsync("CheckPaymentStatus", new object[] {
                        Token,
                        TouchPayment_GUID}, this.CheckPaymentStatusOperationCompleted, userState);
        }
        
        private void OnCheckPaymentStatusOperationCompleted(object arg) {
            if ((this.CheckPaymentStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckPaymentStatusCompleted(this, new CheckPaymentStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    public delegate void StartPaymentCompletedEventHandler(object sender, StartPaymentCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class StartPaymentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal StartPaymentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    public delegate void AbortPaymentCompletedEventHandler(object sender, AbortPaymentCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AbortPaymentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal AbortPaymentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    public delegate void CommitPaymentCompletedEventHandler(object sender, CommitPaymentCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CommitPaymentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CommitPaymentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    public delegate void CheckPaymentStatusCompletedEventHandler(object sender, CheckPaymentStatusCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CheckPaymentStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CheckPaymentStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
}
