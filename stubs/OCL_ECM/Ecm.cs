// Stand-in for the client class of the outside OCL_ECM library (Ecm), which talks to an ECM (document
// management) server. This one works on an ECM store folder instead (see EcmStore.cs): it reads and writes
// documents, folders, versions, links, renditions and catalogue values there. A folder has no sign-in service:
// access follows its file permissions, and the user name (Windows, or the one given at a forms sign-in) is
// recorded on the versions made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OCL_Logging;

namespace OCL_ECM
{
    public sealed class Ecm : IDisposable
    {
        internal const string OAuthNotAvailable =
            "OAuth sign-in needs an ECM server with a sign-in service; this ECM store is a folder. " +
            "Use Integrated Windows or Forms authentication.";

        private readonly EcmStore store;
        private readonly string userName;
        private bool disposed;

        public enum EcmCollectionType
        {
            FolderContents,
            SpineDocuments
        }

        public Ecm(EcmParams ecmParams)
        {
            if (ecmParams == null)
            {
                throw new ArgumentNullException(nameof(ecmParams));
            }
            if (ecmParams.OAuthParams != null)
            {
                throw new NotSupportedException(OAuthNotAvailable);
            }
            if (ecmParams.AuthType == EcmAuthType.Credentials)
            {
                if (string.IsNullOrWhiteSpace(ecmParams.Username))
                {
                    throw new ArgumentException("A user name is needed to sign in to ECM.");
                }
                userName = ecmParams.Username.Trim();
            }
            else
            {
                userName = Environment.UserName;
            }
            store = new EcmStore(EcmStore.ResolveFolder(ecmParams.ServerUrl));
            Log.Info($"ECM: opened the ECM store '{store.Root}' as '{userName}'");
        }

        public Task<List<EcmDefinition>> GetDefinitions() => Run(() => store.LoadList<EcmDefinition>("definitions.json"));

        public Task<EcmDefinition> GetDefinition(string definitionId) => Run(() =>
            store.LoadList<EcmDefinition>("definitions.json").FirstOrDefault(d => d.Id == definitionId)
                ?? throw new KeyNotFoundException($"ECM definition '{definitionId}' was not found."));

        public Task<EcmField> GetField(string fieldId) => Run(() =>
            store.LoadList<EcmField>("fields.json").FirstOrDefault(f => f.Id == fieldId)
                ?? throw new KeyNotFoundException($"ECM field '{fieldId}' was not found."));

        public Task<List<EcmLinkType>> GetLinkTypes() => Run(() => store.LoadList<EcmLinkType>("link-types.json"));

        public Task<EcmDocument> GetDocument(string documentId) => Run(() =>
        {
            var obj = store.Load(documentId, EcmStore.DocumentType);
            var latest = obj.Versions.Where(v => v.Released).OrderBy(v => v.Number).LastOrDefault();
            return new EcmDocument
            {
                Id = obj.Id,
                Name = obj.Name,
                Extension = obj.Extension,
                Parent = Ref(obj.ParentId),
                Definition = obj.DefinitionId == null ? null : new EcmObjectRef { Id = obj.DefinitionId, Type = "definition" },
                LatestOpenableVersion = latest == null ? null
                    : new EcmObjectRef { Id = EcmStoredVersion.MakeId(obj.Id, latest.Number), Type = "version" },
                CurrentVersionNumber = latest?.Number ?? 0
            };
        });

        public Task<EcmFolder> GetFolder(string folderId) => Run(() =>
        {
            var obj = store.Load(folderId, EcmStore.FolderType);
            return new EcmFolder { Id = obj.Id, Name = obj.Name, Parent = Ref(obj.ParentId) };
        });

        public Task<EcmFile> GetFile(string fileId) => Run(() =>
        {
            var obj = store.Load(fileId, EcmStore.FileType);
            return new EcmFile
            {
                Id = obj.Id,
                Name = obj.Name,
                Definition = obj.DefinitionId == null ? null : new EcmObjectRef { Id = obj.DefinitionId, Type = "definition" }
            };
        });

        public Task<EcmAlias> GetAlias(string aliasId) => Run(() =>
        {
            var obj = store.Load(aliasId, EcmStore.AliasType);
            return new EcmAlias { Original = Ref(obj.OriginalId) };
        });

        public Task<EcmElectronicObject> GetElectronicObject(string objectId) => Run(() =>
        {
            var obj = store.Load(objectId, EcmStore.ElectronicObjectType);
            return new EcmElectronicObject { Id = obj.Id, Parent = Ref(obj.ParentId) };
        });

        /// <summary>The objects in a folder or file.</summary>
        public Task<List<EcmObjectRef>> GetFolderChildren(string containerId) => Run(() =>
        {
            store.Load(containerId, EcmStore.FolderType, EcmStore.FileType);
            return Children(containerId);
        });

        public Task<List<EcmObjectRef>> GetCollectionChildren(EcmCollectionType collectionType, string containerId) => Run(() =>
        {
            store.Load(containerId, collectionType == EcmCollectionType.FolderContents ? EcmStore.FolderType : EcmStore.FileType);
            return Children(containerId);
        });

