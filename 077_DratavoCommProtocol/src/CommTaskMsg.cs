/*
 * Internal message of type 2, given Intermediate priority, that runs work when processed: either a
 * task through its MessageTaskScheduler or a plain action.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol
{
    class CommTaskMsg : Message
    {
        private readonly Tuple<MessageTaskScheduler, Task> _task;
        private readonly Action _taskAction;

        public CommTaskMsg(MessageTaskScheduler scheduler, Task task) : base(2) // 2 = Comm.Task
        {
            this.Priority = MessageHeader.MessagePriority.Intermediate;
            _task = new Tuple<MessageTaskScheduler, Task>(scheduler, task);
        }

        public CommTaskMsg(Action action) : base(2) // 2 = Comm.Task
        {
            this.Priority = MessageHeader.MessagePriority.Intermediate;
            _taskAction = action;
        }

        public override void Process()
        {
            // Each constructor sets only one of the two fields, and the null checks let Process
            // run whichever one was given.
            _task?.Item1?.ExecuteTask(_task.Item2);
            _taskAction?.Invoke();
        }
    }
}
