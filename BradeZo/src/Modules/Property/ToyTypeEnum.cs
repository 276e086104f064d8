/*
 * Widget kinds numbered 0 to 9 in declaration order; every name has the Toy_ prefix.
 */
namespace BradeZo.Modules.Property
{
    /// <summary>
    /// 小部件类型
    /// </summary>
    public enum ToyTypeEnum
    {
        Toy_ChargingFlag = 0,
        Toy_AdditionAOFlag = 1,
        Toy_BatteryStatus = 2,
        Toy_Button = 3,
        Toy_EventFlag = 4,
        Toy_Forbidden = 5,
        Toy_GoodsMarks = 6,
        Toy_NetStatus = 7,
        Toy_RoutingFlag = 8,
        Toy_TrafficLight = 9,
    }
}