        /// <summary>The links from a document to others.</summary>
        public Task<List<EcmLink>> GetDocumentLinks(string documentId) => Run(() =>
            store.Load(documentId, EcmStore.DocumentType).Links
                .Select(l => new EcmLink
                {
                    LinkType = new EcmLinkType { Id = l.LinkTypeId },
                    Target = new EcmObjectRef { Id = l.TargetId, Type = EcmStore.DocumentType }
                })
                .ToList());

        public Task<List<EcmRendition>> GetRenditions(string documentId) => Run(() =>
            store.Load(documentId, EcmStore.DocumentType).Renditions
                .Select(r => new EcmRendition
                {
                    Version = new EcmObjectRef { Id = r.VersionId, Type = "version" },
                    FileType = r.FileType,
                    Format = r.Format,
                    DocumentId = documentId,
                    FileName = r.FileName
                })
                .ToList());

        /// <summary>Copies the latest released version of a document to directory/fileName; returns that path.</summary>
        public Task<string> DownloadDocument(EcmDocument document, string directory, string fileName) => Run(() =>
        {
            var obj = store.Load(document.Id, EcmStore.DocumentType);
            var latest = obj.Versions.Where(v => v.Released).OrderBy(v => v.Number).LastOrDefault();
            if (latest == null)
            {
                throw new InvalidOperationException($"ECM document '{obj.Id}' has no released version to open.");
            }
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = string.IsNullOrEmpty(obj.Extension) ? obj.Name : $"{obj.Name}.{obj.Extension}";
            }
            return CopyOut(Path.Combine(store.ObjectFolder(obj.Id), latest.FileName), directory, fileName);
        });

        public Task<string> DownloadRendition(EcmRendition rendition, string directory, string fileName) => Run(() =>
            CopyOut(Path.Combine(store.ObjectFolder(rendition.DocumentId), rendition.FileName), directory, fileName));

        public Task<List<EcmCatalogueValues>> GetFileCatalogueValues(string fileId) => Run(() =>
            store.Load(fileId, EcmStore.FileType).CatalogueValues);

        public Task<List<EcmCatalogueValues>> GetElectronicObjectCatalogueValues(string objectId) => Run(() =>
            store.Load(objectId, EcmStore.ElectronicObjectType).CatalogueValues);

        public Task UpdateElectronicObjectCatalogueValues(string objectId, List<EcmCatalogueValues> values) => Run(() =>
        {
            lock (store.Sync)
            {
                var obj = store.Load(objectId, EcmStore.ElectronicObjectType);
                obj.CatalogueValues = values ?? new List<EcmCatalogueValues>();
                store.Save(obj);
            }
            return true;
        });

