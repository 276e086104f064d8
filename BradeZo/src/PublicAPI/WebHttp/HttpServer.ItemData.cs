using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using Newtonsoft.Json.Linq;

namespace BradeZo.PublicAPI.WebHttp
{
    /// <summary>
    /// The web map's data of pictures, texts, signal generators and storages, in the manner of
    /// GetAgvData / GetStationData: the keys every item has, then those of its kind.
    /// </summary>
    public partial class HttpServer
    {
        /// <summary>name, guid, netId, position, angle (degrees), width, height, layerName and visible.</summary>
        private static JObject GetItemBaseData(Item item, string name)
        {
            var view = item.View as SDrawing;
            return new JObject
            {
                new JProperty("name", name),
                new JProperty("guid", item.ID),
                new JProperty("netId", item.Network?.GUID),
                new JProperty("position", view?.KeyPoint.convertToString()),
                new JProperty("angle", System.Math.Round((view?.Radian ?? 0).RadianToAngle(), 2)),
                new JProperty("width", view?.Size.Width ?? 0),
                new JProperty("height", view?.Size.Height ?? 0),
                new JProperty("layerName", view?.Layer?.Name),
                new JProperty("visible", view?.Visible ?? false),
            };
        }

        /// <summary>The picture's frames name their image by imgSrc, which "picsImgs" serves ("nopic" for none).</summary>
        public JObject GetPictureData(Items.Picture pic)
        {
            var jobj = GetItemBaseData(pic, pic.Name);
            jobj.Add("text", pic.Text);
            var frames = (pic.View as PictureView)?.Frames;
            var jarr = new JArray();
            frames?.Frames.Foreach(frame =>
            {
                jarr.Add(new JObject
                {
                    new JProperty("imgSrc", string.IsNullOrEmpty(frame.ImgSrc) ? "nopic" : frame.ImgSrc),
                    new JProperty("width", frame.Width),
                    new JProperty("height", frame.Height),
                    new JProperty("angle", frame.Angle),
                    new JProperty("times", frame.Times),
                    new JProperty("alpha", frame.Alpha),
                });
            });
            jobj.Add("curFrame", frames?.CurrentIndex ?? 0);
            jobj.Add("frames", jarr);
            return jobj;
        }

        public JObject GetTextData(Items.Text text)
        {
            var jobj = GetItemBaseData(text, text.Name);
            var view = text.View as TextView;
            jobj.Add("text", view?.Text);
            jobj.Add("fontSize", view?.FontSize ?? 0);
            jobj.Add("textAlign", view?.TextAlign.ToString());
            jobj.Add("isVertical", view?.IsVertical ?? false);
            return jobj;
        }

        public JObject GetSignalGeneratorData(SignalGenerator sg)
        {
            var jobj = GetItemBaseData(sg, sg.Name);
            var jarr = new JArray();
            sg.Signals.Foreach(signal =>
            {
                jarr.Add(new JObject
                {
                    new JProperty("number", signal.Number),
                    new JProperty("name", signal.Name),
                    new JProperty("trigger", signal.Trigger),
                });
            });
            jobj.Add("signals", jarr);
            return jobj;
        }

        /// <summary>The storage's grid and all its units, as the web refresh task last cached them (WebCache1).</summary>
        public JObject GetStorageData(Storage storage)
        {
            var jobj = GetItemBaseData(storage, storage.Name);
            var view = storage.View as StorageView;
            jobj.Add("xCnt", storage.XCnt);
            jobj.Add("yCnt", storage.YCnt);
            jobj.Add("zCnt", storage.ZCnt);
            jobj.Add("unitWidth", view?.UnitWidth ?? 0);
            jobj.Add("unitHeight", view?.UnitHeight ?? 0);
            jobj.Add("unitXSpace", view?.UnitXSpace ?? 0);
            jobj.Add("unitYSpace", view?.UnitYSpace ?? 0);
            jobj.Add("units", storage.WebCache1 as JArray ?? new JArray());
            return jobj;
        }

        /// <summary>The storage's units: all of them when whole, else only those whose cargo changed (WebCache2).</summary>
        public JObject GetStorageDataSimple(Storage storage, bool whole)
        {
            return new JObject
            {
                new JProperty("name", storage.Name),
                new JProperty("guid", storage.ID),
                new JProperty("netId", storage.Network?.GUID),
                new JProperty("units", (whole ? storage.WebCache1 : storage.WebCache2) as JArray ?? new JArray()),
            };
        }

        /// <summary>The number of lines of an edited page's text.</summary>
        private static int GetFileInfo(string file)
        {
            return string.IsNullOrEmpty(file) ? 0 : file.Split('\n').Length;
        }
    }
}
