// Stand-in for the connection and request parameter types of the outside OCL_ECM client library.
using System;
using System.Collections.Generic;

namespace OCL_ECM
{
    /// <summary>How the suite signs in to ECM (kept in its settings).</summary>
    public enum AuthMethod
    {
        FormsAuthentication,
        IntegratedWindows,
        OAuth
    }

    public enum EcmAuthType
    {
        Windows,
        Credentials
    }

    public class EcmParams
    {
        public EcmParams(string serverUrl)
        {
            ServerUrl = serverUrl;
        }

        public EcmAuthType AuthType { get; set; }

        public EcmOAuthParams OAuthParams { get; set; }

        internal string ServerUrl { get; }

        /// <summary>The user name given at a forms sign-in.</summary>
        internal string Username { get; set; }
    }

    public class EcmOAuthParams
    {
        public EcmOAuthParams(string clientId)
        {
            ClientId = clientId;
        }

        internal string ClientId { get; }
    }

    public class EcmUploadDocumentParams
    {
        public EcmUploadDocumentParams(string folderId, string filePath)
        {
            FolderId = folderId;
            FilePath = filePath;
        }

        public string Name { get; set; }
        public string DefinitionId { get; set; }
        public bool CorporateValue { get; set; }
        public bool Publish { get; set; }

        internal string FolderId { get; }
        internal string FilePath { get; }
    }

    public class EcmReleaseDocumentVersionParams
    {
        public EcmReleaseDocumentVersionParams(string filePath)
        {
            FilePath = filePath;
        }

        public bool CorporateValue { get; set; }
        public bool Publish { get; set; }

        internal string FilePath { get; }
    }

    /// <summary>A link to make from an existing document to a newly uploaded one.</summary>
    public class EcmLinkParams
    {
        public EcmLinkParams(string sourceDocumentId, string linkTypeId, bool system)
        {
            SourceDocumentId = sourceDocumentId;
            LinkTypeId = linkTypeId;
            System = system;
        }

        internal string SourceDocumentId { get; }
        internal string LinkTypeId { get; }
        internal bool System { get; }
    }

    public class EcmBatchUploadParams
    {
        public List<Tuple<EcmUploadDocumentParams, EcmLinkParams>> BatchItems { get; } =
            new List<Tuple<EcmUploadDocumentParams, EcmLinkParams>>();
    }

    public class EcmUploadResult
    {
        public bool Succeeded { get; internal set; }
        public Exception Exception { get; internal set; }
        public string NewDocumentId { get; internal set; }
    }
}
