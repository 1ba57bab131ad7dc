// Plain stand-in for the VSTO runtime (host program): the base class of an add-in's ThisAddIn.
// AddInLoader (the runtime's side) hands in the host's Application and drives it.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class AddInBase
    {
        private object _application;

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>
        /// Called once the host's application is handed in, before the ribbon is asked for.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// The host item the loader handed in: the host's Application ("Application").
        /// </summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            if (primaryCookie != "Application" || !type.IsInstanceOfType(_application) || !typeof(T).IsAssignableFrom(type))
            {
                throw new ArgumentException("The host has no item " + primaryCookie + " of type " + type.FullName + ".");
            }

            return (T)_application;
        }

        /// <summary>
        /// The add-in's ribbon; null for none.
        /// </summary>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        internal void Load(object application)
        {
            _application = application;
            Initialize();
        }

        internal IRibbonExtensibility RequestRibbon()
        {
            return CreateRibbonExtensibilityObject();
        }

        internal void RaiseStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }
}
