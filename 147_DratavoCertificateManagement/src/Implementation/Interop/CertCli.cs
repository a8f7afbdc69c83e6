namespace Dratavo.CertificateManagement.Implementation.Interop;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

[GeneratedCode("svcutil", "4.0.30319.1")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "urn:entrust.com:ig:adminV8:wsdl")]
[Serializable()]
public class LoginCallParms
{
    private LoginParms parmsField;

    [XmlElement(Order = 0, Form = XmlSchemaForm.Unqualified)]
    public LoginParms parms
    {
        get
        {
            return this.parmsField;
        }
        set
        {
            this.parmsField = value;
        }
    }
}

[GeneratedCode("svcutil", "4.0.30319.1")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "urn:entrust.com:ig:adminV8:wsdl")]
[Serializable()]
public class LoginParms
{
    private string adminIdField;

    private string passwordField;

    private string[] responseField;

    private NameValue[] parmsField;

    [XmlElement(Order = 0, Form = XmlSchemaForm.Unqualified)]
    public string adminId
    {
        get
        {
            return this.adminIdField;
        }
        set
        {
            this.adminIdField = value;
        }
    }

    [XmlElement(Order = 1, Form = XmlSchemaForm.Unqualified, IsNullable = true)]
    public string password
    {
        get
        {
            return this.passwordField;
        }
        set
        {
            this.passwordField = value;
        }
    }

    [XmlArray(Order = 2, Form = XmlSchemaForm.Unqualified, IsNullable = true)]
    [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
    public string[] response
    {
        get
        {
            return this.responseField;
        }
        set
        {
            this.responseField = value;
        }
    }

    [XmlArray(Order = 3, Form = XmlSchemaForm.Unqualified, IsNullable = true)]
    [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
    public NameValue[] parms
    {
        get
        {
            return this.parmsField;
        }
        set
        {
            this.parmsField = value;
        }
    }
}

[GeneratedCode("svcutil", "4.0.30319.1")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "urn:entrust.com:ig:adminV8:wsdl")]
[Serializable()]
public class PivSignContentResult
{
    private byte[] signatureField;

    private SignatureAlg signatureAlgField;

    [XmlElement(Order = 0, Form = XmlSchemaForm.Unqualified, DataType = "base64Binary")]
    public byte[] signature
    {
        get
        {
            return this.signatureField;
        }
        set
        {
            this.signatureField = value;
        }
    }

    [XmlElement(Order = 1, Form = XmlSchemaForm.Unqualified)]
    public SignatureAlg signatureAlg
    {
        get
        {
            return this.signatureAlgField;
        }
        set
        {
            this.signatureAlgField = value;
        }
    }
}

[GeneratedCode("svcutil", "4.0.30319.1")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "urn:entrust.com:ig:adminV8:wsdl")]
[Serializable()]
public class ManagedCaInfoList
{
    private ManagedCaInfo[] managedCaInfoField;

    [XmlArray(Order = 0, Form = XmlSchemaForm.Unqualified)]
    [XmlArrayItem("item", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
    public ManagedCaInfo[] ManagedCaInfo
    {
        get
        {
            return this.managedCaInfoField;
        }
        set
        {
            this.managedCaInfoField = value;
        }
    }
}

[GeneratedCode("svcutil", "4.0.30319.1")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "urn:entrust.com:ig:adminV8:wsdl")]
[Serializable()]
public class ManagedCaEntrustSpecificParms
{
    private Nullable<int> pkixCmpPortField;

    private Nullable<int> xapPortField;

    private byte[] xapAdminEpfField;

    private string xapAdminPasswordField;

    [XmlElement(Order = 0, Form = XmlSchemaForm.Unqualified, IsNullable = true)]
    public Nullable<int> PkixCmpPort
    {
        get
        {
            return this.pkixCmpPortField;
        }
        set
        {
            this.pkixCmpPortField = value;
        }
    }

    [XmlElement(Order = 1, Form = XmlSchemaForm.Unqualified, IsNullable = true)]
    public Nullable<int> XapPort
    {
        get
        {
            return this.xapPortField;
        }
        set
        {
            this.xapPortField = value;
        }
    }

    [XmlElement(Order = 2, Form = XmlSchemaForm.Unqualified, DataType = "base64Binary")]
    public byte[] XapAdminEpf
    {
        get
        {
            return this.xapAdminEpfField;
        }
        set
        {
            this.xapAdminEpfField = value;
        }
    }

    [XmlElement(Order = 3, Form = XmlSchemaForm.Unqualified)]
    public string XapAdminPassword
    {
        get
        {
            return this.xapAdminPasswordField;
        }
        set
        {
            this.xapAdminPasswordField = value;
        }
    }
}
