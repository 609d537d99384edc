namespace GalneRa.Recover.Services {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RecoverServiceMailSoap", Namespace="http://galnera.dk/web/net40/")]
    public partial class RecoverServiceMail : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public RecoverServiceMail() {
            this.Url = "https://test.vendor.example/web/net40/Recover/RecoverServiceMail.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://galnera.dk/web/net40/LockedEmail", RequestNamespace="http://galnera.dk/web/net40/", ResponseNamespace="http://galnera.dk/web/net40/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EmailInfo[] LockedEmail(string countryISOCode, int clubID, string errorCode, string terminalAction, string securityToken) {
            object[] results = this.Invoke("LockedEmail", new object[] {
                        countryISOCode,
                        clubID,
                        errorCode,
                        terminalAction,
                        securityToken});
            return ((EmailInfo[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://galnera.dk/web/net40/CanceledEmail", RequestNamespace="http://galnera.dk/web/net40/", ResponseNamespace="http://galnera.dk/web/net40/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public EmailInfo[] CanceledEmail(string countryISOCode, int clubID, string errorCode, string auth, string terminalAction, string securityToken) {
            object[] results = this.Invoke("CanceledEmail", new object[] {
                        countryISOCode,
                        clubID,
                        errorCode,
                        auth,
                        terminalAction,
                        securityToken});
            return ((EmailInfo[])(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://galnera.dk/web/net40/")]
    public partial class EmailInfo {
        
        private string emailField;
        
        private bool emailSentField;
        
        /// <remarks/>
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public bool EmailSent {
            get {
                return this.emailSentField;
            }
            set {
                this.emailSentField = value;
            }
        }
    }
}
