/*
 * Edits the communication configurations held in Global.Instance.CommuEntitys. A list shows the
 * existing entries, and a form edits the name, description, communication type, protocol and
 * per-type parameters. Choosing a type creates a fresh instance of that type and builds one editor
 * control per parameter, keeping the previous instance in oldCommu; selecting a list entry loads
 * it into the form without creating a new instance. Apply validates the form, swaps a replaced
 * instance into the collection, assigns the protocol from an init entity or a built-in protocol
 * class, adds new entries and calls Init. The selecttedCommu and oldCommu fields carry state
 * between these handlers.
 */
using System.Windows;
using System.Windows.Controls;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Commu;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using BradeZo.Model.Commu;
using BradeZo.Model.Commu.Stream;
using System.Collections.Generic;
using BradeZo.Model.Commu.Protocol;
using System.Linq;
using System.Reflection;
using System;
using System.IO;

namespace BradeZo.View.Commu
{
    /// <summary>
    /// CommuConfigViewer.xaml 的交互逻辑
    /// </summary>
    public partial class CommuConfigViewer : UserControl
    {
        /// <summary>
        /// 通讯类型字典列表
        /// </summary>
        private List<(string, Type)> commuTypeList = new List<(string, Type)>();
        /// <summary>
        /// 当前选中的类型
        /// </summary>
        private Type typeSelectted = null;
        /// <summary>
        /// 当前选中的设备
        /// </summary>
        private ICommuMedia selecttedCommu = null;
        /// <summary>
        /// 当前正在编辑的设备
        /// </summary>
        private ICommuMedia oldCommu = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CommuConfigViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// UserControl加载时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //创建支持通讯类型字典
            commuTypeList.Add(("TCP服务器".Map(), typeof(TcpServer)));
            // Display names pass through Map before they are stored, so the combo box, the type
            // lookup and CommuTypeName all compare against the mapped text.
            commuTypeList.Add(("TCP客户端".Map(), typeof(TcpClient)));
            commuTypeList.Add(("UDP".Map(), typeof(Udp)));
            commuTypeList.Add(("MUDP服务器模拟".Map(), typeof(UdpServer)));
            commuTypeList.Add(("HTTP".Map(), typeof(Http)));
            // The list view binds one-way to the global CommuEntitys collection, so Apply and
            // Delete change it by editing that collection.
            this.LV_Commus.SetBinding(ListView.ItemsSourceProperty, new System.Windows.Data.Binding("CommuEntitys")
            {
                Source = Model.Global.Instance,
                Mode = System.Windows.Data.BindingMode.OneWay
            });
            //加载通讯类型列表
            this.CBX_CommuType.ItemsSource = commuTypeList.Select(x => x.Item1).ToList();
            //加载协议项目
            if(Directory.Exists(Associate.GetApplicationDirectory() + "\\CommuScript"))
            {
                var dirPaths = Directory.GetDirectories(Associate.GetApplicationDirectory() + "\\CommuScript", "*", SearchOption.TopDirectoryOnly).Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
                // The protocol choices start with the project names of every
                // ProtocolInitCollection entry. Public classes of the executing assembly in the
                // BradeZo.Model.Commu.Protocol namespace are added after them.
                var scripts = ProtocolInitCollection.Instance.Entitys.Select(x => x.ProjName).ToList();
                var protocolTypes = Assembly.GetExecutingAssembly().GetTypes()
                    .Where(t => t.IsClass && t.IsPublic && t.Namespace == "BradeZo.Model.Commu.Protocol").ToList();
                foreach(var t in protocolTypes)
                {
                    // Feature and ProtocolHelper sit in that namespace but are not offered. Every
                    // other class name is listed and later resolved through
                    // ProtocolHelper.GetProtocolType.
                    if (t.Name == "Feature")
                        continue;
                    else if (t.Name == "ProtocolHelper")
                        continue;
                    scripts.Add(t.Name);
                }
                // The protocol list is filled only when a CommuScript folder exists under the
                // application directory. Without that folder the combo stays empty and Apply stops
                // at its protocol check.
                this.CBX_ProtocolScript.ItemsSource = scripts;
            }
        }

