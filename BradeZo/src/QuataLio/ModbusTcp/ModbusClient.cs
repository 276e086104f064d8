using System;
using System.Linq;
using System.IO.Ports;
using System.Net.Sockets;
using QuataLio.ModbusTcp;
using System.Collections.Concurrent;
using BradeZo.PublicAPI;
using System.Net;
using static BradeZo.Model.API;

namespace QuataLio.ModbusTcp
{
    /// <summary>
    /// Modbus通讯客户端
    /// </summary>
    public partial class ModbusClient
    {
        /// <summary>
        /// Acts only on clients still registered in ModbusClients. Each call adds 1000 ms to the
        /// connect, send and receive timeouts, then reconnects. The increases persist, so 2000
        /// becomes 3000 and then 4000 on the next call.
        /// </summary>
        void SendRetry()
        {
            if (ModbusClients.Find(x => x == this) != null)
            {
                this.ConnectTimeout += 1000;
                this.SendTimeout += 1000;
                this.ReceiveTimeout += 1000;
                this.Connect();
            }
        }

        /// <summary>
        /// Each value equals its Modbus function code, so the numbers must not change.
        /// </summary>
        public enum ModbusFunction
        {
            /// <summary>Specifies the Modbus function code 1.</summary>
            ReadCoilStatus = 1,
            /// <summary>Specifies the Modbus function code 2.</summary>
            ReadInputStatus = 2,
            /// <summary>Specifies the Modbus function code 3.</summary>
            ReadHoldingRegisters = 3,
            /// <summary>Specifies the Modbus function code 4.</summary>
            ReadInputRegisters = 4,
            /// <summary>Specifies the Modbus function code 5.</summary>
            ForceSingleCoil = 5,
            /// <summary>Specifies the Modbus function code 6.</summary>
            PresetSingleRegister = 6,
            /// <summary>Specifies the Modbus function code 15.</summary>
            ForceMultipleCoils = 15, // 0x0000000F
            /// <summary>Specifies the Modbus function code 16.</summary>
            PresetMultipleRegisters = 16, // 0x00000010
        }
    }

    /// <summary>
    /// Modbus客户端基类接口
    /// </summary>
    public partial class ModbusClient
    {
        #region Properties
        /// <summary>
        /// 获取数据报文最大长度
        /// </summary>
        public int MaxProtocolDataUnitLength { get; } = 256;

        /// <summary>
        /// 获取 IP地址
        /// </summary>
        public IPAddress IPAddress => IPEndPoint.Address;

        /// <summary>
        /// 获取 端口号
        /// </summary>
        public int Port => IPEndPoint.Port;

        /// <summary>
        /// 获取或设置输入线圈的状态，访问地址区间：10001~19999
        /// </summary>
        public bool[] DiscreteInputs
        {
            // Bulk access reads 256 entries starting at store index 1.
            get { return DataStore.DiscreteInputsData.Read(1, MaxProtocolDataUnitLength); }
            set { DataStore.DiscreteInputsData.Write(1, value); }
        }

        /// <summary>
        /// 获取或设置输出线圈的状态，访问地址区间：00001~09999
        /// </summary>
        public bool[] Coils
        {
            get { return DataStore.CoilsData.Read(1, MaxProtocolDataUnitLength); }
            set { DataStore.CoilsData.Write(1, value); }
        }

        /// <summary>
        /// 获取或设置输入寄存器的状态，访问地址区间：30001~39999
        /// </summary>
        public short[] InputRegisters
        {
            // The short/ushort casts keep the bit pattern: 0xFFFF reads as -1, and 40000 reads as
            // -25536.
            get { return DataStore.InputRegistersData.Read(1, MaxProtocolDataUnitLength).Select(p => (short)p).ToArray(); }
            set { DataStore.InputRegistersData.Write(1, value.Select(p => (ushort)p).ToArray()); }
        }

