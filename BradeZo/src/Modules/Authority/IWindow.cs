namespace BradeZo.Modules.Authority
{
    /// <summary>
    /// 主窗口管理的子窗口：关闭时清理、可前置
    /// </summary>
    public interface IWindow
    {
        /// <summary>
        /// Closes the window and releases what it holds, not just hides it.
        /// </summary>
        void CleanClose();
        void FocusFront();
    }
}
