/*
 * Drives the sub main window: before its XAML is built it picks the printer model whose second
 * value string occurs in the executable's directory path, then binds to App.Current.Model and runs
 * the model's initial load on Initialized. After the window handle exists, a message hook is
 * attached and an Export item is added to the system menu; choosing that item saves the model. The
 * media name box drops typed text that fails the application's name regex, rejects pasting, and
 * blocks a space when the box is empty or already ends in one, while a nested validation rule
 * checks pattern and length. A real change of printer model starts a new file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Globalization;
using CustomMediaTool3.Properties;


namespace CustomMediaTool3
{
    /// <summary>
    /// MainWindowSub.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindowSub : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public MainWindowSub()
        {
            {
                // ユーザーが機種を指定をしないケース
                string exepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // FirstOrDefault gives a default pair with a null Value when no entry's second
                // string occurs in the path, and the check below treats that as no match; when
                // several match, the earliest wins.
                var model = App.PrinterModels.FirstOrDefault(o => exepath.Contains(o.Value[1]));
                if (model.Value != null)
                    App.Current.Model.CurrentModel = model.Key;
            }

            // The model is chosen before InitializeComponent, so the XAML and its bindings start
            // from it.
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
            this.DataContext = App.Current.Model;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            App.Current.Model.InitialLoading();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, once the window handle exists; the separator and the Export item are
            // appended to the system menu, with EXPORT_MENU as the item's command id.
            IntPtr mh = GetSystemMenu(new WindowInteropHelper(this).Handle, 0);
            AppendMenu(mh, MF_SEPARATOR, 0, null); 
            AppendMenu(mh, 0, EXPORT_MENU, CustomMediaTool3.Properties.Resources.Str_Media_Export);
        }


        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook needs the HwndSource, which is available only from OnSourceInitialized
            // onward; the field keeps it for the life of the window.
            hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
            {
                // フックプロシージャを登録
                hwndSource.AddHook(hwndSourceHook);
            }
        }


        private HwndSource hwndSource;

        const int WM_SYSCOMMAND = 0x112;
        const int MF_SEPARATOR = 0x800;
        const int EXPORT_MENU = 100;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, int bRevert);
        [DllImport("user32.dll")]
        private static extern int AppendMenu(IntPtr hMenu, int Flagsw, int IDNewItem, string lpNewItem);

        // ウィンドウプロシージャ
        private IntPtr hwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Choosing the added menu item arrives as WM_SYSCOMMAND with wParam equal to
            // EXPORT_MENU.
            if (msg == WM_SYSCOMMAND && wParam.ToInt32() == EXPORT_MENU)
            {
                App.Current.Model.Save();
            }
            // handled stays false, so every message, the export command included, still goes on to
            // default processing.
            return IntPtr.Zero;
        }


        private void txtUserMediaName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox == null) 
            { 
                return; 
            }

            // Same preview as the duty boxes: the text after the selection is replaced with the
            // input must still match UserMediaRegex, or the input is dropped.
            string newText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
                .Insert(textBox.SelectionStart, e.Text);

            e.Handled = !App.Current.UserMediaRegex.IsMatch(newText);
        }

        private void txtUserMediaName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string newText = ((TextBox)sender).Text;
            // 空白文字以外はスルー
            if (newText.Length != 0 && newText.Last() != ' ')
            {
                return;
            }

            // A space is blocked when the box is empty or its last character is already a space,
            // so "ab" accepts a space but "ab " and "" do not; the caret position is not taken
            // into account.
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void txtUserMediaName_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasting is blocked because it would bypass the PreviewTextInput check.
            if (e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }

        public class UserMediaNameValidationRule : ValidationRule
        {
            public int MaxLength 
            {
                get;
                set;
            }

            /// <summary>
            /// The first character must be a letter, a digit or one of the listed symbols, and only
            /// later characters may be whitespace, so "A b" matches and " A" does not.
            /// </summary>
            private readonly Regex UserMediaRegex = new Regex("^[a-zA-Z0-9#%&()+*/'-][a-zA-Z0-9#%&()+*/'\\s-]*$");

            public UserMediaNameValidationRule() 
            {
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                string str = value as string;
                // Null and any non-string value fail here; a pattern mismatch returns the same
                // message.
                if (str is null)
                    return new ValidationResult(false, "input value should be a string");
                if (!UserMediaRegex.IsMatch(str))
                    return new ValidationResult(false, "input value should be a string");
                // A MaxLength left at 0 sets no limit.
                if (MaxLength > 0 && str.Length > MaxLength)
                    return new ValidationResult(false, "input value is too long");
                return ValidationResult.ValidResult;
            }
        }
        private void cmbPrinterModels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection comes from binding CurrentModel when the window opens; it is no
            // model change, and the file that InitialLoading opened (the /d file) stays.
            if (e.RemovedItems.Count == 0)
            {
                return;
            }
            // Any later change replaces the open file with a new one through the model.
            App.Current.Model.NewFile();
        }
    }

}
