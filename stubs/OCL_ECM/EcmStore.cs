// Stand-in for the storage side of the outside ECM (document management) server that OCL_ECM talks to:
// here the "server" is a folder on this machine (the ECM server URL: a file:// URL or a plain path).
//
// Layout of the folder:
//   definitions.json   [{ "Id": "...", "InternalName": "..." }]   object definitions (kept by whoever sets up the store)
//   fields.json        [{ "Id": "...", "InternalName": "..." }]   catalogue fields
//   link-types.json    [{ "Id": "..." }]                          document link types
//   objects/<id>/object.json                                     one folder per object (see EcmStoredObject)
//   objects/<id>/v<n>.<ext>, objects/<id>/<rendition file>       content of document versions and renditions
// Ids made here: folders "f...", documents "A..." (the product tells folders by "f", files by "q", aliases by "z").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace OCL_ECM
{
    internal sealed class EcmStore
    {
        internal const string FolderType = "folder";
        internal const string FileType = "file";
        internal const string DocumentType = "document";
        internal const string AliasType = "alias";
        internal const string ElectronicObjectType = "electronicobject";
        internal const string ObjectFileName = "object.json";

        private static readonly object sync = new object();

        internal EcmStore(string root)
        {
            if (!Directory.Exists(root))
            {
                throw new DirectoryNotFoundException($"ECM store folder '{root}' does not exist.");
            }
            Root = root;
            Directory.CreateDirectory(ObjectsFolder);
        }

        internal string Root { get; }

        internal object Sync => sync;

        private string ObjectsFolder => Path.Combine(Root, "objects");

        /// <summary>The folder named by an ECM server URL: a file:// URL or a plain path; other URLs name real servers.</summary>
        internal static string ResolveFolder(string serverUrl)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                throw new ArgumentException("No ECM server URL is set.");
            }
            if (Uri.TryCreate(serverUrl, UriKind.Absolute, out Uri uri))
            {
                if (!uri.IsFile)
                {
                    throw new NotSupportedException(
                        $"ECM server '{serverUrl}' can't be reached: this ECM client only works with an ECM store folder (a file:// URL or a path).");
                }
                return uri.LocalPath;
            }
            return Path.GetFullPath(serverUrl);
        }

        internal string ObjectFolder(string id)
        {
            if (string.IsNullOrEmpty(id) || id == "." || id == ".." || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException($"'{id}' is not a valid ECM object id.");
            }
            return Path.Combine(ObjectsFolder, id);
        }

        internal EcmStoredObject Load(string id, params string[] expectedTypes)
        {
            string path = Path.Combine(ObjectFolder(id), ObjectFileName);
            if (!File.Exists(path))
            {
                throw new KeyNotFoundException($"ECM object '{id}' was not found in the ECM store '{Root}'.");
            }
            var obj = JsonConvert.DeserializeObject<EcmStoredObject>(File.ReadAllText(path));
            obj.Id = id;
            if (expectedTypes.Length > 0 && !expectedTypes.Contains(obj.Type))
            {
                throw new InvalidOperationException(
                    $"ECM object '{id}' is a {obj.Type}, not a {string.Join(" or ", expectedTypes)}.");
            }
            return obj;
        }

        internal List<EcmStoredObject> LoadAll()
        {
            var all = new List<EcmStoredObject>();
            foreach (string folder in Directory.GetDirectories(ObjectsFolder))
            {
                if (File.Exists(Path.Combine(folder, ObjectFileName)))
                {
                    all.Add(Load(Path.GetFileName(folder)));
                }
            }
            return all;
        }

        internal void Save(EcmStoredObject obj)
        {
            string folder = ObjectFolder(obj.Id);
            Directory.CreateDirectory(folder);
            WriteJson(Path.Combine(folder, ObjectFileName), obj);
        }

        /// <summary>A new, unused object id with the given prefix.</summary>
        internal string NewId(string prefix)
        {
            while (true)
            {
                string id = prefix + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
                if (!Directory.Exists(ObjectFolder(id)))
                {
                    return id;
                }
            }
        }

        internal List<T> LoadList<T>(string fileName)
        {
            string path = Path.Combine(Root, fileName);
            if (!File.Exists(path))
            {
                return new List<T>();
            }
            return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) ?? new List<T>();
        }

        private static void WriteJson(string path, object value)
        {
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(value, Formatting.Indented));
            if (File.Exists(path))
            {
                File.Replace(temp, path, null);
            }
            else
            {
                File.Move(temp, path);
            }
        }
    }

    /// <summary>What objects/&lt;id&gt;/object.json holds.</summary>
    internal sealed class EcmStoredObject
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public string DefinitionId { get; set; }
        public string Extension { get; set; }
        public string OriginalId { get; set; }
        public List<EcmStoredVersion> Versions { get; set; } = new List<EcmStoredVersion>();
        public List<EcmStoredRendition> Renditions { get; set; } = new List<EcmStoredRendition>();
        public List<EcmStoredLink> Links { get; set; } = new List<EcmStoredLink>();
        public List<EcmCatalogueValues> CatalogueValues { get; set; } = new List<EcmCatalogueValues>();
    }

    internal sealed class EcmStoredVersion
    {
        public int Number { get; set; }
        public string Reason { get; set; }
        public bool Released { get; set; }
        public string FileName { get; set; }
        public bool CorporateValue { get; set; }
        public bool Publish { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }

        /// <summary>Version ids are "v&lt;number&gt;.&lt;document id&gt;".</summary>
        internal static string MakeId(string documentId, int number) => $"v{number}.{documentId}";

        internal static void ParseId(string versionId, out string documentId, out int number)
        {
            int dot = versionId == null ? -1 : versionId.IndexOf('.');
            if (dot < 2 || versionId[0] != 'v' || !int.TryParse(versionId.Substring(1, dot - 1), out number))
            {
                throw new ArgumentException($"'{versionId}' is not a valid ECM document version id.");
            }
            documentId = versionId.Substring(dot + 1);
        }
    }

    internal sealed class EcmStoredRendition
    {
        public string VersionId { get; set; }
        public string FileType { get; set; }
        public string Format { get; set; }
        public string FileName { get; set; }
    }

    internal sealed class EcmStoredLink
    {
        public string LinkTypeId { get; set; }
        public string TargetId { get; set; }
        public bool System { get; set; }
    }
}
