using System.ComponentModel;
using DocMgr.Jobs;
using OCL_Logging;

namespace DocMgr
{
    /// <summary>
    /// The main form.
    /// </summary>
    /// <para>It connects to the DocMgr protocol, which receives messages from the
    /// printer driver. Therefore both need to be on the same thread.</para>
    public partial class MainDocMgrForm
    {
        /// <summary>
        /// Runs job.Start on a worker thread so the form's thread stays free for protocol messages.
        /// An exception from Start is only logged when the worker completes; it is not rethrown.
        /// </summary>
        private static void RunJobInBackground(DocMgrJob job)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    Log.Error(e.Error, $"Failed to run job {job.Id}");
                }
            };
            worker.RunWorkerAsync(job);
        }

        private static void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DocMgrJob job = e.Argument as DocMgrJob;
            job.Start();
        }
    }
}
