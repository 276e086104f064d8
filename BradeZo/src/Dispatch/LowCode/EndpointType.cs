namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// 端点类型
    /// </summary>
    public enum EndpointType
    {
        /// <summary>
        /// Input is declared first, so it is the default value (0).
        /// </summary>
        Input,
        Output
    }
}
