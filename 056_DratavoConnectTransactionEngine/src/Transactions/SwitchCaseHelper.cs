/*
 * Chooses the block action of a protocol-definition switch by reading one field, at a
 * slash-separated path, from a PA message's JSON data through JsonHelper.TryGetTokenValue. Each
 * method returns false with a null blockAction when the field is missing or its value cannot be
 * interpreted, and returns true with the chosen action otherwise. Numeric and string switches try
 * their cases in declared order, take the first match, and fall back to DefaultCase when none
 * match; the boolean switch has only its two cases.
 */
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.TransactionEngine.Messages;

namespace Dratavo.Connect.TransactionEngine.Transactions;

internal static class SwitchCaseHelper
{
    internal static bool FindCaseOnBooleanSwitch(
        SwitchOnBooleanField switchOn,
        BasePAMessage msg,
        out BlockAction blockAction)
    {
        blockAction = null;

        if (!JsonHelper.TryGetTokenValue(switchOn.SwitchOnField.path, (System.Text.Json.Nodes.JsonObject)msg.Data, out string valueOfField))
        {
            return false;
        }

        // JSON true reaches here as the text "true", and "1" is accepted too; the comparison
        // ignores case, so "TRUE" matches.
        if (valueOfField.Equals("true", StringComparison.InvariantCultureIgnoreCase) || valueOfField.Equals("1", StringComparison.InvariantCultureIgnoreCase))
        {
            blockAction = switchOn.CaseTrue.BlockAction;
            return true;
        }

        if (valueOfField.Equals("false", StringComparison.InvariantCultureIgnoreCase) || valueOfField.Equals("0", StringComparison.InvariantCultureIgnoreCase))
        {
            blockAction = switchOn.CaseFalse.BlockAction;
            return true;
        }

        // Any other text, such as "yes" or "2", selects neither case.
        return false;
    }

    internal static bool FindCaseOnNumericSwitch(
        SwitchOnNumericField switchOn,
        BasePAMessage msg,
        out BlockAction blockAction)
    {
        blockAction = null;

        if (!JsonHelper.TryGetTokenValue(switchOn.SwitchOnField.path, (System.Text.Json.Nodes.JsonObject)msg.Data, out string valueString))
        {
            return false;
        }

        // The value is parsed with the invariant culture, so the decimal separator does not depend
        // on the server's locale.
        if (!double.TryParse(valueString, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out double valueOfField))
        {
            return false;
        }

        foreach (NumericCase aCase in switchOn.NumericCase)
        {
            // The case value is converted to double so that every comparison below is made in
            // doubles.
            double value = (double)aCase.value;
            switch (aCase.comparator)
            {
                case NumericComparator.Equal:
                    // Equality uses a tolerance of 0.00001: a case value of 5 matches 5.000004 but
                    // not 5.00002.
                    if (Math.Abs(value - valueOfField) <= 0.00001)
                    {
                        blockAction = aCase.BlockAction;
                        return true;
                    }

                    break;
                case NumericComparator.GreaterThan:
                    if (valueOfField > value)
                    {
                        blockAction = aCase.BlockAction;
                        return true;
                    }

                    break;
                case NumericComparator.GreaterThanOrEqual:
                    if (valueOfField >= value)
                    {
                        blockAction = aCase.BlockAction;
                        return true;
                    }

                    break;
                case NumericComparator.LessThan:
                    if (valueOfField < value)
                    {
                        blockAction = aCase.BlockAction;
                        return true;
                    }

                    break;
                case NumericComparator.LessThanOrEqual:
                    if (valueOfField <= value)
                    {
                        blockAction = aCase.BlockAction;
                        return true;
                    }

                    break;
                // An unknown comparator ends the search with false, without trying the remaining
                // cases or the default.
                default:
                    return false;
            }
        }

        // Reached only when every case was checked and none matched.
        blockAction = switchOn.DefaultCase.BlockAction;
        return true;
    }

    internal static bool FindCaseOnStringSwitch(
        SwitchOnStringField switchOn,
        BasePAMessage msg,
        out BlockAction blockAction)
    {
        blockAction = null;

        if (!JsonHelper.TryGetTokenValue(switchOn.SwitchOnField.path, (System.Text.Json.Nodes.JsonObject)msg.Data, out string valueOfField))
        {
            return false;
        }

        foreach (StringCase aCase in switchOn.StringCase)
        {
            switch (aCase.comparator)
            {
                case StringComparator.Equal:
                    // string.Equals without a comparison argument is ordinal and case-sensitive.
                    if (valueOfField.Equals(aCase.value))
                    {
                        blockAction = aCase.BlockAction;
                        return true;
                    }

                    break;
                // This matches every value except its own, so cases after it are reached only when
                // the value equals this one.
                case StringComparator.NotEqual:
                    if (!valueOfField.Equals(aCase.value))
                    {
                        blockAction = aCase.BlockAction;
                        return true;
                    }

                    break;
                // Compares with the invariant culture ignoring case, so "On" matches "ON".
                case StringComparator.EqualIncase:
                    if (valueOfField.Equals(aCase.value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        blockAction = aCase.BlockAction;
                        return true;
                    }

                    break;
                case StringComparator.Contains:
                    // Contains is ordinal and case-sensitive, so "ABC" contains "B" but not "b".
                    if (valueOfField.Contains(aCase.value))
                    {
                        blockAction = aCase.BlockAction;
                        return true;
                    }

                    break;
                default:
                    // As in the numeric switch, an unknown comparator ends the search with false.
                    return false;
            }
        }

        // Reached only when every case was checked and none matched.
        blockAction = switchOn.DefaultCase.BlockAction;
        return true;
    }
}
