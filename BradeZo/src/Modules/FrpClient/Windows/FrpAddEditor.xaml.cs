using System;
using System.Windows;

namespace BradeZo.Modules.FrpClient.Windows
{
    /// <summary>
    /// 新建或编辑一条穿透配置。OK之前关闭窗口即取消
    /// </summary>
    public partial class FrpAddEditor : Window
    {
        /// <summary>
        /// Stays true unless OK succeeds, so closing the window any other way reads as cancel.
        /// </summary>
        public bool Cancel { get; set; } = true;
        public FrpcConfig FrpcConfig { get; set; }

        public FrpAddEditor()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no config passed in, a new one with default values is edited and returned.
            FrpcConfig ??= new FrpcConfig();
            TB_ServerAddress.Text = FrpcConfig.ServerAddress;
            TB_ServerPort.Text = FrpcConfig.ServerPort.ToString();
            TB_LocalIP.Text = FrpcConfig.LocalIP;
            TB_LocalPort.Text = FrpcConfig.LocalPort.ToString();
            TB_RemotePort.Text = FrpcConfig.RemotePort.ToString();
            CB_ProtocolType.ItemsSource = Enum.GetValues<FrpcConfig.ProtocolTypeEnum>();
            CB_ProtocolType.SelectedItem = FrpcConfig.ProtocolType;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // If any port is not an integer, the window stays open and nothing is written. No
            // field changes until all three parse.
            if (!int.TryParse(TB_ServerPort.Text, out int serverPort) || !int.TryParse(TB_LocalPort.Text, out int localPort)
                || !int.TryParse(TB_RemotePort.Text, out int remotePort))
                return;
            FrpcConfig.ServerAddress = TB_ServerAddress.Text;
            FrpcConfig.ServerPort = serverPort;
            FrpcConfig.LocalIP = TB_LocalIP.Text;
            FrpcConfig.LocalPort = localPort;
            FrpcConfig.RemotePort = remotePort;
            FrpcConfig.ProtocolType = (FrpcConfig.ProtocolTypeEnum)CB_ProtocolType.SelectedItem;
            Cancel = false;
            Close();
        }
    }
}
