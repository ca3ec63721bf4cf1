// Stand-in for FontAwesome.WPF, which the NuGet registry here does not serve: only the spinning
// icon that MainWindow.xaml shows, drawn as an open circle in place of the font's glyph.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    /// <summary>
    /// The icons that can be shown.
    /// </summary>
    public enum FontAwesomeIcon
    {
        Spinner,
    }

    /// <summary>
    /// An icon that turns continuously while Spin is true.
    /// </summary>
    public class ImageAwesome : FrameworkElement
    {
        private readonly RotateTransform _rotation = new RotateTransform();
        private bool _spin;

        public ImageAwesome()
        {
            RenderTransform = _rotation;
            RenderTransformOrigin = new Point(0.5, 0.5);
        }

        public FontAwesomeIcon Icon { get; set; }

        public bool Spin
        {
            get { return _spin; }
            set
            {
                _spin = value;
                var turn = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever };
                _rotation.BeginAnimation(RotateTransform.AngleProperty, value ? turn : null);
            }
        }

        /// <summary>
        /// Draws three quarters of a circle, so that the turning can be seen.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var radius = Math.Max(Math.Min(ActualWidth, ActualHeight) / 2 - 2, 0);
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var arc = new StreamGeometry();
            using (var context = arc.Open())
            {
                context.BeginFigure(new Point(center.X, center.Y - radius), false, false);
                context.ArcTo(new Point(center.X - radius, center.Y), new Size(radius, radius), 0, true,
                    SweepDirection.Clockwise, true, false);
            }
            drawingContext.DrawGeometry(null, new Pen(Brushes.Gray, 4), arc);
        }
    }
}
