/*
 * Editor window for workflow designs, driven by the shared Global instance. On load it builds a
 * tree of classifies and their functions, binds the design list to Global's WorkFlowDefines, and
 * listens for changes to the current workflow. Each change tears down the parameter views and the
 * WorkFlowView of the previous workflow and builds new ones for the new workflow. The buttons
 * create, delete, select, save, import and export designs as JSON .workflow files, and run a test.
 * A design still marked NewCreate is dropped from the list when the user moves to another one.
 * ClassifyBlocksInfo wraps each classify or function as a node of the block tree.
 */
using BradeZo.Items;
using BradeZo.Modules.Castle.Controls;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.CargoDir;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Serialization;
using System.IO;
using System.Windows.Threading;

namespace BradeZo.Modules.Castle.Windows
{
    /// <summary>
    /// CastleEditor.xaml 的交互逻辑
    /// </summary>
    public partial class CastleEditor : Window, IContainerView
    {
        #region 全局变量

        /// <summary>
        /// Index passed to AddSelectedContainer.InsertChild when a function block is
        /// double-clicked; it starts at 0.
        /// </summary>
        public int IndexOfParent { get; set; } = 0;

        /// <summary>
        /// Root nodes of the block tree. RefreshTVBlocks only appends to it, so each call adds
        /// another full set of roots.
        /// </summary>
        public ObservableCollection<ClassifyBlocksInfo> Members { get; set; } = new ObservableCollection<ClassifyBlocksInfo>();

        /// <summary>
        /// Window bounds recorded by Max just before it fills the work area; Max reads them back
        /// when it toggles off.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;

        #endregion

        #region 构造方法

        public CastleEditor()
        {
            InitializeComponent();
        }

        #endregion

        #region 容器属性

        public IContainerView Parent { get; set; }

        public IContainer AddSelectedContainer { get; set; }

        /// <summary>
        /// Replaced each time CurrentEditWorkFlow changes; its WorkFlowDefine is handed to Generate
        /// when a block is double-clicked.
        /// </summary>
        public WorkFlowView CurWorkFlowView { get; set; }

        #endregion

        #region 事件

        /// <summary>
        /// Acts only when a tree item is selected and a target container is set. Only function
        /// nodes produce a unit; double-clicking a classify node does nothing. The new unit is
        /// inserted at IndexOfParent, then the block area closes.
        /// </summary>
        private void TV_Blocks_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (TV_Blocks.SelectedItem == null)
                return;
            if (AddSelectedContainer == null)
                return;
            IInfo ti = (TV_Blocks.SelectedItem as ClassifyBlocksInfo).Node;
            IFunctionDefine ifd = ti as IFunctionDefine;
            if (ifd != null)
            {
                // If no WorkFlowView exists yet, Generate receives null.
                IActionUnitDefine aud = ifd.Generate(CurWorkFlowView?.WorkFlowDefine);
                AddSelectedContainer.InsertChild(IndexOfParent, aud);
                HideBlocksArea();
            }
        }

        #endregion

        #region 函数

        public void ShowBlocksArea()
        {
            BlocksArea.Visibility = Visibility.Visible;
        }

        public void HideBlocksArea()
        {
            BlocksArea.Visibility = Visibility.Collapsed;
        }

        public void RefreshTVBlocks()
        {
            foreach (IInfo i in Global.Instance.Classifies)
            {
                ClassifyBlocksInfo ti = MemberProcess(i as IClassify);
                Members.Add(ti);
            }
        }

        /// <summary>
        /// Builds the node recursively: child classifies come first, then functions as leaf nodes,
        /// so subcategories list above functions. A classify with 2 child classifies and 3
        /// functions gets 5 members, and its Sum shows "(5)".
        /// </summary>
        public ClassifyBlocksInfo MemberProcess(IClassify classify)
        {
            ClassifyBlocksInfo cti = new ClassifyBlocksInfo();
            cti.Node = classify;
            foreach (IInfo i in classify.Children)
            {
                ClassifyBlocksInfo ti = MemberProcess(i as IClassify);
                cti.MembersAdd(ti);
            }
            foreach (IInfo i in classify.Functions)
            {
                ClassifyBlocksInfo cifd = new ClassifyBlocksInfo();
                cifd.Node = i;
                cti.MembersAdd(cifd);
            }
            return cti;
        }

