// Plain stand-in for Office's shared interop (host program): the ribbon interfaces between
// Office and an add-in's ribbon.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// What an add-in gives Office for its ribbon: the ribbon XML; the callbacks it names are
    /// public methods of the same object.
    /// </summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>
    /// Office's ribbon, handed to the XML's onLoad callback.
    /// </summary>
    public interface IRibbonUI
    {
        void InvalidateControl(string ControlID);

        void ActivateTab(string ControlID);
    }

    /// <summary>
    /// The control a callback is called for.
    /// </summary>
    public interface IRibbonControl
    {
    }
}
