/*
 * Displays a workflow definition as a list of ActionUnitView children, one per unit define, and
 * keeps that list in step with the model through its add, remove and clear events. Each change to
 * the units also queues a syntax check of the whole workflow through a DelayTask. A placeholder
 * for adding the first action is shown only while no child views exist. Loaded builds the views
 * and subscribes, and Unloaded unsubscribes, so the two must pair up.
 */
using BradeZo.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Castle.Controls
{
    /// <summary>
    /// WorkFlowView.xaml 的交互逻辑
    /// </summary>
    public partial class WorkFlowView : UserControl, IContainerView
    {
        public WorkFlowView()
        {
            InitializeComponent();
        }
        public IWorkFlowDefine WorkFlowDefine { get; set; }
        public IContainerView Parent { get; set; }
        /// <summary>
        /// Tells the root view which container a new block goes into and the position -1, then
        /// opens the block area for choosing one.
        /// </summary>
        private void Btn_AddNewAction_Click(object sender, RoutedEventArgs e)
        {
            ViewHelper.GetRoot(this).AddSelectedContainer = this.WorkFlowDefine;
            ViewHelper.GetRoot(this).IndexOfParent =-1;
            ViewHelper.GetRoot(this).ShowBlocksArea();
        }

        /// <summary>
        /// Every change calls DelayCheck; the syntax check itself goes through this shared
        /// DelayTask instead of running inline.
        /// </summary>
        DelayTask delayTask = new DelayTask(200,true);
        public void DelayCheck()
        {
            delayTask.Action(() =>
            {
                WorkFlowHelper.CheckSyntax(this.WorkFlowDefine);
            });
        }

        /// <summary>
        /// The container is cleared first so that a second Loaded, after an unload, rebuilds the
        /// views instead of appending duplicates.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ChildrenContainer.Children.Clear();
            foreach(var child in this.WorkFlowDefine.UnitDefines)
            {
                var childView = new ActionUnitView();
                childView.Parent = this;
                childView.ParentModel = this.WorkFlowDefine;
                childView.ActionUnitDefine = child;
                ChildrenContainer.Children.Add(childView);
            }
            Show_AddNewAction.Visibility = this.WorkFlowDefine.UnitDefines?.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            DelayCheck();
            this.WorkFlowDefine.UnitDeinesAdd += WorkFlowDefine_UnitDeinesAdd;
            this.WorkFlowDefine.UnitDeinesRemoved += WorkFlowDefine_UnitDeinesRemoved;
            this.WorkFlowDefine.UnitDeinesClear += WorkFlowDefine_UnitDeinesClear;
        }

        /// <summary>
        /// No views are removed here; the placeholder appears only if the children are already
        /// gone.
        /// </summary>
        private void WorkFlowDefine_UnitDeinesClear(object sender, UnitDeinesClearEventArgs e)
        {
            if (ChildrenContainer.Children.Count == 0)
                Show_AddNewAction.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Finds the first child whose ActionUnitDefine is the removed define; if none matches,
        /// nothing is removed, but the check and the placeholder update still run.
        /// </summary>
        private void WorkFlowDefine_UnitDeinesRemoved(object sender, UnitDeinesRemovedEventArgs e)
        {
            UIElement uIElement = null;
            foreach(var ele in ChildrenContainer.Children)
            {
                var fele = ele as ActionUnitView;
                if (fele != null)
                {
                    if (fele.ActionUnitDefine == e.Removed)
                    {
                        uIElement = ele as UIElement;
                        break;
                    }
                }

            }
            if (uIElement != null) ChildrenContainer.Children.Remove(uIElement);
            DelayCheck();
            if (ChildrenContainer.Children.Count == 0)
                Show_AddNewAction.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Idx -1 appends the new view; any other value inserts it at that position among the
        /// children, which relies on view order matching the model's unit order.
        /// </summary>
        private void WorkFlowDefine_UnitDeinesAdd(object sender, UnitDeinesAddEventArgs e)
        {
            var actionUnitView = new ActionUnitView();
            actionUnitView.Parent = this;
            actionUnitView.ParentModel = this.WorkFlowDefine;
            actionUnitView.ActionUnitDefine = e.Added;
            if (e.Idx == -1) ChildrenContainer.Children.Add(actionUnitView);
            else ChildrenContainer.Children.Insert(e.Idx, actionUnitView);
            Show_AddNewAction.Visibility = Visibility.Collapsed;
            DelayCheck();
        }

        /// <summary>
        /// Handlers are detached so the model stops calling into a view that is no longer shown.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.WorkFlowDefine.UnitDeinesAdd -= WorkFlowDefine_UnitDeinesAdd;
            this.WorkFlowDefine.UnitDeinesRemoved -= WorkFlowDefine_UnitDeinesRemoved;
            this.WorkFlowDefine.UnitDeinesClear -= WorkFlowDefine_UnitDeinesClear;
        }

        public void Dispose()
        {
            ChildrenContainer.Children.Clear();
        }
    }
}
