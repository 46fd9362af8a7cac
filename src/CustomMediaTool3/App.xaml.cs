/*
 * Runs the WPF application and holds the state its windows share. Main permits one process at a
 * time through a named mutex, fills the static tables of model names and print-size labels,
 * applies a UI culture given by a hexadecimal "/l" argument, then creates the App, attaches a
 * startup handler that opens a window, and runs it. Application_Startup reads the arguments again
 * for the culture and an initial paper name given with "/d", sets the default WPF Language, fills
 * Language, DisplayLang and IsGod, and Application_Exit releases the mutex. The class also offers
 * open and save file dialogs, a WMI-based printer list, and fixed limits and ID ranges for paper
 * and media definitions.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace CustomMediaTool3
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        public string AppTitle
        {
            get { return CustomMediaTool3.Properties.Resources.Str_AppTitle; }
        }
        public string InitDotPaperName { get; set; }

        public bool        IsGod       { get; private set; }
        public XmlLanguage Language    { get; private set; }
        public string      DisplayLang { get; private set; }

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public App()
        {

        }

        #endregion

        #region プロパティ

        /// <summary>
        /// モデル
        /// --------------- 
        /// </summary>
        public MainWindowViewModel Model { get; } = new MainWindowViewModel();

        /// <summary>
        /// カルチャ
        /// </summary>
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        #endregion

        #region メソッド

        /// <summary>
        /// エントリーポイント
        /// </summary>
        /// <param name="args"></param>
        [STAThread]
        public static void Main(string[] args)
        {
            // This flag is set to true and not changed before the test below, so the startup
            // handler that gets attached is App_StartupOperator.
            bool isAdminMode = true;
            //二重起動の場合はメッセージを表示して終了する
            if (mutex != null && false == mutex.WaitOne(0, false))
            {
                // A zero timeout makes WaitOne return at once; false means another process already
                // owns the named mutex.
                MessageBox.Show("cannot run more than one instance.",
                    "DRAVONOR DX400 Maintenance tool",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // The field is cleared after closing so that Application_Exit cannot release a
                // mutex this process never acquired.
                mutex.Close();
                mutex = null;
                return;
            }

            // 本当は別の場所やメソッドにあるべきだが、ハードコードになってしまうのでとりあえずここに。
            PrinterModels.Add(PrinterModel.DX400, new List<string>() { "DRAVONOR DX400", "DX400" });            
            // These static tables each receive one entry, keyed by the same model value; a second
            // call to Main would throw on the duplicate key.
            PrinterSizes.Add(PrinterModel.DX400, new List<string>() { CustomMediaTool3.Properties.Resources.Str_Print_Pattern1, CustomMediaTool3.Properties.Resources.Str_Print_Pattern2 });
      
            // 番兵として空文字を追加
            args = args.Concat(new[] { "" }).ToArray();

            // コマンドライン引数を処理する
            foreach (var kvp in
                new[] { "/m", "/M", "/l", "/L", "/p", "/P" }/*キー*/.ToDictionary(s => s.Substring(1)/*キーにする文字列を抽出*/,
                s => //値（キーの次の引数）
					args.SkipWhile(x => x != s).Skip(1).FirstOrDefault()))
            {
                // Each switch maps the argument that follows it, and a switch that is absent maps
                // to null. The empty string appended to args makes a switch given as the last
                // argument map to "" instead. The dictionary keys keep their case, so "l" and "L"
                // are separate entries, and both are matched here with a case-insensitive compare.
                // The m and p entries are looked up but not used here.
                if(string.Compare(kvp.Key, "l", true)==0)
                {
                    // 多言語化対応
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        // A value that is not hexadecimal, or a number that is not a known culture
                        // identifier, throws; the empty catch then keeps the current UI culture.
                        try
                        {
                            // The value is read as hexadecimal, so "/l 409" gives the culture
                            // identifier 1033.
                            int id = Convert.ToInt32(kvp.Value, 16);
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(id, true);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            App app = new App();
            app.InitializeComponent(); //ここ必須
            // Which window opens is decided here by the handler attached to Startup, which Run
            // raises.
            if(true == isAdminMode)
            { 
                app.Startup += App_StartupOperator;
            }
            else
            {
                app.Startup += new StartupEventHandler(App_StartupAdmin);
            }
            // Run blocks until the application shuts down; the Startup and Exit events are raised
            // on this same STA thread.
            app.Run();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (mutex != null)
            {
                // ReleaseMutex must be called from the thread that acquired the mutex; WaitOne ran
                // in Main on the thread that also runs the Application, and Exit is raised on that
                // thread.
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }

        private static void App_StartupAdmin(object sender, StartupEventArgs e)
        {
            // メインウィンドウ作成
            MainWindow window = new MainWindow();

            window.Show();
        }

        private static void App_StartupOperator(object sender,StartupEventArgs e)
        {
            // The window is shown without being set as MainWindow here.
            MainWindowSub window = new MainWindowSub();
            window.Show();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The arguments are parsed the same way as in Main with the empty-string sentinel; the
            // culture is set again here, and "/d" names the initial paper definition.
            var args = (e.Args).Concat(new[] { "" }).ToArray();
            //Languageプロパティの値を設定
            foreach (var kvp in
                new[] { "/l", "/L", "/d", "/D" }/*キー*/.ToDictionary(s => s.Substring(1)/*キーにする文字列を抽出*/,
                s => //値（キーの次の引数）
					args.SkipWhile(x => x != s).Skip(1).FirstOrDefault()))
            {
                if(string.Compare(kvp.Key, "l", true)==0)
                {
                    // 多言語化対応
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        try
                        {
                            int id = Convert.ToInt32(kvp.Value, 16);
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(id, true);
                        }
                        catch
                        {
                        }
                    }
                }

                if(string.Compare(kvp.Key, "d", true)==0)
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        // InitDotPaperName stays null unless a non-empty value follows "/d".
                        InitDotPaperName = kvp.Value;
                    }
                }
            }

            // OverrideMetadata may be called only once per type, so this block must run only once
            // per process; it makes every FrameworkElement use the current UI culture as its
            // default Language.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.IetfLanguageTag)));
            // DisplayLang takes the name of the parent culture, so "en-US" gives "en"; a neutral
            // culture has the invariant culture as parent, and its name is empty.
            Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
            //依据Languageプロパティ的值表示DisplayLang的值
            DisplayLang = (Thread.CurrentThread.CurrentUICulture.Parent.Name);

            // A missing "mode" setting returns null, which leaves IsGod false; the comparison is
            // case-sensitive.
            IsGod = ConfigurationManager.AppSettings["mode"] == "God";
        }

        /// <summary>
        /// インスタンス
        /// </summary>
        public static new App Current
        {
            get
            {
                // Hides Application.Current and returns null if the running Application is not an
                // App.
                return Application.Current as App;
            }
        }

        /// <summary>
        /// ファイル選択ダイアログ
        /// </summary>
        /// <param name="title">   タイトル   </param>
        /// <param name="in_filter">フィルター</param>
        public string SelectFile(string title, string in_initFolder = null, string in_filter = null)
        {

            // Uses the WinForms dialog; returns the chosen full path, or null when the user
            // cancels.
            var ofd = new System.Windows.Forms.OpenFileDialog
            {
                FileName = "",
            };
            //ダイアログの初期化ディレクトリ
            if (false == string.IsNullOrEmpty(in_initFolder))
            {
                ofd.InitialDirectory = in_initFolder;
            }
            //ダイアログのタイトル
            if (false == string.IsNullOrEmpty(title))
            {
                ofd.Title = title;
            }

            ofd.DefaultExt = "*.*";
            if (false == string.IsNullOrEmpty(in_filter))
            {
                ofd.Filter = in_filter;
            }
            else
            {
                // With no filter given, the dialog uses a single "*.*" entry that shows all files.
                ofd.Filter = "*.*|*.*";
            }

            //ファイル選択
            if (System.Windows.Forms.DialogResult.OK == ofd.ShowDialog())
            {
                return ofd.FileName;
            }

            //ファイルが選択されていなかった場合はヌルを返す
            return null;
        }

        /// <summary>
        /// ファイル選択ダイアログ
        /// </summary>
        /// <param name="title">   タイトル   </param>
        /// <param name="in_filter">フィルター</param>
        public string SelectSaveFile(string title, string in_initFolder = null, string in_filter = null,string in_filename = null,string in_title = null)
        {
            var ofd = new System.Windows.Forms.SaveFileDialog();
            //ダイアログの初期化ディレクトリ
            if (false == string.IsNullOrEmpty(in_initFolder))
            {
                ofd.InitialDirectory = in_initFolder;
            }
            //ダイアログのタイトル
            if (false == string.IsNullOrEmpty(title))
            {
                ofd.Title = title;
            }
            if (false == string.IsNullOrEmpty(in_filter))
            {
                ofd.Filter = in_filter;
            }
            else
            {
                ofd.Filter = "*.*|*.*";
            }
            if (false == string.IsNullOrEmpty(in_filename))
            {
                ofd.FileName = in_filename;
            }

            if (false == string.IsNullOrEmpty(in_title))
            {
                // When both titles are given, in_title wins because it is assigned after title.
                ofd.Title = in_title;
            }

           //ファイル選択
            if (System.Windows.Forms.DialogResult.OK == ofd.ShowDialog())
            {
                return ofd.FileName;
            }

            //ファイルが選択されていなかった場合はヌルを返す
            return null;
        }

        public void GetPrinterList(ref Dictionary<string, string> printerList, string modelname = "MIVOLIX SL-D500 Series")
        {
            // The caller's dictionary is cleared and refilled, mapping printer name to driver
            // name; the modelname argument does not change the query.
            printerList.Clear();

            //プリンタ一覧を取得
            using (ManagementObjectSearcher objMOS
                = new ManagementObjectSearcher(
                    string.Format("SELECT * FROM Win32_Printer")))
            using (ManagementObjectCollection objMOC = objMOS.Get())
            {
                try
                {
                    foreach (ManagementObject objMO in objMOC)
                    {
                        // A printer whose DriverName or Name property is null makes ToString throw
                        // NullReferenceException, which the ManagementException handler below does
                        // not catch.
                        string driverName = objMO.Properties["DriverName"].Value.ToString();
                        string printerName = objMO.Properties["Name"].Value.ToString();
                        if (false == string.IsNullOrEmpty(printerName))
                        {
                            // A duplicate printer name would make Add throw ArgumentException,
                            // which this handler does not catch.
                            printerList.Add(printerName, driverName);
                        }
                    }
                }
                catch (ManagementException ex)
                {
                    // On a WMI error the dictionary keeps whatever entries were added before the
                    // failure.
                    Console.WriteLine(ex.Message);
                }
            }
        }
        #endregion


        #region フィールド
        /// <summary>
        /// Mutex
        /// </summary>
        static Mutex mutex = new Mutex(false, "DX400MediaConfigTool");

        public readonly string DefaultDotPaperName = "DefaultPaperDefinition.paper";
        public readonly int    UnUseItemNum        = -1;
        public readonly int    PaperDefineMax      = 100;
        public readonly int    PaperRegistMax      = 10;
        public readonly int    UserDefinePaperMax  = 20;
        /// <summary>
        /// 880 to 899 inclusive is 20 IDs, the same count as UserDefinePaperMax.
        /// </summary>
        public readonly int    UserMediaIDMin      = 880;
        public readonly int    UserMediaIDMax      = 899;
        /// <summary>
        /// 770 to 799 inclusive is 30 IDs.
        /// </summary>
        public readonly int    LocalMediaIDMin     = 770;
        public readonly int    LocalMediaIDMax     = 799;

        /// <summary>
        /// The first character may not be whitespace, while later characters may include spaces, so
        /// "A 4" matches but " A" and the empty string do not; a trailing space is allowed.
        /// </summary>
        public readonly Regex UserMediaRegex = new Regex(@"^[a-zA-Z0-9#%&()+*/'-][a-zA-Z0-9#%&()+*/'\s-]*$");
        public readonly string[] InkDutyLevel = new string[]
                { "Draft", "Normal", "Quality" };

        /// <summary>
        /// These static tables are filled in Main before the App instance is created, so any
        /// instance code can read them.
        /// </summary>
        public static Dictionary<PrinterModel, List<string>> PrinterModels { get; private set; }
            = new Dictionary<PrinterModel, List<string>>();

        public static Dictionary<PrinterModel, List<string>> PrinterSizes { get; private set; }
            = new Dictionary<PrinterModel, List<string>>();
        #endregion
    }
}