        /// <summary>Makes a folder in a folder; returns its id.</summary>
        public string CreateFolder(string name, string parentFolderId)
        {
            CheckOpen();
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("An ECM folder needs a name.");
            }
            lock (store.Sync)
            {
                store.Load(parentFolderId, EcmStore.FolderType);
                var folder = new EcmStoredObject
                {
                    Id = store.NewId("f"),
                    Type = EcmStore.FolderType,
                    Name = name,
                    ParentId = parentFolderId
                };
                store.Save(folder);
                Log.Verbose($"ECM: created folder '{name}' ({folder.Id}) in {parentFolderId}");
                return folder.Id;
            }
        }

        /// <summary>Moves a document into a folder or file.</summary>
        public void MoveDocument(string documentId, string containerId)
        {
            CheckOpen();
            lock (store.Sync)
            {
                store.Load(containerId, EcmStore.FolderType, EcmStore.FileType);
                var obj = store.Load(documentId, EcmStore.DocumentType);
                obj.ParentId = containerId;
                store.Save(obj);
            }
        }

        /// <summary>Starts a new (draft) version of a document; returns the version id.</summary>
        public string CreateDocumentVersion(string documentId, string reason)
        {
            CheckOpen();
            lock (store.Sync)
            {
                var obj = store.Load(documentId, EcmStore.DocumentType);
                if (obj.Versions.Any(v => !v.Released))
                {
                    throw new InvalidOperationException($"ECM document '{documentId}' already has a draft version.");
                }
                int number = obj.Versions.Count == 0 ? 1 : obj.Versions.Max(v => v.Number) + 1;
                obj.Versions.Add(new EcmStoredVersion
                {
                    Number = number,
                    Reason = reason,
                    CreatedBy = userName,
                    Created = DateTime.UtcNow
                });
                store.Save(obj);
                return EcmStoredVersion.MakeId(documentId, number);
            }
        }

        /// <summary>Gives a draft version its content and releases it.</summary>
        public void ReleaseDocumentVersion(string versionId, EcmReleaseDocumentVersionParams releaseParams)
        {
            CheckOpen();
            EcmStoredVersion.ParseId(versionId, out string documentId, out int number);
            CheckSourceFile(releaseParams.FilePath);
            lock (store.Sync)
            {
                var obj = store.Load(documentId, EcmStore.DocumentType);
                var version = obj.Versions.FirstOrDefault(v => v.Number == number);
                if (version == null || version.Released)
                {
                    throw new InvalidOperationException($"ECM document version '{versionId}' is not a draft version.");
                }
                obj.Extension = Path.GetExtension(releaseParams.FilePath).TrimStart('.');
                version.FileName = ContentFileName(number, obj.Extension);
                File.Copy(releaseParams.FilePath, Path.Combine(store.ObjectFolder(documentId), version.FileName), true);
                version.Released = true;
                version.CorporateValue = releaseParams.CorporateValue;
                version.Publish = releaseParams.Publish;
                store.Save(obj);
            }
        }

        /// <summary>Drops the draft version of a document.</summary>
        public void RevertDocumentVersion(string documentId)
        {
            CheckOpen();
            lock (store.Sync)
            {
                var obj = store.Load(documentId, EcmStore.DocumentType);
                var draft = obj.Versions.FirstOrDefault(v => !v.Released);
                if (draft == null)
                {
                    throw new InvalidOperationException($"ECM document '{documentId}' has no draft version to revert.");
                }
                obj.Versions.Remove(draft);
                store.Save(obj);
            }
        }

        /// <summary>Adds a new document to a folder or file; returns its id.</summary>
        public string UploadDocument(EcmUploadDocumentParams uploadParams)
        {
            CheckOpen();
            CheckSourceFile(uploadParams.FilePath);
            lock (store.Sync)
            {
                store.Load(uploadParams.FolderId, EcmStore.FolderType, EcmStore.FileType);
                string extension = Path.GetExtension(uploadParams.FilePath).TrimStart('.');
                var document = new EcmStoredObject
                {
                    Id = store.NewId("A"),
                    Type = EcmStore.DocumentType,
                    Name = string.IsNullOrEmpty(uploadParams.Name)
                        ? Path.GetFileNameWithoutExtension(uploadParams.FilePath) : uploadParams.Name,
                    ParentId = uploadParams.FolderId,
                    DefinitionId = uploadParams.DefinitionId,
                    Extension = extension
                };
                var version = new EcmStoredVersion
                {
                    Number = 1,
                    Released = true,
                    FileName = ContentFileName(1, extension),
                    CorporateValue = uploadParams.CorporateValue,
                    Publish = uploadParams.Publish,
                    CreatedBy = userName,
                    Created = DateTime.UtcNow
                };
                document.Versions.Add(version);
                Directory.CreateDirectory(store.ObjectFolder(document.Id));
                File.Copy(uploadParams.FilePath, Path.Combine(store.ObjectFolder(document.Id), version.FileName), true);
                store.Save(document);
                Log.Verbose($"ECM: added document '{document.Name}' ({document.Id}) to {uploadParams.FolderId}");
                return document.Id;
            }
        }

        /// <summary>Uploads each document and makes its link; one result per item, in order.</summary>
        public Task<List<EcmUploadResult>> UploadDocuments(EcmBatchUploadParams batchParams, Action<int, int> progress) => Run(() =>
        {
            var results = new List<EcmUploadResult>();
            int total = batchParams.BatchItems.Count;
            foreach (var item in batchParams.BatchItems)
            {
                var result = new EcmUploadResult();
                try
                {
                    result.NewDocumentId = UploadDocument(item.Item1);
                    if (item.Item2 != null)
                    {
                        AddLink(item.Item2, result.NewDocumentId);
                    }
                    result.Succeeded = true;
                }
                catch (Exception ex)
                {
                    result.Exception = ex;
                }
                results.Add(result);
                progress?.Invoke(results.Count, total);
            }
            return results;
        });

        public void Dispose()
        {
            disposed = true;
        }

        private void AddLink(EcmLinkParams linkParams, string targetId)
        {
            lock (store.Sync)
            {
                var source = store.Load(linkParams.SourceDocumentId, EcmStore.DocumentType);
                source.Links.Add(new EcmStoredLink { LinkTypeId = linkParams.LinkTypeId, TargetId = targetId, System = linkParams.System });
                store.Save(source);
            }
        }

        private List<EcmObjectRef> Children(string containerId) =>
            store.LoadAll()
                .Where(o => o.ParentId == containerId)
                .OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase)
                .Select(o => new EcmObjectRef { Id = o.Id, Type = o.Type })
                .ToList();

        private EcmObjectRef Ref(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            string path = Path.Combine(store.ObjectFolder(id), EcmStore.ObjectFileName);
            return new EcmObjectRef { Id = id, Type = File.Exists(path) ? store.Load(id).Type : null };
        }

        private static string ContentFileName(int number, string extension) =>
            string.IsNullOrEmpty(extension) ? $"v{number}" : $"v{number}.{extension}";

        private static void CheckSourceFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The file to put in ECM was not found.", filePath);
            }
        }

        private static string CopyOut(string source, string directory, string fileName)
        {
            Directory.CreateDirectory(directory);
            string target = Path.Combine(directory, fileName);
            File.Copy(source, target, true);
            return target;
        }

        private void CheckOpen()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(Ecm));
            }
        }

        private Task<T> Run<T>(Func<T> action)
        {
            try
            {
                CheckOpen();
                return Task.FromResult(action());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }
    }
}
