namespace MobileHR.Model
{
    /// <summary>
    /// A page that can be shown modally and closed with a dismiss button (DismissText).
    /// </summary>
    public interface IModalPage
    {
        bool ShowDismissButton { get; set; }
        string DismissText { get; set; }
        void Dismiss();
    }
}
