// Stand-in for OCL_Trapeze.TrapezePreferences: the viewer's user preferences (TrapezePlugin.GetPreferences).
// The viewer stand-in keeps them but has none of the features they tune.
namespace OCL_Trapeze
{
    public class TrapezePreferences
    {
        public enum CompressionWarningLevels
        {
            Never
        }

        internal TrapezePreferences()
        {
        }

        public bool TextAnnoDoubleClickShowsProperties { get; set; }
        public bool ShowBookmarksIn1PageDocs { get; set; }
        public bool ShowBookmarksInMultiPageDocs { get; set; }
        public CompressionWarningLevels ShowLossyWarningForInsertedFilePages { get; set; }
    }
}
