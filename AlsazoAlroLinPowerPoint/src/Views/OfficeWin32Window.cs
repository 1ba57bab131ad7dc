/*
 * Wraps a native window handle, found by looking up a top-level window by a fixed class name and
 * the caption of a given Office window object.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Alsazo.AlroLin.PowerPoint.Views
{
    public class OfficeWin32Window : IWin32Window
    {
        const string OfficeClass = "rctrl_renwnd32\0";

        [DllImport("user32", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public IntPtr Handle
        {
            get { return _windowHandle; }
        }

        private IntPtr _windowHandle = IntPtr.Zero;

        public OfficeWin32Window(object windowObject)
        {
            // Caption is read through reflection, so any object with a Caption property works;
            // FindWindow returns IntPtr.Zero when no window matches.
            string caption = windowObject
                .GetType()
                .InvokeMember("Caption", BindingFlags.GetProperty, null, windowObject, null)
                .ToString();

            _windowHandle = FindWindow(OfficeClass, caption);
        }
    }
}
