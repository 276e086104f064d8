/*
 * Keeps named string values for a running task entity and, after every write through the indexer,
 * rebuilds the entity's AdditionInfo from all entries in insertion order. Reading a name that
 * isn't present adds it with an empty value, so it appears in later summaries.
 */
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;

namespace BradeZo.Model.TaskInfo
{
    public class RTInfos
    {
        public RTInfos(ITaskEntity task)
        {
            Task = task;
        }

        public ITaskEntity Task { get; set; }

        public SmartArray<RTInfo> Infos { get; set; } = new SmartArray<RTInfo>();
        /// <summary>
        /// Returns false both when the name is absent and when the value differs; the comparison is
        /// ordinal string equality.
        /// </summary>
        public bool Match(string name,string value)
        {
            var item = Infos.Where(x => x.Name == name).FirstOrDefault();
            if (item == null) return false;
            if (item.Value == value) return true;
            return false;

        }
        public string this[string name]
        {
            get
            {
                var item = Infos?.Where(x => x.Name == name).FirstOrDefault();
                if (item != null) return item.Value;
                Infos.Add(new RTInfo() { Name = name, Value = "" });
                return "";
            }

            // Updates the first entry with this name or appends a new one, then rebuilds the text.
            // With entries A=1 and B=x, it becomes the mapped "附加信息" header and a colon, followed
            // by the lines "A: 1" and "B: x".
            set
            {
                var item = Infos?.Where(x => x.Name == name).FirstOrDefault();
                if (item != null)
                {

                    item.Value = value;
                    string addInfo = "";
                    List<string> infos = new List<string>();
                    foreach (var i in Infos)
                    {
                        infos.Add(String.Format("{0}: {1}", i.Name, i.Value));
                    }
                    // Infos holds at least the entry just written, so the header is always
                    // produced here.
                    if (infos.Count > 0) addInfo = CoreHelper.Map("附加信息") + ": \n" + String.Join("\n", infos);
                    Task.AdditionInfo = addInfo;
                }
                else
                {
                    Infos.Add(new RTInfo() { Name = name, Value = value });
                    string addInfo = "";
                    List<string> infos = new List<string>();
                    foreach (var i in Infos)
                    {
                        infos.Add(String.Format("{0}: {1}", i.Name, i.Value));
                    }
                    if (infos.Count > 0) addInfo = CoreHelper.Map("附加信息") + ": \n" + String.Join("\n", infos);
                    Task.AdditionInfo = addInfo;
                }
            }
        }



    }
    public class RTInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
