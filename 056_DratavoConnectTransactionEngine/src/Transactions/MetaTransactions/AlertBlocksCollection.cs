using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Serilog;
using System.Linq;

// Note: because AlertBlocks transaction property list is not supporting inheritors class types, we wrap the AlertBlock with
// AlertBlockWrapper, so we could add additional properties that we need for processing
namespace Dratavo.Connect.TransactionEngine.Transactions.MetaTransactions
{
	using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
	using Transaction = Dratavo.Connect.ProtocolDefinitions.Parser.Transaction;

	// Note: it is not thread safe, use its own lock for concurrent access
	internal class AlertBlocksCollection
	{
		private readonly List<AlertBlockWrapper> alertBlocks;
		public IReadOnlyCollection<AlertBlockWrapper> AlertBlocks => alertBlocks.AsReadOnly();
		/// <summary>
		/// Lazy query over the live list, so each enumeration reflects the current Processed flags;
		/// changing a flag while enumerating it does not throw, because the list itself is
		/// unchanged.
		/// </summary>
		public IEnumerable<AlertBlockWrapper> NotProcessedAlertBlocks => alertBlocks.Where(x => !x.Processed);

		/// <summary>
		/// Holds only the alert ids of blocks with OperationIdSource NotUsed; such alerts carry no
		/// operation id, so their ids alone must point to one meta-transaction per device.
		/// </summary>
		public HashSet<string> ExclusiveAlertIds { get; }

		// Note: with respect to the meta-transaction logic this field also means checking all alerts (instead of waiting for all alert blocks, waiting for all alerts).
		//       If some of the alert blocks are not processed it means that we've received no alert from the device, because if we'd receive at least
		//       one alert from alert blocks the processing would stop immediately due to configuration (AnyFailedAlert of TransactionProcessing option, which is hard-coded to yes).
		//       So each not processed block corresponds to no-alert received from the device.
		public bool AllAlertsReceived => alertBlocks.All(x => x.Processed);

		public bool AnyFailed { get; private set; }
		public OperationIdEnum OperationIdUsageFlag { get; }

		/// <summary>
		/// Keeps only the alert blocks that apply to this action. Block indexes used elsewhere
		/// refer to this filtered list, not to transaction.AlertBlocks.
		/// </summary>
		public AlertBlocksCollection(Action action, Transaction transaction)
		{
			alertBlocks = new();

			// An input counts as in use only when its value list exists and has at least one
			// entry; a present but empty list does not satisfy a block's required input path.
			List<string> actionOptionsInUse = action.Inputs.Where(x => x.Value?.Values?.Value != null && x.Value?.Values?.Value.Count > 0).Select(x => x.Key).ToList();
			foreach (var alertBlock in transaction.AlertBlocks)
			{
				// Note: we take an AlertBlock into account if it requires certain options and at least one of them is used in the action, or it does not have such a requirement at all
				if (string.IsNullOrEmpty(alertBlock.requiredInputPath) || alertBlock.DoesTransactionContainRequiredInputPath(actionOptionsInUse, transaction))
				{
					alertBlocks.Add(new(alertBlock));
				}
			}

			// Capacity hint only: duplicate ids across blocks make the set smaller than this sum,
			// for example 2 blocks with 3+1 and 2+0 ids give 6.
			int estimatedSize = alertBlocks.Sum(x => x.OperationIdSource == OperationIdEnum.NotUsed ? x.SuccessAlertIds.Count + x.FailureAlertIds.Count : 0);
			ExclusiveAlertIds = new(estimatedSize);
			foreach (var x in alertBlocks.Where(x => x.OperationIdSource == OperationIdEnum.NotUsed))
			{
				ExclusiveAlertIds.UnionWith(x.SuccessAlertIds);
				ExclusiveAlertIds.UnionWith(x.FailureAlertIds);
			}
			OperationIdUsageFlag = MetaTransactionHelper.GetOperationIdUsageFlag(transaction);
		}

		/// <summary>
		/// Same filter as the constructor but stops at the first match, so callers can check for
		/// applicable blocks without building a collection. Both copies must stay in step.
		/// </summary>
		public static bool ActiveAlertBlocksExists(Action action, Transaction transaction)
		{
			List<string> actionOptionsInUse = action.Inputs.Where(x => x.Value?.Values?.Value != null && x.Value?.Values?.Value.Count > 0).Select(x => x.Key).ToList();
			foreach (var alertBlock in transaction.AlertBlocks)
			{
				// Note: we take an AlertBlock into account if it requires certain options and at least one of them is used in the action, or it does not have such a requirement at all
				if (string.IsNullOrEmpty(alertBlock.requiredInputPath) || alertBlock.DoesTransactionContainRequiredInputPath(actionOptionsInUse, transaction))
				{
					return true;
				}
			}
			return false;
		}

