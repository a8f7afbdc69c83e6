/*
 * Defines the transaction state machine as a static lookup table in which each (current state,
 * command) pair maps to exactly one next state, and any pair missing from the table is an invalid
 * move. TransactionProcess holds the current state and resolves each command through Transitions.
 * It throws InvalidTransitionException for pairs that are not listed. A run goes from Init to
 * NewBlock, walks block items through Send or WaitOnReceive, reaches CheckBlockTail and may wait
 * on a switch. BlockAction then either loops back to NewBlock or ends in Terminate or Fail. From
 * those, retries, periodic waits and counts lead back through Reset or on to Stop and End.
 */
namespace Dratavo.IoT.TransactionEngine.Transactions
{
    using System.Collections.Generic;

    /// <summary>
    /// Holds only nested types and one static table and keeps no per-transaction state, so a single
    /// table serves all TransactionProcess instances.
    /// </summary>
    internal static class TransactionFSM
    {
        /// <summary>
        /// Inputs fed to TransactionProcess.MoveNext. A command only works in the states that list
        /// it in Transitions, so the same command can be legal in one state and throw in another.
        /// </summary>
        internal enum Command
        {
            Start,
            AvailableBlockItems,
            NoBlockItems,
            SendBlockItem,
            ReceiveBlockItem,
            ReceiveMessageTypeSwitchItem,
            ReceiveStringFieldSwitchItem,
            ReceiveBooleanFieldSwitchItem,
            ReceiveIntegerFieldSwitchItem,
            ReceiveDecimalFieldSwitchItem,
            GoToNewBlock,
            SendSuccessMoreItems,
            SendSuccessNoMoreItems,
            AssignmentFail,
            SendFail,
            ReceiveSuccessMoreItems,
            ReceiveSuccessNoMoreItems,
            ReceiveTimeOut,
            CollectionFail,
            GoToBlockAction,
            TransactionSuccess,
            TransactionError,
            RetriesRemaining,
            NoRetriesRemaining,
            CountRemainingPeriodic,
            CountRemainingAperiodic,
            PeriodicNoCount,
            NoCountsRemaining,
            PeriodTimeOut,
            Stop,
            EndTransaction
        }

        /// <summary>
        /// Positions of a transaction run. Every state other than Stop and End accepts
        /// Command.Stop. End is the only state with no outgoing entry, so any command given after
        /// End throws.
        /// </summary>
        internal enum State
        {
            Init,
            NewBlock,
            FetchNewBlockItem,
            CheckBlockTail,
            WaitOnReceive,
            WaitOnMessageTypeSwitch,
            WaitOnStringFieldSwitch,
            WaitOnBooleanFieldSwitch,
            /// <summary>
            /// Entered from CheckBlockTail on Command.ReceiveDecimalFieldSwitchItem.
            /// </summary>
            WaitOnNumericFieldSwitch,
            BlockAction,
            Send,
            Terminate,
            /// <summary>
            /// Left by RetriesRemaining to Reset, or by NoRetriesRemaining or TransactionSuccess to
            /// Terminate.
            /// </summary>
            Fail,
            /// <summary>
            /// Only Command.Start (back to NewBlock) or Command.Stop moves on from here. Reset is
            /// entered from Fail, from Terminate on CountRemainingAperiodic, and from
            /// WaitOnPeriodicInterval on PeriodTimeOut.
            /// </summary>
            Reset,
            WaitOnPeriodicInterval,
            Stop,
            End
        }

        /// <summary>
        /// Immutable dictionary key that pairs a state with a command. Transitions depends on its
        /// value equality, because every lookup in TransactionProcess builds a fresh instance.
        /// </summary>
        internal class StateTransition
        {
            public StateTransition(State currentState, Command command)
            {
                this.currentState = currentState;
                this.command = command;
            }

            /// <summary>
            /// Two keys match only when both the state and the command are equal. A null or an
            /// object of any other type yields false through the pattern test.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is StateTransition other
                       && this.currentState == other.currentState
                       && this.command == other.command;
            }

            public override int GetHashCode()
            {
                // Gives both enum hashes the same weight, so equal keys always hash alike, while
                // different pairs may collide and are then told apart by Equals. For example,
                // NewBlock (1) with NoBlockItems (2) and FetchNewBlockItem (2) with
                // AvailableBlockItems (1) both give 17 + 31 + 62 = 110.
                return 17 + (31 * this.currentState.GetHashCode()) + (31 * this.command.GetHashCode());
            }

            private readonly Command command;

            private readonly State currentState;
        }

