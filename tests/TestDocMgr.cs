using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("RapidRedact.Tests.DocMgrTestsFirst", "RedactionSuite.Tests")]

namespace RapidRedact.Tests
{
    /// <summary>Runs the Document Manager's tests first: its form must serve DocumentManagerProxy itself.</summary>
    public class DocMgrTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // OrderBy is stable: DocMgrTests' collections come first and the rest keep their
            // order. The match is on the collection's display name.
            return testCollections.OrderBy(collection => collection.DisplayName.Contains(nameof(DocMgrTests)) ? 0 : 1);
        }
    }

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
            // This lock makes sure the server is registered only once, even when test collections
            // run in parallel.
            lock (typeof(TestDocMgr))
            {
                if (!served)
                {
                    served = true;
                    try
                    {
                        // The exception is swallowed only when a channel of this process's name
                        // already exists. Any other failure propagates.
                        DocumentManagerProxy.RegisterServer(null, null, null, null, null, null, (s, e) => HelpRequests++, null, null);
                    }
                    catch (Exception) when (ChannelServices.GetChannel($"RR_Document_Manager_{Process.GetCurrentProcess().Id}") != null)
                    {
                        // A DocMgr form of another test serves it already; the handler is added all the same.
                    }
                }
            }
            // GetUninitializedObject below skips the instance constructor. The static constructors
            // are run by hand so static state is still set up.
            RuntimeHelpers.RunClassConstructor(typeof(Invocation).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(DocumentManagerInvocation).TypeHandle);
            var documentManager = (DocumentManagerInvocation)FormatterServices.GetUninitializedObject(typeof(DocumentManagerInvocation));
            const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            // "process" and "notifier" are private fields of the base class, and GetField on the
            // derived type does not return a base's private fields.
            typeof(Invocation).GetField("process", Any).SetValue(documentManager, Process.GetCurrentProcess());
            typeof(Invocation).GetField("notifier", Any).SetValue(documentManager, notifier);
            // Activator.GetObject only builds a remoting proxy for the URL; nothing is contacted
            // until the first call.
            typeof(DocumentManagerInvocation).GetField("proxy", Any).SetValue(documentManager, Activator.GetObject(
                typeof(DocumentManagerProxy), $"ipc://RR_Document_Manager_{Process.GetCurrentProcess().Id}/DocumentManagement"));
            return documentManager;
        }
    }
}
