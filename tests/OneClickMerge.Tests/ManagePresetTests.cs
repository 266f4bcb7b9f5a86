/*
 * Checks that ManageMenuPreset builds a tree from the preset settings folder and returns the
 * ticked entries. Names are sorted before comparing because the test does not rely on listing
 * order.
 */
using System.IO;
using System.Linq;
using IxviVex.OneClickMerge;
using Xunit;

namespace OneClickMerge.Tests
{
    public class ManagePresetTests
    {
        [Fact]
        public void LoadFolderStructure_ListsFoldersAndPresets_GetCheckedItemsReturnsTicked()
        {
            using (var s = new ActSession())
            {
                string root = s.Merge.GetSettingsMenuItemsFolder();
                Directory.CreateDirectory(Path.Combine(root, "Quotes"));
                // Notes.txt is expected to be left out, while Old.QUOTES, with its upper-case
                // extension, is listed; names appear without their extension.
                foreach (var f in new[] { "Letter.ocm", "Notes.txt", Path.Combine("Quotes", "Offer.ocm"), Path.Combine("Quotes", "Old.QUOTES") })
                    File.WriteAllText(Path.Combine(root, f), "");

                var tree = ManageMenuPreset.LoadFolderStructure(root);
                var top = Assert.Single(tree);
                var quotes = top.Children.Single(c => c.Name == "Quotes");

                Assert.Equal(new[] { "Letter", "Quotes" }, top.Children.Select(c => c.Name).OrderBy(n => n));
                Assert.Equal(new[] { "Offer", "Old" }, quotes.Children.Select(c => c.Name).OrderBy(n => n));
                Assert.Empty(top.GetCheckedItems());

                // Ticks one nested and one top-level preset, so GetCheckedItems must reach into
                // subfolders and return each ticked entry's full path.
                quotes.Children.Single(c => c.Name == "Offer").IsChecked = true;
                top.Children.Single(c => c.Name == "Letter").IsChecked = true;
                Assert.Equal(new[] { "Letter.ocm", "Offer.ocm" }, top.GetCheckedItems().Select(c => Path.GetFileName(c.FullPath)).OrderBy(n => n));
            }
        }
    }
}
