/*
 * Opens a colour dialog seeded with a given colour, keeps a hex preview text in step with each
 * picker change, and closes returning the picked Color on apply or null on cancel.
 */
using Avalonia.Controls;
using Avalonia.Media;
using SolteBex.Services;

namespace SolteBex.Views;

public partial class ColorPickerWindow : Window
{
    public ColorPickerWindow() : this(Color.Parse("#17BFA3")) { }

    public ColorPickerWindow(Color initial)
    {
        InitializeComponent();
        Icon = LogoService.Icon();

        try { Picker.Color = initial; } catch (System.Exception ex) { AppRuntime.Log("picker initial color: " + ex.Message); }
        Picker.ColorChanged += (_, _) => UpdatePreview();
        ApplyBtn.Click += (_, _) => Close(Picker.Color);
        CancelBtn.Click += (_, _) => Close(null);
        UpdatePreview();
    }

    private void UpdatePreview()
    {
        try { PreviewText.Text = "اللون المختار: " + Hex(Picker.Color); } catch (System.Exception ex) { AppRuntime.Log("picker preview: " + ex.Message); }
    }

    /// <summary>
    /// Drops alpha and pads each channel to two hex digits; R=23, G=191, B=163 gives #17BFA3.
    /// </summary>
    public static string Hex(Color color)
        => $"#{color.R:X2}{color.G:X2}{color.B:X2}";
}
