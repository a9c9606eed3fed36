using System;
using OCL_CommandLine;

namespace DocMgr
{
    /// <summary>
    /// A command line specific to the Document Manager.
    /// </summary>
    internal class DocMgrCommandLine : CommandLine
    {
        /// <summary>
        /// Passes an empty option array, so no Document Manager options are registered.
        /// </summary>
        public DocMgrCommandLine(string[] args)
            : base(args, Array.Empty<IOption>())
        {
        }
    }
}
