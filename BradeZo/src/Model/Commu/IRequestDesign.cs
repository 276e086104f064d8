namespace BradeZo.Model.Commu
{
    /// <summary>
    /// 应答设计（RequestDesign&lt;T&gt;）的非泛型接口
    /// </summary>
    public interface IRequestDesign
    {
        /// <summary>
        /// Lets callers query size without knowing the generic type argument.
        /// </summary>
        int Count { get; }
        bool Empty();
    }
}
