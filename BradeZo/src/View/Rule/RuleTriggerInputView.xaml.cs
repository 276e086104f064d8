/*
 * Input pin control. After InitializeComponent it hands its XAML elements and the pin model to
 * RuleTriggerIOView, then runs Init, which performs the base wiring and shows Model.Name in
 * TB_Name.
 */
using BradeZo.Viewer.View;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.View.Rule
{
    /// <summary>
    /// RuleTriggerInputView.xaml 的交互逻辑
    /// </summary>
    public partial class RuleTriggerInputView : RuleTriggerIOView
    {
        /// <summary>
        /// The element properties and Model are assigned before Init because the base Init
        /// dereferences them immediately.
        /// </summary>
        public RuleTriggerInputView(Model.Rule.RuleTriggerIO input):base() 
        {
            InitializeComponent();
            FIconElement = FIcon;
            MainBorderElement = mainBorder;
            MainGridElement = MainGrid;
            TB_ValuePreviewElement = TB_ValuePreview;
            Model = input;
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
