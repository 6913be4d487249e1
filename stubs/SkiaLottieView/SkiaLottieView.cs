// Stand-in for a Lottie animation control drawn with SkiaSharp (SkiaSharp.Skottie and SkiaSharp.Views.WPF are not
// served here): the members the wait screen calls. It loads the animation's JSON file (a Lottie file has "layers")
// and, while playing, turns a ring once a second in the control's space.
namespace WaitScreen
{
    using System;
    using System.IO;
    using System.Text.Json;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public class SkiaLottieView : FrameworkElement
    {
        private readonly RotateTransform _turn = new RotateTransform();

        public bool HasAnimation { get; private set; }

        public void LoadFromFile(string path)
        {
            Unload();
            try
            {
                using var document = JsonDocument.Parse(File.ReadAllText(path));
                HasAnimation = document.RootElement.TryGetProperty("layers", out _);
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
            {
                HasAnimation = false;
            }
            InvalidateVisual();
        }

        public void PlayAnimation()
        {
            if (!HasAnimation) return;
            _turn.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        public void Unload()
        {
            _turn.BeginAnimation(RotateTransform.AngleProperty, null);
            HasAnimation = false;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawing)
        {
            if (!HasAnimation) return;
            double radius = Math.Min(ActualWidth, ActualHeight) / 2 - 2;
            if (radius <= 0) return;
            _turn.CenterX = ActualWidth / 2;
            _turn.CenterY = ActualHeight / 2;
            drawing.PushTransform(_turn);
            drawing.DrawEllipse(null, new Pen(Brushes.SteelBlue, 4) { DashStyle = new DashStyle(new double[] { 3, 2 }, 0) }, new Point(ActualWidth / 2, ActualHeight / 2), radius, radius);
            drawing.Pop();
        }
    }
}
