using System;
using System.Diagnostics;
using System.Threading;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Timer with microsecond resolution: a background thread watches a Stopwatch and raises
    /// MicroTimerElapsed each Interval (in microseconds). It spins between ticks, so it costs CPU
    /// time in exchange for precision.
    /// </summary>
    public class MicroTimer
    {
        public delegate void MicroTimerElapsedEventHandler(object sender, MicroTimerEventArgs timerEventArgs);
        public event MicroTimerElapsedEventHandler MicroTimerElapsed;

        private volatile bool running = false;
        private volatile int generation = 0;
        private long interval = 1000;

        public MicroTimer() { }
        public MicroTimer(long timerIntervalInMicroseconds)
        {
            Interval = timerIntervalInMicroseconds;
        }

        /// <summary>
        /// 计时间隔(微秒)
        /// </summary>
        public long Interval
        {
            get => Interlocked.Read(ref interval);
            set => Interlocked.Exchange(ref interval, Math.Max(1, value));
        }

        public bool Enabled
        {
            get => running;
            set
            {
                if (value) Start();
                else Stop();
            }
        }

        public void Start()
        {
            if (running) return;
            running = true;
            int gen = ++generation;
            new Thread(() => NotificationTimer(gen)) { IsBackground = true, Priority = ThreadPriority.Highest }.Start();
        }

        /// <summary>
        /// The thread ends after the tick in progress; Stop does not wait for it.
        /// </summary>
        public void Stop()
        {
            running = false;
        }

        private void NotificationTimer(int gen)
        {
            int timerCount = 0;
            long nextNotification = 0;
            double ticksPerMicrosecond = Stopwatch.Frequency / 1000000.0;
            var sw = Stopwatch.StartNew();
            while (running && gen == generation)
            {
                nextNotification += Interval;
                timerCount++;
                long elapsed;
                while ((elapsed = (long)(sw.ElapsedTicks / ticksPerMicrosecond)) < nextNotification)
                {
                    if (!running || gen != generation) return;
                    // Sleep while more than a millisecond is left, then spin for the remainder.
                    if (nextNotification - elapsed > 1500) Thread.Sleep(1);
                    else Thread.SpinWait(10);
                }
                MicroTimerElapsed?.Invoke(this, new MicroTimerEventArgs(timerCount, elapsed, elapsed - nextNotification));
            }
        }
    }

    public class MicroTimerEventArgs : EventArgs
    {
        /// <summary>
        /// 第几次触发
        /// </summary>
        public int TimerCount { get; }
        /// <summary>
        /// 启动以来的时间(微秒)
        /// </summary>
        public long ElapsedMicroseconds { get; }
        /// <summary>
        /// 比预定时刻晚了多少(微秒)
        /// </summary>
        public long TimerLateBy { get; }

        public MicroTimerEventArgs(int timerCount, long elapsedMicroseconds, long timerLateBy)
        {
            TimerCount = timerCount;
            ElapsedMicroseconds = elapsedMicroseconds;
            TimerLateBy = timerLateBy;
        }
    }
}
