/*
 * The links tab. Build reads the categories LinkService.Load returns (links.json, first written
 * from DefaultLinks) and turns each into a card of link buttons in AiView's style: the site's icon
 * from SiteIcons when there is one, otherwise the letter tile, replaced by the favicon once
 * FetchAsync brings it. A click opens the link in the browser. Import and export pick a file and
 * hand it to LinkService.ImportFrom / ExportTo, showing their message; a good import rebuilds.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using SolteBex.Models;
using SolteBex.Services;

namespace SolteBex.Views
{
    public partial class LinksView : UserControl
    {
        /// <summary>
        /// Shared by the open and save pickers, so both show and suggest only files matching
        /// *.json.
        /// </summary>
        private static readonly FilePickerFileType JsonFiles = new("ملف روابط") { Patterns = new[] { "*.json" } };

        public LinksView()
        {
            // Runs before the handlers and Build because both use the named controls GroupsHost
            // and StatusText that InitializeComponent sets up.
            InitializeComponent();
            ImportBtn.Click += async (_, _) => await ImportAsync();
            ExportBtn.Click += async (_, _) => await ExportAsync();
            Build();
        }

        private void Build()
        {
            // Build is also called again after each good import, so the old cards are cleared
            // first; otherwise the imported categories would be added below the previous ones.
            GroupsHost.Children.Clear();
            var categories = LinkService.Load(out _, out var error);
            // The error text only goes to the status line; whatever list Load returned is still
            // turned into cards below.
            if (error is not null) StatusText.Text = error;
            foreach (var category in categories)
                GroupsHost.Children.Add(BuildCategoryCard(category));
        }

        private Control BuildCategoryCard(LinkCategory category)
        {
            // A WrapPanel lets the fixed-width link buttons flow onto further rows when a category
            // has more links than fit across the card.
            var linksRow = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Avalonia.Thickness(0, 8, 0, 0) };
            foreach (var link in category.Links)
                linksRow.Children.Add(BuildLinkButton(link));

            var stack = new StackPanel { Spacing = 2 };
            stack.Children.Add(new TextBlock
            {
                Text = category.Name,
                FontSize = 16,
                FontWeight = FontWeight.Bold,
                Foreground = new SolidColorBrush(Color.Parse("#EAF2FB"))
            });
            stack.Children.Add(linksRow);

            return new Border
            {
                Background = new SolidColorBrush(Color.Parse("#16202E")),
                BorderBrush = new SolidColorBrush(Color.Parse("#25334A")),
                BorderThickness = new Avalonia.Thickness(1),
                CornerRadius = new Avalonia.CornerRadius(14),
                Padding = new Avalonia.Thickness(16),
                BoxShadow = BoxShadows.Parse("0 8 24 0 #66000000"),
                Child = stack
            };
        }

        private Control BuildLinkButton(LinkItem link)
        {
            var tile = new Panel { Width = 46, Height = 46, VerticalAlignment = VerticalAlignment.Center };
            // A known site's icon is available at once; any other link starts with the letter tile
            // and may get its favicon later.
            if (SiteIcons.For(link.Url) is { } icon)
                tile.Children.Add(IconImage(icon));
            else
            {
                tile.Children.Add(NeutralTile(link.Title));
                // Not awaited, so building the cards never waits on a download; the tile keeps its
                // letter until FetchIconAsync swaps it.
                _ = FetchIconAsync(link.Url, tile);
            }

            var textStack = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
            textStack.Children.Add(new TextBlock
            {
                Text = link.Title,
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                Foreground = new SolidColorBrush(Color.Parse("#E6EFF9")),
                TextWrapping = TextWrapping.Wrap
            });
            textStack.Children.Add(new TextBlock
            {
                Text = LinkService.HostOf(link.Url),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.Parse("#8FA3BB"))
            });

            // The Auto column takes the 46-pixel tile and the star column gives the text the rest
            // of the fixed 200-pixel width, so every button has the same size and long titles
            // wrap.
            var inner = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 10, Width = 200 };
            inner.Children.Add(tile);
            Grid.SetColumn(textStack, 1);
            inner.Children.Add(textStack);

            var button = new Button
            {
                Classes = { "linkcard" },
                Content = inner,
                Margin = new Avalonia.Thickness(0, 0, 8, 8),
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            ToolTip.SetTip(button, $"فتح {link.Title} في المتصفح.");
            // The lambda captures this button's own link, so each button opens its own address.
            button.Click += (_, _) => OpenUrl(link.Url);
            return button;
        }

        /// <summary>Swaps the letter tile for the downloaded favicon when one arrives.</summary>
        private static async Task FetchIconAsync(string url, Panel tile)
        {
            // A null result leaves the letter tile in place; otherwise the tile is cleared first,
            // so the favicon replaces the letter rather than sitting on top of it.
            if (await SiteIcons.FetchAsync(url) is not { } icon) return;
            tile.Children.Clear();
            tile.Children.Add(IconImage(icon));
        }

        private static Image IconImage(Avalonia.Media.Imaging.Bitmap icon) => new()
        {
            Source = icon, Width = 40, Height = 40, Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
        };

        private static Control NeutralTile(string title)
        {
            var letter = "?";
            // A null or all-blank title keeps "?"; otherwise the tile shows the first character of
            // the trimmed title, so "  Mail" gives "M".
            var trimmed = title?.Trim();
            if (!string.IsNullOrEmpty(trimmed))
                letter = trimmed[..1];

            return new Border
            {
                Width = 40, Height = 40,
                CornerRadius = new Avalonia.CornerRadius(20),
                Background = new SolidColorBrush(Color.Parse("#22303F")),
                BorderBrush = new SolidColorBrush(Color.Parse("#3A4B60")),
                BorderThickness = new Avalonia.Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = letter, FontSize = 18, FontWeight = FontWeight.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = new SolidColorBrush(Color.Parse("#9FB4CC"))
                }
            };
        }

        private async Task ImportAsync()
        {
            var provider = TopLevel.GetTopLevel(this)?.StorageProvider;
            // Without a top level, for example when the view is not in a window, there is no
            // picker to show, so the call does nothing.
            if (provider is null) return;
            var picked = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "اختر ملف الروابط", AllowMultiple = false, FileTypeFilter = new[] { JsonFiles }
            });
            // A cancelled picker gives an empty list, and a file that is not on a local path gives
            // null; both end the import without a message.
            var path = picked.Count > 0 ? picked[0].TryGetLocalPath() : null;
            if (string.IsNullOrWhiteSpace(path)) return;
            Import(path);
        }

        /// <summary>Replaces the links with the file's and rebuilds; a refused file changes nothing.</summary>
        public void Import(string path)
        {
            // The category and link counts are not used here; only the result and the message
            // matter to the view.
            var ok = LinkService.ImportFrom(path, out _, out _, out var message);
            // A refused file skips the rebuild, so the cards on screen stay as they were, while
            // its message still reaches the status line.
            if (ok) Build();
            StatusText.Text = message;
        }

        private async Task ExportAsync()
        {
            var provider = TopLevel.GetTopLevel(this)?.StorageProvider;
            if (provider is null) return;
            var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "تصدير الروابط", SuggestedFileName = "links.json", DefaultExtension = "json",
                FileTypeChoices = new[] { JsonFiles }
            });
            // Cancelling the save dialog gives a null file, so nothing is written and the status
            // line keeps its text.
            var path = file?.TryGetLocalPath();
            if (string.IsNullOrWhiteSpace(path)) return;
            LinkService.ExportTo(path, out var message);
            StatusText.Text = message;
        }

        private static void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute is needed so the URL is handed to the system's default handler,
                // usually the browser, instead of being started as an executable.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // A failure only goes to the log; the user gets no message and the view carries
                // on.
                AppRuntime.Log("open link failed: " + ex.Message);
            }
        }
    }
}
