/*
 * Settings panel for protocol scripts. On load it lists the project folders found by
 * ProtocolInitCollection.GetAllInitProject and binds the second list to the shared collection's
 * entities. Selecting in either list only stores the choice in a field. Add compiles the chosen
 * folder project, which also creates its entity. Refresh recompiles one listed entity and
 * reinitializes every communication link whose ProtocolScript equals that project name. Remove
 * takes the chosen entity out of the collection. Each button first asks
 * Global.Instance.AuthorityAccess for script-edit rights (read, create or delete) and does nothing
 * if they are refused.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Commu;
using System.IO;
using System.Runtime.Loader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// ProtocolConfigViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ProtocolConfigViewer : UserControl ,ISettingsChild
    {
        /// <summary>
        /// 初始化脚本目录结合
        /// </summary>
        public SafeListObserverable<InitDirInfo> InitDirInfos { get; set; } = new SafeListObserverable<InitDirInfo>();

        /// <summary>
        /// 选择的信息
        /// </summary>
        private InitDirInfo? selectted = null;

        /// <summary>
        /// 当前选择的脚本
        /// </summary>
        private ProtocolInitEntity? selecttedScrpt = null;

        /// <summary>
        /// 协议配置
        /// </summary>
        public ProtocolConfigViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 父级配置菜单
        /// </summary>
        public ScriptConfig Parent { get; set;}
        #region 接口实现
        public void Apply()
        {
        }

        #endregion

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing is delegated to Global.Canvas, which hides the configuration area.
            Global.Canvas.ConfigAreaClose();
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ///获取目录
            var infos = ProtocolInitCollection.GetAllInitProject();
            ///增加关联
            InitDirInfos.AddRange(infos);
            ///绑定待选择的集合
            this.LV_InitScript.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = this, Path = new PropertyPath("InitDirInfos"), Mode = BindingMode.OneWay });
            ///绑定已经添加的协议集合
            this.LV_Selectted.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = ProtocolInitCollection.Instance, Path = new PropertyPath("Entitys"), Mode = BindingMode.OneWay });
        }

        /// <summary>
        /// 释放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 选择了脚本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LV_InitScript_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored, so selectted keeps the previously chosen project and
            // Add still compiles it.
            if (LV_InitScript.SelectedItem == null)
                return;
            selectted = LV_InitScript.SelectedItem as InitDirInfo;
        }

        /// <summary>
        /// 重新编译
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            ///验证权限
            if (Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Read, true))
            {
                // The clicked button sits in an entity row, so its DataContext is that row's
                // entity; if the DataContext is anything else, entity is null and the click does
                // nothing.
                Button btn = e.Source as Button;
                ProtocolInitEntity entity = btn.DataContext as ProtocolInitEntity;
                if (entity != null)
                {
                    ///将目前的项目进行编译
                    ProtocolInitEntity entities = ProtocolInitCollection.Instance[entity.Path, entity.ProjName];
                    ///将目前的项目的加载器的释放掉
                    if (entities != null)
                        entities.Dispose();
                    ///执行编译
                    var info = ProtocolInitHelper.Compile(ProtocolInitCollection.Instance, entity.ProjName, entity.Path);
                    ///编译产生异常
                    if (info != "")
                    {
                        ///产生异常,次数需要提示编译异常
                        MessageBox.Show(info);
                        // On a compile error no link is re-initialized. The links that used the
                        // old entity were released by its Dispose above and stay without a
                        // protocol until a compile succeeds.
                        return;
                    }
                    else
                    {
                        // The entity is fetched again after compiling, since Compile adds a new
                        // one when none matches the path and project name.
                        entities = ProtocolInitCollection.Instance[entity.Path, entity.ProjName];
                        ///将所有该协议的链路重新初始化
                        Global.Instance.AllCommus.Foreach(commu =>
                        {
                            // Links are matched by project name alone, so every link using this
                            // project gets the entity, then its ProtocolInitObject as Protocol.
                            // Init runs last, so it starts with the newly compiled protocol
                            // object.
                            if (commu.ProtocolScript == entity.ProjName)
                            {
                                commu.ProtocolInitEntity = entities;
                                commu.Protocol = entities.ProtocolInitObject;
                                commu.Init();
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// 创建初始脚本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            ///验证权限
            if (Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Create, true))
            {
                if (selectted != null)
                {
                    // Compile adds a missing entity to the collection before compiling, so the
                    // project shows in the selected list even when compilation reports an error.
                    string info = ProtocolInitHelper.Compile(ProtocolInitCollection.Instance, selectted.ProjName, selectted.Path);
                    if (info != "")
                    {
                        ///编译异常
                        MessageBox.Show(info);
                        return;
                    }
                    else
                    {
                        ProtocolInitEntity entity = ProtocolInitCollection.Instance[selectted.Path, selectted.ProjName];
                    }
                }
            }
        }

        /// <summary>
        /// 移除初始脚本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            ///验证权限
            if (Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Delete, true))
            {
                // Nothing happens when no entity has been chosen in the selected list.
                if (selecttedScrpt != null)
                    ProtocolInitCollection.Instance.RemoveEntity(selecttedScrpt);
            }
        }

        /// <summary>
        /// 已经选择的右侧配置表的项目切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LV_Selectted_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // As with the folder list, a cleared selection keeps the last chosen entity in
            // selecttedScrpt.
            if (LV_Selectted.SelectedItem == null)
                return;
            selecttedScrpt = LV_Selectted.SelectedItem as ProtocolInitEntity;
        }
    }
}
