// Plain stand-in for PowerPoint's interop (host program), decks held in memory: the application,
// its events, its open presentations and their windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Interop.PowerPoint
{
    public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);

    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);

    public delegate void EApplication_PresentationBeforeCloseEventHandler(Presentation Pres, ref bool Cancel);

    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);

    public delegate void EApplication_SlideShowNextSlideEventHandler(SlideShowWindow Wn);

    public delegate void EApplication_SlideShowNextBuildEventHandler(SlideShowWindow Wn);

    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
            FileDialog = new ApplicationFileDialogs(this);
        }

        public event EApplication_WindowActivateEventHandler WindowActivate;

        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;

        public event EApplication_PresentationBeforeCloseEventHandler PresentationBeforeClose;

        public event EApplication_PresentationCloseEventHandler PresentationClose;

        public event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;

        public event EApplication_SlideShowNextBuildEventHandler SlideShowNextBuild;

        /// <summary>
        /// PowerPoint 2016 and later; "12.0" would be PowerPoint 2007.
        /// </summary>
        public string Version
        {
            get { return "16.0"; }
        }

        public Presentations Presentations { get; private set; }

        /// <summary>
        /// Null while no presentation is open.
        /// </summary>
        public Presentation ActivePresentation { get; private set; }

        public DocumentWindow ActiveWindow
        {
            get { return ActivePresentation == null ? null : ActivePresentation.Window; }
        }

        public ApplicationFileDialogs FileDialog { get; private set; }

        public void StartNewUndoEntry()
        {
            // This stand-in keeps no undo history, so there is no entry to start.
        }

        internal void Opened(Presentation presentation)
        {
            ActivePresentation = presentation;
            Raise("AfterPresentationOpen", AfterPresentationOpen, handler => handler(presentation));
            Activate(presentation);
        }

        internal void Activate(Presentation presentation)
        {
            ActivePresentation = presentation;
            Raise("WindowActivate", WindowActivate, handler => handler(presentation, presentation.Window));
        }

        /// <summary>
        /// Closing asks the handlers first; any of them can cancel it. Once it is closed, the
        /// last other open presentation becomes the active one.
        /// </summary>
        internal void Close(Presentation presentation)
        {
            bool cancel = false;
            Raise("PresentationBeforeClose", PresentationBeforeClose, handler => handler(presentation, ref cancel));
            if (cancel)
            {
                return;
            }

            if (presentation.SlideShowWindow != null)
            {
                presentation.SlideShowWindow.View.Exit();
            }

            Presentations.Remove(presentation);
            Raise("PresentationClose", PresentationClose, handler => handler(presentation));

            if (ActivePresentation != presentation)
            {
                return;
            }

            Presentation next = Presentations.OfType<Presentation>().LastOrDefault();
            if (next == null)
            {
                ActivePresentation = null;
            }
            else
            {
                Activate(next);
            }
        }

        internal void OnSlideShowNextSlide(SlideShowWindow window)
        {
            Raise("SlideShowNextSlide", SlideShowNextSlide, handler => handler(window));
        }

        internal void OnSlideShowNextBuild(SlideShowWindow window)
        {
            Raise("SlideShowNextBuild", SlideShowNextBuild, handler => handler(window));
        }

        /// <summary>
        /// Each handler is called on its own: what one throws is reported as an add-in error and
        /// the others still run, as with PowerPoint's events.
        /// </summary>
        private static void Raise<T>(string eventName, T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null)
            {
                return;
            }

            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    call((T)handler);
                }
                catch (Exception ex)
                {
                    AddInLoader.ReportError(eventName, ex);
                }
            }
        }
    }

    /// <summary>
    /// The real interop's FileDialog is an indexed COM property; C# indexes a property of a class
    /// only through the object it returns, so FileDialog[type] goes through this.
    /// </summary>
    public class ApplicationFileDialogs
    {
        private readonly Application _application;

        internal ApplicationFileDialogs(Application application)
        {
            _application = application;
        }

        public FileDialog this[MsoFileDialogType Type]
        {
            get { return new FileDialog(_application, Type); }
        }
    }

    public class Presentations : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Presentation> _open = new List<Presentation>();

        internal Presentations(Application application)
        {
            _application = application;
        }

        public int Count
        {
            get { return _open.Count; }
        }

        /// <summary>
        /// Reads the deck file; a deck that is already open is only activated again.
        /// </summary>
        public Presentation Open(string FileName)
        {
            string fullName = Path.GetFullPath(FileName);
            Presentation presentation = _open.FirstOrDefault(p => string.Equals(p.FullName, fullName, StringComparison.OrdinalIgnoreCase));
            if (presentation != null)
            {
                _application.Activate(presentation);
                return presentation;
            }

            presentation = DeckFile.Read(_application, fullName);
            _open.Add(presentation);
            _application.Opened(presentation);
            return presentation;
        }

        public IEnumerator GetEnumerator()
        {
            return _open.ToArray().GetEnumerator();
        }

        internal void Remove(Presentation presentation)
        {
            _open.Remove(presentation);
        }
    }

    public class DocumentWindow
    {
        internal DocumentWindow(Presentation presentation)
        {
            Presentation = presentation;
        }

        public Presentation Presentation { get; private set; }

        public string Caption
        {
            get { return Presentation.Name; }
        }

        public void Activate()
        {
            Presentation.Application.Activate(Presentation);
        }
    }
}
