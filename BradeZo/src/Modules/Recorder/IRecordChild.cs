/*
 * A child recorder that starts recording, returns what it gathered as a JSON object and plays it
 * back.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;


namespace BradeZo.Modules.Recorder
{
    /// <summary>
    /// 子级别记录器
    /// </summary>
    public interface IRecordChild
    {
        void StartRecord();
        JObject GetInfos();
        void PlayInfos();
    }
}
