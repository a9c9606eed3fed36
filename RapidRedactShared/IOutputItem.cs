/*
 * Describes one output target by its medium and path settings, with members to build file names
 * and default paths and to set defaults.
 */
#region Using statements

using RapidRedactShared;

#endregion

namespace RapidRedact
{
  public interface IOutputItem
  {
    DestinationMedia Medium { get; }
    string Path { get; set; }
    bool OpenFile { get; set; }
    int Index { get; set; }
    bool SaveBesideOriginal { get; set; }

    string MakeFileName(string baseFileName, DocumentFormats format);
    string GetDefaultFilePath( string baseFileName, string folderPath = null );

    void SetDefaultFolder(string filePath);
    void SetOpenFileDefault(bool defaultValue);
  }
}
