/*
 * Runs the PaperDefTool.exe helper with the ini path as its argument and advances a progress bar
 * from the lines it prints. Window_Loaded starts the process and reads its output asynchronously,
 * and OnOutput handles each line on the UI thread. The processing flag blocks closing until the
 * helper prints End or a failure is shown. After that, later lines are ignored.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;

namespace DormeBex
{
    /// <summary>
    /// PaperDefTool.exe を実行して進捗を表示するダイアログ
    /// </summary>
    public partial class ProgressDlg : Window
    {
        /// <summary>
        /// PaperDefTool.exe に渡す引数(ini ファイルのパス)
        /// </summary>
        public string CmdArg { get; set; }

        /// <summary>
        /// PaperDefTool.exe の実行中は閉じられない
        /// </summary>
        bool processing = true;

        readonly Regex regexMaxValue = new Regex(@"^ProgressMax=([0-9]+)");

        public ProgressDlg()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The helper sits beside this program's exe.
            var cmd = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PaperDefTool.exe");
            var process = new Process();
            // An argument containing a space is wrapped in quotes, so a b.ini becomes "a b.ini"
            // and reaches the helper as one argument.
            process.StartInfo = new ProcessStartInfo(cmd, CmdArg.Contains(" ") ? "\"" + CmdArg + "\"" : CmdArg)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Output lines arrive on a worker thread and are handled in order on the UI thread.
            process.OutputDataReceived += (o, ev) => this.Dispatcher.BeginInvoke(new Action(() => this.OnOutput(ev.Data)));
            try
            {
                process.Start();
                process.BeginOutputReadLine();
            }
            catch (Exception)
            {
                // A missing exe or any other start error is shown as a failure and makes the
                // window closable.
                this.Fail();
            }
        }

        /// <summary>
        /// PaperDefTool.exe の出力1行。null は出力の終わり
        /// </summary>
        private void OnOutput(string line)
        {
            if (!this.processing)
            {
                return;
            }
            int max;
            if (line == null)
            {
                // The output ended without End, so the helper failed.
                this.Fail();
            }
            else if (int.TryParse(this.regexMaxValue.Match(line).Groups[1].Value, out max))
            {
                // A line that does not match leaves the group empty, so TryParse fails.
                // ProgressMax=12 sets the maximum to 12, and a value too large for int is not
                // taken as a maximum.
                this.MyMarquee.Maximum = max;
            }
            else if (line.StartsWith("Result="))
            {
                // Counts one finished item for each Result= line, up to the maximum set earlier.
                this.MyMarquee.Value++;
            }
            else if (line == "End")
            {
                this.processing = false;
            }
        }

        private void Fail()
        {
            this.processing = false;
            MessageBox.Show(this, Properties.Resources.Str_Msg_ErrorProcess, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled while the helper runs, including through the close button.
            e.Cancel = this.processing;
        }
    }
}
