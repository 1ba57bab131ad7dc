// The host example: does PowerPoint's part and no more. It loads the add-in as the VSTO runtime
// does, shows what its ribbon's callbacks give, and then takes typed commands, one a line:
//   open <file> | activate | click <controlId> | show | next | prev | goto <n> | close | quit
// Like PowerPoint it runs everything on one UI thread: commands, ribbon callbacks and the add-in's
// continuations after an await all queue for it. End of input is taken as quit.
//
//   mono PowerPointHost.exe <path to add-in dll> [deck file]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace PowerPointHost
{
    internal static class Program
    {
        private static readonly BlockingCollection<Action> UiQueue = new BlockingCollection<Action>();
        private static Application _application;
        private static AddInBase _addIn;
        private static RibbonHost _ribbon;

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono PowerPointHost.exe <path to add-in dll> [deck file]");
                return 2;
            }

            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            SynchronizationContext.SetSynchronizationContext(new UiContext());

            Type addInType;
            try
            {
                addInType = FindAddIn(args[0]);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("cannot load the add-in: {0}: {1}", ex.GetType().FullName, ex.Message);
                return 1;
            }

            _application = new Application();
            _application.SlideShowNextSlide += OnNextSlide;
            _application.SlideShowNextBuild += OnNextBuild;

            Run("startup", () => StartAddIn(addInType));
            if (args.Length > 1)
            {
                Execute("open " + args[1]);
            }

            new Thread(ReadCommands) { IsBackground = true }.Start();
            foreach (Action work in UiQueue.GetConsumingEnumerable())
            {
                Run("a call posted to the UI thread", work);
            }

            return 0;
        }

        internal static void Post(Action work)
        {
            try
            {
                UiQueue.Add(work);
            }
            catch (InvalidOperationException)
            {
                // PowerPoint has quit; nothing runs any more.
            }
        }

        private static Type FindAddIn(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that need assemblies missing here (e.g. WPF under Mono) are left out.
                types = ex.Types.Where(t => t != null).ToArray();
            }

            Type addInType = types.FirstOrDefault(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract);
            if (addInType == null)
            {
                throw new InvalidOperationException("no class in " + path + " derives from " + typeof(AddInBase).FullName);
            }

            return addInType;
        }

        private static void StartAddIn(Type addInType)
        {
            _addIn = (AddInBase)Activator.CreateInstance(addInType, true);
            IRibbonExtensibility ribbon = AddInLoader.Start(_addIn, _application);
            Console.WriteLine("add-in {0} started", addInType.FullName);
            if (ribbon == null)
            {
                Console.WriteLine("ribbon: the add-in gives none");
                return;
            }

            _ribbon = new RibbonHost(ribbon);
            _ribbon.Load();
        }

        private static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line.Trim();
                Post(() => Execute(command));
                if (command == "quit")
                {
                    return;
                }
            }

            Post(() => Execute("quit"));
        }

        /// <summary>
        /// What a command throws outside the add-in's callbacks and handlers (a missing file, a
        /// slide number out of range) is printed and the host goes on.
        /// </summary>
        private static void Execute(string command)
        {
            if (command.Length == 0)
            {
                return;
            }

            Console.WriteLine("> " + command);
            try
            {
                ExecuteCommand(command);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: {0}: {1}", ex.GetType().FullName, ex.Message);
            }
        }

        private static void ExecuteCommand(string command)
        {
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string argument = space < 0 ? "" : command.Substring(space + 1).Trim();
            Presentation active = _application.ActivePresentation;
            switch (verb)
            {
                case "open":
                    Presentation opened = _application.Presentations.Open(argument);
                    Console.WriteLine("opened {0}: {1}", opened.FullName, Describe(opened));
                    break;
                case "activate":
                    if (active == null)
                    {
                        Console.WriteLine("no presentation is open");
                        return;
                    }

                    _application.ActiveWindow.Activate();
                    Console.WriteLine("window {0} activated", _application.ActiveWindow.Caption);
                    break;
                case "click":
                    if (_ribbon == null)
                    {
                        Console.WriteLine("the add-in has no ribbon");
                        return;
                    }

                    _ribbon.Click(argument);
                    break;
                case "show":
                    if (active == null)
                    {
                        Console.WriteLine("no presentation is open");
                        return;
                    }

                    active.SlideShowSettings.Run();
                    PrintShowState(active);
                    break;
                case "next":
                case "prev":
                case "goto":
                    SlideShowView view = active == null || active.SlideShowWindow == null ? null : active.SlideShowWindow.View;
                    if (view == null)
                    {
                        Console.WriteLine("no slide show is running");
                        return;
                    }

                    if (verb == "next")
                    {
                        view.Next();
                    }
                    else if (verb == "prev")
                    {
                        view.Previous();
                    }
                    else
                    {
                        view.GotoSlide(int.Parse(argument));
                    }

                    PrintShowState(active);
                    break;
                case "close":
                    if (active == null)
                    {
                        Console.WriteLine("no presentation is open");
                        return;
                    }

                    active.Close();
                    Presentation now = _application.ActivePresentation;
                    Console.WriteLine(now == active ? "closing {0} was cancelled" : "closed {0}; active: {1}", active.Name, now == null ? "none" : now.Name);
                    break;
                case "quit":
                    if (_addIn != null)
                    {
                        AddInLoader.Stop(_addIn);
                    }

                    Console.WriteLine("add-in shut down; PowerPoint quits");
                    UiQueue.CompleteAdding();
                    break;
                default:
                    Console.WriteLine("unknown command; commands: open <file>, activate, click <controlId>, show, next, prev, goto <n>, close, quit");
                    break;
            }
        }

        private static string Describe(Presentation presentation)
        {
            Slide[] slides = presentation.Slides.Cast<Slide>().ToArray();
            string tags = string.Join(", ", Enumerable.Range(1, presentation.Tags.Count).Select(i => presentation.Tags.Name(i) + "=" + presentation.Tags.Value(i)));
            return string.Format("{0} slides ({1} hidden), final {2}, tags: {3}", slides.Length, slides.Count(s => s.SlideShowTransition.Hidden == MsoTriState.msoTrue), presentation.Final, tags.Length == 0 ? "none" : tags);
        }

        private static void PrintShowState(Presentation presentation)
        {
            if (presentation.SlideShowWindow == null)
            {
                Console.WriteLine("slide show: ended");
            }
            else if (presentation.SlideShowWindow.View.State == PpSlideShowState.ppSlideShowDone)
            {
                Console.WriteLine("slide show: end of slide show (Next ends it)");
            }
        }

        private static void OnNextSlide(SlideShowWindow window)
        {
            Slide slide = window.View.Slide;
            Console.WriteLine("slide show: slide {0} of {1} shown (SlideID {2}{3})", slide.SlideIndex, window.Presentation.Slides.Count, slide.SlideID, slide.SlideShowTransition.Hidden == MsoTriState.msoTrue ? ", hidden" : "");
        }

        private static void OnNextBuild(SlideShowWindow window)
        {
            Console.WriteLine("slide show: build on slide {0}, {1:0.00} s after it was shown", window.View.CurrentShowPosition, window.View.SlideElapsedTime);
        }

        private static void Run(string where, Action work)
        {
            try
            {
                work();
            }
            catch (Exception ex)
            {
                AddInLoader.ReportError(where, ex);
            }
        }

        /// <summary>
        /// PowerPoint's UI thread: what is posted to it (an add-in's continuation after an await,
        /// say) runs there in turn; what it throws is reported.
        /// </summary>
        private class UiContext : SynchronizationContext
        {
            /// <summary>
            /// The base SynchronizationContext.Post queues the callback to the thread pool. This
            /// one queues it on the host's UI queue, so an add-in's continuation after an await
            /// resumes on the thread running Main's loop.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                Program.Post(() => d(state));
            }

            /// <summary>
            /// The base Send runs the callback on the calling thread. Here a call from another
            /// thread is queued to the UI loop, and the caller blocks until it has run; the finally
            /// releases the caller even if the callback throws.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                // On the UI thread itself the callback runs inline, because waiting there would
                // block the very loop that has to run it.
                if (Current == this)
                {
                    d(state);
                    return;
                }

                using (var done = new ManualResetEventSlim())
                {
                    Program.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            /// <summary>
            /// The base CreateCopy returns a new SynchronizationContext; this one returns itself,
            /// so any copy still posts to the same UI queue.
            /// </summary>
            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
