/*
 * Models one editing network of rule triggers: the nodes and connections live in a bound
 * RuleTriggerCollection, while this class keeps the selection, the display canvas and the
 * pending-connection state. Items and Connections forward to the bound collection and are null
 * until BindingRuleTriggerCollection is set, so the methods that use them rely on a binding being
 * present. Selection methods keep each node's IsSelectted flag in step with membership in
 * SelecttedItems. While a wire is being drawn, GetConnectionEndpoint marks every IO as a valid or
 * invalid endpoint and sets PendingFlag, and AddConnection and RemoveConnection maintain the
 * connection list along with the endpoints' own connection lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace BradeZo.Model.Rule
{
    public class NetWork : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the caller's member name; the PendingFlag setter relies on
        /// this.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 绑定的触发器集合： 这里保存着所有的数据
        /// </summary>
        public BradeZo.Model.Interface.RuleTriggerCollection? BindingRuleTriggerCollection { get; set; }
        /// <summary>
        /// 绑定的触发器集合中的所有的触发器节点节点
        /// </summary>
        public BradeZo.Model.Global.SafeListObserverable<BradeZo.Model.Interface.IRuleTriggerN>? Items => BindingRuleTriggerCollection?.Triggers;
        /// <summary>
        /// 绑定的触发器集合中的所有的触发器节点之间的连接
        /// </summary>
        public BradeZo.Model.Global.SafeListObserverable<RuleTriggerIOConnection>? Connections => BindingRuleTriggerCollection?.Connections;

        /// <summary>
        /// 选中的项： 可以理解为当前鼠标点击选中、刚创建的项
        /// </summary>
        public BradeZo.Model.Global.SafeList<BradeZo.Model.Interface.IRuleTriggerN> SelecttedItems { get; set; } = new BradeZo.Model.Global.SafeList<BradeZo.Model.Interface.IRuleTriggerN>();

        /// <summary>
        /// 保存着本网络的canvas 对象，用于显示
        /// </summary>
        public Canvas? ContentContainer { get; set; } = null;
        public View.Rule.RuleTriggerCanvas? CanvasView { get; set; } = null;

        /// <summary>
        /// 添加到选中集合：同时修改选中标记参数
        /// </summary>
        /// <param name="item"></param>
        public void SelecttedItemsAdd(BradeZo.Model.Interface.IRuleTriggerN item)
        {
            // The Contains check keeps a node from being listed twice; the flag is set either way,
            // so calling this on an already selected node only sets the flag again.
            if (!SelecttedItems.Contains(item))
                SelecttedItems.Add(item);
            item.IsSelectted = true;
        }

        /// <summary>
        /// 增加节点至选中集条
        /// </summary>
        /// <param name="item"></param>
        public void AddSelecttedItem(BradeZo.Model.Interface.IRuleTriggerN item)
        {
            // Same effect as SelecttedItemsAdd: adds the node if absent and marks it selected.
            if (!SelecttedItems.Contains(item))
                SelecttedItems.Add(item);
            item.IsSelectted = true;
        }
        /// <summary>
        /// 清空选中集合： 注意 同时修改标记为为 false
        /// </summary>
        public void ClearSelecttedItems()
        {
            // Flags are reset before the list is emptied, because after Clear the nodes can no
            // longer be reached through SelecttedItems.
            foreach (BradeZo.Model.Interface.IRuleTriggerN item in SelecttedItems)
            {
                item.IsSelectted = false;
            }
            SelecttedItems.Clear();
        }
        public void SelecttedItemsClear()
        {
            // Same result as ClearSelecttedItems, but iterates through SafeList's own Foreach.
            SelecttedItems.Foreach((BradeZo.Model.Interface.IRuleTriggerN ruleTriggerItem) =>
            {
                ruleTriggerItem.IsSelectted = false;
            });
            SelecttedItems.Clear();
        }
        /// <summary>
        /// 将本网络中的所有的节点设置为选中状态
        /// </summary>
        public void SelectAll()
        {
            SelecttedItems.AddRange(this.Items);
            foreach (BradeZo.Model.Interface.IRuleTriggerN item in this.Items)
            {
                item.IsSelectted = true;
            }
        }
        /// <summary>
        /// 连接起始点开始计算所有的前后可以连接的点
        /// </summary>
        /// <param name="first"> 用户从这个节点开始连线 ,为空时是清空选项</param>
        public async void GetConnectionEndpoint(IRuleTriggerIO? first)
        {
            // The work runs on a thread-pool task, and the method returns to its caller at this
            // await, so the PendingValid flags change afterwards and PendingFlag's change
            // notification is raised from the worker thread.
            await System.Threading.Tasks.Task.Run(() => // 异步线程计算匹配的连通点 ； 使用循环 逐个计算点是否合法，这样可以视作为一个过程
            {
                if (first == null)
                {
                    // A null start point ends the pending state: every input and output on every
                    // node is marked valid again.
                    PendingFlag = false;
                    foreach (BradeZo.Model.Interface.IRuleTriggerN item in this.Items)
                    {
                        foreach (IRuleTriggerIO io in item.Inputs.IOs)
                        {
                            io.PendingValid = true;
                        }
                        foreach (IRuleTriggerIO io in item.Outputs.IOs)
                        {
                            io.PendingValid = true;
                        }
                    }
                }
                else
                {
                    // Otherwise IOs on the same side as first (inputs when first is an input,
                    // outputs otherwise) are marked invalid, and each opposite-side IO takes the
                    // result of ConnectionValidCheck(first, candidate).
                    PendingFlag = true;
                    foreach (BradeZo.Model.Interface.IRuleTriggerN item in this.Items)
                    {
                        foreach (IRuleTriggerIO io in first is RuleTriggerIOInput ? item.Inputs.IOs : item.Outputs.IOs)
                        {
                            if (io == first)
                                io.PendingValid = true;
                            io.PendingValid = false;
                        }
                        foreach (IRuleTriggerIO candidate in first is RuleTriggerIOInput ? item.Outputs.IOs : item.Inputs.IOs)
                        {
                            if (candidate == first)
                                candidate.PendingValid = true;
                            bool valid = View.Rule.RuleTriggerCanvas.ConnectionValidCheck(first, candidate);
                            candidate.PendingValid = valid;
                        }
                    }
                    // When first belongs to a listed node, the same-side loop has just set it
                    // false; this last step marks it valid again.
                    first.PendingValid = true;
                }
            });
        }

        /// <summary>
        /// 在集合中增加  判断为新增的连线  存放到集合中
        /// </summary>
        /// <param name="connection"></param>
        public void AddConnection(RuleTriggerIOConnection connection)
        {
            // Two guards apply: the exact object must not already be present, and no existing
            // connection may join the same Input and Output objects at the same Idx values; only
            // then is the connection appended.
            if (!Connections.Contains(connection))
            {
                RuleTriggerIOConnection? hasConnection = Connections.Where((RuleTriggerIOConnection x) =>
                   {
                       return x?.Input?.Idx == connection.Input.Idx && x?.Output?.Idx == connection.Output.Idx &&
                       x?.Input == connection.Input && x?.Output == connection.Output;
                   }).FirstOrDefault();

                if (hasConnection == null)
                {
                    Connections.Add(connection);
                }
            }
        }

        /// <summary>
        /// 主动调用删除连接线的方法
        /// </summary>
        /// <param name="connection"></param>
        public void RemoveConnection(RuleTriggerIOConnection connection)
        {
            // The connection is detached from both endpoints before it is dropped from the network
            // list, and its view is disposed when that view is a RuleTriggerIOView.
            connection?.Input.ConnectionsRemove(connection);
            connection?.Output.ConnectionsRemove(connection);
            if (Connections.Contains(connection))
                Connections.Remove(connection);
            if (connection?.View is View.Rule.RuleTriggerIOView ruleTriggerIOView)
            {
                ruleTriggerIOView.Dispose();
            }
        }
        private bool pendingFlag = false;
        /// <summary>
        /// Set true while a connection is being drawn and false after a null reset; every
        /// assignment raises PropertyChanged, even when the value does not change.
        /// </summary>
        public bool PendingFlag
        {
            get => pendingFlag;
            set
            {
                pendingFlag = value;
                OnPropertyChanged();
            }
        }

        public void ClearItems()
        {
            // Empties only the node list of the bound collection; SelecttedItems and Connections
            // are not changed by this method.
            this.Items.Clear();
        }

        public void DeleteItem(Interface.IRuleTriggerN item)
        {
            // Removing a node that is not in Items does nothing.
            if (this.Items.Contains(item))
                this.Items.Remove(item);
        }
        public delegate void PendingConnectionEventHandler(object? sender, PendingConnectionEventArgs e);
        public delegate void PositionChangedEventHandler(object? sender, PositionChangedEventArgs e);
    }
}
