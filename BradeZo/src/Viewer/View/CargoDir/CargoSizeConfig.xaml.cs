/*
 * Provides a user control with three double dependency properties, SizeLength, SizeWidth and
 * SizeHeight, each defaulting to 0.0, so a cargo's dimensions can be bound from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Viewer.View.CargoDir
{
    public partial class CargoSizeConfig : UserControl
    {
        public CargoSizeConfig()
        {
            InitializeComponent();
        }

        public double SizeLength { get { return (double)GetValue(SizeLengthProperty); } set { SetValue(SizeLengthProperty, value); } }
        /// <summary>
        /// Bindings and styles set the value through this registration and bypass the CLR wrapper,
        /// so any logic added to the wrapper would not run for them.
        /// </summary>
        public static readonly DependencyProperty SizeLengthProperty = DependencyProperty.Register("SizeLength", typeof(double), typeof(CargoSizeConfig), new PropertyMetadata(0.0));

        public double SizeWidth { get { return (double)GetValue(SizeWidthProperty); } set { SetValue(SizeWidthProperty, value); } }
        public static readonly DependencyProperty SizeWidthProperty = DependencyProperty.Register("SizeWidth", typeof(double), typeof(CargoSizeConfig), new PropertyMetadata(0.0));

        public double SizeHeight { get { return (double)GetValue(SizeHeightProperty); } set { SetValue(SizeHeightProperty, value); } }
        public static readonly DependencyProperty SizeHeightProperty = DependencyProperty.Register("SizeHeight", typeof(double), typeof(CargoSizeConfig), new PropertyMetadata(0.0));

    }
}
