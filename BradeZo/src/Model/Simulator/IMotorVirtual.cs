/*
 * Simulates a drive motor. SpeedToRotation and RotationToSpeed convert between speed and rotation
 * rate. Beside them sit the coefficient K, the wheel radius, and the minimum and maximum rotation
 * rates, and SpeedPrev keeps the previous cycle's reference speed. Run, ChangeSpeed, SetMaxSpeed,
 * Stop and CrashStop command it. Status holds one of Stopped, SpeedUp, SpeedDown or Running, and
 * MotorStatusChangedEvent reports changes. RunDistance holds the total distance, and
 * GetIntervalDistance returns a distance for one interval.
 */
using BradeZo.Items;

namespace BradeZo.Model.Simulator
{
    public interface IMotorVirtual
    {
        public enum MotorStatus
        {
            Stopped, SpeedUp, SpeedDown, Running
        }
        ISimulator Parent { get; set; }
        IItem SimulatorTarget { get; set; }

        /// <summary>
        /// 速度控制上一次的周期参考速度
        /// </summary>
        double SpeedPrev { get; set; }
        /// <summary>
        /// 电机转动圈数
        /// </summary>
        double RotationRate { get; set; }
        /// <summary>
        /// 电机最大转动圈数
        /// </summary>
        double MaxRotationRate { get; set; }
        /// <summary>
        /// 电机最小转动圈数
        /// </summary>
        double MinRotationRate { get; set; }
        /// <summary>
        /// 电机转速比例系数
        /// </summary>
        double K { get; set; }
        /// <summary>
        /// 车轮半径
        /// </summary>
        double WheelRadius { get; set; }
        /// <summary>
        /// 总运行距离
        /// </summary>
        double RunDistance { get; set; }
        /// <summary>
        /// 角加速度
        /// </summary>
        double AngleAcceleration { get; set; }
        MotorStatus Status { get; set; }


        double SpeedToRotation(double speed);
        double RotationToSpeed(double rotation);
        void Run(double speed);
        void Stop();
        void CrashStop();
        void ChangeSpeed(double speed);
        void Init();
        void Dispose();
        void SetMaxSpeed(double speed);

        event MotorVirtual.MotorStatusChangedEventHandler MotorStatusChangedEvent;
        double GetIntervalDistance();
    }

}
