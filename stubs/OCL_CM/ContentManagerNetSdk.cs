// Stand-in for the outside OCL_CM_NET_SDK library (Content Manager through its .NET SDK). The database is a
// Content Manager store folder (see CmStore.cs): the folder <Server>/<Id>, or <Id> itself when no server is
// set (each may be a file:// URL or a plain path). The port is not used by a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using OCL_CM_Common;
using OCL_Logging;

namespace OCL_CM_NET_SDK
{
    public class CmDatabase
    {
        public string Id { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
    }

    public sealed class ContentManagerNetSdk : CmStoreConnection
    {
        private ContentManagerNetSdk(CmStore store) : base(store)
        {
        }

        private static string DefaultDatabasePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OCL_CM", "default-database.json");

        /// <summary>The database last chosen with BrowseDatabase on this machine, or null.</summary>
        public static CmDatabase GetDefaultDatabase()
        {
            try
            {
                return File.Exists(DefaultDatabasePath)
                    ? JsonConvert.DeserializeObject<CmDatabase>(File.ReadAllText(DefaultDatabasePath))
                    : null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Content Manager: can't read the default database");
                return null;
            }
        }

        /// <summary>Asks for the database's store folder and makes it this machine's default; null if cancelled.</summary>
        public static CmDatabase BrowseDatabase(IntPtr owner)
        {
            using (var dialog = new FolderBrowserDialog { Description = "Choose the Content Manager database folder" })
            {
                var ownerWindow = owner == IntPtr.Zero ? null : Control.FromHandle(owner);
                if (dialog.ShowDialog(ownerWindow) != DialogResult.OK || string.IsNullOrEmpty(dialog.SelectedPath))
                {
                    return null;
                }
                string folder = dialog.SelectedPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var database = new CmDatabase { Id = Path.GetFileName(folder), Server = Path.GetDirectoryName(folder) };
                Directory.CreateDirectory(Path.GetDirectoryName(DefaultDatabasePath));
                File.WriteAllText(DefaultDatabasePath, JsonConvert.SerializeObject(database, Formatting.Indented));
                return database;
            }
        }

        public static CmConnectResult Connect(CmDatabase database, out ContentManagerNetSdk connection)
        {
            connection = null;
            try
            {
                if (database == null || string.IsNullOrWhiteSpace(database.Id))
                {
                    throw new ArgumentException("No Content Manager database is set.");
                }
                string folder = string.IsNullOrWhiteSpace(database.Server)
                    ? CmStore.ResolveFolder(database.Id)
                    : Path.Combine(CmStore.ResolveFolder(database.Server), database.Id);
                connection = new ContentManagerNetSdk(new CmStore(folder, Environment.UserName));
                return new CmConnectResult { Connected = true, Message = $"Connected to Content Manager database '{database.Id}'" };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Content Manager: can't connect through the .NET SDK");
                return new CmConnectResult { Connected = false, Exception = ex, Message = ex.Message };
            }
        }
    }
}
