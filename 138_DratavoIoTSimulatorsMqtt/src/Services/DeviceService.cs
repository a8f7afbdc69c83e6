/*
 * Owns the running device simulators. InitializeSimulatorsAsync creates them through a factory,
 * indexes them by id, starts each one, and launches a background loop that reconnects devices in
 * batches with exponential back-off. The other public methods either look a device up by id or
 * loop over all devices and forward the request. Action timeout and failure modes are written into
 * the shared SimulatorSettingsHelper instance, not into devices. InitializeSimulatorsAsync must
 * run first, because the dictionary and settings are unset until it does.
 */
using Serilog;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Simulators.Common;
using Dratavo.IoT.Simulators.Mqtt.Config;
using System.Reflection;
using System.Timers;

namespace Dratavo.IoT.Simulators.Mqtt.Services
{
    internal class DeviceService : IDeviceService
	{
		/// <summary>
		/// Created with one permit, so the first reconnect pass runs at once. The same instance is
		/// handed to the factory, so releases can also come from outside this class.
		/// </summary>
		SemaphoreSlim reconnectLock;
		/// <summary>
		/// Keyed by each simulator's GetIId. ToDictionary throws on a duplicate id, which aborts
		/// initialization.
		/// </summary>
		Dictionary<string, ISimulator> simulators;
		AppSettings appSettings;
		SimulatorAlertsHandler simulatorAlertsHandler;
		private bool keepReconnecting = true;
		SimulatorSettingsHelper simulatorSettingsHelper = SimulatorSettingsHelper.GetInstance();
		public async Task<bool> InitializeSimulatorsAsync(AppSettings appSettings)
		{
			this.appSettings = appSettings;
			SimulatorFactory factory = new SimulatorFactory();
			reconnectLock = new SemaphoreSlim(1);

			// Alerts run only when the period is non-negative and realistic mode is on; a period
			// of 0 still qualifies.
			if (appSettings.SoftwarErrorAlertsPeriod >= 0 && appSettings.RealisticAlertConfig.RealisticAlertMode)
			{
				simulatorAlertsHandler = SimulatorAlertsHandler.Instance;
				simulatorAlertsHandler.init(appSettings.SoftwarErrorAlertsPeriod, appSettings.RealisticAlertConfig.RandomDevicePercentage);
				simulatorAlertsHandler.alertsTimer.Elapsed += new ElapsedEventHandler(RandomizerTimerElapsed);
			}

			List<ISimulator> devices = await factory.CreateSimulatorsAsync(appSettings, reconnectLock).ConfigureAwait(false);
			simulators = devices.ToDictionary(x => x.GetIId(), x => x);

			// A device that fails to start is only logged; the reconnect loop started below
			// retries it.
			foreach (var device in devices)
			{
				if (!await device.StartAsync().ConfigureAwait(false))
				{
					Logger.Error("Failed to start simulator " + device.GetIId());
				}
			}

			// Not awaited. The loop runs until keepReconnecting is cleared, so initialization
			// returns true without waiting for any connection.
			Task.Run(async () =>
			{
				await ConnectDevicesAsync().ConfigureAwait(false);
			});
			return true;
		}

		public async Task<List<string>> GetAllDeviceIds()
		{
			List<string> deviceIds = new List<string>();
			foreach (KeyValuePair<string, ISimulator> kvp in simulators)
			{
				deviceIds.Add(((ISimulator)kvp.Value).GetIId());
			}
			return deviceIds;
		}

		internal async void RandomizerTimerElapsed(object sender, ElapsedEventArgs e)
		{
			await simulatorAlertsHandler.SendRandomAlertsForMqttAsync(simulators);

		}
		public bool SetDeviceIpAddress(string deviceId, string ipAddress)
		{ 
			// An unknown id throws a plain Exception, which TestController turns into a 400
			// carrying this message.
			if (!simulators.TryGetValue(deviceId, out ISimulator? device))
			{
				throw new Exception($"Could not find device with id {deviceId}");
			}
			return device.SetIpAddress(ipAddress);
		}
		
		public async Task<bool> SetDeviceConnectedAsync(string deviceId)
		{
			if (!simulators.TryGetValue(deviceId, out ISimulator? device))
			{
				throw new Exception($"Could not find device with id {deviceId}");
			}

			return await device.Connect().ConfigureAwait(false);
		}

		public async Task<bool> SetDeviceDisconnectedAsync(string deviceId)
		{
			if (!simulators.TryGetValue(deviceId, out ISimulator? device))
			{
				throw new Exception($"Could not find device with id {deviceId}");
			}

			return await device.Disconnect().ConfigureAwait(false);
		}

