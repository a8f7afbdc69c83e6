/*
 * Drives a multi-step RPC command through a table that maps (state, command) pairs to the next
 * state, with one static table per job kind at the bottom. GetNext only looks a pair up, while
 * MoveNext commits it, restarts the one-hour expiry timer and stopwatch, and swaps in a fresh
 * response signal. The task from WaitUntilResponseReceivedAsync completes when SetResponseReceived
 * is called before the next MoveNext. If no move happens for an hour, the timer fires the
 * expiration callback once. Dispose cancels any pending wait and drops the timer and stopwatch.
 */
using System.Diagnostics;
using System.Text;
using System.Timers;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    public class MqttRpcCommandsStateMachine : IDisposable
    {
        /// <summary>
        /// One hour. Both the expiry timer interval and the remaining-minutes countdown use this
        /// value, so changing it changes both.
        /// </summary>
        private const int StateExpirationTimeoutIntervalMs = 3_600_000;//1hr

        /// <summary>
        /// Stored by reference, not copied, so it is usually one of the shared static tables below,
        /// and edits to such a table reach every machine using it.
        /// </summary>
        private readonly Dictionary<StateTransition, State> transitions;

        public State CurrentState { get; private set; }
        private System.Timers.Timer StateExpirationTimer { get; set; }
        /// <summary>
        /// Measures time since the last refresh so GetRemainingExpirationTimeInMinutes can report a
        /// countdown, since System.Timers.Timer exposes no remaining time.
        /// </summary>
        private Stopwatch TimeElapsedInCurrentState { get; set; } = new();

        /// <summary>
        /// A task obtained before a MoveNext is not completed by later SetResponseReceived calls,
        /// because MoveNext replaces this source.
        /// </summary>
        private TaskCompletionSource ResponseReceivedTaskCompletionSource { get; set; } = new();

        public MqttRpcCommandsStateMachine(Dictionary<StateTransition, State> transitions, Action expirationEventAction, State currentState = State.Ready)
        {
            // A null or empty table would make every GetNext throw, so it is rejected up front.
            if (transitions == null || !transitions.Any())
            {
                throw new Exception("Invalid transitions table ");
            }
            CurrentState = currentState;
            this.transitions = transitions;
            StateExpirationTimer = new System.Timers.Timer();
            StateExpirationTimer.Interval = StateExpirationTimeoutIntervalMs;
            // Fires once per refresh; with AutoReset on, the callback would repeat every hour for
            // as long as no move happens.
            StateExpirationTimer.AutoReset = false;
            // The handler runs on a thread-pool thread, so expirationEventAction may run
            // concurrently with MoveNext on another thread.
            StateExpirationTimer.Elapsed += (s, e) =>
            {
                expirationEventAction();
            };
            // Starts the countdown at construction, so a machine left in its initial state still
            // expires after an hour.
            RefreshStateExpirationTimer();
        }

        /// <summary>
        /// Key type of the transition tables; value equality over both fields lets the pair built
        /// in GetNext find an entry added in a table.
        /// </summary>
        public struct StateTransition : IEquatable<StateTransition>
        {
            public StateTransition(State CurrentState, Command Command)
            {
                this.CurrentState = CurrentState;
                this.Command = Command;
            }

            public State CurrentState { get; set; }
            public Command Command { get; set; }

            public override readonly string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("StateTransition");
                stringBuilder.Append(" { ");
                if (PrintMembers(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }

                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            private readonly bool PrintMembers(StringBuilder builder)
            {
                builder.Append("CurrentState = ");
                builder.Append(CurrentState.ToString());
                builder.Append(", Command = ");
                builder.Append(Command.ToString());
                return true;
            }

            public static bool operator !=(StateTransition left, StateTransition right)
            {
                return !(left == right);
            }

            public static bool operator ==(StateTransition left, StateTransition right)
            {
                return left.Equals(right);
            }

            public override readonly int GetHashCode()
            {
                // Mixes both enum hashes with a fixed multiplier so the state and the command both
                // affect the bucket.
                return EqualityComparer<State>.Default.GetHashCode(CurrentState) * -1521134295 + EqualityComparer<Command>.Default.GetHashCode(Command);
            }

            public override readonly bool Equals(object? obj)
            {
                return obj is StateTransition other && Equals(other);
            }

            public readonly bool Equals(StateTransition other)
            {
                return EqualityComparer<State>.Default.Equals(CurrentState, other.CurrentState) && EqualityComparer<Command>.Default.Equals(Command, other.Command);
            }

            public readonly void Deconstruct(out State CurrentState, out Command Command)
            {
                CurrentState = this.CurrentState;
                Command = this.Command;
            }
        }

        /// <summary>
        /// Pure lookup that changes neither CurrentState nor the timers; a missing pair throws,
        /// e.g. Ready with Success in the firmware table gives "Invalid transition: Ready --&gt;
        /// Success".
        /// </summary>
        public State GetNext(Command command)
        {
            var stateTransition = new StateTransition(CurrentState, command);
            if (!transitions.TryGetValue(stateTransition, out State nextState))
            {
                throw new Exception($"Invalid transition: {CurrentState} --> {command}");
            }
            return nextState;
        }

        public State MoveNext(Command command)
        {
            // GetNext throws before any assignment, so a rejected command leaves the state, timer
            // and signal unchanged.
            CurrentState = GetNext(command);
            RefreshStateExpirationTimer();
            // A fresh, uncompleted signal for the new state, so an earlier SetResponseReceived
            // does not release a wait for this step.
            ResponseReceivedTaskCompletionSource = new();
            return CurrentState;
        }

        public Task WaitUntilResponseReceivedAsync()
        {
            // Only null after Dispose; waiting then returns at once instead of throwing.
            if (ResponseReceivedTaskCompletionSource == null)
            {
                return Task.CompletedTask;
            }
            return ResponseReceivedTaskCompletionSource.Task;
        }
        public void SetResponseReceived()
        {
            // TrySetResult turns repeat calls into no-ops, and the null check does the same after
            // Dispose.
            ResponseReceivedTaskCompletionSource?.TrySetResult();
        }

        public int GetRemainingExpirationTimeInMinutes()
        {
            // Example: 10.5 minutes after a refresh, 60 - 10.5 = 49.5, which rounds up to 50; once
            // 60 minutes pass, the result is 0 rather than negative.
            var remaining = TimeSpan.FromMilliseconds(StateExpirationTimeoutIntervalMs) - TimeElapsedInCurrentState.Elapsed;
            var remainingMin = remaining.TotalMinutes;
            if (remainingMin <= 0) { return 0; };
            return (int)Math.Ceiling(remainingMin);
        }

        private void RefreshStateExpirationTimer()
        {
            // Stop then Start restarts the full interval; the null checks make this do nothing
            // after Dispose.
            StateExpirationTimer?.Stop();
            StateExpirationTimer?.Start();
            TimeElapsedInCurrentState?.Restart();
        }

        public void Dispose()
        {
            // Cancels rather than completes, so an awaiting caller gets TaskCanceledException
            // instead of a false response.
            ResponseReceivedTaskCompletionSource?.TrySetCanceled();
            ResponseReceivedTaskCompletionSource = null!;
            StateExpirationTimer?.Stop();
            StateExpirationTimer?.Dispose();
            StateExpirationTimer = null!;
            TimeElapsedInCurrentState?.Stop();
            TimeElapsedInCurrentState = null!;
        }

        /*  State transitions tables begins */

        public static Dictionary<StateTransition, State> FirmwareUpdateTransitions = new()
        {
            {new StateTransition(State.Ready,Command.Start), State.DownloadFirmware },
            {new StateTransition(State.DownloadFirmware,Command.Success), State.ApplyFirmware },
            {new StateTransition(State.DownloadFirmware,Command.Error), State.Exit },
            {new StateTransition(State.ApplyFirmware,Command.Success), State.Exit },
            {new StateTransition(State.ApplyFirmware,Command.Error), State.Exit },
        };

        /// <summary>
        /// The only table with Skip: from DownloadMqttRootCert it jumps straight to
        /// ApplyMqttSettings, bypassing the cert and key downloads.
        /// </summary>
        public static Dictionary<StateTransition, State> MqttSettingsTransitions = new()
        {
            {new StateTransition(State.Ready,Command.Start), State.DownloadMqttRootCert },
            {new StateTransition(State.DownloadMqttRootCert,Command.Success), State.DownloadMqttCert },
            {new StateTransition(State.DownloadMqttRootCert,Command.Error), State.Exit },
            {new StateTransition(State.DownloadMqttRootCert,Command.Skip), State.ApplyMqttSettings },
            {new StateTransition(State.DownloadMqttCert,Command.Success), State.DownloadMqttKey },
            {new StateTransition(State.DownloadMqttCert,Command.Error), State.Exit },
            {new StateTransition(State.DownloadMqttKey,Command.Success), State.ApplyMqttSettings },
            {new StateTransition(State.DownloadMqttKey,Command.Error), State.Exit },
            {new StateTransition(State.ApplyMqttSettings,Command.Success), State.Exit },
            {new StateTransition(State.ApplyMqttSettings,Command.Error), State.Exit },
        };

        /// <summary>
        /// Exit is never a key in any of these tables, so any command sent once a machine reaches
        /// Exit throws in GetNext.
        /// </summary>
        public static Dictionary<StateTransition, State> RootCertificateUpdateTransitions = new()
        {
            {new StateTransition(State.Ready,Command.Start), State.DownloadRootCert },
            {new StateTransition(State.DownloadRootCert,Command.Success), State.Exit },
            {new StateTransition(State.DownloadRootCert,Command.Error), State.Exit },
        };

        public static Dictionary<StateTransition, State> CertificateUpdateTransitions = new()
        {
            {new StateTransition(State.Ready,Command.Start), State.DownloadCert },
            {new StateTransition(State.DownloadCert,Command.Success), State.DownloadKey },
            {new StateTransition(State.DownloadCert,Command.Error), State.Exit },
            {new StateTransition(State.DownloadKey,Command.Success), State.Exit },
            {new StateTransition(State.DownloadKey,Command.Error), State.Exit },
        };
    }
}
