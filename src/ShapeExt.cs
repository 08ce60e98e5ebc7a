/*
 * Extension that sets an element's Canvas position and returns it, so placement chains onto
 * creation.
 */
using System.Windows;
using System.Windows.Controls;

namespace DiagHubv2
{
    internal static class ShapeExt
    {
        public static T At<T>(this T el, double left, double top) where T : UIElement
        {
            Canvas.SetLeft(el, left);
            Canvas.SetTop(el, top);
            return el;
        }
    }
}
