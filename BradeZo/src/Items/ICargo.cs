/*
 * Cargo contract: a disposable container child with GUID, AreaID, Info, Quanlity, Quality and Tag.
 */
using System;

namespace BradeZo.Items
{
    /// <summary>
    /// 货物接口
    /// </summary>
    public interface ICargo : IDisposable,ICargoBase,IContainerChild
    {
        Guid GUID { get; }
        int AreaID { get; }
        ICargoInfo Info { get; set; }
        double Quanlity { get; set; }
        double Quality { get; }
        object Tag { get; set; }
    }
}
