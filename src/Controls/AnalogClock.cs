/*
 * Draws an analog watch face and its hands from a stored time, in one of several face styles
 * chosen by a string id. Each property setter stores its value and requests a repaint. Render
 * mirrors the drawing for right-to-left layouts, then calls RenderDial, which sizes the dial and
 * dispatches to one face renderer. Every face renderer draws its background and markers, then
 * calls DrawHands, which draws the hands through DrawHand and DrawSecondHand and finishes with the
 * centre cap. The _handOutline field is shared state: RenderDial resets it on each pass, and the
 * image face may change it before DrawHand reads it.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace SolteBex.Controls
{
    public class AnalogClock : Control
    {
        /// <summary>
        /// The font used by DrawNumbers for both the Arabic-digit and Roman-numeral labels.
        /// </summary>
        private static readonly FontFamily ClockFont =
            new FontFamily("avares://AldaRix/Assets/NotoSansArabic-Regular.ttf#Noto Sans Arabic");

        private DateTime _time = DateTime.Now;
        /// <summary>
        /// RenderDial matches this id exactly against the known style names, and any other id draws
        /// the classic face.
        /// </summary>
        private string _faceId = "classic";
        private bool _showSeconds = true;
        private Color _accent = Color.Parse("#17BFA3");
        /// <summary>
        /// Read only by the minimal and modern faces.
        /// </summary>
        private bool _isLightFace;
        private IImage? _faceImage;
        /// <summary>
        /// Chooses dark or white hands on the image face. It has no effect on the other faces.
        /// </summary>
        private bool _faceImageLight;
        /// <summary>
        /// Indexed by hour minus one, so hour 1 reads "I" and hour 12 reads "XII".
        /// </summary>
        private static readonly string[] Roman = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X", "XI", "XII" };

        private static readonly IBrush BezelBrush = Gradient(
            "#F4F7FA", "#A9B7C6", "#EDF2F7", "#6E7C8D", "#C7D2DE", "#8B98A8");

        private static readonly IBrush DarkFaceBrush = new RadialGradientBrush
        {
            Center = new RelativePoint(0.5, 0.5, RelativeUnit.Relative),
            GradientOrigin = new RelativePoint(0.36, 0.30, RelativeUnit.Relative),
            GradientStops =
            {
                new GradientStop(Color.Parse("#33445A"), 0.0),
                new GradientStop(Color.Parse("#1B2634"), 0.55),
                new GradientStop(Color.Parse("#0C1219"), 1.0),
            },
        };

        private static readonly IBrush GlassBrush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0.15, 0.0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0.7, 0.75, RelativeUnit.Relative),
            GradientStops =
            {
                new GradientStop(Color.Parse("#38FFFFFF"), 0.0),
                new GradientStop(Color.Parse("#12FFFFFF"), 0.35),
                new GradientStop(Color.Parse("#00FFFFFF"), 0.62),
                new GradientStop(Color.Parse("#0AFFFFFF"), 1.0),
            },
        };

        private static readonly IBrush LightHandBrush = Gradient("#8FA0B4", "#F3F8FC", "#7C8B9E");
        private static readonly IBrush DarkHandBrush = new SolidColorBrush(Color.Parse("#1E2836"));
        private static readonly IBrush WarmHandBrush = new SolidColorBrush(Color.Parse("#EDE4CE"));
        private static readonly IBrush WhiteHandBrush = new SolidColorBrush(Color.Parse("#F7FAFD"));
        private static readonly IBrush ShadowBrush = new SolidColorBrush(Color.Parse("#55000000"));
        private static readonly IBrush TickMinorBrush = new SolidColorBrush(Color.Parse("#5E7089"));
        private static readonly IBrush TickMajorBrush = new SolidColorBrush(Color.Parse("#DCE7F3"));
        private static readonly IBrush CenterCapBrush = new RadialGradientBrush
        {
            Center = new RelativePoint(0.35, 0.30, RelativeUnit.Relative),
            GradientStops =
            {
                new GradientStop(Color.Parse("#FFF6DA"), 0.0),
                new GradientStop(Color.Parse("#D9B45A"), 0.55),
                new GradientStop(Color.Parse("#7A6122"), 1.0),
            },
        };
        private static readonly IBrush DefaultHandOutline = new SolidColorBrush(Color.Parse("#33000000"));
        private static readonly IBrush StrongHandOutline = new SolidColorBrush(Color.Parse("#99000000"));
        /// <summary>
        /// Reset to DefaultHandOutline at the start of every RenderDial pass, so a stronger outline
        /// set by the image face does not carry over to other faces.
        /// </summary>
        private IBrush _handOutline = DefaultHandOutline;

        public DateTime Time
        {
            get => _time;
            // Callers driving a ticking clock set this each tick. The hands are computed from it
            // only when the control renders.
            set { _time = value; InvalidateVisual(); }
        }

        public string ClockFaceId
        {
            get => _faceId;
            // Null, empty or whitespace ids fall back to the classic face, so the renderer's
            // switch always receives a non-null id.
            set { _faceId = string.IsNullOrWhiteSpace(value) ? "classic" : value; InvalidateVisual(); }
        }

        public bool ShowSeconds
        {
            get => _showSeconds;
            set { _showSeconds = value; InvalidateVisual(); }
        }

        public Color AccentColor
        {
            get => _accent;
            set { _accent = value; InvalidateVisual(); }
        }

        /// <summary>Light face: the colours are matched to a light background.</summary>
        public bool IsLightFace
        {
            get => _isLightFace;
            set { _isLightFace = value; InvalidateVisual(); }
        }

        /// <summary>The clock's face picture.</summary>
        public IImage? FaceImage
        {
            get => _faceImage;
            set { _faceImage = value; InvalidateVisual(); }
        }

        /// <summary>Whether the face picture is light (to choose the colours of its hands).</summary>
        public bool FaceImageLight
        {
            get => _faceImageLight;
            set { _faceImageLight = value; InvalidateVisual(); }
        }

        /// <summary>Loads a face by id; for an "img:" id the picture is loaded too.</summary>
        public void LoadFace(string faceId)
        {
            // The id is stored first. RenderDial needs both the "img:" prefix and a non-null
            // FaceImage before it draws the picture face.
            ClockFaceId = faceId;
            if (faceId.StartsWith("img:", StringComparison.Ordinal))
            {
                var e = Services.FaceLibrary.Find(faceId);
                FaceImage = Services.FaceLibrary.LoadBitmap(faceId, 0);
                // The light flag is true only when the library returns an entry that is both
                // shipped and marked light. A missing entry gets white hands.
                FaceImageLight = e != null && e.Shipped && e.Light;
            }
            else
            {
                // Clearing the image keeps a bitmap from an earlier "img:" face from lingering
                // after a switch to a built-in style.
                FaceImage = null;
            }
        }

        private static IBrush Gradient(params string[] colors)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
            };
            for (var i = 0; i < colors.Length; i++)
                brush.GradientStops.Add(new GradientStop(Color.Parse(colors[i]), i / (double)(colors.Length - 1)));
            return brush;
        }

        public override void Render(DrawingContext context)
        {
            // Right to left, the clock is mirrored horizontally: x' = W - x.
            if (FlowDirection == FlowDirection.RightToLeft && Bounds.Width > 0)
            {
                // The matrix maps (x, y) to (Bounds.Width - x, y). The whole dial, including the
                // numeral text, is drawn mirrored, and the hands sweep anticlockwise on screen.
                using (context.PushTransform(new Matrix(-1, 0, 0, 1, Bounds.Width, 0)))
                    RenderDial(context);
                return;
            }
            RenderDial(context);
        }

        private void RenderDial(DrawingContext context)
        {
            double w = Bounds.Width, h = Bounds.Height;
            // Returns without drawing for controls too small to hold a dial.
            if (w <= 4 || h <= 4) return;
            var center = new Point(w / 2, h / 2);
            // The 10-pixel margin leaves room for the soft shadow. For example, a 200×150 control
            // gives centre (100, 75) and radius 65.
            var radius = Math.Min(w, h) / 2 - 10;
            // A radius below 22 would make the inner face radii of the bezelled styles shrink below
            // zero: the classic face sits 20 px inside the rim and its bevel 2 px further in.
            if (radius < 22) return;
            _handOutline = DefaultHandOutline;

            // Both conditions are required. An "img:" id without a loaded bitmap falls through to
            // the switch and draws the classic face.
            if (_faceImage != null && _faceId.StartsWith("img:", StringComparison.Ordinal))
            {
                RenderImageFace(context, center, radius);
                return;
            }

            switch (_faceId)
            {
                case "minimal": RenderMinimal(context, center, radius); break;
                case "roman": RenderRoman(context, center, radius); break;
                case "modern": RenderModern(context, center, radius); break;
                default: RenderClassic(context, center, radius); break;
            }
        }

        private void RenderImageFace(DrawingContext context, Point center, double radius)
        {
            // Soft shadow and the face picture; the hands contrast with the picture (light face → dark hands).
            if (_faceImage == null) return;
            // The shadow is drawn first so that the picture covers its inner part.
            SoftShadow(context, center, radius, 8);
            var d = radius * 2;
            context.DrawImage(_faceImage, new Rect(center.X - radius, center.Y - radius, d, d));
            // The hands contrast with the picture: light images get dark hands with the light
            // default outline, and dark images get white hands with the stronger outline.
            var hourBrush = _faceImageLight ? DarkHandBrush : WhiteHandBrush;
            _handOutline = _faceImageLight ? DefaultHandOutline : StrongHandOutline;
            DrawHands(context, center, radius, hourBrush, hourBrush, new SolidColorBrush(_accent), false);
        }

        private void RenderClassic(DrawingContext context, Point center, double radius)
        {
            // The drawing order builds the dial from back to front: shadow, bezel ring, a dark
            // ring 14 px inside, the face 20 px inside, a bevel stroke, then the translucent
            // glass. Ticks, numbers and hands come last so they sit above the glass.
            SoftShadow(context, center, radius, 10);
            // Bezel — silver ring with a specular highlight
            context.DrawEllipse(BezelBrush, null, center, radius, radius);
            var midRadius = radius - 14;
            context.DrawEllipse(new SolidColorBrush(Color.Parse("#0A0F15")), null, center, midRadius, midRadius);
            // Dark face
            var faceRadius = radius - 20;
            context.DrawEllipse(DarkFaceBrush, null, center, faceRadius, faceRadius);
            // Inner bevel shadow
            context.DrawEllipse(null, new Pen(new SolidColorBrush(Color.Parse("#66000000")), 7), center, faceRadius - 2, faceRadius - 2);
            // Glass sheen
            context.DrawEllipse(GlassBrush, null, center, faceRadius, faceRadius);

            DrawTicks(context, center, faceRadius, TickMajorBrush, TickMinorBrush);
            DrawNumbers(context, center, faceRadius, i => i.ToString(CultureInfo.InvariantCulture),
                faceRadius * 0.145, new SolidColorBrush(Color.Parse("#E4EDF7")));
            DrawHands(context, center, faceRadius, LightHandBrush, Gradient("#9AABBE", "#FBFDFF", "#8796A8"),
                new SolidColorBrush(Color.Parse("#E2453C")), classicCap: true);
        }

        private void RenderMinimal(DrawingContext context, Point center, double radius)
        {
            // IsLightFace swaps the face, rim and minor-marker colours. The hands stay dark in
            // both cases.
            var face = IsLightFace ? Color.Parse("#FFFFFF") : Color.Parse("#F4F6F9");
            var rim = IsLightFace ? Color.Parse("#C9D3DF") : Color.Parse("#B9C4D2");
            SoftShadow(context, center, radius, 6);
            context.DrawEllipse(
                new SolidColorBrush(face),
                new Pen(new SolidColorBrush(rim), 2.2),
                center, radius, radius);
            var faceRadius = radius - 6;
            var majorMarker = new SolidColorBrush(Color.Parse("#2B3646"));
            var minorMarker = new SolidColorBrush(IsLightFace ? Color.Parse("#C2CCD8") : Color.Parse("#AEB9C7"));
            var hourBrush = new SolidColorBrush(Color.Parse("#2B3646"));

            // There are 60 ticks, one every 6°. Every fifth tick is an hour marker, 12 px long and
            // 2.2 wide, while the others are 5 px long and 1.0 wide.
            for (var i = 0; i < 60; i++)
            {
                var angle = i * 6 * Math.PI / 180;
                var major = i % 5 == 0;
                var outer = faceRadius - 6;
                var inner = outer - (major ? 12 : 5);
                context.DrawLine(
                    new Pen(major ? majorMarker : minorMarker, major ? 2.2 : 1.0),
                    Polar(center, inner, angle),
                    Polar(center, outer, angle));
            }
            // Dots sit at 12, 3, 6 and 9 o'clock, at hour × 30°, inside the tick ring.
            foreach (var hour in new[] { 0, 3, 6, 9 })
            {
                var angle = hour * 30 * Math.PI / 180;
                context.DrawEllipse(hourBrush, null, Polar(center, faceRadius - 26, angle), 3.4, 3.4);
            }
            DrawHands(context, center, faceRadius, DarkHandBrush, DarkHandBrush, new SolidColorBrush(_accent), classicCap: false);
        }

        private void RenderRoman(DrawingContext context, Point center, double radius)
        {
            SoftShadow(context, center, radius, 10);
            context.DrawEllipse(
                Gradient("#E8E2D2", "#9C9068", "#F2EDDD", "#6E6444", "#CFC6AC"),
                null, center, radius, radius);
            var faceRadius = radius - 18;
            context.DrawEllipse(new RadialGradientBrush
            {
                Center = new RelativePoint(0.5, 0.5, RelativeUnit.Relative),
                GradientStops =
                {
                    new GradientStop(Color.Parse("#243043"), 0),
                    new GradientStop(Color.Parse("#141C27"), 0.7),
                    new GradientStop(Color.Parse("#0A0F16"), 1),
                },
            }, null, center, faceRadius, faceRadius);
            context.DrawEllipse(GlassBrush, null, center, faceRadius, faceRadius);

            DrawTicks(context, center, faceRadius,
                new SolidColorBrush(Color.Parse("#B9A572")),
                new SolidColorBrush(Color.Parse("#5B6478")));
            // DrawNumbers passes n from 1 to 12, so n - 1 stays within the 12-entry Roman array.
            DrawNumbers(context, center, faceRadius, i => Roman[i - 1],
                faceRadius * 0.135, new SolidColorBrush(Color.Parse("#E7DCC0")));
            DrawHands(context, center, faceRadius, WarmHandBrush, WarmHandBrush,
                new SolidColorBrush(_accent), classicCap: true);
        }

        private void RenderModern(DrawingContext context, Point center, double radius)
        {
            var face = IsLightFace ? Color.Parse("#FFFFFF") : Color.Parse("#0B0E13");
            var rim = IsLightFace ? Color.Parse("#DDE3EC") : Color.Parse("#1A1E25");
            context.DrawEllipse(new SolidColorBrush(face), new Pen(new SolidColorBrush(rim), 3), center, radius, radius);
            var faceRadius = radius - 8;
            var accentBrush = new SolidColorBrush(_accent);
            var minuteBrush = new SolidColorBrush(IsLightFace ? Color.Parse("#5C6675") : Color.Parse("#C9D2DE"));
            var ringBrush = new SolidColorBrush(IsLightFace ? Color.Parse("#C4CDD9") : Color.Parse("#2A303A"));

            // The minute ring skips multiples of 5, leaving those positions to the hour markers
            // drawn in the next loop.
            for (var i = 0; i < 60; i++)
            {
                if (i % 5 == 0) continue;
                var angle = i * 6 * Math.PI / 180;
                context.DrawLine(new Pen(ringBrush, 1),
                    Polar(center, faceRadius - 10, angle), Polar(center, faceRadius - 5, angle));
            }
            for (var i = 0; i < 12; i++)
            {
                var angle = i * 30 * Math.PI / 180;
                // Every third hour marker (12, 3, 6 and 9) is drawn thicker and in the accent
                // colour.
                var major = i % 3 == 0;
                var brush = major ? accentBrush : minuteBrush;
                context.DrawLine(new Pen(brush, major ? 5 : 3),
                    Polar(center, faceRadius - 22, angle), Polar(center, faceRadius - 8, angle));
            }
            DrawHands(context, center, faceRadius, WhiteHandBrush, WhiteHandBrush, accentBrush, classicCap: false);
        }

        private static Point Polar(Point center, double distance, double angle)
        {
            // The angle is in radians, measured clockwise from 12 o'clock. Y is subtracted because
            // screen y grows downward. For example, angle π/2 at distance d gives (center.X + d,
            // center.Y), which is 3 o'clock.
            return new Point(center.X + distance * Math.Sin(angle), center.Y - distance * Math.Cos(angle));
        }

        private static void SoftShadow(DrawingContext context, Point center, double radius, int steps)
        {
            for (var i = 0; i < steps; i++)
            {
                // The rings grow 1.6 px per step and are shifted 7 px down. Their alpha falls by 2
                // per step from 26, so ten steps range from alpha 26 to 8. Stacked translucent
                // fills make the shadow darkest near the dial.
                var r = radius + 2 + i * 1.6;
                var alpha = (byte)Math.Max(0, 26 - i * 2);
                // Alpha would reach zero only at step 13, so this exit matters only when steps
                // exceeds 13.
                if (alpha == 0) break;
                var shadow = new SolidColorBrush(Color.FromArgb(alpha, 0, 0, 0));
                context.DrawEllipse(shadow, null, new Point(center.X, center.Y + 7), r, r);
            }
        }

        private static void DrawTicks(DrawingContext context, Point center, double faceRadius, IBrush major, IBrush minor)
        {
            for (var i = 0; i < 60; i++)
            {
                var angle = i * 6 * Math.PI / 180;
                var isMajor = i % 5 == 0;
                var outer = faceRadius - 8;
                // On these faces, hour ticks are 17 px long and 3.2 wide, and minute ticks are 8
                // px long and 1.2 wide. All ticks end 8 px inside the face edge.
                var inner = outer - (isMajor ? 17 : 8);
                context.DrawLine(
                    new Pen(isMajor ? major : minor, isMajor ? 3.2 : 1.2),
                    Polar(center, inner, angle), Polar(center, outer, angle));
            }
        }

        private static void DrawNumbers(DrawingContext context, Point center, double faceRadius,
            Func<int, string> label, double size, IBrush brush)
        {
            var typeface = new Typeface(ClockFont, FontStyle.Normal, FontWeight.Bold, FontStretch.Normal);
            // Labels smaller than 4 units are skipped. This happens on very small dials, because
            // callers pass about 14% of the face radius.
            if (size < 4) return;
            for (var n = 1; n <= 12; n++)
            {
                // Numeral n sits at n × 30°, so 12 lands at 360°, the top. Each label is placed
                // inward by its own size plus 14 px so it clears the hour ticks.
                var angle = n * 30 * Math.PI / 180;
                var pos = Polar(center, faceRadius - size - 14, angle);
                var text = new FormattedText(label(n), CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight, typeface, size, brush);
                // Subtracting half the measured width and height centres each label on its polar
                // point.
                context.DrawText(text, new Point(pos.X - text.Width / 2, pos.Y - text.Height / 2));
            }
        }

        private void DrawHands(DrawingContext context, Point center, double faceRadius,
            IBrush hourBrush, IBrush minuteBrush, IBrush secondBrush, bool classicCap)
        {
            var t = _time;
            // Angles are in degrees clockwise from 12. Each hand includes the fraction of the next
            // smaller unit, so the hands move smoothly. For example, 15:30:15 gives hour (3 + 0.5)
            // × 30 = 105°, minute (30 + 0.25) × 6 = 181.5° and second 15 × 6 = 90°.
            var seconds = (t.Second + t.Millisecond / 1000.0) * 6.0;
            var minutes = (t.Minute + t.Second / 60.0) * 6.0;
            var hours = (t.Hour % 12 + t.Minute / 60.0) * 30.0;

            // The hour hand is drawn first and the minute hand over it. The second hand and the
            // cap follow, so each later part covers the pivots of the earlier ones.
            DrawHand(context, center, hours, faceRadius * 0.50, faceRadius * 0.075, faceRadius * 0.10, hourBrush);
            DrawHand(context, center, minutes, faceRadius * 0.74, faceRadius * 0.055, faceRadius * 0.13, minuteBrush);
            if (_showSeconds)
            {
                DrawSecondHand(context, center, seconds, faceRadius, secondBrush);
            }

            // center cap
            var capRadius = faceRadius * (classicCap ? 0.062 : 0.050);
            // Shadow of the center cap.
            context.DrawEllipse(new SolidColorBrush(Color.Parse("#66000000")), null,
                new Point(center.X + 1.5, center.Y + 2.5), capRadius, capRadius);
            // The classic cap uses the gold gradient with a rim. Other faces fill the cap with the
            // second-hand brush so it matches the seconds colour.
            if (classicCap)
            {
                context.DrawEllipse(CenterCapBrush, new Pen(new SolidColorBrush(Color.Parse("#8A6F2A")), 1), center, capRadius, capRadius);
            }
            else
            {
                context.DrawEllipse(secondBrush, null, center, capRadius, capRadius);
            }
            // A small translucent white dot, offset up and to the left, acts as a highlight on the
            // cap.
            context.DrawEllipse(new SolidColorBrush(Color.Parse("#CCFFFFFF")), null,
                new Point(center.X - capRadius * 0.30, center.Y - capRadius * 0.35), capRadius * 0.28, capRadius * 0.28);
        }

        private void DrawHand(DrawingContext context, Point center, double angleDegrees,
            double length, double width, double tail, IBrush brush)
        {
            // The same geometry is used for both the shadow and the hand. It is built pointing up
            // from the origin, so rotation 0 means 12 o'clock.
            var geometry = HandGeometry(length, width, tail);
            // The shape is rotated about its own origin and then moved to the centre. The shadow
            // copy lands 2.5 px right and 4 px down. Positive angles turn clockwise on screen
            // because y points down.
            using (context.PushTransform(Matrix.CreateRotation(angleDegrees * Math.PI / 180)
                * Matrix.CreateTranslation(center.X + 2.5, center.Y + 4)))
            {
                context.DrawGeometry(ShadowBrush, null, geometry);
            }

            using (context.PushTransform(Matrix.CreateRotation(angleDegrees * Math.PI / 180)
                * Matrix.CreateTranslation(center.X, center.Y)))
            {
                // The outline colour comes from the shared _handOutline field, which the image
                // face may have changed in this pass.
                context.DrawGeometry(brush, new Pen(_handOutline, 1), geometry);
            }
        }

        private static void DrawSecondHand(DrawingContext context, Point center, double angleDegrees,
            double faceRadius, IBrush brush)
        {
            var length = faceRadius * 0.84;
            var tail = faceRadius * 0.17;
            var geometry = new StreamGeometry();
            using (var gc = geometry.Open())
            {
                // The hand is a thin quad, 2.4 wide at the tail below the centre and 1.6 wide at
                // the tip. It is drawn without an outline pen.
                gc.BeginFigure(new Point(-1.2, tail), true);
                gc.LineTo(new Point(-0.8, -length));
                gc.LineTo(new Point(0.8, -length));
                gc.LineTo(new Point(1.2, tail));
                gc.EndFigure(true);
            }
            using (context.PushTransform(Matrix.CreateRotation(angleDegrees * Math.PI / 180)
                * Matrix.CreateTranslation(center.X + 2.0, center.Y + 3.0)))
            {
                context.DrawGeometry(ShadowBrush, null, geometry);
            }
            using (context.PushTransform(Matrix.CreateRotation(angleDegrees * Math.PI / 180)
                * Matrix.CreateTranslation(center.X, center.Y)))
            {
                context.DrawGeometry(brush, null, geometry);
                // This dot is drawn inside the rotated transform, so it always stays on the hand
                // at 42% of the face radius.
                context.DrawEllipse(brush, null, new Point(0, -faceRadius * 0.42), 3, 3);
            }
        }

        private static StreamGeometry HandGeometry(double length, double width, double tail)
        {
            var geometry = new StreamGeometry();
            using (var gc = geometry.Open())
            {
                var hw = width / 2;
                // The shape is a seven-point polygon: a tip, shoulders 1.6 widths below it, then a
                // taper to 72% of the half-width at the pivot and 62% at the tail end. For
                // example, the hour hand on a face of radius 100 has length 50, width 7.5 and tail
                // 10. Its points are the tip (0, -50), shoulders (±3.75, -38), pivot (±2.7, 0) and
                // tail (±2.325, 10).
                gc.BeginFigure(new Point(0, -length), isFilled: true);
                gc.LineTo(new Point(hw, -length + width * 1.6));
                gc.LineTo(new Point(hw * 0.72, 0));
                gc.LineTo(new Point(hw * 0.62, tail));
                gc.LineTo(new Point(-hw * 0.62, tail));
                gc.LineTo(new Point(-hw * 0.72, 0));
                gc.LineTo(new Point(-hw, -length + width * 1.6));
                gc.EndFigure(true);
            }
            return geometry;
        }
    }
}
