/*
 * Visitor over rule kinds, with one method for each of the seven RuleType members, each returning
 * TRes. Because TRes is covariant (out), a visitor of string can be used where a visitor of object
 * is expected.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.RuleEntities
{
    public interface IRuleTypeVisitor<out TRes>
    {
        TRes CaseCustom();
        TRes CaseAction();
        TRes CaseDataCollection();
        TRes CaseEnrollment();
        TRes CaseIndividualAutomation();
        TRes CaseConfiguration();
        TRes CaseCompliance();
    }
}
