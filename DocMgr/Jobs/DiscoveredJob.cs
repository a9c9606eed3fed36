/*
 * Placeholder job registered for a job id learned from a running tool or from a completion notice;
 * it is created already sent, so Start only logs an error.
 */
namespace DocMgr.Jobs
{
    using OCL_Logging;
    using RapidRedact.Processes;

    internal class DiscoveredJob : DocMgrJob
    {
        internal DiscoveredJob(int id, ReviewToolInvocation tool) : base(id, tool, null)
        {
            Sent = true;
        }

        /// <summary>
        /// Used by MarkAsCompleted for an unknown id; being both completed and sent lets it be
        /// disposed straight away.
        /// </summary>
        internal DiscoveredJob(int id) : base(id, null)
        {
            Completed = true;
            Sent = true;
        }

        public override void Start()
        {
            Log.Error("Attempt to start discovered job");
        }
    }
}
