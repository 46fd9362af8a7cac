/*
 * Lets the user edit the paper definitions held in a zipped package. OpenFile extracts the package
 * to a temp folder, LoadMediaList turns its PaperDefinition.xml into MediaInfo items, and the
 * window binds to itself to show them as base and display lists. The user can add user media
 * copied from a base entry, reorder entries by swapping UINumbers, and enable or clear them.
 * MargeMedia rebuilds the MediaDefinition dictionary from the display list. Apply saves that
 * dictionary, re-zips the temp folder, writes an INI summary and runs ProgressDlg; Export zips the
 * same folder to a file the user picks. Both read PaperDefinitionPath, so an OpenFile call must
 * first have succeeded and filled TempPath.
 */
using BaseLibrary.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Globalization;
using System.IO.Compression;

namespace DormeBex
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Caps the enabled entries of the display list: checked at apply, shown in the import
        /// result message, and checked (for non-base entries) before a new one is added.
        /// </summary>
        public readonly int PaperDefineMaxNum = 10;
        /// <summary>
        /// Used only in the message shown when new FirmIDs run past UserMediaIDMax; 20 is the size
        /// of the 880–899 range.
        /// </summary>
        public readonly int UserDefineMaxNum = 20;

        /// <summary>
        /// FirmIDs from 880 through 899 are classed as user media on load, and btnAddMedia_Click
        /// hands them out in rising order.
        /// </summary>
        public readonly int UserMediaIDMin = 880;
        public readonly int UserMediaIDMax = 899;

        /// <summary>
        /// The first character must be a letter, a digit or one of # % &amp; ( ) + * / ' -, and
        /// later characters may also be whitespace. So a name cannot start with a space, and an
        /// empty string never matches.
        /// </summary>
        public readonly Regex UserMediaRegex = new Regex(@"^[a-zA-Z0-9#%&()+*/'-][a-zA-Z0-9#%&()+*/'\s-]*$");

        /// <summary>
        /// Level keys created for a user-edited entry that has no InkDuty dictionary; each gets the
        /// same duty value.
        /// </summary>
        public readonly string[] InkDutyLevel = new[] { "Draft", "Normal", "Quality" };

        /// <summary>
        /// Every entry LoadMediaList returned, in UINumber order; BaseMedias and DisplayMedias are
        /// filtered copies split on IsBaseMedia.
        /// </summary>
        ObservableCollection<MediaInfo> allMedias = new ObservableCollection<MediaInfo>();
        ObservableCollection<MediaInfo> baseMedias;
        ObservableCollection<MediaInfo> displayMedias;
        string mediaVersion;
        string dotPaperFilePath;
        double progressValue = 0.0;
        double progressMax = 100.0;
        bool processing = false;
        /// <summary>
        /// Incremented by btnAddMedia_Click for each added entry; OpenFile does not reset it.
        /// </summary>
        int userMedaNum;


        string ModeName
        {
            get
            {
                return "MIVOLIX SL-D1000";
            }
        }

        #region path
        /// <summary>
        /// Ends in a separator, so the paths below append file names to it directly.
        /// </summary>
        private string TempPath
        {
            get
            {
                return Path.GetTempPath() + @"MIVOLIX\SL-D1000 Series\Temp\PaperDefinition\";
            }
        }

        private string PaperDefinitionFileName
        {
            get { return "PaperDefinition.xml"; }
        }

        private string PaperDefinitionPath
        {
            get { return TempPath + PaperDefinitionFileName; }
        }

        public string TmpPaperDefFilePath
        {
            get
            {
                // Same folder as the definition file; Export writes the merged definition here
                // first and only then moves it over PaperDefinitionPath.
                return Path.GetDirectoryName(PaperDefinitionPath) + @"\tmpPaperDefinition.xaml";
            }
        }

        public string DriverPaperIniFile
        {
            get { return TempPath + @"\PaperDefinition.ini"; }
        }

        public string InterDotPaperPath
        {
            // The rebuilt package lands in the folder that holds the INI file, which is the
            // TempPath folder.
            get { return Path.GetDirectoryName(DriverPaperIniFile) + @"\PaperDefinition.paper"; }
        }

        public string InterDotPaperTmpPath
        {
            // One folder above InterDotPaperPath, so the archive is written outside the folder
            // being zipped and then moved in.
            get { return Path.GetDirectoryName(Path.GetDirectoryName(DriverPaperIniFile)) + @"\PaperDefinition.paper"; }
        }
        #endregion

        #region Property
        public ObservableCollection<MediaInfo> AllMedias
        {
            get { return allMedias; }
            set
            {
                // Equals is called on the incoming value, so it must not be null; for a collection
                // it compares references, so only a different instance raises the change notice.
                if (value.Equals(allMedias))
                    return;

                allMedias = value;
                NotifyPropertyChanged("AllMedias");
            }
        }

        public ObservableCollection<MediaInfo> BaseMedias
        {
            get { return baseMedias; }
            set
            {
                if (value.Equals(baseMedias))
                    return;

                baseMedias = value;
                NotifyPropertyChanged("BaseMedias");
            }
        }

        public ObservableCollection<MediaInfo> DisplayMedias
        {
            get { return displayMedias; }
            set
            {
                if (value.Equals(displayMedias))
                    return;

                displayMedias = value;
                NotifyPropertyChanged("DisplayMedias");
            }
        }

        public string MediaVersion
        {
            get
            {
                return mediaVersion;
            }

            set
            {
                if (value.Equals(mediaVersion))
                    return;

                mediaVersion = value;
                NotifyPropertyChanged("MediaVersion");
            }
        }

        public string DotPaperFilePath
        {
            get
            {
                return dotPaperFilePath;
            }

            set
            {
                // As with the other setters, a null value cannot be assigned here because Equals
                // is called on it.
                if (value.Equals(dotPaperFilePath))
                    return;

                dotPaperFilePath = value;
                NotifyPropertyChanged("DotPaperFilePath");
            }
        }

        public double ProgressValue
        {
            get
            {
                return progressValue;
            }

            set
            {
                if (value.Equals(progressValue))
                    return;

                progressValue = value;
                NotifyPropertyChanged("ProgressValue");
            }
        }

        public double ProgressMax
        {
            get
            {
                return progressMax;
            }

            set
            {
                if (value.Equals(progressMax))
                    return;

                progressMax = value;
                NotifyPropertyChanged("ProgressMax");
            }
        }

        public bool Processing
        {
            get
            {
                return processing;
            }

            set
            {
                if (value.Equals(processing))
                    return;

                processing = value;
                NotifyPropertyChanged("Processing");
            }
        }

        public int UserMedaNum
        {
            get
            {
                return userMedaNum;
            }

            set
            {
                // Changes only through this setter raise the notice; the ++ in btnAddMedia_Click
                // goes through it.
                if (value.Equals(userMedaNum))
                    return;

                userMedaNum = value;
                NotifyPropertyChanged("UserMedaNum");
            }
        }

        #endregion

        public MainWindow()
        {
            // The Loaded handler needs the window handle, which exists by then, to extend the
            // system menu.
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            // XAML bindings resolve against this window's own properties, such as DisplayMedias
            // and ProgressValue.
            this.DataContext = this;
        }

        // リストなどのオブジェクトの値を変更するときのイベント
        public event PropertyChangedEventHandler PropertyChanged;

        // プロパティが更新されたことをリストなどのオブジェクトにお知らせするメソッド
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // A package named at startup is tried first. Only if that file does not exist is the
            // default package beside the executable tried. If neither exists, the lists stay
            // unset.
            if (File.Exists(App.Current.InitDotPaperName))
            {
                // The result is not checked here, so a package that fails to load shows no message
                // at startup.
                OpenFile(App.Current.InitDotPaperName);
                return;
            }
            string defpath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), App.Current.DefaultDotPaperName);
            if (File.Exists(defpath))
                OpenFile(defpath);
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string path = App.Current.SelectFile(null, dirPath, Properties.Resources.Str_Com_CMFileFilter);
            // The dialog returns null or empty when cancelled.
            if(string.IsNullOrEmpty(path))
                    return;

            if (!OpenFile(path))
            {
                MessageBox.Show(this, Properties.Resources.Str_Msg_ErrorLoadCustomMedia, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string msg = string.Format(Properties.Resources.Str_Msg_ResultLoadCustomMedia, PaperDefineMaxNum);
            MessageBox.Show(this, msg, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private bool OpenFile(string srcpath)
        {
            // The package is extracted into a folder of its own, emptied first so files from an
            // earlier package do not mix with this one. A failed delete is ignored.
            string openPath = TempPath.TrimEnd('\\') + @"Open\";
            // Trimming the trailing separator before appending "Open\" makes this folder a sibling
            // of TempPath, not a child. The later delete of TempPath therefore leaves the
            // extracted files in place while they are being copied.
            if (Directory.Exists(openPath))
            {
                try { Directory.Delete(openPath, true); }
                catch { }
            }
            Directory.CreateDirectory(openPath);

            // True only when the archive held a file named exactly PaperDefinition.xml
            // (case-sensitive) at any depth; any exception while opening or extracting resets it.
            bool match = false;
            try
            {
                using (var archive = ZipFile.OpenRead(srcpath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Folder entries are skipped. Entries are extracted by file name only, so
                        // folder structure inside the archive is flattened. Files with the same
                        // name overwrite each other.
                        if (entry.Name.Length == 0)
                            continue;
                        entry.ExtractToFile(openPath + entry.Name, true);
                        if (entry.Name == PaperDefinitionFileName)
                            match = true;
                    }
                }
            }
            catch
            {
                match = false;
            }

            if (!match)
                return false;

            // read xml file
            string mversion = "";
            var medialist = new ObservableCollection<MediaInfo>();
            // A fresh collection is passed in, so an empty definition yields empty lists rather
            // than keeping the previous ones.
            if (!LoadMediaList(openPath + PaperDefinitionFileName, ref medialist, ref mversion))
            {
                return false;
            }
            // Only a package that loaded replaces the files in TempPath, so a failed import leaves
            // the current package's files with its list. A failed delete is ignored.
            if (Directory.Exists(TempPath))
            {
                try { Directory.Delete(TempPath, true); }
                catch { }
            }
            Directory.CreateDirectory(TempPath);
            // Only top-level files are copied, which is enough because extraction flattened the
            // archive.
            foreach (string file in Directory.GetFiles(openPath))
                File.Copy(file, TempPath + Path.GetFileName(file), true);
            AllMedias = medialist;
            // New collections are built so each setter sees a new instance and notifies; both keep
            // the UINumber order that LoadMediaList produced.
            BaseMedias = new ObservableCollection<MediaInfo>(AllMedias.Where(x => x.IsBaseMedia));
            DisplayMedias = new ObservableCollection<MediaInfo>(AllMedias.Where(x => !x.IsBaseMedia));

            // The path and version are updated only after a full load, so a failed import leaves
            // the window describing the previous package.
            DotPaperFilePath = srcpath;
            MediaVersion = mversion;
            return true;
        }

        /// <summary>
        /// Loads srcpath into the caller's PList. It keeps only the entries marked IsBaseMedia,
        /// then re-adds each enabled entry of userlist in list order. User-edited entries get the
        /// list's name and duty written over their definition. Returns false if the file does not
        /// load or has no MediaDefinition.
        /// </summary>
        private bool MargeMedia(string srcpath, ObservableCollection<MediaInfo> userlist, ref PList plist)
        {
            if (!plist.Load(srcpath))
                return false;
            if (!plist.ContainsKey("MediaDefinition"))
                return false;

            PList mediaDict = plist["MediaDefinition"];

            // deleate user definite papers
            PList bakMedias = (PList)mediaDict.Clone();
            // ToList snapshots the keys so the dictionary is not changed while it is being
            // enumerated.
            foreach (var o in mediaDict.Where(o => !mediaDict[o.Key].ContainsKey("IsBaseMedia")).ToList())
            {
                mediaDict.Remove(o.Key);
            }

            // get max UINumber of base papers
            int maxUINum = 0;
            // Every remaining base entry must carry a UINumber. Example: base entries numbered 1
            // to 5 give maxUINum 5, so the first re-added entry gets 6.
            foreach(string key in mediaDict.Keys)
            {
                if (mediaDict[key]["UINumber"] > maxUINum)
                {
                    maxUINum = mediaDict[key]["UINumber"];
                }
            }

            // check & get tree last index
            var enabledMedias = new ObservableCollection<MediaInfo>(userlist.Where(n => n.IsEnabled));
            // Non-base entries that are disabled or absent from userlist are not re-added, so they
            // drop out of the saved definition. This includes those LoadMediaList left out for
            // lacking a UINumber.
            int lastUINum = maxUINum + 1;
            foreach (var media in enabledMedias)
            {
                // The key has at least two digits: FirmID 5 becomes "05" and 881 stays "881",
                // matching how keys are stored.
                string key = media.FirmID.ToString("00");
                if (bakMedias.ContainsKey(key))
                {
                    mediaDict.Add(key, bakMedias[key].Clone());
                }
                else
                {
                    // A new user entry starts as a copy of its base paper's full definition, found
                    // through BaseMediaID, which it keeps as its own BaseMediaID.
                    mediaDict.Add(key, bakMedias[media.BaseMediaID.ToString("00")].Clone());
                    // Stored as a string key, the same form LoadMediaList reads back and int.Parse
                    // converts.
                    mediaDict[key]["BaseMediaID"] = media.BaseMediaID.ToString("00");
                }
                PList mediacell = mediaDict[key];
                // Post-increment: list order alone decides the new numbers, so the first enabled
                // entry gets maxUINum + 1, the next maxUINum + 2, and so on.
                mediacell["UINumber"] = lastUINum++;
                // Entries not edited in this session keep their stored definition apart from the
                // new UINumber.
                if (!media.IsUserEdit)
                    continue;

                if (mediacell.ContainsKey("InkDuty"))
                {
                    // The keys are copied to a list first so the Keys collection is not enumerated
                    // while its values change; every level gets the single duty value.
                    foreach (string d in new List<string>(mediacell["InkDuty"].Keys))
                        mediacell["InkDuty"][d] = media.InkDuty;
                }
                else
                {
                    PList inkDutyLevel = new PList();
                    foreach (string v in InkDutyLevel)
                        inkDutyLevel.Add(v, media.InkDuty);
                    mediacell.Add("InkDuty", inkDutyLevel);
                }
                // Dropping the marker makes the entry load as user or local media next time and
                // keeps IsBaseMedia out of its INI section.
                if (mediacell.ContainsKey("IsBaseMedia"))
                    mediacell.Remove("IsBaseMedia");
                if (!mediacell.ContainsKey("PaperLength"))
                    mediacell["PaperLength"] = 0;
                // Every language gets the same user-typed name.
                foreach (string v in new List<string>(mediacell["MediaName"].Keys))
                {
                    mediacell["MediaName"][v] = media.Name;
                }
            }
            return true;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // change UINumber
            if (DisplayMedias.Where(x => x.IsEnabled).Count() > PaperDefineMaxNum)
            {
                string msg0 = string.Format(Properties.Resources.Str_Msg_ErrorCustomMedia, PaperDefineMaxNum);
                MessageBox.Show(this, msg0, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // 確認ダイアログ
            if (MessageBox.Show(this, Properties.Resources.Str_Msg_QCustomMedia2, App.Current.AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            // The merge reads the definition currently in TempPath, which is overwritten below
            // with the merged result.
            PList plist = new PList();
            // A definition that failed to load or has no media, or one without a DeviceID, stops
            // the apply.
            if(!MargeMedia(PaperDefinitionPath, DisplayMedias, ref plist) || !plist.ContainsKey("DeviceID"))
            {
                MessageBox.Show(this, Properties.Resources.Str_Msg_ErrorProcess, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The window stays disabled until the write fails or the progress dialog returns.
            this.IsEnabled = false;
            try
            {
                // Order matters. The old INI and package are deleted before zipping so the new
                // archive holds neither. The archive is built one folder up and then moved into
                // TempPath.
                if (File.Exists(PaperDefinitionPath))
                    File.Delete(PaperDefinitionPath);
                plist.Save(PaperDefinitionPath);
                if (File.Exists(DriverPaperIniFile))
                    File.Delete(DriverPaperIniFile);
                if (File.Exists(InterDotPaperPath))
                    File.Delete(InterDotPaperPath);
                if (File.Exists(InterDotPaperTmpPath))
                    File.Delete(InterDotPaperTmpPath);
                ZipFile.CreateFromDirectory(TempPath, InterDotPaperTmpPath, CompressionLevel.Optimal, false);
                File.Move(InterDotPaperTmpPath, InterDotPaperPath);
            }
            catch
            {
                string msg1 = string.Format(Properties.Resources.Str_Msg_ErrorMainte, Properties.Resources.Str_Media_File, Properties.Resources.Str_Com_Create);
                MessageBox.Show(this, msg1, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                this.IsEnabled = true;
                return;
            }

            // Written in UTF-16 after the archive is built, so this INI is not part of the
            // package.
            using (StreamWriter writer = new StreamWriter(DriverPaperIniFile, false, Encoding.GetEncoding("utf-16")))
            {
                writer.WriteLine("[Header]");
                // DeviceID was checked above. MediaVersion and FormatVersion are read without a
                // check.
                writer.WriteLine("DeviceID=" + plist["DeviceID"]);
                writer.WriteLine("MediaVersion=" + plist["MediaVersion"]);
                writer.WriteLine("FormatVersion=" + plist["FormatVersion"]);

                // dynamic lets the nested PList values be indexed and converted at run time.
                dynamic mediaDefinition = plist["MediaDefinition"];
                foreach (string maindex in mediaDefinition.Keys)
                {
                    dynamic media = mediaDefinition[maindex];
                    // Entries without a UINumber, or with a negative one, get no section. An entry
                    // numbered 6 gets the header "[UINumber6]".
                    int uinum = -1;
                    if(media.ContainsKey("UINumber"))
                        uinum = media["UINumber"];
                    if(uinum < 0)
                        continue;
                    writer.WriteLine("[UINumber" + uinum + "]");
                    writer.WriteLine("MediaDefinition=" + maindex);
                    // An entry without MediaName gets only its header and MediaDefinition line.
                    if (media.ContainsKey("MediaName"))
                    {
                        dynamic medianames = media["MediaName"];
                        foreach (string lang in medianames.Keys)
                            writer.WriteLine("MediaName_" + lang + "=" + medianames[lang]);
                        if (media.ContainsKey("IsBaseMedia"))
                            writer.WriteLine("IsBaseMedia=true");
                        // Without a stored BaseMediaID the entry's own key is written, so base
                        // entries point to themselves.
                        string baseindex = media.ContainsKey("BaseMediaID") ? media["BaseMediaID"].ToString() : maindex;
                        writer.WriteLine("BaseMediaID=" + baseindex);
                        if (media.ContainsKey("InkDuty"))
                        {
                            foreach (string d in media["InkDuty"].Keys)
                                writer.WriteLine("InkDuty_" + d + "=" + media["InkDuty"][d]);
                        }
                        if (media.ContainsKey("Profile"))
                        {
                            foreach (string r in media["Profile"].Keys)
                                writer.WriteLine("Profile_" + r + "=" + media["Profile"][r]);
                        }
                        if (media.ContainsKey("Bi-DAdjustment"))
                        {
                            foreach (string l in media["Bi-DAdjustment"].Keys)
                                writer.WriteLine("Bi-DAdjustment_" + l + "=" + media["Bi-DAdjustment"][l]);
                        }
                        if (media.ContainsKey("PaperFeedAdjustment"))
                        {
                            foreach (string pfa in media["PaperFeedAdjustment"].Keys)
                                writer.WriteLine("Bi-PaperFeedAdjustment_" + pfa + "=" + media["PaperFeedAdjustment"][pfa]);
                        }
                        if (media.ContainsKey("PaperLength"))
                            writer.WriteLine("PaperLength=" + media["PaperLength"]);
                    }
                }
            }

            // The INI path is handed to the dialog. Its result is not checked: the window
            // re-enables and closes after it returns.
            ProgressDlg progress = new ProgressDlg() { Owner = this, CmdArg = DriverPaperIniFile};
            progress.ShowDialog();

            this.IsEnabled = true;
            Close();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Export();
        }

        private bool Export()
        {
            // The default name carries the current date and time down to the minute.
            string fileName = "SLD1000 -" + DateTime.Now.ToString("yyyyMMdd_HHmm") + ".paper";

            string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string path = App.Current.SelectSaveFile(null, initialDirectory, Properties.Resources.Str_Com_CMFileFilter, fileName, null);
            // Only null is treated as cancel here.
            if (path == null)
                return false;

            // The merge is written to a side file first, so a failed merge leaves
            // PaperDefinition.xml as it was. Unlike apply, export checks neither the enabled count
            // nor DeviceID.
            if(!ReWriteMediaList(PaperDefinitionPath, TmpPaperDefFilePath, DisplayMedias))
            {
                string msg1 = string.Format(Properties.Resources.Str_Msg_ErrorMainte, Properties.Resources.Str_Media_File, Properties.Resources.Str_Com_Create);
                MessageBox.Show(this, msg1, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            if (File.Exists(PaperDefinitionPath))
                File.Delete(PaperDefinitionPath);
            // Only after the side file exists does it replace the definition, so the archive below
            // contains the merged list.
            File.Move(TmpPaperDefFilePath, PaperDefinitionPath);
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
                ZipFile.CreateFromDirectory(TempPath, path, CompressionLevel.Optimal, false);
            }
            catch
            {
                string msg2 = string.Format(Properties.Resources.Str_Msg_ErrorMainte, Properties.Resources.Str_Media_File, Properties.Resources.Str_Com_Create);
                MessageBox.Show(this, msg2, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges the definition at srcpath with the given list and saves it to dstpath; srcpath
        /// itself is not rewritten.
        /// </summary>
        public bool ReWriteMediaList(string srcpath, string dstpath, ObservableCollection<MediaInfo> mediainfolist)
        {
            PList plist = new PList();
            if (!MargeMedia(srcpath, mediainfolist, ref plist))
                return false;
            plist.Save(dstpath);
            return true;
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            int index = lstPaper.SelectedIndex;
            // Covers the first row (0) and no selection (-1).
            if (index < 1)
                return;

            MediaInfo currentMedia = (MediaInfo)lstPaper.Items[index];
            MediaInfo aboveMedia = (MediaInfo)lstPaper.Items[index - 1];

            // Moving is done by swapping UINumbers with the neighbour and re-sorting. This relies
            // on the list showing DisplayMedias in UINumber order. Example: rows 6 and 7 with the
            // second selected swap to 7 and 6, so the selected row sorts first.
            int backup = currentMedia.UINumber;
            currentMedia.UINumber = aboveMedia.UINumber;
            aboveMedia.UINumber = backup;

            // A new collection makes the setter notify the list; the selection is restored
            // afterwards because the rebinding clears it.
            DisplayMedias = new ObservableCollection<MediaInfo>(from n in DisplayMedias orderby n.UINumber select n);
            lstPaper.SelectedItem = currentMedia;
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            int index = lstPaper.SelectedIndex;
            // Covers no selection and the last row, which has nothing below it.
            if (index < 0 || lstPaper.Items.Count - 1 <= index)
                return;

            MediaInfo currentMedia = (MediaInfo)lstPaper.Items[index];
            MediaInfo belowMedia = (MediaInfo)lstPaper.Items[index + 1];

            int backup = currentMedia.UINumber;
            currentMedia.UINumber = belowMedia.UINumber;
            belowMedia.UINumber = backup;

            DisplayMedias = new ObservableCollection<MediaInfo>(from n in DisplayMedias orderby n.UINumber select n);
            lstPaper.SelectedItem = currentMedia;
        }

        private void btnAddMedia_Click(object sender, RoutedEventArgs e)
        {
            int index = cmbBaseMedia.SelectedIndex;
            if (index < 0)
                return;

            // check media count
            if (DisplayMedias.Where(x => x.MediaType != MediaType.BaseMedia && x.IsEnabled).Count() >= PaperDefineMaxNum)
            {
                string msg0 = string.Format(Properties.Resources.Str_Msg_ErrorAddMedia, PaperDefineMaxNum);
                MessageBox.Show(this, msg0, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // ダイアログ確認
            string msg = Properties.Resources.Str_Msg_QOverWrite;
            if (MessageBox.Show(this, msg, App.Current.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // A clone is taken so the base entry shown in the combo box is left untouched.
            MediaInfo media = (MediaInfo)((MediaInfo)cmbBaseMedia.Items[index]).Clone();
            // When the display list is empty, numbering continues from the base entries.
            var medias = DisplayMedias.Count > 0 ? DisplayMedias : BaseMedias;
            int num = medias.OrderByDescending(i => i.UINumber).FirstOrDefault().UINumber + 1;
            var maxFirmIDMedia = medias.OrderByDescending(i => i.FirmID).FirstOrDefault();
            // New IDs follow the highest FirmID, disabled entries included. Gaps are never reused.
            // Example: a highest ID of 42 gives 880, 885 gives 886, and 899 gives 900, which fails
            // the check below.
            int firmid = maxFirmIDMedia.FirmID >= UserMediaIDMin ? maxFirmIDMedia.FirmID + 1 : UserMediaIDMin;
            
            // check media overflow
            if (firmid > UserMediaIDMax)
            {
                msg = string.Format(Properties.Resources.Str_Msg_ErrorAddMedia, UserDefineMaxNum);
                MessageBox.Show(this, msg, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Must run before FirmID is replaced, because it records the base entry's ID.
            media.BaseMediaID = media.FirmID;
            media.FirmID = firmid;
            // This UINumber only places the entry at the end of the list; MargeMedia renumbers it
            // on save.
            media.UINumber = num;
            // The slider value is truncated to an int.
            media.InkDuty = (int)sldDuty.Value;
            media.Name = txtUserMediaName.Text;
            media.IsEnabled = true;
            media.MediaType = MediaType.UserMedia;
            media.IsUserEdit = true;
            // Added to the existing collection, whose own change notice updates the list.
            DisplayMedias.Add(media);
            UserMedaNum++;

            lstPaper.SelectedItem = media;
            lstPaper.ScrollIntoView(lstPaper.SelectedItem);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // ToList forces the lazy Select to run, and the assignment inside it disables every
            // entry. A following apply then keeps only base entries.
            DisplayMedias.Select(x => x.IsEnabled = false).ToList();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A separator and an Export item are appended to the window's system menu. The item
            // carries EXPORT_MENU as its command ID.
            IntPtr hMenu = GetSystemMenu(new WindowInteropHelper(this).Handle, 0);
            AppendMenu(hMenu, MF_SEPARATOR, 0, null);
            AppendMenu(hMenu, 0, EXPORT_MENU, Properties.Resources.Str_Media_Export);
        }

        #region システムメニューへの項目追加
        const Int32 WM_SYSCOMMAND = 0x0112;
        const Int32 MF_SEPARATOR = 0x00000800;
        
        /// <summary>
        /// Command ID given to the added menu item and matched in the hook.
        /// </summary>
        const Int32 EXPORT_MENU = 100;

        HwndSource hwndSource;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The hook can be added only once the window has its Win32 source, which is why this
            // runs in OnSourceInitialized.
            hwndSource = PresentationSource.FromVisual(this) as HwndSource;

            if (null != hwndSource)
            {
                hwndSource.AddHook(new HwndSourceHook(hwndSourceHook));
            }
        }

        IntPtr hwndSourceHook(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // Only the added Export item triggers Export. handled is never set, so every message,
            // this one included, continues to normal processing.
            if (WM_SYSCOMMAND == msg && wParam.ToInt32() == EXPORT_MENU)
                Export();

            return IntPtr.Zero;
        }
        
        // Win32 functions
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, Int32 bRevert);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern Int32 AppendMenu(IntPtr hMenu, Int32 Flagsw, Int32 IDNewItem, string lpNewItem);

        #endregion

        /// <summary>
        /// Checks a name against the same pattern the window uses. MaxLength may add a length cap.
        /// </summary>
        public class UserMediaNameValidationRule : ValidationRule
        {
            public int MaxLength { get; set; }

            private readonly Regex UserMediaRegex = new Regex(@"^[a-zA-Z0-9#%&()+*/'-][a-zA-Z0-9#%&()+*/'\s-]*$");

            // Default constructor
            // This class can be used without setting any properties.
            public UserMediaNameValidationRule()
            {
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                var inputStr = value as string;

                // A null or non-string value is rejected with the same message as a pattern
                // mismatch.
                if (inputStr == null)
                {
                    return new ValidationResult(false, "input value should be a string");
                }
 
                if (!UserMediaRegex.IsMatch(inputStr))
                {
                    return new ValidationResult(false, "input value should be a string");
                }

                // A MaxLength left at 0 sets no limit.
                if (MaxLength > 0 && inputStr.Length > MaxLength)
                {
                    return new ValidationResult(false, "input value is too long");
                }

                return ValidationResult.ValidResult;
            }
        }

        private void txtUserMediaName_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t == null)
                return;

            // Builds the text as it would be after the typed input replaces the selection. The
            // keystroke is refused if the whole result would not match. Example: typing a space
            // into an empty box gives " ", which fails the first-character rule.
            string inputStr = t.Text.Remove(t.SelectionStart, t.SelectionLength).Insert(t.SelectionStart, e.Text);
            e.Handled = !UserMediaRegex.IsMatch(inputStr);
        }

        private void txtUserMediaName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string inputStr = ((TextBox)sender).Text;
            // Space is refused when the box is empty or the text already ends in a space. It looks
            // at the end of the text, not at the caret.
            if (inputStr.Length == 0 || inputStr.Last() == ' ')
            {
                if (e.Key == Key.Space)
                    e.Handled = true;
            }
        }
        private void txtUserMediaName_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste is blocked so text cannot enter without passing the per-keystroke check.
            if (e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }

        public bool LoadMediaList(string srcpath, ref ObservableCollection<MediaInfo> madiainfolist, ref string mediaVersion)
        {
            // The pattern is not anchored at the end; it only needs ".xml" to appear after the
            // first character.
            if (!Regex.IsMatch(srcpath, "^.+\\.xml"))
                return false;

            PList plist = new PList();
            try
            {
                if (!plist.Load(srcpath))
                    return false;
            }
            catch
            {
                return false;
            }

            // この順番で読み込む
            var medialist = new ObservableCollection<MediaInfo>();

            // 2014.03.12 FormatVersionが3始まりでない場合にエラーとする
            if (!plist.ContainsKey("FormatVersion"))
                return false;
            // FormatVersion must start with "3.", so "3.1" passes and "2.0" or "30" fails.
            if(!Regex.IsMatch(plist["FormatVersion"], "^3\\..*"))
                return false;

            // A definition without media, or with a non-numeric media key, is a load error.
            if (!plist.ContainsKey("MediaDefinition"))
                return false;
            dynamic mediaDefinition = plist["MediaDefinition"];
            foreach (string key in mediaDefinition.Keys)
            {
                // For a culture like "ja-JP" this gives the neutral "ja", tried afresh for each
                // entry.
                string lang = Thread.CurrentThread.CurrentUICulture.Parent.Name;
                dynamic media = mediaDefinition[key];
                int firmid;
                if (!int.TryParse(key, out firmid))
                    return false;
                int uinum = -1;
                if (media.ContainsKey("UINumber"))
                    uinum = media["UINumber"];
                MediaType type;
                // A stored IsBaseMedia marker wins. Otherwise FirmIDs 880–899 are user media, and
                // the rest are local media.
                if (media.ContainsKey("IsBaseMedia"))
                    type = MediaType.BaseMedia;
                else if (UserMediaIDMin <= firmid && firmid <= UserMediaIDMax)
                    type = MediaType.UserMedia;
                else
                    type = MediaType.LocalMedia;
                // Without a stored BaseMediaID the entry's own key is used, so a base entry is its
                // own base.
                string baseid = media.ContainsKey("BaseMediaID") ? media["BaseMediaID"] : key;
                bool isEnabled = true;

                // A non-base entry without a UINumber is left out of the list altogether. Base
                // entries are listed even when their UINumber is -1.
                if (type != MediaType.BaseMedia && uinum < 0)
                {
                     isEnabled = false;
                }
                else
                {
                    // Every listed entry must have MediaName, or the whole load fails.
                    if (!media.ContainsKey("MediaName"))
                        return false;

                    // check if contains lang or default lang (en?)
                    var lmedia = media["MediaName"];
                    // language not in lmedia than select default lang
                    if (!lmedia.ContainsKey(lang))
                    {
                        // The fallback is the app culture with '-' turned into '_', so "zh-CN"
                        // becomes "zh_CN", then "en".
                        lang = App.Current.Culture.Name;
                        lang = lang.Replace('-', '_');
                        if (!lmedia.ContainsKey(lang))
                            lang = "en";
                    }
                    string name = lmedia[lang];
                    int iniDuty = 0;
                    // Only the "Normal" level of InkDuty and of Profile is shown; a missing one
                    // gives 0 or "".
                    if (media.ContainsKey("InkDuty"))
                    {
                        dynamic inkDuty = media["InkDuty"];
                        if (inkDuty.ContainsKey("Normal"))
                            iniDuty = inkDuty["Normal"];
                    }

                    string iccp = "";
                    if (media.ContainsKey("Profile"))
                    {
                        dynamic profile = media["Profile"];
                        if (profile.ContainsKey("Normal"))
                            iccp = profile["Normal"];
                    }
                    int length = 0;
                    if (media.ContainsKey("PaperLength"))
                    {
                        length = media["PaperLength"];
                    }

                    medialist.Add(new MediaInfo
                    {
                        FirmID = int.Parse(key),
                        IsEnabled = isEnabled,
                        Name = name,
                        MediaType = type,
                        BaseMediaID = int.Parse(baseid),
                        UINumber = uinum,
                        InkDuty = iniDuty,
                        IccProfile = iccp,
                        PaperLength = length
                    });
                }


            }

            // With no listed entries the caller's collection is left as it was, yet true is
            // returned. Sorting by UINumber puts base entries that lack one (-1) first.
            if (medialist.Count > 0)
            {
                madiainfolist.Clear();
                foreach (var x in new ObservableCollection<MediaInfo>(from x in medialist orderby x.UINumber select x))
                {
                    madiainfolist.Add(x);
                }
            }

            // search MediaVersion
            if (plist.ContainsKey("MediaVersion"))
            {
                mediaVersion = plist["MediaVersion"];
            }
            return true;
        }
    }
}
