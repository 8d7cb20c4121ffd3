/*
 * Fills the about screen's text and logo once the XAML loads, then wires the WhatsApp button,
 * whose click opens a chat link through the shell and reports the outcome in the hint text.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using System;
using System.Diagnostics;
using SolteBex.Services;

namespace SolteBex.Views;

/// <summary>
/// About Fenvanex: contact details and a WhatsApp shortcut. Opening WhatsApp asks the default browser to
/// send a prefilled chat to the support number; the user still reviews the message and presses send in
/// WhatsApp, so nothing is sent silently.
/// </summary>
public partial class AboutFenvanexView : UserControl
{
    public AboutFenvanexView()
    {
        // Must run first, because it creates the named controls that the lines below assign to.
        InitializeComponent();
        CompanyText.Text = "شركة النخبة للحلول البرمجية المتكاملة والأنظمة المحاسبية والتجارية";
        Phone1Text.Text = "01000000001";
        Phone2Text.Text = "01000000002";
        Phone3Text.Text = "01000000003";
        CopyrightText.Text = "جميع الحقوق محفوظة © شركة النخبة";
        ApplyLogo();

        WhatsAppBtn.Click += (_, _) => OpenWhatsApp();
    }

    /// <summary>Shows the Fenvanex logo, or the placeholder when no logo is available.</summary>
    public void ApplyLogo()
    {
        Bitmap? bmp = LogoService.TryGet();
        FenvanexLogo.Source = bmp;
        // Exactly one of the image and the placeholder shows, so a null bitmap keeps the
        // placeholder visible.
        FenvanexLogo.IsVisible = bmp != null;
        LogoPlaceholder.IsVisible = bmp == null;
    }

    private void OpenWhatsApp()
    {
        try
        {
            string url = WhatsAppLink.BuildGreeting("01000000003");
            // UseShellExecute lets the OS open the URL with its default handler instead of trying
            // to run it as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            WhatsAppHint.Text = "تم فتح واتساب. راجع الرسالة ثم اضغط إرسال.";
        }
        catch (Exception ex)
        {
            // Failures from building the link and from opening it both land here.
            AppRuntime.Log("whatsapp open failed: " + ex.Message);
            WhatsAppHint.Text = "تعذّر فتح واتساب. رقم الدعم: 01000000003";
        }
    }
}
