/*
 * Runs one user-management operation as a state machine. It starts from Ready with the Start
 * command. Each working state then maps to one IUserManagementActions call, which returns the next
 * command, and the shared UserManagementTransitions table picks the next state. The run ends at
 * ExitSuccess or ExitFailed, when an action throws, or after ten passes of the loop. The
 * PendingUserManagementInfo goes to every action as shared state and carries the error text
 * reported on failure.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines.UserManagementCommand;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines.UserManagementState;

namespace Dratavo.Connect.Protocols.Stacks.Rest.UserManagement
{
    public class UserManagementOrchestrator
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// All state work is done by this object; the orchestrator only chooses which action runs
        /// next.
        /// </summary>
        private readonly IUserManagementActions actions;

        public UserManagementOrchestrator(IUserManagementActions actions)
        {
            this.actions = actions ?? throw new ArgumentNullException(nameof(actions));
        }

        public async Task<(bool Success, string Message)> RunAsync(PendingUserManagementInfo info)
        {
            var currentState = UserManagementState.Ready;
            currentState = Advance(currentState, UserManagementCommand.Start, info);

            // Each pass runs at most one action, so the loop bounds an operation whose transitions
            // cycle to ten actions.
            int transitionCount = 0;
            while (transitionCount < 10)
            {
                transitionCount++;

                if (currentState == ExitSuccess)
                {
                    return (true, "User management operation completed successfully.");
                }

                if (currentState == ExitFailed)
                {
                    // Prefers an error text already recorded on info by an action or by Advance.
                    return (false, info.ErrorMessage ?? "User management operation failed.");
                }

                UserManagementCommand command;
                try
                {
                    // States with no entry here throw NotImplementedException, which the catch
                    // below turns into a failed result.
                    command = currentState switch
                    {
                        FetchingCurrentList => await actions.FetchCurrentListAsync(info).ConfigureAwait(false),
                        SelectWriteOperation => actions.SelectWriteOperation(info),
                        UpdatingUser      => await actions.UpdateUserAsync(info).ConfigureAwait(false),
                        AddingUser        => await actions.AddUserAsync(info).ConfigureAwait(false),
                        DeleteUser        => await actions.DeleteUserAsync(info).ConfigureAwait(false),
                        SettingUserPermissions => await actions.SetUserPermissionsAsync(info).ConfigureAwait(false),
                        _ => throw new NotImplementedException($"No handler for state {currentState}")
                    };
                }
                catch (Exception ex)
                {
                    Log.Error($"Unexpected exception in state {currentState} for device {info.DeviceId}", ex);
                    // An error text already recorded on info takes precedence over the exception's
                    // message.
                    return (false, info.ErrorMessage ?? $"Unexpected error in state '{currentState}': {ex.Message}");
                }

                currentState = Advance(currentState, command, info);
            }

            Log.Error($"User management reached max {10} transitions for device {info.DeviceId}. Possible loop.");
            return (false, $"User management aborted: exceeded maximum state transitions ({10}).");
        }

        /// <summary>
        /// A state and command pair with no entry in the table moves to ExitFailed. An existing
        /// error message is kept rather than overwritten, so the first recorded cause is the one
        /// reported.
        /// </summary>
        private static UserManagementState Advance(UserManagementState current, UserManagementCommand command,
            PendingUserManagementInfo info)
        {
            var transition = new StateTransition<UserManagementState, UserManagementCommand>(current, command);
            if (!UserManagementTransitions.TryGetValue(transition, out var next))
            {
                Log.Error($"No transition defined for state={current}, command={command}. device={info.DeviceId}");
                if (string.IsNullOrWhiteSpace(info.ErrorMessage))
                {
                    info.ErrorMessage = $"Invalid state transition from '{current}' with command '{command}'.";
                }
                return ExitFailed;
            }

            Log.Debug($"Transition: {current} --{command}--> {next}. device={info.DeviceId}");
            return next;
        }

        /// <summary>
        /// Connections are forwarded unchanged to the actions object, which does the sending.
        /// </summary>
        public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
        {
            actions.AddConnection(connection, type);
        }
    }
}
