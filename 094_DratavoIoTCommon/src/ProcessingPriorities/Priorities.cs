namespace Dratavo.IoT.Common.ProcessingPriorities;
///<summary>Values must be never changed or it leads to changed behaviour!</summary>
public enum Priorities : byte
{
    Highest = 1,
    Normal = 2,
    Maintenance = 3,
}

public static class PriorityDefault
{
    /// <summary>
    /// Unknown priority values are placed in this queue.
    /// </summary>
    public static readonly Priorities Value = Priorities.Maintenance;
}
