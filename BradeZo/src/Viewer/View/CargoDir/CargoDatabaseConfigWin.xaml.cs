/*
 * Edits the connection settings held by the shared CargoInfoCollection.Instance and restarts its
 * database. Window_Loaded fills the type combo box and the text fields from the instance.
 * Apply_Click checks the fields the selected type needs, writes them back and calls
 * RestartDatabase. combo_SelectionChanged shows only the fields that type uses, and all three
 * handlers rely on one index order: 0 MySql, 1 Sqlite, 2 SqlServer.
 */
using BradeZo.Items;
using BradeZo.UControl;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Viewer.View.CargoDir;

/// <summary>
/// CargoDatabaseConfigWin.xaml 的交互逻辑
/// </summary>
public partial class CargoDatabaseConfigWin : Window
{

    public CargoDatabaseConfigWin()
    {
        InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // The order of these items is what the index checks here, in Apply_Click and in
        // combo_SelectionChanged map to DataTypeEnum values, so reordering them means changing all
        // three.
        TB_Type.FindChild<ComboBox>().Items.Add("MySql");
        TB_Type.FindChild<ComboBox>().Items.Add("Sqlite");
        TB_Type.FindChild<ComboBox>().Items.Add("SqlServer");
        // If the stored type is none of the three, no item is selected.
        if (CargoInfoCollection.Instance.DataType == CargoInfoCollection.DataTypeEnum.Mysql)
            TB_Type.FindChild<ComboBox>().SelectedIndex = 0;
        else if (CargoInfoCollection.Instance.DataType == CargoInfoCollection.DataTypeEnum.Sqlite)
            TB_Type.FindChild<ComboBox>().SelectedIndex = 1;
        else if (CargoInfoCollection.Instance.DataType == CargoInfoCollection.DataTypeEnum.SqlServer)
            TB_Type.FindChild<ComboBox>().SelectedIndex = 2;
        TB_Name.FindChild<TextBox>().Text = CargoInfoCollection.Instance.DbName;
        TB_DBIP.FindChild<TextBox>().Text = CargoInfoCollection.Instance.Url;
        TB_ServerName.FindChild<TextBox>().Text = CargoInfoCollection.Instance.Server;
        // The port is shown as text and is parsed back only in the MySql branch.
        TB_DBPort.FindChild<TextBox>().Text = CargoInfoCollection.Instance.Port.ToString();
        TB_User.FindChild<TextBox>().Text = CargoInfoCollection.Instance.User;
        TB_Password.FindChild<TextBox>().Text = CargoInfoCollection.Instance.Password;
    }

