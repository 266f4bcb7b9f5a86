using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace IxviVex.OneClickMerge
{
    /// <summary>
    /// One folder or preset file of the menu items tree shown by ManageMenuForm. A folder's
    /// FullPath has no extension and a preset's has one; that is how the form tells them apart.
    /// </summary>
    public class ManageMenuPreset : INotifyPropertyChanged
    {
        public string Name { get; set; }

        public string FullPath { get; set; }

        public ObservableCollection<ManageMenuPreset> Children { get; set; } = new ObservableCollection<ManageMenuPreset>();

        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This item, if checked, and every checked item below it.
        /// </summary>
        public List<ManageMenuPreset> GetCheckedItems()
        {
            var checkedItems = new List<ManageMenuPreset>();

            if (IsChecked)
                checkedItems.Add(this);

            foreach (var child in Children)
                checkedItems.AddRange(child.GetCheckedItems());

            return checkedItems;
        }

        /// <summary>
        /// A single root for the folder, holding its sub-folders and preset files (the same file
        /// patterns the preset menus are built from), recursively.
        /// </summary>
        public static List<ManageMenuPreset> LoadFolderStructure(string folder)
        {
            return new List<ManageMenuPreset>() { LoadFolder(new DirectoryInfo(folder)) };
        }

        private static ManageMenuPreset LoadFolder(DirectoryInfo di)
        {
            var item = new ManageMenuPreset() { Name = di.Name, FullPath = di.FullName };

            foreach (DirectoryInfo subfolder in di.GetDirectories("*", SearchOption.TopDirectoryOnly))
                item.Children.Add(LoadFolder(subfolder));

            IEnumerable<FileInfo> files = di.EnumerateFiles(MailMerge.menuFileExtenstion, SearchOption.TopDirectoryOnly).Union(di.EnumerateFiles("*.QUOTES", SearchOption.TopDirectoryOnly)).Union(di.EnumerateFiles("*.@@@", SearchOption.TopDirectoryOnly));

            foreach (FileInfo file in files)
                item.Children.Add(new ManageMenuPreset() { Name = Path.GetFileNameWithoutExtension(file.Name), FullPath = file.FullName });

            return item;
        }
    }
}
