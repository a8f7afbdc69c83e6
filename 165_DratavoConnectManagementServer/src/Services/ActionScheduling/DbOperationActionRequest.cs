/*
 * Wraps a database job as a fire-and-forget scheduler request whose work is a caller-supplied
 * async delegate. ProcessAsync hands the request itself to that delegate and does nothing when it
 * is null. The priority can be replaced after construction, and detaching part of the request
 * throws NotSupportedException.
 */
using Dratavo.Connect.Common.ProcessingPriorities;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public class DbOperationActionRequest : ActionRequestBase
{
	#region Public override fields

	public override string Title { get; }

	public override RequestTypeIds RequestTypeId { get; }

	public override bool FireAndForget => true;

	public override Priorities? Priority => priority;

	#endregion

	#region Protected override fields

	protected override IEnumerable<int> AssociatedIds => associatedIds;

	#endregion

	#region Private fields

	private Func<DbOperationActionRequest, Task> handler;

	private Priorities priority;

	private IEnumerable<int> associatedIds;
	#endregion

	#region Constructors

	public DbOperationActionRequest(string title, RequestTypeIds requestTypeId, Priorities priority, Func<DbOperationActionRequest, Task> handler)
		: base(null)
	{
		Title = title;
		RequestTypeId = requestTypeId;
		this.handler = handler;
		this.priority = priority;
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Replaces the priority given to the constructor; Priority reads this field on every access,
	/// so the new value is seen at once.
	/// </summary>
	public override void OverridePriority(Priorities priority)
	{
		this.priority = priority;
	}

	public override ActionRequestBase Detach(int idsNumberToDetach)
	{
		throw new NotSupportedException();
	}

	#endregion

	public async Task ProcessAsync()
	{
		// A null handler makes processing a no-op that completes immediately.
		if (handler != null)
		{
			await handler.Invoke(this);
		}
	}
}
