#pragma warning disable 1591

namespace pelvovo.pbx.com.pelvovo.www {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public enum PresenceStatus {
        
        /// <remarks/>
        open,
        
        /// <remarks/>
        closed,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://pelvovo.com/pbx")]
    public enum PresenceActivity {
        
        /// <remarks/>
        appointment,
        
        /// <remarks/>
        away,
        
        /// <remarks/>
        breakfast,
        
        /// <remarks/>
        busy,
        
        /// <remarks/>
        dinner,
        
        /// <remarks/>
        holiday,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("in-transit")]
        intransit,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("looking-for-work")]
        lookingforwork,
        
        /// <remarks/>
        lunch,
        
        /// <remarks/>
        meal,
        
        /// <remarks/>
        meeting,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("on-the-phone")]
        onthephone,
        
        /// <remarks/>
        other,
        
        /// <remarks/>
        performance,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("permanent-absence")]
        permanentabsence,
        
        /// <remarks/>
        playing,
        
        /// <remarks/>
        presentation,
        
        /// <remarks/>
        shopping,
        
        /// <remarks/>
        sleeping,
        
        /// <remarks/>
        spectator,
        
        /// <remarks/>
        steering,
        
        /// <remarks/>
        travel,
        
        /// <remarks/>
        tv,
        
        /// <remarks/>
        unknown,
        
        /// <remarks/>
        vacation,
        
        /// <remarks/>
        working,
        
        /// <remarks/>
        worship,
        
        /// <remarks/>
        dnd,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void AdminCompletedEventHandler(object sender, AdminCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void CallsCompletedEventHandler(object sender, CallsCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void DevicesCompletedEventHandler(object sender, DevicesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void EchoCompletedEventHandler(object sender, EchoCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void FindUserCompletedEventHandler(object sender, FindUserCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void InitializeCompletedEventHandler(object sender, InitializeCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void LicenseCompletedEventHandler(object sender, LicenseCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void PollCompletedEventHandler(object sender, PollCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserCallCompletedEventHandler(object sender, UserCallCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void EndCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserClearCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void UserConnectCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void LocationUrlCompletedEventHandler(object sender, LocationUrlCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    public delegate void SetPresenceCompletedEventHandler(object sender, SetPresenceCompletedEventArgs e);
}

#pragma warning restore 1591
