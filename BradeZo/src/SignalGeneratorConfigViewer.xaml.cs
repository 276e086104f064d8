/*
 * Lists the signal generators from Global.Instance.SignalGenerators and, when one is selected,
 * shows its Signals in a second list. The generator list is bound once, on Loaded. Each selection
 * change clears the old Signals binding and binds LV_SignalConfig to the newly selected generator,
 * gated by Read authority. Close shuts the canvas config area.
 */
using static BradeZo.Items.SignalGenerator;
using BradeZo.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo
{
    /// <summary>
    /// SignalGeneratorConfigViewer.xaml 的交互逻辑
    /// </summary>
    public partial class SignalGeneratorConfigViewer : UserControl
    {
        public SignalGeneratorConfigViewer()
        {
            InitializeComponent();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
        }


        private void Apply_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Holds the last selected generator; it keeps its value when the selection becomes null,
        /// because the handler returns before updating it.
        /// </summary>
        Items.SignalGenerator selecttedSignalGenerator=null;
        private void LV_SignalGenerators_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without Read authority the second list keeps whatever it showed before.
            if (!Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate, Modules.Authority.AuthorityOperateEnum.Read)) return;
            if (LV_SignalGenerators.SelectedItem == null) return;

            selecttedSignalGenerator = LV_SignalGenerators.SelectedItem as Items.SignalGenerator;
            if (selecttedSignalGenerator != null)
            {
                // The old binding points at the previously selected generator, so it is cleared
                // before the new one is set.
                BindingOperations.ClearBinding(LV_SignalConfig, ListView.ItemsSourceProperty);

                // OneWay means the list follows the generator's Signals property but never writes
                // back to it.
                LV_SignalConfig.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Signals")
                {
                    Source = selecttedSignalGenerator,
                    Mode = BindingMode.OneWay,
                });
            }

        }

        private void LV_SignalConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Global.Canvas.ConfigAreaClose();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds by property path on Global.Instance, so the list tracks the SignalGenerators
            // property rather than a copied collection.
            LV_SignalGenerators.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SignalGenerators")
            {
                Source = Global.Instance,
                Mode = BindingMode.OneWay,
            });
        }
    }
}
