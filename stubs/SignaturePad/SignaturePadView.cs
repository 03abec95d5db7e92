// Stands in for SignaturePad.Forms (Xamarin.Controls.SignaturePad.Forms): keeps the strokes drawn on the console and renders them through SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat { Png, Jpeg }

    public class SignaturePadView : View
    {
        public static readonly BindableProperty StrokeWidthProperty = Create(nameof(StrokeWidth), 2f);
        public static readonly BindableProperty StrokeColorProperty = Create(nameof(StrokeColor), Color.Black);
        public static readonly BindableProperty CaptionTextProperty = Create(nameof(CaptionText), "");
        public static readonly BindableProperty CaptionTextColorProperty = Create(nameof(CaptionTextColor), Color.Black);
        public static readonly BindableProperty ClearTextProperty = Create(nameof(ClearText), "");
        public static readonly BindableProperty ClearTextColorProperty = Create(nameof(ClearTextColor), Color.Black);
        public static readonly BindableProperty PromptTextProperty = Create(nameof(PromptText), "");
        public static readonly BindableProperty PromptTextColorProperty = Create(nameof(PromptTextColor), Color.Black);
        public static readonly BindableProperty SignatureLineColorProperty = Create(nameof(SignatureLineColor), Color.Black);

        readonly List<Point[]> strokes = new List<Point[]>();

        public SignaturePadView()
        {
            // The labels and the line are only bound here, never placed on the pad, whereas the
            // library's control shows them on screen.
            CaptionLabel.SetBinding(Label.TextProperty, new Binding(nameof(CaptionText), source: this));
            CaptionLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(CaptionTextColor), source: this));
            ClearLabel.SetBinding(Label.TextProperty, new Binding(nameof(ClearText), source: this));
            ClearLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(ClearTextColor), source: this));
            SignaturePrompt.SetBinding(Label.TextProperty, new Binding(nameof(PromptText), source: this));
            SignaturePrompt.SetBinding(Label.TextColorProperty, new Binding(nameof(PromptTextColor), source: this));
            SignatureLine.SetBinding(BoxView.ColorProperty, new Binding(nameof(SignatureLineColor), source: this));
        }

        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public string CaptionText { get => (string)GetValue(CaptionTextProperty); set => SetValue(CaptionTextProperty, value); }
        public Color CaptionTextColor { get => (Color)GetValue(CaptionTextColorProperty); set => SetValue(CaptionTextColorProperty, value); }
        public string ClearText { get => (string)GetValue(ClearTextProperty); set => SetValue(ClearTextProperty, value); }
        public Color ClearTextColor { get => (Color)GetValue(ClearTextColorProperty); set => SetValue(ClearTextColorProperty, value); }
        public string PromptText { get => (string)GetValue(PromptTextProperty); set => SetValue(PromptTextProperty, value); }
        public Color PromptTextColor { get => (Color)GetValue(PromptTextColorProperty); set => SetValue(PromptTextColorProperty, value); }
        public Color SignatureLineColor { get => (Color)GetValue(SignatureLineColorProperty); set => SetValue(SignatureLineColorProperty, value); }

        public Label CaptionLabel { get; } = new Label();
        public Label ClearLabel { get; } = new Label();
        public Label SignaturePrompt { get; } = new Label();
        public BoxView SignatureLine { get; } = new BoxView();

        public int StrokeCount => strokes.Count;
        public bool IsBlank => strokes.Count == 0;

        /// <summary>Every point of every stroke, a copy taken now.</summary>
        public IEnumerable<Point> Points => strokes.SelectMany(s => s).ToArray();

        /// <summary>A stroke drawn by the finger (the console's draw command).</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToArray();
            if (stroke.Length == 0)
                return;
            strokes.Add(stroke);
            OnPropertyChanged(nameof(StrokeCount));
        }

        public void Clear()
        {
            strokes.Clear();
            OnPropertyChanged(nameof(StrokeCount));
        }

        /// <summary>The strokes on fillColor, cropped to the drawing or the whole pad; null when blank. Without a target size the aspect is always kept.</summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            if (IsBlank)
                return Task.FromResult<Stream>(null);
            var all = strokes.SelectMany(s => s).ToArray();
            var margin = StrokeWidth / 2 + 1;
            var right = all.Max(p => p.X) + margin;
            var bottom = all.Max(p => p.Y) + margin;
            var bounds = shouldCrop
                ? new SKRect((float)(all.Min(p => p.X) - margin), (float)(all.Min(p => p.Y) - margin), (float)right, (float)bottom)
                : new SKRect(0, 0, (float)Math.Max(Width, right), (float)Math.Max(Height, bottom));
            // The image has one pixel per unit of the stroke coordinates; the library also offers
            // overloads that take a scale or a target size.
            using (var surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(bounds.Width), (int)Math.Ceiling(bounds.Height))))
            using (var paint = new SKPaint { Color = ToSk(strokeColor), StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                var canvas = surface.Canvas;
                canvas.Clear(ToSk(fillColor));
                canvas.Translate(-bounds.Left, -bounds.Top);
                foreach (var stroke in strokes)
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        foreach (var p in stroke)
                            path.LineTo((float)p.X, (float)p.Y);
                        canvas.DrawPath(path, paint);
                    }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
            }
        }

        static SKColor ToSk(Color c)
        {
            return new SKColor((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255), (byte)(c.A * 255));
        }

        static BindableProperty Create<T>(string name, T value)
        {
            return BindableProperty.Create(name, typeof(T), typeof(SignaturePadView), value);
        }
    }
}
