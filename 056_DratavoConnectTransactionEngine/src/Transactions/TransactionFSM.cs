using System;
using System.Collections.Generic;

namespace Dratavo.Connect.TransactionEngine.Transactions {
    // While Transactions use this FSM to keep track of their state, it has also been made internal so that it can be unit tested
    // Please note all [underlying enum's] values are logged in various places, and are NOT localized.
    internal static class TransactionFSM
    {
        /// <summary>
        /// Lookup table for every legal transition, keyed by (current state, command). Any pair not
        /// listed here makes TransactionProcess.MoveNext throw InvalidTransitionException, so
        /// adding a new command or state needs a matching entry here. Every state except Stop and
        /// End has a Stop entry, so a stop request is legal from anywhere in the flow. End has no
        /// outgoing entries and is the final state.
        /// </summary>
        internal static readonly Dictionary<StateTransition, State> Transitions = new Dictionary<StateTransition, State>() {
            // Regular Transaction Flow
            { new StateTransition(State.Init, Command.Start), State.NewBlock },
            // New Block
            { new StateTransition(State.NewBlock, Command.AvailableBlockItems), State.FetchNewBlockItem },
            { new StateTransition(State.NewBlock, Command.NoBlockItems), State.CheckBlockTail },
            // Fetch New Block Item
            { new StateTransition(State.FetchNewBlockItem, Command.SendBlockItem), State.Send },
            { new StateTransition(State.FetchNewBlockItem, Command.ReceiveBlockItem), State.WaitOnReceive },
            /*
             * We need to handle UserDefinedOn clauses in both CheckBlockTail and WaitOnReceive, which is why we have 2 switch states
             * CheckBlockTail - check and handle UserDefinedOn clauses for local switches (i.e. we are not waiting on any incoming data)
             * WaitOnX - indicates we are waiting on a response packet from the managed device which eventually the first available block item will be compared against a switch to handle UserDefinedOn clause
             * */
            // Check Block Tail
            { new StateTransition(State.CheckBlockTail, Command.ReceiveMessageTypeSwitchItem), State.WaitOnMessageTypeSwitch },
            { new StateTransition(State.CheckBlockTail, Command.ReceiveStringFieldSwitchItem), State.WaitOnStringFieldSwitch },
            { new StateTransition(State.CheckBlockTail, Command.ReceiveBooleanFieldSwitchItem), State.WaitOnBooleanFieldSwitch },
            { new StateTransition(State.CheckBlockTail, Command.ReceiveDecimalFieldSwitchItem), State.WaitOnNumericFieldSwitch },
            { new StateTransition(State.CheckBlockTail, Command.GoToBlockAction), State.BlockAction },
            // Send
            { new StateTransition(State.Send, Command.SendSuccessMoreItems), State.FetchNewBlockItem },
            { new StateTransition(State.Send, Command.SendSuccessNoMoreItems), State.CheckBlockTail },
            { new StateTransition(State.Send, Command.SendFail), State.Fail },
            // Wait on Receive
            { new StateTransition(State.WaitOnReceive, Command.ReceiveSuccessMoreItems), State.FetchNewBlockItem },
            { new StateTransition(State.WaitOnReceive, Command.ReceiveSuccessNoMoreItems), State.CheckBlockTail },
            { new StateTransition(State.WaitOnReceive, Command.ReceiveTimeOut), State.Fail },
            { new StateTransition(State.WaitOnReceive, Command.CollectionFail), State.Fail },
            // Wait on Message Type Switch
            { new StateTransition(State.WaitOnMessageTypeSwitch, Command.GoToBlockAction), State.BlockAction },
            { new StateTransition(State.WaitOnMessageTypeSwitch, Command.ReceiveTimeOut), State.Fail },
            { new StateTransition(State.WaitOnMessageTypeSwitch, Command.CollectionFail), State.Fail },
            // Wait on String Field Switch
            { new StateTransition(State.WaitOnStringFieldSwitch, Command.GoToBlockAction), State.BlockAction },
            { new StateTransition(State.WaitOnStringFieldSwitch, Command.ReceiveTimeOut), State.Fail },
            { new StateTransition(State.WaitOnStringFieldSwitch, Command.CollectionFail), State.Fail },
            // Wait on Boolean Field Switch
            { new StateTransition(State.WaitOnBooleanFieldSwitch, Command.GoToBlockAction), State.BlockAction },
            { new StateTransition(State.WaitOnBooleanFieldSwitch, Command.ReceiveTimeOut), State.Fail },
            { new StateTransition(State.WaitOnBooleanFieldSwitch, Command.CollectionFail), State.Fail },
            // Wait on Numeric Field Switch
            { new StateTransition(State.WaitOnNumericFieldSwitch, Command.GoToBlockAction), State.BlockAction },
            { new StateTransition(State.WaitOnNumericFieldSwitch, Command.ReceiveTimeOut), State.Fail },
            { new StateTransition(State.WaitOnNumericFieldSwitch, Command.CollectionFail), State.Fail },
            // Fail
            { new StateTransition(State.Fail, Command.RetriesRemaining), State.Reset },
            { new StateTransition(State.Fail, Command.NoRetriesRemaining), State.Terminate },
            { new StateTransition(State.Fail, Command.TransactionSuccess), State.Terminate },
            // Termination
            { new StateTransition(State.Terminate, Command.CountRemainingPeriodic), State.WaitOnPeriodicInterval },
            { new StateTransition(State.Terminate, Command.PeriodicNoCount), State.WaitOnPeriodicInterval },
            { new StateTransition(State.Terminate, Command.CountRemainingAperiodic), State.Reset },
            { new StateTransition(State.Terminate, Command.NoCountsRemaining), State.Stop },
            // Block Action
            { new StateTransition(State.BlockAction, Command.GoToNewBlock), State.NewBlock },
            { new StateTransition(State.BlockAction, Command.TransactionSuccess), State.Terminate },
            { new StateTransition(State.BlockAction, Command.TransactionError), State.Fail },
            // Periodic
            { new StateTransition(State.WaitOnPeriodicInterval, Command.PeriodTimeOut), State.Reset },
            // Reset
            { new StateTransition(State.Reset, Command.Start), State.NewBlock },
            // Stop
            { new StateTransition(State.Init, Command.Stop), State.Stop },
            { new StateTransition(State.NewBlock, Command.Stop), State.Stop },
            { new StateTransition(State.FetchNewBlockItem, Command.Stop), State.Stop },
            { new StateTransition(State.CheckBlockTail, Command.Stop), State.Stop },
            { new StateTransition(State.Send, Command.Stop), State.Stop },
            { new StateTransition(State.WaitOnReceive, Command.Stop), State.Stop },
            { new StateTransition(State.WaitOnMessageTypeSwitch, Command.Stop), State.Stop },
            { new StateTransition(State.WaitOnStringFieldSwitch, Command.Stop), State.Stop },
            { new StateTransition(State.WaitOnBooleanFieldSwitch, Command.Stop), State.Stop },
            { new StateTransition(State.WaitOnNumericFieldSwitch, Command.Stop), State.Stop },
            { new StateTransition(State.BlockAction, Command.Stop), State.Stop },
            { new StateTransition(State.Fail, Command.Stop), State.Stop },
            { new StateTransition(State.Terminate, Command.Stop), State.Stop },
            { new StateTransition(State.WaitOnPeriodicInterval, Command.Stop), State.Stop },
            { new StateTransition(State.Reset, Command.Stop), State.Stop },
            { new StateTransition(State.Stop, Command.EndTransaction), State.End },
        };

