/*
 * Helpers for touching WinForms controls from any thread and for blocking on async work. Each
 * control helper updates the control directly when already on its UI thread; otherwise it marshals
 * the update there with a blocking Invoke. RunSync waits synchronously for a task started on the
 * thread pool.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Dratavo.IoT.Installer
{
    static class ThreadSafeGUI
    {
        /// <summary>
        /// The default scheduler starts tasks on the thread pool, not the caller's UI scheduler.
        /// Their awaits then have no UI context to resume on, so blocking the UI thread in RunSync
        /// does not deadlock on them.
        /// </summary>
        static readonly TaskFactory _taskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        public static void RunSync(Func<Task> task)
        {
            // Unwrap yields the inner async task. GetResult rethrows its exception directly rather
            // than wrapped in an AggregateException.
            _taskFactory.StartNew(task).Unwrap().GetAwaiter().GetResult();
        }

        public static TResult RunSync<TResult>(Func<Task<TResult>> task)
        {
            return _taskFactory.StartNew(task).Unwrap().GetAwaiter().GetResult();
        }


        /// <summary>
        /// Each call appends text followed by a line break.
        /// </summary>
        public static void AppendText(TextBox c, string text)
        {
            if (c.InvokeRequired)
            {
                c.Invoke(
                    new Action(
                        delegate
                        {
                            c.AppendText(text + Environment.NewLine);
                        }));
            }
            else
            {
                c.AppendText(text + Environment.NewLine);
            }
        }

        public static void SetText(Control c, string text)
        {
            if (c.InvokeRequired)
            {
                c.Invoke(
                    new Action(
                        delegate
                        {
                            c.Text = text;
                        }));
            }
            else
            {
                c.Text = text;
            }
        }

        public static void SetEnabled(Control c, bool isEnabled)
        {
            if (c.InvokeRequired)
            {
                c.Invoke(
                    new Action(
                        delegate
                        {
                            c.Enabled = isEnabled;
                        }));
            }
            else
            {
                c.Enabled = isEnabled;
            }
        }

        /// <summary>
        /// Extension form of the same pattern for any ISynchronizeInvoke. Invoke is given an empty
        /// argument array.
        /// </summary>
        public static void InvokeIfRequired(this ISynchronizeInvoke obj, MethodInvoker action)
        {
            if (obj.InvokeRequired)
            {
                var args = new object[0];
                obj.Invoke(action, args);
            }
            else
            {
                action();
            }
        }

    }
}
