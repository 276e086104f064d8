/*
 * Describes how a station is matched: a mode, the match text, and a display label derived from the
 * mode. Serialize writes the mode as an integer and the text under their property names.
 * Deserialize reads the same keys back and, when it is given a list, appends itself to it.
 */
using BradeZo.Viewer.View;
using Newtonsoft.Json.Linq;
using System.Collections;

namespace BradeZo.Model.Interface
{
    public class StationMatchInfo : DalmeTo.ISerialize
    {
        public StationMatchInfoModeEnum MatchMode { get; set; }
        public string MatchSource
        {
            get
            {
                // Returns one label for MarkInfo mode and the other label for every other mode
                // value.
                return this.MatchMode == StationMatchInfoModeEnum.MarkInfo
                    ? "地标信息" : "站点地标";
            }
        }
        public string MatchInfo { get; set; }
        public JObject Serialize()
        {
            var jobj = new JObject();
            jobj.Add(new JProperty(nameof(this.MatchMode), (int)this.MatchMode));
            jobj.Add(new JProperty(nameof(this.MatchInfo), this.MatchInfo));
            return jobj;
        }
        public void Deserialize(object obj, JObject jobj)
        {
            this.MatchMode = (StationMatchInfoModeEnum)jobj[nameof(this.MatchMode)].ToObject<int>();
            this.MatchInfo = jobj[nameof(this.MatchInfo)].ToObject<string>();
            if (obj is IList list)
            {
                list.Add(this);
            }
        }
    }
}
