namespace Solveto.RegSvc {
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://regsvc.example/Regist")]
    public enum StateValues {
        
        /// <remarks/>
        ServerError,
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        Expired,
        
        /// <remarks/>
        Paid,
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://regsvc.example/Regist")]
    public enum Mode {
        
        /// <remarks/>
        Verify,
        
        /// <remarks/>
        Buy,
        
        /// <remarks/>
        Renew,
        
        /// <remarks/>
        DeleteMac,
    }
}