        #endregion

        /// <summary>
        /// The tree is filled before it becomes the ItemsSource. The handlers attach to the shared
        /// singleton. The OneWay binding follows the observable WorkFlowDefines list, so added and
        /// removed designs appear in LV_MyDesign.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshTVBlocks();
            TV_Blocks.ItemsSource = Members;

            Global.Instance.PropertyChanged += Instance_PropertyChanged;
            Global.Instance.WorkFlowDefinesAdd += Instance_WorkFlowDefinesAdd;
            Global.Instance.WorkFlowDefinesRemoved += Instance_WorkFlowDefinesRemoved;
            LV_MyDesign.SetBinding(ListView.ItemsSourceProperty, new Binding("WorkFlowDefines") { Source = Global.Instance, Mode = BindingMode.OneWay });
        }

        private void Instance_WorkFlowDefinesRemoved(object sender, WorkFlowDefinesRemovedEventArgs e)
        {
        }

        private void Instance_WorkFlowDefinesAdd(object sender, WorkFlowDefinesAddEventArgs e)
        {
        }

        /// <summary>
        /// Reacts only to CurrentEditWorkFlow. Teardown uses the previous workflow: it disposes the
        /// old view and detaches the ParaRelations handlers, so later parameter changes on the old
        /// workflow no longer add views here. If the new value is null, only the teardown runs.
        /// </summary>
        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentEditWorkFlow")
            {
                if (Global.Instance.CurrentEditWorkFlowPrev != null)
                {
                    SP_Paras.Children.Clear();
                    if (WorkFlowContainer.Child != null)
                    {
                        var vCurrent = WorkFlowContainer.Child as WorkFlowView;
                        vCurrent.Dispose();
                    }
                    WorkFlowContainer.Child = null;
                    Global.Instance.CurrentEditWorkFlowPrev.ParaRelationsAdd -= CurrentEditWorkFlow_ParaRelationsAdd;
                    Global.Instance.CurrentEditWorkFlowPrev.ParaRelationsRemoved -= CurrentEditWorkFlow_ParaRelationsRemoved;
                }

                // Handlers are attached before the existing relations are listed. Each relation
                // gets one ParaView, and the new WorkFlowView is attached to this window as its
                // Parent.
                if (Global.Instance.CurrentEditWorkFlow != null)
                {
                    Global.Instance.CurrentEditWorkFlow.ParaRelationsAdd += CurrentEditWorkFlow_ParaRelationsAdd;
                    Global.Instance.CurrentEditWorkFlow.ParaRelationsRemoved += CurrentEditWorkFlow_ParaRelationsRemoved;
                    SP_Paras.Children.Clear();
                    foreach (IParaRelation c in Global.Instance.CurrentEditWorkFlow.ParaRelations)
                    {
                        ParaView pView = new ParaView();
                        pView.ParentModel = Global.Instance.CurrentEditWorkFlow;
                        pView.ParaRelation = c;
                        SP_Paras.Children.Add(pView);
                    }

                    CurWorkFlowView = new WorkFlowView();
                    CurWorkFlowView.Parent = this;
                    CurWorkFlowView.WorkFlowDefine = Global.Instance.CurrentEditWorkFlow;
                    WorkFlowContainer.Child = CurWorkFlowView;
                }
            }
        }

        private void CurrentEditWorkFlow_ParaRelationsRemoved(object sender, ParaRelationsRemovedEventArgs e)
        {

        }

        /// <summary>
        /// Appends a view for the added relation at the end of the panel. The Btn_AddPara_Click
        /// path reaches the panel through this handler, not directly.
        /// </summary>
        private void CurrentEditWorkFlow_ParaRelationsAdd(object sender, ParaRelationsAddEventArgs e)
        {
            ParaView pv = new ParaView();
            pv.ParentModel = Global.Instance.CurrentEditWorkFlow;
            pv.ParaRelation = e.Added;
            SP_Paras.Children.Add(pv);
        }

        private void HideBlocksArea_Click(object sender, RoutedEventArgs e)
        {
            HideBlocksArea();
        }

        /// <summary>
        /// If the current design is an unsaved draft (NewCreate), it is removed first, so at most
        /// one draft is in the list at a time. Setting CurrentEditWorkFlow rebuilds the views
        /// before the draft is flagged and added.
        /// </summary>
        private void Btn_AddDesign_Click(object sender, RoutedEventArgs e)
        {
            if (Global.Instance.CurrentEditWorkFlow != null)
            {
                if (Global.Instance.CurrentEditWorkFlow.NewCreate)
                    Global.Instance.RemoveWorkFlowDefines(Global.Instance.CurrentEditWorkFlow);
            }
            Global.Instance.CurrentEditWorkFlow = new WorkFlowDefine();
            Global.Instance.CurrentEditWorkFlow.NewCreate = true;
            Global.Instance.AddWorkFlowDefines(Global.Instance.CurrentEditWorkFlow);
        }

        /// <summary>
        /// After the user confirms, the design is removed, and setting the current workflow to null
        /// clears the parameter panel and the workflow view.
        /// </summary>
        private void Btn_DeleteDesign_Click(object sender, RoutedEventArgs e)
        {
            if (Global.Instance.CurrentEditWorkFlow != null)
            {
                if (MessageBox.Show("请问是否确认删除该设计？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Global.Instance.RemoveWorkFlowDefines(Global.Instance.CurrentEditWorkFlow);
                    Global.Instance.CurrentEditWorkFlow = null;
                }
            }
        }

        /// <summary>
        /// Switching to a different design discards the current draft if it was never saved. The
        /// name field is a TextBox found inside TB_WorkFlowDefineName and is filled from the
        /// selected design.
        /// </summary>
        private void LV_MyDesign_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_MyDesign.SelectedItem == null)
                return;
            if (Global.Instance.CurrentEditWorkFlow != null && Global.Instance.CurrentEditWorkFlow != LV_MyDesign.SelectedItem)
            {
                if (Global.Instance.CurrentEditWorkFlow.NewCreate)
                    Global.Instance.RemoveWorkFlowDefines(Global.Instance.CurrentEditWorkFlow);
            }
            Global.Instance.CurrentEditWorkFlow = LV_MyDesign.SelectedItem as WorkFlowDefine;
            var TB_WorkFlowDefineName_TB = Common.FindChild<TextBox>(TB_WorkFlowDefineName, null);
            TB_WorkFlowDefineName_TB.Text = (LV_MyDesign.SelectedItem as WorkFlowDefine).Name;
        }

        /// <summary>
        /// Only a dialog that returns true adds the relation; the view then appears through the
        /// ParaRelationsAdd handler.
        /// </summary>
        private void Btn_AddPara_Click(object sender, RoutedEventArgs e)
        {
            if (Global.Instance.CurrentEditWorkFlow == null)
                return;
            ParaRelationEditor dialog = new ParaRelationEditor();
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                IParaRelation pr = dialog.ParaRelation;
                Global.Instance.CurrentEditWorkFlow.InsertParaRelation(-1, pr);
            }
        }

        private void Btn_DeletePara_Click(object sender, RoutedEventArgs e)
        {
            if (Global.Instance.CurrentEditWorkFlow == null)
                return;
        }

        /// <summary>
        /// DragMove returns only after the button is released, so the window does not receive the
        /// normal mouse-up; raising one by hand lets MouseLeftButtonUp handlers run after the drag.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled=true;
            DragMove();
            //手动发送一条鼠标松开实现吸附
            var LeftMouseUpEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
            LeftMouseUpEvent.RoutedEvent = MouseLeftButtonUpEvent;
            RaiseEvent(LeftMouseUpEvent);
        }

        /// <summary>
        /// Clearing NewCreate keeps the design in the list when the user switches away or adds
        /// another. The name is copied from the inner TextBox.
        /// </summary>
        private void SaveWorkFlowDefineInfo_Click(object sender, RoutedEventArgs e)
        {
            if (Global.Instance.CurrentEditWorkFlow != null && Global.Instance.CurrentEditWorkFlow.NewCreate)
                Global.Instance.CurrentEditWorkFlow.NewCreate = false;
            if (Global.Instance.CurrentEditWorkFlow != null)
            {
                var TB_WorkFlowDefineName_TB = Common.FindChild<TextBox>(TB_WorkFlowDefineName, null);
                Global.Instance.CurrentEditWorkFlow.Name = TB_WorkFlowDefineName_TB.Text;
            }
        }

        /// <summary>
        /// The file is parsed into a new WorkFlowDefine. Any exception during parsing or
        /// deserializing shows a warning and stops. The import is added to the list without
        /// NewCreate and does not become the current design.
        /// </summary>
        private void Btn_ImportWorkFlow_Click(object sender, RoutedEventArgs e)
        {//导入
            System.Windows.Forms.OpenFileDialog ofd = new();
            ofd.Title = CoreHelper.Map("文件打开路径");//设置工作路径对话框左上角显示的文字
            ofd.Filter = "(*.workflow)|*.workflow";//设置要选择的文件的类型
            ofd.AddExtension = true;//所选文件扩展名必须存在于文件名中
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = ofd.FileName;
                if (File.Exists(filePath))
                {
                    string data = File.ReadAllText(filePath);
                    WorkFlowDefine workFlow = new WorkFlowDefine();
                    try
                    {
                        JObject jo = JObject.Parse(data);
                        workFlow.Deserialize(null, jo);
                    }
                    catch
                    {
                        MessageBox.Show("导入文件无法解析！", "警告");
                        return;
                    }
                    // String == compares ordinally, so "Flow1" and "flow1" count as different
                    // names and both can be imported.
                    var existModel = Global.Instance.WorkFlowDefines.Where(x => x.Name == workFlow.Name).FirstOrDefault();
                    if (existModel != null)
                    {
                        MessageBox.Show($@"导入设计与现有设计{existModel.Name}重名，请修改后导入！", "警告");
                        return;
                    }
                    Global.Instance.AddWorkFlowDefines(workFlow);
                }
            }
        }

        /// <summary>
        /// Serializes the current design to indented JSON and writes it to the chosen path. Any
        /// exception, including the case where no design is current, is caught, and nothing is
        /// shown to the user.
        /// </summary>
        private void ExportWorkFlowDefineInfo_Click(object sender, RoutedEventArgs e)
        {//导出
            System.Windows.Forms.SaveFileDialog sfd = new();
            sfd.Title = CoreHelper.Map("文件保存路径");//设置工作路径对话框左上角显示的文字
            sfd.Filter = "(*.workflow)|*.workflow";//设置要选择的文件的类型
            sfd.AddExtension = true;//所选文件扩展名必须存在于文件名中

            string data = "";
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var jo = Global.Instance.CurrentEditWorkFlow.Serialize();
                    string json = jo.ToString(Formatting.Indented);
                    string path = sfd.FileName;
                    File.WriteAllText(sfd.FileName, json);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Generates a runnable workflow from the current design, points its GenerateBy.WorkingFlow
        /// back at it, and then runs it with a null argument.
        /// </summary>
        private void Btn_RunTest_Click(object sender, RoutedEventArgs e)
        {
            if (Global.Instance.CurrentEditWorkFlow != null)
            {
                var workflow = Global.Instance.CurrentEditWorkFlow.Generate();
                workflow.GenerateBy.WorkingFlow = workflow;
                workflow.Run(null);
            }
        }

        #region 窗体控制
        /// <summary>
        /// True while the window covers the work area through its own bounds, not through
        /// WindowState.Maximized.
        /// </summary>
        public bool MaxFlag { get; set; }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Min(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 最大化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Max(object sender, RoutedEventArgs e)
        {
            // Forcing Normal state first means the bounds set below change the window itself, not
            // only its restore bounds.
            WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                // ActualWidth and ActualHeight record the rendered size.
                leftPrev = Left;
                topPrev = Top;
                widthPrev = ActualWidth;
                heightPrev = ActualHeight;
                this.Left = SystemParameters.WorkArea.Left;//将窗口位置设置为显示器工作区域的左上角
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;//将窗口高度设置为显示器工作区域的高度
                this.Width = SystemParameters.WorkArea.Width;//将窗口宽度设置为显示器工作区域的宽度
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds exactly fill the work area, it falls back to a centered
                // 800x600. For a 1920x1040 work area that gives Left 560 and Top 220. Otherwise
                // the bounds saved before maximizing are restored.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    Width = 800;
                    Height = 600;
                    Left = SystemParameters.WorkArea.Width / 2 - Width / 2;
                    //将窗口水平居中            
                    Top = SystemParameters.WorkArea.Height / 2 - Height / 2;
                    //将窗口垂直居中

                }
                else
                {
                    Left = leftPrev;
                    Top = topPrev;
                    Height = heightPrev;
                    Width = widthPrev;
                }
                MaxFlag = false;
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }

    /// <summary>
    /// Tree node for the block picker. Node is a classify or a function, Members holds the child
    /// nodes, and Belong points to the parent node.
    /// </summary>
    public class ClassifyBlocksInfo : INotifyPropertyChanged
    {
        #region PropertyChanged
        
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        #endregion
        /// <summary>
        /// Reads Node directly, so it needs Node to be set.
        /// </summary>
        public string Name => Node.Name;
        /// <summary>
        /// For a classify node it shows the count of child classifies plus functions in
        /// parentheses, for example 1 child and 4 functions gives "(5)". Function nodes and nodes
        /// with a null Node return an empty string.
        /// </summary>
        public string Sum
        {
            get
            {
                if (Node != null)
                {
                    var c = Node as IClassify;
                    if (c == null)
                        return "";

                    return "(" +
                        (c.Children.Count +
                        c.Functions.Count).ToString() + ")";
                }
                return "";
            }
        }
        /// <summary>
        /// Name is computed and has no setter, so a rename has to be announced through this method.
        /// </summary>
        public void NameChanged()
        {
            OnPropertyChanged("Name");
        }
        public string Icon
        {
            get
            {
                return Node == null ? "" : Node.Icon;
            }
        }
        public Brush IconColor
        {
            get
            {
                return Node == null ? CoreHelper.ToBrush("#f0f0f0") : CoreHelper.ToBrush(Node.IconColor);
            }
        }
        public IInfo Node
        {
            get;set;
        }
        public ClassifyBlocksInfo Belong { get; set; }
        public ObservableCollection<ClassifyBlocksInfo> Members { get; set; } = new ObservableCollection<ClassifyBlocksInfo>();
        readonly private object lockMembers = new object();
        /// <summary>
        /// Skips the add if the node is already a member, but sets Belong in either case. The lock
        /// covers only this node's own Members list.
        /// </summary>
        public void MembersAdd(ClassifyBlocksInfo info)
        {
            lock (lockMembers)
            {
                if (!Members.Contains(info))
                    Members.Add(info);
                info.Belong = this;
            }
        }

        /// <summary>
        /// Belong is cleared even when info was not a member.
        /// </summary>
        public void MembersRemove(ClassifyBlocksInfo info)
        {
            lock (lockMembers)
            {
                if (Members.Contains(info))
                    Members.Remove(info);
                info.Belong = null;
            }
        }

        /// <summary>
        /// The removed nodes keep their Belong reference.
        /// </summary>
        public void MembersClear()
        {
            lock (lockMembers)
            {
                Members.Clear();
            }
        }

        /// <summary>
        /// Matches by reference or by the same Node and returns the first match, or null if there
        /// is none. info must not be null.
        /// </summary>
        public ClassifyBlocksInfo Exist(ClassifyBlocksInfo info)
        {
            lock (lockMembers)
            {
                return Members.Where(x => (x == info || x.Node == info.Node)).FirstOrDefault();
            }
        }
    }
}
