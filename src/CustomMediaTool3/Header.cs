/*
 * Plain holder for three header strings, set without change notification.
 */
namespace CustomMediaTool3
{
    /// <summary>
    /// PaperDefinition のヘッダ(公開プロパティがそのまま最上位のキーになる)
    /// </summary>
    public class Header
    {
        public string DeviceID { get; set; }

        public string FormatVersion { get; set; }

        public string MediaVersion { get; set; }
    }
}
