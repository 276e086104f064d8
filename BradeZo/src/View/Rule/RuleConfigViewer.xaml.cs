/*
 * Edits the application's rule entities. A side list shows the existing entities; selecting one
 * fills the name box, the enable box, both combo boxes and one parameter editor per rule
 * parameter. The chosen type, rule, triggers and entity are held in private fields that the combo
 * handlers and the Add, Delete, Apply and EditTrigger buttons read and replace. Apply creates and
 * adds a new entity when none is selected, and otherwise writes the form back onto the selected
 * one. Triggers are edited in a separate RuleTriggerEditorViewer window, which needs a saved
 * entity.
 */
using BradeZo.Model.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.View.Rule
{
    /// <summary>
    /// 规则配置查看编辑
    /// </summary>
    public partial class RuleConfigViewer : UserControl
    {
        public RuleConfigViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 关闭配置器
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.Global.Canvas.ConfigAreaClose();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 读取规则类型列表
            CBX_RuleTypes.ItemsSource = RuleGlobal.Instance.RuleTypes.Select(x => x.ShowName).ToList();

            // 专业规则列表
            LV_RuleEntitys.SetBinding(ListView.ItemsSourceProperty, new Binding("RuleEntitys") { Source = BradeZo.Model.Global.Instance, Mode = BindingMode.OneWay });
        }

        // 选中的规则类型
        private RuleType selecttedRuleType = null;

        // 选择的规则类型名称
        private string selecttedRuleTypeName = "";

        // 选中的规则实体
        private RuleEntity selecttedRuleEntity = null;

        // 选中的规则
        private RuleN selecttedRule = null;

        // 选中的触发条件集
        private RuleTriggerCollection selecttedRuleTriggers = null;

        // 触发条件编辑器
        private RuleTriggerEditorViewer ruleTriggerEditorViewer = null;

        private void CBX_RuleTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selecttedRuleTypeName = CBX_RuleTypes.SelectedItem as string;
            if (selecttedRuleTypeName == null) return;

            // The rule list is rebuilt for the new type, but selecttedRule keeps its previous
            // value until a rule is picked.
            selecttedRuleType = RuleGlobal.Instance.RuleTypes.Where(x => x.ShowName == selecttedRuleTypeName).FirstOrDefault();

            // 显示规则列表
            CBX_Rules.ItemsSource = selecttedRuleType.Rules.Select(x => x.ShowName).ToList();
        }

        private void LV_RuleEntitys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selecttedRuleEntity = LV_RuleEntitys.SelectedItem as RuleEntity;

            if (selecttedRuleEntity == null) return;

            // Both combo handlers are detached while the form is filled in code. Otherwise setting
            // SelectedItem would run CBX_Rules_SelectionChanged, which would replace selecttedRule
            // with a fresh catalogue clone and rebuild the editors.
            CBX_RuleTypes.SelectionChanged -= CBX_RuleTypes_SelectionChanged;
            CBX_Rules.SelectionChanged -= CBX_Rules_SelectionChanged;

            TB_RuleEntityName.Text = selecttedRuleEntity.Name;
            CB_Enable.IsChecked = selecttedRuleEntity.Enable;
            CBX_RuleTypes.SelectedItem = selecttedRuleEntity.Rule.RuleType.ShowName;
            // The rule list is refilled here directly, because the type handler that normally does
            // this is detached.
            CBX_Rules.ItemsSource = selecttedRuleEntity.Rule.RuleType.Rules.Select(x => x.ShowName).ToList();
            CBX_Rules.SelectedItem = selecttedRuleEntity.Rule.ShowName;

            // 显示参数
            SP_RuleParas.Children.Clear();
            if (selecttedRuleEntity.Rule != null)
            {
                // Each editor is created from the parameter's ControlType, which must be a
                // RuleParaEditorUserControl subtype with a parameterless constructor. The editor
                // receives the entity's own parameter object, so edits go straight into the
                // entity's rule.
                selecttedRuleEntity.Rule.Paras.Paras.Foreach(para =>
                {
                    var type = para.ControlType;
                    var itemControl = Activator.CreateInstance(type) as RuleParaEditorUserControl;
                    itemControl.Parent = this;
                    itemControl.Model = para;
                    SP_RuleParas.Children.Add(itemControl);
                });
            }

            // The fields now point at the entity's own rule and triggers, so an Apply without
            // re-picking updates this entity in place.
            selecttedRuleType = selecttedRuleEntity.Rule.RuleType;
            selecttedRule = selecttedRuleEntity.Rule;
            selecttedRuleTriggers = selecttedRuleEntity.Triggers;
            CBX_RuleTypes.SelectionChanged += CBX_RuleTypes_SelectionChanged;
            CBX_Rules.SelectionChanged += CBX_Rules_SelectionChanged;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // 仅清空显示
            CBX_RuleTypes.SelectionChanged -= CBX_RuleTypes_SelectionChanged;
            CBX_Rules.SelectionChanged -= CBX_Rules_SelectionChanged;
            // With selecttedRuleEntity cleared, the next Apply creates a new entity; the handlers
            // are detached so that clearing the combos runs no lookups.
            selecttedRule = null;
            selecttedRuleType = null;
            selecttedRuleTriggers = null;
            selecttedRuleEntity = null;
            SP_RuleParas.Children.Clear();
            CBX_Rules.SelectedItem = null;
            CBX_RuleTypes.SelectedItem = null;
            TB_RuleEntityName.Text = "";
            // A new entity defaults to enabled.
            CB_Enable.IsChecked = true;
            CBX_RuleTypes.SelectionChanged += CBX_RuleTypes_SelectionChanged;
            CBX_Rules.SelectionChanged += CBX_Rules_SelectionChanged;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation is asked before checking that an entity is selected; every message
            // string goes through CoreHelper.Map before display.
            if (MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("确定要删除该规则删除后无法恢复"), BradeZo.Viewer.View.CoreHelper.Map("询问"), MessageBoxButton.YesNo) == MessageBoxResult.No) return;
            if (selecttedRuleEntity == null) return;
            Model.Global.Instance.RuleEntitys.Remove(selecttedRuleEntity);
            selecttedRuleEntity = null;
            // Add_Click is reused to clear the form; passing null sender and args works because it
            // reads neither.
            Add_Click(null, null);
        }

        /// <summary>
        /// 应用规则
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order (name, then type, then rule), and the first one that fails
            // shows a message and stops Apply.
            if (string.IsNullOrEmpty(TB_RuleEntityName.Text))
            {
                MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("必须定义规则实体的名称"));
                return;
            }

            if (CBX_RuleTypes.SelectedIndex == -1 || selecttedRuleType == null)
            {
                MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("必须选择规则类型"));
                return;
            }

            if (CBX_Rules.SelectedIndex == -1 || selecttedRule == null)
            {
                MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("必须选择一个规则"));
                return;
            }

            // No entity is selected, so a new one is built from the selected rule and triggers;
            // triggers may be null when the form came from Add.
            if (selecttedRuleEntity == null)
            {
                // 创建专业规则实体
                var ent = RuleEntity.Create(selecttedRule, selecttedRuleTriggers);
                ent.Name = TB_RuleEntityName.Text;
                ent.Enable = CB_Enable.IsChecked.Value;
                // 添加入应用
                Model.Global.Instance.RuleEntitys.Add(ent);
                // After creation the fields refer to the entity's objects, so a second Apply
                // updates this entity instead of adding a duplicate. The entity takes the rule
                // the parameter editors are bound to, so later edits reach it.
                ent.Rule = selecttedRule;
                selecttedRuleTriggers = ent.Triggers;
                selecttedRuleEntity = ent;
            }
            else
            {
                // 仅更新
                selecttedRuleEntity.Name = TB_RuleEntityName.Text;
                selecttedRuleEntity.Enable = CB_Enable.IsChecked.Value;
                // The entity gets a clone, so the open editors still point at selecttedRule. Edits
                // made after this reach the entity only on the next Apply.
                selecttedRuleEntity.Rule = selecttedRule.Clone();
                selecttedRuleEntity.Triggers = selecttedRuleTriggers;
            }
            // Change notifications for name, enable, rule and triggers are raised by hand so that
            // bound views such as the side list refresh.
            selecttedRuleEntity.OnPropertyChanged("Name");
            selecttedRuleEntity.OnPropertyChanged("Enable");
            selecttedRuleEntity.OnPropertyChanged("Rule");
            selecttedRuleEntity.OnPropertyChanged("Trigger");
            ShowSideList();
        }

        public void HideSideList()
        {
            // Hiding sets the list column to zero width and also collapses the list itself;
            // ShowSideList restores a 300-pixel column.
            Grid_ListAndConfig.ColumnDefinitions[0].Width = new GridLength(0);
            LV_RuleEntitys.Visibility = Visibility.Collapsed;
        }

        public void ShowSideList()
        {
            Grid_ListAndConfig.ColumnDefinitions[0].Width = new GridLength(300);
            LV_RuleEntitys.Visibility = Visibility.Visible;
        }

        private void CBX_Rules_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ruleName = CBX_Rules.SelectedItem as string;
            // With no type selected, selecttedRule keeps its old value. A name with no match gives
            // null through ?. and leaves the old editors in place.
            if (selecttedRuleType != null)
                selecttedRule = selecttedRuleType.Rules.Where(x => x.ShowName == ruleName).FirstOrDefault()?.Clone();
            if (selecttedRule != null)
            {
                // 显示参数
                SP_RuleParas.Children.Clear();
                // These editors are bound to a clone of the catalogue rule, so editing them never
                // changes the type's shared rule definition.
                selecttedRule.Paras.Paras.Foreach(para =>
                {
                    var type = para.ControlType;
                    var itemControl = Activator.CreateInstance(type) as RuleParaEditorUserControl;
                    itemControl.Parent = this;
                    itemControl.Model = para;
                    SP_RuleParas.Children.Add(itemControl);
                });
            }
        }

        private void EditTrigger_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedRuleEntity != null)
            {
                // Only one trigger editor window is open at a time, and it edits the entity's
                // Triggers collection directly. The Closed handler clears the field so a later
                // click opens a new window.
                if (ruleTriggerEditorViewer==null)
                {
                    ruleTriggerEditorViewer = new RuleTriggerEditorViewer();
                    ruleTriggerEditorViewer.ConfigViewer = this;
                    ruleTriggerEditorViewer.Model = selecttedRuleEntity.Triggers;
                    ruleTriggerEditorViewer.Show();
                    ruleTriggerEditorViewer.Closed += (a, b) => { ruleTriggerEditorViewer = null; };
                }
            }
            else
            {
                MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("必须先定义好规则并保存才可以进一步配置触发条件"));
            }
        }
    }
}
