/*
 * Renders a section heading in the property list that collapses or expands the controls listed
 * after it. Clicking the header flips Detail.Title_visibleChildren, and TitleVisibleProcess
 * reapplies visibility to the siblings up to the next heading in the monitor's StackList, counting
 * the ones it shows or hides. The heading carries no value, so its value methods return null.
 */
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static System.Net.Mime.MediaTypeNames;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Dispatch.PPT
{
    /// <summary>
    /// PPTTitle.xaml 的交互逻辑
    /// </summary>
    public partial class PPTTitle : PPTBaseControl
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Static brushes shared by every heading; hovering swaps the border and arrow between the
        /// unselected and selected pairs.
        /// </summary>
        private static System.Windows.Media.Brush borderUnselecttedBrush = CoreHelper.ToBrush("#60f0f0f0");
        private static System.Windows.Media.Brush trangleUnselecttedBrush = CoreHelper.ToBrush("#c0c0c0");

        private static System.Windows.Media.Brush borderSelecttedBrush = CoreHelper.ToBrush("#f0f0f0");
        private static System.Windows.Media.Brush trangleSelecttedBrush = CoreHelper.ToBrush("#f0f0f0");

        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Model.Global.PropertyMonitor != null)
            {
                Model.Global.PropertyMonitor.ItemMouseDown(this);
            }
        }
        public PPTTitle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires Model.Global.PropertyMonitor to be set, because it is dereferenced without a
        /// check.
        /// </summary>
        public UIElementCollection Models
        {
            get
            {
                return Model.Global.PropertyMonitor.StackList.Children;
            }
        }
        public override void SetName(string name)
        {
            base.Name = name;
            propertyInfoText.Text = name;
        }
        public override void initDetail()
        {
            if (Detail.Type == PropertyDetail.PropertyTypeEnum.UserDefine)
            {
                PPTType.SelecttedBinding(this, MainBorder);
            }
            TextInfo = Detail.Name;
            if (Detail.UseReadOnlyTmp) IsReadonly = Detail.ReadonlyTmp;
            else IsReadonly = Detail.IsReadonly;
            propertyInfoText.Text = Detail.Name + " ---";
            if (string.IsNullOrEmpty(Detail.HelperURL)==false)
            {
                HelperButton.Visibility = Visibility.Visible;
                HelperButton.URL = Detail.HelperURL;
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            border.BorderBrush = borderSelecttedBrush;
            triangle.Fill = trangleSelecttedBrush;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            border.BorderBrush = borderUnselecttedBrush;
            triangle.Fill = trangleUnselecttedBrush;
        }

        public void TitleVisibleProcess()
        {
            // Does nothing unless the current user has read access to property operations.
            if (!Model.Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate,
                Modules.Authority.AuthorityOperateEnum.Read, true)) return;
            // The arrow is rotated 180 degrees while the children are shown.
            if (Detail.Title_visibleChildren)
                triangleTrans.Angle = 180;
            else
                triangleTrans.Angle = 0;

            // Collects the siblings after this heading up to the next PPTTitle, skipping PPTVerify
            // items. Example: for [T1, A, V, B, T2] with this as T1, the result is [A, B], and V's
            // visibility is never touched.
            List<UIElement> catched = new List<UIElement>();
            bool find = false;
            foreach (var item in Models)
            {
                if (item is PPTVerify) continue;
                if (item is PPTTitle && find) break;
                if (find) catched.Add(item as UIElement);
                if (item == this) find = true;
            }
            int sum = 0;
            if (catched.Count > 0)
            {
                foreach (var item in catched)
                {
                    
                    var ppt = item as IPPTBase;
                    if (ppt != null && ppt.Detail != null)
                    {
                        // A control whose own detail marks it invisible stays collapsed even when
                        // the section is expanded, and it is left out of the count.
                        if (ppt.Detail.Control_visible == false)
                        {
                            item.Visibility = Visibility.Collapsed;
                            continue;
                        }
                        
                    }
                    if (Detail.Title_visibleChildren)
                        item.Visibility = Visibility.Visible;
                    else
                        item.Visibility = Visibility.Collapsed;
                    sum++;
                }
            }
            // The count is the same whether the section is collapsed or expanded; only controls
            // hidden by their own detail are excluded.
            this.sum.Text = sum.ToString() + Viewer.View.CoreHelper.Map("条");
        }
        public override object refreshValue()
        {
            return null;
        }
        public override object getPPTValue()
        {
            return null;
        }
        public override object getOldValue()
        {
            return null;
        }
        public override void RemoveSelf()
        {

        }

        private void border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The expansion state is stored in Detail rather than in the control, then reapplied.
            Detail.Title_visibleChildren = !Detail.Title_visibleChildren;
            TitleVisibleProcess();
        }
    }
}
