/*
 * Holds one medium of a paper definition for data binding; every setter raises PropertyChanged for
 * its own property and for any computed property that reads it. Lang selects which MediaName entry
 * of NameList the Name property reads, while setting Name writes the same text into every entry.
 * IsBaseMedia and IccProfileName are computed from MediaType and IccProfilePath. Clone gives a
 * copy whose lists can be changed without affecting the original.
 */
using BaseLibrary.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CustomMediaTool3
{
    /// <summary>
    /// 言語ごとのメディア名
    /// </summary>
    public class MediaName
    {
        /// <summary>
        /// 言語(MediaName のキー)
        /// </summary>
        public string Lang { get; set; }

        /// <summary>
        /// その言語の名前
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// メディア情報(PaperDefinition の MediaDefinition の1項目)
    /// </summary>
    public class MediaInfo : BindableBase, ICloneable
    {
        private int firmID;
        private string lang;
        private bool isEnabled;
        private MediaType mediaType;
        private int baseMediaID;
        private int uINumber;
        /// <summary>
        /// Both lists start empty rather than null, so Name and Clone can read them before anything
        /// is loaded.
        /// </summary>
        private List<int?> inkDuty = new List<int?>();
        private string iccProfilePath;
        private List<MediaName> nameList = new List<MediaName>();
        private int? paperLength;
        private bool isUserEdit;

        #region プロパティ

        /// <summary>
        /// メディアID
        /// </summary>
        public int FirmID
        {
            get { return this.firmID; }
            set
            {
                this.firmID = value;
                this.OnPropertyChanged("FirmID");
            }
        }

        /// <summary>
        /// 表示言語(Name が読む NameList のキー)
        /// </summary>
        public string Lang
        {
            get { return this.lang; }
            set
            {
                this.lang = value;
                this.OnPropertyChanged("Lang");
                // Name is raised too because the name it returns depends on the current language.
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// 有効
        /// </summary>
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                this.isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// メディアの種類
        /// </summary>
        public MediaType MediaType
        {
            get { return this.mediaType; }
            set
            {
                this.mediaType = value;
                this.OnPropertyChanged("MediaType");
                // IsBaseMedia has no setter, so its change is announced here.
                this.OnPropertyChanged("IsBaseMedia");
            }
        }

        /// <summary>
        /// ベースメディアか
        /// </summary>
        public bool IsBaseMedia
        {
            // Computed from MediaType on each read, so it cannot disagree with it.
            get { return this.MediaType == MediaType.BaseMedia; }
        }

        /// <summary>
        /// ベースメディアID
        /// </summary>
        public int BaseMediaID
        {
            get { return this.baseMediaID; }
            set
            {
                this.baseMediaID = value;
                this.OnPropertyChanged("BaseMediaID");
            }
        }

        /// <summary>
        /// 表示順(未使用は App.UnUseItemNum)
        /// </summary>
        public int UINumber
        {
            get { return this.uINumber; }
            set
            {
                // Under EmptyStringsAreLast, a negative value sorts after all non-negative ones.
                this.uINumber = value;
                this.OnPropertyChanged("UINumber");
            }
        }

        /// <summary>
        /// インク量(Draft、Normal、Quality の順)
        /// </summary>
        public List<int?> InkDuty
        {
            get { return this.inkDuty; }
            set
            {
                // Only replacing the list raises the event; changing items inside it does not.
                this.inkDuty = value;
                this.OnPropertyChanged("InkDuty");
            }
        }

        /// <summary>
        /// ICCプロファイルのパス
        /// </summary>
        public string IccProfilePath
        {
            get { return this.iccProfilePath; }
            set
            {
                this.iccProfilePath = value;
                this.OnPropertyChanged("IccProfilePath");
                // IccProfileName is raised too; for example, a path of icc\glossy.icm gives
                // glossy.icm.
                this.OnPropertyChanged("IccProfileName");
            }
        }

        /// <summary>
        /// ICCプロファイルのファイル名
        /// </summary>
        public string IccProfileName
        {
            // Path.GetFileName returns null for a null path and returns the whole string when it
            // has no folder part.
            get { return Path.GetFileName(this.IccProfilePath); }
        }

        /// <summary>
        /// 言語ごとの名前
        /// </summary>
        public List<MediaName> NameList
        {
            get { return this.nameList; }
            set
            {
                this.nameList = value;
                this.OnPropertyChanged("NameList");
                // Name is raised too because the new list may hold a different entry for Lang.
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// 表示言語(Lang)の名前。設定すると全言語の名前になる(プリンタ名 "prn" は11文字まで)
        /// </summary>
        public string Name
        {
            get
            {
                // When no entry exists for the current Lang, the getter returns null.
                var entry = this.NameList.FirstOrDefault(n => n.Lang == this.Lang);
                return entry == null ? null : entry.Name;
            }
            set
            {
                // An entry for the current language is added first, so the name just set can be
                // read back.
                if (!this.NameList.Any(n => n.Lang == this.Lang))
                {
                    // The new entry starts with no name; the loop below fills it.
                    this.NameList.Add(new MediaName() { Lang = this.Lang });
                }
                foreach (var n in this.NameList)
                {
                    // Every language gets the same text, except that prn is cut: a 14-character
                    // name keeps only its first 11 characters there.
                    n.Name = (n.Lang == "prn" && value != null && value.Length > 11) ? value.Substring(0, 11) : value;
                }
                // Only Name is raised; NameList still holds the same list object.
                this.OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// 用紙長
        /// </summary>
        public int? PaperLength
        {
            get { return this.paperLength; }
            set
            {
                this.paperLength = value;
                this.OnPropertyChanged("PaperLength");
            }
        }

        /// <summary>
        /// この画面で追加・編集したか
        /// </summary>
        public bool IsUserEdit
        {
            get { return this.isUserEdit; }
            set
            {
                this.isUserEdit = value;
                this.OnPropertyChanged("IsUserEdit");
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 複製する(InkDuty と NameList は別のリストになる)
        /// </summary>
        public object Clone()
        {
            // Setting properties through the initializer raises events on the new object, which
            // has no handlers yet.
            return new MediaInfo()
            {
                FirmID = this.FirmID,
                Lang = this.Lang,
                IsEnabled = this.IsEnabled,
                MediaType = this.MediaType,
                BaseMediaID = this.BaseMediaID,
                UINumber = this.UINumber,
                InkDuty = new List<int?>(this.InkDuty),
                IccProfilePath = this.IccProfilePath,
                NameList = this.NameList.Select(n => new MediaName() { Lang = n.Lang, Name = n.Name }).ToList(),
                PaperLength = this.PaperLength,
                IsUserEdit = this.IsUserEdit,
            };
        }

        #endregion
    }
}
