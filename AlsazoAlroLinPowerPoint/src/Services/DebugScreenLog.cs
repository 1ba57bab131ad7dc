/*
 * Adds two extension methods to IPowerPoint, one taking a format string with values and one taking
 * nothing; both return immediately without doing anything.
 */
using Alsazo.AlroLin.Presenter;

namespace Alsazo.AlroLin.PowerPoint.Services
{
    public static class DebugScreenLog
    {
        public static void WriteLine(this IPowerPoint powerPoint, string format, params object[] values)
        {
        }

        public static void ClearLog(this IPowerPoint powerPoint)
        {
        }
    }
}
