using Microsoft.Win32;

namespace BradeZo.Modules.GitDir
{
    /// <summary>
    /// 选择文件夹的对话框
    /// </summary>
    public class FolderPicker
    {
        public string ResultPath { get; private set; }

        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog();
            var ret = dialog.ShowDialog();
            // ResultPath only changes on OK; cancel keeps the previous value.
            if (ret == true)
                ResultPath = dialog.FolderName;
            return ret;
        }
    }
}
