namespace Dratavo.Connect.ManagementServer.Rules.Engine2;

/// <summary>
/// The context for why a <see cref="Rule"/> is being run
/// </summary>
/// <param name="RunReason">Reason to run rule</param>
/// <param name="Id"> Id of reason to run. For example <see cref="DeviceId"/> for debug run for device, or <see cref="RuleId"/> for rule</param>
/// <param name="Name"> Name of reason to run. For example <see cref="DeviceName"/> for debug run for device, or <see cref="RuleName"/> for rule</param>
/// <param name="ChainId">While detecting a <see cref="Rule"/>, it can find another imports another rule. Starts from 1</param>
public record RuleRunInitiator(RunRuleReason RunReason = RunRuleReason.NotSpecified, int? Id = null, string? Name = null, uint? ChainId = null);
