/*
 * Simulates a wheel motor whose rotation rate ramps toward a target on a background loop that
 * ticks every 25 ms and adds up the distance run. Speeds in m/s become rotation rates through the
 * wheel circumference and K. Run and ChangeSpeed set a target, Stop sets it to zero so the motor
 * ramps down, and CrashStop zeroes it at once. GetIntervalDistance returns the distance run since
 * its last snapshot. Each change of Status raises MotorStatusChangedEvent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Modbus.Device;
using BradeZo.Items;
using SkiaSharp;

namespace BradeZo.Model.Simulator
{
    public class MotorStatusChangedEventArgs : EventArgs
    {
        public IMotorVirtual.MotorStatus Current { get; set; }
        public IMotorVirtual.MotorStatus Prev { get; set; }
        
        public MotorStatusChangedEventArgs(IMotorVirtual.MotorStatus prev, IMotorVirtual.MotorStatus current)
        {
            this.Prev = prev;
            this.Current = current;
        }
    }

    public class MotorVirtual : IMotorVirtual
    {
        public delegate void MotorStatusChangedEventHandler(object sender, MotorStatusChangedEventArgs e);
        public event MotorStatusChangedEventHandler MotorStatusChangedEvent;

        private static int interval = 25; // 25ms, 40hz
        public ISimulator Parent { get; set; }
        public IItem SimulatorTarget { get; set; }
        public double RotationRate { get; set; } = 0;
        public double MaxRotationRate { get; set; } = 50.0;
        public double MinRotationRate { get; set; } = 0;
        public double AngleAcceleration { get; set; } = 25;
        public double TargetRotationRate { get; set; } = 0;
        public double K { get; set; } = 1.0;
        public double WheelRadius { get; set; } = 0.08; // meter

        private IMotorVirtual.MotorStatus status = IMotorVirtual.MotorStatus.Stopped;

        /// <summary>
        /// Stored as a rotation rate: 1 m/s with the default 0.08 m wheel and K of 1 gives 1 / (2π
        /// × 0.08) ≈ 1.99.
        /// </summary>
        public void SetMaxSpeed(double speed)
        {
            this.MaxRotationRate = SpeedToRotation(speed);
        }

        public IMotorVirtual.MotorStatus Status
        {
            get { return status; }
            set
            {
                PrevStatus = status;
                status = value;
                
                // The event fires only on a real change, but PrevStatus is overwritten on every
                // assignment, so after the loop sets Running again, PrevStatus reads Running.
                if(PrevStatus != status)  
                    MotorStatusChangedEvent?.Invoke(this, new MotorStatusChangedEventArgs(PrevStatus, this.status));
            }
        }
        public IMotorVirtual.MotorStatus PrevStatus { get; set; } = IMotorVirtual.MotorStatus.Stopped;
        public double RunDistance { get; set; } = 0.0;

        public double SpeedToRotation(double speed)
        {
            // Divides by the wheel circumference and then by K, so 0.5 m/s gives 0.5 / 0.503 ≈
            // 0.99 at the defaults.
            double omega = speed / (2 * Math.PI * WheelRadius);
            return omega / K;
        }

        public double RotationToSpeed(double rotation)
        {
            double omega = rotation * K;
            return omega * 2 * Math.PI * WheelRadius;
        }

        public double SpeedPrev { get; set; } = 0.0;
        public double PrevDistance { get; set; } = 0.0;
        Task keepTask = null;
        System.Threading.CancellationTokenSource cancellationTokenSource = null;
        bool breakFlag = false;

        public MotorVirtual(ISimulator parent, IItem item)
        {
            this.Parent = parent;
            this.SimulatorTarget = item;
            Init();
        }

        public void Run(double speed)
        {
            SpeedPrev = speed;
            TargetRotationRate = SpeedToRotation(speed);
        }

        public void Stop()
        {
            SpeedPrev = 0;
            TargetRotationRate = 0;
            // Snapshots the distance so that the next GetIntervalDistance counts only what the
            // ramp-down covers after this call.
            PrevDistance = RunDistance;
        }

        public void CrashStop()
        {
            SpeedPrev = 0;
            // Zeroing RotationRate skips the ramp, so the next pass finds rate and target equal
            // and sets Stopped.
            RotationRate = 0;
            TargetRotationRate = 0;
            PrevDistance = RunDistance;
        }

        public void ChangeSpeed(double speed)
        {
            SpeedPrev = speed;
            TargetRotationRate = SpeedToRotation(speed);
        }

        public double GetIntervalDistance()
        {
            // Consumes the interval: a second call with no loop pass in between returns 0.
            double intervalDistance = RunDistance - PrevDistance;
            PrevDistance = RunDistance;
            return intervalDistance;
        }

        public void Init()
        {
            if (keepTask != null)
                cancellationTokenSource.Cancel();

            cancellationTokenSource = new System.Threading.CancellationTokenSource();
            CancellationToken token = cancellationTokenSource.Token;
            keepTask = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // Forces Stopped on each pass while the AGV is stopped, but the branches below
                    // can set another status in the same pass if the rate still differs from the
                    // target.
                    if (Parent != null && Parent is AgvVirtual agvVirtual)
                    {
                        if (agvVirtual.Status == AgvVirtual.StatusEnum.Stop)
                            Status = IMotorVirtual.MotorStatus.Stopped;
                    }

                    if(RotationRate != 0)
                    {
                        // Distance per pass is rate × K × 2πr × 0.025 s, so a rate of 2 gives
                        // about 0.025 m. The rate already includes SimulatorRate, so distance
                        // scales with it.
                        double moveDistance = RotationRate * K * 2 * Math.PI * WheelRadius * (interval/1000.0);
                        RunDistance += moveDistance;
                    }

                    // The target is scaled by SimulatorRate here, and each pass steps by
                    // AngleAcceleration × SimulatorRate / 100. That is 0.25 at the defaults, so
                    // going from 0 to 2 takes 8 passes, or 200 ms.
                    if ((RotationRate < TargetRotationRate * Global.Instance.SimulatorRate))
                    {
                        this.Status = IMotorVirtual.MotorStatus.SpeedUp;
                        double acceleration = AngleAcceleration * Global.Instance.SimulatorRate/100.0;
                        RotationRate += acceleration;
                        if(RotationRate >= TargetRotationRate * Global.Instance.SimulatorRate)
                        {
                            RotationRate = TargetRotationRate * Global.Instance.SimulatorRate;
                            if (RotationRate != 0)
                                this.Status = IMotorVirtual.MotorStatus.Running;
                        }
                    }
                    else if (RotationRate > TargetRotationRate * Global.Instance.SimulatorRate)
                    {
                        this.Status = IMotorVirtual.MotorStatus.SpeedDown;
                        double acceleration = AngleAcceleration * Global.Instance.SimulatorRate / 100.0;
                        RotationRate -= acceleration;
                        if (RotationRate <= TargetRotationRate * Global.Instance.SimulatorRate)
                        {
                            RotationRate = TargetRotationRate * Global.Instance.SimulatorRate;
                            if (RotationRate != 0)
                                this.Status = IMotorVirtual.MotorStatus.Running;
                        }
                        // MinRotationRate acts as a floor under deceleration: with the default of
                        // 0, a negative target ends at 0 rather than below it.
                        if (RotationRate <= MinRotationRate)
                        {
                            RotationRate = MinRotationRate;
                            if (RotationRate != 0)
                                this.Status = IMotorVirtual.MotorStatus.Running;
                        }
                    }
                    else
                    {
                        // At the target the status is Running when moving and Stopped at zero,
                        // which is how a ramp-down that has just reached 0 ends as Stopped on the
                        // following pass.
                        if(RotationRate != 0)
                            this.Status = IMotorVirtual.MotorStatus.Running;
                        else
                            this.Status = IMotorVirtual.MotorStatus.Stopped;
                    }

                    if (breakFlag)
                    {
                        break;
                    }

                    // The delay is not tied to the token, so a cancelled loop finishes its current
                    // wait before the while check ends it.
                    await Task.Delay(interval);
                }
            }, cancellationTokenSource.Token);
        }

        public void Dispose()
        {
            breakFlag = true;
            cancellationTokenSource?.Cancel();
        }
    }
}
