using System;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Names an editor by its view Type and links back to the owning Endpoint.
    /// </summary>
    public interface IEndpointEditor
    {
        /// <summary>
        /// 编辑器类型
        /// </summary>
        Type ViewType { get; set; }
        /// <summary>
        /// 编辑器名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 编辑端点父级
        /// </summary>
        Endpoint Parent { get; set; }
    }
}
