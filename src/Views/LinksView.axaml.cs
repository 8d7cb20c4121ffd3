namespace SolteBex.Views;

public class LinksView : Avalonia.Controls.UserControl
{
}
