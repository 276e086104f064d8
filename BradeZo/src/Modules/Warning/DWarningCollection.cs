/*
 * Keeps the process-wide list of warnings, newest first, folds repeats into an existing entry and
 * caps the list length. Add is the entry point for every warning. Under a lock it buffers the
 * warning for recording, looks for a recent duplicate, and otherwise hands the warning to the
 * popup collection and the back-end store before inserting it. It then raises NewWarningOccurEvent
 * with whichever object is now in the list. GetInfos drains the recording buffer into JSON, and
 * Serialize flattens the list into ToString texts.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using static BradeZo.Modules.Warning.DWarningCollection;
using Newtonsoft.Json;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules.Recorder;
using BradeZo.Modules.BSFrame;
using BradeZo.Model;

namespace BradeZo.Modules.Warning
{
    public class DWarningCollection : IDisposable, ISerialize, IRecordChild
    {
        /// <summary>
        /// Buffer of warnings received while recording is on; it takes every warning passed to Add,
        /// repeats included.
        /// </summary>
        public SmartArray<DWarning> Record_NewLines { get; set; } = new SmartArray<DWarning>();
        public void StartRecord()
        {
            Record_NewLines = new SmartArray<DWarning>();
        }

        /// <summary>
        /// Returns the buffered warnings as a newLines array and then empties the buffer, so each
        /// call yields only what arrived since the last call or StartRecord; null entries are
        /// skipped.
        /// </summary>
        public JObject GetInfos()
        {
            JObject json = new JObject();
            var newLines = new JArray();
            foreach (var newLine in Record_NewLines)
            {
                if (newLine == null) continue;
                newLines.Add(new JObject(new JProperty("name", newLine.Name),
                    new JProperty("level", newLine.Level),
                    new JProperty("source", newLine.Source),
                    new JProperty("type", newLine.WarningType),
                    new JProperty("detail", newLine.Detail),
                    new JProperty("ts", newLine.TypeString),
                    new JProperty("time", newLine.OccurTime),
                    new JProperty("taskId", newLine.BelongTaskId)
                    ));
            }
            json.Add(new JProperty("newLines", newLines));
            Record_NewLines.SafeClear();
            return json;
        }

        public void PlayInfos()
        {

        }

        public delegate void NewWarningOccurEventHandler(object sender, NewWarningOccurEventArgs e);

        public event NewWarningOccurEventHandler? NewWarningOccurEvent;

        public SafeListObserverable<DWarning> Warnings { get; set; } = new SafeListObserverable<DWarning>();

        /// <summary>
        /// When an insert pushes the count past this limit, the oldest entry at the end is dropped,
        /// so the 10241st insert leaves 10240 items.
        /// </summary>
        public int MaxWarningCount { get; set; } = 10240;


        public void Foreach(Action<DWarning> action)
        {
            Warnings.Foreach(action);
        }

        public void Foreach(Func<DWarning, bool> action)
        {
            Warnings.Foreach(action);
        }

        public void Clear()
        {
            Warnings.Clear();
        }

        private readonly object lockWarnings = new object();

        public static DWarningCollection Instance => instance;
        private static DWarningCollection instance = new DWarningCollection();

        public FilterCollection Filters { get; set; } = new FilterCollection();

        public void Add(DWarning warning)
        {
            DWarning? added = null;

            lock (lockWarnings)
            {
                if (Global.Instance.Record)
                {
                    Record_NewLines.Add(warning);
                }

                // Only the ten newest entries are checked. They must match on Name, Level, Source,
                // WarningType and Detail, while TypeString, SourceType and time are ignored. An
                // identical warning further down the list is added as a new entry.
                var exist = Warnings.Take(10).Where(x => x.Name == warning.Name && x.Level == warning.Level && x.Source == warning.Source && x.WarningType == warning.WarningType && x.Detail == warning.Detail).FirstOrDefault();
                if (exist != null)
                {
                    exist.OccurCount++;
                    added = exist;
                    WarningsBackEndData.Instance.Update(exist);
                }
                else
                {
                    // The popup and the back-end record are created only for a new entry; a repeat
                    // only updates the existing back-end record.
                    ScreenWarningCollection.Instance.CreateScreenWarning(warning);
                    WarningsBackEndData.Instance.Generate(warning, -1);
                    Warnings.Insert(0, warning);
                    if (Warnings.Count > MaxWarningCount) Warnings.RemoveAt(Warnings.Count - 1);
                    added = warning;
                }

                // Raised inside the lock, so handlers run while other Add callers wait; for a
                // repeat the argument is the older entry, not the warning passed in.
                NewWarningOccurEvent?.Invoke(this, new NewWarningOccurEventArgs(added));
            }
        }

        public void Dispose()
        {
            lock (lockWarnings)
            {
                Warnings.Clear();
            }
        }

        public override string ToString()
        {
            var json = Serialize();
            return json.ToString(Newtonsoft.Json.Formatting.Indented);
        }

        public JObject Serialize()
        {
            JObject json = new JObject();
            var jarr = new JArray();
            Warnings.Foreach(warning =>
            {
                jarr.Add(warning.ToString());
            });


            json.JsonAdd("Warnings", jarr);

            return json;
        }

        public void Deserialize(object? obj, JObject jobj)
        {
        }
    }
}
