using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// XAML text in the current language: {userControl:CoreText ResourceName=确认} gives CoreHelper.Map of it.
    /// </summary>
    public class CoreText : MarkupExtension
    {
        public string ResourceName { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => CoreHelper.Map(ResourceName);
    }

    /// <summary>
    /// A text label: shows Text, or ResourceName in the current language when no Text is set.
    /// </summary>
    public class CoreLabel : TextBlock
    {
        public static readonly DependencyProperty ResourceNameProperty = DependencyProperty.Register(nameof(ResourceName), typeof(string), typeof(CoreLabel),
            new PropertyMetadata(null, (d, e) => { var l = (CoreLabel)d; if (l.ReadLocalValue(TextProperty) == DependencyProperty.UnsetValue) l.Text = CoreHelper.Map((string)e.NewValue); }));
        public string ResourceName { get => (string)GetValue(ResourceNameProperty); set => SetValue(ResourceNameProperty, value); }
    }
}
