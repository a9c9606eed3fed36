// Stand-in for the storage side of the outside Content Manager (records management) server that the OCL_CM
// libraries talk to: here the "server" is a folder on this machine, named by the database / workgroup server
// settings (a file:// URL or a plain path). Both ContentManagerNetSdk and ContentManagerServiceApi use it.
//
// Layout of the folder:
//   record-types.json   [{ "Uri": 2, "Name": "...", "Status": "active" }]   (kept by whoever sets up the store)
//   records/<uri>/record.json                                              one folder per record (see CmStoredRecord)
//   records/<uri>/r<revision>.<ext>                                        the record's electronic document revisions
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using OCL_Logging;

namespace OCL_CM_Common
{
    /// <summary>A connection to a store folder: what both client libraries' connections do.</summary>
    public abstract class CmStoreConnection : ICmConnection
    {
        private readonly CmStore store;

        private protected CmStoreConnection(CmStore store)
        {
            this.store = store;
        }

        public string DownloadDocument(long uri, string directory, string fileName) => store.DownloadDocument(uri, directory, fileName);

        public ICmRecord GetRecord(long uri, List<string> properties = null) => store.GetRecord(uri);

        public List<ICmRecord> GetRecords(string query, List<string> properties = null) => store.GetRecords(query);

        public List<CmRecordType> GetRecordTypes(string status) => store.GetRecordTypes(status);

        public long UploadDocument(UploadDocumentParams uploadParams) => store.UploadDocument(uploadParams);

        public void UpdateCustomField(ICmRecord record, string fieldName, long value) => store.UpdateCustomField(record, fieldName, value);

        public void Dispose() => store.Dispose();
    }

    internal sealed class CmStore
    {
        private const string RecordFileName = "record.json";
        private readonly string userName;
        private bool disposed;

        internal CmStore(string root, string userName)
        {
            if (!Directory.Exists(root))
            {
                throw new DirectoryNotFoundException($"Content Manager store folder '{root}' does not exist.");
            }
            Root = root;
            this.userName = userName;
            Directory.CreateDirectory(RecordsFolder);
            Log.Info($"Content Manager: opened the store '{root}' as '{userName}'");
        }

        internal string Root { get; }

        private string RecordsFolder => Path.Combine(Root, "records");

