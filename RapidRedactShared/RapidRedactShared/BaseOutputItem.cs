using System;
using OCL_Logging;
using OCL_Persist;

namespace RapidRedactShared
{
	/// <summary>
	/// This is the base class for objects which are capable of writing
	/// redacted documents out of RR.
	/// </summary>
	public abstract class BaseOutputItem
	{
		/// <summary>
		/// Constructs an output item for the given medium.
		/// </summary>
		protected BaseOutputItem(DestinationMedia medium)
		{
			_medium = medium;
		}

		/// <summary>
		/// Returns whether this is a printer or a file.
		/// </summary>
		public virtual DestinationMedia Medium
		{
			get
			{
				return _medium;
			}
		}

		/// <summary>
		/// The full path of the (directory containing the) file, including the file name.
		/// </summary>
		public virtual string Path
		{
			get
			{
				return _path;
			}

			set
			{
				_path = value;
			}
		}

		/// <summary>
		/// Flag indicating whether to open the file after it is saved.
		/// </summary>
		public bool OpenFile
		{
			get;
			set;
		}

		/// <summary>
		/// Index of this item, for reading/writing persistent settings.
		/// Default is 0.
		/// </summary>
		public virtual int Index
		{
			get
			{
				return _index;
			}

			set
			{
				_index = value;
			}
		}

		/// <summary>
		/// Prepended to every generated file name with no separator.
		/// </summary>
		protected abstract string Prefix
		{
			get;
		}

		/// <summary>
		/// Must include the leading dot, as the .pdf fallback in GetFileNameExt does.
		/// </summary>
		protected abstract string FileNameExtension
		{
			get;
		}

		/// <summary>
		/// Every persisted setting name below is built from this, so changing it points the item at
		/// different stored values.
		/// </summary>
		protected abstract string BaseStickyName
		{
			get;
		}

		public bool SaveBesideOriginal
		{
			get
			{
				// Each access builds a new StickyBool for the current Index, so changing Index
				// switches to another stored flag.
				return StickySaveBesideOriginal.Value;
			}
			set
			{
				StickySaveBesideOriginal.Value = value;
			}
		}

		protected StickyPath StickyPath
		{
			get
			{
				return GetStickyPath(_index);
			}
		}

		protected StickyBool StickySaveBesideOriginal
		{
			get
			{
				return GetStickyBool(@"Save beside original", _index);
			}
		}

		private string StickyOpenFileName
		{
			get
			{
				// Setting names count from 1: Index 0 gives "Open X file 1" for BaseStickyName X.
				return string.Format(@"Open {0} file {1}", BaseStickyName, _index + 1);
			}
		}

		/// <summary>
		/// Constructs a file name based on this item's requirements.
		/// </summary>
		/// <param name="baseFileName">The base file name.</param>
		/// <returns>The full file name including any necessary file name extensions.</returns>
		public string MakeFileName(string baseFileName)
		{
			return MakeFileName(baseFileName, FileNameExtension);
		}

		/// <summary>
		/// Constructs a file name based on the given format.
		/// </summary>
		/// <param name="baseFileName">The base file name.</param>
		/// <param name="format">The document format.</param>
		/// <returns>The full file name including any necessary file name extensions.</returns>
		public string MakeFileName(string baseFileName, DocumentFormats format)
		{
			string fileNameExt = GetFileNameExt(format);
			return MakeFileName(baseFileName, fileNameExt);
		}

		/// <summary>
		/// Gets the file path to the default folder for this destination.
		/// </summary>
		/// <param name="baseFileName">The base file name for the file.</param>
		/// <param name="originalDocumentFolder">The folder of the document being saved and processed.</param>
		/// <returns>The full file path.</returns>
		public string GetDefaultFilePath(string baseFileName, string originalDocumentFolder)
		{
			// The remembered folder is used when saving beside the original is off or no original
			// folder is given. An empty folder resolves against the current directory.
			string folder = SaveBesideOriginal && originalDocumentFolder != null ? originalDocumentFolder : StickyPath.Value;
			string fileName = MakeFileName(baseFileName);
			return MakeFullPath(folder, fileName);
		}

