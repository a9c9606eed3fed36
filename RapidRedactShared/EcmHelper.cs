/*
 * Connects the redaction client to an ECM server and converts between the server's folders, files,
 * documents and catalogue fields and local Project objects. Every method shares one lazily created
 * Ecm connection through EcmInstance, and the configured auth method decides how that connection
 * is built. A project can be built from a folder, from a file's spine documents, or from a file
 * whose Redact Variables electronic object names the project document and the containers for
 * originals and for each kind of output. Saving writes the project back either as a new version of
 * that document or as a new document, whose id is then stored in the variables. Output documents
 * are uploaded into folders resolved from "ECM:" paths or from relative paths, and each is linked
 * to its original. Integration settings persist as versioned JSON files, and redact definitions
 * are cached once LoadRedactDefinitions has run.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

using OCL_Logging;
using OCL_ECM;
using OCL_UI;
using OCL_ECM_UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RapidRedact.Processes;
using RapidRedact.Properties;

namespace RapidRedact
{
    /// <summary>
    /// All state is held in static fields, so one connection, one cached link id and one pair of
    /// configs serve the whole process.
    /// </summary>
    public static class EcmHelper
    {
        /// <summary>
        /// Cached connection. It stays null until an authentication succeeds, so a cancelled login
        /// is retried on the next access.
        /// </summary>
        private static Ecm _ecmInstance;
        private static EcmIntegrationConfig _defaultConfig;
        private static EcmIntegrationConfig _documentConfig;
        /// <summary>
        /// Output link type id chosen by GetRedactOutputLinkId. Once set it is never cleared,
        /// including when it holds the fallback value.
        /// </summary>
        private static string _linkId;
        /// <summary>
        /// When a config file is loaded with a Version other than this, it is replaced with fresh
        /// defaults.
        /// </summary>
        private const int _currentConfigVersion = 1;
        /// <summary>
        /// Marks a path as a reference to an ECM object rather than a local or relative path.
        /// IsEcmPath matches it in any letter case.
        /// </summary>
        private const string _ecmPrefix = "ECM:";
        /// <summary>
        /// Link type ids. The output link is used when the server lists it, and the rendition link
        /// otherwise.
        /// </summary>
        private const string _renditionLinkId = "dsltA8";
        private const string _redactOutputLinkId = "dsltA10";
        private const string _documentDefinitionId = "dotdA9";
        private const string _redactClientId = "redact-client";
        /// <summary>
        /// Colon-form internal definition names. They are also the canonical keys of
        /// RedactDefinitionsByName, and LoadRedactDefinitions folds the underscore spellings
        /// declared below onto them.
        /// </summary>
        private const string _redactedDefinitionName = "redact:type:finaldoc";
        private const string _auditDefinitionName = "redact:type:auditdoc";
        private const string _workingDefinitionName = "redact:type:workingdoc";
        private const string _reportDefinitionName = "redact:type:reportdoc";
        private const string _opengovFileDefinitionName = "ois:type:opengovfile";
        /// <summary>
        /// Type strings compared with child.Type, and also with a definition's InternalName. The
        /// value "file" selects the plain-file path in CreateProjectFromEcmFile.
        /// </summary>
        private const string _fileTypeName = "file";
        private const string _documentTypeName = "document";
        /// <summary>
        /// Alternative spellings accepted for the same definitions. The opengov file definition has
        /// only two spellings, and CreateProjectFromEcmFile matches both.
        /// </summary>
        private const string _redactedDefinitionName2 = "redact_type_final_doc";
        private const string _auditDefinitionName2 = "redact_type_audit_doc";
        private const string _workingDefinitionName2 = "redact_type_working_doc";
        private const string _reportDefinitionName2 = "redact_type_report_doc";
        private const string _opengovFileDefinitionName2 = "ois_type_opengov_file";
        private const string _redactedDefinitionName3 = "redact_final_document";
        private const string _auditDefinitionName3 = "redact_audit_document";
        private const string _workingDefinitionName3 = "redact_working_document";
        private const string _reportDefinitionName3 = "redact_report";
        /// <summary>
        /// Catalogue field internal names that are read from and written to the Redact Variables
        /// electronic object. Each field matches under either this colon form or the underscore
        /// form below.
        /// </summary>
        private const string _projectFieldName = "redact:field:project";
        private const string _variablesFieldName = "redact:field:variables";
        private const string _inputContainerFieldName = "redact:field:inputcontainer";
        private const string _processedOriginalsContainerFieldName = "redact:field:processedoriginalscontainer";
        private const string _workingCopiesContainerFieldName = "redact:field:workingcopiescontainer";
        private const string _finalisedCopiesContainerFieldName = "redact:field:finalisedcopiescontainer";
        private const string _auditCopiesContainerFieldName = "redact:field:auditcopiescontainer";
        private const string _reportsContainerFieldName = "redact:field:reportscontainer";
        private const string _projectFieldName2 = "redact_project";
        private const string _variablesFieldName2 = "redact_variables";
        private const string _inputContainerFieldName2 = "redact_input_container";
        private const string _processedOriginalsContainerFieldName2 = "redact_processed_originals_container";
        private const string _workingCopiesContainerFieldName2 = "redact_working_copies_container";
        private const string _finalisedCopiesContainerFieldName2 = "redact_finalised_copies_container";
        private const string _auditCopiesContainerFieldName2 = "redact_audit_copies_container";
        private const string _reportsContainerFieldName2 = "redact_reports_container";

        /// <summary>
        /// Forces the lazy connection to be created, which for forms authentication can show a
        /// login dialog. False means no connection could be made or the user cancelled the login.
        /// </summary>
        public static bool EnsureConnected()
        {
            return EcmInstance != null;
        }

        public static Ecm EcmInstance
        {
            get
            {
                // A connection is built only when none is cached. A failed or cancelled attempt
                // leaves the field null, so the next access tries again.
                if (_ecmInstance == null)
                {
                    // These params are used only by the integrated Windows and OAuth branches; the
                    // forms branch takes its connection from the dialog instead.
                    EcmParams ecmParams = new EcmParams(Settings.EcmServerUrl);
                    
                    // An auth method not handled by a case leaves the connection null, which
                    // callers see the same way as a failed login.
                    switch (Settings.EcmAuthMethod)
                    {
                        case AuthMethod.FormsAuthentication:
                            FormAuthentication auth = new FormAuthentication(Resources.Icon, Settings.EcmServerUrl)
                            {
                                AuthMethod = Settings.EcmAuthMethod,
                                Username = Settings.EcmUsername
                            };

                            ProcessLauncher.TrySetForegroundWindow(auth);

                            // Cancelling returns null without caching anything, so every later
                            // access shows the dialog again.
                            if (auth.ShowDialog() != DialogResult.OK)
                            {
                                auth.Dispose();
                                return null;
                            }

                            // Stores the method and username chosen in the dialog back into
                            // settings, so the next prompt starts from them.
                            Settings.EcmAuthMethod = auth.AuthMethod;
                            Settings.EcmUsername = auth.Username;
                            _ecmInstance = auth.EcmInstance;
                            auth.Dispose();
                            break;

                        case AuthMethod.IntegratedWindows:
                            _ecmInstance = new Ecm(ecmParams);
                            break;

                        case AuthMethod.OAuth:
                            // OAuth uses the credentials auth type together with the client id
                            // from settings.
                            ecmParams.AuthType = EcmAuthType.Credentials;
                            ecmParams.OAuthParams = new EcmOAuthParams(Settings.EcmRedactClientId);
                            _ecmInstance = new Ecm(ecmParams);
                            break;
                    }
                }

                return _ecmInstance;
            }
            set
            {
                // Assigning a different instance disposes the old one, while reassigning the same
                // instance does nothing. Assigning null disposes the current connection, and the
                // next get reconnects.
                if (_ecmInstance != null && _ecmInstance != value)
                {
                    _ecmInstance.Dispose();
                }

                _ecmInstance = value;
            }
        }
        

        public static EcmIntegrationConfig DefaultConfig
        {
            get
            {
                // On first use the default config is loaded from its file or created. After that
                // the cached object is only a template, and every getter call returns a fresh copy
                // of it.
                if (_defaultConfig == null)
                {
                    InitializeDefaultConfig();
                }

                // A copy: each project changes its own config
                return JsonConvert.DeserializeObject<EcmIntegrationConfig>(JsonConvert.SerializeObject(_defaultConfig));
            }
            set
            {
                _defaultConfig = value;
            }
        }

        public static EcmIntegrationConfig DocumentConfig
        {
            get
            {
                // Unlike DefaultConfig, this returns the shared cached object. Changes made by one
                // caller are seen by all others until DocumentConfig is assigned again.
                if (_documentConfig == null)
                {
                    InitializeDocumentConfig();
                }

                return _documentConfig;
            }
            set
            {
                _documentConfig = value;
            }
        }

        /// <summary>
        /// Set by InitializeDefaultConfig and InitializeDocumentConfig when the matching config
        /// property is first read.
        /// </summary>
        public static string DefaultConfigFilePath { get; set; }

        public static string DocumentConfigFilePath { get; set; }

        /// <summary>
        /// Writes indented JSON, leaves out null properties and creates the directory if needed.
        /// Any failure is logged and swallowed, so the caller cannot tell whether the file was
        /// written.
        /// </summary>
        public static void SaveConfig(EcmIntegrationConfig config, string configFilePath)
        {
            try
            {
                Log.Verbose($"Saving ECM integration config: {configFilePath}");
                JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                string configText = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented, settings);
                string configDir = Path.GetDirectoryName(configFilePath);
                if (!Directory.Exists(configDir))
                {
                    Directory.CreateDirectory(configDir);
                }
                File.WriteAllText(configFilePath, configText);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during SaveConfig");
            }
        }

        public static string DocumentDefinitionId
        {
            get
            {
                return _documentDefinitionId;
            }
        }

        public static string RedactedDefinitionName
        {
            get
            {
                return _redactedDefinitionName;
            }
        }

        public static string AuditDefinitionName
        {
            get
            {
                return _auditDefinitionName;
            }
        }

        public static string WorkingDefinitionName
        {
            get
            {
                return _workingDefinitionName;
            }
        }

        public static string ReportDefinitionName
        {
            get
            {
                return _reportDefinitionName;
            }
        }

        /// <summary>
        /// Both dictionaries stay null until LoadRedactDefinitions runs. After that they hold only
        /// the four kinds of redact definition found on the server.
        /// </summary>
        public static Dictionary<string, EcmDefinition> RedactDefinitionsById { get; private set; }

        /// <summary>
        /// Keyed by the canonical colon-form names, whichever spelling the server itself uses.
        /// </summary>
        public static Dictionary<string, EcmDefinition> RedactDefinitionsByName { get; private set; }

        /// <summary>
        /// Returns the server id of a redact definition by its canonical name, or the generic
        /// document definition id when the server lacks that kind. LoadRedactDefinitions must have
        /// run first, because the dictionary is read without a null check.
        /// </summary>
        public static string GetDefinitionId(string definitionName, string defaultDefinitionId = _documentDefinitionId)
        {
            var defs = RedactDefinitionsByName;
            return defs.ContainsKey(definitionName) ? defs[definitionName].Id : defaultDefinitionId;
        }

        public static async Task LoadRedactDefinitions()
        {
            // The dictionaries are reset before the connection check, so a failed load leaves them
            // empty rather than stale.
            RedactDefinitionsById = new Dictionary<string, EcmDefinition>();
            RedactDefinitionsByName = new Dictionary<string, EcmDefinition>();
            var ecm = EcmInstance;
            if (ecm == null)
            {
                throw new Exception("Failed to load redact definitions. ECM instance is null");
            }
            var definitions = await ecm.GetDefinitions();
            // Definitions other than the four redact kinds are ignored. Dictionary.Add throws
            // ArgumentException on a repeated key, so two server definitions that fold onto the
            // same canonical name make the load fail.
            foreach (var def in definitions)
            {
                switch (def.InternalName)
                {
                    case _redactedDefinitionName:
                    case _redactedDefinitionName2:
                    case _redactedDefinitionName3:
                        RedactDefinitionsById.Add(def.Id, def);
                        RedactDefinitionsByName.Add(_redactedDefinitionName, def);
                        break;

                    case _auditDefinitionName:
                    case _auditDefinitionName2:
                    case _auditDefinitionName3:
                        RedactDefinitionsById.Add(def.Id, def);
                        RedactDefinitionsByName.Add(_auditDefinitionName, def);
                        break;

                    case _workingDefinitionName:
                    case _workingDefinitionName2:
                    case _workingDefinitionName3:
                        RedactDefinitionsById.Add(def.Id, def);
                        RedactDefinitionsByName.Add(_workingDefinitionName, def);
                        break;

                    case _reportDefinitionName:
                    case _reportDefinitionName2:
                    case _reportDefinitionName3:
                        RedactDefinitionsById.Add(def.Id, def);
                        RedactDefinitionsByName.Add(_reportDefinitionName, def);
                        break;
                }
            }
        }

        /// <summary>
        /// A "ECM:" prefix in any letter case gives true; null or empty gives false.
        /// </summary>
        public static bool IsEcmPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            return path.StartsWith(_ecmPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// These classify an id by its first character only, case-sensitively. A null id throws.
        /// </summary>
        public static bool IsAlias(string id)
        {
            return id.StartsWith("z");
        }

        public static bool IsFolder(string id)
        {
            return id.StartsWith("f");
        }

        public static bool IsFile(string id)
        {
            return id.StartsWith("q");
        }

        /// <summary>
        /// A JObject tag counts as a file when it converts to EcmFile, which is the same rule
        /// SaveProjectToEcmFile uses when it reads project.Tag.
        /// </summary>
        public static bool IsFile(object tag)
        {
            EcmFile ecmFile = tag as EcmFile;

            if (ecmFile == null && 
                tag is JObject)
            {
                ecmFile = (tag as JObject).ToObject<EcmFile>();
            }

            return ecmFile != null;
        }

        /// <summary>
        /// Strips the prefix and keeps the text before the next colon, dropping trailing slashes.
        /// For example, "ECM:q42:v#7" gives "q42" and "ECM:f9/" gives "f9". Throws
        /// ArgumentException for a non-ECM path.
        /// </summary>
        public static string GetObjectId(string path)
        {
            if (!IsEcmPath(path))
            {
                throw new ArgumentException("Failed to get ECM ID. The path is not a valid ECM path.");
            }

            return GetObjectId(path.Substring(_ecmPrefix.Length).Split(':'));
        }

        /// <summary>
        /// Inverse of GetObjectId. MakeEcmPath("q42") gives "ECM:q42" and MakeEcmPath("q42", "7")
        /// gives "ECM:q42:v#7"; the version part is dropped when the path is parsed back.
        /// </summary>
        public static string MakeEcmPath(string documentId, string versionId = null)
        {
            if (string.IsNullOrEmpty(versionId))
            {
                return string.Format("{0}{1}", _ecmPrefix, documentId);
            }
            return string.Format("{0}{1}:v#{2}", _ecmPrefix, documentId, versionId);
        }

        /// <summary>
        /// Finds the working copy made from an original. Among the original's links of the output
        /// link type, it returns the first target whose definition is the working definition. It
        /// returns null when there is no such target or the server has no working definition.
        /// </summary>
        public static async Task<EcmDocument> GetLinkedWorkingFile(string originalId)
        {
            var ecm = EcmInstance;
            var links = await ecm.GetDocumentLinks(originalId);
            // Definitions are loaded lazily here, after the links have been fetched.
            if (RedactDefinitionsByName == null)
            {
                await LoadRedactDefinitions();
            }
            if (RedactDefinitionsByName.ContainsKey(WorkingDefinitionName))
            {
                var workingDefinitionId = RedactDefinitionsByName[WorkingDefinitionName].Id;
                foreach (var link in links)
                {
                    // The link id is cached after its first lookup, so awaiting it inside the loop
                    // costs at most one server request in total.
                    if (link.LinkType.Id != await GetRedactOutputLinkId())
                    {
                        continue;
                    }

                    var targetDocument = await ecm.GetDocument(link.Target.Id);
                    if (targetDocument.Definition.Id == workingDefinitionId)
                    {
                        return targetDocument;
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Downloads a document into the ECM temp dir and returns the local path. For some file
        /// types a matching rendition is downloaded in place of the native file.
        /// </summary>
        public static async Task<string> MakeDocumentFile(string documentId)
        {
            using (new LogTimer("EcmHelper-MakeDocumentFile"))
            {
                var ecm = EcmInstance;
                if (ecm == null)
                {
                    throw new Exception("Failed to retrieve ECM document. ECM instance is null");
                }
                var tempDir = IntegrationsHelper.GetTempDirPath("ECM");
                // Ids that start with "f" are rejected as folders before the document is requested
                // from the server.
                if (documentId.StartsWith("f"))
                {
                    throw new Exception("Failed to retrieve ECM document, identifier is a folder not a document");
                }

                var document = await ecm.GetDocument(documentId);
                var name = IntegrationsHelper.MakeSafeFileName(document.Name);
                var fileName = $"{name}";

                // pdf, rxf and rrpdf files skip the rendition search and are downloaded natively.
                // Other extensions may be swapped for a rendition when the setting is on.
                switch (document.Extension)
                {
                    case "rxf":
                    case "rrpdf":
                    case "pdf":
                        break;

                    default:
                        if (Settings.EcmUseRenditionIfExists)
                        {
                            var renditions = await ecm.GetRenditions(documentId);
                            foreach (var rendition in renditions)
                            {
                                var fileType = Settings.EcmRenditionFileType;
                                // A rendition qualifies only if it belongs to the latest openable
                                // version and matches both the configured file type and format.
                                // The first match wins and is saved with the rendition's file type
                                // as its extension, so "Minutes" with type pdf becomes
                                // "Minutes.pdf".
                                if (rendition.Version.Id == document.LatestOpenableVersion.Id &&
                                    rendition.FileType == fileType &&
                                    rendition.Format == Settings.EcmRenditionFormat)
                                {
                                    fileName = $"{name}.{fileType}";
                                    return await ecm.DownloadRendition(rendition, tempDir, fileName);
                                }
                            }
                        }
                        break;
                }

                // When no rendition matched, the native file is downloaded. A document without an
                // extension is saved under its bare safe name.
                if (!string.IsNullOrEmpty(document.Extension))
                {
                    fileName = $"{name}.{document.Extension}";
                }

                return await ecm.DownloadDocument(document, tempDir, fileName);
            }
        }

        /// <summary>
        /// Uses the output link type when the server lists it, and the rendition link type
        /// otherwise. The result is cached for the rest of the process, including the fallback
        /// chosen after an error, so one failed lookup fixes the choice to the rendition link.
        /// </summary>
        public static async Task<string> GetRedactOutputLinkId()
        {
            try
            {
                if (!string.IsNullOrEmpty(_linkId))
                {
                    return _linkId;
                }
                var types = await EcmInstance.GetLinkTypes();
                foreach (var type in types)
                {
                    if (type.Id == _redactOutputLinkId)
                    {
                        _linkId = _redactOutputLinkId;
                        return _linkId;
                    }
                }
                _linkId = _renditionLinkId;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error during GetRedactOutputLinkId");
                _linkId = _renditionLinkId;
            }
            return _linkId;
        }

        public static async Task<Project> CreateProjectFromEcmFolder(string folderId)
        {
            using (new LogTimer("EcmHelper-CreateProjectFromEcmFolder"))
            {
                var ecm = EcmInstance;
                if (ecm == null)
                {
                    throw new Exception("Failed to retrieve ECM folder. ECM instance is null");
                }
                var folder = await ecm.GetFolder(folderId);
                var children = await ecm.GetCollectionChildren(Ecm.EcmCollectionType.FolderContents, folderId);
                // Each project gets its own copy of the default config, because DefaultConfig
                // returns a copy.
                var project = new Project(ProjectSourceType.ECM, folder.ToString(), folder)
                {
                    EcmIntegrationConfig = DefaultConfig
                };
                foreach (var child in children)
                {
                    // Subfolders, aliases and any other non-document children are skipped.
                    if (child.Type != _documentTypeName)
                    {
                        continue;
                    }
                    var document = await ecm.GetDocument(child.Id);
                    var item = new ProjectItem(project, document)
                    {
                        Status = IntegrationsHelper.GetDefaultProjectItemStatus(document.Extension)
                    };
                    // Items are keyed by document id. UpdateProjectItems uses these keys to skip
                    // documents the project already holds.
                    project.Items.Add(child.Id, item);
                }
                return project;
            }
        }

        /// <summary>
        /// The file's definition decides how the project is built. Both opengov file spellings go
        /// through the Redact Variables path, and the plain "file" type uses spine documents. Any
        /// other definition throws NotImplementedException.
        /// </summary>
        public static async Task<Project> CreateProjectFromEcmFile(string fileId)
        {
            using (new LogTimer("EcmHelper-CreateProjectFromEcmFile"))
            {
                var ecm = EcmInstance;
                if (ecm == null)
                {
                    throw new Exception("Failed to retrieve ECM folder. ECM instance is null");
                }
                var ecmFile = await ecm.GetFile(fileId);
                var definition = await ecm.GetDefinition(ecmFile.Definition.Id);
                switch (definition.InternalName)
                {
                    case _opengovFileDefinitionName:
                    case _opengovFileDefinitionName2:
                        return await HandleOpenGovCaseFile(ecm, ecmFile);
                    case _fileTypeName:
                        return await HandleECMFile(ecm, ecmFile);
                    default:
                        throw new NotImplementedException("Unsupported File format");
                }
            }
        }

        public static async Task<Project> CreateProjectFromEcmDocumentId(string documentId)
        {
            using (new LogTimer("EcmHelper-CreateProjectFromEcmDocumentId"))
            {
                var document = await EcmInstance.GetDocument(documentId);
                return await CreateProjectFromEcmDocument(document);
            }
        }

        /// <summary>
        /// A project document is a stored project file, so it is downloaded and parsed with
        /// Project.Load. SaveLocation is set to the document id, so later saves add a new version
        /// of this document rather than uploading a new one.
        /// </summary>
        public static async Task<Project> CreateProjectFromEcmDocument(EcmDocument projectDocument)
        {
            using (new LogTimer("EcmHelper-CreateProjectFromEcmDocument"))
            {
                var ecm = EcmInstance;
                var tempDir = IntegrationsHelper.GetTempDirPath("ECM");
                var tempFileName = IntegrationsHelper.MakeSafeFileName(projectDocument.Name);
                if (!string.IsNullOrEmpty(projectDocument.Extension))
                {
                    tempFileName = $"{tempFileName}.{projectDocument.Extension}";
                }
                var tempFilePath = await ecm.DownloadDocument(projectDocument, tempDir, tempFileName);
                var project = Project.Load(tempFilePath);
                project.SaveLocation = projectDocument.Id;

                // The stored project may have no config. When it has one, the config is pointed at
                // the same document.
                if (project.EcmIntegrationConfig != null)
                {
                    project.EcmIntegrationConfig.ProjectDocumentId = projectDocument.Id;
                }
                return project;
            }
        }

        /// <summary>
        /// Reserves a new version of the project document first, then rebuilds the project and adds
        /// any new originals. If items were added, the project is saved into that version and
        /// versionId is cleared. Otherwise, or if anything throws, finally calls
        /// RevertDocumentVersion for the unused version. The document returned is the one read
        /// before the save.
        /// </summary>
        public static async Task<EcmDocument> RefreshProjectDocument(string projectDocumentId)
        {
            string versionId = null;
            try
            {
                var reason = "Update while refreshing in Objective Redact";
                versionId = EcmInstance.CreateDocumentVersion(projectDocumentId, reason);
                var projectDocument = await EcmInstance.GetDocument(projectDocumentId);
                var project = await CreateProjectFromEcmDocument(projectDocument);
                if (await UpdateProjectItems(project))
                {
                    await SaveProjectToEcmFile(project, versionId);
                    versionId = null;
                }
                return projectDocument;
            }
            finally
            {
                // versionId is still set only when no save consumed the reserved version.
                if (versionId != null)
                {
                    EcmInstance.RevertDocumentVersion(projectDocumentId);
                }
            }
        }

        /// <summary>
        /// Resolves the destination the same way as output folders: an absolute ECM folder path, or
        /// a path relative to the document's parent with missing folders created. Returns the
        /// folder id that was used.
        /// </summary>
        public static async Task<string> MoveDocument(EcmDocument document, string destination)
        {
            var ecm = EcmInstance;
            var folderId = await GetFolderId(document, destination);
            ecm.MoveDocument(document.Id, folderId);
            return folderId;
        }

        /// <summary>
        /// A draft, or a call without a config, releases the version unpublished and without
        /// corporate value. Otherwise both flags are taken from config.
        /// </summary>
        public static void ReleaseVersion(string versionId, string filePath, EcmRedactDocumentConfig config, bool draft = false)
        {
            var ecm = EcmInstance;
            EcmReleaseDocumentVersionParams releaseParams;
            if (draft || config == null)
            {
                releaseParams = new EcmReleaseDocumentVersionParams(filePath)
                {
                    CorporateValue = false,
                    Publish = false
                };
            }
            else
            {
                releaseParams = new EcmReleaseDocumentVersionParams(filePath)
                {
                    CorporateValue = config.CorporateValue,
                    Publish = config.Publish
                };
            }
            ecm.ReleaseDocumentVersion(versionId, releaseParams);
            Log.Verbose($"Released existing document version: ({versionId})");
        }

        /// <summary>
        /// Uploads a processed file as a new document linked back to its original. The output
        /// folder is resolved relative to the original unless config gives an absolute ECM path.
        /// </summary>
        public static async Task<string> SaveDocument(EcmDocument original, string filePath, EcmRedactDocumentConfig config, string definitionId, bool draft = false)
        {
            var ecm = EcmInstance;
            var folderId = await GetFolderId(original, config.OutputFolder);
            if (folderId == null)
            {
                // Reached when GetFolderIdFromRelativePath returned null, which happens only when
                // a folder could not be created.
                throw new DirectoryNotFoundException($"Failed to save to ECM. Output folder not found (path={config.OutputFolder}).");
            }

            string name;
            // With the prefixes setting on, the local file's name without its extension is used.
            // Otherwise the original's name is wrapped: prefix "REDACTED-" and suffix " v2" on
            // "Minutes" give "REDACTED-Minutes v2".
            if (config.UseFileNamePrefixesSetting)
            {
                name = Path.GetFileNameWithoutExtension(filePath);
            }
            else
            {
                name = original.Name;
                bool hasPrefix = !string.IsNullOrEmpty(config.NamePrefix);
                bool hasSuffix = !string.IsNullOrEmpty(config.NameSuffix);
                if (hasPrefix && hasSuffix)
                {
                    name = $"{config.NamePrefix}{original.Name}{config.NameSuffix}";
                }
                else if (hasPrefix)
                {
                    name = $"{config.NamePrefix}{original.Name}";
                }
                else if (hasSuffix)
                {
                    name = $"{original.Name}{config.NameSuffix}";
                }
            }

            // A draft is never published and never gets corporate value, whatever config says.
            var publish = false;
            var corporateValue = false;
            if (!draft)
            {
                publish = config.Publish;
                corporateValue = config.CorporateValue;
            }

            var uploadParams = new EcmUploadDocumentParams(folderId, filePath) 
            { 
                Name = name, 
                DefinitionId = definitionId,
                CorporateValue = corporateValue,
                Publish = publish
            };
            
            // The upload and its link from the original go as a one-item batch, so the new
            // document is linked in the same call. True is passed as the link's system flag.
            var system = true;
            var linkParams = new EcmLinkParams(original.Id, await GetRedactOutputLinkId(), system);
            var batchParams = new EcmBatchUploadParams();
            batchParams.BatchItems.Add(new Tuple<EcmUploadDocumentParams, EcmLinkParams>(uploadParams, linkParams));
            // Progress reports are ignored. Only the single result is checked, and on failure its
            // stored exception is rethrown.
            var results = await ecm.UploadDocuments(batchParams, (current, total) => { });
            var result = results.First();
            if (!result.Succeeded)
            {
                throw result.Exception;
            }
            var newDocumentId = result.NewDocumentId;
            Log.Verbose($"Uploaded new document: {name} ({newDocumentId})");
            return newDocumentId;
        }

        /// <summary>
        /// Writes the project file to the temp dir. It then either releases the file as a version
        /// of the existing project document or uploads it as a new document. Returns null in the
        /// version case and the new id in the upload case; SaveProjectToEcmFile uses this to decide
        /// whether the variables need updating.
        /// </summary>
        public static string SaveProjectToEcmDocument(Project project, string versionId = null)
        {
            var ecm = EcmInstance;
            var tempFilePath = project.SaveToDir(IntegrationsHelper.GetTempDirPath("ECM"));
            if (!string.IsNullOrEmpty(project.SaveLocation))
            {
                // Callers that already reserved a version, RefreshProjectDocument and
                // HandleOpenGovCaseFile, pass its id. Otherwise a version is created here.
                if (versionId == null)
                {
                    versionId = ecm.CreateDocumentVersion(project.SaveLocation, "Update from Objective Redact");
                }

                // A new EcmRedactDocumentConfig is passed, so the publish and corporate-value
                // flags take that type's own defaults.
                ReleaseVersion(versionId, tempFilePath, new EcmRedactDocumentConfig());
                return null;
            }
            var name = "Redact Project";
            // A new project document goes to DefaultSaveLocation, which HandleOpenGovCaseFile sets
            // to the parent of the Redact Variables object.
            var uploadParams = new EcmUploadDocumentParams(project.DefaultSaveLocation, tempFilePath)
            {
                Name = name,
                DefinitionId = DocumentDefinitionId
            };
            var documentId = ecm.UploadDocument(uploadParams);
            // Recording the id makes the next save take the version branch above.
            project.SaveLocation = documentId;
            project.EcmIntegrationConfig.ProjectDocumentId = documentId;
            return documentId;
        }

        /// <summary>
        /// Saves only ECM-sourced projects whose Tag is an EcmFile or converts to one; other cases
        /// are logged and return without saving. After a first-time upload, the new document id is
        /// written into the project field of the file's Redact Variables object, so the next open
        /// finds the project. Exceptions are logged and rethrown.
        /// </summary>
        public static async Task SaveProjectToEcmFile(Project project, string versionId = null)
        {
            try
            {
                Log.Verbose("SaveProjectToEcm");

                if (project.Source != ProjectSourceType.ECM)
                {
                    Log.Warning($"Unable to save '{project.Source}' project '{project.Id}' to ECM");
                    return;
                }

                var ecm = EcmInstance;
                if (ecm == null)
                {
                    throw new Exception("Failed to save project to ECM. ECM instance is null");
                }

                var ecmFile = project.Tag as EcmFile;
                if (ecmFile == null &&
                    project.Tag is JObject)
                {
                    ecmFile = (project.Tag as JObject).ToObject<EcmFile>();
                }

                if (ecmFile == null)
                {
                    Log.Error("Unable to save Redact project to ECM. ECM file is null.");
                    return;
                }

                string newDocumentId = SaveProjectToEcmDocument(project, versionId);
                // Null means an existing document got a new version, so the variables already
                // point at it.
                if (string.IsNullOrEmpty(newDocumentId))
                {
                    return;
                }

                // The catalogue values are fetched, edited in memory by
                // UpdateRedactProjectFieldValue and then written back whole.
                var redactVariables = await GetRedactVariables(ecm, ecmFile.Id);
                var redactVariablesCatalogueValues = await ecm.GetElectronicObjectCatalogueValues(redactVariables.Id);
                await UpdateRedactProjectFieldValue(ecm, newDocumentId, redactVariablesCatalogueValues);
                await ecm.UpdateElectronicObjectCatalogueValues(redactVariables.Id, redactVariablesCatalogueValues);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during SaveProjectToEcm");
                throw;
            }
        }

        /// <summary>
        /// The config file is kept in the parent of the current logs directory. A missing,
        /// unreadable or out-of-version file is replaced with fresh defaults that are written to
        /// disk. Any other exception leaves built-in defaults in memory without saving them.
        /// </summary>
        private static void InitializeDefaultConfig()
        {
            try
            {
                DefaultConfigFilePath = Path.Combine(Path.GetDirectoryName(Log.CurrentLogsDirectory), "default-ecm-integration-config.json");
                if (!File.Exists(DefaultConfigFilePath))
                {
                    CreateDefaultConfig();
                    return;
                }
                _defaultConfig = LoadConfig(DefaultConfigFilePath);
                if (_defaultConfig == null)
                {
                    CreateDefaultConfig();
                    return;
                }
                if (_defaultConfig.Version != _currentConfigVersion)
                {
                    CreateDefaultConfig();
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during InitializeDefaultConfig");
                _defaultConfig = MakeDefaultConfig();
            }
        }

        /// <summary>
        /// Follows the same load-or-recreate rules as the default config, but uses its own file. A
        /// recreated file starts as a copy of the default config rather than the built-in defaults,
        /// except after an unexpected exception.
        /// </summary>
        private static void InitializeDocumentConfig()
        {
            try
            {
                DocumentConfigFilePath = Path.Combine(Path.GetDirectoryName(Log.CurrentLogsDirectory), "ecm-integration-config.json");
                if (!File.Exists(DocumentConfigFilePath))
                {
                    CreateDocumentConfig();
                    return;
                }
                _documentConfig = LoadConfig(DocumentConfigFilePath);
                if (_documentConfig == null)
                {
                    CreateDocumentConfig();
                    return;
                }
                if (_documentConfig.Version != _currentConfigVersion)
                {
                    CreateDocumentConfig();
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during InitializeDocumentConfig");
                _documentConfig = MakeDefaultConfig();
            }
        }

        private static void CreateDefaultConfig()
        {
            _defaultConfig = MakeDefaultConfig();
            SaveConfig(_defaultConfig, DefaultConfigFilePath);
        }

        private static void CreateDocumentConfig()
        {
            // DefaultConfig returns a copy, so the document config never shares objects with the
            // default template.
            _documentConfig = DefaultConfig;
            SaveConfig(_documentConfig, DocumentConfigFilePath);
        }

        /// <summary>
        /// Built-in defaults: every document kind is published with corporate value, with no name
        /// prefix or suffix and an empty output folder. An empty folder path is resolved by
        /// GetFolderId to the original's own parent folder.
        /// </summary>
        private static EcmIntegrationConfig MakeDefaultConfig()
        {
            return new EcmIntegrationConfig
            {
                Version = _currentConfigVersion,
                ClientId = _redactClientId,
                Redacted = MakeDefaultRedactDocumentConfig(),
                Audit = MakeDefaultRedactDocumentConfig(),
                Working = MakeDefaultRedactDocumentConfig(),
                Reports = MakeDefaultRedactDocumentConfig(),
                ProcessedOriginals = ""
            };
        }

        private static EcmRedactDocumentConfig MakeDefaultRedactDocumentConfig()
        {
            return new EcmRedactDocumentConfig
            {
                Publish = true,
                CorporateValue = true,
                UseFileNamePrefixesSetting = false,
                NamePrefix = "",
                NameSuffix = "",
                VersionReason = "Update from Objective Redact",
                OutputFolder = ""
            };
        }

        /// <summary>
        /// Returns null on any read or parse error, and the callers then recreate the file.
        /// </summary>
        private static EcmIntegrationConfig LoadConfig(string filePath)
        {
            try
            {
                Log.Verbose($"Loading ECM integration config: {filePath}");
                return JsonConvert.DeserializeObject<EcmIntegrationConfig>(File.ReadAllText(filePath));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during LoadConfig");
                return null;
            }
        }

        /// <summary>
        /// Only the first colon-separated segment is the object id. Later segments, such as a
        /// version part, are ignored.
        /// </summary>
        private static string GetObjectId(string[] ids)
        {
            return ids[0].TrimEnd('/');
        }

        /// <summary>
        /// An absolute "ECM:" path is used as given and must name a folder. Any other path is
        /// resolved relative to the document's parent folder, creating folders on the way.
        /// </summary>
        private static async Task<string> GetFolderId(EcmDocument document, string folderPath)
        {
            string folderId = GetFolderIdFromEcmPath(folderPath);
            if (folderId != null)
            {
                return folderId;
            }
            using (new LogTimer("GetFolderIdFromRelativePath"))
            {
                return await GetFolderIdFromRelativePath(document.Parent.Id, folderPath);
            }
        }

        /// <summary>
        /// Returns null for a non-ECM path so the caller falls back to relative resolution. Throws
        /// ArgumentException when the id does not start with "f".
        /// </summary>
        private static string GetFolderIdFromEcmPath(string path)
        {
            if (!IsEcmPath(path))
            {
                return null;
            }
            var id = GetObjectId(path);
            if (!IsFolder(id))
            {
                throw new ArgumentException("The ECM object is not a folder.");
            }
            return id;
        }

        /// <summary>
        /// Resolves one path segment per call and recurses on the rest. ".." moves to the parent,
        /// "." stays put, and any other name matches a child folder case-insensitively or creates
        /// one. From folder R, "../Out/Final" goes to R's parent, then its "Out" child, then
        /// "Final", creating either when absent. Returns null only when creating a folder fails.
        /// </summary>
        private static async Task<string> GetFolderIdFromRelativePath(string rootFolderId, string path)
        {
            var ecm = EcmInstance;
            if (ecm == null)
            {
                throw new Exception("Failed to retrieve ECM folder. ECM instance is null");
            }
            // Leading and trailing slashes are dropped, so an empty or slash-only path ends the
            // recursion at the current folder.
            var remainingPath = path.Trim('/');
            if (remainingPath == "")
            {
                return rootFolderId;
            }
            var folderName = remainingPath.Split('/')[0];
            // The rest of the path after the first segment, with its separators trimmed, goes to
            // the next call. Repeated slashes are therefore skipped.
            var nextPath = remainingPath.Substring(folderName.Length).TrimStart('/');
            string folderId = null;
            if (folderName == "..")
            {
                var parentFolder = await ecm.GetFolder(rootFolderId);
                folderId = parentFolder.Parent.Id;
            }
            else if (folderName == ".")
            {
                folderId = rootFolderId;
            }
            else
            {
                // Each folder child is fetched to read its name, so a lookup costs one request per
                // subfolder until a match is found.
                var children = await ecm.GetFolderChildren(rootFolderId);
                foreach (var child in children)
                {
                    if (child.Type != "folder")
                    {
                        continue;
                    }
                    var folder = await ecm.GetFolder(child.Id);
                    if (String.Equals(folder.Name, folderName, StringComparison.OrdinalIgnoreCase))
                    {
                        folderId = folder.Id;
                        break;
                    }
                }
                // A missing folder is created under the current one. If creation fails, the error
                // is logged and null propagates up, which SaveDocument turns into
                // DirectoryNotFoundException.
                if (folderId == null)
                {
                    try
                    {
                        folderId = ecm.CreateFolder(folderName, rootFolderId);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Failed to create new ECM folder '{folderName}'");
                        return null;
                    }
                }
            }
            return await GetFolderIdFromRelativePath(folderId, nextPath);
        }

        /// <summary>
        /// Loads the project stored in the document named by the first value of the project field.
        /// Returns null when the field has no value or anything fails (the error is logged), and
        /// the caller then starts a new project.
        /// </summary>
        private static async Task<Project> GetExistingProjectFromVariables(List<EcmCatalogueValues> electronicObjectCatalogueValues)
        {
            try
            {
                var ecm = EcmInstance;
                foreach (var catalogueValue in electronicObjectCatalogueValues)
                {
                    foreach (var fieldValue in catalogueValue.FieldValues)
                    {
                        foreach (var value in fieldValue.Values)
                        {
                            // Field definitions are fetched for each value to read their internal
                            // names, so a field with no values is never looked up.
                            var field = await ecm.GetField(fieldValue.Field.Id);

                            switch (field.InternalName)
                            {
                                case _projectFieldName:
                                case _projectFieldName2:
                                    return await CreateProjectFromEcmDocumentId(value.Value);
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                OCL_Logging.Log.Error(ex, "Error during GetExistingProject");
                return null;
            }
        }

        /// <summary>
        /// Adds documents from the Originals folder that the project does not hold yet, and reports
        /// whether any were added. An alias is resolved to the document it points at, and that
        /// document's id becomes the item key, so an alias and its target never produce two items.
        /// Returns false at once when Originals is unset.
        /// </summary>
        private static async Task<bool> UpdateProjectItems(Project project)
        {
            using (new LogTimer("UpdateProjectItems"))
            {
                var ecm = EcmInstance;
                if (ecm == null)
                {
                    throw new Exception("Failed to retrieve ECM folder. ECM instance is null");
                }
                if (string.IsNullOrEmpty(project.Originals))
                {
                    return false;
                }
                var updated = false;
                var children = await ecm.GetFolderChildren(project.Originals);
                foreach (var child in children)
                {
                    var docId = child.Id;
                    var docType = child.Type;
                    if (!project.Items.ContainsKey(docId))
                    {
                        if (child.Type == "alias")
                        {
                            var alias = await ecm.GetAlias(child.Id);
                            docId = alias.Original.Id;
                            docType = alias.Original.Type;
                        }
                        if (docType != _documentTypeName || project.Items.ContainsKey(docId))
                        {
                            continue;
                        }
                        var document = await ecm.GetDocument(docId);
                        var item = new ProjectItem(project, document)
                        {
                            Status = IntegrationsHelper.GetDefaultProjectItemStatus(document.Extension)
                        };
                        project.Items.Add(docId, item);
                        updated = true;
                    }
                }
                return updated;
            }
        }

        /// <summary>
        /// For a plain file, items come from the file's spine documents collection, documents only.
        /// The new project is not saved back here.
        /// </summary>
        private static async Task<Project> HandleECMFile(Ecm ecm, EcmFile ecmFile)
        {
            Log.Verbose("HandleECMFile");
            var children = await ecm.GetCollectionChildren(Ecm.EcmCollectionType.SpineDocuments, ecmFile.Id);

            var project = new Project(ProjectSourceType.ECM, ecmFile.ToString(), ecmFile)
            {
                EcmIntegrationConfig = DefaultConfig
            };
            foreach (var child in children)
            {
                if (child.Type != _documentTypeName)
                {
                    continue;
                }
                var document = await ecm.GetDocument(child.Id);
                var item = new ProjectItem(project, document)
                {
                    Status = IntegrationsHelper.GetDefaultProjectItemStatus(document.Extension)
                };
                project.Items.Add(child.Id, item);
            }

            return project;
        }

        /// <summary>
        /// An opengov file keeps its project on the server: the Redact Variables object on the file
        /// names the project document and the containers. An existing project is loaded and a
        /// version of its document reserved, while a missing or id-less project starts fresh in the
        /// variables object's folder. Catalogue fields are applied and new originals added; the
        /// project is saved if it is new or changed, and otherwise finally reverts the reserved
        /// version.
        /// </summary>
        private static async Task<Project> HandleOpenGovCaseFile(Ecm ecm, EcmFile ecmFile)
        {
            Log.Verbose("HandleOpenGovCaseFile");
            var redactVariables = await GetRedactVariables(ecm, ecmFile.Id);
            var redactVariablesCatalogueValues = await ecm.GetElectronicObjectCatalogueValues(redactVariables.Id);
            var newProject = false;
            var project = await GetExistingProjectFromVariables(redactVariablesCatalogueValues);
            if (project == null)
            {
                project = new Project(ProjectSourceType.ECM, ecmFile.Name, ecmFile, true)
                {
                    DefaultSaveLocation = redactVariables.Parent.Id,
                    EcmIntegrationConfig = DefaultConfig
                };
                newProject = true;
            }
            // A stored project without an Id is treated as new and re-initialised. Its items are
            // kept, but its identity, tag, save folder and config are replaced.
            if (string.IsNullOrEmpty(project.Id))
            {
                project.Source = ProjectSourceType.ECM;
                project.Id = System.Guid.NewGuid().ToString().ToUpper();
                project.Title = ecmFile.Name;
                project.Tag = ecmFile;
                project.DefaultSaveLocation = redactVariables.Parent.Id;
                project.EcmIntegrationConfig = DefaultConfig;
                newProject = true;
            }
            string versionId = null;
            try
            {
                // Only an existing project reserves a version up front. A new project's document
                // is created by the save below.
                if (!newProject)
                {
                    var reason = "Update while opening in Objective Redact";
                    versionId = EcmInstance.CreateDocumentVersion(project.SaveLocation, reason);
                }

                // Must run before UpdateProjectItems, which reads the project.Originals value set
                // here.
                await SetProjectPropertiesFromCatalogue(ecm, project, redactVariablesCatalogueValues);

                var itemsUpdated = await UpdateProjectItems(project);
                if (newProject || itemsUpdated)
                {
                    await SaveProjectToEcmFile(project, versionId);
                    versionId = null;
                }

                return project;
            }
            finally
            {
                // versionId is non-null only when a reserved version was not consumed by a save,
                // including when an exception escaped.
                if (versionId != null)
                {
                    EcmInstance.RevertDocumentVersion(project.SaveLocation);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException when the file's catalogue has no value in the variables field.
        /// </summary>
        private static async Task<EcmElectronicObject> GetRedactVariables(Ecm ecm, string ecmFileId)
        {
            var fileCatalogueValues = await ecm.GetFileCatalogueValues(ecmFileId);
            var redactVariablesId = await GetRedactVariablesId(ecm, fileCatalogueValues);
            if (string.IsNullOrEmpty(redactVariablesId))
            {
                throw new ArgumentException($"File '{ecmFileId}' doesn't contain expected Redact Variables electronic object");
            }
            return await ecm.GetElectronicObject(redactVariablesId);
        }

        /// <summary>
        /// The first value of the variables field wins. Returns null when the field has no value.
        /// </summary>
        private static async Task<string> GetRedactVariablesId(Ecm ecm, List<EcmCatalogueValues> fileCatalogueValues)
        {
            Log.Verbose("GetRedactVariablesId");
            foreach (EcmCatalogueValues catalogueValue in fileCatalogueValues)
            {
                foreach (EcmFieldValues fieldValue in catalogueValue.FieldValues)
                {
                    foreach (EcmValue value in fieldValue.Values)
                    {
                        var field = await ecm.GetField(fieldValue.Field.Id);
                        switch (field.InternalName)
                        {
                            case _variablesFieldName:
                            case _variablesFieldName2:
                                return value.Value;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Copies container ids from the variables catalogue onto the project and mirrors the
        /// output containers into the config as "ECM:" paths. For example, value "f77" becomes
        /// "ECM:f77", which GetFolderId then treats as an absolute folder. A later value of the
        /// same field overwrites an earlier one. Throws NotImplementedException when no input
        /// container is given.
        /// </summary>
        private static async Task SetProjectPropertiesFromCatalogue(Ecm ecm, Project project, List<EcmCatalogueValues> electronicObjectCatalogueValues)
        {
            Log.Verbose("SetProjectPropertiesFromCatalogue");
            // Makes sure a config exists before output folders are written into it below.
            if (project.EcmIntegrationConfig == null)
            {
                project.EcmIntegrationConfig = DefaultConfig;
            }
            foreach (EcmCatalogueValues catalogueValue in electronicObjectCatalogueValues)
            {
                foreach (EcmFieldValues fieldValue in catalogueValue.FieldValues)
                {
                    foreach (EcmValue value in fieldValue.Values)
                    {
                        var field = await ecm.GetField(fieldValue.Field.Id);
                        switch (field.InternalName)
                        {
                            case _projectFieldName:
                            case _projectFieldName2:
                                // The project document id doubles as SaveLocation, so saves add
                                // versions to that document.
                                project.SaveLocation = value.Value;
                                project.EcmIntegrationConfig.ProjectDocumentId = value.Value;
                                break;

                            case _inputContainerFieldName:
                            case _inputContainerFieldName2:
                                project.Originals = value.Value;
                                break;

                            case _processedOriginalsContainerFieldName:
                            case _processedOriginalsContainerFieldName2:
                                project.ProcessedOriginals = value.Value;
                                // Only the config gets the prefix; the project keeps the bare id.
                                project.EcmIntegrationConfig.ProcessedOriginals = $"{_ecmPrefix}{value.Value}";
                                break;

                            case _workingCopiesContainerFieldName:
                            case _workingCopiesContainerFieldName2:
                                project.WorkingCopies = value.Value;
                                project.EcmIntegrationConfig.Working.OutputFolder = $"{_ecmPrefix}{value.Value}";
                                break;

                            case _finalisedCopiesContainerFieldName:
                            case _finalisedCopiesContainerFieldName2:
                                project.RedactedCopies = value.Value;
                                project.EcmIntegrationConfig.Redacted.OutputFolder = $"{_ecmPrefix}{value.Value}";
                                break;

                            case _auditCopiesContainerFieldName:
                            case _auditCopiesContainerFieldName2:
                                project.AuditCopies = value.Value;
                                project.EcmIntegrationConfig.Audit.OutputFolder = $"{_ecmPrefix}{value.Value}";
                                break;

                            case _reportsContainerFieldName:
                            case _reportsContainerFieldName2:
                                project.Reports = value.Value;
                                project.EcmIntegrationConfig.Reports.OutputFolder = $"{_ecmPrefix}{value.Value}";
                                break;
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(project.Originals))
            {
                throw new NotImplementedException("'Sensitive Documents to Redact' (redact:field:inputcontainer) must be specified in Redact Variables");
            }
        }

        /// <summary>
        /// Replaces all values of the first project field found with the new document id, changing
        /// the list that the caller writes back. Fields are looked up once per field rather than
        /// per value, so an empty project field on a new project is still found. Logs an error and
        /// leaves the list unchanged when the field is absent.
        /// </summary>
        private static async Task UpdateRedactProjectFieldValue(Ecm ecm, string newDocumentId, List<EcmCatalogueValues> redactVariablesCatalogueValues)
        {
            foreach (EcmCatalogueValues catalogueValue in redactVariablesCatalogueValues)
            {
                foreach (EcmFieldValues fieldValue in catalogueValue.FieldValues)
                {
                    var field = await ecm.GetField(fieldValue.Field.Id);
                    switch (field.InternalName)
                    {
                        case _projectFieldName:
                        case _projectFieldName2:
                            fieldValue.Values.Clear();
                            var value = new EcmValue
                            {
                                Value = newDocumentId
                            };
                            fieldValue.Values.Add(value);
                            return;
                    }
                }
            }
            OCL_Logging.Log.Error($"Field '{_projectFieldName}' not found");
        }
    }
}
