// Stand-in for Wpf.Ui's ContentDialog, whose package is not served: a plain ContentControl
// carrying the dialog's title, button texts and width; DialogService shows it.
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public class ContentDialog : ContentControl
{
    public string Title { get; set; } = "";
    public string PrimaryButtonText { get; set; } = "";
    public string CloseButtonText { get; set; } = "";
    public double DialogWidth { get; set; } = double.NaN;
    public double DialogMaxWidth { get; set; } = double.PositiveInfinity;
}

public enum ContentDialogResult { None, Primary, Secondary }
