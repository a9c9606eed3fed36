/*
 * Sends one-way notifications to the launcher process through a LauncherProxy without blocking the
 * caller. Each public static method builds a fresh helper that holds the proxy and that call's
 * arguments in its own fields. It then starts a new thread on the matching private NotifyLauncher_
 * method, which makes the remoting call and logs the outcome. Because every call gets its own
 * helper instance, concurrent notifications never share state. A RemotingException is logged
 * rather than propagated; any other exception from the proxy is not caught.
 */
namespace RapidRedact.Processes
{
	using System.Runtime.Remoting;
	using System.Threading;
	using OCL_Logging;

	/// <remarks>
	/// This class notifies the launcher through its remoting proxy, each notification on its own thread.
	/// </remarks>
	internal class LauncherNotificationHelper
	{
		/// <summary>
		/// Per-notification state: the static entry point sets it before the thread starts, and
		/// after that only that thread reads it. Fields a given notification doesn't use keep their
		/// defaults.
		/// </summary>
		private LauncherProxy proxy;
		private int jobID;
		private JobResult result;
		private bool force;

		public static void JobComplete(LauncherProxy proxy, int jobID, JobResult result)
		{
			LauncherNotificationHelper helper = new LauncherNotificationHelper(proxy);
			helper.jobID = jobID;
			helper.result = result;
			// A new Thread is foreground by default, so the process does not exit until this
			// remoting call returns or fails.
			Thread t = new Thread(helper.NotifyLauncher_JobComplete);
			t.Start();
		}

		public static void PrintAbort(LauncherProxy proxy)
		{
			LauncherNotificationHelper helper = new LauncherNotificationHelper(proxy);
			Thread t = new Thread(helper.NotifyLauncher_PrintAbort);
			t.Start();
		}

		public static void ShutDown(LauncherProxy proxy, bool force)
		{
			LauncherNotificationHelper helper = new LauncherNotificationHelper(proxy);
			helper.force = force;
			Thread t = new Thread(helper.NotifyLauncher_ShutDown);
			t.Start();
		}

		public static void RedactProject(LauncherProxy proxy, ProjectSourceType sourceType, string sourceData)
		{
			LauncherNotificationHelper helper = new LauncherNotificationHelper(proxy);
			helper.SourceType = sourceType;
			helper.SourceData = sourceData;
			Thread t = new Thread(helper.NotifyLauncher_RedactProject);
			t.Start();
		}

		private LauncherNotificationHelper(LauncherProxy proxy)
		{
			this.proxy = proxy;
		}

		private void NotifyLauncher_JobComplete()
		{
			Log.Verbose(string.Format(@"Notifying launcher that job {0} completed with result {1}", jobID, result));
			try
			{
				proxy.JobComplete(jobID, result);
				Log.Info(@"Notified launcher successfully.");
			}
			catch (RemotingException x)
			{
				Log.Info(string.Format("Failed to notify launcher that job is complete; launcher may have responded by closing.\n{0}", x.Message));
			}
		}

		private void NotifyLauncher_PrintAbort()
		{
			Log.Verbose(@"Notifying launcher that an abort message was received from the printer driver");
			try
			{
				proxy.PrintAbort();
				Log.Info(@"Notified launcher successfully.");
			}
			catch (RemotingException x)
			{
				Log.Info(@"Notified launcher successfully? " + x.Message);
			}
		}

		private void NotifyLauncher_ShutDown()
		{
			Log.Verbose(string.Format(@"Notifying launcher of shut down, with force = {0}", force));
			try
			{
				proxy.ShutDown(force);
				Log.Info(@"Notified launcher successfully.");
			}
			catch (RemotingException x)
			{
				Log.Info(@"Notified launcher successfully? " + x.Message);
			}
		}

		private void NotifyLauncher_RedactProject()
		{
			Log.Verbose(string.Format(@"Notifying launcher of Redact Project '{0}' ({1})", SourceType, SourceData));
			try
			{
				proxy.RedactProject(SourceType, SourceData);
				Log.Info(@"Notified launcher successfully.");
			}
			catch (RemotingException x)
			{
				Log.Info(@"Notified launcher successfully? " + x.Message);
			}
		}

		private ProjectSourceType SourceType { get; set; }
		private string SourceData { get; set; }
	}
}
