namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

/// <summary>
/// Stored as a byte. A probe that returns PossibleProcessFully or NotPossibleProcess ends the scan
/// of lower-priority items.
/// </summary>
public enum ProbeResults : byte
{
    // Checked and found that the item cannot be processed, no need to check further items with lower priority
    NotPossibleProcess,

    // Possibility to process the item has found, but it is not efficient(full) - should be relaxed by detaching from
    // WaitEvent
    PossibleProcessWithDetaching,

    // Checked and found that the item can be processed efficiently, no need to check further items
    PossibleProcessFully
}
