/*
 * Feature flag names; nameof makes each constant's value equal to its own name, DirectPrint here.
 */
namespace Dratavo.Connect.Common.FeatureManagement;

public static class FeatureFlag
{
    public const string DirectPrint = nameof(DirectPrint);
}