        /// <summary>The folder named by a server setting: a file:// URL or a plain path; other URLs name real servers.</summary>
        internal static string ResolveFolder(string serverUrl)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                throw new ArgumentException("No Content Manager server is set.");
            }
            if (Uri.TryCreate(serverUrl, UriKind.Absolute, out Uri uri))
            {
                if (!uri.IsFile)
                {
                    throw new NotSupportedException(
                        $"Content Manager server '{serverUrl}' can't be reached: this client only works with a Content Manager store folder (a file:// URL or a path).");
                }
                return uri.LocalPath;
            }
            return Path.GetFullPath(serverUrl);
        }

        internal string DownloadDocument(long uri, string directory, string fileName)
        {
            CheckOpen();
            var record = Load(uri) ?? throw new KeyNotFoundException($"Content Manager record {uri} was not found.");
            var revision = record.Revisions.OrderBy(r => r.Number).LastOrDefault()
                ?? throw new InvalidOperationException($"Content Manager record {uri} has no electronic document.");
            Directory.CreateDirectory(directory);
            string target = Path.Combine(directory, string.IsNullOrEmpty(fileName) ? revision.OriginalFileName : fileName);
            File.Copy(Path.Combine(RecordFolder(uri), revision.FileName), target, true);
            return target;
        }

        internal ICmRecord GetRecord(long uri)
        {
            CheckOpen();
            var record = Load(uri);
            return record == null ? null : new CmRecord(record, LoadRecordTypes());
        }

        internal List<ICmRecord> GetRecords(string query)
        {
            CheckOpen();
            const string containerQuery = "container:";
            string text = (query ?? "").Trim();
            if (!text.StartsWith(containerQuery, StringComparison.OrdinalIgnoreCase) ||
                !long.TryParse(text.Substring(containerQuery.Length).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long containerUri))
            {
                // Only container:<uri> searches work in this stub; any other text throws
                // NotSupportedException, whereas Content Manager's own search accepts its wider
                // search-string syntax.
                throw new NotSupportedException($"The Content Manager search '{query}' is not supported; searches understood: 'container:<uri>'.");
            }
            var types = LoadRecordTypes();
            return LoadAll()
                .Where(r => r.ContainerUri == containerUri)
                .OrderBy(r => r.Uri)
                .Select(r => (ICmRecord)new CmRecord(r, types))
                .ToList();
        }

        internal List<CmRecordType> GetRecordTypes(string status)
        {
            CheckOpen();
            return LoadRecordTypes()
                .Where(t => string.IsNullOrEmpty(status) || string.Equals(t.Status ?? "active", status, StringComparison.OrdinalIgnoreCase))
                .Select(t => new CmRecordType { Uri = t.Uri, Name = t.Name })
                .ToList();
        }

        internal long UploadDocument(UploadDocumentParams uploadParams)
        {
            CheckOpen();
            if (!File.Exists(uploadParams.FilePath))
            {
                throw new FileNotFoundException("The file to put in Content Manager was not found.", uploadParams.FilePath);
            }
            return WithLock(() =>
            {
                CmStoredRecord record;
                if (uploadParams.Uri != 0)
                {
                    record = Load(uploadParams.Uri) ?? throw new KeyNotFoundException($"Content Manager record {uploadParams.Uri} was not found.");
                    if (!string.IsNullOrEmpty(uploadParams.Title))
                    {
                        record.Title = uploadParams.Title;
                    }
                }
                else
                {
                    if (!LoadRecordTypes().Any(t => t.Uri == uploadParams.RecordTypeUri))
                    {
                        throw new ArgumentException($"Content Manager record type {uploadParams.RecordTypeUri} does not exist.");
                    }
                    if (uploadParams.ContainerUri != 0 && Load(uploadParams.ContainerUri) == null)
                    {
                        throw new ArgumentException($"Content Manager container record {uploadParams.ContainerUri} does not exist.");
                    }
                    long uri = LoadAll().Select(r => r.Uri).DefaultIfEmpty(0).Max() + 1;
                    record = new CmStoredRecord
                    {
                        Uri = uri,
                        Number = uri.ToString(CultureInfo.InvariantCulture),
                        Title = string.IsNullOrEmpty(uploadParams.Title) ? Path.GetFileNameWithoutExtension(uploadParams.FilePath) : uploadParams.Title,
                        RecordTypeUri = uploadParams.RecordTypeUri,
                        ContainerUri = uploadParams.ContainerUri
                    };
                    Directory.CreateDirectory(RecordFolder(uri));
                }

                var latest = record.Revisions.OrderBy(r => r.Number).LastOrDefault();
                if (latest == null || uploadParams.MakeNewRevision)
                {
                    latest = new CmStoredRevision { Number = latest == null ? 1 : latest.Number + 1 };
                    record.Revisions.Add(latest);
                }
                string extension = Path.GetExtension(uploadParams.FilePath);
                latest.FileName = $"r{latest.Number}{extension}";
                latest.OriginalFileName = Path.GetFileName(uploadParams.FilePath);
                latest.Extension = extension.TrimStart('.');
                latest.CreatedBy = userName;
                latest.Created = DateTime.UtcNow;
                File.Copy(uploadParams.FilePath, Path.Combine(RecordFolder(record.Uri), latest.FileName), true);
                Save(record);
                Log.Verbose($"Content Manager: stored revision {latest.Number} of record {record.Uri}");
                return record.Uri;
            });
        }

        internal void UpdateCustomField(ICmRecord record, string fieldName, long value)
        {
            CheckOpen();
            string text = value.ToString(CultureInfo.InvariantCulture);
            WithLock(() =>
            {
                var stored = Load(record.Uri) ?? throw new KeyNotFoundException($"Content Manager record {record.Uri} was not found.");
                stored.Fields[fieldName] = text;
                Save(stored);
                return 0L;
            });
            (record as CmRecord)?.SetField(fieldName, text);
        }

        internal void Dispose()
        {
            disposed = true;
        }

        private void CheckOpen()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("Content Manager connection");
            }
        }

        private string RecordFolder(long uri) => Path.Combine(RecordsFolder, uri.ToString(CultureInfo.InvariantCulture));

        private CmStoredRecord Load(long uri)
        {
            string path = Path.Combine(RecordFolder(uri), RecordFileName);
            if (!File.Exists(path))
            {
                return null;
            }
            var record = JsonConvert.DeserializeObject<CmStoredRecord>(File.ReadAllText(path));
            record.Uri = uri;
            record.Fields = new Dictionary<string, string>(record.Fields ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            return record;
        }

        private List<CmStoredRecord> LoadAll()
        {
            var all = new List<CmStoredRecord>();
            foreach (string folder in Directory.GetDirectories(RecordsFolder))
            {
                if (long.TryParse(Path.GetFileName(folder), NumberStyles.Integer, CultureInfo.InvariantCulture, out long uri) &&
                    File.Exists(Path.Combine(folder, RecordFileName)))
                {
                    all.Add(Load(uri));
                }
            }
            return all;
        }

        private void Save(CmStoredRecord record)
        {
            string path = Path.Combine(RecordFolder(record.Uri), RecordFileName);
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(record, Formatting.Indented));
            if (File.Exists(path))
            {
                File.Replace(temp, path, null);
            }
            else
            {
                File.Move(temp, path);
            }
        }

        private List<CmStoredRecordType> LoadRecordTypes()
        {
            string path = Path.Combine(Root, "record-types.json");
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<List<CmStoredRecordType>>(File.ReadAllText(path)) ?? new List<CmStoredRecordType>()
                : new List<CmStoredRecordType>();
        }

        /// <summary>Runs a change of the store while holding its lock file (other programs may use the store too).</summary>
        private T WithLock<T>(Func<T> change)
        {
            string lockPath = Path.Combine(Root, ".lock");
            FileStream lockFile = null;
            for (int attempt = 0; lockFile == null; attempt++)
            {
                try
                {
                    lockFile = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
            using (lockFile)
            {
                return change();
            }
        }
    }

    /// <summary>What records/&lt;uri&gt;/record.json holds.</summary>
    internal sealed class CmStoredRecord
    {
        public long Uri { get; set; }
        public string Number { get; set; }
        public string Title { get; set; }
        public long RecordTypeUri { get; set; }
        public bool IsContainer { get; set; }
        public long ContainerUri { get; set; }
        public List<CmStoredRevision> Revisions { get; set; } = new List<CmStoredRevision>();
        public List<CmRelationship> Relationships { get; set; } = new List<CmRelationship>();
        public Dictionary<string, string> Fields { get; set; } = new Dictionary<string, string>();
    }

    internal sealed class CmStoredRevision
    {
        public int Number { get; set; }
        public string FileName { get; set; }
        public string OriginalFileName { get; set; }
        public string Extension { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
    }

    internal sealed class CmStoredRecordType
    {
        public long Uri { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
    }

    /// <summary>A record as read from the store.</summary>
    internal sealed class CmRecord : ICmRecord
    {
        private readonly Dictionary<string, string> fields;

        internal CmRecord(CmStoredRecord stored, List<CmStoredRecordType> types)
        {
            var latest = stored.Revisions.OrderBy(r => r.Number).LastOrDefault();
            Uri = stored.Uri;
            Number = stored.Number;
            Title = stored.Title;
            Extension = latest?.Extension ?? "";
            RevisionNumber = latest?.Number ?? 0;
            RecordType = new CmRecordType
            {
                Uri = stored.RecordTypeUri,
                Name = types.FirstOrDefault(t => t.Uri == stored.RecordTypeUri)?.Name
            };
            IsContainer = stored.IsContainer;
            IsElectronic = latest != null;
            Container = stored.ContainerUri == 0 ? null : new CmRecordRef { Uri = stored.ContainerUri };
            ChildRelationships = stored.Relationships;
            fields = stored.Fields;
        }

        public long Uri { get; }
        public string Number { get; }
        public string Title { get; }
        public string Extension { get; }
        public int RevisionNumber { get; }
        public CmRecordType RecordType { get; }
        public bool IsContainer { get; }
        public bool IsElectronic { get; }
        public CmRecordRef Container { get; }
        public List<CmRelationship> ChildRelationships { get; }

        public long? GetFieldValueLong(string fieldName)
        {
            if (!fields.TryGetValue(fieldName, out string text) || string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return long.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        internal void SetField(string fieldName, string text) => fields[fieldName] = text;
    }
}
