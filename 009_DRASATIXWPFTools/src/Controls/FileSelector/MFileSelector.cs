/*
 * Holds the state of a file picker: the folder being listed, its filters, the default extension,
 * the file list and the selected path. Each property raises PropertyChanged when set, so bound
 * views refresh. LoadFileList applies any folder, filters or selection it is given. It then
 * refills Files from FileSystem.GetFiles for the top folder only and clears the selection when the
 * new list no longer contains it.
 */
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Environment;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static DRASATIX.WPF.Tools.File.FileSystem;

namespace DRASATIX.WPF.Tools.Controls.FileSelector
{
    public class MFileSelector : ObservableClass
    {
        private string _action = "";
        public string Action
        {
            get
            {
                return _action;
            }

            set
            {
                _action = value;
                RaisePropertyChanged("Action");
            }
        }

        private string _selectedFilePath = "";
        public string SelectedFilePath
        {
            get
            {
                return _selectedFilePath;
            }

            set
            {
                _selectedFilePath = value;

                RaisePropertyChanged("SelectedFilePath");
            }
        }

        private string _path = Directories.ApplicationDirectory;
        public string DirectoryPath
        {
            get
            {
                return _path;
            }

            set
            {
                _path = value;
                RaisePropertyChanged("DirectoryPath");
            }
        }

        private ObservableCollection<string> _files = new ObservableCollection<string>();
        public ObservableCollection<string> Files
        {
            get
            {
                return _files;
            }

            set
            {
                _files = value;
                RaisePropertyChanged("Files");
            }
        }

        /// <summary>
        /// Starts with one default FileFilter, so the first listing has a filter set before the
        /// caller supplies any.
        /// </summary>
        private List<FileFilter> _filters = new List<FileFilter>() { new FileFilter() };
        public List<FileFilter> Filters
        { 
            get
            {
                return _filters;
            }

            set
            {
                _filters = value;
                RaisePropertyChanged("Filters");
            }
        }

        private string _defaultExtension = "";
        public string DefaultExtension
        {
            get
            {
                return _defaultExtension;
            }

            set
            {
                _defaultExtension = value;
                RaisePropertyChanged("DefaultExtension");
            }
        }

        /// <summary>
        /// Empty strings and a null filter list keep the current folder, filters and selection, so
        /// calling LoadFileList() with no arguments simply rereads the current folder.
        /// </summary>
        public void LoadFileList(string directoryPath = "", List<FileFilter> filters = null, string selectedFilePath = "")
        {
            if (!string.IsNullOrEmpty(directoryPath))
            {
                DirectoryPath = directoryPath;
            }

            if (filters != null)
            {
                Filters = filters;
            }

            if (!string.IsNullOrEmpty(selectedFilePath))
            {
                SelectedFilePath = selectedFilePath;
            }

            LoadFileList();
        }

        private void LoadFileList()
        {
            // Files is replaced by a new collection rather than refilled, so views bound to it
            // pick up the change through the Files notification.
            Files = new ObservableCollection<string>(FileSystem.GetFiles(DirectoryPath, Filters, System.IO.SearchOption.TopDirectoryOnly));
            // A selection missing from the new list, for example a file deleted since the last
            // read, is reset to an empty string.
            if (!Files.Contains(SelectedFilePath))
            {
                SelectedFilePath = "";
            }
        }
    }
}
