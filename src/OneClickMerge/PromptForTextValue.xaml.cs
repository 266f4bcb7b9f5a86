/*
 * Modal WPF dialog that shows a label and an editable value; OK stores the edited text in
 * newValueText and makes ShowDialog return true, while Cancel returns false.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxviVex.OneClickMerge
{
    public partial class PromptForTextValue : Window
    {
        public string newValueText { get; set; }

        public PromptForTextValue(string label, string value)
        {
            InitializeComponent();
            ValueLabel.Text = label;
            ValueText.Text = value;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // newValueText is assigned only here, so callers should read it only after ShowDialog
            // returns true.
            newValueText = ValueText.Text;
            this.DialogResult = true;
            Close();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
