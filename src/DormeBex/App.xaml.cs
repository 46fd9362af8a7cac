/*
 * Enforces a single running instance through a named system mutex that Main acquires and
 * Application_Exit releases. Startup then reads command-line options: "/l" sets the UI culture
 * from a hexadecimal locale identifier and becomes the WPF-wide language default, and "/d" records
 * an initial paper definition path. The class also exposes the typed current application and two
 * helpers that show Windows Forms open and save dialogs, returning the chosen path or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Forms = System.Windows.Forms;


namespace DormeBex
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Initialized when App is constructed, before Application_Startup can apply "/l", so it
        /// holds the culture that was current before any option.
        /// </summary>
        public CultureInfo Culture { get; set; } =
            Thread.CurrentThread.CurrentUICulture;

        public string AppTitle { get => DormeBex.Properties.Resources.Str_AppTitle; }

        public string PrinterDefaultName { get => "MIVOLIX SL-D1000 Series"; }

        public readonly string DefaultDotPaperName = @"Resource\DefaultPaperDefinition.paper";
        /// <summary>
        /// Stays null unless a nonempty value follows "/d" or "/D" on the command line.
        /// </summary>
        public string InitDotPaperName { get; set; } = null;

        /// <summary>
        /// Created without initial ownership; whichever process first acquires it is the running
        /// instance.
        /// </summary>
        static Mutex mutex = new Mutex(false, "SLD1000MediaConfigTool");

        [STAThread]
        public static void Main(string[] args)
        {
            // A zero timeout tests without blocking; false means another process already holds the
            // mutex.
            if (mutex.WaitOne(0, false) == false)
            {
                MessageBox.Show("cannot run more than one instance.", "Mivolix SL-D1000 Series Maintenance tool",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                mutex.Close();
                // Cleared so nothing later tries to release a mutex this process never owned.
                mutex = null;
                return;
            }

            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The appended empty string gives an option at the end of the arguments an empty value
            // instead of null; IsNullOrEmpty below treats both alike.
            var args = e.Args.Concat(new[] { "" }).ToArray();
            // Each key maps to the argument after that option's first occurrence, e.g.
            // {"/d","a.paper"} gives "d" → "a.paper" and "l" → null.
            IDictionary<string, string> opt =
                (new[] { "/l", "/L", "/d", "/D" }).ToDictionary(p => p.Substring(1), p => args.SkipWhile(x => x != p).Skip(1).FirstOrDefault());

            foreach (var o in opt)
            {
                if (string.Compare(o.Key, "l", true) == 0 && !string.IsNullOrEmpty(o.Value))
                {
                    try
                    {
                        // Parsed as hex, so "411" becomes 1041. A bad number or unknown locale is
                        // swallowed and the culture stays unchanged.
                        var lcid = Convert.ToInt32(o.Value, 16);
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(lcid, true);
                    }
                    catch
                    { }
                }
                if (string.Compare(o.Key, "d", true) == 0 && !string.IsNullOrEmpty(o.Value))
                {
                    this.InitDotPaperName = o.Value;
                }
            }

            // Must run after the culture handling above, so every FrameworkElement defaults to the
            // chosen culture's language tag.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(
                    System.Threading.Thread.CurrentThread.CurrentUICulture.IetfLanguageTag)));

            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(
                System.Threading.Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The mutex is released only when this process still holds a reference to it.
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }

        public System.Windows.Markup.XmlLanguage Language { get; private set; }

        /// <summary>
        /// Hides Application.Current; returns null if the running application is not an App.
        /// </summary>
        public static new App Current
        {
            get
            {
                return Application.Current as App;
            }
        }

        public String SelectFile(string title, string in_initFolder = null, string in_filter = null)
        {
            Forms.OpenFileDialog openFileDialog1 = new Forms.OpenFileDialog();

            openFileDialog1.FileName = "";
            if (!string.IsNullOrEmpty(in_initFolder))
            {
                openFileDialog1.InitialDirectory = in_initFolder;
            }
            if (!string.IsNullOrEmpty(title))
            {
                openFileDialog1.Title = title;
            }
            openFileDialog1.DefaultExt = "*.*";
            if (!string.IsNullOrEmpty(in_filter))
            {
                openFileDialog1.Filter = in_filter;
            }
            else
            {
                // With no filter given, the dialog lists all files.
                openFileDialog1.Filter = "*.*|*.*";
            }
            if (openFileDialog1.ShowDialog() == Forms.DialogResult.OK)
            {
                return openFileDialog1.FileName;
            }
            else
            {
                // Cancelling the dialog yields null rather than an empty string.
                return null;
            }
        }

        public String SelectSaveFile(string title, string in_initFolder = null, string in_filter = null, string in_filename = null, string in_title = null)
        {
            Forms.SaveFileDialog dlg = new Forms.SaveFileDialog();
            if (!string.IsNullOrEmpty(in_initFolder))
            {
                dlg.InitialDirectory = in_initFolder;
            }
            if (!string.IsNullOrEmpty(title))
            {
                dlg.Title = title;
            }
            if (!string.IsNullOrEmpty(in_filter))
            {
                dlg.Filter = in_filter;
            }
            else
            {
                dlg.Filter = "*.*|*.*";
            }

            if (!string.IsNullOrEmpty(in_filename))
            {
                dlg.FileName = in_filename;
            }
            // Applied after title, so a nonempty in_title overrides title.
            if (!string.IsNullOrEmpty(in_title))
            {
                dlg.Title = in_title;
            }

            if (dlg.ShowDialog() == Forms.DialogResult.OK)
            {
                return dlg.FileName;
            }
            else
            {
                return null;
            }
        }
    }
}
