/*
 * Marks an operation's place in a nested workflow as a zero-based primary index plus the indices
 * of its enclosing parents, oldest first. It renders that path 1-based for display and gives value
 * equality, so two indices built separately compare and hash as the same position.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

using System.Diagnostics;
using System.Text;

[DebuggerDisplay("{ToDisplayString()}")]
public readonly struct WorkflowOperationSequentialIndex : IEquatable<WorkflowOperationSequentialIndex>
{
    public WorkflowOperationSequentialIndex(int primaryIndex, IReadOnlyList<int> breadcrumbs = null)
    {
        PrimaryIndex = primaryIndex;
        Breadcrumbs = breadcrumbs;
    }

    public int PrimaryIndex { get; init; }

    public IReadOnlyList<int> Breadcrumbs { get; init; }

    public string ToDisplayString()
    {
        // Null and empty breadcrumbs both print as a top-level index, e.g. primary 2 gives "3".
        if (Breadcrumbs?.Count > 0)
        {
            var sequentialIndex = new StringBuilder();

            // Ancestors print outermost first, then the own index: breadcrumbs [0, 4] with primary
            // 1 give "1/5/2".
            foreach (var crumb in Breadcrumbs)
            {
                sequentialIndex.Append(crumb + 1); // 1-based display index.
                sequentialIndex.Append('/');
            }

            sequentialIndex.Append(PrimaryIndex + 1); // 1-based display index.

            return sequentialIndex.ToString();
        }
        else
        {
            return (PrimaryIndex + 1).ToString(); // 1-based display index.
        }
    }

    /// <summary>
    /// The current primary index becomes the last breadcrumb and the argument the new primary, so
    /// (1, [0]).AddChild(3) yields (3, [0, 1]).
    /// </summary>
    public WorkflowOperationSequentialIndex AddChild(int index)
    {
        if (Breadcrumbs is not null)
        {
            return new WorkflowOperationSequentialIndex(index, [.. Breadcrumbs, PrimaryIndex]);
        }
        else
        {
            return new WorkflowOperationSequentialIndex(index, [PrimaryIndex]);
        }
    }

    /// <summary>
    /// A plain int becomes a top-level index with null breadcrumbs.
    /// </summary>
    public static implicit operator WorkflowOperationSequentialIndex(int value)
        => new(value);

    public bool Equals(WorkflowOperationSequentialIndex other)
    {
        if (PrimaryIndex != other.PrimaryIndex)
        {
            return false;
        }

        // Null breadcrumbs equal only null; an empty list does not equal null here, although both
        // display and hash alike.
        if (Breadcrumbs is null)
        {
            return other.Breadcrumbs is null;
        }

        if (other.Breadcrumbs is null)
        {
            return false;
        }

        return Breadcrumbs.SequenceEqual(other.Breadcrumbs);
    }

    public override bool Equals(object obj)
    {
        if (obj is WorkflowOperationSequentialIndex other)
        {
            return Equals(other);
        }

        return false;
    }

    public override int GetHashCode()
    {
        var hash = PrimaryIndex.GetHashCode();

        // Null and empty lists give the same hash, which stays consistent with Equals because
        // values that are not equal may still share a hash.
        if (Breadcrumbs?.Count > 0)
        {
            foreach (var crumb in Breadcrumbs)
            {
                hash = HashCode.Combine(hash, crumb);
            }
        }

        return hash;
    }

    public static bool operator ==(WorkflowOperationSequentialIndex left, WorkflowOperationSequentialIndex right)
        => left.Equals(right);

    public static bool operator !=(WorkflowOperationSequentialIndex left, WorkflowOperationSequentialIndex right)
        =>  !left.Equals(right);

    public void Deconstruct(out int PrimaryIndex, out IReadOnlyList<int> Breadcrumbs)
    {
        PrimaryIndex = this.PrimaryIndex;
        Breadcrumbs = this.Breadcrumbs;
    }
}
