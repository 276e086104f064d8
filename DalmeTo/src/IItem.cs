/*
 * Common base for items in a network: it holds the network reference beside its GUID, control
 * areas, a letter box, and a bounding-box width and length. It also has string-based property
 * access and change notification.
 */
using ProtoBuf;
using System;

namespace DalmeTo
{
    public interface IItem : ITrans
    {

        /// <summary>
        /// 同名属性通常表示其GUID类型的，但是在描述内存关系的时候使用 这个
        /// GUID类型的属性本质是反序列化的时候需要使用
        /// </summary>
        public INetwork Network { get; set; }

        /// <summary>
        /// 反序列化使用的属性
        /// </summary>
        public Guid NetworkGUID { get; set; }


        public SmartArray<IControlArea> ControlAreas { get; set; }//静态是通过编队区域 拖入 来区分
        #region   动态控制区域 加载信号机
        public ILetterBox LetterBox { get; set; }
        #endregion

        #region 队列包围盒
        //矩形左下角是原点
        public double Width { get; set; }
        public double Length { get; set; }
        #endregion


        public string InvokeGetProperty(string message); 
        public event GetPropertiesAsyncEventHandler GetPropertiesAsyncEvent;
        public void PropertiesChanged();
        /// <summary>
        /// Dispose is declared here because IItem does not inherit IDisposable.
        /// </summary>
        public void Dispose();
    }
}
