using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.TransactionEngine.Messages;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using BlushingPenguin.JsonPath;
using System.Reflection;

namespace Dratavo.Connect.TransactionEngine.Transactions.MetaTransactions
{
	// Note: this class is thread safe and should be used accordingly (because it serves similar purpose for meta-transactions
	//       as the AlertProcessorDictionaryImpl to usual transactions where this class is widely accessed through its
	//       normal lifecycle - including Transaction processors of several devices and also removing internally by certain time
	//       as a part of zombies being handled or when all alerts for meta-transaction are already received).
	internal class MetaTransactionCollection
	{
		private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);

		private class PerDeviceInfo
		{
			public int ActiveTransactionsCount { get; set; }

			public Dictionary<string, MessageIdInfo> MessageIdToMessageInfo { get; } = new();
			public Dictionary<string, MetaTransactionInfo> ExclusiveAlertIdToInfo { get; } = new();
			public Dictionary<string, MetaTransactionInfo> OperationIdToInfo { get; } = new();
		}
		private class MessageIdInfo
		{
			public OperationIdEnum OperationIdSource { get; set; }
			public AlertBlockPathInfo? AlertIdJsonPathInfo { get; set; }
			public AlertBlockPathInfo? AlertDescriptionJsonPathInfo { get; set; }
		}

		/// <summary>
		/// NoRecursion: any method that already holds a lock must call only the *Internal helpers;
		/// taking the lock again throws.
		/// </summary>
		private ReaderWriterLockSlim locker = new(LockRecursionPolicy.NoRecursion);

		private Dictionary<uint, MetaTransactionInfo> activeTransactionsByRequestId;
		private Dictionary<string, PerDeviceInfo> deviceActiveTransactions;

		public MetaTransactionCollection()
		{
			activeTransactionsByRequestId = new();
			deviceActiveTransactions = new();
		}

