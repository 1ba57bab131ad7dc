// Plain stand-in for Office's shared interop (host program), decks held in memory: the Office
// enumerations the add-in names, with Office's numeric values.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
    }

    public enum MsoAutoShapeType
    {
        msoShapeRectangle = 1,
        msoShapeRoundedRectangle = 5,
    }

    public enum MsoTextOrientation
    {
        msoTextOrientationHorizontal = 1,
    }

    public enum MsoFileDialogType
    {
        msoFileDialogSaveAs = 2,
    }
}
