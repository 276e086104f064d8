/*
 * Manages the frpc configurations held in frpc.Instance.FrpcConfigs. The list LV_Clouds is bound
 * to that collection when the window loads, and the last non-null selection is kept in
 * selecttedConfig. Create opens an FrpAddEditor and adds its FrpcConfig unless the editor was
 * cancelled, while delete asks for confirmation before removing the selected entry. Connect and
 * disconnect only flip Enable on the selected entry, and a double-click reopens the editor on it.
 * The title-bar handlers drag, minimise and toggle a manual maximise.
 */
using BradeZo.Items;
using BradeZo.UControl;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.FrpClient.Windows
{
    /// <summary>
    /// FrpConfig.xaml 的交互逻辑
    /// </summary>
    public partial class FrpConfig : Window
    {
        public bool MaxFlag { get; set; } = false;
        public FrpConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set only by LV_Clouds_SelectionChanged and cleared by Btn_Delete; the delete, connect,
        /// disconnect and edit actions do nothing while it is null.
        /// </summary>
        FrpcConfig? selecttedConfig = null;

        private void Btn_CreateNew(object sender, RoutedEventArgs e)
        {
            FrpAddEditor frpAddEditor = new FrpAddEditor();
            frpAddEditor.ShowDialog();
            // Cancel is read after ShowDialog returns, so only an editor that was closed without
            // cancelling adds its config.
            if (!frpAddEditor.Cancel)
            {
                frpc.Instance.FrpcConfigs.Add(frpAddEditor.FrpcConfig);
            }
        }

        private void Btn_Delete(object sender, RoutedEventArgs e)
        {
            if (selecttedConfig == null) return;
            // Only a No answer stops the delete; a YesNo box offers no other choice.
            if (MessageBox.Show(CoreHelper.Map("确认删除该条目一旦删除无法恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.No) return;
            frpc.Instance.FrpcConfigs.Remove(selecttedConfig);
            // Clearing the field keeps later actions from working on the removed entry.
            selecttedConfig = null;
        }

        private void Btn_ConnectClick(object sender, RoutedEventArgs e)
        {
            if (selecttedConfig == null) return;
            // The window sets only Enable on the entry; nothing else here starts or stops the
            // connection.
            selecttedConfig.Enable = true;
        }

        private void Btn_DisconnectClick(object sender, RoutedEventArgs e)
        {
            if (selecttedConfig == null) return;
            selecttedConfig.Enable = false;
        }

        private void LV_Clouds_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves selecttedConfig on the previous entry, so the buttons
            // still act on that entry.
            if (this.LV_Clouds.SelectedItem == null) return;
            selecttedConfig = this.LV_Clouds.SelectedItem as FrpcConfig;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding is made in code with frpc.Instance as its source, so the list follows
            // FrpcConfigs without a DataContext; OneWay means the list never writes back.
            this.LV_Clouds.SetBinding(ListView.ItemsSourceProperty, new Binding("FrpcConfigs") { Source = frpc.Instance, Mode = BindingMode.OneWay });
        }

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        double leftPrev = 0, topPrev = 0, widthPrev = 0, heightPrev = 0;
        private void Max(object sender, RoutedEventArgs e)
        {
            // Normal is set first so that the bounds below take effect.
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;

                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds fill the work area, it drops to 800x600 centred. A
                // 1920x1040 work area gives Left 560 and Top 220. Otherwise the saved bounds come
                // back.
                if (leftPrev == SystemParameters.WorkArea.Left
                    && topPrev == SystemParameters.WorkArea.Top
                    && heightPrev == SystemParameters.WorkArea.Height
                    && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }

                MaxFlag = false;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LV_Clouds_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // MouseDoubleClick also fires for other buttons, so only a left press opens the
            // editor.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (selecttedConfig != null)
                {
                    var view = new FrpAddEditor();
                    // The editor is handed the selected FrpcConfig object itself, not a new one.
                    view.FrpcConfig = selecttedConfig;
                    view.ShowDialog();
                    if (!view.Cancel)
                    {
                        // After an accepted edit, the proxy is stopped and Connectted is cleared;
                        // Enable is left as it was.
                        selecttedConfig.StopProxy();
                        selecttedConfig.Connectted = false;
                    }
                }
            }
        }
    }
}