		/// <returns>The method return false only if registration has failed (and some error has been written to the log before), otherwise it returns true.</returns>
		public bool TryRegisterMetaTransaction(MetaTransactionInfo info, out MetaTransactionInfo? zombieInfo)
		{
			locker.EnterWriteLock();
			zombieInfo = null;
			try
			{
				HashSet<string> exclusiveAlertIds = info.AlertBlocksCollection.ExclusiveAlertIds;

				// The check runs before anything is stored, so a rejected registration leaves no
				// partial state behind.
				if (GetInfoByAlertIds(info.DeviceId, exclusiveAlertIds) != null)
				{
					Log.Error("Meta-transaction (requestId:{InfoRequestId}): at least one alert id is already used by a different meta-transaction (alert IDs: {Join})", info.RequestId, string.Join(", ", exclusiveAlertIds));
					return false;
				}

				if (activeTransactionsByRequestId.ContainsKey(info.RequestId))
				{
					Log.Error("Meta-transaction (requestId:{InfoRequestId}): request id is already registered to wait", info.RequestId);
					return false;
				}

				// From here on, an early return false removes the request id entry and the raised
				// device count again; earlier message id entries may stay registered.
				activeTransactionsByRequestId[info.RequestId] = info;
				var perDeviceInfo = deviceActiveTransactions.GetOrAdd(info.DeviceId, _ => new());
				perDeviceInfo.ActiveTransactionsCount++;

				foreach (var alertBlock in info.AlertBlocksCollection.AlertBlocks)
				{
					MessageIdInfo messageIdInfo = new();
					OperationIdEnum operationIdSource = alertBlock.OperationIdSource;
					messageIdInfo.OperationIdSource = alertBlock.OperationIdSource;
					// A missing alert id path fails registration only for NotUsed blocks, because
					// only they find their transaction through the alert id; other blocks can use
					// the operation id or OperationResult.
					if ((alertBlock.JsonPaths?.TryGetValue(SemanticEngine.Parser.DataPointSemanticType.AlertId, out var alertIdPathInfo) != true || alertIdPathInfo == null) || string.IsNullOrEmpty(alertIdPathInfo.JsonPath))
					{
						if (operationIdSource == OperationIdEnum.NotUsed)
						{
							Log.Error($"Meta-transaction (requestId:{{InfoRequestId}}): there is no information about json path to alert id (action name = {{InfoActionName}})", info.RequestId, info.ActionName);
							TryRemoveByRequestIdInternal(info.RequestId, out _);
							return false;
						}
					}
					else
					{
						messageIdInfo.AlertIdJsonPathInfo = alertIdPathInfo;
					}

					if (alertBlock.JsonPaths?.TryGetValue(SemanticEngine.Parser.DataPointSemanticType.AlertDescription, out var alertDescriptionPathInfo) != true || alertDescriptionPathInfo == null || string.IsNullOrEmpty(alertDescriptionPathInfo.JsonPath))
					{

						if (operationIdSource == OperationIdEnum.NotUsed) // just a warning because in most cases there is no alert description json path
						{
							Log.Warning("Meta-transaction (requestId:{InfoRequestId}): there is no information about json path to alert description (action name = {InfoActionName})", info.RequestId, info.ActionName);
						}
					}
					else
					{
						messageIdInfo.AlertDescriptionJsonPathInfo = alertDescriptionPathInfo;
					}
					// Keyed by message id only, so a later block or transaction on the same device
					// with the same message id replaces this entry, including its json paths.
					perDeviceInfo.MessageIdToMessageInfo[alertBlock.ExpectedMessageId] = messageIdInfo;
				}

				foreach (var id in exclusiveAlertIds)
				{
					perDeviceInfo.ExclusiveAlertIdToInfo[id] = info;
				}

				string? operationId = info.OperationId;
				if (!string.IsNullOrEmpty(operationId))
				{
					// The collision is reported back as zombieInfo, and the new transaction then
					// takes the operation id over; the older one stays registered under its
					// request id.
					zombieInfo = CheckOperationIdCollision(info.RequestId, perDeviceInfo, operationId);
					perDeviceInfo.OperationIdToInfo[operationId] = info;
				}
				else if (info.OperationIdUsageFlag == OperationIdEnum.Expected)
				{
					Log.Error("Meta-transaction (requestId:{InfoRequestId} opId:{OperationId}): operation id is not specified, but it must be present)", info.RequestId, operationId ?? "");
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Meta-transaction (requestId:{InfoRequestId}): failed to register transaction ({InfoActionName})", info.RequestId, info.ActionName ?? "?");
				return false;
			}
			finally
			{
				locker.ExitWriteLock();
			}
			return true;
		}

		public bool TryGetAndRemoveByRequestId(uint requestId, string deviceId, string? responseOperationId, Func<MetaTransactionInfo, MetaTransactionInfo?, bool> getAndRemoveHandler)
		{
			// Lets a missing operation id compare and be stored as "" instead of null.
			responseOperationId ??= ""; // Note: getting alert message without operationId is the expected flow and no errors should be reported
			locker.EnterWriteLock();
			try
			{
				if (activeTransactionsByRequestId.TryGetValue(requestId, out var transactionInfo))
				{
					MetaTransactionInfo? zombieInfo = null;
					bool updateNameCache = false;
					switch (transactionInfo.OperationIdUsageFlag)
					{
						case OperationIdEnum.NotUsed:
							break;
						case OperationIdEnum.Expected:
							// checking that we are setting proper operation
							bool deviceIdFound = deviceActiveTransactions.TryGetValue(deviceId, out var perDeviceInfo);
							if (!deviceIdFound)
							{
								Log.Error("Meta-transaction (requestId:{RequestId} opId:{ValueOperationId}): unknown device id ({DeviceId})", requestId, transactionInfo.OperationId ?? "", deviceId);
							}
							// Under Expected, the device's response decides the operation id: the
							// old key is dropped and the response value is stored under the name
							// cache below.
							if (responseOperationId != transactionInfo.OperationId)
							{
								Log.Warning("Meta-transaction (requestId:{RequestId} opId:{ValueOperationId}): operation id is overridden to {ResponseOperationId} by the response from device {DeviceId}", requestId, transactionInfo.OperationId ?? "", responseOperationId, deviceId);
								if (deviceIdFound && transactionInfo.OperationId != null)
								{
								    perDeviceInfo.OperationIdToInfo.Remove(transactionInfo.OperationId);
								}
								updateNameCache = true; // Even if operation id is not in use on the server side, it could be in use on the agent side and we must support it.
							}
							else if (deviceIdFound && !perDeviceInfo.OperationIdToInfo.ContainsKey(responseOperationId))
							{
								Log.Error("Meta-transaction (requestId:{RequestId} opId:{ValueOperationId}): unknown operation id ({ResponseOperationId}) inside the response from device {DeviceId}", requestId, transactionInfo.OperationId ?? "", responseOperationId, deviceId);
							}
							break;
						case OperationIdEnum.ExpectedIfSent:
							if (string.IsNullOrEmpty(responseOperationId))
							{
								Log.Error("Meta-transaction (requestId:{RequestId} opId:): operation id is not provided inside the response from device {DeviceId} but it is expected", requestId, deviceId);
							}
							else // use whatever operation id is provided inside the response as valid
							{
								updateNameCache = true;
							}
							break;
					}

					if (updateNameCache)
					{
						// Updated before the cache lookup, so TryRemoveByRequestIdInternal later
						// removes the new key even if the device entry is gone.
						transactionInfo.OperationId = responseOperationId;
						// We expect here that if the cache for old name is not found, we do not add the new name (it is safe to keep it like that,
						// we want to check if we have the new name to have the opid-s synchronized)
						if (deviceActiveTransactions.TryGetValue(deviceId, out var perDeviceInfo))
						{
							zombieInfo = CheckOperationIdCollision(transactionInfo.RequestId, perDeviceInfo, responseOperationId);
							perDeviceInfo.OperationIdToInfo[responseOperationId] = transactionInfo;
						}
					}

					// The handler runs inside the write lock and decides whether the transaction
					// is finished; it must not call back into this collection. True is returned
					// even when the request id is unknown or an error occurs.
					if (getAndRemoveHandler(transactionInfo, zombieInfo))
					{
						TryRemoveByRequestIdInternal(transactionInfo.RequestId, out var info);
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Meta-transaction (requestId:{RequestId} opId:{ResponseOperationId}): failed to find transaction (and remove it) by requestId for device {DeviceId}", requestId, responseOperationId, deviceId);
			}
			finally
			{
				locker.ExitWriteLock();
			}
			return true;
		}

		public bool TryRemoveByRequestId(uint requestId, out MetaTransactionInfo? info)
		{
			locker.EnterWriteLock();
			try
			{
				return TryRemoveByRequestIdInternal(requestId, out info);
			}
			catch (Exception e)
			{
				Log.Error(e, "Meta-transaction (requestId:{RequestId}): Failed to find transaction by requestId", requestId);
				info = null;
				return false;
			}
			finally
			{
				locker.ExitWriteLock();
			}
		}

		/// <summary>
		/// Between the read and write locks the transaction may be removed by another thread; the
		/// ContainsKey check in the write section skips the handler in that case.
		/// </summary>
		public void TryUpdateAndRemoveByPaMessage(BasePAMessage msg, Func<string, MetaTransactionInfo, string?, bool> updateAndRemoveHandler)
		{
			// Note: this method contains 2 different lock scopes
			//       1. The first is used at the beginning of the method for selecting proper runningTransactionInfo that comes from the message
			//       2. Then pass the transactionInfo and other information to the updateAndRemoveHandler while having write lock again to comply with the interface agreement that the dictionary keeps locked all the time of the execution

			MetaTransactionInfo transactionInfo;
			string? alertId;

			// Take read lock to select proper cache-s and read first operation related data. This allows less area with the write lock below).
			string? alertDescription = null;
			locker.EnterReadLock();
			try
			{
				// Note: if it is the first message for the device we especially expect the method to behave silently without any additional error messages in the log
				if (!deviceActiveTransactions.TryGetValue(msg.DeviceId, out var perDeviceInfo))
				{
					return;
				}

				// Note: if it is the first message for the device we especially expect the method to behave silently without any additional error messages in the log
				if (!perDeviceInfo.MessageIdToMessageInfo.TryGetValue(msg.MessageId, out var messageIdInfo))
				{
					return;
				}

				if (messageIdInfo.OperationIdSource != OperationIdEnum.NotUsed)
				{
					if (string.IsNullOrWhiteSpace(msg.OperationId))
					{
						// Note: this way we make it clear for devices that also handles OperationIdEnum.NotUsed case, that they belong to another cached info, and to add a hint in case if a mess with operationIds is going on.
						Log.Debug("Meta-transaction (requestId:{MsgRequestId} opid:<none>): alert {MsgMessageId} for device {MsgDeviceId} does not contain an operation ID; the alert will not affect any ongoing meta-transactions", msg.RequestId, msg.MessageId, msg.DeviceId);
						return;
					}

					if (!perDeviceInfo.OperationIdToInfo.TryGetValue(msg.OperationId, out transactionInfo!))
					{
						Log.Debug("Meta-transaction (requestId:{MsgRequestId} opid:{MsgOperationId}): unrecognized alert ({MsgMessageId}) for device {MsgDeviceId})", msg.RequestId, msg.OperationId, msg.MessageId, msg.DeviceId);
						return;
					}

					// OperationResult takes precedence over the json path as the alert id when a
					// message carries an operation id.
					alertId = msg.OperationResult;
					if (string.IsNullOrWhiteSpace(alertId))
					{
						alertId = GetValueByJsonPath(msg, messageIdInfo.AlertIdJsonPathInfo?.JsonPath);
					}
				}
				else
				{
					// Safe to dereference only because registration fails for NotUsed blocks
					// without an alert id path.
					alertId = GetValueByJsonPath(msg, messageIdInfo.AlertIdJsonPathInfo!.JsonPath);
					if (string.IsNullOrEmpty(alertId) || !perDeviceInfo.ExclusiveAlertIdToInfo.TryGetValue(alertId, out transactionInfo!))
					{
						Log.Debug("Meta-transaction (requestId:{MsgRequestId} opid:{MsgOperationId}): unrecognized alert ({MsgMessageId}, alertId: {AlertId}) for device {MsgDeviceId})", msg.RequestId, msg.OperationId, msg.MessageId, alertId ?? "", msg.DeviceId);
						return;
					}
				}

				if(messageIdInfo.AlertDescriptionJsonPathInfo != null)
				{
					alertDescription = GetValueByJsonPath(msg, messageIdInfo.AlertDescriptionJsonPathInfo.JsonPath);
				}

				// A non-blank ErrorId replaces any description read from the json path.
				if(!string.IsNullOrWhiteSpace(msg.ErrorId))
				{
					alertDescription = msg.ErrorId;
				}
			}
			finally
			{
				locker.ExitReadLock();
			}

			locker.EnterWriteLock();
			try
			{
				if (activeTransactionsByRequestId.ContainsKey(transactionInfo.RequestId))
				{
					if (updateAndRemoveHandler(alertId, transactionInfo, alertDescription))
					{
						TryRemoveByRequestIdInternal(transactionInfo.RequestId, out var info);
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Meta-transaction (requestId:{MsgRequestId}): failed to process an alert message ({MsgMessageId}, {MsgDeviceId})", msg?.RequestId ?? 0U, msg.MessageId ?? "?", msg.DeviceId ?? "?");
			}
			finally
			{
				locker.ExitWriteLock();
			}
		}

		private MetaTransactionInfo? GetInfoByAlertIds(string deviceId, IEnumerable<string> alertIds)
		{
			if (deviceActiveTransactions.TryGetValue(deviceId, out var perDeviceInfo))
			{
				foreach (var alertId in alertIds)
				{
					if (perDeviceInfo.ExclusiveAlertIdToInfo.TryGetValue(alertId, out var transactionInfo))
					{
						return transactionInfo;
					}
				}
			}
			return null;
		}

		private bool TryRemoveByRequestIdInternal(uint requestId, out MetaTransactionInfo? transactionInfo)
		{
			if (activeTransactionsByRequestId.Remove(requestId, out transactionInfo))
			{
				var deviceId = transactionInfo!.Info.DeviceId;
				if (deviceActiveTransactions.TryGetValue(deviceId, out var perDeviceInfo))
				{
					perDeviceInfo.ActiveTransactionsCount--;
					// When the device's last transaction goes, the whole per-device entry is
					// dropped, which also clears message id entries. Otherwise message id entries
					// are left for other transactions.
					if (perDeviceInfo.ActiveTransactionsCount <= 0)
					{
						deviceActiveTransactions.Remove(deviceId);
					}
					else
					{
						foreach (var alertId in transactionInfo.AlertBlocksCollection.ExclusiveAlertIds)
						{
							perDeviceInfo.ExclusiveAlertIdToInfo.Remove(alertId);
						}
						if (!string.IsNullOrWhiteSpace(transactionInfo.OperationId)
							&& perDeviceInfo.OperationIdToInfo.TryGetValue(transactionInfo.OperationId, out var mappedInfo)
							&& ReferenceEquals(mappedInfo, transactionInfo))
						{
							perDeviceInfo.OperationIdToInfo.Remove(transactionInfo.OperationId);
						}
					}
				}
				else
				{
					Log.Warning("Meta-transaction (requestId:{RequestId}): failed to remove meta-transaction information by request id {U}, there is no such element", requestId, requestId);
				}
				return true;
			}
			return false;
		}
		
		private string GetValueByJsonPath(BasePAMessage msg, string? jsonPath)
		{
			if (string.IsNullOrEmpty(jsonPath) || msg == null) { return string.Empty; }

			try
			{
				// Any json path or conversion failure, or a missing token, gives an empty string,
				// which callers treat as no alert id.
				return msg.Data?.SelectToken(jsonPath)?.GetValue<string>() ?? string.Empty;
			}
			catch
			{
				Log.Error("Meta-transaction: failed to check the json path {JsonPath} for the message {MsgMessageId}", jsonPath, msg.MessageId);
				return string.Empty;
			}
		}

		private MetaTransactionInfo? CheckOperationIdCollision(uint requestId, PerDeviceInfo perDeviceInfo, string operationId)
		{
			if (perDeviceInfo.OperationIdToInfo.TryGetValue(operationId, out var zombieInfo))
			{
				Log.Error("Meta-transaction (requestId:{RequestId} opId:{OperationId}): operation id is already specified for (requestId:{ZombieInfoRequestId} deviceId: {ZombieInfoDeviceId})", requestId, operationId ?? "", zombieInfo.RequestId, zombieInfo.DeviceId);
			}
			return zombieInfo;
		}
	}
}
