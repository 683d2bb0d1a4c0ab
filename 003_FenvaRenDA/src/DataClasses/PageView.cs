namespace FenvaRen.DA.DataClasses
{
    /// <summary>
    /// Values of UserSettings.PageView and Account.PageView: Wide shows the chapter as one
    /// continuous page, SinglePage one screen at a time.
    /// </summary>
    public enum PageView : byte
    {
        Wide = 1,
        SinglePage = 2
    }
}
