/*
 * Holds the IDataProtect contract: lists of reflected properties, types and per-type DFieldBase
 * lists, paired with a main and a backup DataCenter and a ProtectInit method. The file also holds
 * shared model enums and the Added and Removed event delegates. Enum members here take implicit
 * values from 0 in declaration order, so inserting a member renumbers every member after it.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BradeZo.Items
{
    public interface IDataProtect
    {
        SafeList<System.Reflection.PropertyInfo> ProtectProperties { get; set; }
        SafeList<System.Type> ProtectTypes { get; set; }
        /// <summary>
        /// Each entry is a value tuple pairing a Type with a List of DFieldBase.
        /// </summary>
        SafeList<(System.Type, System.Collections.Generic.List<BradeZo.Modules.Database.DFieldBase>)> ProtectFields { get; set; }
        BradeZo.Modules.Database.DataCenter MainDataCenter { get; set; }
        BradeZo.Modules.Database.DataCenter BackupDataCenter { get; set; }
        void ProtectInit();
    }

}

namespace BradeZo.Model
{

    /// <summary>
    /// Tcp has value 0, so it is what default(ModBusModeEnum) yields.
    /// </summary>
    public enum ModBusModeEnum
    {
        Tcp,
        Udp,
        RTUTcp,
        RTUUdp
    }

    public enum PropertyModeEnum
    {
        AllMode,
        RunMode,
        EditMode
    }

    public enum SaveModeEnum
    {
        AllMode,
        FileMode,
        DatabaseMode
    }

    public enum UnitType
    {
        Bit,
        Byte,
        Loop,
    }

    public enum EndianModeEnum
    {
        BigEndian,
        SmallEndian
    }

    public enum FeatureEnum
    {
        Head,
        End,
        Length,
        CRC
    }

    public delegate void AddedEventHandler(object sender, AddedEventArgs e);
    public delegate void RemovedEventHandler(object sender, RemovedEventArgs e);

}
