/*
 * Keeps a per-device history of packets with payload type T, plus a second temp list per device
 * that serves as the view while display is paused, filtered or limited to one direction. AddRecord
 * is the entry point. It registers a device and its PacketControl on the first packet, then builds
 * and parses the monitor, raises NewPacketRecordEvent, mirrors the packet into the temp list,
 * trims the oldest entries and caches Agv records. FilterChanged, PauseShow and SetDirection
 * change a device's PacketControl and call ChangedTempPackets to rebuild the temp list from the
 * full history. GetPackets and the indexer choose a list through NeedUseTemp. Where both locks are
 * taken, the full-history lock is always taken before the temp lock.
 */
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Modules.Database;
using static BradeZo.Model.Global;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;


namespace BradeZo.Model.Commu
{
    public class PacketMonitorManager<T> : IPacketMonitorManager, INotifyPropertyChanged
    {
        #region 属性

        /// <summary>
        /// Once a device's history is longer than this, each new record queues the removal of one
        /// oldest entry.
        /// </summary>
        public int MaxRecordCount { get; set; } = 10240;

        /// <summary>
        /// Lookups by owner scan the keys and compare Key.Dev, so each owner is expected to appear
        /// under only one key.
        /// </summary>
        internal Dictionary<DevWithIpInfo, SafeListObserverable<PacketMonitor<T>>> PacketsWithDevInfo { get; set; } = new Dictionary<DevWithIpInfo, SafeListObserverable<PacketMonitor<T>>>();
        private readonly object lockPacketsWithDevInfo = new object();
        /// <summary>
        /// Holds only the records that pass the filter and direction check. Each entry reuses the
        /// key of the full-history entry and is created in ChangedTempPackets.
        /// </summary>
        internal Dictionary<DevWithIpInfo, SafeListObserverable<PacketMonitor<T>>> PacketsWithDevInfoTemp { get; set; } = new Dictionary<DevWithIpInfo, SafeListObserverable<PacketMonitor<T>>>();
        private readonly object lockPacketsWithDevInfoTemp = new object();

        /// <summary>
        /// Holds one control per device, added in AddRecord at the same moment as that device's
        /// history list.
        /// </summary>
        internal List<PacketControl> PacketControls { get; set; } = new List<PacketControl>();

        #endregion

        #region 事件

        public event NewPacketRecordEventHandler? NewPacketRecordEvent;

        #endregion

        #region 方法

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When the temp view is needed, this filters the full history on the fly instead of
        /// reading the temp dictionary, so pause alone does not hide records here. Otherwise it
        /// returns the full list, or null for an owner with no history.
        /// </summary>
        public IEnumerable<IPacketMonitor>? GetPackets(ICommuOwner owner)
        {
            if (NeedUseTemp(owner))
            {
                var result = PacketsWithDevInfo.Where(x => x.Key.Dev == owner).FirstOrDefault();
                var devInfo = PacketControls.Where(x => x.DevInfo.Dev == owner).FirstOrDefault();

                // Because a PacketControl is only added together with a history entry, NeedUseTemp
                // being true means result.Value exists here.
                var records = result.Value
                                    .Where(x => !x.Filter && PacketMonitorHelper.DirectionMatch(x.PacketType, devInfo.Direction));
                return records.Cast<IPacketMonitor>();
            }
            else
            {
                var result = PacketsWithDevInfo.Where(x => x.Key.Dev == owner).FirstOrDefault();
                return result.Value?.Cast<IPacketMonitor>();
            }
        }

        internal bool NeedUseTemp(ICommuOwner owner)
        {
            PacketControl devInfo = PacketControls.Where(x => x.DevInfo.Dev == owner).FirstOrDefault();
            if (devInfo != null)
            {
                // Returns true when the device is paused, when its direction is not Both, or when
                // it needs filtering. For example, Pause=false, Direction=Both and
                // NeedFilter=false gives false, so the full list is used. An owner without a
                // control also gives false.
                return !(!devInfo.Pause && devInfo.Direction == DirectionEnum.Both) || devInfo.NeedFilter;
            }
            return false;
        }

