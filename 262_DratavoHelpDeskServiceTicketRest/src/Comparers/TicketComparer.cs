using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Dratavo.HelpDesk.Service.Contracts.Ticket;

namespace Dratavo.HelpDesk.Service.Ticket.RestApi.Comparers
{
    /// <summary>
    /// Ticket Comaparer used for sorting tickets based on find text
    /// </summary>
    public class TicketComparer : Comparer<TicketModel>
    {
        /// <summary>
        /// Comparison Types
        /// </summary>
        private enum CompareType
        {
            StartsWith,
            Contains
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="findText">Find text, based on which result will be sorted and ordered</param>
        public TicketComparer(string findText)
        {
            FindText = findText;
        }

        /// <summary>
        /// Gets the Find Text, based on which result will be sorted and ordered
        /// </summary>
        private string FindText
        {
            get;
            set;
        }

        /// <summary>
        /// <see cref="Comparer.Compare(object,object)"/>
        /// </summary>
        /// <param name="x">Ticket Model X</param>
        /// <param name="y">Ticket Model Y</param>
        /// <returns></returns>
        public override int Compare(TicketModel x, TicketModel y)
        {
            if ((x == null) && (y == null))
            {
                return 0;
            }

            // Null tickets sort after all non-null ones.
            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

            // Each ticket in effect takes the first of six slots it matches: ID, title and
            // description by starts-with, then the same three by contains. Tickets order by slot,
            // then by ID, so the order stays consistent for sorting. For example, with "ab", a
            // ticket titled "Abc" comes before one whose only match is the description "lab",
            // whatever their IDs.
            int? result = Compare(x, y, CompareType.StartsWith);

            if (result == null)
            {
                result = Compare(x, y, CompareType.Contains);
            }

            if (result == null)
            {
                // Tickets that match no field order by ID, with null IDs first.
                result = string.Compare(x.TicketId, y.TicketId, true, CultureInfo.CurrentCulture);
            }

            return result.Value;
        }

        /// <summary>
        /// Compare Strings based on Compare type
        /// </summary>
        /// <param name="val">value</param>
        /// <param name="findText">Find Text</param>
        /// <param name="compareType">Compare Type</param>
        /// <returns></returns>
        private static bool StringCompare(string val, string findText, CompareType compareType)
        {
            // A null field never counts as a match.
            if (val == null)
            {
                return false;
            }

            switch (compareType)
            {
                case CompareType.StartsWith:
                    // Matching follows the current thread culture, so the order can change with
                    // it. A null find text makes these calls throw for any non-null field.
                    return val.StartsWith(findText, true, CultureInfo.CurrentCulture);
                case CompareType.Contains:
                    return (val.IndexOf(findText, StringComparison.CurrentCultureIgnoreCase) >= 0);
                default:
                    // Reached only if a comparison type is added without a case here.
                    throw new ArgumentException(@"Unsupported Comparison Type Provided", nameof(compareType));
            }
        }

        /// <summary>
        /// Compares Field
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="ticketXMatchesFindText">Whether X has attribute matching find text?</param>
        /// <param name="ticketYMatchesFindText">Whether Y has attribute matching find text?</param>
        /// <returns></returns>
        private static int? Compare(TicketModel x, TicketModel y, bool ticketXMatchesFindText, bool ticketYMatchesFindText)
        {
            // Both match at this field, so the ID decides and later fields are not checked.
            if (ticketXMatchesFindText && ticketYMatchesFindText)
            {
                return string.Compare(x.TicketId, y.TicketId, true, CultureInfo.CurrentCulture);
            }

            if ((!ticketXMatchesFindText) && ticketYMatchesFindText)
            {
                return 1;
            }

            if (ticketXMatchesFindText && (!ticketYMatchesFindText))
            {
                return -1;
            }

            // Neither ticket matches this field, so the caller moves on to the next field or tier.
            return null;
        }

        /// <summary>
        /// Compares with specified compare type
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="compareType">Compare Type</param>
        /// <returns></returns>
        private int? Compare(TicketModel x, TicketModel y, CompareType compareType)
        {

            int? result = null;

            bool ticketXMatchesFindText = StringCompare(x.TicketId, FindText, compareType);
            bool ticketYMatchesFindText = StringCompare(y.TicketId, FindText, compareType);
            result = Compare(x, y, ticketXMatchesFindText, ticketYMatchesFindText);
            if (result != null)
            {
                return result.Value;
            }

            ticketXMatchesFindText = StringCompare(x.Title, FindText, compareType);
            ticketYMatchesFindText = StringCompare(y.Title, FindText, compareType);
            result = Compare(x, y, ticketXMatchesFindText, ticketYMatchesFindText);
            if (result != null)
            {
                return result.Value;
            }

            ticketXMatchesFindText = StringCompare(x.Description, FindText, compareType);
            ticketYMatchesFindText = StringCompare(y.Description, FindText, compareType);
            result = Compare(x, y, ticketXMatchesFindText, ticketYMatchesFindText);
            if (result != null)
            {
                return result.Value;
            }

            return null;
        }
    }
}
