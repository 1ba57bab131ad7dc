// Plain stand-in for Office's shared interop (host program), decks held in memory: the save-as
// dialog. No one sits in front of it: it answers with the name it was given.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;

namespace Microsoft.Office.Core
{
    public class FileDialog
    {
        private readonly Application _application;
        private readonly MsoFileDialogType _type;

        internal FileDialog(Application application, MsoFileDialogType type)
        {
            _application = application;
            _type = type;
            InitialFileName = "";
            SelectedItems = new FileDialogSelectedItems();
        }

        public string InitialFileName { get; set; }

        public FileDialogSelectedItems SelectedItems { get; private set; }

        /// <summary>
        /// -1 is OK, 0 is Cancel. A bare file name is taken relative to the active
        /// presentation's folder; with no name given the dialog is cancelled.
        /// </summary>
        public int Show()
        {
            if (string.IsNullOrEmpty(InitialFileName))
            {
                return 0;
            }

            Presentation active = _application.ActivePresentation;
            string folder = active == null ? Environment.CurrentDirectory : Path.GetDirectoryName(active.FullName);
            SelectedItems.Select(Path.GetFullPath(Path.Combine(folder, InitialFileName)));
            return -1;
        }

        /// <summary>
        /// The save-as dialog saves the active presentation under the selected name.
        /// </summary>
        public void Execute()
        {
            if (_type == MsoFileDialogType.msoFileDialogSaveAs && SelectedItems.Count > 0)
            {
                _application.ActivePresentation.SaveAs(SelectedItems.Item(1));
            }
        }
    }

    public class FileDialogSelectedItems
    {
        private readonly List<string> _items = new List<string>();

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// The full path of the selected file; 1-based.
        /// </summary>
        public string Item(int Index)
        {
            return _items[Index - 1];
        }

        internal void Select(string fullName)
        {
            _items.Clear();
            _items.Add(fullName);
        }
    }
}
