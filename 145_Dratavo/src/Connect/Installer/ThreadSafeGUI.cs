using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System;

namespace Dratavo.Connect.Installer;

//These extension methods frequently occur on other (non main UI) threads and by virtue of which, these cannot access UI controls directly (must make decision to execute inside the invoke block)
internal static class ThreadSafeGUI
{
	/// <summary>
	/// Runs on the default scheduler so the task does not resume on the UI context. GetResult
	/// rethrows the original exception, not an AggregateException. A task that Invokes onto a UI
	/// thread blocked here cannot complete.
	/// </summary>
	public static void RunSync(Func<Task> task)
		=> _taskFactory.StartNew(task).Unwrap().GetAwaiter().GetResult();

	public static TResult RunSync<TResult>(Func<Task<TResult>> task)
		=> _taskFactory.StartNew(task).Unwrap().GetAwaiter().GetResult();

	/// <summary>
	/// The scheduler is explicit so that StartNew never picks up the caller's current scheduler.
	/// </summary>
	private static readonly TaskFactory _taskFactory = new(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

	/// <summary>
	/// Invoke is synchronous, so the text is appended before this returns.
	/// </summary>
	public static void AppendText(TextBox c, string text)
	{
		if (c.InvokeRequired)
		{
			c.Invoke(new Action(() => { c.AppendText(text + Environment.NewLine); }));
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
			c.Invoke(new Action(() => { c.Text=text; }));
		}
		else
		{
			c.Text=text;
		}
	}

	public static void SetEnabled(Control c, bool isEnabled)
	{
		if (c.InvokeRequired)
		{
			c.Invoke(new Action(() => { c.Enabled=isEnabled; }));
		}
		else
		{
			c.Enabled=isEnabled;
		}
	}

	public static void InvokeIfRequired(this System.ComponentModel.ISynchronizeInvoke obj, MethodInvoker action) {
		if (obj.InvokeRequired) {
			var args = new object[0];
			obj.Invoke(action, args);
		}
		else {
			action();
		}
	}

}
