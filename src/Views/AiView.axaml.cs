/*
 * Fills the panel with AI site cards once, when it is constructed. Build reads AiCatalog.Groups
 * and turns each group into a bordered card: a title, an optional note, and a wrapping row of site
 * buttons. Each button shows the site's embedded icon when SiteIcons has one, or otherwise a round
 * tile with the title's first letter. Clicking a button hands the site's URL to the shell. The
 * three scroll methods let the host move the AiScroll viewer to the top, the bottom or a fraction
 * of the way down.
 */
using System;
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SolteBex.Services;

namespace SolteBex.Views
{
    /// <summary>
    /// AI sites grouped by category as tile buttons, built per item into the
    /// <c>GroupsHost</c> panel. Each tile's Click launches its own URL. Icons
    /// are the embedded set (offline); a site without one gets a neutral
    /// initial tile.
    /// </summary>
    public partial class AiView : UserControl
    {
        /// <summary>
        /// InitializeComponent must run before Build, because it is what assigns the GroupsHost and
        /// AiScroll fields that Build and the scroll methods use.
        /// </summary>
        public AiView()
        {
            InitializeComponent();
            Build();
        }

        /// <summary>Jump to the very bottom of the groups.</summary>
        public void ScrollToBottom() => AiScroll.ScrollToEnd();

        /// <summary>Scroll the grid to a fraction (0..1) of its height.</summary>
        public void ScrollToFraction(double fraction)
        {
            // The scroll range is the content height minus the visible height. For example, an
            // extent of 1200 and a viewport of 400 give max 800, so fraction 0.25 scrolls to 200
            // and 1.7 is clamped to 1, giving 800.
            var max = AiScroll.Extent.Height - AiScroll.Viewport.Height;
            // When the content fits inside the viewport, max is zero or negative and the offset is
            // left unchanged.
            if (max <= 0) return;
            // The horizontal offset is reset to 0, so only the vertical position comes from the
            // fraction.
            AiScroll.Offset = new Avalonia.Vector(0, max * Math.Clamp(fraction, 0.0, 1.0));
        }

        /// <summary>Jump to the top of the groups.</summary>
        public void ScrollToTop() => AiScroll.ScrollToHome();

        private void Build()
        {
            // Clearing first means a repeated call replaces the cards rather than appending a
            // second copy.
            GroupsHost.Children.Clear();

            // Cards appear in the catalog's group order.
            foreach (var group in AiCatalog.Groups)
                GroupsHost.Children.Add(BuildGroupCard(group));
        }

        private Control BuildGroupCard(AiGroup group)
        {
            // One wrapping row of site buttons for the group.
            var sitesRow = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Avalonia.Thickness(0, 8, 0, 0) };
            // Buttons flow left to right in site order and wrap onto new lines when the card is
            // too narrow.
            foreach (var site in group.Sites)
                sitesRow.Children.Add(BuildSiteButton(site));

            var stack = new StackPanel { Spacing = 2 };
            stack.Children.Add(new global::Avalonia.Controls.TextBlock
            {
                Text = group.Title,
                FontSize = 16,
                FontWeight = global::Avalonia.Media.FontWeight.Bold,
                Foreground = new SolidColorBrush(Color.Parse("#EAF2FB"))
            });
            // A null, empty or whitespace-only note adds no line at all, so the title sits
            // directly above the sites row.
            if (!string.IsNullOrWhiteSpace(group.Note))
                stack.Children.Add(new global::Avalonia.Controls.TextBlock
                {
                    Text = group.Note,
                    FontSize = 12,
                    Foreground = new SolidColorBrush(Color.Parse("#8FA3BB")),
                    TextWrapping = global::Avalonia.Media.TextWrapping.Wrap
                });
            stack.Children.Add(sitesRow);

            return new Border
            {
                Background = new SolidColorBrush(Color.Parse("#16202E")),
                BorderBrush = new SolidColorBrush(Color.Parse("#25334A")),
                BorderThickness = new Avalonia.Thickness(1),
                CornerRadius = new global::Avalonia.CornerRadius(14),
                Padding = new Avalonia.Thickness(16),
                BoxShadow = global::Avalonia.Media.BoxShadows.Parse("0 8 24 0 #66000000"),
                Child = stack
            };
        }