		/// <summary>
		/// Gets the file name extension for the given document format.
		/// </summary>
		/// <param name="format"></param>
		/// <returns>The file name extension.</returns>
		protected string GetFileNameExt(DocumentFormats format)
		{
			switch (format)
			{
				case DocumentFormats.Pdf:
					return @".pdf";
				case DocumentFormats.Tiff:
					return RapidRedact.Settings.DefaultTiffFileExtension;
				default:
					// An unknown format is logged and treated as PDF rather than failing the save.
					Log.Error(string.Format(@"Unexpected format value {0}", format));
					return @".pdf";
			}
		}

		protected StickyBool GetStickyOpenFile(bool defaultValue)
		{
			return new StickyBool(StickyOpenFileName, defaultValue);
		}

		/// <summary>
		/// Constructs a file name based on this item's requirements, overriding the file name extension with the
		/// given file name extension.
		/// </summary>
		/// <param name="baseFileName">The base file name.</param>
		/// <param name="fileNameExt">The file name extension to use.</param>
		/// <returns>The full file name including necessary file name extension.</returns>
		protected string MakeFileName(string baseFileName, string fileNameExt)
		{
			// Example: Prefix "Redacted ", base "Report" and extension ".pdf" give "Redacted
			// Report.pdf".
			return string.Format(@"{0}{1}{2}", Prefix, baseFileName, fileNameExt);
		}

		/// <summary>
		/// Makes a full path from the given folder and file names.
		/// </summary>
		/// <param name="folder">The folder path.</param>
		/// <param name="fileName">The file name.</param>
		/// <returns>The full file path.</returns>
		protected string MakeFullPath(string folder, string fileName)
		{
			// A rooted fileName replaces folder in Path.Combine, and a relative result resolves
			// against the current directory.
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, fileName));
		}

		/// <summary>
		/// Sets the default folder in the persistent values.
		/// </summary>
		/// <param name="filePath">The default folder to use for the document path.</param>
		public virtual void SetDefaultFolder(string filePath)
		{
			StickyPath.Value = filePath;
		}

		/// <summary>
		/// Sets straight onto the path, rather than the default.
		/// </summary>
		/// <param name="filePath">The full path of the default folder to save files in.</param>
		protected void SetUseDefaultFolders(string filePath)
		{
			// Writes the field directly, so an overriding Path setter is not called and the
			// remembered default folder is untouched.
			_path = filePath;
			OpenFile = false;
		}

		/// <summary>
		/// Gets the sticky path helper for a destination of the given index.
		/// Recursive for indexes above zero.
		/// </summary>
		/// <param name="index">The index of the destination.</param>
		/// <returns>A new StickyPath helper for the destination.</returns>
		private StickyPath GetStickyPath(int index)
		{
			// Index 0 defaults to the Personal folder. Index n defaults to index n-1's path, so
			// unset slots inherit back to slot 0. The index must not be negative, or the recursion
			// never ends.
			if (index == 0)
			{
				return new StickyPath(BaseStickyName, Environment.SpecialFolder.Personal);
			}
			else
			{
				string name = string.Format(@"{0} file {1}", BaseStickyName, index + 1);
				StickyPath defaultStickyPath = GetStickyPath(index - 1);
				return new StickyPath(name, defaultStickyPath);
			}
		}

		private StickyBool GetStickyBool(string boolName, int index)
		{
			// Example: "Save beside original" with BaseStickyName X and index 0 gives "Save beside
			// original X flag 1". The flag defaults to false.
			return new StickyBool(string.Format(@"{0} {1} flag {2}", boolName, BaseStickyName, index + 1), false);
		}

		#region Fields:

		private readonly DestinationMedia _medium;
		private int _index;
		private string _path;

		#endregion Fields:
	}
}
