namespace RapidRedact.Tests
{
    /// <summary>
    /// The test process as a launcher: it serves LauncherProxy once (a process can register a port only once) and
    /// hands each call to the handlers of the test class that is running (none between classes).
    /// </summary>
    internal static class TestLauncher
    {
        private static JobCompleteHandler jobComplete;
        private static PrintAbortHandler printAbort;
        private static ShutDownHandler shutDown;
        private static RedactProjectHandler redactProject;
        private static bool served;

        public static void Serve(JobCompleteHandler jobCompleteHandler, PrintAbortHandler printAbortHandler,
            ShutDownHandler shutDownHandler, RedactProjectHandler redactProjectHandler)
        {
            // The handlers are replaced on every call, including after the server is registered.
            // Each test class's handlers therefore get the calls, and passing nulls makes calls go
            // nowhere.
            jobComplete = jobCompleteHandler;
            printAbort = printAbortHandler;
            shutDown = shutDownHandler;
            redactProject = redactProjectHandler;
            lock (typeof(TestLauncher))
            {
                if (served)
                    return;
                served = true;
                // The lambdas read the static fields at call time, so later calls to Serve take
                // effect without registering again.
                LauncherProxy.RegisterServer((s, e) => jobComplete?.Invoke(s, e), (s, e) => printAbort?.Invoke(s, e),
                    (s, e) => shutDown?.Invoke(s, e), (s, e) => redactProject?.Invoke(s, e));
            }
        }
    }
}
