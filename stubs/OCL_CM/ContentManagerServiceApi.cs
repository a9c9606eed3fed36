// Stand-in for the outside OCL_CM_Service_API library (Content Manager through its web Service API). The
// workgroup server is a Content Manager store folder (a file:// URL or a plain path; see CmStore.cs). A folder
// has no accounts: access follows its file permissions, and the user name is recorded on the revisions made.
using System;
using System.Collections.Generic;
using OCL_CM_Common;
using OCL_Logging;

namespace OCL_CM_Service_API
{
    /// <summary>How the suite signs in to the Service API (kept in its settings).</summary>
    public enum AuthMethod
    {
        Windows,
        Basic
    }

    public class ConnectParams
    {
        public string WorkgroupServer { get; set; }

        /// <summary>The user name given at a Basic sign-in; the Windows user otherwise.</summary>
        internal string Username { get; set; }
    }

    public sealed class ContentManagerServiceApi : CmStoreConnection
    {
        private ContentManagerServiceApi(CmStore store) : base(store)
        {
        }

        public static CmConnectResult Connect(ConnectParams connectParams, out ContentManagerServiceApi connection)
        {
            connection = null;
            try
            {
                string userName = string.IsNullOrWhiteSpace(connectParams.Username) ? Environment.UserName : connectParams.Username.Trim();
                var store = new CmStore(CmStore.ResolveFolder(connectParams.WorkgroupServer), userName);
                connection = new ContentManagerServiceApi(store);
                return new CmConnectResult { Connected = true, Message = $"Connected to Content Manager '{connectParams.WorkgroupServer}'" };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Content Manager: can't connect through the Service API");
                return new CmConnectResult { Connected = false, Exception = ex, Message = ex.Message };
            }
        }
    }
}
