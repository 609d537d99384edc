using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Web.Services;

namespace GalneRa.Recover.Terminal
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Updater_v3Soap", Namespace="http://tempuri.org/")]
    public partial class Updater_v3 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetListToDownloadOperationCompleted;
        
        /// <remarks/>
        public Updater_v3() {
            this.Url = "http://vendor-host.example/web/services/webservice/2.0/recover/Updater_v3.asmx";
        }
        
        /// <remarks/>
        public event GetListToDownloadCompletedEventHandler GetListToDownloadCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetListToDownload", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdaterFile[] GetListToDownload() {
            object[] results = this.Invoke("GetListToDownload", new object[0]);
            return ((UpdaterFile[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetListToDownload(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetListToDownload", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public UpdaterFile[] EndGetListToDownload(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdaterFile[])(results[0]));
        }
        
        /// <remarks/>
        public void GetListToDownloadAsync() {
            this.GetListToDownloadAsync(null);
        }
        
        /// <remarks/>
        public void GetListToDownloadAsync(object userState) {
            if ((this.GetListToDownloadOperationCompleted == null)) {
                this.GetListToDownloadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetListToDownloadOperationCompleted);
            }
            this.InvokeAsync("GetListToDownload", new object[0], this.GetListToDownloadOperationCompleted, userState);
        }
        
        private void OnGetListToDownloadOperationCompleted(object arg) {
            if ((this.GetListToDownloadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetListToDownloadCompleted(this, new GetListToDownloadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class UpdaterFile {
        
        private string fileNameField;
        
        private string md5ChecksumField;
        
        private string pathField;
        
        /// <remarks/>
        public string fileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        /// <remarks/>
        public string md5Checksum {
            get {
                return this.md5ChecksumField;
            }
            set {
                this.md5ChecksumField = value;
            }
        }
        
        /// <remarks/>
        public string path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    public delegate void GetListToDownloadCompletedEventHandler(object sender, GetListToDownloadCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetListToDownloadCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetListToDownloadCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public UpdaterFile[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((UpdaterFile[])(this.results[0]));
            }
        }
    }
}
