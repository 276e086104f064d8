/*
 * Carries the ConfigItem to highlight with a highlight-change notification; the constructor stores
 * it unchanged.
 */
using System;

namespace BradeZo.Modules.ConfigCenter
{
    public class HighLightChangedEventArgs : EventArgs
    {
        public ConfigItem HightLightItem { get; set; }

        public HighLightChangedEventArgs(ConfigItem hightLightItem)
        {
            HightLightItem = hightLightItem;
        }
    }
}
