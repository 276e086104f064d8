using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.Core
{
    /// <summary>
    /// Attached looks for stock controls: FIcon (a Segoe MDL2 Assets glyph shown as a MenuItem's
    /// icon) with FIconSize, CornerRadius (of the control's border) and Watermark (the hint an
    /// empty TextBox shows).
    /// </summary>
    public static class ControlAttachProperty
    {
        #region FIcon
        public static readonly DependencyProperty FIconProperty = DependencyProperty.RegisterAttached("FIcon", typeof(string), typeof(ControlAttachProperty),
            new PropertyMetadata("", (d, e) => RefreshIcon(d)));
        public static string GetFIcon(DependencyObject d) => (string)d.GetValue(FIconProperty);
        public static void SetFIcon(DependencyObject d, string value) => d.SetValue(FIconProperty, value);

        public static readonly DependencyProperty FIconSizeProperty = DependencyProperty.RegisterAttached("FIconSize", typeof(double), typeof(ControlAttachProperty),
            new PropertyMetadata(14.0, (d, e) => RefreshIcon(d)));
        public static double GetFIconSize(DependencyObject d) => (double)d.GetValue(FIconSizeProperty);
        public static void SetFIconSize(DependencyObject d, double value) => d.SetValue(FIconSizeProperty, value);

        private static void RefreshIcon(DependencyObject d)
        {
            // Only a MenuItem shows the glyph. On other elements both values are stored but change
            // nothing visible.
            if (d is not MenuItem item) return;
            string icon = GetFIcon(d);
            // A null or empty glyph removes the icon. A change to FIconSize rebuilds the
            // TextBlock, so the size always follows the current setting.
            item.Icon = string.IsNullOrEmpty(icon) ? null : new TextBlock
            {
                Text = icon,
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = GetFIconSize(d),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
        }
        #endregion

        #region CornerRadius
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ControlAttachProperty),
            new PropertyMetadata(new CornerRadius(0), (d, e) => ApplyCornerRadius(d)));
        public static CornerRadius GetCornerRadius(DependencyObject d) => (CornerRadius)d.GetValue(CornerRadiusProperty);
        public static void SetCornerRadius(DependencyObject d, CornerRadius value) => d.SetValue(CornerRadiusProperty, value);

        private static void ApplyCornerRadius(DependencyObject d)
        {
            // A Border takes the radius directly. Other controls must wait until their template
            // exists.
            if (d is Border border) { border.CornerRadius = GetCornerRadius(d); return; }
            if (d is not Control control) return;
            // Removing the handler before adding it means repeated sets leave exactly one Loaded
            // handler.
            control.Loaded -= Control_Loaded;
            control.Loaded += Control_Loaded;
            // Loaded has already fired for a control on screen, so apply the radius now.
            if (control.IsLoaded) Control_Loaded(control, null);
        }

        /// <summary>Rounds the first Border of the control's template.</summary>
        private static void Control_Loaded(object sender, RoutedEventArgs e)
        {
            var control = (Control)sender;
            // Builds the template so that its Border exists before the search.
            control.ApplyTemplate();
            if (VisualTreeHelper.GetChildrenCount(control) > 0 && FindBorder(VisualTreeHelper.GetChild(control, 0)) is Border border)
                border.CornerRadius = GetCornerRadius(control);
        }

        /// <summary>
        /// Depth-first search that returns the first Border in visual-tree order, or null when
        /// there is none.
        /// </summary>
        private static Border FindBorder(DependencyObject d)
        {
            if (d is Border b) return b;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                if (FindBorder(VisualTreeHelper.GetChild(d, i)) is Border found) return found;
            return null;
        }
        #endregion

        #region Watermark
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(ControlAttachProperty),
            new PropertyMetadata("", (d, e) => AttachWatermark(d)));
        public static string GetWatermark(DependencyObject d) => (string)d.GetValue(WatermarkProperty);
        public static void SetWatermark(DependencyObject d, string value) => d.SetValue(WatermarkProperty, value);

        private static void AttachWatermark(DependencyObject d)
        {
            if (d is not TextBox box) return;
            // Removing the handler before adding it keeps one TextChanged handler however often
            // the watermark is set.
            box.TextChanged -= Watermark_Changed;
            box.TextChanged += Watermark_Changed;
            // Applies the hint at once for the box's current text.
            Watermark_Changed(box, null);
        }

        /// <summary>
        /// While the box is empty its background is the watermark text in grey over the box's own
        /// background; once it holds text the own background is back.
        /// </summary>
        private static void Watermark_Changed(object sender, TextChangedEventArgs e)
        {
            var box = (TextBox)sender;
            if (string.IsNullOrEmpty(box.Text) && !string.IsNullOrEmpty(GetWatermark(box)))
            {
                // The watermark is already showing. Building another would capture the watermark
                // brush as the hint's background, and the box's own background would be lost.
                if (box.Background is VisualBrush shown && shown.Visual is TextBlock) return;
                // The hint carries the box's current background so that it can be put back once
                // text appears.
                var hint = new TextBlock { Text = GetWatermark(box), Foreground = Brushes.Gray, Margin = new Thickness(4, 0, 0, 0), Background = box.Background };
                // SetCurrentValue leaves any local value or binding on Background in place instead
                // of replacing it.
                box.SetCurrentValue(Control.BackgroundProperty, new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center });
            }
            else if (box.Background is VisualBrush brush && brush.Visual is TextBlock hint)
            {
                // Restores the background that the hint saved when it was created.
                box.SetCurrentValue(Control.BackgroundProperty, hint.Background);
            }
        }
        #endregion
    }
}
