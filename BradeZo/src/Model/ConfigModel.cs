/*
 * Holds application settings as a single shared instance and saves them as indented JSON in
 * config.json in the application directory. Save serializes the current values and overwrites the
 * file. Load reads that file when it exists; otherwise it writes one from the current values.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu;
using System.IO;

namespace BradeZo.Model
{
    public class ConfigModel : ISerialize
    {
        /// <summary>
        /// Created when the type is initialized, so LowCodeConnectionAlpha holds its default of 0
        /// until Load runs.
        /// </summary>
        static ConfigModel instance = new ConfigModel();
        public static ConfigModel Instance { get { return instance; } }

        public double LowCodeConnectionAlpha { get; set; }

        #region Serialize
        public void Deserialize(object obj, JObject jobj)
        {
            // A missing key leaves the current value unchanged, so a file without this setting
            // still loads.
            if (jobj["LowCodeConnectionAlpha"] != null)
                LowCodeConnectionAlpha = jobj["LowCodeConnectionAlpha"].ToObject<double>();
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.JsonAdd("LowCodeConnectionAlpha", LowCodeConnectionAlpha);

            return jobj;
        }
        public void Save()
        {
            var jobj = Serialize();
            var strconfig = jobj.ToString(Newtonsoft.Json.Formatting.Indented);
            var dir = Associate.GetApplicationDirectory();
            File.WriteAllText(dir + Path.DirectorySeparatorChar + "config.json", strconfig);
        }

        public void Load()
        {
            var dir = Associate.GetApplicationDirectory();
            string file = dir + Path.DirectorySeparatorChar + "config.json";
            // On first run there is no file, so one is written from the values currently in
            // memory.
            if (!File.Exists(file))
            {
                Save();
            }
            else
            {
                string strconfig = File.ReadAllText(file);

                // If the text is not valid JSON or the value cannot convert to double, the file is
                // overwritten with the current values and its contents are lost.
                try
                {
                    JObject jobj = JObject.Parse(strconfig);
                    Deserialize(null, jobj);
                }
                catch
                {
                    Save();
                }
            }
        }

        #endregion Serialize


      
    }
}
