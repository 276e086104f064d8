using System;
using System.Collections.Generic;

namespace DalmeTo
{
    /// <summary>
    /// Groups several stations under one main station so route analysis can treat them as a single
    /// conversion point.
    /// </summary>
    public interface IConvStation
    {
        /// <summary>
        /// Index of this conversion point, used as the key in the map analysis distance lookups.
        /// </summary>
        public int Idx { get; set; }
        /// <summary>
        /// 单个节点 转换的时候转换结果
        /// </summary>
        public bool Single { get; }


        /// <summary>
        /// 主节点 ，可表示此转换站点
        /// </summary>
        public IStation MainStation { get; set; }

        /// <summary>
        /// 包含的所有节点
        /// </summary>
        public List<IStation> Stations { get; set; }

        public IPocketLines BelongPocket { get; set; }


        /// <summary>
        /// 关系转换点
        /// </summary>
        public List<IConvStation> Relations { get; set; }

        /// <summary>
        /// Must run after Stations and MainStation are assigned, since Single is derived from them.
        /// </summary>
        public void Init();
    }
}
