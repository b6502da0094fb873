/*
 * Clips a border's content to the border's own rounded inner shape, so children do not draw over
 * its corners. Each assigned child is placed inside a private Decorator, and that wrapper becomes
 * the border's real child. On every arrange pass, after the base layout has run, the wrapper's
 * clip is rebuilt from the border's current geometry.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyvaTro.Windows.UI
{
    public class ClippingBorder : Border
    {
        private readonly Decorator _childWrapper = new Decorator();
        private readonly RectangleGeometry _clipRect = new RectangleGeometry();


        protected override Size ArrangeOverride(Size finalSize)
        {
            finalSize = base.ArrangeOverride(finalSize);

            // Reads Border's non-public background geometry through reflection and shifts it up
            // and left by the border thickness, into the wrapper's coordinates. When that geometry
            // is unavailable, a rounded rectangle is used instead.
            if (typeof(Border).GetProperty("BackgroundGeometryCache", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(this) is Geometry backgroundGeometry)
            {
                _childWrapper.Clip = new GeometryGroup
                                     {
                                         Children = { backgroundGeometry },
                                         Transform = new TranslateTransform(-BorderThickness.Left, -BorderThickness.Top)
                                     };
            }
            else
            {
                // The radius is the top-left corner radius less half the left border width,
                // floored at zero: a radius of 10 with a border 4 wide gives 8.
                _clipRect.RadiusX = _clipRect.RadiusY = System.Math.Max(0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
                _clipRect.Rect = new Rect(_childWrapper.RenderSize);

                _childWrapper.Clip = _clipRect;
            }

            return finalSize;
        }

        public override UIElement Child
        {
            get => base.Child;
            set
            {
                // Assigning the same child again returns early, so the wrapper is not re-attached.
                if (ReferenceEquals(_childWrapper.Child, value))
                    return;

                _childWrapper.Child = value;
                base.Child = _childWrapper;
            }
        }
    }
}
