using System;

namespace DalmeTo
{
    /// <summary>
    /// Map network; one network is expected by default.
    /// </summary>
    public  interface INetwork
    {
        /// <summary>
        /// 默认只有一个
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// 层+区域
        /// </summary>
        public string WareHouseFloorNumber { get; set; }
        
    }
}
