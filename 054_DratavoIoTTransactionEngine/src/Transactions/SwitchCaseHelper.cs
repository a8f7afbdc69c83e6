/*
 * Picks the block action for a switch in a transaction definition by reading one field of an
 * adapter message's data and matching it against the switch's cases. Each method returns false
 * with a null action when the field cannot be read or parsed. Otherwise the first matching case
 * wins. Numeric and string switches fall back to the default case when no case matches, while the
 * boolean switch returns false for unrecognized text.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Serilog;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ProtocolDefinitions.Parser;
using Dratavo.IoT.TransactionEngine.Messages;

namespace Dratavo.IoT.TransactionEngine.Transactions;

internal static class SwitchCaseHelper
{
    /// <summary>
    /// Tolerance for numeric equality, so 20.000001 matches a case value of 20 but 20.0001 does
    /// not.
    /// </summary>
    private const double Epsilon = 1e-05;

    internal static bool FindCaseOnBooleanSwitch(SwitchOnBooleanField switchOn, BasePAMessage msg, out BlockAction? blockAction)
    {
        blockAction = null;
        // msg.Data must be a JSON object, because the cast throws for any other node type.
        if (!JsonHelper.TryGetTokenValue(switchOn.SwitchOnField.path, (JsonObject)msg.Data, out var msgFieldValue))
        {
            return false;
        }

        // Only true, false, 1 and 0 are recognized, ignoring case. Any other text, such as yes,
        // returns false with no action.
        if (msgFieldValue.Equals("true", StringComparison.InvariantCultureIgnoreCase) || msgFieldValue.Equals("1", StringComparison.InvariantCultureIgnoreCase))
        {
            blockAction = switchOn.CaseTrue.BlockAction;
            return true;
        }

        if (msgFieldValue.Equals("false", StringComparison.InvariantCultureIgnoreCase) || msgFieldValue.Equals("0", StringComparison.InvariantCultureIgnoreCase))
        {
            blockAction = switchOn.CaseFalse.BlockAction;
            return true;
        }

        return false;
    }

    internal static bool FindCaseOnNumericSwitch(SwitchOnNumericField switchOn, BasePAMessage msg, out BlockAction? blockAction)
    {
        blockAction = null;
        // Parsing uses the invariant culture and allows exponents and comma thousands separators,
        // so 1,250.5 reads as 1250.5. Unparsable text returns false.
        if (!JsonHelper.TryGetTokenValue(switchOn.SwitchOnField.path, (JsonObject)msg.Data, out var msgFieldValue) || !double.TryParse(msgFieldValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var doubleMsgValue))
        {
            return false;
        }

        // Cases are tried in definition order and the first match wins: value 7 with cases Bigger
        // 5 and then Bigger 6 takes the first case.
        foreach (var numericCase in switchOn.NumericCase)
        {
            var caseValue = (double)numericCase.value;
            switch (numericCase.comparator)
            {
                case NumericComparator.Equal:
                    if (Math.Abs(caseValue - doubleMsgValue) <= Epsilon)
                    {
                        blockAction = numericCase.BlockAction;
                        return true;
                    }

                    break;
                case NumericComparator.Bigger:
                    if (doubleMsgValue > caseValue)
                    {
                        blockAction = numericCase.BlockAction;
                        return true;
                    }

                    break;
                case NumericComparator.BiggerOrEqual:
                    if (doubleMsgValue >= caseValue)
                    {
                        blockAction = numericCase.BlockAction;
                        return true;
                    }

                    break;
                case NumericComparator.Less:
                    if (doubleMsgValue < caseValue)
                    {
                        blockAction = numericCase.BlockAction;
                        return true;
                    }

                    break;
                case NumericComparator.LessOrEqual:
                    if (doubleMsgValue <= caseValue)
                    {
                        blockAction = numericCase.BlockAction;
                        return true;
                    }

                    break;
                // An unknown comparator stops the search and returns false instead of reaching the
                // default case.
                default:
                    return false;
            }
        }

        // No case matched, so the default case's action is used.
        blockAction = switchOn.DefaultCase.BlockAction;
        return true;
    }

    internal static bool FindCaseOnStringSwitch(SwitchOnStringField switchOn, BasePAMessage msg, out BlockAction? blockAction)
    {
        blockAction = null;
        if (!JsonHelper.TryGetTokenValue(switchOn.SwitchOnField.path, (JsonObject)msg.Data, out var msgFieldValue))
        {
            return false;
        }

        foreach (var stringCase in switchOn.StringCase)
        {
            // Equal, NotEqual and Contains compare ordinally and case-sensitively. Only
            // EqualCaseInsensitive ignores case.
            switch (stringCase.comparator)
            {
                case StringComparator.Equal:
                    if (msgFieldValue.Equals(stringCase.value))
                    {
                        blockAction = stringCase.BlockAction;
                        return true;
                    }

                    break;
                // A NotEqual case matches any value that differs from its text, so later cases are
                // reached only when the value equals that text.
                case StringComparator.NotEqual:
                    if (!msgFieldValue.Equals(stringCase.value))
                    {
                        blockAction = stringCase.BlockAction;
                        return true;
                    }

                    break;
                case StringComparator.EqualCaseInsensitive:
                    if (msgFieldValue.Equals(stringCase.value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        blockAction = stringCase.BlockAction;
                        return true;
                    }

                    break;
                case StringComparator.Contains:
                    if (msgFieldValue.Contains(stringCase.value))
                    {
                        blockAction = stringCase.BlockAction;
                        return true;
                    }

                    break;
                // As in the numeric switch, an unknown comparator returns false without using the
                // default case.
                default:
                    return false;
            }
        }

        blockAction = switchOn.DefaultCase.BlockAction;
        return true;
    }
}
