/*
 * Fills in the about card's texts, shows a logo from LogoService or a placeholder, and turns its
 * two button clicks into CheckRequested and InstallRequested events for the host window. The host
 * reports results back through SetUpdateState and does all update work itself.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using SolteBex.Services;

namespace SolteBex.Views;

public partial class AboutView : UserControl
{
    /// <summary>يطلب من النافذة التحقق اليدوي من التحديثات.</summary>
    public event EventHandler? CheckRequested;

    /// <summary>يطلب من النافذة تحميل التحديث المتاح وتثبيته.</summary>
    public event EventHandler? InstallRequested;

    public AboutView()
    {
        // Must come first, because the named controls used below are created here.
        InitializeComponent();
        AppNameText.Text = "ساعة سراج الاحترافية";
        BlurbText.Text = "ساعة سراج الاحترافية برنامج سطح مكتب لويندوز يجمع الساعة التناظرية والرقمية مع التاريخ الهجري، وتنبيهات متعددة بتكرار ومواعيد وتاريخ محدد، وجدولة إغلاق الكمبيوتر أو السكون أو الإسبات، واختصارات لمواقعك المفضلة مع استيراد وتصدير، وضبط اتجاه الشاشة ودقتها، وتشغيل تلقائي مع ويندوز، وتحديث ذاتي من داخل البرنامج.";
        VersionText.Text = AppInfo.VersionLabel;
        UpdateStateText.Text = "جارٍ التحقق من التحديثات...";
        ApplyLogo();
        CheckUpdateBtn.Click += (_, _) => CheckRequested?.Invoke(this, EventArgs.Empty);
        InstallUpdateBtn.Click += (_, _) => InstallRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>يحدّث الشعار.</summary>
    public void ApplyLogo()
    {
        var bmp = LogoService.TryGet();
        AboutLogo.Source = bmp;
        // Exactly one of image and placeholder is visible, and a null bitmap also clears any
        // earlier logo.
        AboutLogo.IsVisible = bmp != null;
        LogoPlaceholder.IsVisible = bmp == null;
    }

    /// <summary>يعرض نتيجة فحص التحديث؛ ويُظهر زر التثبيت عند توفر إصدار.</summary>
    public void SetUpdateState(string message, bool installable = false)
    {
        UpdateStateText.Text = message;
        // A call with only a message hides the install button again, since installable defaults to
        // false.
        InstallUpdateBtn.IsVisible = installable;
    }

    public void ScrollToBottom() => AboutScroll.ScrollToEnd();
    public void ScrollToTop() => AboutScroll.ScrollToHome();
}
