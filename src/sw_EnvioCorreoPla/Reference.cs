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
}
