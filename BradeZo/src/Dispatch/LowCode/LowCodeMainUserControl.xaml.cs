/*
 * Drives the main editor for a node network and its nested group and state subnetworks. Menu,
 * mouse and list handlers act on shared state in Global.Instance, mainly CurrentNetwork, Root, the
 * selected nodes and the copy list, plus the design list in Model.Global.Instance.LowCodes. A
 * breadcrumb bar records the path from the root network into nested subnets, and clicking an entry
 * switches CurrentNetwork back to that level. The constructor makes sure a current network exists
 * and registers this control as Global.Instance.MainWin. Loaded then binds the design list,
 * selects the first design and restores the connection transparency, and Unloaded detaches the
 * event handlers that Loaded attaches again.
 */
using System.Collections.Generic;
using System.Linq;
using BradeZo.Dispatch.LowCode.Controls;
using BradeZo.Dispatch.LowCode.Nodes.Logic;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// LowCodeMainUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class LowCodeMainUserControl : System.Windows.Controls.UserControl, MainView
    {
        /// <summary>
        /// Design last picked in LV_MyDesign, or the first design when the control loads; Delete
        /// and Apply act on it, and both do nothing while it is null.
        /// </summary>
        private Network selecttedNetwork = null;
        /// <summary>
        /// Passes the current network's selected nodes and the network itself to
        /// GroupHelper.GroupFactory; which selections can be grouped is decided there.
        /// </summary>
        public void GroupFunction()
        {
            GroupHelper.GroupFactory(Global.Instance.CurrentNetwork.SelecttedNodes, Global.Instance.CurrentNetwork);
        }

        public void UnGroupFunction()
        {
            // Ungrouping runs only when exactly one node is selected and it is a GroupNode; any
            // other selection does nothing.
            if (Global.Instance.CurrentNetwork.SelecttedNodes.Count == 1 && Global.Instance.CurrentNetwork.SelecttedNodes[0] is GroupNode node)
            {
                GroupHelper.UnGroupFactory(node, Global.Instance.CurrentNetwork);
            }
        }

        /// <summary>
        /// Steps into the subnet of a single selected GroupNode or StateMachineNode and adds a
        /// breadcrumb entry for it, so the user can click back out to the outer level.
        /// </summary>
        public void OpenINodesCollectionFunction()
        {
            if (Global.Instance.CurrentNetwork.SelecttedNodes.Count == 1 && Global.Instance.CurrentNetwork.SelecttedNodes[0] is GroupNode node)
            {
                // The group preview belongs to the outer view and is cleared before the network
                // changes.
                mainNetView.GroupPreviewClear();

                // Entry label is "分组[name]" from RelativeName, e.g. "A" gives "分组[A]"; an empty
                // name falls back to GroupNode.NameDefine.
                breadCrumb.ActivePath.Add(new Breadcrumb() { Name = string.IsNullOrEmpty(node.RelativeName) ? GroupNode.NameDefine : string.Format("分组[{0}]", node.RelativeName), Network = node.Subnet });

                // The flag is raised before CurrentNetwork is assigned, as in every
                // breadcrumb-driven switch in this class.
                Global.Instance.ChangeNetworkFromBread = true;
                Global.Instance.CurrentNetwork = node.Subnet;
            }

            // CurrentNetwork is read again here, so when the group block above has just switched
            // networks, this test looks at the selection inside the subnet that was entered.
            if (Global.Instance.CurrentNetwork.SelecttedNodes.Count == 1 && Global.Instance.CurrentNetwork.SelecttedNodes[0] is StateMachineNode state)
            {
                // An empty RelativeName falls back to GroupNode.NameDefine here as well; the
                // "状态[name]" form is used only when a name is set.
                breadCrumb.ActivePath.Add(new Breadcrumb() { Name = string.IsNullOrEmpty(state.RelativeName) ? GroupNode.NameDefine : string.Format("状态[{0}]", state.RelativeName), Network = state.Subnet });

                Global.Instance.ChangeNetworkFromBread = true;
                Global.Instance.CurrentNetwork = state.Subnet;
            }
        }

        /// <summary>
        /// Adds the group to the main view's preview; OpenINodesCollectionFunction clears that
        /// preview before it enters a subnet.
        /// </summary>
        public void PreviewGroupFunction(GroupNode group)
        {
            mainNetView.GroupPreviewAdd(group);
        }
      
        /// <summary>
        /// Toggled by Border_MouseUp; true means the side column is narrowed to 4 pixels and
        /// SideBorder is hidden.
        /// </summary>
        public bool HideSide { get; set; } = false;

        /// <summary>
        /// Registering as MainWin lets handlers reach SetBreadCrumbPath through
        /// Global.Instance.MainWin, as LV_MyDesign_SelectionChanged and self_Loaded do.
        /// </summary>
        public LowCodeMainUserControl()
        {
            InitializeComponent();
            breadCrumb.ActiveItemChanged += BreadCrumb_ActiveItemChanged;
            Global.Instance.MainWin = this;
            // On first use there is no network yet: a new one is registered with NetworksAdd and
            // becomes both Root and CurrentNetwork.
            if (Global.Instance.CurrentNetwork == null)
            {
                var net = new Network();
                Global.NetworksAdd(net);
                Global.Instance.Root = net;
                Global.Instance.CurrentNetwork = net;
                this.SetBreadCrumbPath("Main", net);
            }

            // The breadcrumb is reset to a single "Main" entry whether or not the block above ran.
            // When a nested network is current, the entry points to Root, while CurrentNetwork
            // itself stays nested.
            if (Global.Instance.CurrentNetwork.IsRoot) this.SetBreadCrumbPath("Main", Global.Instance.CurrentNetwork);
            else this.SetBreadCrumbPath("Main", Global.Instance.Root);
             

            // The status bar counters are one-way bindings to Global.Instance with a label prefix;
            // for example, a NodesSum of 12 shows as "功能块: 12".
            this.TBK_NetworkSum.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding() { Source = Global.Instance, Path = new System.Windows.PropertyPath("NetworkSum"), Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "网络: {0}" });
            this.TBK_NodesSum.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding() { Source = Global.Instance, Path = new System.Windows.PropertyPath("NodesSum"), Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "功能块: {0}" });
            this.TBK_ConnectionsSum.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding() { Source = Global.Instance, Path = new System.Windows.PropertyPath("ConnectionsSum"), Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "连接: {0}" });
            this.TBK_BindSum.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding() { Source = Global.Instance, Path = new System.Windows.PropertyPath("BindSum"), Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "数据绑定: {0}" });
            this.TBK_SubscribeSum.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding() { Source = Global.Instance, Path = new System.Windows.PropertyPath("SubscribeSum"), Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "数据观察: {0}" });
            this.TBK_StateSum.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding() { Source = Global.Instance, Path = new System.Windows.PropertyPath("StateSum"), Mode = System.Windows.Data.BindingMode.OneWay, StringFormat = "状态机集合: {0}" });

            // The design map tree lists Global.Instance.NodeMapInfoList; Import removes the
            // deserialized node from this list before it adds the clone.
            this.TV_Map.ItemsSource = Global.Instance.NodeMapInfoList;

            // Unsubscribed in Window_Unloaded and re-attached by SubscribeHandlers when the
            // control loads.
            Model.Global.Instance.ActiveTabNameChangedEvent += Instance_ActiveTabNameChangedEvent;
        }

        /// <summary>
        /// When the "Tab_LowCode" tab becomes active, this refreshes the endpoint value previews of
        /// the current network's own nodes; nodes inside group or state subnets are not visited.
        /// </summary>
        private void Instance_ActiveTabNameChangedEvent(object sender, Model.ActiveTabNameChangedEventArgs e)
        {
            if(e.ActiveTabName == "Tab_LowCode")
            {
                if (Global.Instance.CurrentNetwork != null)
                {
                    foreach (var node in Global.Instance.CurrentNetwork.Nodes)
                    {
                        node.RefreshEndpointValuePreview();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole breadcrumb path with one entry, so any nested levels shown before are
        /// dropped.
        /// </summary>
        public void SetBreadCrumbPath(string name, Network network)
        {
            breadCrumb.ActivePathClear();
            breadCrumb.ActivePath.Add(new Breadcrumb() { Name = name, Network = network });
        }

        /// <summary>
        /// Switches to the network of the clicked breadcrumb entry; if the event args or their
        /// Bread are null, CurrentNetwork becomes null.
        /// </summary>
        private void BreadCrumb_ActiveItemChanged(object sender, ActiveItemChangedEventArgs e)
        {
            Global.Instance.ChangeNetworkFromBread = true;
            Global.Instance.CurrentNetwork = e?.Bread?.Network;
        }

        /// <summary>
        /// Detaches both handlers; self_Loaded re-attaches them, so an unload and reload cycle
        /// leaves each handler attached once.
        /// </summary>
        private void Window_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            breadCrumb.ActiveItemChanged -= BreadCrumb_ActiveItemChanged;
            Model.Global.Instance.ActiveTabNameChangedEvent -= Instance_ActiveTabNameChangedEvent;
        }

        /// <summary>
        /// Removing before adding keeps a single subscription. The constructor has already added
        /// each handler once when the first Loaded runs, and removing a handler that is not
        /// attached has no effect.
        /// </summary>
        private void SubscribeHandlers()
        {
            breadCrumb.ActiveItemChanged -= BreadCrumb_ActiveItemChanged;
            breadCrumb.ActiveItemChanged += BreadCrumb_ActiveItemChanged;
            Model.Global.Instance.ActiveTabNameChangedEvent -= Instance_ActiveTabNameChangedEvent;
            Model.Global.Instance.ActiveTabNameChangedEvent += Instance_ActiveTabNameChangedEvent;
        }

        #region 菜单
        /// <summary>
        /// Delegates to Global.Instance.CreateNew.
        /// </summary>
        private void CreateProjectMenuBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.CreateNew();
        }

        /// <summary>
        /// Opens a .uiprog file, reads all of its text and hands it to Global.Instance.Load.
        /// Cancelling the dialog changes nothing.
        /// </summary>
        private void OpenProjectMenuBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = Viewer.View.CoreHelper.Map("文件打开路径"),
                Filter = "(*.uiprog)|*.uiprog",
                AddExtension = true
            };
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var filePath = openFileDialog.FileName;
                    var str = System.IO.File.ReadAllText(filePath);
                    Global.Instance.Load(str);
                    // The save path and CurrentProject are recorded only after Load returns. If
                    // reading or loading throws, the message is shown and both keep their old
                    // values.
                    Model.DataModel.model.LowCodeFileSavePath = openFileDialog.FileName;
                    Global.Instance.CurrentProject = filePath;
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves the project as .uiprog. The text is produced by Global.Instance.Save before
        /// writing, and the path is recorded only after both steps succeed; any exception is shown
        /// in a message box.
        /// </summary>
        private void SaveProjectMenuBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog
            {
                Title = Viewer.View.CoreHelper.Map("文件保存路径"),
                Filter = "(*.uiprog)|*.uiprog",
                AddExtension = true,
            };
            string path = "";
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    var str = Global.Instance.Save();
                    var filePath = saveFileDialog1.FileName;
                    System.IO.File.WriteAllText(saveFileDialog1.FileName, str);
                    path = saveFileDialog1.FileName;
                    Model.DataModel.model.LowCodeFileSavePath = path;
                    Global.Instance.CurrentProject = filePath;
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Imports a single node from a .uinode JSON file into the current network. A null
        /// deserialization result adds nothing, and all exceptions are swallowed with no message.
        /// </summary>
        private void Import_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = Viewer.View.CoreHelper.Map("文件打开路径"),
                Filter = "(*.uinode)|*.uinode",
                AddExtension = true
            };
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var filePath = openFileDialog.FileName;

                try
                {
                    // A failed file read, malformed JSON or a failed deserialization is caught here.
                    var str = System.IO.File.ReadAllText(filePath);
                    var obj = Newtonsoft.Json.Linq.JObject.Parse(str);
                    var node = LowCodeNode.Deserialize(obj);
                    if (node != null)
                    {
                        // The clone is what joins the network. The deserialized instance is
                        // deleted and removed from NodeMapInfoList, so the design map does not
                        // keep it.
                        var newNode = node.Clone();
                        node.Delete();
                        Global.Instance.NodeMapInfoListRemove(node);
                        Global.Instance.CurrentNetwork.AddNode(newNode);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Exports exactly one selected node, which must be a GroupNode or a CodeNode, as
        /// serialized JSON text. Empty, multiple or other selections get a message and nothing is
        /// written.
        /// </summary>
        private void Export_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Global.Instance.CurrentNetwork.SelecttedNodes.Count == 0)
            {
                System.Windows.MessageBox.Show(Viewer.View.CoreHelper.Map("请选中需要导出的功能块仅支持分组或自定义脚本功能块"));
                return;
            }
            if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 1)
            {
                System.Windows.MessageBox.Show(Viewer.View.CoreHelper.Map("仅支持导出一个功能块"));
                return;
            }

            var node = Global.Instance.CurrentNetwork.SelecttedNodes[0];
            if (node is GroupNode || node is CodeNode)
            {
                try
                {
                    // Serialization happens before the save dialog opens, so if it throws, no
                    // dialog appears; both try blocks swallow exceptions without a message.
                    var jobj = node.Serialize();
                    var str = jobj.ToString();

                    System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog
                    {
                        Title = Viewer.View.CoreHelper.Map("导出路径"),
                        Filter = "(*.uinode)|*.uinode",
                        AddExtension = true,
                    };
                    string fullPath = "";
                    if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            var filePath = saveFileDialog1.FileName;
                            System.IO.File.WriteAllText(saveFileDialog1.FileName, str);
                            fullPath = saveFileDialog1.FileName;
                        }
                        catch
                        { }
                    }
                }
                catch
                { }
            }
            else
            {
                System.Windows.MessageBox.Show(Viewer.View.CoreHelper.Map("仅支持分组或自定义脚本功能块"));
            }
        }

        #endregion

        #region 对齐、均分

        /// <summary>
        /// The four align handlers delegate entirely to Global.Instance.
        /// </summary>
        private void AlignLeft_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.AlignLeft();
        }
        private void AlignRight_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.AlignRight();
        }
        private void AlignTop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.AlignTop();
        }
        private void AlignBottom_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.AlignBottom();
        }
        /// <summary>
        /// Spreads the selected nodes evenly between the leftmost and rightmost X. The step is
        /// (maxX - minX) / (count - 1): nodes at X 0, 50 and 300 get step 150 and end at 0, 150 and
        /// 300. Y is kept.
        /// </summary>
        private void AverageHor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
            {
                Global.ShowMessage(Viewer.View.CoreHelper.Map("水平均分"), "#f0f0f0");
                var orderedNodes = Global.Instance.CurrentNetwork.SelecttedNodes.OrderBy(x => x.Position.X);

                var minX = Global.Instance.CurrentNetwork.SelecttedNodes.Min(x => x.Position.X);
                var maxX = Global.Instance.CurrentNetwork.SelecttedNodes.Max(x => x.Position.X);
                var sum = maxX - minX;

                // A single selected node gets step 0 and is placed at minX, which is its own X.
                var average = Global.Instance.CurrentNetwork.SelecttedNodes.Count > 1 ? sum / (Global.Instance.CurrentNetwork.SelecttedNodes.Count - 1) : 0;

                int sortIndex = 0;
                foreach (var node in orderedNodes)
                {
                    // A locked node keeps its place and does not advance sortIndex, but it still
                    // counts in minX, maxX and the divisor. In the example above, with the node at
                    // 50 locked, the node at 300 moves to 150.
                    if (node.LockFlag)
                    {
                        continue;
                    }

                    node.Position = new System.Windows.Point(minX + average * sortIndex, node.Position.Y);

                    // Node views request a delayed endpoint refresh after the move; a node without
                    // a view is skipped.
                    node?.NodeView?.RefreshEndpointPositionDelay();

                    sortIndex++;
                }
            }
        }
        /// <summary>
        /// Same even spread as AverageHor, along Y between the topmost and bottommost nodes; X is
        /// kept.
        /// </summary>
        private void AverageVer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)
            {
                Global.ShowMessage(Viewer.View.CoreHelper.Map("垂直均分"), "#f0f0f0");
                var orderedNodes = Global.Instance.CurrentNetwork.SelecttedNodes.OrderBy(x => x.Position.Y);

                var minY = Global.Instance.CurrentNetwork.SelecttedNodes.Min(x => x.Position.Y);
                var maxY = Global.Instance.CurrentNetwork.SelecttedNodes.Max(x => x.Position.Y);
                var sum = maxY - minY;

                var average = Global.Instance.CurrentNetwork.SelecttedNodes.Count > 1 ? sum / (Global.Instance.CurrentNetwork.SelecttedNodes.Count - 1) : 0;

                int sortIndex = 0;
                foreach (var node in orderedNodes)
                {
                    if (node.LockFlag)
                    {
                        continue;
                    }

                    node.Position = new System.Windows.Point(node.Position.X, minY + average * sortIndex);

                    node?.NodeView?.RefreshEndpointPositionDelay();

                    sortIndex++;
                }
            }
        }

        #endregion

        #region 全部禁用、启用
        /// <summary>
        /// Sets Disable to the opposite of isEnable on every node in the list except GroupIONode
        /// entries, and recurses into each GroupNode's subnet. StateMachineNode subnets are not
        /// entered. A null or empty list does nothing.
        /// </summary>
        public void ChangeNetworkEnable(System.Collections.Generic.IList<LowCodeNode> nodes, bool isEnable)
        {
            if (nodes != null && nodes.Count > 0)
            {
                foreach (var node in nodes)
                {
                    if(node is GroupIONode)
                    {
                        continue;
                    }
                    else
                    {
                        node.Disable = !isEnable;
                        if (node is GroupNode group)
                        {
                            ChangeNetworkEnable(group.Subnet.Nodes, isEnable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts at Root, so only networks reachable from Root through group subnets are affected;
        /// the same holds for AllEnable_Click.
        /// </summary>
        private void AllDisable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Global.Instance.Root != null)
            {
                ChangeNetworkEnable(Global.Instance.Root.Nodes, false);
            }
        }

        private void AllEnable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Global.Instance.Root != null)
            {
                ChangeNetworkEnable(Global.Instance.Root.Nodes, true);
            }
        }

        #endregion

        #region 选择、复制、粘贴
        /// <summary>
        /// The copy list is replaced, not extended, with the current selection.
        /// </summary>
        private void Menu_CopyClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.CopyNodesClear();
            Global.Instance.CopyNodesAdd(Global.Instance.CurrentNetwork.SelecttedNodes);
        }
        /// <summary>
        /// Pastes only while mainNetView has focus and the copy list is not empty. GroupIONode
        /// entries are filtered out, and the nodes returned by PasteNodes become the new selection.
        /// </summary>
        private void Menu_PasteClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (mainNetView.IsFocused)
            {
                if (Global.Instance.CopyNodes.Count > 0)
                {
                    var _tmp = Global.Instance.CopyNodes.Where(x => !(x is GroupIONode)).ToList();
                    var nodes = Global.Instance.PasteNodes(Global.Instance.CurrentNetwork, _tmp, true);
                    // The old selection is cleared first, so afterwards only the pasted nodes are
                    // selected.
                    Global.Instance.CurrentNetwork.ClearSelecttedNodes();
                    if (nodes != null)
                    {
                        foreach (var node in nodes)
                        {
                            node.IsSelectted = true;
                            Global.Instance.CurrentNetwork.AddSelecttedNode(node);
                        }
                    }
                }
            }
        }
        private void Menu_AllSelectClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.SelectAll();
        }
        /// <summary>
        /// ChangeCollaspedAll(true) collapses all nodes; Menu_VisibleClick passes false to expand
        /// them.
        /// </summary>
        private void Menu_CollaspedClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.ChangeCollaspedAll(true);
        }
        private void Menu_VisibleClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.ChangeCollaspedAll(false);
        }
        #endregion

        #region 设计目录
        /// <summary>
        /// Toggles between Visible and Hidden only; if the border is Collapsed, neither branch runs
        /// and it stays as it is.
        /// </summary>
        private void OpenStructMapClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (TV_Map_Border.Visibility == System.Windows.Visibility.Visible)
            {
                TV_Map_Border.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (TV_Map_Border.Visibility == System.Windows.Visibility.Hidden)
            {
                TV_Map_Border.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Jumps to the node double-clicked in the design map. This switches to the node's parent
        /// network, resets the zoom, centres the node in the canvas and rebuilds the breadcrumb
        /// from the root down to that network.
        /// </summary>
        private void TV_Map_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (TV_Map.SelectedItem == null)
                return;
            var node = (TV_Map.SelectedItem as NodeMapInfo).Node;
            var network = node.Parent;

            // Unlike the breadcrumb paths, this switch does not raise ChangeNetworkFromBread.
            if (network != Global.Instance.CurrentNetwork)
                Global.Instance.CurrentNetwork = network;

            // 定位
            if (Global.Instance.CurrentNetworkView != null)
            {
                // 将选择的元素定位到视图中心
                var width = Global.Instance.CurrentNetworkView.dragCanvas.ActualWidth;
                // Offset = half the canvas size minus the node position minus half the node size.
                // A canvas of 800×600 and a node at (100,50) sized 200×100 give (200,200); the
                // zoom is set to 1 first.
                var height = Global.Instance.CurrentNetworkView.dragCanvas.ActualHeight;
                Global.Instance.CurrentNetworkView.dragCanvas.ZoomFactor = 1;
                Global.Instance.CurrentNetworkView.dragCanvas.DragOffset = new System.Windows.Point(
                    width / 2 - node.Position.X - node.Width / 2,
                    height / 2 - node.Position.Y - node.Height / 2
                    );

                // 组装breadcrumb
                breadCrumb.StopEvent = true;
                // The whole rebuild runs between StopEvent = true above and StopEvent = false at
                // the end.
                breadCrumb.ActivePathClear();
                Network tmpNetwork = network;
                List<Network> list = new List<Network>();

                // Walks outward: each network leads to the network that holds its owning group or
                // state node, until a network has no owner. The list is filled innermost first.
                while (tmpNetwork != null)
                {
                    if (tmpNetwork != null) list.Add(tmpNetwork);
                    if (tmpNetwork.BelongGroupOrState != null)
                        tmpNetwork = tmpNetwork.BelongGroupOrState.Parent;
                    else tmpNetwork = null;
                }

                // Reversed so the root comes first. A state S inside group G inside the root gives
                // Main, 分组[G], 状态[S]; an empty RelativeName gives a bare "分组" or "状态".
                list.Reverse();
                foreach (var item in list)
                {
                    breadCrumb.ActivePath.Add(new Breadcrumb()
                    {
                        Name = item.BelongGroupOrState == null ? "Main" : (item.BelongGroupOrState is GroupNode ? string.IsNullOrEmpty((item.BelongGroupOrState as INodesCollection).RelativeName) ? "分组" : string.Format("分组[{0}]", (item.BelongGroupOrState as INodesCollection).RelativeName) : (string.IsNullOrEmpty((item.BelongGroupOrState as INodesCollection).RelativeName) ? "状态" : string.Format("状态[{0}]", (item.BelongGroupOrState as INodesCollection).RelativeName))),
                        Network = item
                    });
                }
                breadCrumb.StopEvent = false;
            }
        }

        /// <summary>
        /// Toggles the help panel between Hidden and Visible; a Collapsed panel is left as it is.
        /// </summary>
        private void HelperMenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (HelperMenu_Border.Visibility == System.Windows.Visibility.Hidden) HelperMenu_Border.Visibility = System.Windows.Visibility.Visible;
            else if (HelperMenu_Border.Visibility == System.Windows.Visibility.Visible) HelperMenu_Border.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Choosing a design makes it both CurrentNetwork and Root, resets the breadcrumb to "Main"
        /// and shows its name for editing. A null selection, for example after a removal, is
        /// ignored.
        /// </summary>
        private void LV_MyDesign_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (LV_MyDesign.SelectedItem == null)
                return;
            selecttedNetwork = LV_MyDesign.SelectedItem as Network;
            Global.Instance.CurrentNetwork = selecttedNetwork;
            Global.Instance.Root = selecttedNetwork;
            Global.Instance.MainWin?.SetBreadCrumbPath("Main", selecttedNetwork);
            TB_Name.Text = selecttedNetwork.Name;
        }
        /// <summary>
        /// Creates a new design, registers it with NetworksAdd and LowCodes, and makes it current.
        /// Selecting it in the list raises SelectionChanged when the list holds it, which also
        /// makes it Root.
        /// </summary>
        private void Btn_AddDesign_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.Instance.CurrentNetwork = new Network();
            Global.NetworksAdd(Global.Instance.CurrentNetwork);
            Model.Global.Instance.LowCodes.Add(Global.Instance.CurrentNetwork);

            LV_MyDesign.SelectedItem = Global.Instance.CurrentNetwork;
        }
        /// <summary>
        /// Removes and deletes the chosen design, then selects the first remaining one. If none
        /// remain, a fresh network becomes Root and CurrentNetwork; it is registered with
        /// NetworksAdd but not added to LowCodes, so the design list stays empty.
        /// </summary>
        private void Btn_DeleteDesign_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (selecttedNetwork == null)
                return;
            TB_Name.Text = "";

            Model.Global.Instance.LowCodes.Remove(selecttedNetwork);
            selecttedNetwork.Delete();
            selecttedNetwork = null;
            var next = Model.Global.Instance.LowCodes.FirstOrDefault();
            if (next != null)
            {
                LV_MyDesign.SelectedItem = next;
            }
            else
            {
                var net = new Network();
                Global.NetworksAdd(net);
                Global.Instance.Root = net;
                Global.Instance.CurrentNetwork = net;
                this.SetBreadCrumbPath("Main", net);
            }
        }

        /// <summary>
        /// Copies the TB_Name text into the chosen design's Name; with nothing chosen it does
        /// nothing.
        /// </summary>
        private void Apply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (selecttedNetwork == null)
                return;
            selecttedNetwork.Name = TB_Name.Text;
        }

        /// <summary>
        /// Re-attaches the handlers, binds the design list to LowCodes and makes the first design
        /// current and Root. Selecting it this way does not change the list's SelectedItem.
        /// </summary>
        private void self_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SubscribeHandlers();
            LV_MyDesign.SetBinding(System.Windows.Controls.ListView.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = Model.Global.Instance, Path = new System.Windows.PropertyPath("LowCodes"), Mode = System.Windows.Data.BindingMode.OneWay });
            selecttedNetwork = Model.Global.Instance.LowCodes.FirstOrDefault();
            if (selecttedNetwork != null)
            {
                Global.Instance.CurrentNetwork = selecttedNetwork;
                Global.Instance.Root = selecttedNetwork;
                Global.Instance.MainWin?.SetBreadCrumbPath("Main", selecttedNetwork);
                TB_Name.Text = selecttedNetwork.Name;
            }
            // 加载连线透明度
            Global.Instance.ConnectionAlpha = Model.ConfigModel.Instance.LowCodeConnectionAlpha;
            // The stored alpha in 0..1 is shown on the slider scaled by 100, e.g. 0.35 becomes 35.
            SliderConnection.Value = Global.Instance.ConnectionAlpha * 100;
        }
        #endregion

        #region 侧边栏隐藏展示
        /// <summary>
        /// Each click flips HideSide: the first column narrows to 4 pixels with the side panel
        /// hidden, or returns to 250 pixels with it shown.
        /// </summary>
        private void Border_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HideSide = !HideSide;
            if (HideSide)
            {
                (MainGrid as System.Windows.Controls.Grid).ColumnDefinitions[0].Width = new System.Windows.GridLength(4);
                SideBorder.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                (MainGrid as System.Windows.Controls.Grid).ColumnDefinitions[0].Width = new System.Windows.GridLength(250);
                SideBorder.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion

        //subnetview连线透明度
        private void ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider value divided by 100, e.g. 40 gives 0.4. It is saved to ConfigModel, which
            // self_Loaded reads back on the next load.
            Global.Instance.ConnectionAlpha = SliderConnection.Value / 100;
            Model.ConfigModel.Instance.LowCodeConnectionAlpha = Global.Instance.ConnectionAlpha;
        }
    }
}
