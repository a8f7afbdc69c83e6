namespace Dratavo.Connect.ManagementServer.WebEntities;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Dratavo.Connect.ManagementServer.WebEntities.StoredProperties;
using Dratavo.Connect.SemanticEngine.Parser;

/// <summary>
/// Lists the concrete relation kinds; the converters below choose among them by the "type"
/// discriminator.
/// </summary>
[KnownType(typeof(StoredPropertyDeviceTypeViaActionView))]
[KnownType(typeof(StoredPropertyDeviceTypeExprBoolView))]
[KnownType(typeof(StoredPropertyDeviceTypeExprArithmeticView))]
[KnownType(typeof(StoredPropertyDeviceTypeExprStrMacroView))]

[Newtonsoft.Json.JsonConverter(typeof(NJsonSchema.NewtonsoftJson.Converters.JsonInheritanceConverter), "type")]
[System.Text.Json.Serialization.JsonConverter(typeof(StoredPropertyDeviceTypeViewConverter))]
public abstract class StoredPropertyDeviceTypeView
{
    /// <summary>
    /// Protected so only the action and expression kinds derive from it.
    /// </summary>
    protected StoredPropertyDeviceTypeView()
    { }

    /// <summary>
    /// Checks if the DeviceTypeRelation stores a device property returned from a service action
    /// and if so returns true and an instance of StoredPropertyDeviceTypeViaActionView,
    /// otherwise a false and null instance of StoredPropertyDeviceTypeViaActionView.
    /// </summary>
    public abstract bool IsViaAction([NotNullWhen(true)] out StoredPropertyDeviceTypeViaActionView actionView);

    /// <summary>
    /// Checks if the DeviceTypeRelation stores a device property obtained through an expression
    /// and if so returns true and an instance of StoredPropertyDeviceTypeExprView,
    /// otherwise a false and null instance of StoredPropertyDeviceTypeExprView.
    /// </summary>
    public abstract bool IsViaExpression([NotNullWhen(true)] out StoredPropertyDeviceTypeExprView actionView);

    /// <summary>
    /// Gets or sets the device type ids of the profile property.
    /// </summary>
    /// <example>[1, 2, 3]</example>
    [Newtonsoft.Json.JsonProperty("deviceTypeIds")]
    [System.Text.Json.Serialization.JsonPropertyName("deviceTypeIds")]
    public int[] DeviceTypeIds { get; set; }
}

/// <summary>
/// Class to capture device types assigned to a stored property that are obtained through an action.
/// </summary>
public class StoredPropertyDeviceTypeViaActionView : StoredPropertyDeviceTypeView
{
    /// <summary>
    /// Gets or sets the action name of the property.
    /// </summary>
    /// <example>Get Device Id</example>
    [Newtonsoft.Json.JsonProperty("actionName")]
    [System.Text.Json.Serialization.JsonPropertyName("actionName")]
    public string ActionName { get; set; }

    /// <inheritdoc />
    public override bool IsViaAction(out StoredPropertyDeviceTypeViaActionView actionView)
    {
        actionView = this;
        return true;
    }

    /// <inheritdoc />
    public override bool IsViaExpression(out StoredPropertyDeviceTypeExprView actionView)
    {
        actionView = null;
        return false;
    }
}

/// <summary>
/// Class to capture device types assigned to a stored property that are obtained through an expression.
/// </summary>
public abstract class StoredPropertyDeviceTypeExprView : StoredPropertyDeviceTypeView
{
    /// <summary>
    /// Expression kinds further split into boolean, arithmetic and string macro; exactly one of the
    /// Is checks below returns true for each concrete type.
    /// </summary>
    protected StoredPropertyDeviceTypeExprView()
    { }

    /// <summary>
    /// True only for the string macro kind; value is then this instance.
    /// </summary>
    public abstract bool IsStringMacro([NotNullWhen(true)] out StoredPropertyDeviceTypeExprStrMacroView value);

    /// <summary>
    /// True only for the arithmetic kind; value is then this instance.
    /// </summary>
    public abstract bool IsArithmeticExpression([NotNullWhen(true)] out StoredPropertyDeviceTypeExprArithmeticView value);

    /// <summary>
    /// True only for the boolean kind; value is then this instance.
    /// </summary>
    public abstract bool IsBooleanExpression([NotNullWhen(true)] out StoredPropertyDeviceTypeExprBoolView value);

    /// <inheritdoc />
    public override bool IsViaAction(out StoredPropertyDeviceTypeViaActionView actionView)
    {
        actionView = null;
        return false;
    }

    /// <inheritdoc />
    public override bool IsViaExpression(out StoredPropertyDeviceTypeExprView actionView)
    {
        actionView = this;
        return true;
    }
}

/// <summary>
/// Relation whose value comes from a boolean filter expression.
/// </summary>
public class StoredPropertyDeviceTypeExprBoolView : StoredPropertyDeviceTypeExprView
{
    [Newtonsoft.Json.JsonProperty("expression")]
    [System.Text.Json.Serialization.JsonPropertyName("expression")]
    public FilterExBoolBase Expression { get; set; }

    /// <inheritdoc />
    public override bool IsStringMacro(out StoredPropertyDeviceTypeExprStrMacroView value)
    {
        value = null;
        return false;
    }

    /// <inheritdoc />
    public override bool IsArithmeticExpression(out StoredPropertyDeviceTypeExprArithmeticView value)
    {
        value = null;
        return false;
    }

    /// <inheritdoc />
    public override bool IsBooleanExpression(out StoredPropertyDeviceTypeExprBoolView value)
    {
        value = this;
        return true;
    }
}

/// <summary>
/// Relation whose value comes from an arithmetic expression tree.
/// </summary>
public class StoredPropertyDeviceTypeExprArithmeticView : StoredPropertyDeviceTypeExprView
{
    [Newtonsoft.Json.JsonProperty("expression")]
    [System.Text.Json.Serialization.JsonPropertyName("expression")]
    public ArithmeticExNode Expression { get; set; }

    /// <inheritdoc />
    public override bool IsStringMacro(out StoredPropertyDeviceTypeExprStrMacroView value)
    {
        value = null;
        return false;
    }

    /// <inheritdoc />
    public override bool IsArithmeticExpression(out StoredPropertyDeviceTypeExprArithmeticView value)
    {
        value = this;
        return true;
    }

    /// <inheritdoc />
    public override bool IsBooleanExpression(out StoredPropertyDeviceTypeExprBoolView value)
    {
        value = null;
        return false;
    }
}

/// <summary>
/// Relation whose value comes from a string macro held as raw text.
/// </summary>
public class StoredPropertyDeviceTypeExprStrMacroView : StoredPropertyDeviceTypeExprView
{
    [Newtonsoft.Json.JsonProperty("expression")]
    [System.Text.Json.Serialization.JsonPropertyName("expression")]
    public string Expression { get; set; }

    /// <inheritdoc />
    public override bool IsStringMacro(out StoredPropertyDeviceTypeExprStrMacroView value)
    {
        value = this;
        return true;
    }

    /// <inheritdoc />
    public override bool IsArithmeticExpression(out StoredPropertyDeviceTypeExprArithmeticView value)
    {
        value = null;
        return false;
    }

    /// <inheritdoc />
    public override bool IsBooleanExpression(out StoredPropertyDeviceTypeExprBoolView value)
    {
        value = null;
        return false;
    }
}
