// Plain stand-in for the VSTO runtime (host program): what the runtime does when PowerPoint
// loads and unloads an add-in, and how it reports an add-in's unhandled errors.
using System;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    public static class AddInLoader
    {
        /// <summary>
        /// Hands the application in, calls Initialize, asks for the ribbon (Office asks before
        /// Startup) and raises Startup. Returns the ribbon, or null when the add-in has none.
        /// </summary>
        public static IRibbonExtensibility Start(AddInBase addIn, Application application)
        {
            addIn.Load(application);
            IRibbonExtensibility ribbon = addIn.RequestRibbon();
            addIn.RaiseStartup();
            return ribbon;
        }

        /// <summary>
        /// Raises Shutdown, as when PowerPoint closes.
        /// </summary>
        public static void Stop(AddInBase addIn)
        {
            addIn.RaiseShutdown();
        }

        /// <summary>
        /// Writes an add-in error to standard output: the exception's type and message, then each
        /// inner exception's.
        /// </summary>
        public static void ReportError(string where, Exception exception)
        {
            while (exception is TargetInvocationException && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            Console.WriteLine("add-in error in {0}: {1}: {2}", where, exception.GetType().FullName, exception.Message);
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                Console.WriteLine("  inner: {0}: {1}", inner.GetType().FullName, inner.Message);
            }
        }
    }
}
