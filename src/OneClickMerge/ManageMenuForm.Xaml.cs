/*
 * Lists the menu preset files and folders kept under one settings folder as a tree, and lets the
 * user add, edit, remove and rename presets and add folders. New and edit are handed to the
 * MailMerge object. Remove, rename and new folder act on the disk directly. After each action the
 * tree is rebuilt from disk by assigning a fresh LoadFolderStructure result to DataContext.
 * Whether an entry is a preset file or a folder is decided by whether its path has an extension.
 * hasChanges starts false and is set true by the new, edit, confirmed remove and rename actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace IxviVex.OneClickMerge
{
    public partial class ManageMenuForm : Window
    {
        /// <summary>
        /// Public so it can be read from outside the window; creating a folder alone leaves it
        /// unchanged.
        /// </summary>
        public bool? hasChanges { get; set; }

        /// <summary>
        /// Root of the preset tree, fetched once in the constructor and reused by every reload.
        /// </summary>
        string BaseFolder;

        /// <summary>
        /// Supplies the settings folder and carries out the new and edit actions.
        /// </summary>
        MailMerge ocm;

        public ManageMenuForm(MailMerge mailMerge)
        {
            InitializeComponent();
            ocm = mailMerge;
            BaseFolder = ocm.GetSettingsMenuItemsFolder();
            // RemoveButton_Click casts this value back to a list and treats its first element as
            // the root.
            DataContext = ManageMenuPreset.LoadFolderStructure(BaseFolder);
            hasChanges = false;
        }

        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // hasChanges is set true after this returns, whether or not anything was actually
            // saved.
            ocm.NewMenuPreset();
            // A preset saved from the wizard is shown here and gets its menu item.
            DataContext = ManageMenuPreset.LoadFolderStructure(BaseFolder);
            hasChanges = true;
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // The loop never repeats because every path ends in break; it only serves as a block
            // that can be left early.
            while (true)
            {
                ManageMenuPreset mmp;

                mmp = folderTree.SelectedItem as ManageMenuPreset;

                if (mmp != null)
                {
                    // A folder path has no extension and is refused here, so only a file entry
                    // reaches EditMenuPreset.
                    if (!Path.HasExtension(mmp.FullPath))
                    {

                        MessageBox.Show("Please select a valid menu.",
                          "File not found.",
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);

                        break;
                    }

                    ocm.EditMenuPreset(mmp.FullPath);
                    hasChanges = true;
                    break;
                }

                // Reached only when the selection is null or not a ManageMenuPreset, because a
                // non-null preset has already broken out above.
                if (folderTree.SelectedItem == null ||
                    folderTree.SelectedItem is ManageMenuPreset == false)
                {
                    MessageBox.Show("Please select a menu from the list.",
                      "No menu selected.",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);

                    break;
                }

                break;

            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            List<ManageMenuPreset> checkedItems;
            bool removalConfirmed;

            // Checked entries are gathered from the root, so they can come from any depth of the
            // tree.
            checkedItems = ((List<ManageMenuPreset>)this.DataContext)[0].GetCheckedItems();

            if (checkedItems.Count > 0)
            {
                // The plural is chosen from the count, so 1 shows "1 file" and 3 shows "3 files".
                removalConfirmed = (MessageBox.Show($"You are about to permanently remove\n" +
                  $"{checkedItems.Count} file{(checkedItems.Count == 1 ? "" : "s")}\n" +
                  "from your computer.   Are you sure that is what you want to do?\n\n Click OK to perform the removal" +
                  "or CANCEL to abort the operation.",
                  "PERMANENT REMOVAL",
                  MessageBoxButton.OKCancel,
                  MessageBoxImage.Exclamation) ==
                  MessageBoxResult.OK);
            }
            else
            {

                MessageBox.Show("No files are checked for removal.\n" +
                "Please check the file or files you faith would like to remove.",
                  "Nothing checked!",
                  MessageBoxButton.OK,
                  MessageBoxImage.Exclamation);

                return;

            }

            if (removalConfirmed)
            {
                // Disabling the window blocks further clicks during deletion; the catch below
                // ensures it is re-enabled.
                IsEnabled = false;

                // One try covers the whole loop, so the first failure stops the rest while entries
                // already deleted stay deleted.
                try
                {
                    foreach (var mmp in checkedItems)
                    {
                        // An entry is treated as a folder or a preset file by what exists on
                        // disk, so a folder named with a dot is still removed as a folder.
                        if (Directory.Exists(mmp.FullPath))
                        {
                            // The recursive flag removes the folder with everything inside it.
                            Directory.Delete(mmp.FullPath, true);
                        }

                        if (File.Exists(mmp.FullPath))
                        {
                            File.Delete(mmp.FullPath);
                        }

                    }

                }
                catch (Exception exe)
                {
                    MessageBox.Show($"Could not remove the checked items.\n" +
                        $"{exe.Message}",
                        $"Remove failed.",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }

                // The tree is rebuilt from disk after deletion, even a failed one, so removed
                // entries disappear.
                DataContext = ManageMenuPreset.LoadFolderStructure(BaseFolder);

                hasChanges = true;

                IsEnabled = true;
            }

        }

        /// <summary>
        /// The new folder goes into the selected folder, or into the folder holding the selected
        /// file; with nothing selected it returns without prompting.
        /// </summary>
        private void NewFolderButton_Click(object sender, RoutedEventArgs e)
        {

            ManageMenuPreset mmp;

            string startingFolder;

            PromptForTextValue ptfv;

            if (folderTree.SelectedItem is ManageMenuPreset sel)
            {
                if (Path.HasExtension(sel.FullPath))
                {
                    mmp = folderTree.SelectedItem as ManageMenuPreset;
                    startingFolder = Path.GetDirectoryName(mmp.FullPath);

                }
                else
                {
                    startingFolder = sel.FullPath;

                }
            }
            else
            {
                return;
            }

            ptfv = new PromptForTextValue("Name New Folder:", "");

            if (ptfv.ShowDialog() == true)
            {

                // Windows accepts the forward slash as a separator, so "C:\Presets\Letters" plus
                // "Archive" gives "C:\Presets\Letters/Archive". An empty name yields the existing
                // starting folder, so nothing is created.
                string newFolder = $"{startingFolder}/" + ptfv.newValueText;

                try
                {
                    // An existing folder of that name is not reported; it is simply left as it is.
                    if (Directory.Exists(newFolder) == false)
                        Directory.CreateDirectory(newFolder);
                }
                catch (Exception exe)
                {
                    MessageBox.Show($"Could not create folder{newFolder}.\n" +
                        $"{exe.Message}", 
                        $"Create folder failed.", 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Error);
                }

                // The tree is reloaded even after a failure, but hasChanges is not set by this
                // action.
                DataContext = ManageMenuPreset.LoadFolderStructure(BaseFolder);

            }
        }

        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            ManageMenuPreset mmp;

            PromptForTextValue ptfv;

            string newFolder;

            // With nothing selected the method returns without prompting.
            if (folderTree.SelectedItem is ManageMenuPreset == false)
            {
                return;
            }

            mmp = folderTree.SelectedItem as ManageMenuPreset;

            ptfv = new PromptForTextValue("New Name:", mmp.Name);

            // A cancelled prompt changes nothing and leaves hasChanges as it was.
            if (ptfv.ShowDialog() != true)
            {
                return;
            }

            if (Path.HasExtension(mmp.FullPath))
            {
                // A file keeps its extension, so renaming "Invoice.abc" with the text "Bill" gives
                // "Bill.abc" in the same folder.
                newFolder = Path.GetDirectoryName(mmp.FullPath) + "\\" + ptfv.newValueText + Path.GetExtension(mmp.FullPath);
            }
            else
            {
                // A folder is renamed in place: its parent path joined with the new text.
                newFolder = Directory.GetParent(mmp.FullPath) + $"\\{ptfv.newValueText}";
            }

            try
            {

                if (Path.HasExtension(mmp.FullPath))
                {

                    // An existing target is reported and the file is left where it was.
                    if (File.Exists(newFolder) == false)
                    {

                        File.Move(mmp.FullPath, newFolder);

                    }
                    else
                    {
                        MessageBox.Show("Please choose a different name.\n" +
                            $"A file - {newFolder} already exists.",
                            "Try again.",
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                    }
                }
                else
                {

                    if (File.Exists(newFolder) == false)
                    {

                        // The folder is moved with all its contents to the new name.
                        Directory.Move(mmp.FullPath, newFolder);

                    }
                    else
                    {
                        MessageBox.Show("Please choose a different name.\n" +
                            $"A file - {newFolder} already exists.",
                            "Try again.",
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);

                    }
                }

            }
            catch (Exception exe)
            {
                // Any failure from a move is reported with the old and new paths.
                MessageBox.Show($"Could not rename {mmp.FullPath} to {newFolder}.\n" +
                    $"{exe.Message}",
                    $"Create folder failed.",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }

            // Reloaded after every attempt, including a refused name, because the selected entry
            // may have moved on disk; the menus are rebuilt for the new name.
            DataContext = ManageMenuPreset.LoadFolderStructure(BaseFolder);
            // This is set even when the name was refused or the move failed.
            hasChanges = true;

        }


    }
}
