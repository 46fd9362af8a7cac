namespace CustomMediaTool3
{
    /// <summary>
    /// プリンタモデル(App.PrinterModels のキー、Resource 以下のフォルダ名)
    /// </summary>
    public enum PrinterModel
    {
        DX400,
    }
}
