// Stand-in for OCL_Trapeze.Command and CustomCommand: the viewer's commands, by code, for
// TrapezePlugin.Execute / Enable / Remove / SetNotifyOnly. A CustomCommand is a command slot the host names.
namespace OCL_Trapeze
{
    public class Command
    {
        internal Command(int code, string name)
        {
            Code = code;
            Name = name;
        }

        public int Code { get; }

        public string Name { get; }

        public override string ToString() => Name;

        public static readonly Command AllAnnotationCommands = new Command(1, nameof(AllAnnotationCommands));
        public static readonly Command AllExemptionCodeCommands = new Command(2, nameof(AllExemptionCodeCommands));
        public static readonly Command AllOcrCommands = new Command(3, nameof(AllOcrCommands));
        public static readonly Command InsertPageBefore = new Command(10, nameof(InsertPageBefore));
        public static readonly Command InsertPageAfter = new Command(11, nameof(InsertPageAfter));
        public static readonly Command ThumbInsertPageBefore = new Command(12, nameof(ThumbInsertPageBefore));
        public static readonly Command ThumbInsertPageAfter = new Command(13, nameof(ThumbInsertPageAfter));
        public static readonly Command DeletePage = new Command(14, nameof(DeletePage));
        public static readonly Command ScanAppend = new Command(15, nameof(ScanAppend));
        public static readonly Command ShowAboutBox = new Command(20, nameof(ShowAboutBox));
        public static readonly Command ShowHelpTopics = new Command(21, nameof(ShowHelpTopics));
        public static readonly Command Print = new Command(22, nameof(Print));
        public static readonly Command Undo = new Command(23, nameof(Undo));
        public static readonly Command PreviousPage = new Command(30, nameof(PreviousPage));
        public static readonly Command NextPage = new Command(31, nameof(NextPage));
        public static readonly Command ZoomIn = new Command(32, nameof(ZoomIn));
        public static readonly Command ZoomOut = new Command(33, nameof(ZoomOut));
        public static readonly Command RotatePageLeft = new Command(34, nameof(RotatePageLeft));
        public static readonly Command RotatePageRight = new Command(35, nameof(RotatePageRight));
        public static readonly Command RotatePageInvert = new Command(36, nameof(RotatePageInvert));
        public static readonly Command ShowThumbnailPane = new Command(37, nameof(ShowThumbnailPane));
        public static readonly Command DeskewPage = new Command(40, nameof(DeskewPage));
        public static readonly Command DespecklePage = new Command(41, nameof(DespecklePage));
        public static readonly CustomCommand CustomCommand6 = new CustomCommand(106, nameof(CustomCommand6));
    }

    public class CustomCommand : Command
    {
        internal CustomCommand(int code, string name) : base(code, name)
        {
        }

        /// <summary>The name the host gives the command.</summary>
        public string CustomName { get; set; }
    }
}