		public List<AlertBlocksTimeoutsInfo> GetTimeoutPerNotProcessedAlertBlock(int defaultValueMs)
		{
			List<AlertBlocksTimeoutsInfo> result = new List<AlertBlocksTimeoutsInfo>();

			for (int i = 0; i < alertBlocks.Count; i++)
			{
				var alertBlock = alertBlocks[i];
				if (!alertBlock.Processed)
				{
					// Timeout is read as whole seconds, for example "15" gives 15000 ms. Null,
					// empty or non-numeric text falls back to defaultValueMs and is flagged
					// Default.
					if (int.TryParse(alertBlock.Timeout, out int value))
					{
						// The index is cast to byte, so it only round-trips correctly for up to
						// 256 blocks.
						result.Add(new AlertBlocksTimeoutsInfo() { AlertBlockIndex = (byte)i, TimeoutMs = 1000 * value, Default = false });
					}
					else
					{
						result.Add(new AlertBlocksTimeoutsInfo() { AlertBlockIndex = (byte)i, TimeoutMs = defaultValueMs, Default = true });
					}
				}
			}
			return result;
		}

		public List<int> GeIndexesOfNotProcessedAlertBlocks()
		{
			List<int> result = new List<int>();
			for (int i = 0; i < alertBlocks.Count; i++)
			{
				if(!alertBlocks[i].Processed)
				{
					result.Add(i);
				}
			}
			return result;
		}
		/// <summary>
		/// Marks at most one block per alert: the first unprocessed block, in list order, whose
		/// success or failure ids contain alertId. An alert id that matches no unprocessed block
		/// leaves Processed false and AlertBlockIndex at 0.
		/// </summary>
		public AlertBlocksUpdateInfo ProcessIncomingAlertId(string alertId)
		{
			AlertBlocksUpdateInfo result = new AlertBlocksUpdateInfo() { TotalAlertBlocks = alertBlocks.Count };
			for (int i = 0; i < alertBlocks.Count; i++)
			{
				AlertBlockWrapper alertBlock = alertBlocks[i];
				if (!alertBlock.Processed)
				{
					// Success ids are checked before failure ids, so an id listed in both cases of
					// one block counts as success.
					if (alertBlock.SuccessAlertIds.Contains(alertId))
					{
						result.Processed = true;
						result.AlertBlockIndex = i;
						alertBlock.Processed = true;
						break;
					}
					else if (alertBlock.FailureAlertIds.Contains(alertId))
					{
						//Note : we set this flag to be able to support TransactionProcessing = 2000 (All failed alert)
						AnyFailed = true;
						result.Processed = true;
						result.AlertBlockIndex = i;
						alertBlock.Processed= true;
						break;
					}
				}
			}
			// Counts every processed block, including those closed by a failure alert or by
			// MarkAllAsProcessed, not only successful ones.
			result.SuccessfulAlertBlocks = alertBlocks.Count(x => x.Processed);
			return result;
		}
		public void MarkAllAsProcessed()
		{
			foreach (var alertBlock in alertBlocks)
			{
				alertBlock.Processed = true;
			}
		}
		public string AlertMessageIdByAlertBlockIndex(int alertBlockIndex)
		{
			// The range check turns a stale or foreign index into an explicit error with the index
			// in the message.
			if (alertBlockIndex < 0 || alertBlockIndex >= alertBlocks.Count)
			{
				throw new Exception($"Alert block index ({alertBlockIndex}) is outside of the range");
			}
			return alertBlocks[alertBlockIndex].ExpectedMessageId;
		}
	}
	// Value type used only for handling timeouts per alert blocks
	internal struct AlertBlocksTimeoutsInfo
	{
		public byte AlertBlockIndex { get; set; }
		public int TimeoutMs { get; set; }
		public bool Default { get; set; }
	}

	// Value type used to return results of the AlertBlocksCollection.ProcessIncomingAlertId method
	internal struct AlertBlocksUpdateInfo
	{
		public bool Processed { get; set; }
		public int AlertBlockIndex { get; set; }
		public int TotalAlertBlocks { get; set; }
		public int SuccessfulAlertBlocks { get; set; }
	}

	internal class AlertBlockWrapper
	{
		private AlertBlock alertBlock;
		public string RelatedInputId { get; }
		public string TimeoutAlertId { get => alertBlock.timeoutAlertId; }
		public string? Timeout { get => alertBlock.timeout; }
		public OperationIdEnum OperationIdSource { get => alertBlock.operationIdSource; }
		public Dictionary<Dratavo.Connect.SemanticEngine.Parser.DataPointSemanticType, AlertBlockPathInfo?>? JsonPaths { get => alertBlock?.JsonPaths; }
		public string ExpectedMessageId { get => alertBlock.MessageId; }
		/// <summary>
		/// Returns a new empty list when the case is absent, so additions to that result are not
		/// kept in the block.
		/// </summary>
		public List<string> SuccessAlertIds { get => alertBlock.SuccessCase?.Enumeration?.Value ?? new List<string>(); }
		public List<string> FailureAlertIds { get => alertBlock.FailureCase?.Enumeration?.Value ?? new List<string>(); }
		public bool Processed { get; set; }
		public AlertBlockWrapper(AlertBlock alertBlock)
		{
			this.alertBlock = alertBlock;
		}
	}

	// Note: not thread safe class
	internal class AlertProcessingResult
	{
		public AlertProcessingStatus Status { get; set; }
		public TransactionOverrides TransactionOverrides { get; set; } = new();

		/// <summary>
		/// Only success clears ErrorCode and PartialSuccess; on failure the existing values stay as
		/// they were set.
		/// </summary>
		public void SetOverridesStatus(bool success)
		{
			TransactionOverrides.Success = success;
			if (success)
			{
				TransactionOverrides.ErrorCode = 0;
				TransactionOverrides.PartialSuccess = false;
			}
		}
	}
}
