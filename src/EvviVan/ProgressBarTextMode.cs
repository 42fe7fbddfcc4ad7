namespace EvviVan
{
    // How ProgressBar writes its text: the text alone, with a percentage, or with "x of y" items.
    public enum ProgressBarTextMode
    {
        ShowTextOnly,
        ShowPercentageProgress,
        ShowItemsProgress
    }
}
