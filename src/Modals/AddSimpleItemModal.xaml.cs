/*
 * A one-line text prompt whose title and label come from the caller; it closes with a true result
 * only when the input holds non-whitespace text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Depo_ve_Üretim_Takip.Modals
{
    public partial class AddSimpleItemModal : Window
    {
        /// <summary>
        /// The input is trimmed when read, so the caller never sees leading or trailing spaces.
        /// </summary>
        public string ItemName => TxtInput.Text.Trim();

        public AddSimpleItemModal(string title, string label)
        {
            InitializeComponent();
            TitleText.Text = title;
            LabelText.Text = label;
            // Focus is set on Loaded because the text box cannot take focus before the window is
            // shown.
            Loaded += (_, _) => TxtInput.Focus();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TxtInput.Text))
            {
                // Blank input only marks the box red and keeps the dialog open.
                TxtInput.BorderBrush = Brushes.Red;
                return;
            }
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
        private void BtnClose_Click(object sender, RoutedEventArgs e) => DialogResult = false;

        private void TxtInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter goes through the same blank check as the Save button.
            if (e.Key == Key.Enter) BtnSave_Click(sender, e);
            if (e.Key == Key.Escape) DialogResult = false;
        }
    }
}