		public void SetActionTimeOut(string messageIds) 
		{
			// Turning timeout on also turns failure off and empties the id list. Each call
			// therefore replaces the previous configuration instead of adding to it.
			simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionTimeOutSimulationEnabled = true;
			simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionFailureSimulationEnabled = false;
			simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.Clear();

			if (messageIds.IsNullOrEmpty())
			{
				Logger.Information("Activating Action timeout mode for simulator for all actions");
				return;
			}
		   
			SetActionIdsToFail(messageIds);
		}
		public void SetActionFailure(string messageIds, bool shouldFailureSendAlert) 
		{
			simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionFailureSimulationEnabled = true;
			simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ShouldMetaTransactionSendAlert = shouldFailureSendAlert;
			simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ActionTimeOutSimulationEnabled = false;
			simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.Clear();

			if (messageIds.IsNullOrEmpty())
			{
				Logger.Information("Activating Action failure mode for simulator for all actions");
				return;
			}

			SetActionIdsToFail(messageIds); 
		}

		private void SetActionIdsToFail(string messageIds)
		{
			// Splits on commas, trims each entry, drops blanks and removes duplicates. Example:
			// "a, b,,a " gives {a, b}, while "," gives an empty set.
			var failMessageIds = new HashSet<string>(
			   messageIds.Split(',')
				   .Select(id => id.Trim())
				   .Where(id => !string.IsNullOrEmpty(id))
		   );

			Logger.Information($"Activating Action failure mode for messageIds: {string.Join(", ", failMessageIds)}");
			simulatorSettingsHelper.ErrorSimulationOptions.ActionFailureConfig.ListOfActionsToFail.UnionWith(failMessageIds);
		}

		/// <summary>
		/// Repeats connection passes while keepReconnecting holds. A pass starts only once the lock
		/// can be taken, so an idle loop waits for a release from elsewhere. A pass with every
		/// device connected leaves the lock held, draining it if needed, so the next pass waits. A
		/// pass with some devices still down releases it to run again at once. The loop stops when
		/// keepReconnecting is cleared.
		/// </summary>
		private async Task ConnectDevicesAsync()
		{
			while (keepReconnecting)
			{
				await reconnectLock.WaitAsync();
				Logger.Information("Attempting to connect disconnected devices");

				var devices = simulators.Values;
				// Batch size is ProcessorCount times ParallelMultiplier; for example, 8 × 2 lets
				// 16 devices connect together. Batches run one after another, and a product below
				// 1 makes Chunk throw.
				foreach (ISimulator[]? group in devices.Chunk(Environment.ProcessorCount * appSettings.ParallelMultiplier))
				{
					await Task.WhenAll(group.Select(ConnectAndSubscribeAsync)).ConfigureAwait(false);
				}

				// Despite its name, this counts connected devices, and the check below compares it
				// with the total.
				var remainingDevices = devices.Count(d => d.IsConnected());
				if (!keepReconnecting)
				{
					break;
				}

				if (remainingDevices < simulators.Values.Count)
				{
					// Releasing only when no permit is free keeps the count at 1. A release from
					// elsewhere during the pass therefore does not stack up extra passes.
					if (reconnectLock.CurrentCount == 0)
					{
						reconnectLock.Release();
					}
				}
				else
				{
					while (reconnectLock.CurrentCount > 0)
					{
						await reconnectLock.WaitAsync().ConfigureAwait(false);
					}
				}
			}
		}

		private async Task ConnectAndSubscribeAsync(ISimulator device)
		{
			// Runs MaxAttempts passes with no early exit. Once the device is connected, later
			// passes skip the start call, and zero attempts means no connection is tried.
			for (var i = 0; i < appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts; i++)
			{
				// The delay grows per attempt. With InitialRetryDelay 1000 and base 2, attempts 1
				// to 3 wait 1000, 2000 and 4000 ms. Math.Pow is cast to int before multiplying.
				var delay = appSettings.MqttSettings.MqttBrokerConnectionRetry.InitialRetryDelay * (int)Math.Pow(appSettings.MqttSettings.MqttBrokerConnectionRetry.RetryExponentialBase, i);
				// Waits in steps of the current delay while the device is disconnecting; this
				// waiting does not use up an attempt.
				while (device.IsDisconnecting())
				{
					Logger.Warning($"Device {device.GetIId()} is disconnected (attempt {i + 1}/{appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts}). {(i == appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts - 1 ? string.Empty : $"Retry in {delay}ms")}");
					await Task.Delay(delay).ConfigureAwait(false);
				}

				if (!device.IsConnected())
				{
                    if (!await device.StartAsync().ConfigureAwait(false))
                    {
                        Logger.Warning($"Fail to connect device {device.GetIId()} to broker (attempt {i + 1}/{appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts}). {(i == appSettings.MqttSettings.MqttBrokerConnectionRetry.MaxAttempts - 1 ? string.Empty : $"Retry in {delay}ms")}");
						await Task.Delay(delay).ConfigureAwait(false);
					}
				}
			}
		}

		public void ToggleFail()
		{
			// Broadcast to every simulator in dictionary order. The service keeps no failure flag
			// of its own.
			foreach (KeyValuePair<string, ISimulator> device in simulators)
			{
				device.Value.ToggleFail();
			}
		}

		public void SetDelay(int delay)
		{
			foreach (KeyValuePair<string, ISimulator> device in simulators)
			{
				device.Value.SetDelay(delay);
			}
		}

		/// <summary>
		/// Static Serilog logger with this class as its source context, shared by the background
		/// loop and all methods.
		/// </summary>
		private static readonly ILogger Logger = global::Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
