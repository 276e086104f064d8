/*
 * Endpoint whose Type defaults to EndpointType.Input; its View is assigned from outside and has no
 * default value.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Editor;
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// 输入端点
    /// </summary>
    public class InputEndpoint : Endpoint
    {
        public override IEndpointView View { get; set; }

        public override EndpointType Type { get; set; } = EndpointType.Input;

        public InputEndpoint() : base()
        {
        }
    }
}