        /// <summary>
        /// Applies the same rule as the owner overload, but finds the control by device ID for the
        /// indexer.
        /// </summary>
        internal bool NeedUseTemp(Guid id)
        {
            PacketControl devInfo = PacketControls.Where(x => x.DevInfo.Dev.ID == id).FirstOrDefault();
            if (devInfo != null)
            {
                return !(!devInfo.Pause && devInfo.Direction == DirectionEnum.Both) || devInfo.NeedFilter;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the temp list. The owner must already have history, because the temp entry is
        /// added under that history's key. The list is always cleared, and it is refilled only when
        /// the temp view is in use. While paused, this snapshot stays frozen because AddRecord
        /// stops adding to it.
        /// </summary>
        public void ChangedTempPackets(ICommuOwner owner)
        {
            lock (lockPacketsWithDevInfo)
            {
                var result = PacketsWithDevInfo.Where(x => x.Key.Dev == owner).FirstOrDefault();

                if (!PacketsWithDevInfoTemp.Where(x => x.Key.Dev == owner).Any())
                    PacketsWithDevInfoTemp.Add(result.Key, new SafeListObserverable<PacketMonitor<T>>());

                var tempResult = PacketsWithDevInfoTemp.Where(x => x.Key.Dev == owner).FirstOrDefault();
                tempResult.Value.Clear();

                if (NeedUseTemp(owner))
                {
                    var devInfo = PacketControls.Where(x => x.DevInfo.Dev == owner).FirstOrDefault();
                    var records = result.Value
                                            .Where(x => !x.Filter && PacketMonitorHelper.DirectionMatch(x.PacketType, devInfo.Direction));
                    tempResult.Value.AddRange(records);
                }
            }
        }

        //筛选变化可能会引起临时文件变化
        public void FilterChanged(ICommuOwner owner)
        {
            var devInfo = PacketControls.Where(x => x.DevInfo.Dev == owner).FirstOrDefault();
            if (devInfo != null)
            {
                // NeedFilter follows whether the shared ParseManager has any filter parses at all,
                // not a setting of this one device.
                if (ParseManager.FilterParses.Count > 0)
                    devInfo.NeedFilter = true;
                else
                    devInfo.NeedFilter = false;
                ChangedTempPackets(owner);
            }
        }

        //暂停可能会引起临时文件变化
        public void PauseShow(ICommuOwner owner, bool pause)
        {
            var devInfo = PacketControls.Where(x => x.DevInfo.Dev == owner).FirstOrDefault();
            if (devInfo != null)
            {
                var value = devInfo.Pause;
                devInfo.Pause = pause;
                // The temp list is rebuilt only when the pause state actually changes.
                if (value != pause)
                    ChangedTempPackets(owner);
            }
        }

        /// <summary>
        /// Returns null when the owner has never recorded a packet.
        /// </summary>
        public PacketControl GetPacketControl(ICommuOwner owner)
        {
            PacketControl devInfo = PacketControls.Where(x => x.DevInfo.Dev == owner).FirstOrDefault();
            return devInfo;
        }

        //方向不同也会变化临时文件
        public void SetDirection(ICommuOwner owner, DirectionEnum direction)
        {
            var devInfo = PacketControls.Where(x => x.DevInfo.Dev == owner).FirstOrDefault();
            if (devInfo != null)
            {
                var value = devInfo.Direction;
                devInfo.Direction = direction;
                // The temp list is rebuilt only when the direction actually changes.
                if (value != direction)
                    ChangedTempPackets(owner);
            }
        }

        //清空只用清空原数据和临时数据
        public void Clear(ICommuOwner owner)
        {
            // Both lists are emptied but kept, and the PacketControl is kept too. Owners with no
            // entries are skipped through the null-conditional calls.
            lock (lockPacketsWithDevInfo)
            {
                lock(lockPacketsWithDevInfoTemp)
                {
                    var result = PacketsWithDevInfo.Where(x => x.Key.Dev == owner).FirstOrDefault();
                    result.Value?.Clear();
                    var tempResult = PacketsWithDevInfoTemp.Where(x => x.Key.Dev == owner).FirstOrDefault();
                    tempResult.Value?.Clear();
                }
            }
        }

        /// <summary>
        /// Returns the temp list when NeedUseTemp is true for this ID, and the full list otherwise.
        /// It returns null if the chosen dictionary has no entry for the ID, and the list reference
        /// stays usable after the locks are released.
        /// </summary>
        public SafeListObserverable<PacketMonitor<T>> this[Guid id]
        {
            get
            {
                lock(lockPacketsWithDevInfo)
                {
                    lock(lockPacketsWithDevInfoTemp)
                    {
                        if (NeedUseTemp(id))
                        {
                            var result = PacketsWithDevInfoTemp.Where(x => x.Key.Dev.ID == id).FirstOrDefault();
                            return result.Value;
                        }
                        else
                        {
                            var result = PacketsWithDevInfo.Where(x => x.Key.Dev.ID == id).FirstOrDefault();
                            return result.Value;
                        }
                    }
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged接口
        public event PropertyChangedEventHandler? PropertyChanged;
        #endregion

        #region 接口实现
        public void AddRecord<Tdata>(Tdata data, PacketTypeEnum packetType, DevWithIpInfo? devInfo = null, string? title = null, string? content = null)
        {
            // Null devInfo is ignored. A record flag of exactly false also stops recording, while
            // a null Dev or a null flag lets the packet through.
            if (devInfo == null) return;
            if (devInfo?.Dev?.Record == false) return;
            lock(lockPacketsWithDevInfo)
            {
                lock(lockPacketsWithDevInfoTemp)
                {
                    double diff = 0;
                    var now = DateTime.Now;

                    if (devInfo != null)
                    {
                        if (!PacketsWithDevInfo.ContainsKey(devInfo))
                        {
                            PacketsWithDevInfo.Add(devInfo, new SafeListObserverable<PacketMonitor<T>>());

                          PacketControls.Add(new PacketControl() { DevInfo = devInfo });
                        }
                    }

                    if (devInfo != null)
                    {
                        // Records are inserted at index 0, so the first match is the newest one of
                        // this type already present. The gap is the absolute difference rounded to
                        // milliseconds, so 1.23456 s becomes 1.235.
                        var last = PacketsWithDevInfo[devInfo].Where(x => x.PacketType == packetType).FirstOrDefault();
                        if (last != null)
                        {
                            var diffTick = now.Subtract(last.RecordTime);
                            diffTick = diffTick.Duration();
                            diff = Math.Round(diffTick.TotalSeconds, 3);
                        }
                    }


                    // Going through object means data must have runtime type T, or the cast throws
                    // InvalidCastException.
                    var packet = new PacketMonitor<T>() 
                    { 
                        Packet = (T)(object)data!,
                        RecordTime = now, 
                        PacketType = packetType, 
                        DevInfo = devInfo, 
                        Parent = this, 
                        DiffTime = diff, 
                        CommuName = devInfo?.Commu?.Name ?? ""
                    };
                    // Length counts characters for strings and elements for lists. Any other
                    // payload leaves it at its default.
                    if (data is string s)
                    {
                        packet.Length = s.Length;
                    }
                    else if (data is IList list)
                    {
                        packet.Length = list.Count;
                    }

                    if (devInfo != null)
                    {
                        // The insert into the full history is queued to the UI thread, so it may
                        // run after this method has returned. The temp insert below happens right
                        // away.
                        ThreadInvoker.Instance.RunByUiThread((Action)(() =>
                        {
                            PacketsWithDevInfo[devInfo].Insert(0, packet);
                        }));
                    }

                    packet.TryParse();

                    // Title and content are applied after TryParse, so they replace any Name or
                    // StringShow value it set.
                    if (title != null)
                        packet.Name = title;
                    if (content != null)
                        packet.StringShow = content;

                    var forTemp = NeedUseTemp(devInfo.Dev);
                    var filter = PacketControls.Where(x => x.DevInfo.Dev == devInfo.Dev).FirstOrDefault();
                    // The event fires only for packets that would be visible now: not paused, not
                    // filtered out, and matching the device's direction.
                    if (filter == null || (filter != null && !filter.Pause && !packet.Filter && packet.PacketType.DirectionMatch(filter.Direction)))
                        NewPacketRecordEvent?.Invoke(this, new NewPacketRecordEventArgs(packet));

                    if (devInfo != null && forTemp)
                    {
                        // While paused nothing is added, so the paused view keeps the snapshot
                        // taken in ChangedTempPackets.
                        if (!filter.Pause)
                        {
                            var filterPaused = PacketsWithDevInfoTemp.Where(x => x.Key.Dev == devInfo.Dev).FirstOrDefault();
                            var resultPaused = filterPaused.Value;
                            if (!packet.Filter && packet.PacketType.DirectionMatch(filter.Direction))
                            {
                                resultPaused.Insert(0, packet);
                            }
                        }
                    }

                    // The oldest entry is disposed immediately, but its removal is queued to the
                    // UI thread and re-reads the last entry under the lock when it runs. It is
                    // queued after the insert above, so the insert is applied first.
                    if (devInfo != null && PacketsWithDevInfo[devInfo].Count > MaxRecordCount)
                    {
                        var p = PacketsWithDevInfo[devInfo].LastOrDefault();
                        p?.Dispose();
                        ThreadInvoker.Instance.RunByUiThread((Action)(() => 
                        {
                            lock (lockPacketsWithDevInfo)
                            {
                                var p = PacketsWithDevInfo[devInfo].LastOrDefault();
                                if (p != null)
                                    PacketsWithDevInfo[devInfo].Remove(p);
                            }
                        }));
                    }

                    string? packetString = "";
                    string? packetDirection = "";
                    // Only Agv devices are written to the DataCenter cache, under a key built from
                    // the device name. Each of the four packet types gets its own direction label,
                    // and any other type leaves the label empty.
                    switch (devInfo?.Dev)
                    {
                        case Agv agv:
                            packetString = packet?.StringShow;

                            if (packetType == PacketTypeEnum.TransmitOrCallAPI)
                                packetDirection = "发送";
                            else if (packetType == PacketTypeEnum.ReceiveOrVisit)
                                packetDirection = "接收";
                            else if (packetType == PacketTypeEnum.CallAPIResponse)
                                packetDirection = "访问API";
                            else if (packetType == PacketTypeEnum.VisitAPIResponse)
                                packetDirection = "接收API";

                            Global.Instance.DataCenter?.InsertCache($"PacketRecord_{agv.Name}", new Action<DValueCollection>((f) =>
                            {
                                f["name"] = agv?.Name;
                                f["packet"] = packetString;
                                f["length"] = packetString?.Length;
                                f["direction"] = packetDirection;
                                f["command"] = "";
                                // occurTime reads the clock when the action runs, not the packet's
                                // RecordTime.
                                f["occurTime"] = DateTime.Now;
                            }));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// FilterChanged reads FilterParses from this manager, so it must be assigned before
        /// filters change.
        /// </summary>
        public PacketParseManager ParseManager { get; set; }
        #endregion
    }
}
