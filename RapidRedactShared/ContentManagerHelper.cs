/*
 * Connects to a Content Manager repository, builds redaction projects from its records, and loads
 * and saves the integration's JSON configuration. The ContentManagerConnection property creates
 * the connection the first time it is read, based on Settings, and most methods go through it.
 * Record type URIs are looked up by name once and kept in static fields, with -1 meaning the type
 * does not exist. UpdateCaches fills four dictionaries that map working, original and related
 * records to each other. Project building reads a container's electronic children, merges them
 * with an existing project file record if there is one, and uploads the result.
 */
namespace RapidRedact
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Windows.Forms;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using OCL_CM_Common;
  using OCL_CM_NET_SDK;
  using OCL_CM_Service_API;
  using OCL_CM_UI;
  using OCL_Logging;
  using global::RapidRedact.Processes;
  using static global::RapidRedact.Processes.ProcessLauncher;

  /// <summary>
  /// All state lives in static fields, so every caller in the process shares one connection, one
  /// set of record caches and one pair of configs.
  /// </summary>
  public static class ContentManagerHelper
  {
    /// <summary>
    /// Created on first read of ContentManagerConnection. The setter replaces it and
    /// DisposeConnection clears it.
    /// </summary>
    private static ICmConnection _currentConnection;
    /// <summary>
    /// Template loaded from default-content-manager-config.json. The DefaultConfig getter only
    /// hands out copies of it.
    /// </summary>
    private static ContentManagerConfig _defaultConfig;
    /// <summary>
    /// Unlike the default config, DocumentConfig hands out this instance itself, so changes made by
    /// callers stay in memory for every later reader.
    /// </summary>
    private static ContentManagerConfig _documentConfig;

    /// <summary>
    /// A loaded config whose Version differs from this value causes the config file to be
    /// overwritten with fresh defaults.
    /// </summary>
    private const int _currentConfigVersion = 1;

    /// <summary>
    /// A value of 0 means the type has not been looked up yet. After InitializeRedactRecordTypes
    /// runs, each field holds either the real URI or -1.
    /// </summary>
    private static long _auditRecordTypeUri = 0;
    private static long _finalRecordTypeUri = 0;
    private static long _workingRecordTypeUri = 0;
    private static long _reportRecordTypeUri = 0;
    private static long _projectRecordTypeUri = 0;
    private static long _openGovFileRecordTypeUri = 0;

    /// <summary>
    /// Content Manager paths look like "CM:42" or "CM:42:v#3", where 42 is the record URI and 3 the
    /// version.
    /// </summary>
    private const string _cmPrefix = "CM:";
    /// <summary>
    /// These names are compared exactly, and case-sensitively, with the names of the active record
    /// types returned by the repository.
    /// </summary>
    private const string _auditRecordTypeName = "Redact Audit Document";
    private const string _finalRecordTypeName = "Redact Final Document";
    private const string _workingRecordTypeName = "Redact Working Document";
    private const string _reportRecordTypeName = "Redact Report";
    private const string _projectRecordTypeName = "Redact Project";
    private const string _openGovFileRecordTypeName = "OpenGov Case";

    /// <summary>
    /// These are custom field names read from records. All seven are also requested in
    /// RecordProperties so that record queries return them.
    /// </summary>
    private static string _projectUriFieldName = "RedactProjectURI";
    private static string _inputUriFieldName = "RedactInputURI";
    private static string _originalsUriFieldName = "RedactProcessedOriginalsURI";
    private static string _workingUriFieldName = "RedactWorkingURI";
    private static string _finalizedUriFieldName = "RedactFinalisedURI";
    private static string _auditUriFieldName = "RedactAuditURI";
    private static string _reportUriFieldName = "RedactReportURI";

    /// <summary>
    /// Maps an original record URI to a dictionary from redact record type URI to the URI of the
    /// related record of that type.
    /// </summary>
    private static Dictionary<long, Dictionary<long, long>> _relatedRecordsCache = new Dictionary<long, Dictionary<long, long>>();
    /// <summary>
    /// Maps a working record URI to the original record it is related to.
    /// </summary>
    private static Dictionary<long, long> _workingRecordsCache = new Dictionary<long, long>();
    /// <summary>
    /// Maps a record URI to its record type URI. IsRecordType fills it.
    /// </summary>
    private static Dictionary<long, long> _recordsTypeCache = new Dictionary<long, long>();
    /// <summary>
    /// Maps an original record URI to its container URI, or to 0 when the record has no container.
    /// </summary>
    private static Dictionary<long, long> _originalContainersCache = new Dictionary<long, long>();

    #region Connection

    /// <summary>
    /// Reading the property may start a connection attempt, which can show a login or database
    /// dialog or throw for Service API Windows authentication. The result reports whether a
    /// connection exists afterwards.
    /// </summary>
    public static bool EnsureConnected()
    {
      return ContentManagerConnection != null;
    }

    /// <summary>
    /// Shows the login dialog pre-filled from Settings. Only when the user presses OK are the
    /// entered server, method and username written back to Settings and the form's connection
    /// returned. Any other result returns null.
    /// </summary>
    public static ContentManagerServiceApi HandleServiceApiAuthentication()
    {
      using (FormServiceApiAuth frm = new FormServiceApiAuth(Properties.Resources.Icon))
      {
        frm.WorkgroupServer = Settings.ContentManagerWorkgroupServer;
        frm.AuthMethod = Settings.ContentManagerAuthMethod;
        frm.Username = Settings.ContentManagerUsername;

        TrySetForegroundWindow(frm);

        if (frm.ShowDialog() != DialogResult.OK)
        {
          return null;
        }

        Settings.ContentManagerWorkgroupServer = frm.WorkgroupServer;
        Settings.ContentManagerAuthMethod = frm.AuthMethod;
        Settings.ContentManagerUsername = frm.Username;

        return frm.ServiceApiConnection;
      }
    }

    /// <summary>
    /// Settings win when a database id is stored. Otherwise the SDK default database is used, and
    /// if that is null a browse dialog with no owner window is shown. A null result makes the
    /// getter skip connecting.
    /// </summary>
    private static CmDatabase GetCmDatabase()
    {
      if (!string.IsNullOrEmpty(Settings.ContentManagerDatabaseId))
      {
        return new CmDatabase
        {
          Id = Settings.ContentManagerDatabaseId,
          Server = Settings.ContentManagerDatabaseServer,
          Port = Settings.ContentManagerDatabasePort
        };
      }

      CmDatabase cmDatabase = ContentManagerNetSdk.GetDefaultDatabase();

      if (cmDatabase == null)
      {
        cmDatabase = ContentManagerNetSdk.BrowseDatabase(IntPtr.Zero);
      }

      return cmDatabase;
    }

    /// <summary>
    /// Connects only while no connection is held. A failure leaves the field null, so the next read
    /// tries again, including showing dialogs again.
    /// </summary>
    public static ICmConnection ContentManagerConnection
    {
      get
      {
        if (_currentConnection == null)
        {
          switch (Settings.ContentManagerConnection)
          {
            // With the COM SDK setting, no connection is made here and the getter returns null.
            case Settings.ContentManagerConnectionType.ComSdk:
              OCL_Logging.Log.Verbose("ContentManagerHelper unable to initialize CM connection when connection type is COM SDK");
              break;
            case Settings.ContentManagerConnectionType.NetSdk:
              var cmDatabase = GetCmDatabase();
              if (cmDatabase == null) break;

              var netConnectResult = ContentManagerNetSdk.Connect(cmDatabase, out ContentManagerNetSdk netConnection);
              if (netConnectResult.Connected)
              {
                _currentConnection = netConnection;
              }
              else
              {
                // A failed .NET SDK connection is only logged, and callers get null.
                OCL_Logging.Log.Error("Failed to automatically connect to Content Manager (via .NET SDK)");
              }
              break;
            case Settings.ContentManagerConnectionType.ServiceApi:
              if (Settings.ContentManagerAuthMethod == AuthMethod.Windows)
              {
                var serviceApiConnectResult = ContentManagerServiceApi.Connect(new ConnectParams { WorkgroupServer = Settings.ContentManagerWorkgroupServer }, out ContentManagerServiceApi serviceApiConnection);
                
                // Service API connection failures with Windows authentication are thrown rather
                // than logged: the result's own exception if it has one, otherwise a new one
                // carrying the result's message.
                if (!serviceApiConnectResult.Connected)
                {
                  if (serviceApiConnectResult.Exception != null)
                  {
                    throw serviceApiConnectResult.Exception;
                  }
                  else
                  {
                    throw new Exception(serviceApiConnectResult.Message);
                  }
                }
                _currentConnection = serviceApiConnection;
              }
              else
              {
                // Any non-Windows authentication method goes through the login dialog. A cancelled
                // dialog leaves the connection null.
                _currentConnection = HandleServiceApiAuthentication();
              }
              break;
            default:
              OCL_Logging.Log.Error(string.Format("Unsupported Content Manager connection type '{0}'", Settings.ContentManagerConnection));
              break;
          }
        }
        return _currentConnection;
      }
      // The old connection is disposed only when a different object is assigned, so assigning the
      // current instance again keeps it open.
      set
      {
        if (_currentConnection != null && _currentConnection != value)
        {
          _currentConnection.Dispose();
        }

        _currentConnection = value;
      }
    }

    public static void DisposeConnection()
    {
      OCL_Logging.Log.Verbose("ContentManagerHelper-DisposeConnection");
      if (_currentConnection == null) return;
      _currentConnection.Dispose();
      _currentConnection = null; // the next use connects again
    }

    /// <summary>
    /// The match ignores case, so "cm:42" also counts. Null or empty paths return false.
    /// </summary>
    public static bool IsContentManagerPath(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return false;
      }
      return path.StartsWith(_cmPrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Example: "CM:42:v#3" loses its prefix to become "42:v#3", which splits on ':' into "42". Any
    /// path without the prefix throws ArgumentException.
    /// </summary>
    public static string GetObjectId(string path)
    {
      if (!IsContentManagerPath(path)) throw new ArgumentException("Failed to get CM ID. The path is not a valid CM path.");
      var cmSplit = path.Substring(_cmPrefix.Length).Split(':');
      return cmSplit[0];
    }

    /// <summary>
    /// Example: ("42", "3") gives "CM:42:v#3", and ("42", null) or ("42", "") gives "CM:42".
    /// GetObjectId reverses either form back to "42".
    /// </summary>
    public static string MakeContentManagerPath(string documentId, string versionId = null)
    {
      if (string.IsNullOrEmpty(versionId))
      {
        return string.Format("{0}{1}", _cmPrefix, documentId);
      }
      else
      {
        return string.Format("{0}{1}:v#{2}", _cmPrefix, documentId, versionId);
      }
    }

    /// <summary>
    /// documentId must parse as a long, or Convert.ToInt64 throws. The document is downloaded into
    /// the "CM" temp directory, and the path returned by DownloadDocument is passed back.
    /// </summary>
    public static string MakeDocumentFile(string documentId, bool tryGetRendition = true)
    {
      using (new LogTimer("ContentManagerHelper-MakeDocumentFile"))
      {
        var cm = ContentManagerConnection;
        if (cm == null) throw new Exception("Failed to retrieve Content Manager document. CM instance is null");
        var tempDir = IntegrationsHelper.GetTempDirPath("CM");
        return cm.DownloadDocument(Convert.ToInt64(documentId), tempDir, "");
      }
    }

    #endregion

    #region Redact Records and Properties

    // A copy: each project changes its own config
    public static ContentManagerConfig DefaultConfig { get { if (_defaultConfig == null) InitializeDefaultConfig(); return JsonConvert.DeserializeObject<ContentManagerConfig>(JsonConvert.SerializeObject(_defaultConfig)); } set { _defaultConfig = value; } }
    /// <summary>
    /// Built on first read by InitializeDocumentConfig. SaveConfig with DocumentConfigFilePath
    /// writes any changes to disk.
    /// </summary>
    public static ContentManagerConfig DocumentConfig { get { if (_documentConfig == null) InitializeDocumentConfig(); return _documentConfig; } set { _documentConfig = value; } }
    /// <summary>
    /// Both paths stay null until the matching config is first read, because only the initializers
    /// set them.
    /// </summary>
    public static string DefaultConfigFilePath { get; set; }
    public static string DocumentConfigFilePath { get; set; }

    /// <summary>
    /// Writes the config as indented JSON and creates the target directory if needed. Any error is
    /// logged and swallowed, so callers get no sign that the write failed.
    /// </summary>
    public static void SaveConfig(ContentManagerConfig config, string configFilePath)
    {
      try
      {
        OCL_Logging.Log.Verbose(string.Format("Saving Content Manager integration config: {0}", configFilePath));
        var settings = new JsonSerializerSettings();
        // Properties that are null are left out of the file, so when it is loaded again they take
        // the type's defaults.
        settings.NullValueHandling = NullValueHandling.Ignore;
        var saveString = JsonConvert.SerializeObject(config, Formatting.Indented, settings);

        var directory = Path.GetDirectoryName(configFilePath);

        if (!Directory.Exists(directory))
        {
          Directory.CreateDirectory(directory);
        }

        File.WriteAllText(configFilePath, saveString);
      }
      catch (Exception ex)
      {
        OCL_Logging.Log.Error(ex, "Error during SaveConfig");
      }
    }
    
    /// <summary>
    /// While a field is still 0, reading any of these properties runs the full lookup, which sets
    /// all six fields. After that, a type that is not in the repository reads as -1 and is not
    /// looked up again.
    /// </summary>
    public static long AuditRecordTypeUri { get { if (_auditRecordTypeUri == 0) InitializeRedactRecordTypes(); return _auditRecordTypeUri; } }
    public static long FinalRecordTypeUri { get { if (_finalRecordTypeUri == 0) InitializeRedactRecordTypes(); return _finalRecordTypeUri; } }
    public static long WorkingRecordTypeUri { get { if (_workingRecordTypeUri == 0) InitializeRedactRecordTypes(); return _workingRecordTypeUri; } }
    public static long ReportRecordTypeUri { get { if (_reportRecordTypeUri == 0) InitializeRedactRecordTypes(); return _reportRecordTypeUri; } }
    public static long ProjectRecordTypeUri { get { if (_projectRecordTypeUri == 0) InitializeRedactRecordTypes(); return _projectRecordTypeUri; } }
    public static long OpenGovFileRecordTypeUri { get { if (_openGovFileRecordTypeUri == 0) InitializeRedactRecordTypes(); return _openGovFileRecordTypeUri; } }
    /// <summary>
    /// The same -1 is also returned by GetRelatedRecord and GetOriginalRecord to mean "not found".
    /// </summary>
    public static long NotFoundRecordTypeUri { get { return -1; } }


    /// <summary>
    /// Entries are keyed by original record URI. For a working record, UpdateCaches stores the
    /// container under its original record, so this returns 0 for the working URI. 0 is also
    /// returned for a record that has no container.
    /// </summary>
    public static long GetOriginalRecordContainer(long recordUri)
    {
      using (new LogTimer("ContentManagerHelper-GetOriginalRecordContainer"))
      {
        // faster way of checking for available record values in cache
        if (_originalContainersCache.ContainsKey(recordUri))
        {
          return _originalContainersCache[recordUri];
        }
        else
        {
          // not found, update table with latest info
          UpdateCaches(recordUri);

          if (_originalContainersCache.ContainsKey(recordUri))
          {
            return _originalContainersCache[recordUri];
          }
          return 0;
        }
      }
    }

    /// <summary>
    /// On a cache miss the cache is refreshed from the server once and checked again. Example: if
    /// original 100 has an IsRelatedTo link to 205, which is an audit record, asking for (100,
    /// AuditRecordTypeUri) returns 205. A type that has no entry returns -1 and triggers a refresh
    /// on every call.
    /// </summary>
    public static long GetRelatedRecord(long recordUri, long redactRecordTypeUri)
    {
      using (new LogTimer("ContentManagerHelper-GetRelatedRecord"))
      {
        // faster way of checking for available record values in cache
        if (_relatedRecordsCache.ContainsKey(recordUri) && _relatedRecordsCache[recordUri].ContainsKey(redactRecordTypeUri))
        {
          return _relatedRecordsCache[recordUri][redactRecordTypeUri];
        }
        else
        {
          // not found, update table with latest info
          UpdateCaches(recordUri);

          if (_relatedRecordsCache.ContainsKey(recordUri) && _relatedRecordsCache[recordUri].ContainsKey(redactRecordTypeUri))
          {
            return _relatedRecordsCache[recordUri][redactRecordTypeUri];
          }
          return -1;
        }
      }
    }

    /// <summary>
    /// The first check fetches the record and caches its type. Later checks for that record,
    /// against any type, are answered from the cache. A missing record returns false and is not
    /// cached, so it is fetched again next time.
    /// </summary>
    public static bool IsRecordType(long recordUri, long recordTypeUri)
    {
      using (new LogTimer("ContentManagerHelper-IsRecordType"))
      {
        // faster way of checking for available record values in cache
        if (_recordsTypeCache.ContainsKey(recordUri))
        {
          OCL_Logging.Log.Verbose("Checking cached record type");
          return _recordsTypeCache[recordUri] == recordTypeUri;
        }
        else
        {
          var record = ContentManagerConnection.GetRecord(recordUri);
          if (record == null)
          {
            return false;
          }

          AddToRecordsTypeCache(recordUri, record.RecordType.Uri);
          return record.RecordType.Uri == recordTypeUri;
        }
      }
    }

    /// <summary>
    /// Returns -1 for a record that is not a working record, or for a working record without an
    /// IsRelatedTo relationship.
    /// </summary>
    public static long GetOriginalRecord(long workingRecordUri)
    {
      using (new LogTimer("ContentManagerHelper-GetOriginalRecord"))
      {
        // faster way of checking for available record values in cache
        if (_workingRecordsCache.ContainsKey(workingRecordUri))
        {
          return _workingRecordsCache[workingRecordUri];
        }
        else
        {
          // not found, update table with latest info
          UpdateCaches(workingRecordUri);

          if (_workingRecordsCache.ContainsKey(workingRecordUri))
          {
            return _workingRecordsCache[workingRecordUri];
          }
          return -1;
        }
      }
    }

    /// <summary>
    /// Each call fetches the record again, because there is no cache for this check. The id must be
    /// numeric.
    /// </summary>
    public static bool IsContainer(string id)
    {
      using (new LogTimer("ContentManagerHelper-IsContainer"))
      {
        var uri = Convert.ToInt64(id);
        var record = ContentManagerConnection.GetRecord(uri);
        return record.IsContainer;
      }
    }

    public static bool IsElectronic(string id)
    {
      using (new LogTimer("ContentManagerHelper-IsElectronic"))
      {
        var uri = Convert.ToInt64(id);
        var record = ContentManagerConnection.GetRecord(uri);
        return record.IsElectronic;
      }
    }

    public static bool IsProject(string id)
    {
      using (new LogTimer("ContentManagerHelper-IsProject"))
      {
        var uri = Convert.ToInt64(id);
        var record = ContentManagerConnection.GetRecord(uri);
        // Reading ProjectRecordTypeUri may trigger the one-time record type lookup.
        return record.RecordType.Uri == ProjectRecordTypeUri;
      }
    }

    /// <summary>
    /// Fetches the container with the custom fields. OpenGov case records take a separate path.
    /// Otherwise a new project is built from the container and filled from its electronic children.
    /// A project file child replaces the project with the loaded file, merged with what has been
    /// collected so far.
    /// </summary>
    public static Project CreateProjectFromContainer(string id) // works with both Container with or without a project file
    {
      using (new LogTimer("ContentManagerHelper-CreateProjectFromContainer"))
      {
        var uri = Convert.ToInt64(id);
        var record = ContentManagerConnection.GetRecord(uri, RecordProperties);
        var recordType = record.RecordType.Uri;
        if (recordType == OpenGovFileRecordTypeUri)
        {
          return CreateProjectFromOpenGovRecord(record);
        }

        // Starts true, so a container that has no project file always gets a new project record
        // uploaded. When a project file child is found, the merge result overwrites this flag.
        // Items added after that set it to true again.
        var save = true;
        var project = CreateNewProject(record);
        // Example: container 42 gives the query "container:42", which returns the container's
        // direct children.
        var query = $"container:{uri}";
        var childRecords = ContentManagerConnection.GetRecords(query, RecordProperties);
        foreach(var childRecord in childRecords)
        {
          // Children are processed in the order the query returns them. Items seen before the
          // project file are carried into it by the merge, and items after it are added to the
          // loaded project.
          if (childRecord.IsElectronic)
          {
            if (childRecord.RecordType.Uri == ProjectRecordTypeUri)
              save = UpdateFromExistingProject(childRecord, ref project); // project file exists so lets update it
            else
            {
              var updated = UpdateProjectItem(project, childRecord);
              if (updated)
                save = true;
            }
          }
        }
        // A project loaded from a file has a SaveLocation, so it is saved as a new revision. A new
        // project has none, so a project record is created inside the container.
        if (save) SaveProjectToContentManager(project);
        return project;
      }
    }

    /// <summary>
    /// Downloads the project file record and loads it. SaveLocation and ProjectDocumentId are set
    /// to this URI so that later saves add revisions to the same record. A file without a config
    /// gets a fresh copy of the default config.
    /// </summary>
    public static Project CreateProjectFromRecord(string uri)
    {
      using (new LogTimer("ContentManagerHelper-CreateProjectFromRecord"))
      {
        var tempDir = IntegrationsHelper.GetTempDirPath("CM");
        var downloadPath = ContentManagerConnection.DownloadDocument(Convert.ToInt64(uri), tempDir, "");
        var project = Project.Load(downloadPath);
        project.SaveLocation = uri;

        if (project.ContentManagerConfig == null)
        {
          project.ContentManagerConfig = DefaultConfig;
        }
        project.ContentManagerConfig.ProjectDocumentId = uri;
        return project;
      }
    }

    /// <summary>
    /// Returns null when the loaded project's Tag is not a ContentManagerItem.
    /// </summary>
    public static ContentManagerItem RefreshProject(string projectUriStr)
    {
      var uri = Convert.ToInt64(projectUriStr);
      var project = CreateProjectFromRecord(projectUriStr);
      return project.Tag as ContentManagerItem;
    }

    /// <summary>
    /// Only projects whose source is Content Manager are saved. Others are logged and skipped.
    /// Errors are logged and then rethrown to the caller.
    /// </summary>
    public static void SaveProjectToContentManager(Project project)
    {
      using (new LogTimer("ContentManagerHelper-SaveProjectToContentManager"))
      {
        try
        {
          if (project.Source != ProjectSourceType.ContentManager)
          {
            OCL_Logging.Log.Warning(string.Format("Unable to save '{0}' project '{1}' to CM", project.Source, project.Id));
            return;
          }

          if (!EnsureConnected())
          {
            throw new Exception("Failed to save Redact project to Content Manager. Unable to connect to Content Manager.");
          }

          // The project is first written to a local temp file, which is then uploaded by one of
          // the two branches below.
          var projectFilePath = project.SaveToDir(IntegrationsHelper.GetTempDirPath("CM"));

          // UPDATE CM RECORD:
          if (!string.IsNullOrEmpty(project.SaveLocation))
          {
            // overwrite the project file with a record version
            var uploadParams = new UploadDocumentParams(projectFilePath)
            {
              Uri = Convert.ToInt64(project.SaveLocation),
              MakeNewRevision = true
            };
            // Adds a revision to the existing project record rather than creating a new record.
            ContentManagerConnection.UploadDocument(uploadParams);
          }
          // CREATE CM RECORD:
          else
          {
            // Every project record created here is titled with the record type name.
            var title = _projectRecordTypeName;
            // DefaultSaveLocation holds the source record URI as a string, set by
            // CreateNewProject, and it must parse as a long.
            var destination = project.DefaultSaveLocation; // incident folder
            var uploadParams = new UploadDocumentParams(projectFilePath)
            {
              Title = title,
              RecordTypeUri = ProjectRecordTypeUri,
              ContainerUri = Convert.ToInt64(destination)
            };

            var uploadResult = ContentManagerConnection.UploadDocument(uploadParams);
            // The upload result's string form becomes SaveLocation and ProjectDocumentId, so the
            // next save of this project takes the revision branch above.
            var recordUri = uploadResult.ToString();
            project.SaveLocation = recordUri;
            // after saving record, update the project item so we can reference the ProjectFile later
            (project.Tag as ContentManagerItem).CurrentVersionNumber = 1;
            project.ContentManagerConfig.ProjectDocumentId = recordUri;
          }
        }
        catch (Exception ex)
        {
          OCL_Logging.Log.Error(ex, "Error during SaveProjectToContentManager");
          throw;
        }
      }
    }

    /// <summary>
    /// Unlike the private overload that takes an ICmRecord, this one also fills
    /// CurrentVersionNumber from the record's revision number.
    /// </summary>
    public static ContentManagerItem GetContentManagerItem(string uriStr)
    {
      using (new LogTimer("ContentManagerHelper-GetContentManagerItem"))
      {
        var uri = Convert.ToInt64(uriStr);
        var record = ContentManagerConnection.GetRecord(uri);
        return new ContentManagerItem()
        {
          Uri = uriStr,
          RecordNumber = record.Number,
          Title = record.Title,
          CurrentVersionNumber = record.RevisionNumber
        };
      }
    }

    /// <summary>
    /// Builds a new list on each read. Passing it to GetRecord and GetRecords makes the built-in
    /// properties and all seven Redact fields available on the returned records.
    /// </summary>
    private static List<string> RecordProperties
    {
      get
      {
        return new List<string>
        {
          "Title", "RecordNumber", "RecordExtension", "RecordType", "RecordRevisionNumber", "IsElectronic",
          _projectUriFieldName, _inputUriFieldName, _originalsUriFieldName, _workingUriFieldName, _finalizedUriFieldName, _auditUriFieldName, _reportUriFieldName
        };
      }
    }

    /// <summary>
    /// For a working record, the first IsRelatedTo relationship gives its original record, and the
    /// rest of the work uses that original. The original's container is cached, then each child
    /// relationship is classified. RedactionOf targets are checked against the final type.
    /// IsRelatedTo targets are checked against the audit, working and report types in that order.
    /// Each check may fetch the related record.
    /// </summary>
    private static void UpdateCaches(long recordUri)
    {
      OCL_Logging.Log.Verbose("ContentManagerHelper-UpdateCaches");
      var record = ContentManagerConnection.GetRecord(recordUri);
      if (record == null)
      {
        OCL_Logging.Log.Warning(string.Format("No record found with URI '{0}'", recordUri));
        return;
      }

      if (record.RecordType.Uri == WorkingRecordTypeUri)
      {
        // -1 marks that no IsRelatedTo relationship was found.
        var originalUri = -1L;
        foreach (var relationship in record.ChildRelationships)
        {
          if (relationship.RelationType == "IsRelatedTo")
          {
            originalUri = relationship.RelatedRecordUri;
            break;
          }
        }

        // The working record may already be cached with no original. Nothing is cached for it, so
        // each later lookup queries the server again.
        if (originalUri == -1)
        {
          OCL_Logging.Log.Warning(string.Format("Original record associated with Redact working record {0} not found.", recordUri));
          return;
        }

        AddToWorkingRecordsCache(recordUri, originalUri);

        // switch to original record info
        recordUri = originalUri;
        record = ContentManagerConnection.GetRecord(originalUri);

        if (record == null)
        {
          OCL_Logging.Log.Warning(string.Format("No record found with URI '{0}'", originalUri));
          return;
        }
      }

      // A missing container is stored as 0, so GetOriginalRecordContainer can answer from the
      // cache without fetching the record again.
      var containerUri = record.Container != null ? record.Container.Uri : 0;
      AddToOriginalContainersCache(recordUri, containerUri);

      foreach (var relationship in record.ChildRelationships)
      {
        if (relationship.RelationType == "RedactionOf")
        {
          // When the final type does not exist in the repository, its -1 URI would never match a
          // record, so the check is skipped.
          if (FinalRecordTypeUri == NotFoundRecordTypeUri)
            continue;
          if (IsRecordType(relationship.RelatedRecordUri, FinalRecordTypeUri))
            AddToRelatedRecordsCache(recordUri, FinalRecordTypeUri, relationship.RelatedRecordUri);
        }
        if (relationship.RelationType == "IsRelatedTo")
        {
          var redactTypeUris = new List<long>
          {
            AuditRecordTypeUri, WorkingRecordTypeUri, ReportRecordTypeUri
          };
          foreach (var redactTypeUri in redactTypeUris)
          {
            // Types that are not in the repository are skipped, so only existing types cost an
            // IsRecordType lookup.
            if (redactTypeUri == NotFoundRecordTypeUri)
              continue;
            if (IsRecordType(relationship.RelatedRecordUri, redactTypeUri))
            {
              AddToRelatedRecordsCache(recordUri, redactTypeUri, relationship.RelatedRecordUri);
              // The first matching type wins, so each related record is filed under at most one
              // type.
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds the entry or replaces it. When several relationships point to records of the same type,
    /// the last one processed wins.
    /// </summary>
    private static void AddToRelatedRecordsCache(long recordUri, long redactRecordTypeUri, long relatedRecordUri)
    {
      if (!_relatedRecordsCache.ContainsKey(recordUri))
      {
        _relatedRecordsCache.Add(recordUri, new Dictionary<long, long>());
      }
      if (_relatedRecordsCache[recordUri].ContainsKey(redactRecordTypeUri))
      {
        _relatedRecordsCache[recordUri][redactRecordTypeUri] = relatedRecordUri;
        return;
      }
      _relatedRecordsCache[recordUri].Add(redactRecordTypeUri, relatedRecordUri);
    }

    /// <summary>
    /// Adds the entry or replaces it. This is the same as assigning through the indexer.
    /// </summary>
    private static void AddToRecordsTypeCache(long recordUri, long recordTypeUri)
    {
      if (_recordsTypeCache.ContainsKey(recordUri))
      {
        _recordsTypeCache[recordUri] = recordTypeUri;
      }
      else
      {
        _recordsTypeCache.Add(recordUri, recordTypeUri);
      }
    }

    private static void AddToWorkingRecordsCache(long workingRecordUri, long originalRecordUri)
    {
      if (_workingRecordsCache.ContainsKey(workingRecordUri))
      {
        _workingRecordsCache[workingRecordUri] = originalRecordUri;
      }
      else
      {
        _workingRecordsCache.Add(workingRecordUri, originalRecordUri);
      }
    }

    private static void AddToOriginalContainersCache(long originalRecordUri, long containerUri)
    {
      if (_originalContainersCache.ContainsKey(originalRecordUri))
      {
        _originalContainersCache[originalRecordUri] = containerUri;
      }
      else
      {
        _originalContainersCache.Add(originalRecordUri, containerUri);
      }
    }

    /// <summary>
    /// All six fields are set to -1 before the fetch. A type name missing from the active types, or
    /// a failing fetch, therefore leaves -1, and the properties do not retry. If two active types
    /// share a name, the later one wins.
    /// </summary>
    private static void InitializeRedactRecordTypes()
    {
      using (new LogTimer("ContentManagerHelper-InitializeRedactRecordTypes"))
      {
        _auditRecordTypeUri = NotFoundRecordTypeUri;
        _finalRecordTypeUri = NotFoundRecordTypeUri;
        _workingRecordTypeUri = NotFoundRecordTypeUri;
        _reportRecordTypeUri = NotFoundRecordTypeUri;
        _projectRecordTypeUri = NotFoundRecordTypeUri;
        _openGovFileRecordTypeUri = NotFoundRecordTypeUri;

        const string status = "active";
        var types = ContentManagerConnection.GetRecordTypes(status);
        foreach (var type in types)
        {
          switch (type.Name)
          {
            case _auditRecordTypeName:
              _auditRecordTypeUri = type.Uri;
              break;
            case _finalRecordTypeName:
              _finalRecordTypeUri = type.Uri;
              break;
            case _workingRecordTypeName:
              _workingRecordTypeUri = type.Uri;
              break;
            case _reportRecordTypeName:
              _reportRecordTypeUri = type.Uri;
              break;
            case _projectRecordTypeName:
              _projectRecordTypeUri = type.Uri;
              break;
            case _openGovFileRecordTypeName:
              _openGovFileRecordTypeUri = type.Uri;
              break;
          }
        }
      }
    }

    /// <summary>
    /// The Tag can be a JObject, for example after a project is deserialized. It is converted, and
    /// the typed item is stored back so that later reads of Tag as a ContentManagerItem succeed.
    /// </summary>
    private static void UpdateProjectCurrentVersion(Project project, int revisionNumber)
    {
      var cmItem = project.Tag as ContentManagerItem;
      if (cmItem == null && project.Tag is JObject)
      {
        cmItem = (project.Tag as JObject).ToObject<ContentManagerItem>();
      }
      if (cmItem == null)
      {
        OCL_Logging.Log.Error("Unexpected: UpdateProjectCurrentVersion project doesn't have ContentManagerItem");
        return;
      }

      cmItem.CurrentVersionNumber = revisionNumber;
      project.Tag = cmItem;
    }

    /// <summary>
    /// Child records of these types are outputs of redaction or project files, so UpdateProjectItem
    /// never adds them as project items.
    /// </summary>
    private static bool IsRedactOutputRecordType(long uri)
    {
      if (uri == WorkingRecordTypeUri) return true;
      if (uri == FinalRecordTypeUri) return true;
      if (uri == AuditRecordTypeUri) return true;
      if (uri == ReportRecordTypeUri) return true;
      if (uri == ProjectRecordTypeUri) return true;

      return false;
    }

    /// <summary>
    /// Copies five container URIs from the record's custom fields. A field that is missing or fails
    /// to read keeps the config's existing value. The Working, Redacted, Audit and Reports sections
    /// must not be null, which MakeDefaultConfig ensures.
    /// </summary>
    private static void SetConfigFromFields(ContentManagerConfig c, ICmRecord r)
    {
      c.ProcessedOriginalsUri = GetConfigValue(r, _originalsUriFieldName, c.ProcessedOriginalsUri);
      c.Working.ContainerUri = GetConfigValue(r, _workingUriFieldName, c.Working.ContainerUri);
      c.Redacted.ContainerUri = GetConfigValue(r, _finalizedUriFieldName, c.Redacted.ContainerUri);
      c.Audit.ContainerUri = GetConfigValue(r, _auditUriFieldName, c.Audit.ContainerUri);
      c.Reports.ContainerUri = GetConfigValue(r, _reportUriFieldName, c.Reports.ContainerUri);
    }

    /// <summary>
    /// Both a missing value and a read error return defaultValue. The first is logged as a warning
    /// and the second as an error, so callers cannot tell the two apart.
    /// </summary>
    private static long GetConfigValue(ICmRecord record, string fieldName, long defaultValue)
    {
      try
      {
        var fieldValue = record.GetFieldValueLong(fieldName);
        if (fieldValue.HasValue)
        {
          return fieldValue.Value;
        }

        OCL_Logging.Log.Warning(string.Format("Record doesn't contain '{0}' value", fieldName));
        return defaultValue;
      }
      catch (Exception ex)
      {
        OCL_Logging.Log.Error(ex, string.Format("Error during GetConfigValue for field '{0}'", fieldName));
        return defaultValue;
      }
    }

    #endregion

    #region Specific to OpenGov Record

    /// <summary>
    /// The RedactProjectURI field must hold a value, or ArgumentException is thrown. Children come
    /// from the container named by RedactInputURI, which becomes "container:-1" when that field is
    /// missing. After a save, the new project record URI is written back to the case record, so the
    /// next open loads that project instead of creating one.
    /// </summary>
    private static Project CreateProjectFromOpenGovRecord(ICmRecord record) // static scenario where we either take an existing project or create new one if a project uri does not exist
    {
      OCL_Logging.Log.Verbose("ContentManagerHelper-CreateProjectFromOpenGovRecord");

      var uriValue = record.GetFieldValueLong(_projectUriFieldName);
      if (!uriValue.HasValue)
      {
        throw new ArgumentException(string.Format("OpenGov record fields dictionary doesn't contain field '{0}'", _projectUriFieldName));
      }

      var save = false;
      var project = InitProjectFromOpenGovRecord(record, out save);

      // Project files in the input container are only logged here. The project comes from the case
      // record's RedactProjectURI field instead.
      var inputUri = GetConfigValue(record, _inputUriFieldName, -1);
      var containerQuery = $"container:{inputUri}";
      var childRecords = ContentManagerConnection.GetRecords(containerQuery, RecordProperties);
      foreach (var childRecord in childRecords)
      {
        if (childRecord.IsElectronic)
        {
          if (childRecord.RecordType.Uri == ProjectRecordTypeUri)
          {
            OCL_Logging.Log.Warning("In OpenGov scenario project file shouldn't exist in input container");
          }
          else
          {
            var updated = UpdateProjectItem(project, childRecord);
            if (updated)
              save = true;
          }
        }
      }

      if (save)
      {
        // For a loaded project this saves a new revision, and the write back below stores the same
        // URI again.
        SaveProjectToContentManager(project);
        // update project record to have the correct URI
        ContentManagerConnection.UpdateCustomField(record, _projectUriFieldName, Convert.ToInt64(project.SaveLocation));
      }

      return project;
    }

    /// <summary>
    /// A field value of 0 means no project exists yet. GetConfigValue also returns 0 when the field
    /// is missing. In that case a new project is built from the case record and save is true.
    /// Otherwise the referenced project record is loaded.
    /// </summary>
    private static Project InitProjectFromOpenGovRecord(ICmRecord record, out bool save)
    {
      OCL_Logging.Log.Verbose("ContentManagerHelper-InitProjectFromOpenGovRecord");
      var uriValue = GetConfigValue(record, _projectUriFieldName, 0);
      var stringValue = uriValue.ToString();
      if (string.IsNullOrEmpty(stringValue) || stringValue == "0")
      {
        // null/empty/zero project uri value means we need to initialize a new project
        var project = CreateNewProject(record);
        project.ContentManagerConfig = DefaultConfig;
        SetConfigFromFields(project.ContentManagerConfig, record);
        save = true;
        return project;
      }
      else
      {
        // otherwise, attempt to open the project
        try
        {
          // project uri value exists so load the project from CM
          var project = CreateProjectFromRecord(stringValue);
          // A project loaded as it is does not need uploading again, unless it gains an Id below
          // or new items are added.
          save = false;

          // A project file without an Id is given a new upper-case GUID, a title and item taken
          // from the case record, and a fresh default config filled from the record's fields.
          if (string.IsNullOrEmpty(project.Id))
          {
            project.Id = Guid.NewGuid().ToString().ToUpper();
            project.Source = ProjectSourceType.ContentManager;
            project.Title = GetProjectTitle(record);
            project.Tag = GetContentManagerItem(record);
            project.ContentManagerConfig = DefaultConfig;
            project.ContentManagerConfig.ProjectDocumentId = stringValue; // should always exist
            SetConfigFromFields(project.ContentManagerConfig, record);
            save = true;
          }

          return project;
        }
        catch (Exception ex)
        {
          // Any failure while loading falls back to a new project with save set to true. Saving it
          // creates a new project record, and its URI then overwrites the case record's field.
          OCL_Logging.Log.Error(ex, "Error during InitProjectFromOpenGovRecord, creating new project");
          var project = CreateNewProject(record);
          project.ContentManagerConfig = DefaultConfig;
          SetConfigFromFields(project.ContentManagerConfig, record);
          save = true;
          return project;
        }
      }
    }

    /// <summary>
    /// Example: number "000123" and title "Request" give "000123 - Request".
    /// </summary>
    private static string GetProjectTitle(ICmRecord record)
    {
      return string.Format("{0} - {1}", record.Number, record.Title);
    }

    /// <summary>
    /// CurrentVersionNumber is not set here, so it keeps the type's default until a save or a
    /// project file load updates it.
    /// </summary>
    private static ContentManagerItem GetContentManagerItem(ICmRecord record)
    {
      return new ContentManagerItem()
      {
        Uri = record.Uri.ToString(),
        RecordNumber = record.Number,
        Title = record.Title
      };
    }

    /// <summary>
    /// The source record's URI becomes DefaultSaveLocation, so the first save creates the project
    /// record inside that record. Each project gets its own copy of the default config.
    /// </summary>
    private static Project CreateNewProject(ICmRecord record)
    {
      var cmItem = GetContentManagerItem(record);
      return new Project(ProjectSourceType.ContentManager, GetProjectTitle(record), cmItem, true)
      {
        DefaultSaveLocation = record.Uri.ToString(),
        ContentManagerConfig = DefaultConfig
      };
    }

    /// <summary>
    /// Items are keyed by record URI string, and existing keys are left untouched, so scanning the
    /// same container again adds no duplicates. Returns true only when an item was added. The
    /// item's status comes from the record's file extension.
    /// </summary>
    private static bool UpdateProjectItem(Project project, ICmRecord childRecord)
    {
      if (IsRedactOutputRecordType(childRecord.RecordType.Uri))
      {
        return false;
      }

      var recordUri = childRecord.Uri.ToString();
      var cmItem = new ContentManagerItem()
      {
        Uri = recordUri,
        RecordNumber = childRecord.Number,
        Title = childRecord.Title
      };

      var projectItem = new ProjectItem(project, cmItem)
      {
        Status = IntegrationsHelper.GetDefaultProjectItemStatus(childRecord.Extension)
      };

      if (!project.Items.ContainsKey(recordUri))
      {
        project.Items.Add(recordUri, projectItem);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Loads the existing project file record and merges the items of the given project into it.
    /// The loaded project replaces the given project.
    /// </summary>
    private static bool UpdateFromExistingProject(ICmRecord childRecord, ref Project project)
    {
      // Items already in the loaded project keep their stored state, and only keys it lacks are
      // copied in from the given project.
      var recordUri = childRecord.Uri.ToString();
      var existingProject = CreateProjectFromRecord(recordUri);

      // ProjectDocumentId and the version number are always refreshed, but the result is true only
      // when an Id was assigned or items were added.
      var save = false;
      if (string.IsNullOrEmpty(existingProject.Id)) // existing project does not have an id so initialize it
      {
        existingProject.Source = ProjectSourceType.ContentManager;
        existingProject.Id = Guid.NewGuid().ToString().ToUpper();
        existingProject.Title = project.Title;
        existingProject.Tag = project.Tag;
        existingProject.DefaultSaveLocation = project.DefaultSaveLocation;
        existingProject.ContentManagerConfig = DefaultConfig;
        save = true;
      }

      existingProject.ContentManagerConfig.ProjectDocumentId = recordUri;
      // The loaded project records the revision it was read from, taken from the child record.
      UpdateProjectCurrentVersion(existingProject, childRecord.RevisionNumber);

      foreach (var item in project.Items)
      {
        if (!existingProject.Items.ContainsKey(item.Key))
        {
          existingProject.Items.Add(item.Key, item.Value);
          save = true;
        }
      }
      project = existingProject;
      return save;
    }

    #endregion

    #region Content Manager Configuration

    /// <summary>
    /// The file sits in the parent directory of the current logs directory. A file that is missing,
    /// unreadable or of another version is replaced with fresh defaults, which are written to disk.
    /// Any other exception uses in-memory defaults without writing them.
    /// </summary>
    private static void InitializeDefaultConfig()
    {
      try
      {
        DefaultConfigFilePath = Path.Combine(Path.GetDirectoryName(Log.CurrentLogsDirectory), "default-content-manager-config.json");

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

        // If versions don't match, create a new one
        if (_defaultConfig.Version != _currentConfigVersion)
        {
          CreateDefaultConfig();
        }
      }
      catch (Exception ex)
      {
        OCL_Logging.Log.Error(ex, "Error during InitializeDefaultConfig");
        _defaultConfig = MakeDefaultConfig();
      }
    }
    /// <summary>
    /// Follows the same rules as the default config. A fresh document config starts as a copy of
    /// DefaultConfig, so it inherits the settings in the default config file.
    /// </summary>
    private static void InitializeDocumentConfig()
    {
      try
      {
        DocumentConfigFilePath = Path.Combine(Path.GetDirectoryName(Log.CurrentLogsDirectory), "content-manager-config.json");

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

        // If versions don't match, create a new one
        if (_documentConfig.Version != _currentConfigVersion)
        {
          CreateDocumentConfig();
        }
      }
      catch (Exception ex)
      {
        OCL_Logging.Log.Error(ex, "Error during InitializeDocumentConfig");
        _documentConfig = MakeDefaultConfig();
      }
    }
    /// <summary>
    /// The in-memory defaults are kept even if writing the file fails, because SaveConfig only logs
    /// errors.
    /// </summary>
    private static void CreateDefaultConfig()
    {
      _defaultConfig = MakeDefaultConfig();
      SaveConfig(_defaultConfig, DefaultConfigFilePath);
    }
    private static void CreateDocumentConfig()
    {
      // The DefaultConfig getter returns a copy, so the document config shares no objects with the
      // template.
      _documentConfig = DefaultConfig;
      SaveConfig(_documentConfig, DocumentConfigFilePath);
    }
    private static ContentManagerConfig MakeDefaultConfig()
    {
      return new ContentManagerConfig()
      {
        Version = _currentConfigVersion,
        Redacted = MakeDefaultRedactDocumentConfig(),
        Audit = MakeDefaultRedactDocumentConfig(),
        Working = MakeDefaultRedactDocumentConfig(),
        Reports = MakeDefaultRedactDocumentConfig()
      };
    }

    /// <summary>
    /// Each output section gets its own instance, so changing one section does not affect the
    /// others.
    /// </summary>
    private static ContentManagerRedactOutputConfig MakeDefaultRedactDocumentConfig()
    {
      return new ContentManagerRedactOutputConfig()
      {
        DefaultRecordTypeUri = 2
      };
    }

    /// <summary>
    /// Returns null when reading or parsing fails. JsonConvert also returns null for a file
    /// containing only "null". Both initializers treat null as a reason to recreate the file.
    /// </summary>
    private static ContentManagerConfig LoadConfig(string filePath)
    {
      try
      {
        OCL_Logging.Log.Verbose(string.Format("Loading Content Manager integration config: {0}", filePath));
        var loadString = File.ReadAllText(filePath);
        return JsonConvert.DeserializeObject<ContentManagerConfig>(loadString);
      }
      catch (Exception ex)
      {
        OCL_Logging.Log.Error(ex, "Error during LoadConfig");
        return null;
      }
    }

    #endregion
  }
}