        /// <summary>
        /// 获取或设置保持寄存器的状态，访问地址区间：40001~49999
        /// </summary>
        public short[] HoldingRegisters
        {
            get { return DataStore.HoldingRegistersData.Read(1, MaxProtocolDataUnitLength).Select(p => (short)p).ToArray(); }
            set { DataStore.HoldingRegistersData.Write(1, value.Select(p => (ushort)p).ToArray()); }
        }

        /// <summary>
        /// 获取从IEC 61131-3布尔量地址区域读取数据的方法，访问地址区间：[<paramref name="startAddress"/>, <paramref name="startAddress"/>+<paramref name="coilsCount"/>-1]
        /// </summary>
        /// <param name="startAddress">起始地址, 最小值为：00001 或 10001</param>
        /// <param name="coilsCount">线圈数量</param>
        public bool[] ReadCoils(ushort startAddress, ushort coilsCount)
        {
            // Addresses from 10001 select discrete inputs, so 10005 maps to index 4. Lower
            // addresses select coils, so 00001 maps to index 0, and 0 is clamped to index 0.
            if (startAddress >= 10001)
            {
                startAddress = (ushort)(startAddress - 10001);
                return DataStore.DiscreteInputsData.Read(startAddress, coilsCount);
            }
            else
            {
                startAddress = startAddress >= 1 ? (ushort)(startAddress - 1) : (ushort)0;
                return DataStore.CoilsData.Read(startAddress, coilsCount);
            }
        }

        /// <summary>
        /// 获取从IEC 61131-3字类型地址区域读取数据的方法，访问地址区间：[<paramref name="startAddress"/>, <paramref name="startAddress"/>+<paramref name="registersCount"/>-1]
        /// </summary>
        /// <param name="startAddress">起始地址, 最小值为：30001 或 40001</param>
        /// <param name="registersCount">寄存器数量</param>
        public short[] ReadRegisters(ushort startAddress, ushort registersCount)
        {
            // 30001 to 40000 select input registers, so 30003 maps to index 2. Everything else
            // selects holding registers: 40010 maps to index 9, and anything below 30001 maps to
            // index 0.
            if (startAddress >= 30001 && startAddress < 40001)
            {
                startAddress = (ushort)(startAddress - 30001);
                return DataStore.InputRegistersData.Read(startAddress, registersCount).Select(p => (short)p).ToArray();
            }
            else
            {
                startAddress = startAddress >= 40001 ? (ushort)(startAddress - 40001) : (ushort)0;
                return DataStore.HoldingRegistersData.Read(startAddress, registersCount).Select(p => (short)p).ToArray();
            }
        }

        /// <summary>
        /// 将指定字节块写入从<paramref name="startAddress"/>开始的IEC 61131-3地址位字段，访问地址区间：[<paramref name="startAddress"/>, <paramref name="startAddress"/>+<paramref name="value"/>.Length-1]
        /// </summary>
        /// <param name="startAddress">起始地址, 最小值为：00001 </param>
        /// <param name="value">要写入的字节块数组</param>
        public void WriteCoils(ushort startAddress, bool[] value)
        {
            // Clamping 0 up to 1 keeps startAddress - 1 from wrapping around as a ushort.
            startAddress = Math.Max(startAddress, (ushort)1);
            DataStore.CoilsData.Write((ushort)(startAddress - 1), value);
        }

        /// <summary>
        /// 将指定字节块写入从<paramref name="startAddress"/>开始的IEC 61131-3字段，访问地址区间：[<paramref name="startAddress"/>, <paramref name="startAddress"/>+<paramref name="value"/>.Length-1]
        /// </summary>
        /// <param name="startAddress">起始地址, 最小值为：40001</param>
        /// <param name="value">要写入的字节块数组</param>
        public void WriteRegisters(ushort startAddress, short[] value)
        {
            // Addresses below 40001 are clamped to 40001, so they always write from holding index
            // 0. 40010 maps to index 9.
            var holdingRegistersStartAddress = Math.Max(startAddress, (ushort)40001);
            DataStore.HoldingRegistersData.Write((ushort)(holdingRegistersStartAddress - 40001), value.Select(p => (ushort)p).ToArray());
        }
        #endregion
    }
}
