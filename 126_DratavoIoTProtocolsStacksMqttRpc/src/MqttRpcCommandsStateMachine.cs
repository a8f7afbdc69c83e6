using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc;

/// <summary>
/// Drives one multi-step device job through a fixed transition table, restarting a one-shot
/// expiration timer on every step so a job with no next command expires.
/// </summary>
public class MqttRpcCommandsStateMachine : IDisposable
{
    /// <summary>
    /// The default state expiration timeout set to 60 minutes. This is to prevent a rogue module from locking up a device's Mqtt module.
    /// If TMS does not send the next command to the state machine. The state manager will self expire the module permitting it to resume
    /// operational duties.
    /// </summary>
    private const int StateExpirationTimeoutIntervalMs = 60 * 60 * 1000;

    private readonly Dictionary<StateTransition, State> transitions;

    public MqttRpcCommandsStateMachine(Dictionary<StateTransition, State> transitions,
                                       Action expirationEventAction,
                                       State currentState = State.Ready)
    {
        // An empty table would make every GetNext call fail, so it is rejected up front.
        if (transitions == null || !transitions.Any())
        {
            throw new Exception("Invalid transitions table ");
        }

        CurrentState = currentState;
        this.transitions = transitions;

        // Set the default state expiration as 60 minutes (3,600,000 milliseconds)
        StateExpirationTimer = new Timer
        {
            Interval = StateExpirationTimeoutIntervalMs,
            AutoReset = false // The timer does not automatically reset
        };

        // Register an action when the timer is triggered to expire.
        StateExpirationTimer.Elapsed += (s, e) => expirationEventAction();

        // Starts the expiration countdown and the dwell stopwatch for the initial state, so a
        // machine that never moves still expires after 60 minutes.
        RefreshStateExpirationTimer();
    }

    public State CurrentState { get; private set; }

    /// <summary>
    /// The duration of the time the device has dwelled in the current state.
    /// </summary>
    private Stopwatch TimeElapsedInCurrentState { get; set; } = new Stopwatch();

    // Task completion source set when a new state move next occurs and is completed
    // when the HandleMessage subroutine is executed
    private TaskCompletionSource? ResponseReceivedTaskCompletionSource { get; set; } = new TaskCompletionSource();

    /// <summary>
    /// An interval timer used to trigger an event action when a state has expired.
    /// </summary>
    private Timer? StateExpirationTimer { get; set; }

    /// <summary>
    /// Looks up the target state without changing CurrentState, so callers can check a transition
    /// before committing to it.
    /// </summary>
    public State GetNext(Command command)
    {
        var t = new StateTransition(CurrentState, command);

        // Any state and command pair absent from the table throws, including any command sent once
        // the job has reached Exit, unless the table lists one.
        if (!transitions.TryGetValue(t, out var state))
        {
            throw new Exception($"Invalid transition: {CurrentState} --> {command}");
        }

        return state;
    }

    /// <summary>
    /// Order matters: the state must change before the timer restarts, and a fresh completion
    /// source replaces the old one so later waits track only the new step.
    /// </summary>
    public State MoveNext(Command command)
    {
        CurrentState = GetNext(command);

        RefreshStateExpirationTimer();

        // Set a new task completion source
        ResponseReceivedTaskCompletionSource = new TaskCompletionSource();

        return CurrentState;
    }

    /// <summary>
    /// After Dispose the source is null, so waiting completes immediately instead of hanging.
    /// </summary>
    public Task WaitUntilResponseReceivedAsync()
    {
        return ResponseReceivedTaskCompletionSource != null ? ResponseReceivedTaskCompletionSource.Task : Task.CompletedTask;
    }

    /// <summary>
    /// This signals the the task completion source a response has been received. This will prevent the a timeout error when the command responsible for moving the
    /// state machine to the nexr state has failed to complete on time.
    /// </summary>
    public void SetResponseReceived()
    {
        // TrySetResult makes repeated signals for the same step harmless.
        ResponseReceivedTaskCompletionSource?.TrySetResult();
    }

    /// <summary>
    /// Rounds up, so 59.2 minutes remaining reports 60 and 0.5 reports 1; once the full 60 minutes
    /// have passed it reports 0 rather than a negative value.
    /// </summary>
    public int GetRemainingExpirationTimeInMinutes()
    {
        var time = TimeSpan.FromMilliseconds(StateExpirationTimeoutIntervalMs) - TimeElapsedInCurrentState.Elapsed;
        var min = time.TotalMinutes;

        return min <= 0 ? 0 : (int)Math.Ceiling(min);
    }

