using OCL_ECM;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using OCL_Logging;
using RapidRedact.SearchTargets;

namespace RapidRedact
{
    public class RedactProjectEventArgs : EventArgs
    {
        public RedactProjectEventArgs(ProjectSourceType sourceType, string sourceData)
        {
            SourceType = sourceType;
            SourceData = sourceData;
        }

        public ProjectSourceType SourceType { get; set; }
        public string SourceData { get; set; }
    }

    /// <summary>
    /// A list of documents (PDFs) that the user is constructing for redaction.  The documents
    /// for a single project may all be from one source or may be from multiple sources
    /// (eg, ECM and Content Manager).
    /// </summary>
    public class Project
    {
        /// <summary>
        /// Get-only, so Json.NET fills this same dictionary in place when loading. The items'
        /// Project back-references are not in the file; Load restores them.
        /// </summary>
        public Dictionary<string, ProjectItem> Items { get; } = new Dictionary<string, ProjectItem>();
        
        /// <summary>
        /// Used by Json.NET in Load. Id, Version and the rest come only from the file, so any the
        /// file omits stay at their defaults (null, 0, false).
        /// </summary>
        public Project()
        {
        }

        public Project(ProjectSourceType source, string title, object tag, bool showProjectStatus = true)
        {
            Version = 1;
            // Upper-case GUID text. SaveToDir also names the file from it, e.g.
            // 3F2504E0-4F89-11D3-9A0C-0305E82C3301.redactProj.
            Id = Guid.NewGuid().ToString().ToUpper();
            Title = title;
            Tag = tag;
            Source = source;
            Status = showProjectStatus;
        }

        /// <summary>
        /// Saved project file version
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Unique project ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Title specified when project created
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Unique Redaction Targets for this project
        /// </summary>
        public string RedactionTargetsXml { get; set; }

        /// <summary>
        /// Unique Template for this project
        /// </summary>
        public string RedactionTemplateXml { get; set; }

        /// <summary>
        /// Only show the project status during the wizard.  Once set for a project,
        /// the subsequent wizards don't ask to show/hide the project status.
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// Type of Project.  All items in a project must be from the same source - we don't
        /// currently support multiple sources in the one project.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ProjectSourceType Source { get; set; }

        /// <summary>
        /// Returns the English localized name of the source type.
        /// </summary>
        public string SourceName
        {
            get
            {
                // An unknown source is logged before throwing, so the failure shows in the log
                // even if the caller swallows the exception.
                switch (Source)
                {
                    case ProjectSourceType.FileSystem:
                        return "File System";
                    case ProjectSourceType.ECM:
                        return "ECM";
                    case ProjectSourceType.ContentManager:
                        return "Content Manager";
                    default:
                        Log.Error($"SourceName: Unsupported project source type '{Source}'");
                        throw new IndexOutOfRangeException($"Unsupported project source type '{Source}'");
                }
            }
        }

        /// <summary>
        /// Tag for the project.  What this represents depends on the project Source.  Hence the
        /// constructor requires a ProjectSourceType.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// The default save location for a project - a simple dir setting since a project runs
        /// on a single machine with a known fs.
        /// </summary>
        public string DefaultSaveLocation { get; set; }

        /// <summary>
        /// The save location for the completed project.
        /// </summary>
        public string SaveLocation { get; set; }

        /// <summary>
        /// Subscriptions Proj.  This is a temporary hack between old (Azure) ECM and intended future S3 ECM
        /// redacted document retrieval - not instance level yet.
        /// </summary>
        public EcmIntegrationConfig EcmIntegrationConfig { get; set; }

        /// <summary>
        /// Content Manager parameter container needed for retrieving latest redacted document
        /// </summary>
        public ContentManagerConfig ContentManagerConfig { get; set; }

        /// <summary>
        /// Dir processing location for originals.
        /// </summary>
        public string Originals { get; set; }

        /// <summary>
        /// Dir processing location for working copies.
        /// </summary>
        public string WorkingCopies { get; set; }

        /// <summary>
        /// Dir processing location for processed or finalized originals.
        /// </summary>        
        public string ProcessedOriginals { get; set; }

        /// <summary>
        /// Dir processing location for redacted copies.
        /// </summary>
        public string RedactedCopies { get; set; }

        /// <summary>
        /// Dir processing location for redaction decision log files.
        /// </summary>
        public string AuditCopies { get; set; }
        
        /// <summary>
        /// Dir processing location for redaction reports.
        /// </summary>
        public string Reports { get; set; }


        public void Persist()
        {
            switch (Source)
            {
                case ProjectSourceType.FileSystem:
                    // Nothing to persist.
                    break;
                case ProjectSourceType.ECM:
                    break;
                case ProjectSourceType.ContentManager:
                    // Nothing to persist.
                    break;
                default:
                    Log.Error($"Persist: Unsupported project source type '{Source}'");
                    break;
            }
        }

