/*
 * Maps each device to the ordered workflow operations to run on it, as either a mutable dictionary
 * or a read-only view.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

public class Payload : Dictionary<IDevice, IReadOnlyList<IWorkflowOperation>>
{
    public Payload() : base()
    {
    }

    public Payload(IDictionary<IDevice, IReadOnlyList<IWorkflowOperation>> dictionary) : base(dictionary)
    {
    }
}

/// <summary>
/// ReadOnlyDictionary wraps the given dictionary without copying it, so later changes to the source
/// show through.
/// </summary>
public class PayloadReadOnly : ReadOnlyDictionary<IDevice, IReadOnlyList<IWorkflowOperation>>
{
    public PayloadReadOnly(IDictionary<IDevice, IReadOnlyList<IWorkflowOperation>> dictionary) : base(dictionary)
    {
    }
}
