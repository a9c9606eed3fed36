namespace WelcomeLauncher
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class WelcomeLauncherStrings
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal WelcomeLauncherStrings()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("WelcomeLauncher.WelcomeLauncherStrings", typeof(WelcomeLauncherStrings).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string DocPasswordForm_EnterPassword
        {
            get { return ResourceManager.GetString("DocPasswordForm_EnterPassword", resourceCulture); }
        }

        internal static string DocPasswordForm_IncorrectPassword
        {
            get { return ResourceManager.GetString("DocPasswordForm_IncorrectPassword", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultCancelledMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultCancelledMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultCancelledTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultCancelledTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultCompleteMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultCompleteMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultCompleteTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultCompleteTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultFailedMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultFailedMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultFailedTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultFailedTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultFoldersErrorMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultFoldersErrorMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultFoldersErrorTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultFoldersErrorTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultFoldersNoFilesErrorMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultFoldersNoFilesErrorMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultFoldersNoneErrorMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultFoldersNoneErrorMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultFoldersNoneErrorTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultFoldersNoneErrorTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_DefaultFoldersNotLicensedMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DefaultFoldersNotLicensedMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_DragDropMultipleEcmObjectsMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_DragDropMultipleEcmObjectsMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_ErrorTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_ErrorTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_FileCounts1
        {
            get { return ResourceManager.GetString("MainWelcomeForm_FileCounts1", resourceCulture); }
        }

        internal static string MainWelcomeForm_FileCountsMany
        {
            get { return ResourceManager.GetString("MainWelcomeForm_FileCountsMany", resourceCulture); }
        }

        internal static string MainWelcomeForm_FileNotDeleted1
        {
            get { return ResourceManager.GetString("MainWelcomeForm_FileNotDeleted1", resourceCulture); }
        }

        internal static string MainWelcomeForm_FileNotDeletedMany
        {
            get { return ResourceManager.GetString("MainWelcomeForm_FileNotDeletedMany", resourceCulture); }
        }

        internal static string MainWelcomeForm_FileNotRedacted1
        {
            get { return ResourceManager.GetString("MainWelcomeForm_FileNotRedacted1", resourceCulture); }
        }

        internal static string MainWelcomeForm_FileNotRedactedMany
        {
            get { return ResourceManager.GetString("MainWelcomeForm_FileNotRedactedMany", resourceCulture); }
        }

        internal static string MainWelcomeForm_FileSkip1
        {
            get { return ResourceManager.GetString("MainWelcomeForm_FileSkip1", resourceCulture); }
        }

        internal static string MainWelcomeForm_FileSkipMany
        {
            get { return ResourceManager.GetString("MainWelcomeForm_FileSkipMany", resourceCulture); }
        }

        internal static string MainWelcomeForm_InvalidProject
        {
            get { return ResourceManager.GetString("MainWelcomeForm_InvalidProject", resourceCulture); }
        }

        internal static string MainWelcomeForm_LicenseExpiredMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_LicenseExpiredMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_LicenseExpiredTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_LicenseExpiredTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_NotRedactedAlreadyOpenMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_NotRedactedAlreadyOpenMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_NotRedactedDocMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_NotRedactedDocMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_NotRedactedDocTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_NotRedactedDocTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_NotRedactedMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_NotRedactedMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_NotRedactedTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_NotRedactedTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_NotSupportedTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_NotSupportedTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_OpenErrorDefaultMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_OpenErrorDefaultMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_OpenErrorMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_OpenErrorMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_OpenMethodError
        {
            get { return ResourceManager.GetString("MainWelcomeForm_OpenMethodError", resourceCulture); }
        }

        internal static string MainWelcomeForm_OpenPasswordErrorMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_OpenPasswordErrorMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_PrinterErrorTryAgain
        {
            get { return ResourceManager.GetString("MainWelcomeForm_PrinterErrorTryAgain", resourceCulture); }
        }

        internal static string MainWelcomeForm_PrintErrorMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_PrintErrorMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_PrintErrorTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_PrintErrorTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_ProcessingMethodError
        {
            get { return ResourceManager.GetString("MainWelcomeForm_ProcessingMethodError", resourceCulture); }
        }

        internal static string MainWelcomeForm_RedactingFiles
        {
            get { return ResourceManager.GetString("MainWelcomeForm_RedactingFiles", resourceCulture); }
        }

        internal static string MainWelcomeForm_RedactProjectsRequired
        {
            get { return ResourceManager.GetString("MainWelcomeForm_RedactProjectsRequired", resourceCulture); }
        }

        internal static string MainWelcomeForm_ScaningLicenseMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_ScaningLicenseMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_ScaningLicenseTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_ScaningLicenseTitle", resourceCulture); }
        }

        internal static string MainWelcomeForm_TileHeaderConfigureDefaultFolders
        {
            get { return ResourceManager.GetString("MainWelcomeForm_TileHeaderConfigureDefaultFolders", resourceCulture); }
        }

        internal static string MainWelcomeForm_TileHeaderDefaultFolders
        {
            get { return ResourceManager.GetString("MainWelcomeForm_TileHeaderDefaultFolders", resourceCulture); }
        }

        internal static string MainWelcomeForm_TileHeaderQuickStart
        {
            get { return ResourceManager.GetString("MainWelcomeForm_TileHeaderQuickStart", resourceCulture); }
        }

        internal static string MainWelcomeForm_TileHeaderScan
        {
            get { return ResourceManager.GetString("MainWelcomeForm_TileHeaderScan", resourceCulture); }
        }

        internal static string MainWelcomeForm_UnableToConnectToContentManagerMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_UnableToConnectToContentManagerMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_UnableToConnectToEcmMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_UnableToConnectToEcmMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_UnableToProcessPathMsg
        {
            get { return ResourceManager.GetString("MainWelcomeForm_UnableToProcessPathMsg", resourceCulture); }
        }

        internal static string MainWelcomeForm_UnableToProcessPathTitle
        {
            get { return ResourceManager.GetString("MainWelcomeForm_UnableToProcessPathTitle", resourceCulture); }
        }

        internal static string Program_ShuttingDownMsg
        {
            get { return ResourceManager.GetString("Program_ShuttingDownMsg", resourceCulture); }
        }

        internal static string Program_ShuttingDownTitle
        {
            get { return ResourceManager.GetString("Program_ShuttingDownTitle", resourceCulture); }
        }

        internal static string RedactFolderJob_FileNamePathError
        {
            get { return ResourceManager.GetString("RedactFolderJob_FileNamePathError", resourceCulture); }
        }

        internal static string RedactFolderJob_FolderRedactError
        {
            get { return ResourceManager.GetString("RedactFolderJob_FolderRedactError", resourceCulture); }
        }

        internal static string SaveWorkOkQuestion
        {
            get { return ResourceManager.GetString("SaveWorkOkQuestion", resourceCulture); }
        }
    }
}