        /// <summary>
        /// Dictionary key for the transition table. It compares by value, so two separately built
        /// instances with the same state and command find the same entry.
        /// </summary>
        internal class StateTransition
        {
            private readonly Command command;
            private readonly State currentState;

            public StateTransition(State currentState, Command command)
            {
                this.currentState = currentState;
                this.command = command;
            }

            /// <summary>
            /// Equality needs both the state and the command to match. Any non-StateTransition
            /// object, or null, is never equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as StateTransition;
                return other != null && currentState == other.currentState && command == other.command;
            }

            public override int GetHashCode()
            {
                // The state and command both get the weight 31, so swapping their numeric values
                // gives the same hash. This only causes a collision, because Equals still tells
                // the two apart.
                return 17 + 31 * currentState.GetHashCode() + 31 * command.GetHashCode();
            }
        }

        /// <summary>
        /// Inputs that drive the FSM. A command is legal only from the states that list it in
        /// Transitions.
        /// </summary>
        internal enum Command
        {
            Start,  // Equivalent to passing an NEW_xxx event into the FSM

            AvailableBlockItems,        // Moving forward, we have block items to send or receive
            NoBlockItems,               // Moving forward, we have not block items to send or receive (i.e. reached the tail of the block)
            SendBlockItem,              // Moving forward, we have a block item ready to be sent
            ReceiveBlockItem,           // Moving forward, we have a block item ready to be received

