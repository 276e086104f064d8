/*
 * Output pin control. After InitializeComponent it hands its XAML elements and the pin model to
 * RuleTriggerIOView, then runs Init, which performs the base wiring and shows Model.Name in
 * TB_Name.
 */
using BradeZo.Viewer.View;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.View.Rule
{
    /// <summary>
    /// RuleTriggerOutputView.xaml 的交互逻辑
    /// </summary>
    public partial class RuleTriggerOutputView:RuleTriggerIOView
    {
        /// <summary>
        /// The element properties and Model are assigned before Init because the base Init
        /// dereferences them immediately.
        /// </summary>
        public RuleTriggerOutputView(Model.Rule.RuleTriggerIO output) :base()
        {
            InitializeComponent();
            FIconElement= FIcon;
            MainBorderElement=mainBorder;
            MainGridElement=MainGrid;
            TB_ValuePreviewElement=TB_ValuePreview;
            Model = output;
            Init();
        }   
        public void Init()
        {
            base.Init();
            TB_Name.Text = Model.Name;
            Model.View = this;
        }
    }
}