        /// <summary>
        /// The grid's fixed width of 245 gives every button the same width, so the tiles line up in
        /// the wrap panel whatever their text length.
        /// </summary>
        private Control BuildSiteButton(AiSite site)
        {
            var titleText = new global::Avalonia.Controls.TextBlock
            {
                Text = site.Title,
                FontSize = 14,
                FontWeight = global::Avalonia.Media.FontWeight.SemiBold,
                Foreground = new SolidColorBrush(Color.Parse("#E6EFF9")),
                TextWrapping = global::Avalonia.Media.TextWrapping.Wrap
            };
            var noteText = new global::Avalonia.Controls.TextBlock
            {
                // MaxLines of 2 caps long notes so that buttons in one row keep similar heights.
                Text = site.Note,
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.Parse("#8FA3BB")),
                TextWrapping = global::Avalonia.Media.TextWrapping.Wrap,
                MaxLines = 2
            };

            // Local icon only (no network); a site without one gets the neutral
            // initial tile instead of calling an external API.
            var tile = new global::Avalonia.Controls.Panel
            {
                Width = 46, Height = 46, VerticalAlignment = VerticalAlignment.Center
            };
            // Embedded returns an image or null. The `is { }` pattern takes the image only when it
            // is non-null and falls back to the letter tile otherwise.
            if (SiteIcons.Embedded(site.Url) is { } embedded)
                tile.Children.Add(new global::Avalonia.Controls.Image
                {
                    Source = embedded, Width = 40, Height = 40,
                    Stretch = Stretch.Uniform,
                    HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
                });
            else
                tile.Children.Add(NeutralTile(site.Title));

            var textStack = new global::Avalonia.Controls.StackPanel
            {
                Spacing = 2, VerticalAlignment = VerticalAlignment.Center
            };
            textStack.Children.Add(titleText);
            textStack.Children.Add(noteText);

            var inner = new global::Avalonia.Controls.Grid
            {
                ColumnDefinitions = new global::Avalonia.Controls.ColumnDefinitions("Auto,*"),
                ColumnSpacing = 10,
                Width = 245
            };
            // The tile is left in column 0 by default, and only the text stack is moved to column
            // 1.
            inner.Children.Add(tile);
            global::Avalonia.Controls.Grid.SetColumn(textStack, 1);
            inner.Children.Add(textStack);

            var button = new global::Avalonia.Controls.Button
            {
                Classes = { "linkcard" },
                Content = inner,
                Margin = new Avalonia.Thickness(0, 0, 8, 8),
                HorizontalContentAlignment = global::Avalonia.Layout.HorizontalAlignment.Right
            };
            global::Avalonia.Controls.ToolTip.SetTip(button,
                $"فتح {site.Title} في المتصفح.");
            // The lambda captures this loop's site, so each button opens its own URL.
            button.Click += (_, _) => OpenUrl(site.Url);
            return button;
        }

        private static Control NeutralTile(string title)
        {
            // "?" is shown when the title is null, empty or only whitespace. A title like "
            // Gemini" trims to "Gemini" and shows "G".
            var letter = "?";
            var trimmed = title?.Trim();
            if (!string.IsNullOrEmpty(trimmed))
                letter = trimmed[..1];

            return new Border
            {
                Width = 40, Height = 40,
                CornerRadius = new global::Avalonia.CornerRadius(20),
                Background = new SolidColorBrush(Color.Parse("#22303F")),
                BorderBrush = new SolidColorBrush(Color.Parse("#3A4B60")),
                BorderThickness = new Avalonia.Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = new global::Avalonia.Controls.TextBlock
                {
                    Text = letter, FontSize = 18,
                    FontWeight = global::Avalonia.Media.FontWeight.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = new SolidColorBrush(Color.Parse("#9FB4CC"))
                }
            };
        }

        private static void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute set to true makes the operating system open the URL with the
                // default browser. Without it, Process.Start would try to run the URL as a
                // program.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // The failure is logged and not rethrown, so a bad URL or a missing browser does
                // not escape the Click handler.
                AppRuntime.Log("open ai url failed: " + ex.Message);
            }
        }
    }
}
