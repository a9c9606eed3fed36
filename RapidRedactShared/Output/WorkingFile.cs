/*
 * Describes the working-file output, which, unlike the redacted and audit files, has no document
 * format. Its extension is always .rxf, and its names start with "W - " unless custom prefixes are
 * enabled. Its default folder path is built from the working-copy folder setting.
 */
using System.IO;

using OCL_Persist;
using RapidRedactShared;

namespace RapidRedact
{
  /// <summary>
  /// The final working file output of re-review process.
  /// </summary>
  public class WorkingFile : BaseOutputItem, IOutputItem
  {
    #region Constructors

    /// <summary>
    /// Without a medium argument, the output goes to DestinationMedia.File.
    /// </summary>
    public WorkingFile()
       : base(DestinationMedia.File)
    {
    }

    public WorkingFile(DestinationMedia destinationMedium)
       : base(destinationMedium)
    {
    }
    #endregion Constructors


    #region Properties
    protected override string Prefix
    {
      get
      {
        if (Settings.UseCustomFileNamePrefixes)
          return Settings.CustomWorkingFileNamePrefix;
        else
          return "W - ";
      }
    }
    protected override string FileNameExtension
    {
      get { return Ext; }
    }
    protected override string BaseStickyName
    {
      get { return StickyFilePathName; }
    }

    #endregion Properties


    #region Methods
    public void SetOpenFileDefault(bool defaultValue)
    {
    }
    public void ToDefaultFolder(string baseFileName)
    {
      this.SetUseDefaultFolders(this.GetDefaultFolderFilePath(baseFileName));
    }
    #endregion Methods


    #region Private methods
    private string GetDefaultFolderFilePath(string baseFileName)
    {
      string folder = Settings.DefaultFoldersWorkingCopyFolderPath;
      string fileName = MakeFileName(baseFileName);
      string filePath = FileHelper.CreateUniqueFilePath(folder, fileName);
      FileHelper.DeleteFile(filePath);
      return filePath;
    }
    #endregion Private methods


    #region Constants
    /// <summary>
    /// FileNameExtension returns this value for every working file, whatever the medium.
    /// </summary>
    public static readonly string Ext = ".rxf";
    /// <summary>
    /// Passed to the base class as BaseStickyName.
    /// </summary>
    private const string StickyFilePathName = "Final working file";
    #endregion Constants
  }
}
