/*
 * Holds one medium shown in a list, for data binding. Each setter stores its value and raises
 * PropertyChanged, and MediaType also raises IsBaseMedia, which is computed from it. Name,
 * InkDuty, IccProfile and PaperLength are single values, not lists or nullable numbers. Clone
 * therefore copies every field directly, and the copy shares no mutable object with the original.
 */
using BaseLibrary.Common;
using System;

namespace DormeBex
{
    /// <summary>
    /// メディア情報(一覧に表示する PaperDefinition の1項目)
    /// </summary>
    public class MediaInfo : BindableBase, ICloneable
    {
        /// <summary>
        /// These fields are assigned only through the setters, so every change reaches bindings.
        /// </summary>
        private int firmID;
        private bool isEnabled;
        private string name;
        private MediaType mediaType;
        private int baseMediaID;
        private int uINumber;
        private int inkDuty;
        private string iccProfile;
        private int paperLength;
        private bool isUserEdit;

        #region Property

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
        /// 名前
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
                // Stored as given, with no length limit and no per-language handling.
                this.OnPropertyChanged("Name");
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
                // IsBaseMedia has no setter, so its change is announced whenever MediaType
                // changes.
                this.OnPropertyChanged("IsBaseMedia");
            }
        }

        /// <summary>
        /// ベースメディアか
        /// </summary>
        public bool IsBaseMedia
        {
            // True only for MediaType.BaseMedia; UserMedia and LocalMedia both give false.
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
        /// 表示順
        /// </summary>
        public int UINumber
        {
            get { return this.uINumber; }
            set
            {
                // Any int is accepted, negative values included.
                this.uINumber = value;
                this.OnPropertyChanged("UINumber");
            }
        }

        /// <summary>
        /// インク量(Normal)
        /// </summary>
        public int InkDuty
        {
            get { return this.inkDuty; }
            set
            {
                this.inkDuty = value;
                this.OnPropertyChanged("InkDuty");
            }
        }

        /// <summary>
        /// ICCプロファイル(Normal)
        /// </summary>
        public string IccProfile
        {
            get { return this.iccProfile; }
            set
            {
                this.iccProfile = value;
                // Stored as given; no file name is derived from it.
                this.OnPropertyChanged("IccProfile");
            }
        }

        /// <summary>
        /// 用紙長
        /// </summary>
        public int PaperLength
        {
            get { return this.paperLength; }
            set
            {
                this.paperLength = value;
                // PaperLength is a non-nullable int, so a medium whose length was never set reads
                // 0.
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

        #region Method

        /// <summary>
        /// 複製する
        /// </summary>
        public object Clone()
        {
            // Strings are shared with the original, which does no harm because they cannot be
            // changed in place. The initializer raises events only on the new object, which has no
            // handlers yet.
            return new MediaInfo()
            {
                FirmID = this.FirmID,
                IsEnabled = this.IsEnabled,
                Name = this.Name,
                MediaType = this.MediaType,
                BaseMediaID = this.BaseMediaID,
                UINumber = this.UINumber,
                InkDuty = this.InkDuty,
                IccProfile = this.IccProfile,
                PaperLength = this.PaperLength,
                IsUserEdit = this.IsUserEdit,
            };
        }

        #endregion
    }
}
