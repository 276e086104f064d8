namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// 问答页面基类
    /// </summary>
    public class QA_PageBase: System.Windows.Controls.UserControl
    {
        /// <summary>
        /// 上级窗口
        /// </summary>
        public QACenterFrm ParentFrm { get; set; } = null;
    }
}
