/*
 * Shows one undo/redo history entry. The caller assigns Info, and the control exposes Icon,
 * Selectted and IsCurrent as dependency properties, along with converter instances shared by all
 * items. Moving the mouse into or out of the border toggles Selectted, which gives a hover state.
 * When the control loads, it reads Info to fill in the comma-joined action names, the icon and an
 * affected-item count, so Info must be set before Loaded fires.
 */
using BradeZo.Viewer.View;
using static BradeZo.Model.Global;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Modules.UndoRedo.History
{
    /// <summary>
    /// Item.xaml 的交互逻辑
    /// </summary>
    public partial class Item : UserControl, INotifyPropertyChanged
    {
        public UnRedo.IntervalInfo Info { get; set; }
        /// <summary>
        /// Both converters are static, so every Item shares the same instances.
        /// </summary>
        public static IsSelectConverter IsSelectConverter { get; set; } = new IsSelectConverter();
        public static IsCurrentConverter IsCurrentConverter { get; set; } = new IsCurrentConverter();
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public Item()
        {
            InitializeComponent();
        }
        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        /// <summary>
        /// Every item shows this default glyph until Loaded replaces it with the first action's
        /// icon.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(string), typeof(Item), new PropertyMetadata("\uE7E5"));
        public bool Selectted
        {
            get { return (bool)GetValue(SelecttedProperty); }
            set { SetValue(SelecttedProperty, value); }
        }
        public static readonly DependencyProperty SelecttedProperty =
            DependencyProperty.Register("Selectted", typeof(bool), typeof(Item), new PropertyMetadata(false));
        public bool IsCurrent
        {
            get { return (bool)GetValue(IsCurrentProperty); }
            set { SetValue(IsCurrentProperty, value); }
        }
        public static readonly DependencyProperty IsCurrentProperty =
            DependencyProperty.Register("IsCurrent", typeof(bool), typeof(Item), new PropertyMetadata(false));

        /// <summary>
        /// Selectted is set on mouse enter and cleared on mouse leave, so it tracks hover.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Selectted = true;
        }
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Selectted = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Info must be non-null and must yield at least one action, because the next lines use
            // the result directly.
            var actions = Info?.GetActions();
            // Action names are joined with commas, so two actions named Move and Rotate display as
            // "Move,Rotate".
            this.TBK_ActionName.Text = string.Join(",", actions.Select(x => x.Name));

            this.Icon = actions.FirstOrDefault().Icon;
            // The count depends on the first record's action type. A multi-transform reports how
            // many origins it holds, a property edit reports distinct elements, and any other type
            // reports the number of records.
            if (Info.Infos?.FirstOrDefault()?.Action == UnRedo.ActionType.MultiTransform) 
            {
                var last = Info.Infos?.FirstOrDefault() as UnRedo.UnRedoInfo;
                var obj = last.Object as SCanvas.MultiTranslateInfo;
                TBK_Sum.Text = $"{CoreHelper.Map("受影响数量")}: {obj.Origins?.Count}";
            }
            else if (Info.Infos?.FirstOrDefault()?.Action == UnRedo.ActionType.ModifyProperty)
            {
                var last = Info.Infos?.FirstOrDefault() as UnRedo.UnRedoInfo;
                // A property edit holds one tuple per changed property, so grouping by Element
                // counts each element once. For example, (A,Width), (A,Height) and (B,Width) give
                // 2. If Object is not such a list, the count text stays unchanged.
                if (last.Object is List<(object Element, System.Reflection.PropertyInfo PropertyInfo, object Value, object OldValue)> list)
                    TBK_Sum.Text = $"{CoreHelper.Map("受影响数量")}: {list.GroupBy(x => x.Element).Select(x=>x.First()).Count()}";
            }
            else
                TBK_Sum.Text = $"{CoreHelper.Map("受影响数量")}: {Info.Infos.Count}";
        }
    }
}
