/*
 * Dispatches on RuleType through a visitor and uses that dispatch to give each rule type a fixed
 * sort position. RuleTypeEnumDetails pairs a rule type with a text.
 */
using System;

namespace Dratavo.Connect.ManagementServer.DataStructures.RuleEntities
{
    public static class RuleTypeExtensions
    {
        /// <summary>
        /// Maps each of the seven listed values to one visitor case. Any other value, such as an
        /// undefined cast integer, throws ArgumentOutOfRangeException, so a RuleType member added
        /// without a case here throws.
        /// </summary>
        public static TRes Accept<TRes>(this RuleType ruleType, IRuleTypeVisitor<TRes> visitor)
        {
            return ruleType switch
            {
                RuleType.Custom => visitor.CaseCustom(),
                RuleType.Action => visitor.CaseAction(),
                RuleType.DataCollection => visitor.CaseDataCollection(),
                RuleType.Enrollment => visitor.CaseEnrollment(),
                RuleType.IndividualAutomation => visitor.CaseIndividualAutomation(),
                RuleType.Configuration => visitor.CaseConfiguration(),
                RuleType.Compliance => visitor.CaseCompliance(),
                _ => throw new ArgumentOutOfRangeException(nameof(ruleType), ruleType, null)
            };
        }

        /// <summary>
        /// Returns a sort key from 1 to 7 with each value used once: Action 1, Compliance 2,
        /// IndividualAutomation 3, Configuration 4, Custom 5, DataCollection 6, Enrollment 7.
        /// </summary>
        public static int GetAlphabeticalOrdinal(this RuleType ruleType)
        {
            return ruleType.Accept(AlphabeticalOrdinal.Instance);
        }

        /// <summary>
        /// Holds no state, so the private constructor and the shared Instance give one object for
        /// all calls.
        /// </summary>
        private class AlphabeticalOrdinal : IRuleTypeVisitor<int>
        {
            public static readonly AlphabeticalOrdinal Instance = new AlphabeticalOrdinal();

            private AlphabeticalOrdinal()
            {
            }

            public int CaseAction()
            {
                return 1;
            }

            public int CaseCompliance()
            {
                return 2;
            }

            public int CaseConfiguration()
            {
                return 4;
            }

            public int CaseCustom()
            {
                return 5;
            }

            public int CaseDataCollection()
            {
                return 6;
            }

            public int CaseEnrollment()
            {
                return 7;
            }

            public int CaseIndividualAutomation()
            {
                return 3;
            }
        }
    }
}
namespace Dratavo.Connect.ManagementServer.DataStructures.RuleEntities
{
    /// <summary>
    /// Enum-safe POCO for rule types, see <see cref="RuleType"/> for more info
    /// </summary>
    public class RuleTypeEnumDetails
    {
        public RuleType Id { get; set; }

        public string RuleTypeText { get; set; } = null!;
    }
}
