/*
 * Rebases resource paths onto the application directory. A string extension looks for a known
 * resource folder segment and keeps the path from that segment onward behind
 * Associate.GetApplicationDirectory().
 */
namespace BradeZo.Items
{
    public static class ItemHelper
    {
        private static string[] systemPaths = new string[]
        {
            "\\Resources\\SysImgs",
            "\\Resources\\Imgs"
        };

        /// <summary>
        /// 修正为执行目录
        /// </summary>
        public static string TryCorrectPath(this string path)
        {
            int idx;
            string rtvalue;
            // Segments are tried in array order and the first match wins;
            // "D:\x\Resources\Imgs\a.png" becomes the app directory plus "\Resources\Imgs\a.png".
            // If nothing matches, the path comes back unchanged.
            foreach (var pathItem in systemPaths)
            {
                if (path.IndexOf(pathItem) != -1)
                {
                    idx = path.IndexOf(pathItem);
                    try
                    {
                        var subStr = path.Substring(idx);
                        rtvalue = Associate.GetApplicationDirectory() + subStr;
                    }
                    catch
                    {
                        continue;
                    }
                    return rtvalue;
                }
            }
            rtvalue = path;
            return rtvalue;
        }
    }
}
