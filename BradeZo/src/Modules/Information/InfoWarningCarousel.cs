/*
 * Rotates through active warnings once per second and publishes the current one through
 * ShowMessage. Each tick first drops auto-disposing warnings whose age reached their
 * AutoDisposeTime. It then shows the warning at CurrentIdx and advances the index, wrapping to 0.
 * Add de-duplicates by message and level, and refreshes the time of a repeated warning instead of
 * adding it again.
 */
using BradeZo.Dispatch;
using BradeZo.Model;
using static BradeZo.Model.Global;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static BradeZo.Model.API;

namespace BradeZo.Modules.Information
{
    public class InfoWarningCarousel : IDisposable,INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public TaskControl Taskcontrol { get; set; }
        public SafeList<InfoWarning> InfoWarnings { get; set; } = new SafeList<InfoWarning>();
        public int CurrentIdx { get; set; } = 0;

        (string, InfoWarningLevel)? showMessage=null;


        public InfoWarningCarousel()
        {
            // The callback receives a TaskControl, which is stored so Dispose can cancel the
            // interval; the call uses a 1000 ms period.
            API.SetInterval((tc) => {

                this.Taskcontrol = tc;
                DateTime curTime= DateTime.Now;
                List<InfoWarning> removes = new List<InfoWarning>();
                InfoWarnings.Foreach(infoWarning => {

                    if (infoWarning.AutoDispose)
                    {
                        double secondDuration;
                        var dt = curTime.Subtract(infoWarning.OccurTime);
                        // Duration makes the age positive even if the clock moved backwards.
                        dt= dt.Duration();
                        secondDuration = dt.TotalSeconds;

                        // With the default of 2 seconds, a warning added once is gone on the first
                        // tick at least 2 seconds after its last Add.
                        if (secondDuration >= infoWarning.AutoDisposeTime)
                            removes.Add(infoWarning);
                    }
                });

                // Removal happens after enumeration, so the list is not changed while Foreach
                // walks it.
                foreach (var item in removes) {
                    InfoWarnings.Remove(item);
                }

                if (InfoWarnings.Count>0)
                {
                    // Resets the index when removals shrank the list below it.
                    if (CurrentIdx >= InfoWarnings.Count)
                        CurrentIdx = 0;

                    var item= InfoWarnings[CurrentIdx];
                    ShowMessage = (item.Message,item.Level);

                    // Round-robin: with three warnings the shown indices go 0, 1, 2, 0.
                    if (CurrentIdx + 1 < InfoWarnings.Count)
                        CurrentIdx++;
                    else
                        CurrentIdx = 0;
                }
                else
                {
                    CurrentIdx = 0;
                    // A null message makes the AGV alarm item return an empty string.
                    ShowMessage =null;
                }

            }, 1000,true);
        }


        public void Dispose()
        {
            // Taskcontrol is assigned only from inside the interval callback.
            Taskcontrol.Cancel();
        }

        public (string,InfoWarningLevel)? ShowMessage
        {
            get { return showMessage; }
            set
            {
                showMessage = value;

                // Raised on every assignment, even when the value is unchanged, so listeners hear
                // from each tick.
                OnPropertyChanged(nameof(ShowMessage));
            }
        }

        public void Remove(string msg)
        {
            // Matches on message only, whatever the level, and removes just the first match.
            var item = InfoWarnings.WhereFirstOrDefault(x => x.Message == msg);
            if (item != null)
            {
                InfoWarnings.Remove(item);
            }

        }

        public void Clear()
        {
            InfoWarnings.Clear();
            // ShowMessage keeps its value until the next tick sets it to null.
            OnPropertyChanged(nameof(ShowMessage));
        }

        public void Add(string msg, InfoWarningLevel level, int autoDisposeTime=2,bool autoDispose=true)
        {
            // A repeated message and level only refreshes OccurTime, extending its life; its
            // AutoDisposeTime and AutoDispose stay as first given.
            var item = InfoWarnings.WhereFirstOrDefault(x => x.Message == msg&&x.Level== level);
            
            if (item == null)
            {
                var obj = new InfoWarning() { OccurTime =DateTime.Now, Message = msg, Level = level, AutoDispose = autoDispose, AutoDisposeTime = autoDisposeTime };
                InfoWarnings.Add(obj);
            }
            else
            {
                item.OccurTime = DateTime.Now;
            }
        }

    }
}
