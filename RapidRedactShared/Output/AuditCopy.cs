/*
 * Describes the audit-copy output. Its file name is built from a prefix, a base name and an
 * extension chosen by the destination's document format, and its default folder and
 * open-after-save choice come from the audit-copy entries in Settings. The base class is given the
 * destination medium and does the rest through the overridden Prefix, FileNameExtension and
 * BaseStickyName.
 */
using OCL_Persist;
using RapidRedactShared;

namespace RapidRedact
{
  /// <summary>
  /// The audit copy output file of re-review process.
  /// </summary>
  public class AuditCopy : BaseOutputItem, IOutputItem
  {
    #region Constructors
    public AuditCopy(DestinationType destinationType)
       : base(destinationType.Medium)
    {
      this._format = destinationType.Format;
    }
    #endregion Constructors


    #region Properties
    public DocumentFormats Format
    {
      get { return _format; }
    }
    protected override string Prefix
    {
      get
      {
        // The custom prefix applies only while UseCustomFileNamePrefixes is set; otherwise every
        // audit copy name starts with "A - ".
        if (Settings.UseCustomFileNamePrefixes)
          return Settings.CustomAuditFileNamePrefix;
        else
          return "A - ";
      }
    }
    protected override string FileNameExtension
    {
      get { return GetFileNameExt(this._format); }
    }
    protected override string BaseStickyName
    {
      get { return "Audit copy"; }
    }
    #endregion Properties


    #region Methods
    public void SetOpenFileDefault(bool defaultValue)
    {
      // The sticky value is fetched with Settings.OpenAuditCopy as its input and set to the
      // caller's choice, and the OpenAuditCopy setting is then deleted.
      this.GetStickyOpenFile(Settings.OpenAuditCopy).Value = defaultValue;
      Settings.DeleteOpenAuditCopy();
    }
    public void ToDefaultFolder(string baseFileName)
    {
      this.SetUseDefaultFolders(this.GetDefaultFolderFilePath(baseFileName));
    }
    public bool GetDefaultOpenFile()
    {
      return GetStickyOpenFile(Settings.OpenAuditCopy).Value;
    }
    #endregion Methods


    #region Private methods
    private string GetDefaultFolderFilePath(string baseFileName)
    {
      string folder = Settings.DefaultFoldersAuditCopyFolderPath;
      string fileName = MakeFileName(baseFileName);
      string filePath = FileHelper.CreateUniqueFilePath(folder, fileName);
      FileHelper.DeleteFile(filePath);
      return filePath;
    }
    #endregion Private methods


    #region Fields
    private readonly DocumentFormats _format;
    #endregion Fields
  }
}
