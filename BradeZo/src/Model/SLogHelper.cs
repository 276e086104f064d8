/*
 * Builds log entries stamped with a time and queues them in the shared SLogs buffer, doing nothing
 * while logging is switched off.
 */
using System;

namespace BradeZo.Model
{
    public static class SLogHelper
    {
        /// <summary>
        /// Passes the enum source on as its name.
        /// </summary>
        public static void SLogCreate(string msg, SLogTypeEnum type, SLogSourceEnum src = SLogSourceEnum.Script, string occurTime = null)
        {
            SLogCreate(msg, type, src.ToString(), occurTime);
        }

        public static void SLogCreate(string msg, SLogTypeEnum type, string src="", string occurTime=null)
        {
            if (!Global.Instance.OpenLog) return;
            string _occurTime = "";
            // Without a given time, the current local time is stamped to the millisecond.
            if(occurTime == null) _occurTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            else _occurTime = occurTime;
            SLog log = new SLog()
            {
                Message = msg,
                Type = type,
                Source = src,
                OccurTime = _occurTime
            };
            SLogs.Instance.AddBuffer(log);
        }
    }
}
