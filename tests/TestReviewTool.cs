using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using RapidRedact.Processes;

namespace RapidRedact.Tests
{
    /// <summary>
    /// The test process as a Review Tool: it serves ReviewToolProxy once (a process can register a port only once)
    /// and records what it is sent; <see cref="Invocation"/> reaches it as DocMgr reaches a running Review Tool.
    /// </summary>
    internal static class TestReviewTool
    {
        public static readonly List<string> Calls = new List<string>();
        /// <summary>
        /// This is the job id the fourth handler answers with; set it before the call that asks for
        /// it.
        /// </summary>
        public static int JobId = 42;
        private static ReviewToolInvocation invocation;

        public static ReviewToolInvocation Invocation
        {
            get
            {
                // Calls is the lock for both the one-time setup and the recording of calls.
                lock (Calls)
                {
                    if (invocation == null)
                    {
                        try
                        {
                            // The fourth handler answers the request rather than recording it.
                            ReviewToolProxy.RegisterServer(
                                (sender, e) => Record($"page {e.PageNum}/{e.TotalPages} {e.FilePath}"),
                                (sender, e) => Record($"all pages sent {e.DocumentComplete}"),
                                (sender, e) => Record($"message {e.Title}: {e.Text}"),
                                (sender, e) => e.JobID = JobId,
                                (sender, e) => Record($"shut down {e.Force}"));
                        }
                        catch (Exception) when (ChannelServices.GetChannel($"RR_Reviewing_Tool_{Process.GetCurrentProcess().Id}") != null)
                        {
                            // Another test serves it already; the handlers are added all the same.
                        }
                        // ReviewToolInvocation's constructor is not public, so it is created
                        // through reflection.
                        invocation = (ReviewToolInvocation)Activator.CreateInstance(typeof(ReviewToolInvocation),
                            BindingFlags.NonPublic | BindingFlags.Instance, null,
                            new object[] { Process.GetCurrentProcess(), new MessageBoxNotifier(null) }, null);
                    }
                    return invocation;
                }
            }
        }

        private static void Record(string call)
        {
            // The handlers may run on remoting threads while a test reads Calls.
            lock (Calls)
                Calls.Add(call);
        }
    }
}
