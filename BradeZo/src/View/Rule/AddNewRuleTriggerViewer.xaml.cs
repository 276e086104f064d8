/*
 * A dialog for picking one rule trigger by name from the global trigger list. The caller reads
 * SelecttedRuleTrigger after the window closes. Picking a name stores a clone of the matching
 * trigger. Apply keeps that clone and Cancel sets the result back to null.
 */
using BradeZo.Model.Interface;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.View.Rule
{
    /// <summary>
    /// 添加规则触发器控件
    /// </summary>
    public partial class AddNewRuleTriggerViewer : Window
    {
        /// <summary>
        /// 结果：选取的规则
        /// </summary>
        public RuleTrigger SelecttedRuleTrigger { get; set; } = null;

        public AddNewRuleTriggerViewer()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only names are listed, so the selection handler has to look the trigger up again by
            // name; if two triggers share a name, the first one wins.
            CBX_Triggers.ItemsSource = RuleGlobal.Instance.RuleTriggers.Select(x => x.Name).ToList();
        }

        private void CBX_Triggers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ruleTriggerName = CBX_Triggers.SelectedItem as string;
            // 拉取对象要进行拷贝，否则影响初始化控件的真实参数传递
            SelecttedRuleTrigger = RuleGlobal.Instance.RuleTriggers.Where(x => x.Name == ruleTriggerName).FirstOrDefault().Clone() as RuleTrigger;
        }

        #region 响应事件
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Apply only closes the window; the result is the clone stored by the last selection,
            // or null if nothing was picked.
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            SelecttedRuleTrigger = null;
            Close();
        }
        #endregion
    }
}