    private void Apply_Click(object sender, RoutedEventArgs e)
    {
        // The name is required for every type and is checked before the type branch. If no type is
        // selected, nothing further happens and no setting changes.
        if (string.IsNullOrEmpty(TB_Name.FindChild<TextBox>().Text))
        {
            MessageBox.Show(CoreHelper.Map("必须设置数据库名称"), CoreHelper.Map("错误"));
            return;
        }
        if (TB_Type.FindChild<ComboBox>().SelectedIndex == 0)
        {
            // The checks stop at the first failure and show one message. Nothing is written until
            // every check passes, so a failed apply leaves the instance unchanged.
            if (string.IsNullOrEmpty(TB_DBIP.FindChild<TextBox>().Text))
            {
                MessageBox.Show(CoreHelper.Map("必须设置服务器地址"), CoreHelper.Map("错误"));
                return;
            }
            if (string.IsNullOrEmpty(TB_DBPort.FindChild<TextBox>().Text))
            {
                MessageBox.Show(CoreHelper.Map("必须设置服务器端口"), CoreHelper.Map("错误"));
                return;
            }
            if (!CoreHelper.isNumber(TB_DBPort.FindChild<TextBox>().Text))
            {
                MessageBox.Show(CoreHelper.Map("端口必须是数字"), CoreHelper.Map("错误"));
                return;
            }
            if (string.IsNullOrEmpty(TB_User.FindChild<TextBox>().Text))
            {
                MessageBox.Show(CoreHelper.Map("必须设置用户名"), CoreHelper.Map("错误"));
                return;
            }
            // The MySql branch writes the address, port, user and password, and leaves Server as
            // it was.
            CargoInfoCollection.Instance.DbName = TB_Name.FindChild<TextBox>().Text;
            CargoInfoCollection.Instance.Url = TB_DBIP.FindChild<TextBox>().Text;
            CargoInfoCollection.Instance.Port = Convert.ToInt32(TB_DBPort.FindChild<TextBox>().Text);
            CargoInfoCollection.Instance.User = TB_User.FindChild<TextBox>().Text;
            CargoInfoCollection.Instance.Password = TB_Password.FindChild<TextBox>().Text;
            CargoInfoCollection.Instance.DataType = CargoInfoCollection.DataTypeEnum.Mysql;
            CargoInfoCollection.Instance.RestartDatabase();
        }
        else if (TB_Type.FindChild<ComboBox>().SelectedIndex == 1)
        {
            // Sqlite writes only the type and the name, and the server fields keep their previous
            // values.
            CargoInfoCollection.Instance.DataType = CargoInfoCollection.DataTypeEnum.Sqlite;
            CargoInfoCollection.Instance.DbName = TB_Name.FindChild<TextBox>().Text;
            CargoInfoCollection.Instance.RestartDatabase();
        }
        else if (TB_Type.FindChild<ComboBox>().SelectedIndex == 2)
        {
            // SqlServer needs a server name and a user but no address or port. The password may be
            // empty in every branch.
            if (string.IsNullOrEmpty(TB_ServerName.FindChild<TextBox>().Text))
            {
                MessageBox.Show(CoreHelper.Map("必须设置服务器名称"), CoreHelper.Map("错误"));
                return;
            }
            if (string.IsNullOrEmpty(TB_User.FindChild<TextBox>().Text))
            {
                MessageBox.Show(CoreHelper.Map("必须设置用户名"), CoreHelper.Map("错误"));
                return;
            }
            CargoInfoCollection.Instance.DbName = TB_Name.FindChild<TextBox>().Text;
            CargoInfoCollection.Instance.Server = TB_ServerName.FindChild<TextBox>().Text;
            CargoInfoCollection.Instance.User = TB_User.FindChild<TextBox>().Text;
            CargoInfoCollection.Instance.Password = TB_Password.FindChild<TextBox>().Text;
            CargoInfoCollection.Instance.DataType = CargoInfoCollection.DataTypeEnum.SqlServer;
            CargoInfoCollection.Instance.RestartDatabase();
        }
    }

    /// <summary>
    /// The event is marked handled first so the press goes no further. DragMove returns once the
    /// left button is released, and raising MouseLeftButtonUp afterwards lets handlers of that
    /// event run for the release.
    /// </summary>
    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
        this.DragMove();
        RoutedEventArgs args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
        args.RoutedEvent = MouseLeftButtonUpEvent;
        this.RaiseEvent(args);
    }

    private void Min(object sender, RoutedEventArgs e)
    {
        this.WindowState = WindowState.Minimized;
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// The name and type fields stay visible for all types. Sqlite hides every other field, MySql
    /// hides only the server name, and SqlServer hides the address and port.
    /// </summary>
    private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (TB_Type.FindChild<ComboBox>().SelectedIndex == 0)
        {
            TB_DBIP.Visibility = Visibility.Visible;
            TB_DBPort.Visibility = Visibility.Visible;
            TB_User.Visibility = Visibility.Visible;
            TB_Password.Visibility = Visibility.Visible;
            TB_ServerName.Visibility = Visibility.Collapsed;
        }
        else if (TB_Type.FindChild<ComboBox>().SelectedIndex == 1)
        {
            TB_DBIP.Visibility = Visibility.Collapsed;
            TB_DBPort.Visibility = Visibility.Collapsed;
            TB_User.Visibility = Visibility.Collapsed;
            TB_Password.Visibility = Visibility.Collapsed;
            TB_ServerName.Visibility = Visibility.Collapsed;
        }
        else if (TB_Type.FindChild<ComboBox>().SelectedIndex == 2)
        {
            TB_ServerName.Visibility = Visibility.Visible;
            TB_DBIP.Visibility = Visibility.Collapsed;
            TB_DBPort.Visibility = Visibility.Collapsed;
            TB_User.Visibility = Visibility.Visible;
            TB_Password.Visibility = Visibility.Visible;
        }
    }
}
