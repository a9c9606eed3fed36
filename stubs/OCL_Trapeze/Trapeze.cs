// Stand-in for OCL_Trapeze.Trapeze: the engine object the suite creates once per process (RapidRedactTrapeze
// derives from it) and hands its viewer controls to. Document systems (TRIM, SharePoint) are told from a record's
// origin, but none is configured or available here.
using System;
using System.IO;
using System.Linq;
using OCL_Logging;

namespace OCL_Trapeze
{
    public class Trapeze
    {
        [Flags]
        public enum DebugMessages
        {
            NotesSupport = 1
        }

        public enum DocumentSystems
        {
            None,
            TRIM,
            SharePoint
        }

        public Trapeze(string applicationName, string companyName, string licenceKey)
        {
            Log.Verbose($"Trapeze stand-in created for {applicationName} ({companyName})");
        }

        /// <summary>The engine's version number.</summary>
        public ushort Version => 0x9999;

        public bool TrimIsAvailable => false;

        /// <summary>Connects a viewer control to this engine.</summary>
        public void InitialisePlugin(TrapezePlugin plugin, string iniFileName, string preferencesRoot, string productName)
        {
            plugin.Engine = this;
            Log.Verbose($"Trapeze: initialised viewer \"{plugin.Name}\" ({iniFileName ?? "no ini file"}, {productName})");
        }

        public void DisableDebugMessages(DebugMessages messages)
        {
            Log.Verbose($"Trapeze: debug messages {messages} disabled");
        }

        public void DisableLogging()
        {
            Log.Verbose("Trapeze: logging disabled");
        }

        /// <summary>Size in bytes of the packed DIB at the start of <paramref name="data"/>.</summary>
        public int GetDIBSize(byte[] data)
        {
            if (data == null || data.Length < 40)
                throw new TrapezeException("Not enough data for a bitmap header");
            return Dib.PackedSize(data);
        }

        public ColourType GetDIBColourType(WinHandle hDib) => Dib.FromHandle(hDib).ColourType;

        /// <summary>The document system that a record's origin names as the suite's others do ("ECM:", "CM:"): "TRIM:..." or "SharePoint:...".</summary>
        public DocumentSystems GetDocumentSystem(string docOrigin) => Enum.GetValues(typeof(DocumentSystems)).Cast<DocumentSystems>()
            .FirstOrDefault(system => system != DocumentSystems.None && (docOrigin ?? "").StartsWith(system + ":", StringComparison.OrdinalIgnoreCase));

        /// <summary>The extension of a document's native format (for a file, its own extension).</summary>
        public string GetFileExtensionFromDocOrigin(string docOrigin) => Path.GetExtension(docOrigin ?? "");

        /// <summary>Logs page images (WinHandles) that were never disposed.</summary>
        public static void LogAnyLeaks()
        {
            int live = WinHandle.LiveCount;
            if (live > 0)
                Log.Warning($"Trapeze: {live} memory handles were not freed");
        }
    }
}
