namespace BaseLibrary.Common
{
    /// <summary>
    /// メディアの種類
    /// </summary>
    public enum MediaType
    {
        /// <summary>ベースメディア(IsBaseMedia)</summary>
        BaseMedia,
        /// <summary>ユーザー定義メディア(ID 880～899)</summary>
        UserMedia,
        /// <summary>ローカルメディア(その他)</summary>
        LocalMedia,
    }
}