        public string SaveToDir(string dirPath)
        {
            Log.Count("SaveToDir");
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            // There is one file per project Id, so saving the same project again into the same
            // folder replaces its earlier file.
            string filePath = Path.Combine(dirPath, $"{Id}.redactProj");
            SaveToFile(filePath);

            return filePath;
        }

        public void SaveToFile(string filePath)
        {
            Log.Verbose($"Saving Project '{Id}' to '{filePath}'");
            // Null properties are left out of the file, such as unset configs or the nullable page
            // counts. Load then sees them as absent and leaves them null.
            JsonSerializerSettings serialiseSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            // Tag is typed object, so Load returns it as a Json.NET value such as JObject or a
            // primitive, not as the type it held when saved.
            string json = JsonConvert.SerializeObject(this, Formatting.Indented, serialiseSettings);
            File.WriteAllText(filePath, json);
        }

        public static Project Load(string filePath)
        {
            Log.Verbose($"Loading Project from '{filePath}'");
            string json = File.ReadAllText(filePath);
            // An empty file, or the JSON text null, yields null here, and the loop below then
            // throws.
            Project project = JsonConvert.DeserializeObject<Project>(json);

            // Lookback for project in ProjectItem - set when needed for EcmDocument persistence
            foreach (KeyValuePair<string, ProjectItem> pair in project.Items)
            {
                pair.Value.Project = project;
            }

            return project;
        }

        /// <summary>
        /// Directory where we persist redact project files for later use.
        /// </summary>
        public static string PersistedProjectsDir => Path.Combine(Path.GetDirectoryName(Log.CurrentLogsDirectory), "Persisted Projects");

        /// <summary>
        /// Converts the project's targets XML to a list of search targets.
        /// </summary>
        public List<SearchTarget> GetRedactionTargets()
        {
            // No targets yields a new empty list, never null.
            if (String.IsNullOrEmpty(RedactionTargetsXml))
            {
                return new List<SearchTarget>();
            }

            // Targets live only as XML, so edits to the returned list take effect only once they
            // are passed back through SetRedactionTargets.
            var targetHelper = new SearchTargetXmlHelper(RedactionTargetsXml);
            return targetHelper.SearchTargets;
        }

        // Convert SearchTarget list to XMl doc
        public void SetRedactionTargets(List<SearchTarget> searchTargets)
        {
            var searchTargetsHelper = new SearchTargetXmlHelper(searchTargets);
            RedactionTargetsXml = searchTargetsHelper.GetXml();
        }

        public Template GetRedactionTemplate()
        {
            // Unlike the targets, a missing template yields null, so callers must check for it.
            if (string.IsNullOrEmpty(RedactionTemplateXml))
            {
                return null;
            }
            return TemplateHelper.GetTemplate(RedactionTemplateXml);
        }

        public void SetRedactionTemplate(Template template)
        {
            RedactionTemplateXml = TemplateHelper.GetXml(template);
        }
    }

    /// <summary>
    /// One document in a project. Source decides which of FilePath, EcmDocument or
    /// ContentManagerItem holds the document, and each constructor sets exactly one of them.
    /// </summary>
    public class ProjectItem
    {
        private ProjectItemStatus _status;

        /// <summary>
        /// For Json.NET. Project stays null until Project.Load sets it.
        /// </summary>
        public ProjectItem()
        {
        }

        /// <summary>
        /// Raised on every Status assignment, even when the value is unchanged. It carries plain
        /// EventArgs, not the property name.
        /// </summary>
        public event EventHandler PropertyChanged;

        public ProjectItem(Project project, string filePath)
        {
            Project = project;
            Source = ProjectSourceType.FileSystem;
            FilePath = filePath;
        }

        public ProjectItem(Project project, EcmDocument document)
        {
            Project = project;
            Source = ProjectSourceType.ECM;
            EcmDocument = document;
        }

        public ProjectItem(Project project, ContentManagerItem item)
        {
            Project = project;
            Source = ProjectSourceType.ContentManager;
            ContentManagerItem = item;
        }

        public string FilePath { get; set; }
        public EcmDocument EcmDocument { get; set; }
        public ContentManagerItem ContentManagerItem { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ProjectSourceType Source { get; set; }
        
        [JsonConverter(typeof(StringEnumConverter))]
        public ProjectItemStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                PropertyChanged?.Invoke(this, new EventArgs());
            }
        }

        public int? TotalPages { get; set; }

        public int? PagesWithRedactions { get; set; }

        public int? TotalRedactions { get; set; }

        // Lookback into Project where project item is defined, for saving ECM key later if needed
        [JsonIgnore]
        public Project Project { get; set; }

        /// <summary>
        /// Returns the file path, ECM document Id or Content Manager Uri according to Source.
        /// Throws NullReferenceException if the matching member is null.
        /// </summary>
        public string GetId()
        {
            switch (Source)
            {
                case ProjectSourceType.FileSystem:
                    return FilePath;

                case ProjectSourceType.ECM:
                    return EcmDocument.Id;

                case ProjectSourceType.ContentManager:
                    return ContentManagerItem.Uri;

                default:
                    throw new Exception($"Unsupported project source type '{Source}'");
            }
        }
    }
}
