// Plain stand-in for PowerPoint's interop (host program), decks held in memory: the PowerPoint
// enumerations the add-in names, with PowerPoint's numeric values.
namespace Microsoft.Office.Interop.PowerPoint
{
    public enum MsoAnimDirection
    {
        msoAnimDirectionDown = 3,
    }

    public enum MsoAnimEffect
    {
        msoAnimEffectFly = 2,
    }

    public enum MsoAnimTriggerType
    {
        msoAnimTriggerOnPageClick = 1,
        msoAnimTriggerWithPrevious = 2,
        msoAnimTriggerAfterPrevious = 3,
    }

    public enum MsoAnimateByLevel
    {
        msoAnimateLevelNone = 0,
    }

    public enum PpParagraphAlignment
    {
        ppAlignLeft = 1,
        ppAlignCenter = 2,
        ppAlignRight = 3,
    }

    public enum PpSlideLayout
    {
        ppLayoutBlank = 12,
    }

    public enum PpSlideShowState
    {
        ppSlideShowRunning = 1,
        ppSlideShowDone = 5,
    }
}
