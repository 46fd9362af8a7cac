/*
 * Runs a helper program called PaperDefTool.exe, which sits next to this assembly, and shows its
 * progress in this dialog. When the window loads, each entry in CmdArgs is quoted, the arguments
 * are joined and the helper is started with its standard output redirected. Each output line is
 * matched against three patterns: one sets ProgressMax, one advances ProgressValue and one clears
 * Processing, and both progress properties are bound through DataContext. Processing is the gate
 * that Window_Closing checks, and closing kills the helper if it is still running. Separately, a
 * window hook takes WM_USER messages and sets MyMarquee directly.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace CustomMediaTool3
{
    /// <summary>
    /// ProgressDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressDlg : Window, INotifyPropertyChanged
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        private static readonly int WM_USER = 0x0400;
        public List<string> CmdArgs { get; set; } = new List<string>();

        /// <summary>
        /// Gives the native window handle, which is IntPtr.Zero until the window's source has been
        /// created.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                var helper = new WindowInteropHelper(this);
                return helper.Handle;
            }
        }

        /// <summary>
        /// Starts true, so the dialog cannot close until the helper prints End, its output ends, or
        /// a start or parse error occurs.
        /// </summary>
        bool processing = true;

        public bool Processing
        {
            get { return processing; }
            set
            {
                // Setting the same value again raises no PropertyChanged event.
                if (value.Equals(this.processing)) return;
                this.processing = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the bar's maximum until the helper reports its own; a ProgressMax=4 line followed
        /// by four Result= lines takes ProgressValue from 0 to 4, which fills the bar.
        /// </summary>
        int progressMax = 10;

        public int ProgressMax
        {
            get { return this.progressMax; }
            set
            {
                if (value.Equals(this.progressMax)) return;
                this.progressMax = value;
                this.NotifyPropertyChanged();
            }
        }

        int progressValue;

        public int ProgressValue
        {
            get { return this.progressValue; }
            set
            {
                if (value.Equals(this.progressValue)) return;
                this.progressValue = value;
                this.NotifyPropertyChanged();
            }
        }

        public ProgressDlg()
        {
            InitializeComponent();
            this.DataContext = this;
            // The hook is added on Loaded because the HwndSource only exists once the window has a
            // handle.
            this.Loaded += (o, e) =>
            {
                var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                source.AddHook(WndProc);
            };
        }

        /// <summary>
        /// In a WM_USER message, wParam carries the current value and lParam the maximum. The
        /// update is queued on the dispatcher at Background priority, and returning IntPtr.Zero
        /// with handled set stops further processing of the message.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_USER)
            {
                handled = true;
                int max = lParam.ToInt32();
                int current = wParam.ToInt32();
                Application.Current.Dispatcher.BeginInvoke((DispatcherPriority.Background), new Action(() =>
                {
                    this.MyMarquee.Maximum = max;
                    this.MyMarquee.Value = current;
                }));
            }
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // CmdArgs must be filled before this runs, because it is read only here.
            var my_location = System.Reflection.Assembly.GetExecutingAssembly()?.Location;
            var cmd = System.IO.Path.GetDirectoryName(my_location) + "\\PaperDefTool.exe";
            List<string> escaped_arg_list = new List<string>();
            foreach (var i in CmdArgs)
            {
                escaped_arg_list.Add(EncodeCommandLineValue(i));
            }
            StartProcess(cmd, string.Join(" ", escaped_arg_list));
        }

        /// <summary>
        /// Escapes one argument for the process command line. Backslashes before a quote are
        /// doubled and the quote gets a backslash, so x\" becomes x\\\". A value with a space or
        /// tab is also wrapped in quotes after its trailing backslashes are doubled, so C:\my dir\
        /// becomes "C:\my dir\\". A null or empty value returns an empty string, so it adds only a
        /// separator to the joined command line.
        /// </summary>
        private string EncodeCommandLineValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            bool include_whitespace = value.IndexOfAny(new char[] { ' ', '\t' }) != -1;
            value = _commandLineEscapePattern.Replace(value, @"$1\$&");
            if (include_whitespace)
            {
                value = "\"" + _lastBackSlashPattern.Replace(value, @"$1$1") + "\"";
            }
            return value;
        }

        void StartProcess(string cmd, string arg)
        {
            // If the executable is missing, an error is shown and Processing is cleared, so the
            // dialog can be closed.
            if (System.IO.File.Exists(cmd))
            {
                try
                {
                    this.Process = new System.Diagnostics.Process();
                    this.Process.StartInfo.ErrorDialog = true;
                    this.Process.StartInfo.CreateNoWindow = true;
                    this.Process.StartInfo.FileName = cmd;
                    this.Process.StartInfo.Arguments = arg;
                    this.Process.StartInfo.UseShellExecute = false;
                    this.Process.StartInfo.RedirectStandardOutput = true;
                    // Output lines arrive on a background thread through process_DataReceived once
                    // BeginOutputReadLine has been called after Start.
                    this.Process.OutputDataReceived += process_DataReceived;
                    this.Process.Start();
                    this.Process.BeginOutputReadLine();
                }
                catch (Exception)
                {
                    MessageBox.Show(Properties.Resources.Str_Msg_ErrorProcess, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    Processing = false;
                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.Str_Msg_ErrorProcess, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                Processing = false;
            }
        }

        /// <summary>
        /// No end anchor is used, so ProgressMax=25abc still yields 25.
        /// </summary>
        Regex regexMaxValue = new Regex(@"^ProgressMax=([0-9]*)");
        /// <summary>
        /// Only the prefix is tested; whatever follows Result= is ignored.
        /// </summary>
        Regex regexCurrentValue = new Regex(@"^Result=");
        Regex regexEnd = new Regex(@"^End$");

        #region プロパティ

        private Process Process { get; set; }
        #endregion

        readonly Regex _commandLineEscapePattern = new Regex(@"(\\*)""");
        readonly Regex _lastBackSlashPattern = new Regex(@"(\\+)$");

        void process_DataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            try
            {
                var str = e.Data;
                if (str == null)
                {
                    // The output ended; without an End line before it, the helper failed.
                    if (Processing)
                    {
                        MessageBox.Show(Properties.Resources.Str_Msg_ErrorProcess, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                        Processing = false;
                    }
                    return;
                }

                // A ProgressMax= line with no digits, or with too many digits, makes int.Parse
                // throw. The catch below reports this as a helper error and clears Processing.
                if (regexMaxValue.IsMatch(str))
                {
                    var max = int.Parse(regexMaxValue.Match(str).Groups[1].Value);
                    ProgressMax = max;
                }
                else if (regexCurrentValue.IsMatch(str))
                {
                    // Each Result= line advances the bar by exactly one step, whatever ProgressMax
                    // is.
                    ProgressValue++;
                }
                else if (regexEnd.IsMatch(str))
                {
                    Processing = false;
                }
                // Every non-null line is echoed to the console, whether or not it matched.
                Console.WriteLine(e.Data);
            }
            catch
            {
                MessageBox.Show(Properties.Resources.Str_Msg_ErrorProcess, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                Processing = false;
            }
        }

        /// <summary>
        /// Starts a command with both output streams read asynchronously and blocks the calling
        /// thread until the process exits. EnableRaisingEvents is needed so that Exited fires and
        /// cancels the token that WaitOne is waiting on. Every stdout callback raises
        /// ProgressValue, including the final one with null data.
        /// </summary>
        void AsyncProcTest(string cmd)
        {
            ProcessStartInfo pinfo = new ProcessStartInfo(cmd);
            pinfo.CreateNoWindow = true;
            pinfo.RedirectStandardError = true;
            pinfo.RedirectStandardOutput = true;
            pinfo.UseShellExecute = false;

            using (Process p = new Process())
            using (CancellationTokenSource ctoken = new CancellationTokenSource())
            {
                p.EnableRaisingEvents = true;
                p.StartInfo = pinfo;
                p.OutputDataReceived += (sender, ev) =>
                {
                    Console.WriteLine("stdout=" + ev.Data);
                    ProgressValue++;
                };
                p.ErrorDataReceived += (sender, ev) =>
                {
                    Console.WriteLine("stderr=" + ev.Data);
                };
                p.Exited += (sender, ev) =>
                {
                    Console.WriteLine("exited");
                    ctoken.Cancel();
                };
                p.Start();
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();

                ctoken.Token.WaitHandle.WaitOne();
            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing is refused while Processing is true. If Start had thrown, HasExited raises
        /// InvalidOperationException and the empty catch lets the window close without disposing
        /// the process.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Processing)
            {
                e.Cancel = true;
                return;
            }
            try
            {
                if (Process != null)
                {
                    // A helper that has already exited is not killed, so it is still closed and
                    // disposed.
                    if (!Process.HasExited)
                    {
                        Process.Kill();
                    }
                    Process.Close();
                    Process.Dispose();
                }
            }
            catch (InvalidOperationException)
            { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's name, such as ProgressMax, so bindings on
        /// that property refresh.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
