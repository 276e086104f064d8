/*
 * Endpoint subclass whose type starts as Output and whose view stays null until assigned.
 */
namespace BradeZo.Dispatch.LowCode
{
    public class OutputEndpoint : Endpoint
    {
        public override IEndpointView? View { get; set; }
        public override EndpointType Type { get; set; } = EndpointType.Output;
    }
}
