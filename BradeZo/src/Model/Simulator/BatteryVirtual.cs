/*
 * Models a battery as a capacity in percent, held between 0 and 100, whose voltage follows it
 * linearly from MinVoltage to MaxVoltage. Cost and Charge take a fraction of full charge, scale it
 * to percent, clamp it and then recompute Voltage, which nothing else in this class updates.
 */
using Modbus.Device;
using BradeZo.Items;
using static BradeZo.Model.Simulator.BatteryVirtual;

namespace BradeZo.Model.Simulator
{
    public class BatteryVirtual : IBatteryVirtual
    {
        public enum BatteryStatus
        {
            Charging,
            PowerOff,
            Idle,
            Using
        }

        public ISimulator Parent { get; set; }
        public IItem SimulatorTarget { get; set; }

        public double Voltage { get; set; } = 24;
        public double MinVoltage { get; set; } = 21;
        public double MaxVoltage { get; set; } = 26;
        public double Capacity { get; set; } = 100;
        public double ChargingGain { get; set; } = 0.2; // 초당 충전률(%)
        public double PowerOffCost { get; set; } = 0.005; // 전원 OFF 상태의 비용(%)

        public BatteryVirtual(ISimulator parent, IItem item)
        {
            this.Parent = parent;
            this.SimulatorTarget = item;
            Init();
        }

        public void Cost(double cost)
        {
            // The argument is a fraction, so Cost(0.01) removes one percentage point; a negative
            // argument adds instead, and the upper clamp covers that direction.
            Capacity -= cost * 100.0;
            if (Capacity < 0)
                Capacity = 0;
            if (Capacity > 100)
                Capacity = 100;
            var range = this.MaxVoltage - this.MinVoltage;
            // With the default 21 to 26 V range, Capacity 50 gives 21 + 5 × 0.5 = 23.5 V.
            Voltage = this.MinVoltage + (range * (Capacity / 100.0));
        }

        public void Charge(double charge)
        {
            Capacity += charge * 100.0;
            if (Capacity < 0)
                Capacity = 0;
            if (Capacity > 100)
                Capacity = 100;
            var range = this.MaxVoltage - this.MinVoltage;
            Voltage = this.MinVoltage + (range * (Capacity / 100.0));
        }

        public void Init()
        {
        }

        public void Dispose()
        {
        }
    }
}
