using Newtonsoft.Json.Linq;

namespace DalmeTo
{
    /// <summary>
    /// 关键类信息保存和读取接口。
    /// </summary>
    public interface ISerialize
    {
        /// <summary>
        /// 序列化成一个JOjbect对象 。
        /// 关键类需要成员设置为 Serialize
        /// 非关键类成员设置为 NoneSerialize
        /// </summary>
        /// <returns></returns>
        public JObject Serialize();
        /// <summary>
        /// Fills obj from jobj, the reverse of Serialize.
        /// </summary>
        public void Deserialize(object obj, JObject jobj);
         
    }
}
