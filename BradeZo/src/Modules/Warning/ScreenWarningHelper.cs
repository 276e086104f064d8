/*
 * Creates, updates, finds and removes pop-up configs in the shared ScreenWarningCollection,
 * matched by warning name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Modules.Warning
{
    public static class ScreenWarningHelper
    {
        public static ScreenWarningItemConfig? SetScreenWarningConfigFactory(this IDWarning dwarning, bool autoClose, int autoCloseTime, Action<IDWarning>? operate)
        {
            if (dwarning == null) return null;
            return SetScreenWarningConfigFactory(dwarning.Name, autoClose, autoCloseTime, operate);
        }

        /// <summary>
        /// Works as an upsert: an existing config with this name is changed in place and not added
        /// again, while a new one is appended. Either way it ends up enabled, with the given
        /// auto-close settings and callback.
        /// </summary>
        public static ScreenWarningItemConfig? SetScreenWarningConfigFactory(string name, bool autoClose, int autoCloseTime, Action<IDWarning>? operate)
        {
            ScreenWarningItemConfig? c = null;
            var exist = ScreenWarningConfigExist(name);
            if (exist != null) c = exist;
            else {
                c = new ScreenWarningItemConfig();
                c.Name = name;
            }
            
            c.Enable = true;
            c.AutoClose = autoClose;
            c.AutoCloseTime = autoCloseTime;
            c.Operate = operate;

            if(exist == null) ScreenWarningCollection.Instance.ScreenWarningConfigs.Add(c);
            return c;
        }

        public static void RemoveScreenWarningConfig(this ScreenWarningItemConfig config)
        {
            if (config == null) return;
            ScreenWarningCollection.Instance.ScreenWarningConfigs.Remove(config);
        }

        public static ScreenWarningItemConfig? ScreenWarningConfigExist(string name)
        {
            // Names are compared with string ==, which is exact and case-sensitive.
            return ScreenWarningCollection.Instance.ScreenWarningConfigs.Where(x => x.Name == name).FirstOrDefault();
        }
    }
}