        /// <summary>
        /// 协议项目选择改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CBX_ProtocolScript_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no current instance there is nothing to update; this is the state after Add
            // until a type is chosen.
            if (selecttedCommu == null) return;
            var protname = CBX_ProtocolScript.SelectedItem as string;
            // The script name indexes ProtocolInitCollection. A name with no entry, such as a
            // built-in class name, leaves ProtocolInitEntity null but still stores the name; Apply
            // later replaces the entity with a clone bound to the instance.
            var initentity = ProtocolInitCollection.Instance[protname];
            if (initentity != null)
            {
                selecttedCommu.ProtocolScript = protname;
                selecttedCommu.ProtocolInitEntity = initentity;
            }
            else
            {
                selecttedCommu.ProtocolScript = protname;
                selecttedCommu.ProtocolInitEntity = null;
            }
        }

        /// <summary>
        /// 通讯类型改变改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CBX_CommuType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when the selection is cleared, as Add_Click does by setting SelectedIndex to
            // -1.
            if (CBX_CommuType.SelectedItem == null) return;
            //根据选中通讯类型的名称找到该通讯类型的Type
            typeSelectted = commuTypeList.Where(x => x.Item1 == (CBX_CommuType.SelectedItem).ToString()).FirstOrDefault().Item2;
            //如果找到Type实例化一个追加至Panel
            if (typeSelectted != null)
            {
                // The instance that was shown is kept in oldCommu, so Apply can put the new
                // instance at its position in CommuEntitys and dispose the old one.
                oldCommu = selecttedCommu;
                // A new, unconfigured instance replaces the selection. Name, protocol and enable
                // state are copied onto it only in Apply.
                selecttedCommu = Activator.CreateInstance(typeSelectted) as ICommuMedia;
                SP_Paras.Children.Clear();
                if (selecttedCommu != null)
                {
                    selecttedCommu.Paras.Paras.Foreach((para) =>
                    {
                        var controlType = para.ControlType;
                        // Each parameter names its own editor control type. The control is created
                        // with this viewer as Parent and the parameter object as Model, so the
                        // panel edits that instance's parameters.
                        var control = Activator.CreateInstance(controlType) as ParaEditorUserControl;
                        control.Parent = this;
                        control.Model = para;
                        SP_Paras.Children.Add(control);
                    });
                }
            }
        }

        /// <summary>
        /// UserControl卸载时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 添加按钮点击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Create, true)) return;
            // Clears the form for a new entry. Because selecttedCommu is null, Apply does nothing
            // until a type is chosen, which creates the new instance.
            TB_Name.Text = "";
            TB_Description.Text = "";
            selecttedCommu = null;
            // Clearing these selections fires their handlers, and each one returns early because
            // the selection or instance is null.
            CBX_CommuType.SelectedIndex = -1;
            CBX_ProtocolScript.SelectedIndex = -1;
            CB_Enable.IsChecked = true;
            SP_Paras.Children.Clear();
            LV_Commus.SelectedItem = null;
            selecttedCommu = null;
        }

        /// <summary>
        /// 删除按钮点击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Delete, true)) return;
            if (selecttedCommu != null)
            {
                if (MessageBox.Show("M确认删除该通讯配置一旦删除无法恢复".Map(), "询问".Map(), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The instance is disposed first and then removed from the global collection
                    // the list is bound to.
                    selecttedCommu.Dispose();
                    Model.Global.Instance.CommuEntitys.Remove(selecttedCommu);
                }
            }
        }

        /// <summary>
        /// 选中改变时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LV_Commus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selecttedCommu = LV_Commus.SelectedItem as ICommuMedia;
            if (selecttedCommu == null)
                return;
            // The type handler is detached while the form is filled, because setting SelectedItem
            // would otherwise create a fresh instance and replace the selected entry. It is
            // reattached at the end.
            this.CBX_CommuType.SelectionChanged -= this.CBX_CommuType_SelectionChanged;
            TB_Name.Text = selecttedCommu.Name;
            TB_Description.Text = selecttedCommu.Description;
            // CommuTypeName holds the mapped display name, the same text the combo box lists, so
            // this selects the matching item.
            CBX_CommuType.SelectedItem = selecttedCommu.CommuTypeName;
            // This fires the protocol handler, which stores the name again and sets
            // ProtocolInitEntity to the collection's entry for that name, or to null.
            CBX_ProtocolScript.SelectedItem = selecttedCommu.ProtocolScript;
            CB_Enable.IsChecked = selecttedCommu.Enable;
            SP_Paras.Children.Clear();
            if (selecttedCommu != null)
            {
                selecttedCommu.Paras.Paras.Foreach((para) =>
                {
                    var controlType = para.ControlType;
                    var control = Activator.CreateInstance(controlType) as ParaEditorUserControl;
                    control.Parent = this;
                    control.Model = para;
                    SP_Paras.Children.Add(control);
                });
            }
            this.CBX_CommuType.SelectionChanged += this.CBX_CommuType_SelectionChanged;
        }

        /// <summary>
        /// 应用按钮点击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Applying needs both Create and Modify permission, whether the entry is new or
            // already listed.
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Create, true)) return;
            if (!Model.Global.Instance.AuthorityAccess(MainOperateEnum.CommuConfig, AuthorityOperateEnum.Modify, true)) return;
            // Nothing is applied until an instance exists, either picked from the list or created
            // by choosing a type.
            if (selecttedCommu == null) return;
            if (string.IsNullOrEmpty(TB_Name.Text))
            {
                MessageBox.Show("必须配置名称".Map());
                return;
            }
            else
            {
                var name = TB_Name.Text;
                // A name clash blocks saving only when neither selecttedCommu nor oldCommu is
                // already in the collection, that is, for a brand-new entry; edits to a listed
                // entry skip this check.
                if (Model.Global.Instance.CommuEntitys.Where((x) => x.Name == name).Count() > 0 && Model.Global.Instance.CommuEntitys.Where((x) => x == selecttedCommu || x == oldCommu).Count() == 0)
                {
                    MessageBox.Show("M配置名称重复请更换其他名称".Map());
                    return;
                }
            }
            if (CBX_CommuType.SelectedItem == null)
            {
                MessageBox.Show("M请选择一个通讯方式否则该配置无意义".Map());
                return;
            }
            else if (CBX_ProtocolScript.SelectedItem == null)
            {
                MessageBox.Show("M请选择一个协议项目文件否则该配置无意义".Map());
                return;
            }
            // After a type change on a listed entry, the new instance takes the old one's slot in
            // CommuEntitys and the old one is disposed. If the old one is not in the collection,
            // nothing is swapped and oldCommu is kept.
            if (oldCommu != null && selecttedCommu != null)
            {
                //销毁旧的实例
                int index = Model.Global.Instance.CommuEntitys.IndexOf(oldCommu);
                if (index != -1)
                {
                    Model.Global.Instance.CommuEntitys[index] = selecttedCommu;
                    selecttedCommu = Model.Global.Instance.CommuEntitys[index];
                    oldCommu.Dispose();
                    oldCommu = null;
                }
            }
            // The instance is disposed before its settings are rewritten, and Init is called at
            // the end with the new values.
            selecttedCommu.Dispose();
            selecttedCommu.Name = TB_Name.Text;
            selecttedCommu.Description = TB_Description.Text;
            // The display name is recovered from the instance's runtime type; a TcpClient
            // instance, for example, gets the mapped TCP client name.
            selecttedCommu.CommuTypeName = commuTypeList.Where((x) => x.Item2 == selecttedCommu.GetType()).FirstOrDefault().Item1;
            selecttedCommu.ProtocolScript = CBX_ProtocolScript.SelectedItem as string;
            // An init entity registered for the script name is cloned for this instance and loaded
            // with it, and its ProtocolInitObject becomes the protocol.
            var protinit = ProtocolInitCollection.Instance[selecttedCommu.ProtocolScript];
            if (protinit != null)
                selecttedCommu.ProtocolInitEntity = protinit.Clone(selecttedCommu);
            else
                selecttedCommu.ProtocolInitEntity = null;
            if (selecttedCommu.ProtocolInitEntity != null)
            {
                selecttedCommu.ProtocolInitEntity.Load(selecttedCommu);
                selecttedCommu.Protocol = selecttedCommu.ProtocolInitEntity.ProtocolInitObject;
            }
            else
            {
                // Otherwise the name is treated as a built-in protocol class, and an unknown name
                // leaves Protocol null.
                var protocolType = ProtocolHelper.GetProtocolType(selecttedCommu.ProtocolScript);
                selecttedCommu.Protocol = protocolType == null ? null : ProtocolHelper.CreateLocalProtocol(protocolType, selecttedCommu);
            }
            selecttedCommu.Enable = CB_Enable.IsChecked.Value;
            // A brand-new instance is added here; a replaced or edited one is already in the
            // collection.
            if (!Model.Global.Instance.CommuEntitys.Contains(selecttedCommu))
                Model.Global.Instance.CommuEntitys.Add(selecttedCommu);
            // Raised explicitly so the list's bindings show the fields written above.
            selecttedCommu.OnPropertyChanged("Name");
            selecttedCommu.OnPropertyChanged("Description");
            selecttedCommu.OnPropertyChanged("CommuTypeName");
            selecttedCommu.OnPropertyChanged("ProtocolScript");
            selecttedCommu.OnPropertyChanged("Enable");
            try
            {
                // Exceptions from Init are swallowed, so the entry stays saved in the collection
                // even when Init throws.
                selecttedCommu.Init();
            }
            catch
            {

            }
        }

        /// <summary>
        /// 关闭按钮点击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closes the configuration area on the global canvas without calling Apply.
            BradeZo.Model.Global.Canvas.ConfigAreaClose();
        }

        /// <summary>
        /// 发送测试按钮点击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_SendTest_Click(object sender, RoutedEventArgs e)
        {
            if(selecttedCommu != null)
            {
                // Passes the text box content as it is to the current instance's TestSendData;
                // with no instance the click does nothing.
                selecttedCommu.TestSendData(TB_SendTest.Text);
            }
        }
    }
}
