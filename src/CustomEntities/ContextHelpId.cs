using System.ComponentModel;

namespace ZALRIVIO.CustomEntities
{
    /// <summary>
    /// Numbering starts at 1, so WorkingPictures is 2 and ZALRIVIODefaultHelp is 12. The
    /// Description text is the topic title.
    /// </summary>
    public enum ContextHelpId
    {
        [Description("Side Panes")]
        SidePanes = 1,
        [Description("Working Pictures")]
        WorkingPictures,
        [Description("Picture Pane")]
        PicturePane,
        [Description("Display Selection")]
        DisplaySelection,
        [Description("Zoom")]
        Zoom,
        [Description("Remove Red Eyes")]
        RemoveRedEyes,
        [Description("Improve")]
        Improve,
        [Description("Rotate")]
        Rotate,
        [Description("Undo / Redo")]
        UndoRedo,
        [Description("Save")]
        Save,
        [Description("Next / Previous")]
        NextPrevious,
        [Description("ZALRIVIO Red Eye Remover")]
        ZALRIVIODefaultHelp
    }
}
