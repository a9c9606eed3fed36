using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace RapidRedact.Tests
{
    /// <summary>
    /// The test process as the Document Manager: it serves DocumentManagerProxy once (a process can register a
    /// port only once) and counts help requests; <see cref="Invocation"/> reaches it as the programs reach DocMgr.
    /// </summary>
    internal static class TestDocMgr
    {
        public static int HelpRequests;
        private static bool served;

        public static DocumentManagerInvocation Invocation(Notifier notifier)
        {
            lock (typeof(TestDocMgr))
            {
                if (!served)
                {
                    DocumentManagerProxy.RegisterServer(null, null, null, null, null, null, (s, e) => HelpRequests++, null, null);
                    served = true;
                }
            }
            RuntimeHelpers.RunClassConstructor(typeof(Invocation).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(DocumentManagerInvocation).TypeHandle);
            var documentManager = (DocumentManagerInvocation)FormatterServices.GetUninitializedObject(typeof(DocumentManagerInvocation));
            const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            typeof(Invocation).GetField("process", Any).SetValue(documentManager, Process.GetCurrentProcess());
            typeof(Invocation).GetField("notifier", Any).SetValue(documentManager, notifier);
            typeof(DocumentManagerInvocation).GetField("proxy", Any).SetValue(documentManager, Activator.GetObject(
                typeof(DocumentManagerProxy), $"ipc://RR_Document_Manager_{Process.GetCurrentProcess().Id}/DocumentManagement"));
            return documentManager;
        }
    }
}
