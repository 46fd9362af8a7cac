/*
 * Drives the main window of the media tool: it binds the view to the shared App.Current.Model,
 * fills the printer list once the window has rendered, and filters typed input in the numeric
 * ink-duty boxes. The printer-model combo box clears all media after the user confirms a model
 * change, then resyncs the printer list, while the base-media combo shows the chosen media's ICC
 * profile path. A check box links the draft and quality duty boxes to the normal duty box and
 * restores their own bindings when it is cleared. The print button builds a pattern file path from
 * the current model, the print type and the base media, then hands that file to PrintRaw for the
 * selected printer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;


namespace CustomMediaTool3
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /* this INotifyPropertyChanged event should
         * be implemented for all models
         */
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the caller's member name, so a property setter can call it
        /// without arguments; nothing is raised while no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Accepts an optional leading minus followed by any digits, and also the empty string, so
        /// a box can be cleared while typing; for example "-12" and "" match, while "1-2" and "a"
        /// do not.
        /// </summary>
        public readonly Regex DutyRegex = new Regex("^-?[0-9]*$");

        /// <summary>
        /// Hold the own bindings of the draft and quality boxes while they are linked to the normal
        /// duty box; each is null when no binding is saved.
        /// </summary>
        private Binding _InkDutyDraftTxtBx;
        private Binding _InkDutyQualityTxtBx;

        /// <summary>
        /// False only while a cancelled model change is being undone, so the selection change that
        /// the undo causes does not ask the user again.
        /// </summary>
        private bool handleSelection = true;

        public MainWindow()
        {
            InitializeComponent();

            if (App.Current.IsGod) 
            {
                this.chkIsBaseMedia.IsEnabled = true;
            }

            // Set printer list once window is rendered
            ContentRendered += (s, e) =>
            {
                // The list is filled only after rendering; GetPrinterList fills this dictionary
                // through ref, is given a fixed printer name, and the result replaces the model's
                // list.
                Dictionary<string, string> printers = new Dictionary<string, string>();
                App.Current.GetPrinterList(ref printers, "EPSON SL-D500 Series");
                App.Current.Model.PrinterList = printers;
            };

            this.DataContext = App.Current.Model;
        }

        /// <summary>
        /// Text Box has only numeric values
        /// </summary>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (textBox == null) { return; }

            // Builds the text as it would read after this input: the selected span is removed and
            // the typed text is put at the caret, so "12" with "1" selected and "-" typed gives
            // "-2".
            string newText = textBox.Text.
                Remove(textBox.SelectionStart, textBox.SelectionLength)
                .Insert(textBox.SelectionStart, e.Text);

            // Marking the event handled drops the keystroke, so only input that keeps the whole
            // text a match reaches the box.
            e.Handled = !DutyRegex.IsMatch(newText);
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pasting is blocked outright because pasted text does not pass through
            // PreviewTextInput and would skip the regex check.
            if (e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }

        private void btnPrint1_Click(object sender, RoutedEventArgs e)
        {
            int selected = this.cmbBaseMedia.SelectedIndex;
            int pType = this.cmbPrintType.SelectedIndex;
            int pPrinter = this.cmbPrinter.SelectedIndex;
            // A combo box left without a selection stops here, before SelectedItem or
            // SelectedValue are read.
            if (selected < 0 || pType < 0 || pPrinter < 0)
            {
                MessageBox.Show("Error");
                return;
            }

            MediaInfo media = (MediaInfo)this.cmbBaseMedia.SelectedItem;
            // Print type index 0 picks the 3.5 folder and any later index picks the 8 folder.
            double height = (pType >= 1) ? 8 : 3.5;
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resource\\" + App.Current.Model.CurrentModel.ToString() + "\\pattern\\");
            // Invariant culture keeps the folder name as "3.5" on locales that use a decimal
            // comma; print type 0 with base media 12 gives "3.5\12.prn" under
            // Resource\<model>\pattern\ beside the executable.
            string file = height.ToString(System.Globalization.CultureInfo.InvariantCulture) + '\\' + media.BaseMediaID.ToString() + ".prn";
            path = path + file;
            if (!File.Exists(path))
            {
                MessageBox.Show("PRN file Error [" + file + "]");
                return;
            }

            PrintRaw enginePrint = new PrintRaw();
            // The printer combo's SelectedValue, as a string, names the target; the file has only
            // been checked for existence at this point.
            enginePrint.Print(this.cmbPrinter.SelectedValue.ToString(), path);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The current binding is saved before it is cleared, because ClearBinding discards it
            // and CheckBox_Unchecked needs it back.
            _InkDutyDraftTxtBx  = BindingOperations.GetBindingExpression(this.InkDutyDraftTxtBx,  TextBox.TextProperty).ParentBinding;
            BindingOperations.ClearBinding(this.InkDutyDraftTxtBx, TextBox.TextProperty);
            // One-way from the normal box, so the linked box shows the normal value while it is
            // disabled and writes nothing back.
            var binding = new Binding("Text") { ElementName = "InkDutyNormalTxtBx", Mode = BindingMode.OneWay };
            this.InkDutyDraftTxtBx.SetBinding(TextBox.TextProperty, binding);
            this.InkDutyDraftTxtBx.IsEnabled = false;

            _InkDutyQualityTxtBx = BindingOperations.GetBindingExpression(this.InkDutyQualityTxtBx, TextBox.TextProperty).ParentBinding;
            BindingOperations.ClearBinding(this.InkDutyQualityTxtBx, TextBox.TextProperty);
            var binding2 = new Binding("Text") { Mode = BindingMode.OneWay, ElementName = "InkDutyNormalTxtBx" };
            this.InkDutyQualityTxtBx.SetBinding(TextBox.TextProperty, binding2);
            this.InkDutyQualityTxtBx.IsEnabled = false;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The null checks let an uncheck without a saved binding simply re-enable the box, and
            // clearing the field stops a repeated uncheck from applying the same binding twice.
            if (_InkDutyDraftTxtBx != null)
            {
                BindingOperations.SetBinding(this.InkDutyDraftTxtBx, TextBox.TextProperty, _InkDutyDraftTxtBx);
                _InkDutyDraftTxtBx = null;
            }
            this.InkDutyDraftTxtBx.IsEnabled = true;

            if (_InkDutyQualityTxtBx != null)
            {
                BindingOperations.SetBinding(this.InkDutyQualityTxtBx, TextBox.TextProperty, _InkDutyQualityTxtBx);
                _InkDutyQualityTxtBx = null;
            }
            this.InkDutyQualityTxtBx.IsEnabled = true;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // only for XAML loaded
            if (this.cmbPrinterModels.SelectedIndex < 0 || cmbPrinter == null || lstPaper == null)
            {
                return;
            }

            ComboBox cb = (ComboBox)sender;
            // The prompt is considered only when there was an earlier selection and the paper list
            // has items, so the first fill or an empty list skips it.
            if (e.RemovedItems.Count > 0 && lstPaper.Items.Count > 0)
            {
                KeyValuePair<PrinterModel, List<string>> added;
                KeyValuePair<PrinterModel, List<string>> removed;
                added = (KeyValuePair<PrinterModel, List<string>>)e.AddedItems[0];
                removed = (KeyValuePair<PrinterModel, List<string>>)e.RemovedItems[0];
                // Selecting the same model again, or the re-entry caused by the revert below, goes
                // straight to the resync.
                if (added.Key != removed.Key && handleSelection)
                {
                    if (MessageBox.Show("[機種が違うので全部リセットしちゃうよ。良い？]", App.Current.AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                    {
                        handleSelection = false;
                        // Restoring the old item raises this handler again with handleSelection
                        // false; that pass resyncs and sets the flag back to true.
                        cb.SelectedItem = e.RemovedItems[0];
                        return;
                    }
                    // On a confirmed change all media is cleared before the printer list is
                    // resynced.
                    App.Current.Model.MediaClear();
                }
            }

            // Only sync model and ui, don't reload
            App.Current.Model.UpdatePrinterList();
            // Both combos return to their first entry after every handled change, since the list
            // may now differ.
            this.cmbPrinter.SelectedIndex = 0;
            this.cmbPrintType.SelectedIndex = 0;

            handleSelection = true;
        }

        // Show ICC-profile path on selecting base media
        private void cmbBaseMedia_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // only for XAML loaded
            if (this.cmbPrinterModels.SelectedIndex < 0 || cmbPrinter == null || lstPaper == null || this.cmbBaseMedia.SelectedIndex < 0)
            {
                return;
            }

            ComboBox cb = (ComboBox)sender;
            MediaInfo info = (MediaInfo)cb.SelectedItem;
            if (info == null)
            {
                return;
            }

            this.txtIccProfilePath.Text = info.IccProfilePath;
        }
    }
}
