using BradeZo.Items;

namespace BradeZo.Model.Simulator
{
    public interface IBatteryVirtual
    {
        ISimulator Parent { get; set; }
        IItem SimulatorTarget { get; set; }

        /// <summary>
        /// 电池电压
        /// </summary>
        double Voltage { get; set; }
        /// <summary>
        /// 电池最低电压
        /// </summary>
        double MinVoltage { get; set; }
        /// <summary>
        /// 电池最高电压
        /// </summary>
        double MaxVoltage { get; set; }
        /// <summary>
        /// 电池容量
        /// </summary>
        double Capacity { get; set; }
        /// <summary>
        /// 充电增益
        /// </summary>
        double ChargingGain { get; set; }
        /// <summary>
        /// 电池断电消耗掉的电量
        /// </summary>
        double PowerOffCost { get; set; }

        /// <summary>
        /// Cost and Charge are the only methods here that change the charge. The voltage and
        /// capacity members can also be set directly.
        /// </summary>
        void Cost(double cost);
        void Charge(double charge);
    }
}
