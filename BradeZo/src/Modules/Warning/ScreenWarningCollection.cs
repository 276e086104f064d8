/*
 * Manages pop-up warnings. Configs matched by warning name decide which warnings get a pop-up, and
 * the resulting items are kept newest first. For each new entry, DWarningCollection calls
 * CreateScreenWarning, which builds an item and sets Current to the newest unread item whose
 * config is enabled. It then opens the ScreenWarning window if none is open. Init starts a loop
 * that counts down Current's auto-close seconds, and Serialize and Deserialize persist only the
 * configs.
 */
using MySqlX.XDevAPI.Relational;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Viewer;
using BradeZo.Viewer.View;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Ink;

namespace BradeZo.Modules.Warning
{
    public class ScreenWarningCollection : ISerialize, IDisposable
    {
        public delegate void NewCreateScreenWarningEventHandler(object sender, NewCreateScreenWarningEventArgs e);
    

        public event NewCreateScreenWarningEventHandler? NewCreateScreenWarningEvent;

        public static int MaxScreenWarningsRecords = 100;
        public SafeList<ScreenWarningItem> ScreenWarnings { get; set; } = new SafeList<ScreenWarningItem>();

        public SafeListObserverable<ScreenWarningItemConfig> ScreenWarningConfigs { get; set; } = new SafeListObserverable<ScreenWarningItemConfig>();

        private CancellationTokenSource? cancellationTokenSource = null;

        /// <summary>
        /// Time of the last countdown step or of the last new pop-up; the loop measures elapsed
        /// seconds against it.
        /// </summary>
        public DateTime CurrentTime = DateTime.Now;

        public static ScreenWarningCollection Instance => instance;

        private static ScreenWarningCollection instance = new ScreenWarningCollection();

        public ScreenWarningItem? Current
        {
            get; set;
        }

        // 所有SWARNING已读
        public void AllRead()
        {
            // The list is copied with ToList before the flags change; the refresh that follows
            // leaves Current null and raises the event with null.
            var swarnings = ScreenWarnings.Where(x => x.Read == false).ToList();
            foreach(var swarning in swarnings)
            {
                swarning.Read = true;
            }

            RefreshCurrent();
        }


        /// <summary>
        /// Any loop left from an earlier Init is cancelled first, so repeated calls leave a single
        /// countdown running.
        /// </summary>
        public void Init()
        {
            if (ScreenWarningTask != null)
            {
                cancellationTokenSource?.Cancel();
                ScreenWarningTask = null;
                cancellationTokenSource = null;
            }
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;

            ScreenWarningTask = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var epconds = (CurrentTime.Subtract(DateTime.Now)).Duration().TotalSeconds;

                        // The loop polls every 50 ms and takes a step once a second has passed.
                        // With AutoCloseTime 3, the remainder goes 3, 2, 1, 0 over three steps,
                        // and the fourth step marks the item read, about four seconds after it
                        // appeared.
                        if (epconds >= 1)
                        {
                            CurrentTime = DateTime.Now;

                            // current timeout
                            if (Current != null && Current.Config?.AutoClose == true)
                            {
                                // enough
                                if (Current.AutoCloseTimeRest != null && Current.AutoCloseTimeRest <= 0)
                                {
                                    // Marking the item read removes it from the candidates, so
                                    // RefreshCurrent shows the next newest unread item or clears
                                    // Current.
                                    Current.Read = true;
                                    RefreshCurrent();
                                }
                                else Current.AutoCloseTimeRest = Current.AutoCloseTimeRest - 1;
                            }
                        }
                    }
                    catch (Exception e)
                    {

                    }

                    await Task.Delay(50);
            }
            }, cancellationTokenSource.Token);
        }

        public ScreenWarning? ScreenWarningWindow = null;
        public void RefreshCurrent()
        {
            // Chooses the unread item with the latest OccurTime among those whose config is
            // enabled; the event fires every time, with Current, possibly null, as both sender and
            // argument.
            if (ScreenWarnings.Where(x=>!x.Read && x.Config.Enable).Any())
                Current = ScreenWarnings.Where(x => !x.Read && x.Config.Enable).MaxBy(x => x.OccurTime);
            else Current = null;

            NewCreateScreenWarningEvent?.Invoke(Current, new NewCreateScreenWarningEventArgs(Current));
        }

        public void CreateScreenWarning(IDWarning dwarning)
        {
            // A pop-up is created only when a config has the same Name; the first such config is
            // used.
            if (ScreenWarningConfigs.Count == 0) return;
            var config = ScreenWarningConfigs.Where(x => x.Name == dwarning.Name).FirstOrDefault();
            if (config != null)
            {
                var item = config.CreateItem(dwarning);
                // The new item is inserted at the front and the list is then trimmed: once it
                // reaches 100 it loses its last item, so at most 99 are kept.
                ScreenWarnings.Insert(0, item);

                // 如果最多记录数超出，移除掉第100个
                if (ScreenWarnings.Count >= MaxScreenWarningsRecords)
                    ScreenWarnings.RemoveAt(ScreenWarnings.Count - 1);

                CurrentTime = DateTime.Now;

                RefreshCurrent();

                if (Current != null)
                {
                    // This resets the countdown of whatever item is now Current, which can be an
                    // older unread item if the new one is not the newest by OccurTime.
                    Current.AutoCloseTimeRest = Current.Config.AutoCloseTime;
                    if (ScreenWarningWindow == null)
                    {
                        ScreenWarningWindow = new ScreenWarning();
                        // The window clears this field when it exits, so an open window is reused
                        // and the next pop-up after closing opens a new one.
                        ScreenWarningWindow.Exit = () =>
                        {
                            ScreenWarningWindow = null;
                        };
                        ScreenWarningWindow.Show();
                    }
                }
            }
        }

        public void Dispose()
        {
            if (ScreenWarningTask != null)
            {
                cancellationTokenSource?.Cancel();
                ScreenWarningTask = null;
                cancellationTokenSource = null;
            }

            ScreenWarnings.Foreach(swarning =>
            {
                swarning.Dispose();
            });

            ScreenWarnings.Clear();
            ScreenWarningConfigs.Clear();
        }

        Task ScreenWarningTask = null;

        public JObject Serialize()
        {
            JObject json = new JObject();
            JArray jarr = new JArray();
            ScreenWarningConfigs.Foreach(config =>
            {
                var confjson = config.Serialize();
                jarr.Add(confjson);
            });
            json.JsonAdd("ScreenWarningConfigs", jarr);


            return json;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // The current configs are kept when the key is absent; otherwise they are replaced,
            // and each entry is rebuilt by its own Deserialize.
            if (jobj == null || jobj["ScreenWarningConfigs"] == null) return;
            ScreenWarningConfigs.Clear();
            var jarr = jobj["ScreenWarningConfigs"] as JArray;
            foreach(var jitem in jarr)
            {
                ScreenWarningItemConfig config = new ScreenWarningItemConfig();
                config.Deserialize(this, jitem as JObject);
                ScreenWarningConfigs.Add(config);
            }
        }
    }
}
