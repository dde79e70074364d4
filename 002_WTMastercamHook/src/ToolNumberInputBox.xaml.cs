/*
 * WPF dialog that asks for a tool number, prefilled with the one passed in. After it closes, TNo
 * holds the entered number, or the original one when the text can't be parsed.
 */
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace WTMastercamHook
{

    /// <summary>
    /// Interaction logic for ToolNumberInputBox.xaml
    /// </summary>
    public partial class ToolNumberInputBox : Window
    {
        public int TNo { get; set; }

        public ToolNumberInputBox(int tNo)
        {
            InitializeComponent();
            TNo = tNo;
            tb_Input.Text = TNo.ToString();
            // The description text from XAML serves as a format template whose {0} receives the
            // number.
            tb_Description.Text = string.Format(tb_Description.Text, TNo.ToString());
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void tb_Input_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[0-9]+");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void tb_Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
                this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // OK, Return and the window's own close button all end here. Empty or out-of-range
            // text leaves TNo unchanged.
            if (int.TryParse(tb_Input.Text, out var tNo))
                TNo = tNo;
            base.OnClosing(e);
        }
    }
}