            ReceiveMessageTypeSwitchItem,      // Moving forward, we have a message type switch to be resolved, which requires waiting on an incoming message
            ReceiveStringFieldSwitchItem,      // Moving forward, we have an string switch to be resolved, which requires waiting on an incoming message
            ReceiveBooleanFieldSwitchItem,     // Moving forward, we have a boolean switch to be resolved, which requires waiting on an incoming message
            /// <summary>
            /// No transition uses ReceiveIntegerFieldSwitchItem. Sending it from any state throws.
            /// Integer switches reach WaitOnNumericFieldSwitch only through the decimal command.
            /// </summary>
            ReceiveIntegerFieldSwitchItem,     // Moving forward, we have an integer switch to be resolved, which requires waiting on an incoming message
            ReceiveDecimalFieldSwitchItem,     // Moving forward, we have a decimal switch to be resolved, which requires waiting on an incoming message

            GoToNewBlock,               // We are moving onto a new block

            SendSuccessMoreItems,       // Transaction send block success and we have more block items to send or receive
            SendSuccessNoMoreItems,     // Transaction send block success and we don't have more block items to send or receive -- reached the tail
            /// <summary>
            /// AssignmentFail has no entry in Transitions, so passing it to MoveNext throws.
            /// </summary>
            AssignmentFail,             // A failure relating to the assignments of a fixed/enumerated property
            SendFail,                   // Transaction send block failed

            ReceiveSuccessMoreItems,    // Transaction receive block success and we have more block items to send or receive
            ReceiveSuccessNoMoreItems,  // Transaction receive block success and we have not more block items to send or receive -- reached the tail
            ReceiveTimeOut,             // Transaction receive block timed out
            CollectionFail,             // Transaction received block does not correspond to previous block

            GoToBlockAction,            // Exit tail, to go to local block action

            TransactionSuccess,         // Transaction is complete and no errors occurred
            TransactionError,           // Transaction is complete, but an error occurred in block action

            RetriesRemaining,       // Indicates to the FSM that the current retry count is non-zero, and another retry should commence
            NoRetriesRemaining,     // Indicates to the FSM that the current retry count has been reached, and no retries remain to commence
            CountRemainingPeriodic, // Command to drive the FSM to execute the next periodic transaction
            CountRemainingAperiodic,// All retries not yet exhausted, also aperiodic transaction
            PeriodicNoCount,        // Command to drive the FSM to execute next periodic transaction NO COUNT
            NoCountsRemaining,      // Indicates that the FSM has no remaining counters of any type, to commence the FSM subsystem closedown
            PeriodTimeOut,          // Indicates the Periodic Timeout was reached
            Stop,                   // Stop transaction
            EndTransaction          // Instructs the Transactions to complete and be in the "End" state - final state
        }

        /// <summary>
        /// These names are written to logs as they are, so renaming a member changes log output.
        /// </summary>
        internal enum State
        {
            Init,       // Initial State before the commencement of a transaction processing cycle

            NewBlock,               // Entered only for every new block
            FetchNewBlockItem,      // Inter-block state between Send and WaitOnReceive

            CheckBlockTail,         // Routing state to go to next block or to block action if block tail
            WaitOnReceive,          // Transaction waiting on incoming message
            WaitOnMessageTypeSwitch, // Transaction waiting on incoming message to be able to resolved message type switch item
            WaitOnStringFieldSwitch, // Transaction waiting on incoming message to be able to resolved string field switch item
            WaitOnBooleanFieldSwitch,// Transaction waiting on incoming message to be able to resolved boolean field switch item
            WaitOnNumericFieldSwitch,// Transaction waiting on incoming message to be able to resolved numeric field switch item

            BlockAction,            // Local block action was reached and currently on-going

            Send,        // Success Send, next substate FetchNewBlockItem OR CheckBlockTail, depending on remaining blocks

            Terminate,   // Successful completion or terminal error, and enters into transaction termination pathway

            Fail,        // Failed transaction state, next substate Reset OR Terminate depending on retries remaining

            Reset,       // Fail substate after failed transaction, used only for aperiodic reset, return to "New Block Start Flow"

            WaitOnPeriodicInterval,   // State indicates the FSM is waiting for the completion of the progressive interval timeout of a periodic time

            Stop,         // PA is in stop mode

            End          // End state
        }
    }
}
