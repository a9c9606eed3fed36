/*
 * Prefixes each folder name with one fixed subfolder under RootFolderPath, so DeleteAllTempFiles
 * and RootFolder address every folder this helper creates at once.
 */
using System.IO;
using OCL_Persist;

namespace RapidRedact
{
	public class RapidRedactTempFileHelper: TempFileHelper
	{
		const string subFolderName = "Objective Redact";

		public RapidRedactTempFileHelper(string folderName)
			: base(Path.Combine(subFolderName, folderName))
		{
		}

		public static void DeleteAllTempFiles()
		{
			DeleteTempFolder(Path.Combine(RootFolderPath, subFolderName));
		}

		public static string RootFolder => Path.Combine(RootFolderPath, subFolderName);
	}
}