        /// <summary>
        /// Built once by the collection initializer, which calls Add for each entry. Listing the
        /// same state and command twice therefore throws when the type initializes instead of
        /// overwriting. A new state needs its own Stop entry and its forward moves listed here,
        /// because MoveNext throws on any pair that is absent.
        /// </summary>
        internal static readonly Dictionary<StateTransition, State> Transitions
            = new()
              {
                  { new StateTransition(State.Init, Command.Start), State.NewBlock },

                  // Send and Receive Transition
                  { new StateTransition(State.NewBlock, Command.AvailableBlockItems), State.FetchNewBlockItem },
                  { new StateTransition(State.NewBlock, Command.NoBlockItems), State.CheckBlockTail },
                  { new StateTransition(State.FetchNewBlockItem, Command.SendBlockItem), State.Send },
                  {
                      new StateTransition(State.FetchNewBlockItem, Command.ReceiveBlockItem),
                      State.WaitOnReceive
                  },
                  { new StateTransition(State.CheckBlockTail, Command.ReceiveMessageTypeSwitchItem), State.WaitOnMessageTypeSwitch },
                  {
                      new StateTransition(State.CheckBlockTail, Command.ReceiveStringFieldSwitchItem),
                      State.WaitOnStringFieldSwitch
                  },
                  {
                      new StateTransition(State.CheckBlockTail, Command.ReceiveBooleanFieldSwitchItem),
                      State.WaitOnBooleanFieldSwitch
                  },
                  { new StateTransition(State.CheckBlockTail, Command.ReceiveDecimalFieldSwitchItem), State.WaitOnNumericFieldSwitch },
                  { new StateTransition(State.CheckBlockTail, Command.GoToBlockAction), State.BlockAction },
                  { new StateTransition(State.Send, Command.SendSuccessMoreItems), State.FetchNewBlockItem },
                  { new StateTransition(State.Send, Command.SendSuccessNoMoreItems), State.CheckBlockTail },
                  { new StateTransition(State.Send, Command.SendFail), State.Fail },
                  {
                      new StateTransition(State.WaitOnReceive, Command.ReceiveSuccessMoreItems),
                      State.FetchNewBlockItem
                  },
                  {
                      new StateTransition(State.WaitOnReceive, Command.ReceiveSuccessNoMoreItems),
                      State.CheckBlockTail
                  },
                  { new StateTransition(State.WaitOnReceive, Command.ReceiveTimeOut), State.Fail },
                  { new StateTransition(State.WaitOnReceive, Command.CollectionFail), State.Fail },
                  { new StateTransition(State.WaitOnMessageTypeSwitch,Command.GoToBlockAction), State.BlockAction },
                  { new StateTransition(State.WaitOnMessageTypeSwitch,Command.ReceiveTimeOut), State.Fail},
                  { new StateTransition(State.WaitOnMessageTypeSwitch,Command.CollectionFail), State.Fail},
                  { new StateTransition(State.WaitOnStringFieldSwitch,Command.GoToBlockAction), State.BlockAction },
                  { new StateTransition(State.WaitOnStringFieldSwitch, Command.ReceiveTimeOut), State.Fail},
                  { new StateTransition(State.WaitOnStringFieldSwitch, Command.CollectionFail), State.Fail},
                  { new StateTransition(State.WaitOnBooleanFieldSwitch,Command.GoToBlockAction), State.BlockAction  },
                  { new StateTransition(State.WaitOnBooleanFieldSwitch, Command.ReceiveTimeOut), State.Fail},
                  { new StateTransition(State.WaitOnBooleanFieldSwitch, Command.CollectionFail), State.Fail},
                  { new StateTransition(State.WaitOnNumericFieldSwitch,Command.GoToBlockAction), State.BlockAction },
                  { new StateTransition(State.WaitOnNumericFieldSwitch, Command.ReceiveTimeOut), State.Fail},
                  { new StateTransition(State.WaitOnNumericFieldSwitch, Command.CollectionFail), State.Fail},
                  { new StateTransition(State.Fail, Command.RetriesRemaining), State.Reset },
                  { new StateTransition(State.Fail, Command.NoRetriesRemaining), State.Terminate },
                  { new StateTransition(State.Fail, Command.TransactionSuccess), State.Terminate },
                  { new StateTransition(State.Terminate,Command.CountRemainingPeriodic), State.WaitOnPeriodicInterval },
                  { new StateTransition(State.Terminate, Command.PeriodicNoCount), State.WaitOnPeriodicInterval },
                  { new StateTransition(State.Terminate,Command.CountRemainingAperiodic), State.Reset },
                  { new StateTransition(State.Terminate,Command.NoCountsRemaining), State.Stop },
                  { new StateTransition(State.BlockAction,Command.GoToNewBlock),State.NewBlock },
                  { new StateTransition(State.BlockAction,Command.TransactionSuccess), State.Terminate },
                  { new StateTransition(State.BlockAction,Command.TransactionError), State.Fail },
                  { new StateTransition(State.WaitOnPeriodicInterval, Command.PeriodTimeOut), State.Reset },
                  { new StateTransition(State.Reset, Command.Start), State.NewBlock },
                  { new StateTransition(State.Init,Command.Stop), State.Stop },
                  { new StateTransition(State.NewBlock,Command.Stop), State.Stop },
                  { new StateTransition(State.FetchNewBlockItem,Command.Stop), State.Stop },
                  { new StateTransition(State.CheckBlockTail,Command.Stop), State.Stop },
                  { new StateTransition(State.Send,Command.Stop), State.Stop },
                  { new StateTransition(State.WaitOnReceive,Command.Stop), State.Stop },
                  { new StateTransition(State.WaitOnMessageTypeSwitch, Command.Stop), State.Stop },
                  { new StateTransition(State.WaitOnStringFieldSwitch, Command.Stop), State.Stop },
                  { new StateTransition(State.WaitOnBooleanFieldSwitch, Command.Stop), State.Stop },
                  { new StateTransition(State.WaitOnNumericFieldSwitch, Command.Stop), State.Stop },
                  { new StateTransition(State.BlockAction,Command.Stop), State.Stop },
                  { new StateTransition(State.Fail, Command.Stop), State.Stop },
                  { new StateTransition(State.Terminate, Command.Stop), State.Stop },
                  { new StateTransition(State.WaitOnPeriodicInterval, Command.Stop), State.Stop },
                  { new StateTransition(State.Reset, Command.Stop), State.Stop},
                  { new StateTransition(State.Stop, Command.EndTransaction), State.End }
           };
    }
}
