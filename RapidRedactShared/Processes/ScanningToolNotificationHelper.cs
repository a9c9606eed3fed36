/*
 * Sends a shutdown request to a scanning tool proxy on a new thread, so the caller does not wait
 * for the remote call. The helper holds the proxy and force flag for that thread, and force is set
 * through the initializer before Start. A RemotingException from the call is only logged at info
 * level; no other exception is caught.
 */
using System.Threading;
using OCL_Logging;

namespace RapidRedact.Processes
{
    internal class ScanningToolNotificationHelper
    {
        private ScanningToolProxy proxy;
        private bool force;
        
        public static void ShutDown(ScanningToolProxy proxy, bool force)
        {
            var helper = new ScanningToolNotificationHelper(proxy) {force = force};
            Thread thread = new Thread(helper.NotifyScanningTool_ShutDown);
            
            thread.Start();
        }

        private ScanningToolNotificationHelper(ScanningToolProxy proxy)
        {
            this.proxy = proxy;
        }
        
        private void NotifyScanningTool_ShutDown()
        {
            Log.Verbose($"Notifying Scanning Tool of shut down, with force = {force}");
            try
            {
                proxy.ShutDown(force);
                Log.Info("Notified Scanning Tool successfully.");
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                // Logged at info level with a question because the tool may have received the
                // request even though the remote call failed.
                Log.Info($"Notified Scanning Tool successfully? {ex.Message}");
            }
        }
    }
}
