/*
 * Forms the root of the FilterEx expression tree. Newtonsoft.Json reads and writes the tree
 * polymorphically through a "type" discriminator over the listed known subtypes, while
 * System.Text.Json goes through its own converter. Visitors walk the tree by double dispatch, with
 * each node's Accept calling the visitor's Case method for its concrete type. Four Accept
 * overloads cover result-returning and void visitors, each as an interface or as a struct passed
 * by ref. The base versions throw NotSupportedException, so a subclass that lacks an override
 * fails at run time, not at compile time.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NJsonSchema.NewtonsoftJson.Converters;
using Dratavo.IoT.ManagementServer.WebEntities.Certificates.Converters;

namespace Dratavo.IoT.ManagementServer.WebEntities;

/// <summary>
/// Receives FilterEx objects.
/// Each subclass must include an Accept method that calls the visitor as follows: 
///     return visitor.Case{yourClassName}(this);
/// </summary>
[JsonConverter(typeof(JsonInheritanceConverter), "type")]
[KnownType(typeof(FilterExIdentifier))]
[KnownType(typeof(FilterExIntLiteral))]
[KnownType(typeof(FilterExFloatLiteral))]
[KnownType(typeof(FilterExDateTimeLiteral))]
[KnownType(typeof(FilterExStringLiteral))]
[KnownType(typeof(FilterExDatetimeRangeLiteral))]
[KnownType(typeof(FilterExBoolBetweenDatetime))]
[KnownType(typeof(FilterExBoolAnd))]
[KnownType(typeof(FilterExBoolOr))]
[KnownType(typeof(FilterExBoolEq))]
[KnownType(typeof(FilterExBoolNotEq))]
[KnownType(typeof(FilterExBoolGt))]
[KnownType(typeof(FilterExBoolGe))]
[KnownType(typeof(FilterExBoolLt))]
[KnownType(typeof(FilterExBoolLe))]
[KnownType(typeof(FilterExBoolStartWith))]
[KnownType(typeof(FilterExBoolEndsWith))]
[KnownType(typeof(FilterExBoolContains))]
[KnownType(typeof(FilterExBoolNot))]
[System.Text.Json.Serialization.JsonConverter(typeof(FilterExBaseConverter))]
public class FilterExBase
{
    /// <summary>
    /// The struct constraint plus ref passing lets a value-type visitor be called without boxing,
    /// and any state it changes during the walk stays in the caller's variable.
    /// </summary>
    public virtual TRes Accept<TRes, TVisitor>(ref TVisitor visitor)
        where TVisitor : struct, IFilterExVisitor<TRes>
    {
        throw new NotSupportedException();
    }

    public virtual TRes Accept<TRes>(IFilterExVisitor<TRes> visitor)
    {
        throw new NotSupportedException();
    }

    public virtual void Accept<TVisitor>(ref TVisitor visitor)
        where TVisitor : struct, IFilterExVisitor
    {
        throw new NotSupportedException();
    }

    public virtual void Accept(IFilterExVisitor visitor)
    {
        throw new NotSupportedException();
    }
}
