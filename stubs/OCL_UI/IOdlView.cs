// Stand-in for the outside UI library OCL_UI: IOdlView, the mark of a view (a UserControl)
// that OdlMainForm's views area can show.
namespace OCL_UI
{
    /// <summary>A view shown in OdlMainForm.ViewsArea; implementers must be Controls.</summary>
    public interface IOdlView
    {
    }
}
