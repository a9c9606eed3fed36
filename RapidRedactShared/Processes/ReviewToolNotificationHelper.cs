/*
 * Sends a shutdown request to a review tool proxy on a new thread, so the caller does not wait for
 * the remote call. The force flag is set on the helper before the thread starts, and the thread
 * reads it when it runs. A RemotingException from the call is logged at info level; no other
 * exception is caught.
 */
using System.Threading;
using OCL_Logging;

namespace RapidRedact.Processes
{
    internal class ReviewToolNotificationHelper
    {
        private ReviewToolProxy proxy;
        private bool force;

        public static void ShutDown(ReviewToolProxy reviewToolProxy, bool force)
        {
            var helper = new ReviewToolNotificationHelper(reviewToolProxy) { force = force };
            Thread thread = new Thread(helper.NotifyReviewTool_ShutDown);
            thread.Start();
        }

        private ReviewToolNotificationHelper(ReviewToolProxy reviewToolProxy)
        {
            proxy = reviewToolProxy;
        }

        private void NotifyReviewTool_ShutDown()
        {
            Log.Verbose($"Notifying Review Tool of shut down, with force = {force}");
            try
            {
                proxy.ShutDown(force);
                Log.Info($"Notified Review Tool successfully.");
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                // A broken remote call is logged as uncertain rather than as an error, since the
                // request may already have reached the tool.
                Log.Info($"Notified Review Tool successfully? {ex.Message}");
            }
        }
    }
}