    /// <summary>
    /// This routine will restarted the state expiration timer whenever a step in the state machine occurs.
    /// </summary>
    private void RefreshStateExpirationTimer()
    {
        // Stopping before starting resets the countdown to the full interval rather than leaving
        // the remaining time from the previous step.
        StateExpirationTimer?.Stop();
        StateExpirationTimer?.Start();
        TimeElapsedInCurrentState?.Restart();
    }

    /// <summary>
    /// Dispose of the instance of the state machine.
    /// </summary>
    public void Dispose()
    {
        // Set ResponseReceivedTaskCompletionSource to a canceled state
        ResponseReceivedTaskCompletionSource?.TrySetCanceled();
        // Nulling the source makes later waits return a completed task and later signals do
        // nothing.
        ResponseReceivedTaskCompletionSource = null;

        // Stop StateExpirationTimer
        StateExpirationTimer?.Stop();
        // The timer is disposed here, so after Dispose the expiration action can no longer be
        // raised by it.
        StateExpirationTimer?.Dispose();
        StateExpirationTimer = null;

        // Clear elapsed time
        TimeElapsedInCurrentState?.Stop();
        TimeElapsedInCurrentState = null;
    }
    
    /// <summary>
    /// Value equality on both members is what lets the dictionary look up transitions by state and
    /// command.
    /// </summary>
    public record struct StateTransition(State CurrentState, Command Command);

    public static Dictionary<StateTransition, State> FirmwareUpdateTransitions = new()
    {
        { new StateTransition(State.Ready, Command.Start), State.DownloadFirmware },

        { new StateTransition(State.DownloadFirmware, Command.Success), State.ApplyFirmware },
        { new StateTransition(State.DownloadFirmware, Command.Error), State.Exit },
        { new StateTransition(State.ApplyFirmware, Command.Success), State.Exit },
        { new StateTransition(State.ApplyFirmware, Command.Error), State.Exit }
    };

    /// <summary>
    /// Skip on the root certificate step goes straight to applying settings, bypassing both the
    /// client certificate and key downloads.
    /// </summary>
    public static Dictionary<StateTransition, State> MqttSettingsTransitions = new()
    {
        { new StateTransition(State.Ready, Command.Start), State.DownloadMqttRootCert },
        { new StateTransition(State.DownloadMqttRootCert, Command.Success), State.DownloadMqttCert },
        { new StateTransition(State.DownloadMqttRootCert, Command.Error), State.Exit },
        { new StateTransition(State.DownloadMqttRootCert, Command.Skip), State.ApplyMqttSettings },
        { new StateTransition(State.DownloadMqttCert, Command.Success), State.DownloadMqttKey },
        { new StateTransition(State.DownloadMqttCert, Command.Error), State.Exit },
        { new StateTransition(State.DownloadMqttKey, Command.Success), State.ApplyMqttSettings },
        { new StateTransition(State.DownloadMqttKey, Command.Error), State.Exit },
        { new StateTransition(State.ApplyMqttSettings, Command.Success), State.Exit },
        { new StateTransition(State.ApplyMqttSettings, Command.Error), State.Exit }
    };

    public static Dictionary<StateTransition, State> WifiRootCertificateUpdateTransitions = new()
    {
        { new StateTransition(State.Ready, Command.Start), State.DownloadWifiRootCert },
        { new StateTransition(State.DownloadWifiRootCert, Command.Success), State.Exit },
        { new StateTransition(State.DownloadWifiRootCert, Command.Error), State.Exit }
    };

    public static Dictionary<StateTransition, State> WifiCertificateUpdateTransitions = new()
    {
        { new StateTransition(State.Ready, Command.Start), State.DownloadWifiCert },
        { new StateTransition(State.DownloadWifiCert, Command.Success), State.DownloadWifiKey },
        { new StateTransition(State.DownloadWifiCert, Command.Error), State.Exit },
        { new StateTransition(State.DownloadWifiKey, Command.Success), State.Exit },
        { new StateTransition(State.DownloadWifiKey, Command.Error), State.Exit }
    };
}
