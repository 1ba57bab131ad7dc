// The host example: does PowerPoint's part and no more. This is Office's side of the add-in's
// ribbon: it reads the ribbon XML, calls the callbacks it names by name and prints what they give.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace PowerPointHost
{
    internal class RibbonHost : IRibbonUI
    {
        private readonly IRibbonExtensibility _ribbon;
        private readonly SynchronizationContext _ui;
        private List<XElement> _controls = new List<XElement>();

        public RibbonHost(IRibbonExtensibility ribbon)
        {
            _ribbon = ribbon;
            _ui = SynchronizationContext.Current;
        }

        /// <summary>
        /// Asks for the XML, calls its onLoad callback with this ribbon, then each control's
        /// callbacks.
        /// </summary>
        public void Load()
        {
            string xml = _ribbon.GetCustomUI("Microsoft.PowerPoint.Presentation");
            if (string.IsNullOrEmpty(xml))
            {
                Console.WriteLine("ribbon: no XML");
                return;
            }

            XDocument document = XDocument.Parse(xml);
            _controls = document.Descendants().Where(e => e.Attribute("id") != null).ToList();
            Console.WriteLine("ribbon: XML of {0} characters, {1} controls", xml.Length, _controls.Count);

            string onLoad = (string)document.Root.Attribute("onLoad");
            if (onLoad != null)
            {
                Call(onLoad, this);
            }

            foreach (XElement control in _controls)
            {
                Describe(control);
            }
        }

        public void Click(string id)
        {
            XElement control = _controls.FirstOrDefault(c => (string)c.Attribute("id") == id);
            string onAction = control == null ? null : (string)control.Attribute("onAction");
            if (onAction == null)
            {
                Console.WriteLine("ribbon: no control {0} with an onAction", id);
                return;
            }

            Call(onAction, new RibbonControl());
        }

        /// <summary>
        /// Office asks again when it next draws the ribbon; so does this host.
        /// </summary>
        public void InvalidateControl(string ControlID)
        {
            _ui.Post(_ =>
            {
                Console.WriteLine("ribbon: {0} invalidated", ControlID);
                _controls.Where(c => (string)c.Attribute("id") == ControlID).ToList().ForEach(Describe);
            }, null);
        }

        public void ActivateTab(string ControlID)
        {
            Console.WriteLine("ribbon: tab {0} activated", ControlID);
        }

        private void Describe(XElement control)
        {
            string label = (string)control.Attribute("label");
            Console.WriteLine("ribbon: {0} {1}{2}", control.Name.LocalName, (string)control.Attribute("id"), label == null ? "" : " label=\"" + label + "\"");
            foreach (XAttribute callback in control.Attributes().Where(a => a.Name.LocalName.StartsWith("get", StringComparison.Ordinal)))
            {
                object result;
                if (Call(callback.Value, new RibbonControl(), out result))
                {
                    Console.WriteLine("  {0} {1}: {2}", callback.Name.LocalName, callback.Value, Show(result));
                }
            }
        }

        private void Call(string name, object argument)
        {
            object result;
            Call(name, argument, out result);
        }

        /// <summary>
        /// Office finds a callback by its name among the ribbon object's public methods; what it
        /// throws is reported as an add-in error.
        /// </summary>
        private bool Call(string name, object argument, out object result)
        {
            result = null;
            MethodInfo method = _ribbon.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (method == null)
            {
                Console.WriteLine("ribbon: callback {0} not found", name);
                return false;
            }

            try
            {
                result = method.Invoke(_ribbon, new[] { argument });
                return true;
            }
            catch (Exception ex)
            {
                AddInLoader.ReportError(name, ex);
                return false;
            }
        }

        private static string Show(object result)
        {
            if (result is Image image)
            {
                return "image " + image.Width + "x" + image.Height;
            }

            return result == null ? "(null)" : result.ToString().Replace("\n", "\\n");
        }

        /// <summary>
        /// The control a callback is asked about; the add-in reads nothing from it.
        /// </summary>
        private class RibbonControl : IRibbonControl
        {
        }
    }
}
