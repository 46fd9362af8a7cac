/*
 * Edits a list of printer media definitions that travel as zip ".paper" packages. OpenFile
 * extracts a package into a per-model temp folder, and LoadMediaList turns its PaperDefinition.xml
 * property list into MediaInfo objects in AllMedias, which the commands then edit, reorder, add to
 * and remove from. Save and Send renumber the enabled media, write the list back through
 * SaveMediaList into a temporary definition, and let DoZip pack it with the referenced ICC
 * profiles. Send also writes a UTF-16 ini file from the same tree and hands it to a progress
 * dialog. The temp folder under TempPath is shared by these steps, so SaveMediaList must run
 * before DoZip.
 */
using BaseLibrary.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace CustomMediaTool3
{
    /// <summary>
    /// Holds the edited media list and the header values (DeviceID, MediaVersion, FormatVersions)
    /// between an open and a save or send. Each command property builds its RelayCommand on first
    /// read and reuses it afterwards.
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {
        /// <summary>
        /// The list every command edits. Adds, removes, moves and clears on it raise notifications
        /// for AllMedias, SortedAllMedias and LocalAndUserMedias through OnMediaCollectionChanged.
        /// </summary>
        private DispatchObservableCollection<MediaInfo> allMedias;
        /// <summary>
        /// Starts as a fresh MediaInfo, not null, so members that read CurrentMedia before any
        /// selection still get an object.
        /// </summary>
        MediaInfo currentMedia = new MediaInfo();
        private string deviceID;
        /// <summary>
        /// Raised by one on each successful AddUserMedia or AddLocalMedia; nothing in this class
        /// lowers or resets it.
        /// </summary>
        private int userMedaNum;
        private string mediaVersion;
        /// <summary>
        /// OpenFile stores the full source path here, while Save stores only the chosen file name.
        /// </summary>
        private string dotPaperFilePath;
        private string statusBarMsg;

        private PrinterModel currentModel;
        /// <summary>
        /// FilteredPrinterList compares the values with the current model's name and passes the
        /// keys through unchanged.
        /// </summary>
        Dictionary<string, string> printerList = new Dictionary<string, string>();
        /// <summary>
        /// Holds the header FormatVersion split at '.'. Save and Send join it back, e.g. "3.1"
        /// becomes ["3", "1"] and then "3.1" again.
        /// </summary>
        List<string> formatVersions = new List<string>();

        private RelayCommand<UIElement> closeCommand;
        private RelayCommand<object> openFileCommand;
        private RelayCommand newFileCommand;
        private RelayCommand<UIElement> setEnNameCommand;
        private RelayCommand<object[]> applyCommand;
        private RelayCommand selectClearCommand;
        private RelayCommand saveCommand;
        private RelayCommand<UIElement> sendCommand;
        private RelayCommand<object[]> selectICCCommand;
        private RelayCommand<UIElement> orderUpCommand;
        private RelayCommand<UIElement> orderDownCommand;
        private RelayCommand<object[]> addUserMediaCommand;
        private RelayCommand<object[]> addLocalMediaCommand;
        private RelayCommand removeMediaCommand;

        public MainWindowViewModel()
        {
            // The list is created before the handler is attached, so every later change to it
            // reaches the bound views.
            allMedias = new DispatchObservableCollection<MediaInfo>();
            allMedias.CollectionChanged += OnMediaCollectionChanged;
            // Picks the first key of App.PrinterModels. With no models, FirstOrDefault yields a
            // default pair, so the model becomes default(PrinterModel).
            this.CurrentModel = App.PrinterModels.FirstOrDefault().Key;
        }

        #region プロパティ
        /// <summary>
        /// Model名
        /// </summary>
        private string ModeName
        {
            get
            {
                // Fixed folder segment that only TempPath uses, giving each model its own temp
                // folder.
                return "DRAVONOR\\DX400";
            }
        }

        /// <summary>
        /// 一時フォルダ
        /// </summary>
        private string TempPath
        {
            get
            {
                // Path.GetTempPath ends with a separator, so the result is
                // "<temp>DRAVONOR\DX400\Temp\CustomMediaTool\" with a trailing backslash. The
                // other paths rely on that backslash and append file names directly.
                return string.Format("{0}{1}\\Temp\\CustomMediaTool\\", Path.GetTempPath(), this.ModeName);
            }
        }
        /// <summary>
        /// PaperDefinitionのファイル名
        /// </summary>
        private string PaperDefinitionFileName
        {
            get
            {
                return "PaperDefinition.xml";
            }
        }
        /// <summary>
        /// パスを含んだPaperDefinitionのファイル
        /// </summary>
        private string PaperDefinitionPath
        {
            get
            {
                // Plain concatenation works because TempPath already ends with a backslash.
                return this.TempPath + this.PaperDefinitionFileName;
            }
        }
        /// <summary>
        /// 一時保存用PaperDefinitionのパス
        /// </summary>
        public string TmpPaperDefFilePath
        {
            get
            {
                // Save and Send write the temporary definition here through SaveMediaList, and
                // DoZip copies it into the package under the name PaperDefinition.xml.
                return Path.GetDirectoryName(this.PaperDefinitionPath) + "\\tmpPaperDefinition.xaml";
            }
        }
        /// <summary>
        /// 中間ファイルのパス
        /// </summary>
        public string DriverPaperIniFile
        {
            get
            {
                // Send writes the UTF-16 ini file here and passes its path to the progress dialog.
                return this.TempPath + "\\PaperDefinition.ini";
            }
        }
        /// <summary>
        /// 中間ファイルのフォルダ
        /// </summary>
        public string InterDotPaperPath
        {
            get
            {
                // The package that Send builds goes into the same folder as the ini file.
                return Path.GetDirectoryName(DriverPaperIniFile) + "\\PaperDefinition.paper";
            }
        }
        /// <summary>
        /// 中間ファイルのパス
        /// </summary>
        public string InterDotPaperTmpPath
        {
            get
            {
                // Two GetDirectoryName calls climb one folder above the one holding the ini file,
                // so this path lies in the parent of the temp folder.
                return Path.GetDirectoryName(Path.GetDirectoryName(DriverPaperIniFile)) + "\\PaperDefinition.paper";
            }
        }
        /// <summary>
        /// 表示しているメディアすべて
        /// </summary>
        public DispatchObservableCollection<MediaInfo> AllMedias
        {
            get
            {
                return allMedias;
            }
            set
            {
                // Assigning the same instance again returns early and raises nothing.
                if (value.Equals(this.allMedias))
                {
                    return;
                }
                allMedias = value;
                // The two derived lists are rebuilt from allMedias on every read, so they are
                // notified together with AllMedias.
                this.OnPropertyChanged("AllMedias");
                this.OnPropertyChanged("SortedAllMedias");
                this.OnPropertyChanged("LocalAndUserMedias");
            }
        }
        /// <summary>
        /// 表示用(UINumberを考慮)
        /// </summary>
        public DispatchObservableCollection<MediaInfo> SortedAllMedias
        {
            get
            {
                // Builds a new collection on every read, sorted by UINumber; the order of
                // allMedias itself is unchanged. OrderBy is stable, so media with equal UINumbers
                // keep their list order. The snapshot shares the MediaInfo objects, so edits to an
                // item show in both.
                return new DispatchObservableCollection<MediaInfo>(allMedias.OrderBy(i => i.UINumber));
            }
        }

        /// <summary>
        /// 表示用(Local & User defined)
        /// </summary>
        public DispatchObservableCollection<MediaInfo> LocalAndUserMedias
        {
            get
            {
                // Leaves out base media. Like SortedAllMedias, it is a fresh snapshot on each read
                // that shares the same MediaInfo objects.
                return new DispatchObservableCollection<MediaInfo>(allMedias.Where(x => x.IsBaseMedia==false));
            }
        }



        /// <summary>
        /// 表示対象の選択済みメディア情報
        /// </summary>
        public MediaInfo CurrentMedia
        {
            get
            {
                return currentMedia;
            }
            set
            {
                // There is no equality check, so assigning the same medium still raises both
                // notifications. OrderUp and OrderDown assign the moved item after Move, which
                // raises them again.
                currentMedia = value;
                this.OnPropertyChanged("CurrentMedia");
                // CurrentBaseMediaName depends on CurrentMedia.BaseMediaID, so it is notified here
                // too.
                this.OnPropertyChanged("CurrentBaseMediaName");
            }
        }
        /// <summary>
        /// CMファイル検出時のベースメディア名
        /// </summary>
        public string CurrentBaseMediaName
        {
            get
            {
                // Finds the medium whose FirmID equals the current medium's BaseMediaID; e.g.
                // BaseMediaID 5 finds the medium with FirmID 5. The first match wins, and the
                // result is null when nothing matches, e.g. for the BaseMediaID -1 that
                // LoadMediaList gives items without one.
                var result = allMedias.FirstOrDefault(x => x.FirmID == this.CurrentMedia.BaseMediaID);
                if (result == null)
                {
                    return null;
                }
                return result.Name;
            }
        }
        /// <summary>
        /// handle model name
        /// </summary>
        public PrinterModel CurrentModel
        {
            get
            {
                return currentModel;
            }
            set
            {
                currentModel = value;
                // CurrentModelName is derived from the model, so it is notified here.
                // FilteredPrinterList and PrinterSizes are raised by UpdatePrinterList instead.
                this.OnPropertyChanged("CurrentModel");
                this.OnPropertyChanged("CurrentModelName");
            }
        }
        /// <summary>
        /// handle model name
        /// </summary>
        public string CurrentModelName
        {
            get
            {
                // Each App.PrinterModels value is a string array. FilteredPrinterList compares
                // element 0 with printer list values, and OpenFile compares element 1 with the
                // header DeviceID.
                return App.PrinterModels[this.CurrentModel][0];
            }
        }
        /// <summary>
        /// プリンタモデルデバイスIDリスト
        /// </summary>
        public Dictionary<string, string> PrinterList
        {
            get
            {
                return printerList;
            }
            set
            {
                if (value.Equals(this.printerList))
                {
                    return;
                }
                printerList = value;
                this.OnPropertyChanged("PrinterList");
                this.OnPropertyChanged("FilteredPrinterList");
            }
        }
        /// <summary>
        /// プリンタモデルデバイスIDリスト
        /// </summary>
        public Dictionary<string, string> FilteredPrinterList
        {
            get
            {
                // Example: if element 0 for the current model is "X", only printer entries whose
                // value is "X" remain, with their keys unchanged.
                var modelname = App.PrinterModels[this.CurrentModel][0];
                return this.PrinterList
                .Where(x => x.Value == modelname)
                .ToDictionary(y => y.Key, y => y.Value);
            }
        }

        /// <summary>
        /// プリンタモデル印刷サイズリスト
        /// </summary>
        public List<string> PrinterSizes
        {
            get
            {
                // When no key matches, FirstOrDefault over the pairs returns a default pair whose
                // Value is null, and that case is returned as null.
                var result = App.PrinterSizes.FirstOrDefault(o => o.Key == this.CurrentModel);
                if (result.Value == null)
                {
                    return null;
                }
                return result.Value;
            }
        }
        /// <summary>
        /// DeviceID
        /// </summary>
        public string DeviceID
        {
            get
            {
                return deviceID;
            }
            set
            {
                // Setting the same text again raises no notification.
                if (value.Equals(this.deviceID))
                {
                    return;
                }
                this.deviceID = value;
                this.OnPropertyChanged("DeviceID");
            }
        }
        /// <summary>
        /// ユーザー定義メディアの数
        /// </summary>
        public int UserMedaNum
        {
            get
            {
                return userMedaNum;
            }
            set
            {
                // Setting the same count again raises no notification.
                if (value.Equals(this.userMedaNum))
                {
                    return;
                }

                this.userMedaNum = value;
                this.OnPropertyChanged("UserMedaNum");
            }
        }
        /// <summary>
        /// MediaVersion
        /// </summary>
        public string MediaVersion
        {
            get
            {
                return mediaVersion;
            }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                mediaVersion = value;
                this.OnPropertyChanged("MediaVersion");
            }
        }

        /// <summary>
        /// FormatVersion
        /// </summary>
        public List<string> FormatVersions
        {
            get
            {
                return formatVersions;
            }
            set
            {
                // OpenFile assigns a new list, so this always notifies there. Clear calls on the
                // existing list, as in OpenFile and MediaClear, raise nothing on their own.
                if (value.Equals(this.formatVersions))
                {
                    return;
                }
                formatVersions = value;
                this.OnPropertyChanged("FormatVersions");
            }
        }
        /// <summary>
        /// DotPaperFilePath
        /// </summary>
        public string DotPaperFilePath
        {
            get
            {
                return dotPaperFilePath;
            }
            set
            {
                if (value.Equals(this.dotPaperFilePath))
                {
                    return;
                }
                dotPaperFilePath = value;
                this.OnPropertyChanged("DotPaperFilePath");
                // DotPaperFileName is derived from this path, so it is notified with it.
                this.OnPropertyChanged("DotPaperFileName");
            }
        }
        /// <summary>
        /// DotPaperFileName
        /// </summary>
        public string DotPaperFileName
        {
            get
            {
                // A null or empty path, such as the "" set by MediaClear, gives null rather than
                // an empty name.
                if (string.IsNullOrEmpty(this.dotPaperFilePath))
                {
                    return null;
                }
                // "C:\x\a.paper" gives "a.paper". After Save, which stores a bare file name, the
                // name comes back unchanged.
                return Path.GetFileName(dotPaperFilePath);
            }
        }

        public string StatusBarMsg
        {
            get
            {
                return statusBarMsg;
            }
            set
            {
                // Repeating the same status text raises no change.
                if (value.Equals(this.statusBarMsg))
                {
                    return;
                }
                statusBarMsg = value;
                this.OnPropertyChanged("StatusBarMsg");
            }
        }

        public string Messsage { get; set; }
        #endregion
        /// <summary>
        /// Runs on every add, remove, move or clear of allMedias and re-raises the three list
        /// names, so the views rebuild the sorted and filtered snapshots.
        /// </summary>
        private void OnMediaCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("AllMedias");
            this.OnPropertyChanged("SortedAllMedias");
            this.OnPropertyChanged("LocalAndUserMedias");
        }
        #region コマンド
        /// <summary>
        /// 閉じるコマンド
        /// </summary>
        public RelayCommand<UIElement> CloseCommand
        {
            // The ?? assignment creates the command on the first read and returns the cached one
            // afterwards; the other command properties follow the same pattern.
            get { return this.closeCommand ?? (this.closeCommand = new RelayCommand<UIElement>(Close)); }
        }
        /// <summary>
        /// 閉じるコマンド
        /// </summary>
        private void Close(UIElement parameter)
        {
            // The parameter is any element inside the window; Window.GetWindow finds the window
            // that hosts it, and that window is closed.
            var window = Window.GetWindow(parameter);
            window.Close();
        }

        /// <summary>
        /// OpenFileCommand
        /// </summary>
        public RelayCommand<object> OpenFileCommand
        {
            get { return openFileCommand ?? (openFileCommand = new RelayCommand<object>(OpenFile)); }
        }
        /// <summary>
        /// OpenFileCommand
        /// </summary>
        private void OpenFile(object param)
        {
            // The file dialog opens in the user's Documents folder.
            var MyDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // A null or empty result means the dialog was cancelled, which ends the command with
            // no message.
            var srcpath = App.Current.SelectFile(null, MyDocPath, Properties.Resources.Str_Com_CMFileFilter);
            if (string.IsNullOrEmpty(srcpath))
            {
                return;
            }
            // The object parameter is cast to bool? and compared with false. Null and true both
            // turn on automatic model selection; only an explicit false keeps the current model
            // and requires the package DeviceID to match it.
            if (!this.OpenFile(srcpath,((bool?)param!=false)))
            {
                MessageBox.Show(Properties.Resources.Str_Msg_ErrorLoadCustomMedia, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// NewFileCommand
        /// </summary>
        public RelayCommand NewFileCommand
        {
            get { return newFileCommand ?? (newFileCommand = new RelayCommand(NewFile)); }
        }
        /// <summary>
        /// NewFileCommand
        /// </summary>
        public void NewFile()
        {
            // The default package path is "<assembly
            // folder>\Resource\<CurrentModel.ToString()>\<DefaultDotPaperName>".
            var srcpath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),"Resource\\" + CurrentModel.ToString() + "\\" + App.Current.DefaultDotPaperName);
            // If the default file is missing, nothing happens and the current list stays.
            // Otherwise it is opened with the model taken from its header, and a failed load shows
            // no message here.
            if( File.Exists(srcpath))
            {
                OpenFile(srcpath,true);
            }
        }

        /// <summary>
        /// SetEnNameCommand
        /// </summary>
        public RelayCommand<UIElement> SetEnNameCommand
        {
            get { return setEnNameCommand ?? (setEnNameCommand = new RelayCommand<UIElement>(SetEnName)); }
        }
        /// <summary>
        /// SetEnNameCommand
        /// </summary>
        private void SetEnName(UIElement parameter)
        {
            // The parameter must be the DataGrid of localized names. In each row, cell 0 holds a
            // TextBox named "Lang" and cell 1 holds one named "LocalizedName".
            DataGrid dg = (DataGrid)parameter;
            DataGridCellsPresenter dgCellsPresenter;
            DataGridCell dgCell;

            var EnName = string.Empty;
            // Rows are read through the generator's containers, so they must already be generated;
            // ContainerFromIndex returns null for rows that are not.
            for (int i = 0; i < dg.Items.Count; i++)
            {
                dgCellsPresenter = GetVisualChild<DataGridCellsPresenter>((DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(i));
                dgCell = (DataGridCell)dgCellsPresenter.ItemContainerGenerator.ContainerFromIndex(0);
                var item = FindVisualChild<TextBox>(dgCell, "Lang");
                // The first row whose language is "en" supplies the name and ends the search.
                if (item.Text == "en")
                {
                    var dgCell2 = (DataGridCell)dgCellsPresenter.ItemContainerGenerator.ContainerFromIndex(1);
                    EnName = FindVisualChild<TextBox>(dgCell2, "LocalizedName").Text;
                    break;
                }
            }
            // With no "en" row, or an empty name in it, nothing changes.
            if (string.IsNullOrEmpty(EnName))
            {
                return;
            }
            // The second pass writes the English name into every row's LocalizedName box,
            // including the "en" row. Only the TextBox text changes here; UpdateDatagrid, which
            // Apply calls, pushes those boxes to their bindings.
            for (int i = 0; i < dg.Items.Count; i++)
            {
                dgCellsPresenter = GetVisualChild<DataGridCellsPresenter>((DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(i));
                dgCell = (DataGridCell)dgCellsPresenter.ItemContainerGenerator.ContainerFromIndex(1);
                FindVisualChild<TextBox>(dgCell, "LocalizedName").Text = EnName;
            }
        }

        /// <summary>
        /// ApplyCommand
        /// </summary>
        public RelayCommand<object[]> ApplyCommand
        {
            get { return applyCommand ?? (applyCommand = new RelayCommand<object[]>(Apply)); }
        }
        /// <summary>
        /// UpdateDatagrid
        /// </summary>
        public bool UpdateDatagrid(DataGrid element)
        {
            // updatedatagrid
            {
                DataGridCellsPresenter dgCellsPresenter;
                DataGridCell dgCell;
                TextBox control;
                for (int i = 0; i < element.Items.Count; i++)
                {
                    // Each row's cells presenter gives access to the cell of every column.
                    dgCellsPresenter = GetVisualChild<DataGridCellsPresenter>((DataGridRow)element.ItemContainerGenerator.ContainerFromIndex(i));
                    for (int j = 0; j < element.Columns.Count; j++)
                    {
                        dgCell = (DataGridCell)dgCellsPresenter.ItemContainerGenerator.ContainerFromIndex(j);
                        // Only cells holding a TextBox named "LocalizedName" are pushed; the
                        // search returns null for the other columns, which are skipped.
                        control = FindVisualChild<TextBox>(dgCell, "LocalizedName");
                        if (control != null)
                        {
                            // UpdateSource copies the box's current text into its binding source.
                            BindingOperations.GetBindingExpression(control, TextBox.TextProperty).UpdateSource();
                        }
                    }
                }
            }
            // Refreshing the default view of AllMedias reapplies its sorting and filtering, so the
            // views show the changed values.
            CollectionViewSource.GetDefaultView(this.AllMedias).Refresh();
            return true;
        }
        /// <summary>
        /// Searches depth first: each child is tested, and if it is not a T its whole subtree is
        /// searched before the next sibling. Returns the first match in that order, or null when
        /// there is none.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            Visual child;
            T correctlyTyped = null;

            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(parent); i < count; i++)
            {
                child = VisualTreeHelper.GetChild(parent, i) as Visual;

                correctlyTyped = child as T;
                if (correctlyTyped == null)
                {
                    correctlyTyped = GetVisualChild<T>(child);
                }
                if (correctlyTyped != null)
                {
                    break;
                }
            }

            return correctlyTyped;
        }
        /// <summary>
        /// Works like GetVisualChild but also needs FrameworkElement.Name to equal name. The
        /// starting object is never tested, only its descendants, depth first.
        /// </summary>
        public T FindVisualChild<T>(DependencyObject obj, string name) where T : DependencyObject
        {
            // An object with no children returns null without entering the loop.
            if (0 < VisualTreeHelper.GetChildrenCount(obj))
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    FrameworkElement element = child as FrameworkElement;

                    // A name match needs a FrameworkElement. A T that is not one, or has another
                    // name, is passed over, but its subtree is still searched.
                    if (child != null && child is T && element != null && element.Name == name)
                    {
                        return (T)child;
                    }

                    T childOfChild = FindVisualChild<T>(child, name);

                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Applyコマンド
        /// </summary>
        private void Apply(object[] parameter)
        {
            // The view passes a fixed ten-slot array: 0 enabled, 1 base flag, 2 FirmID text, 3
            // paper length text, 4 to 6 Draft, Normal and Quality text, 7 base media ID, 8 ICC
            // profile path, 9 the names DataGrid.
            var IsEnabled = (bool?)parameter[0];
            var IsBaseMedia = (bool?)parameter[1];
            var FirmID_str = (string)parameter[2];
            var Draft_str = (string)parameter[4];
            var Normal_str = (string)parameter[5];
            var Quality_str = (string)parameter[6];
            var PaperLength_str = (string)parameter[3];
            // Slot 7 must hold a boxed int, or the unboxing throws.
            var BaseMediaID = (int)parameter[7];
            var IccProfilePath = (string)parameter[8];
            var element = (DataGrid)parameter[9];
            int FirmID;
            // FirmID is the only field checked strictly. Empty or non-numeric text shows an error
            // and returns before the medium is touched.
            if (string.IsNullOrEmpty(FirmID_str) || !int.TryParse(FirmID_str, out FirmID))
            {
                MessageBox.Show(CustomMediaTool3.Properties.Resources.Str_Msg_ErrorInput, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                this.StatusBarMsg = Properties.Resources.Str_Msg_ErrorUpdate;
                return;
            }
            int Draft;
            // Ink duty and paper length text that does not parse quietly becomes 0; e.g. "abc" or
            // "" gives Draft 0.
            if(!int.TryParse(Draft_str, out Draft))
            {
                Draft = 0;
            }
            int Normal;
            if(!int.TryParse(Normal_str, out Normal))
            {
                Normal = 0;
            }
            int Quality;
            if(!int.TryParse(Quality_str, out Quality))
            {
                Quality = 0;
            }
            int PaperLength;
            if(!int.TryParse(PaperLength_str, out PaperLength))
            {
                PaperLength = 0;
            }
            // Changes go straight onto the selected object, so the list and the views see them
            // without a copy.
            MediaInfo media = this.CurrentMedia;
            // A null IsEnabled slot counts as disabled.
            media.IsEnabled = (IsEnabled==true);
            // Enabling a medium that carries the unused marker gives it the largest UINumber in
            // the list plus one, e.g. 5 when the largest is 4, which sorts it last. Disabling sets
            // the marker. A medium that is already enabled keeps its number.
            if (media.IsEnabled && media.UINumber == App.Current.UnUseItemNum)
            {
                var maxUINumber = this.AllMedias.OrderByDescending(i => i.UINumber).FirstOrDefault();
                media.UINumber = maxUINumber.UINumber + 1;
            }
            else if (!media.IsEnabled && media.UINumber != App.Current.UnUseItemNum)
            {
                media.UINumber = App.Current.UnUseItemNum;
            }
            // A base medium keeps no ink duties or paper length of its own, and its BaseMediaID
            // becomes its own FirmID. With InkDuty empty, SaveMediaList writes no InkDuty block
            // for it.
            if (IsBaseMedia == true)
            {
                media.InkDuty.Clear();
                media.PaperLength = 0;
                media.BaseMediaID = FirmID;
            }
            else
            {
                // An empty list gets three entries in the order Draft, Normal, Quality. Otherwise
                // indexes 0 to 2 are overwritten, which needs at least three entries.
                if (media.InkDuty.Count == 0)
                {
                    media.InkDuty.Add(Draft);
                    media.InkDuty.Add(Normal);
                    media.InkDuty.Add(Quality);
                }
                else
                {
                    media.InkDuty[0] = Draft;
                    media.InkDuty[1] = Normal;
                    media.InkDuty[2] = Quality;
                }
                media.PaperLength = PaperLength;
                media.BaseMediaID = BaseMediaID;
            }

            // FirmID is set after the branches; a base medium got the same parsed FirmID as its
            // BaseMediaID above.
            media.FirmID = FirmID;
            media.IccProfilePath = IccProfilePath;
            // Pushes the edited localized names from the grid into their bindings and refreshes
            // the view.
            this.UpdateDatagrid(element);
            this.StatusBarMsg = Properties.Resources.Str_Msg_Update;
        }

        /// <summary>
        /// SelecClearクリアコマンド
        /// </summary>
        public RelayCommand SelectClearCommand
        {
            // Runs SelectClear, which sets IsEnabled to false on every non-base medium. Its Select
            // lambda makes the assignment and ToList forces the lazy query to run, so the
            // assignments really happen. Base media keep their flag, and no UINumber changes.
            get { return selectClearCommand ?? (selectClearCommand = new RelayCommand(SelectClear)); }
        }
        /// <summary>
        /// 選択クリアコマンド
        /// </summary>
        private void SelectClear()
        {
            // 選択出力情報
            AllMedias
                       .Where(m => !m.IsBaseMedia)
                       .Select(x => x.IsEnabled = false)
                       .ToList<bool>();
        }

        /// <summary>
        /// Saveコマンド
        /// </summary>
        public RelayCommand SaveCommand
        {
            get { return saveCommand ?? (saveCommand = new RelayCommand(Save)); }
        }
        /// <summary>
        /// Saveコマンド
        /// </summary>
        public void Save()
        {
            // An empty list means there is nothing to save; the method returns with no message.
            if (AllMedias.Count == 0)
            {
                return;
            }
            // 同ID登録チェック
            var checkList = AllMedias.GroupBy(x => x.FirmID).Where(idgroup => idgroup.Count() > 1).Select(group => group.Key).ToList();
            // FirmIDs become the keys of MediaDefinition in SaveMediaList, so any FirmID held by
            // more than one medium, e.g. two media with 300, stops the save.
            if (checkList.Count > 0)
            {
                System.Windows.MessageBox.Show(CustomMediaTool3.Properties.Resources.Str_Msg_ErrorDuplicate, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                this.StatusBarMsg = Properties.Resources.Str_Msg_ErrorSave;
                return;
            }

            // The suggested name is DeviceID with "Series" removed, then "-", a minute timestamp
            // and ".paper"; e.g. "ABC Series" gives "ABC -" followed by the timestamp.
            var initialfilename = DeviceID.Replace("Series", "");
            initialfilename = initialfilename + "-" + DateTime.Now.ToString("yyyyMMdd_HHmm") + ".paper";

            var DesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // The save dialog opens on the desktop, and a null result means cancelled.
            var destfilepath = App.Current.SelectSaveFile(null, DesktopPath, Properties.Resources.Str_Com_CMFileFilter, initialfilename, null);
            if (destfilepath == null)
            {
                return;
            }
            // create dotpaper
            Header header = new Header();
            // Header values come from the last open; FormatVersions are joined with '.', e.g.
            // ["3", "1"] gives "3.1".
            header.DeviceID = this.DeviceID;
            header.FormatVersion = String.Join(".", this.FormatVersions.ToArray());
            header.MediaVersion = this.MediaVersion;
            // renumbering
            int uinumber = 1;
            // Numbers the media in list order, not by their old UINumber. Enabled media get 1, 2,
            // 3 and so on, while media carrying the unused marker keep it; e.g. [A 5, B unused, C
            // 2] becomes A 1, B unused, C 2.
            foreach (MediaInfo element in AllMedias)
            {
                if (element.UINumber != App.Current.UnUseItemNum)
                {
                    element.UINumber = uinumber++;
                }
            }
            PList media = new PList();
            // SaveMediaList writes the temporary definition that DoZip copies, and fills media,
            // passed by ref, with the header and MediaDefinition tree. Save needs only the file,
            // and Send reads the tree back.
            if (!SaveMediaList(this.TmpPaperDefFilePath, this.AllMedias, header, ref media))
            {
                MessageBox.Show(Properties.Resources.Str_Msg_ErrorSave, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                this.StatusBarMsg = Properties.Resources.Str_Msg_ErrorSave;
                return;
            }
            // The work folder lies inside TempPath and takes the chosen file's name without its
            // extension; DoZip wipes and refills it.
            var workdir = this.TempPath + Path.GetFileNameWithoutExtension(destfilepath);
            // On false an error box is shown and the status set.
            if (this.DoZip(workdir, destfilepath))
            {
                this.StatusBarMsg = Properties.Resources.Str_Msg_Save;
            }
            else
            {
                MessageBox.Show(Properties.Resources.Str_Msg_ErrorSave, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                this.StatusBarMsg = Properties.Resources.Str_Msg_ErrorSave;
            }
            // Stores only the file name, not the full destination path, whatever DoZip returned.
            this.DotPaperFilePath = Path.GetFileName(destfilepath);
        }

        /// <summary>
        /// Sendコマンド
        /// </summary>
        public RelayCommand<UIElement> SendCommand
        {
            get { return sendCommand ?? (sendCommand = new RelayCommand<UIElement>(Send)); }
        }
        /// <summary>
        /// Sendコマンド
        /// </summary>
        private void Send(UIElement parameter)
        {
            // The window is disabled while the ini file is written, owns the progress dialog, and
            // is closed at the end.
            var window = Window.GetWindow(parameter);
            var noAdd = false;
            // Holding left Shift and left Ctrl together while Send runs adds "/ND" to the dialog
            // arguments. Only the left-hand keys are checked.
            if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                noAdd = true;
            }
            // 選択出力情報
            var list = AllMedias
                       .Where(x => x.IsBaseMedia == false && x.IsEnabled)
                       .ToList<MediaInfo>();
            // Only enabled non-base media count toward PaperRegistMax; e.g. with a maximum of 10,
            // eleven enabled custom media stop the send before any file is written.
            if (list.Count > App.Current.PaperRegistMax)
            {
                MessageBox.Show(string.Format(Properties.Resources.Str_Msg_ErrorCustomMedia, App.Current.PaperRegistMax), App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The user must confirm with OK; anything else ends the send with nothing written.
            if (MessageBox.Show(Properties.Resources.Str_Msg_QCustomMedia2, App.Current.AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }
            // create dotpaper
            Header header = new Header();
            // Header values are built the same way as in Save.
            header.DeviceID = this.DeviceID;
            header.FormatVersion = String.Join(".", this.FormatVersions.ToArray());
            header.MediaVersion = this.MediaVersion;
            // renumbering
            int uinumber = 1;
            // Same numbering as in Save, so the ini sections follow the list order.
            foreach (MediaInfo element in AllMedias)
            {
                if (element.UINumber != App.Current.UnUseItemNum)
                {
                    element.UINumber = uinumber++;
                }
            }
            PList media = new PList();
            // Save and Send write to the same temporary definition file.
            if (!SaveMediaList(this.TmpPaperDefFilePath, this.AllMedias, header, ref media))
            {
                MessageBox.Show(Properties.Resources.Str_Msg_ErrorSave, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                this.StatusBarMsg = Properties.Resources.Str_Msg_ErrorSave;
                return;
            }
            {
                // The work folder is TempPath plus "PaperDefinition", and the package goes to
                // InterDotPaperPath next to the ini file.
                var workdir = this.TempPath + Path.GetFileNameWithoutExtension(this.InterDotPaperPath);
                if (this.DoZip(workdir, this.InterDotPaperPath))
                {
                    this.StatusBarMsg = Properties.Resources.Str_Msg_Save;
                }
                else
                {
                    MessageBox.Show(Properties.Resources.Str_Msg_ErrorSave, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    this.StatusBarMsg = Properties.Resources.Str_Msg_ErrorSave;
                    return;
                }
            }

            // create ini file
            window.IsEnabled = false;
            // The ini file is overwritten, not appended to, and written with .NET's "utf-16"
            // encoding, which is little-endian with a byte order mark.
            using (StreamWriter writer = new StreamWriter(DriverPaperIniFile, false, Encoding.GetEncoding("utf-16")))
            {
                writer.WriteLine("[Header]");
                // Header values are read back from the tree built by SaveMediaList, whose
                // top-level keys are Header's public property names.
                writer.WriteLine("" + "DeviceID=" + media["DeviceID"]);
                writer.WriteLine("" + "MediaVersion=" + media["MediaVersion"]);
                writer.WriteLine("" + "FormatVersion=" + media["FormatVersion"]);
                // renumber counts enabled items in the order of the MediaDefinition keys and
                // replaces each stored number, so the sections are [UINumber1], [UINumber2] and so
                // on with no gaps.
                var renumber = 1;
                foreach (var key in ((PList)media["MediaDefinition"]).Keys)
                {
                    var item = ((PList)media["MediaDefinition"])[key];
                    // An item without UINumber counts as -1, that is, disabled.
                    var UINumber = -1;
                    if (((PList)item).ContainsKey("UINumber"))
                    {
                        UINumber = (int)((PList)item)["UINumber"];
                    }
                    // SaveMediaList writes -1 for disabled media, so only enabled media get a
                    // section.
                    if (UINumber >= 0) // if item is Enabled
                    {
                        if (renumber != UINumber)
                        {
                            UINumber = renumber;
                        }
                        renumber++;
                        writer.WriteLine("[UINumber" + UINumber.ToString() + "]");
                        // The MediaDefinition line carries the item's key, which is its FirmID as
                        // text.
                        writer.WriteLine("" + "MediaDefinition=" + key);
                        // The other lines of a section are written only when the item has
                        // MediaName, which SaveMediaList adds for every medium.
                        if (((PList)item).ContainsKey("MediaName"))
                        {
                            foreach (var keyM in ((PList)((PList)item)["MediaName"]).Keys)
                            {
                                // One line per language, e.g. "MediaName_en=" followed by the
                                // name.
                                writer.WriteLine("" + "MediaName_" + keyM + "=" + ((PList)((PList)item)["MediaName"])[keyM]);
                            }
                            // Only the key's presence is checked; the line always says true.
                            if (((PList)item).ContainsKey("IsBaseMedia"))
                            {
                                writer.WriteLine("" + "IsBaseMedia=true");
                            }

                            // BaseMediaID is written as stored, e.g. "05" from the two-digit
                            // format in SaveMediaList; the item key is the fallback.
                            if (((PList)item).ContainsKey("BaseMediaID"))
                            {
                                writer.WriteLine("" + "BaseMediaID=" + ((PList)item)["BaseMediaID"].ToString());
                            }
                            else
                            {
                                writer.WriteLine("" + "BaseMediaID=" + key);
                            }

                            if (((PList)item).ContainsKey("InkDuty"))
                            {
                                foreach (var keyM in ((PList)((PList)item)["InkDuty"]).Keys)
                                {
                                    // Lines follow the key order of the InkDuty block, e.g.
                                    // InkDuty_Draft, InkDuty_Normal, InkDuty_Quality.
                                    writer.WriteLine("" + "InkDuty_" + keyM + "=" + ((PList)((PList)item)["InkDuty"])[keyM]);
                                }
                            }
                            if (((PList)item).ContainsKey("Profile"))
                            {
                                foreach (var keyM in ((PList)((PList)item)["Profile"]).Keys)
                                {
                                    // Profile lines carry the file name that SaveMediaList took
                                    // from IccProfileName for all three qualities.
                                    writer.WriteLine("" + "Profile_" + keyM + "=" + ((PList)((PList)item)["Profile"])[keyM]);
                                }
                            }
                            if (((PList)item).ContainsKey("Bi-DAdjustment"))
                            {
                                foreach (var keyM in ((PList)((PList)item)["Bi-DAdjustment"]).Keys)
                                {
                                    writer.WriteLine("" + "Bi-DAdjustment_" + keyM + "=" + ((PList)((PList)item)["Bi-DAdjustment"])[keyM]);
                                }
                            }
                            if (((PList)item).ContainsKey("PaperFeedAdjustment"))
                            {
                                foreach (var keyM in ((PList)((PList)item)["PaperFeedAdjustment"]).Keys)
                                {
                                    writer.WriteLine("" + "Bi-PaperFeedAdjustment_" + keyM + "=" + ((PList)((PList)item)["PaperFeedAdjustment"])[keyM]);
                                }
                            }

                            if (((PList)item).ContainsKey("PaperLength"))
                            {
                                // PaperLength is written as stored in the tree.
                                writer.WriteLine("" + "PaperLength=" + ((PList)item)["PaperLength"]);
                            }
                        }
                    }
                }
            }
            // The dialog gets the ini path, then DeviceID, then "/ND" when requested, in that
            // order.
            var dst = new ProgressDlg();
            dst.Owner = window;
            dst.CmdArgs.Add(DriverPaperIniFile);
            dst.CmdArgs.Add(DeviceID);
            if (noAdd)
            {
                dst.CmdArgs.Add("/ND");
            }
            // ShowDialog blocks until the dialog closes; then the window is enabled again and
            // closed.
            dst.ShowDialog();
            window.IsEnabled = true;
            window.Close();
        }

        /// <summary>
        /// SelectICCCommandコマンド
        /// </summary>
        public RelayCommand<object[]> SelectICCCommand
        {
            get { return selectICCCommand ?? (selectICCCommand = new RelayCommand<object[]>(SelectICC)); }
        }
        /// <summary>
        /// SelectICCコマンド
        /// </summary>
        private void SelectICC(object[] parameter)
        {
            // Slot 0 is the TextBox that shows the profile path.
            var txtbox = (TextBox)parameter[0];
            var MyDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The dialog uses the ICC filter and opens in Documents; cancelling leaves the box
            // unchanged.
            var srcpath = App.Current.SelectFile(null, MyDocPath, Properties.Resources.Str_Com_IccFileFilter);
            if (string.IsNullOrEmpty(srcpath))
            {
                return;
            }
            // The text is set through BeginInvoke at Background priority, so it runs after the
            // dispatcher's pending work of higher priority.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                (Action)(() =>
                {
                    txtbox.Text = srcpath;
                }));
        }

        /// <summary>
        /// OrderUpCommandコマンド
        /// </summary>
        public RelayCommand<UIElement> OrderUpCommand
        {
            get { return orderUpCommand ?? (orderUpCommand = new RelayCommand<UIElement>(OrderUp)); }
        }
        /// <summary>
        /// OrderDownCommandコマンド
        /// </summary>
        public RelayCommand<UIElement> OrderDownCommand
        {
            get { return orderDownCommand ?? (orderDownCommand = new RelayCommand<UIElement>(OrderDown)); }
        }

        /// <summary>
        /// OrderUpコマンド
        /// </summary>
        private void OrderUp(UIElement parameter)
        {
            // Swaps the selected medium with the one directly above it.
            MediaInfo media = this.CurrentMedia;
            if (media == null)
            {
                return;
            }
            var index = AllMedias.IndexOf(this.CurrentMedia);
            // A medium not in the list (-1) or already first (0) does not move.
            if (index <= 0)
            {
                return;
            }
            var upperm = AllMedias[index - 1];
            // Unless IsGod is set, a move is blocked when either medium is a base medium, so base
            // media keep their places and custom media cannot pass them.
            if (!App.Current.IsGod)
            {
                if (media.IsBaseMedia == true || upperm.IsBaseMedia == true)
                {
                    return;
                }
            }
            // Only the list order changes here; Save and Send turn positions into UINumbers.
            // CurrentMedia is assigned again after the move, which raises its notifications.
            AllMedias.Move(index, index - 1);
            this.CurrentMedia = media;
        }
        /// <summary>
        /// OrderDownコマンド
        /// </summary>
        private void OrderDown(UIElement parameter)
        {
            MediaInfo media = this.CurrentMedia;
            if (media == null)
            {
                return;
            }
            var index = AllMedias.IndexOf(this.CurrentMedia);
            // The last medium cannot move down.
            if (index + 1 >= AllMedias.Count)
            {
                return;
            }
            var lowerm = AllMedias[index + 1];
            if (!App.Current.IsGod)
            {
                if (media.IsBaseMedia == true || lowerm.IsBaseMedia == true)
                {
                    return;
                }
            }
            // Mirrors OrderUp: the list order changes, CurrentMedia is assigned again, and
            // UINumbers change only at Save or Send.
            AllMedias.Move(index, index + 1);
            this.CurrentMedia = media;
        }

        /// <summary>
        /// AddUserコマンド
        /// </summary>
        public RelayCommand<object[]> AddUserMediaCommand
        {
            get { return addUserMediaCommand ?? (addUserMediaCommand = new RelayCommand<object[]>(AddUserMedia)); }
        }
        /// <summary>
        /// AddUserコマンド
        /// </summary>
        private void AddUserMedia(object[] parameter)
        {
            // Each slot may be DependencyProperty.UnsetValue; then the value comes from
            // CurrentMedia, its Name, or its second ink duty (Normal). Otherwise slot 2 must hold
            // a boxed double, which is cut to an int, e.g. 12.7 gives 12.
            MediaInfo media = (parameter[0] == System.Windows.DependencyProperty.UnsetValue ? CurrentMedia : (MediaInfo)parameter[0]);
            string name = (parameter[1] == System.Windows.DependencyProperty.UnsetValue ? media.Name : (string)parameter[1]);
            int? normalDuty = (parameter[2] == System.Windows.DependencyProperty.UnsetValue ? media.InkDuty.ElementAtOrDefault(1) : (int)(double)parameter[2]);

            // UserMediaの登録制限
            if (AllMedias.Count(x => x.MediaType == MediaType.UserMedia) >= App.Current.UserDefinePaperMax)
            {
                // Refused when the number of UserMedia already present reaches UserDefinePaperMax,
                // e.g. five present with a maximum of 5.
                MessageBox.Show(string.Format(CustomMediaTool3.Properties.Resources.Str_Msg_ErrorAddMedia, App.Current.UserDefinePaperMax), App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Asks a yes/no question; only Yes goes on to create the copy.
            if (MessageBox.Show(Properties.Resources.Str_Msg_QOverWrite, App.Current.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            // The copy starts from the source medium and then gets its own identity fields.
            MediaInfo newMedia = (MediaInfo)media.Clone();
            var maxUINumber = AllMedias.OrderByDescending(i => i.UINumber).FirstOrDefault();
            // The new UINumber is the largest in the list plus one, so the copy sorts last.
            var newUINumber = maxUINumber.UINumber + 1;
            MediaInfo maxfirm = AllMedias.OrderByDescending(i => i.FirmID).FirstOrDefault();
            // The highest FirmID of any medium, whatever its type, is the starting point. If it is
            // at or above UserMediaIDMin the next number is used, otherwise UserMediaIDMin; e.g.
            // with a minimum of 300, highest 120 gives 300 and highest 305 gives 306.
            var newFirmID = maxfirm.FirmID >= App.Current.UserMediaIDMin ? maxfirm.FirmID + 1 : App.Current.UserMediaIDMin;
            if (newFirmID > App.Current.UserMediaIDMax)
            {
                // Past UserMediaIDMax the add is refused with the same message as the count limit.
                MessageBox.Show(string.Format(CustomMediaTool3.Properties.Resources.Str_Msg_ErrorAddMedia, App.Current.UserDefinePaperMax), App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // BaseMediaID comes from the source, so a copy of a custom medium points at the same
            // base.
            newMedia.BaseMediaID = media.BaseMediaID;
            newMedia.FirmID = newFirmID;
            newMedia.UINumber = newUINumber;
            // A base medium that Apply left without ink duty gives the copy 0, 0, 0 first, as a
            // loaded medium without InkDuty gets.
            if (newMedia.InkDuty.Count == 0)
            {
                newMedia.InkDuty.AddRange(new int?[] { 0, 0, 0 });
            }
            // Only the Normal duty takes the slot value; Draft and Quality stay as copied.
            newMedia.InkDuty[1] = normalDuty;
            newMedia.Name = name;
            newMedia.IsEnabled = true;
            // A FirmID inside the user range makes LoadMediaList class the medium as UserMedia
            // again after a reload.
            newMedia.MediaType = MediaType.UserMedia;
            newMedia.IsUserEdit = true;
            allMedias.Add(newMedia);
            this.UserMedaNum++;
        }

        /// <summary>
        /// AddLocalコマンド
        /// </summary>
        public RelayCommand<object[]> AddLocalMediaCommand
        {
            get { return addLocalMediaCommand ?? (addLocalMediaCommand = new RelayCommand<object[]>(AddLocalMedia)); }
        }
        /// <summary>
        /// AddLocalコマンド
        /// </summary>
        private void AddLocalMedia(object[] parameter)
        {
            // Slot 0 set to UnsetValue means CurrentMedia; a null medium ends the command.
            MediaInfo media = (parameter[0] == System.Windows.DependencyProperty.UnsetValue ? CurrentMedia : (MediaInfo)parameter[0]);
            if (media == null)
            {
                return;
            }
            MediaInfo newMedia = (MediaInfo)media.Clone();

            // Names for the "prn" language are cut to 11 characters, e.g. a 15-character name
            // keeps its first 11; other languages are untouched.
            foreach (var n in newMedia.NameList)
            {
                if (n.Lang == "prn")
                {
                    n.Name = (n.Name.Length > 11) ? n.Name.Substring(0, 11) : n.Name;
                }
            }

            var maxUINumber = AllMedias.OrderByDescending(i => i.UINumber).FirstOrDefault();
            var newUINumber = maxUINumber.UINumber + 1;
            MediaInfo maxfirm = AllMedias.OrderByDescending(i => i.FirmID).FirstOrDefault();
            // Uses the same numbering scheme as AddUserMedia but in the local range; e.g. with
            // LocalMediaIDMin 200, highest 150 gives 200 and highest 210 gives 211. There is no
            // count check, only the range limit.
            var newFirmID = maxfirm.FirmID >= App.Current.LocalMediaIDMin ? maxfirm.FirmID + 1 : App.Current.LocalMediaIDMin;
            if (newFirmID > App.Current.LocalMediaIDMax)
            {
                // The refusal message reports PaperDefineMax as the limit.
                MessageBox.Show(string.Format(CustomMediaTool3.Properties.Resources.Str_Msg_ErrorAddMedia, App.Current.PaperDefineMax), App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The clone still carries the source's FirmID, which becomes its BaseMediaID before
            // being replaced, so a local medium points at the medium it was copied from.
            newMedia.BaseMediaID = newMedia.FirmID;
            newMedia.FirmID = newFirmID;
            newMedia.UINumber = newUINumber;
            newMedia.IsEnabled = true;
            newMedia.MediaType = MediaType.LocalMedia;
            newMedia.IsUserEdit = true;
            allMedias.Add(newMedia);
            this.UserMedaNum++;
        }

        /// <summary>
        /// RemoveMedia
        /// </summary>
        public RelayCommand RemoveMediaCommand
        {
            get { return removeMediaCommand ?? (removeMediaCommand = new RelayCommand(RemoveMedia)); }
        }
        /// <summary>
        /// RemoveMedia
        /// </summary>
        private void RemoveMedia()
        {
            // IndexOf gives -1 when the selection is not in the list, and then nothing happens.
            var index = AllMedias.IndexOf(CurrentMedia);
            if (index < 0)
            {
                return;
            }
            // The last remaining medium cannot be removed.
            if (AllMedias.Count < 2)
            {
                MessageBox.Show(CustomMediaTool3.Properties.Resources.Str_Msg_ErrorEmpty, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Base media can be removed only when IsGod is set.
            if (!(App.Current.IsGod) && (CurrentMedia.IsBaseMedia))
            {
                MessageBox.Show(CustomMediaTool3.Properties.Resources.Str_Msg_ErrorCannotDelete, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (MessageBox.Show(CustomMediaTool3.Properties.Resources.Str_Msg_QDelete, App.Current.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            // RemoveAt raises the collection notifications; CurrentMedia is not changed here.
            AllMedias.RemoveAt(index);
        }
        #endregion

        #region その他
        /// <summary>
        /// メディア定義ファイルを読み込む
        /// </summary>
        public bool LoadMediaList(string srcpath, ref DispatchObservableCollection<MediaInfo> madiainfolist, ref Header header)
        {
            // Needs at least one character followed by ".xml"; the pattern has no end anchor.
            if (!Regex.IsMatch(srcpath, "^.+\\.xml"))
            {
                return false;
            }
            string dirpath = Path.GetDirectoryName(srcpath);
            PList dotpaper = new PList();
            try
            {
                // A false from Load and any exception both return false before the header or list
                // is touched.
                if (!dotpaper.Load(srcpath))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            DispatchObservableCollection<MediaInfo> results = new DispatchObservableCollection<MediaInfo>();
            if (dotpaper.ContainsKey("DeviceID"))
            {
                // DeviceID and MediaVersion are copied into the caller's header as soon as they
                // are found, so a later failure can leave it partly filled.
                header.DeviceID = dotpaper["DeviceID"];
            }
            if (dotpaper.ContainsKey("MediaVersion"))
            {
                header.MediaVersion = dotpaper["MediaVersion"];
            }
            if (!dotpaper.ContainsKey("FormatVersion"))
            {
                return false;
            }
            var format = dotpaper["FormatVersion"];
            // Only format versions starting with "3." or "4." are accepted, e.g. "3.0" or "4.12";
            // "5.0" and "34" fail.
            if (Regex.IsMatch(format, "^[34]\\..*") == false)
            {
                return false;
            }
            header.FormatVersion = format;
            // A definition without media, or with a non-numeric media key, is a load error.
            if (!dotpaper.ContainsKey("MediaDefinition"))
            {
                return false;
            }
            PList mediadefinition = (PList)dotpaper["MediaDefinition"];
            foreach (string key in mediadefinition.Keys)
            {
                // The parent of the UI culture gives the neutral language, for example "ja" for
                // "ja-JP", and that is tried first as the MediaName key. If that key is missing,
                // the app culture with '_' in place of '-' is tried, and then "en". The choice is
                // made afresh for each item.
                var culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.Name;
                PList item = (PList)mediadefinition[key];
                int FirmID;
                // Every media key must be an integer, e.g. "301", and it becomes the FirmID; one
                // bad key fails the whole load.
                if (!int.TryParse(key, out FirmID))
                {
                    return false;
                }
                // A missing UINumber gives the unused marker. A negative stored number, such as
                // the -1 SaveMediaList writes for disabled media, marks the item disabled and is
                // replaced by the marker.
                int UINumber = App.Current.UnUseItemNum;
                if (item.ContainsKey("UINumber"))
                {
                    UINumber = (int)item["UINumber"];
                }
                bool IsEnabled;
                if (UINumber < 0)
                {
                    IsEnabled = false;
                    UINumber = App.Current.UnUseItemNum;
                }
                else
                {
                    IsEnabled = true;

                }
                // MediaName is required for every item; without it the whole load fails.
                if (!item.ContainsKey("MediaName"))
                {
                    return false;
                }
                List<MediaName> MediaNameList = new List<MediaName>();
                PList mediaNamePList = (PList)item["MediaName"];
                // Every language entry goes into NameList in key order; the culture choice below
                // only decides the Lang field.
                foreach (string keyMediaName in mediaNamePList.Keys)
                {
                    MediaNameList.Add(new MediaName() { Lang = keyMediaName, Name = mediaNamePList[keyMediaName] });
                }
                if (!mediaNamePList.ContainsKey(culture))
                {
                    culture = App.Current.Culture.Name;
                    culture = culture.Replace('-', '_');
                    if (!mediaNamePList.ContainsKey(culture))
                    {
                        culture = "en";
                    }
                }
                mediaNamePList[culture].ToString();
                MediaType mediatype;
                // IsBaseMedia decides first, then a FirmID inside the user range; anything else is
                // LocalMedia. E.g. a FirmID between UserMediaIDMin and UserMediaIDMax without
                // IsBaseMedia gives UserMedia.
                if (item.ContainsKey("IsBaseMedia"))
                {
                    mediatype = MediaType.BaseMedia;
                }
                else if (App.Current.UserMediaIDMin <= FirmID && FirmID <= App.Current.UserMediaIDMax)
                {
                    mediatype = MediaType.UserMedia;
                }
                else
                {
                    mediatype = MediaType.LocalMedia;
                }
                // Items that fail this test are left out of the list without failing the load.
                if (mediatype == MediaType.BaseMedia || UINumber >= 0)
                {
                    int BaseMediaID;
                    if (item.ContainsKey("BaseMediaID"))
                    {
                        // BaseMediaID is stored as text, e.g. "05" parses to 5. Text that does not
                        // parse fails the load, and a missing value gives -1.
                        if (!int.TryParse(item["BaseMediaID"], out BaseMediaID))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        BaseMediaID = -1;
                    }
                    List<int?> InkDuty = new List<int?>();
                    int? Draft;
                    int? Normal;
                    int? Quality;
                    // Each list always gets three entries. A missing single duty stays null, while
                    // a missing InkDuty block gives 0, 0, 0.
                    if (item.ContainsKey("InkDuty"))
                    {
                        Draft = null;
                        Normal = null;
                        Quality = null;
                        var inkduty = item["InkDuty"];
                        if (inkduty.ContainsKey("Draft"))
                        {
                            Draft = inkduty["Draft"];
                        }
                        if (inkduty.ContainsKey("Normal"))
                        {
                            Normal = inkduty["Normal"];
                        }
                        if (inkduty.ContainsKey("Quality"))
                        {
                            Quality = inkduty["Quality"];
                        }
                        InkDuty.Add(Draft);
                        InkDuty.Add(Normal);
                        InkDuty.Add(Quality);
                    }
                    else
                    {
                        InkDuty.Add(0);
                        InkDuty.Add(0);
                        InkDuty.Add(0);
                    }
                    string IccProfilePath = "";
                    // Only the Normal profile is used. dirpath has no trailing separator, and the
                    // added backslash makes the path start with the extraction folder exactly,
                    // which OpenFile relies on when it moves the paths to TempPath.
                    if (item.ContainsKey("Profile"))
                    {
                        var profile = item["Profile"];
                        if (profile.ContainsKey("Normal"))
                        {
                            IccProfilePath = dirpath + "\\" + profile["Normal"];
                        }
                    }

                    int? PaperLength;
                    // PaperLength is 0 when absent.
                    if (item.ContainsKey("PaperLength"))
                    {
                        PaperLength = item["PaperLength"];
                    }
                    else
                    {
                        PaperLength = 0;
                    }
                    results.Add(
                                new MediaInfo()
                                {
                                    FirmID = int.Parse(key),
                                    Lang = culture,
                                    IsEnabled = IsEnabled,
                                    MediaType = mediatype,
                                    BaseMediaID = BaseMediaID,
                                    UINumber = UINumber,
                                    InkDuty = InkDuty,
                                    IccProfilePath = IccProfilePath,
                                    NameList = MediaNameList,
                                    PaperLength = PaperLength
                                }
                    );
                }
            }
            // An empty result leaves the caller's list as it was but still returns true.
            if (results.Count > 0)
            {
                madiainfolist.Clear();
                // Items are copied into the caller's list ordered by UINumber through the
                // EmptyStringsAreLast comparer, so the key order in the file does not decide the
                // list order.
                foreach (var m in new DispatchObservableCollection<MediaInfo>(results.OrderBy(x => x.UINumber, new EmptyStringsAreLast())))
                {
                    madiainfolist.Add(m);
                }
            }
            return true;
        }
        /// <summary>
        /// メディア定義ファイルを書き込む
        /// </summary>
        public bool SaveMediaList(string dstpath, DispatchObservableCollection<MediaInfo> madiainfolist, Header header, ref PList dotpaper)
        {
            // Each public instance property of Header becomes a top-level key under its own name,
            // e.g. DeviceID, FormatVersion and MediaVersion; callers pass a new PList.
            foreach (var property in header.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                dotpaper.Add(property.Name, property.GetValue(header));
            }
            var datalist = new PList();
            {
                foreach (MediaInfo info in madiainfolist)
                {
                    var MediaDefinition = new PList();
                    // Disabled media are written with UINumber -1, which LoadMediaList and Send
                    // read back as disabled.
                    if (info.IsEnabled)
                    {
                        MediaDefinition.Add("UINumber", info.UINumber);
                    }
                    else
                    {
                        MediaDefinition.Add("UINumber", -1);
                    }
                    var MediaNames = new PList();
                    foreach (var info2 in info.NameList)
                    {
                        MediaNames.Add(info2.Lang, info2.Name);
                    }
                    MediaDefinition.Add("MediaName", MediaNames);
                    // An empty InkDuty list, as Apply leaves on base media, writes no block.
                    // Otherwise the first three entries are written as Draft, Normal and Quality.
                    if (info.InkDuty.Count > 0)
                    {
                        var InkDuty = new PList();

                        InkDuty.Add("Draft", info.InkDuty[0]);
                        InkDuty.Add("Normal", info.InkDuty[1]);
                        InkDuty.Add("Quality", info.InkDuty[2]);
                        MediaDefinition.Add("InkDuty", InkDuty);
                    }
                    // The same IccProfileName fills all three quality slots.
                    var Profile = new PList();
                    Profile.Add("Draft", info.IccProfileName);
                    Profile.Add("Normal", info.IccProfileName);
                    Profile.Add("Quality", info.IccProfileName);
                    MediaDefinition.Add("Profile", Profile);
                    if (info.PaperLength.HasValue)
                    {
                        MediaDefinition.Add("PaperLength", info.PaperLength);
                    }
                    // Media inside the user or local FirmID range keep their BaseMediaID,
                    // formatted with at least two digits (5 gives "05"). Everything else is
                    // written as a base medium pointing to itself, e.g. FirmID 7 gives BaseMediaID
                    // "07" and IsBaseMedia true.
                    if ((App.Current.UserMediaIDMin <= info.FirmID && info.FirmID <= App.Current.UserMediaIDMax) || (App.Current.LocalMediaIDMin <= info.FirmID && info.FirmID <= App.Current.LocalMediaIDMax))
                    {
                        MediaDefinition.Add("BaseMediaID", info.BaseMediaID.ToString("00"));
                        if (MediaDefinition.ContainsKey("IsBaseMedia"))
                        {
                            MediaDefinition.Remove("IsBaseMedia");
                        }
                    }
                    else
                    {
                        MediaDefinition.Add("BaseMediaID", info.FirmID.ToString("00"));
                        MediaDefinition.Add("IsBaseMedia", true);
                    }
                    // The FirmID text is the key, e.g. "301"; Save rejects duplicate FirmIDs
                    // before this point.
                    datalist.Add(info.FirmID.ToString(), MediaDefinition);
                }
                dotpaper.Add("MediaDefinition", datalist);
                // Writes the file and returns true; no exception is caught here.
                dotpaper.Save(dstpath);
                return true;
            }
        }

        /// <summary>
        /// 出力指定ファイルの読み出し
        /// </summary>
        public void InitialLoading()
        {
            // An existing initial package is opened with automatic model selection; otherwise
            // NewFile opens the current model's default package.
            if (File.Exists(App.Current.InitDotPaperName))
            {
                OpenFile(App.Current.InitDotPaperName,true);
                return;
            }
            NewFile();

        }
        /// <summary>
        /// 出力指定ファイルの読み出し
        /// </summary>
        private bool OpenFile(string srcpath,bool bAutoModelSelect = true)
        {
            // The package is extracted into a folder of its own, wiped first so files left by an
            // earlier open cannot be mistaken for part of this one. Folder entries are skipped,
            // and the rest are extracted by file name only, so any folder structure inside the
            // archive is flattened and a later entry with the same name overwrites an earlier one.
            var openPath = this.TempPath.TrimEnd('\\') + "Open\\";
            if (Directory.Exists(openPath))
            {
                Directory.Delete(openPath, true);
            }
            Directory.CreateDirectory(openPath);
            var status = false;
            try
            {
                // Any exception while reading or extracting leaves status false. The package
                // counts as valid only when an entry named PaperDefinition.xml was extracted.
                using (ZipArchive archive = ZipFile.OpenRead(srcpath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.Length == 0)
                        {
                            continue;
                        }
                        entry.ExtractToFile(openPath + entry.Name, true);
                        if (entry.Name == this.PaperDefinitionFileName)
                        {
                            status = true;
                        }
                    }
                }
            }
            catch
            {
                status = false;
            }
            if (status == false)
            {
                return false;
            }
            var medialist = new DispatchObservableCollection<MediaInfo>();
            Header header = new Header();

            if (!this.LoadMediaList(openPath + this.PaperDefinitionFileName, ref medialist, ref header))
            {
                return false;
            }
            // The current model must be a key of App.PrinterModels; a default pair with a null
            // Value means it is not.
            var printermodel = App.PrinterModels.FirstOrDefault(o => o.Key == this.CurrentModel);
            if (printermodel.Value == null)
            {
                return false;
            }
            if (bAutoModelSelect)
            {
                // With automatic selection, the model whose element 1 equals the header DeviceID
                // becomes current, and a DeviceID that matches no model fails the open. Without
                // it, the DeviceID must equal the current model's element 1.
                var models = App.PrinterModels.FirstOrDefault(x => x.Value[1] == header.DeviceID);
                if (models.Value == null)
                {
                    return false;
                }
                this.CurrentModel = models.Key;
            }
            else if (printermodel.Value[1] != header.DeviceID)
            {
                return false;
            }
            // State is replaced only after every check has passed, so a failed open leaves the
            // previous list, versions, DeviceID and the files in TempPath untouched. Then the
            // extracted files replace those in TempPath, and the profile paths follow them.
            if (Directory.Exists(this.TempPath))
            {
                Directory.Delete(this.TempPath, true);
            }
            Directory.CreateDirectory(this.TempPath);
            foreach (var file in Directory.GetFiles(openPath))
            {
                File.Copy(file, this.TempPath + Path.GetFileName(file), true);
            }
            // Stores the full source path.
            this.DotPaperFilePath = srcpath;
            this.MediaVersion = header.MediaVersion;
            this.FormatVersions.Clear();
            List<string> formatversions = new List<string>();
            // Splits the version at '.', e.g. "4.0" gives ["4", "0"].
            foreach (var v in header.FormatVersion.Split('.'))
            {
                formatversions.Add(v);
            }
            this.FormatVersions = formatversions;
            this.DeviceID = header.DeviceID;
            allMedias.Clear();
            foreach (MediaInfo media in medialist)
            {
                // LoadMediaList built profile paths inside the extraction folder; replacing that
                // prefix with TempPath points them at the copies just made.
                media.IccProfilePath = media.IccProfilePath.Replace(openPath, this.TempPath);
                allMedias.Add(media);
            }
            return true;
        }
        /// <summary>
        /// 圧縮
        /// </summary>
        public bool DoZip(string workdir, string destfilepath)
        {
            // The archive is normally created at the destination itself. When workdir is the
            // destination's own folder, it is created at a path two folders up and moved to the
            // destination afterwards.
            var destworkdir = destfilepath;
            if (object.Equals(workdir,Path.GetDirectoryName(destfilepath)))
            {
                destworkdir = Path.GetDirectoryName(Path.GetDirectoryName(destfilepath));
            }
            try
            {
                if (Directory.Exists(workdir))
                {
                    // The work folder is wiped and created again, so it holds only this definition
                    // and its profiles.
                    Directory.Delete(workdir, true);
                }
                Directory.CreateDirectory(workdir);

                var tmpPaperDefFilePathDest = workdir + "\\" + this.PaperDefinitionFileName;
                // Copying without overwrite works because the folder was just emptied.
                // SaveMediaList must already have written TmpPaperDefFilePath.
                File.Copy(this.TmpPaperDefFilePath, tmpPaperDefFilePathDest);
                // Profiles are copied by file name into one flat folder, so two different profiles
                // with the same file name end up as one file in the package, and the last one
                // copied wins. A medium without a profile (no file name) has nothing to copy. Any
                // copy failure, such as a missing profile, lands in the catch below and returns
                // false.
                foreach(var srcpath in AllMedias.Select(x => x.IccProfilePath).Where(x => !string.IsNullOrEmpty(Path.GetFileName(x))).ToList().Distinct())
                {
                    File.Copy(srcpath, workdir + "\\" + Path.GetFileName(srcpath),true);
                }
                // An existing file at the target is deleted first, because CreateFromDirectory
                // throws when the archive file already exists.
                if (File.Exists(destworkdir))
                {
                    File.Delete(destworkdir);
                }
                // With includeBaseDirectory false the files sit at the archive root, which matches
                // OpenFile's extraction by entry name.
                ZipFile.CreateFromDirectory(workdir, destworkdir, CompressionLevel.Optimal, false);
                if (object.Equals(destfilepath,destworkdir)==false)
                {
                    File.Move(destworkdir, destfilepath);
                }
            }
            catch
            {
                // Any failure in these steps shows an error, sets the status and returns false.
                MessageBox.Show(Properties.Resources.Str_Msg_ErrorSave, App.Current.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                this.StatusBarMsg = Properties.Resources.Str_Msg_ErrorSave;
                return false;
            }
            return true;
        }
        /// <summary>
        /// メディアクリア
        /// </summary>
        public void MediaClear()
        {
            // Clears the path, version, format list and media; DeviceID and CurrentModel stay.
            // Clearing FormatVersions in place raises no notification.
            this.DotPaperFilePath = "";
            this.MediaVersion = "";
            this.FormatVersions.Clear();
            allMedias.Clear();
        }
        /// <summary>
        /// プリンタリスト更新
        /// </summary>
        public void UpdatePrinterList()
        {
            // These two derived properties are not raised by the CurrentModel setter, so callers
            // use this method after the model or the printer data change.
            this.OnPropertyChanged("FilteredPrinterList");
            this.OnPropertyChanged("PrinterSizes");
        }
        #endregion

    }
}
