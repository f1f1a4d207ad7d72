namespace GreekBusiness.sw_EnvioCorreoPla {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void EnviaCorreoCompletedEventHandler(object sender, EnviaCorreoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void Recibiendo_DocumentoCompletedEventHandler(object sender, Recibiendo_DocumentoCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void EnviaCorreoArcCompletedEventHandler(object sender, EnviaCorreoArcCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public delegate void EnviaCorreoPruebaCompletedEventHandler(object sender, EnviaCorreoPruebaCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class EnviaCorreoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal EnviaCorreoCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class Recibiendo_DocumentoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal Recibiendo_DocumentoCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class EnviaCorreoArcCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal EnviaCorreoArcCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
    public partial class EnviaCorreoPruebaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal EnviaCorreoPruebaCompletedEventArgs(System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
}
