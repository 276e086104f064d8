/*
 * Five action modes, Go through Action; Go is the default value.
 */
namespace BradeZo.Items
{
    /// <summary>
    /// 动作模式
    /// </summary>
    public enum ActionMode
    {
        Go,
        Rotate,
        PalletRotate,
        Waiting,
        Action
    }
}
