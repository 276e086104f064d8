/*
 * Endless background loop that, while the simulator is enabled, tracks the ShowSimData setting
 * and, in virtual mode, advances the simulated run time. It pauses between passes for a time that
 * shrinks as the simulator rate grows.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Application = System.Windows.Application;
using Point = System.Windows.Point;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas : UserControl, INotifyPropertyChanged,ISCanvas
    {
        private async Task TaskRefresh()
        {
            bool needRefresh = false;
            while (true)
            {
                if (Global.Instance.SimulatorEnable)
                {
                    if (prevShowSimData != Global.Instance.ShowSimData) needRefresh = true;
                    if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual)
                    {
                        // Real time between SimulatorOccurTime and now, taken as a non-negative
                        // duration.
                        var dif = Global.Instance.SimulatorOccurTime.Subtract(DateTime.Now).Duration();

                        // Scaled by the rate: 10 s of real time at rate 4 gives 40 simulated
                        // seconds.
                        var seconds = dif.TotalSeconds * Global.Instance.SimulatorRate;
                        Global.Instance.SimulatorRunTime = GetDateFromSeconds(seconds);

                        Global.Instance.Stations.Foreach(x =>
                        {
                        });
                    }
                    needRefresh = false;
                    prevShowSimData = Global.Instance.ShowSimData;
                }
                // Waits 500 ms at rate 1 and 250 ms at rate 2. The cast truncates, so rate 3 waits
                // 166 ms. The wait also runs while the simulator is disabled.
                await Task.Delay((int)(500 / Global.Instance.SimulatorRate));
            }
        }
    }
}
