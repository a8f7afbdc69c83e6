/*
 * Identifies an operation's position in a nested workflow. PrimaryIndex is its place among
 * siblings, and Breadcrumbs holds the indexes of the enclosing levels, outermost first. AddChild
 * descends one level, ToDisplayString renders the path one-based for the debugger, and equality
 * compares the whole path by value.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

[System.Diagnostics.DebuggerDisplay("{ToDisplayString()}")]
public readonly struct WorkflowOperationSequentialIndex : IEquatable<WorkflowOperationSequentialIndex>
{
    public WorkflowOperationSequentialIndex(int primaryIndex, IReadOnlyList<int>? breadcrumbs = null)
    {
        PrimaryIndex = primaryIndex;
        Breadcrumbs = breadcrumbs;
    }

    public int PrimaryIndex { get; init; }

    public IReadOnlyList<int>? Breadcrumbs { get; init; }

    public string ToDisplayString()
    {
        // A null Breadcrumbs makes the comparison false, so both null and empty fall through to
        // the plain index.
        if (Breadcrumbs?.Count > 0)
        {
            var result = new System.Text.StringBuilder();
            foreach (var breadcrumb in Breadcrumbs)
            {
                // Indexes are shown one-based: Breadcrumbs [0, 2] with PrimaryIndex 1 gives
                // "1/3/2".
                result.Append(breadcrumb + 1);
                result.Append('/');
            }

            result.Append(PrimaryIndex + 1);
            return result.ToString();
        }

        return (PrimaryIndex + 1).ToString();
    }

    public WorkflowOperationSequentialIndex AddChild(int index)
    {
        // The current PrimaryIndex becomes the last breadcrumb. For example, (1, [0]).AddChild(4)
        // yields (4, [0, 1]).
        return Breadcrumbs == null
            ? new WorkflowOperationSequentialIndex(index, [PrimaryIndex])
            : new WorkflowOperationSequentialIndex(index, [..Breadcrumbs, PrimaryIndex]);
    }

    /// <summary>
    /// Lets a plain int stand for a top-level index with no breadcrumbs.
    /// </summary>
    public static implicit operator WorkflowOperationSequentialIndex(int value)
    {
        return new WorkflowOperationSequentialIndex(value);
    }

    public bool Equals(WorkflowOperationSequentialIndex other)
    {
        if (PrimaryIndex != other.PrimaryIndex)
            return false;

        // Null and an empty list count as different here, even though they display the same.
        if (Breadcrumbs == null)
            return other.Breadcrumbs == null;

        if (other.Breadcrumbs == null)
            return false;

        return Breadcrumbs.SequenceEqual(other.Breadcrumbs);
    }

    public override bool Equals(object? obj)
    {
        return obj is WorkflowOperationSequentialIndex other && Equals(other);
    }

    public override int GetHashCode()
    {
        var hash = PrimaryIndex.GetHashCode();
        // Null and empty Breadcrumbs hash alike, which is allowed because hash equality need not
        // imply Equals.
        if (Breadcrumbs?.Count > 0)
            foreach (var breadcrumb in Breadcrumbs)
                hash = System.HashCode.Combine(hash, breadcrumb);

        return hash;
    }

    public static bool operator ==(WorkflowOperationSequentialIndex left, WorkflowOperationSequentialIndex right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(WorkflowOperationSequentialIndex left, WorkflowOperationSequentialIndex right)
    {
        return !left.Equals(right);
    }

    public void Deconstruct(out int PrimaryIndex, out IReadOnlyList<int>? Breadcrumbs)
    {
        PrimaryIndex = this.PrimaryIndex;
        Breadcrumbs = this.Breadcrumbs;
    }
}
