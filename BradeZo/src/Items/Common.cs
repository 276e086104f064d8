using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BradeZo.Items
{
    /// <summary>
    /// Small helpers the windows and low-code nodes share.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The first descendant of type T (named childName when one is given), searched depth
        /// first through the logical children and then the visual ones, so it also finds controls
        /// before their templates are applied; null when there is none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName = null) where T : DependencyObject
        {
            if (parent == null) return null;
            var children = LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>().ToList();
            if (parent is Visual || parent is System.Windows.Media.Media3D.Visual3D)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (!children.Contains(child)) children.Add(child);
                }
            }
            foreach (var child in children)
            {
                if (child is T found && (childName == null || (child as FrameworkElement)?.Name == childName))
                    return found;
                var inner = FindChild<T>(child, childName);
                if (inner != null) return inner;
            }
            return null;
        }

        public static DrawingImage ConvertSvg2Img(string filename) => Viewer.View.Controls.PictureView.ConvertSvg2Img(filename);

        /// <summary>
        /// True when both lists hold equal items in the same order (or both are null).
        /// </summary>
        public static bool ListEquals<T>(this IList<T> a, IList<T> b)
        {
            if (a == null || b == null) return a == null && b == null;
            return a.SequenceEqual(b);
        }
    }
}
