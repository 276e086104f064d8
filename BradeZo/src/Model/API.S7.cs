/*
 * Reads and writes S7 PLC data through cached connection entries, each found by IP, CPU type, rack
 * and slot, with CreateS7Net called when no entry matches. Each call returns early if that entry
 * has no Plc or is not connected. Otherwise it runs the blocking S7.Net call on a thread-pool task
 * while holding the entry's _Lock, so these calls on one entry never overlap. Read results reach
 * the caller only through the callback, after conversion by DDatabaseHelper.ToObject. Read
 * failures go to the error callback, write failures are rethrown with the target details appended,
 * and S7Release shuts an entry down.
 */
using BradeZo.Model;
using BradeZo.PublicAPI;
using Modbus.Device;
using S7.Net;
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BradeZo.Model {
    public static partial class API {
		/// <summary>
		/// 1200写数据。
		/// </summary>
		public static async Task S7Write<T>(PlcCpuType type, string ip, short rack, short slot, DataType dataType, int db, int startByteAdr, T value, Action<string> callback = null) {
			// The cache key is the whole tuple, so the same IP with a different rack or slot gets
			// its own entry.
			var exist = S7Nets.Where(x => x.IP == ip && x.Type == type && x.Rack == rack && x.Slot == slot).FirstOrDefault();
			if (exist == null)
				exist = CreateS7Net(type, ip, rack, slot);
            // With no Plc or no connection the method returns without writing and without telling
            // the caller, and the returned Task completes normally.
            if (exist.Plc == null)
                return;
            if (!exist.Plc.IsConnected)
                return;
            // The PLC call runs inside Task.Run so the awaiting caller's thread is not held during
            // network I/O; the lock is taken on the pool thread.
            await Task.Run(new System.Action(() => {
				lock (exist._Lock) {
					switch (type) {
						case PlcCpuType.S7200:
							break;
						case PlcCpuType.S7200Smart:
							break;
						// Only these two CPU types reach the PLC call in this switch.
						case PlcCpuType.S71200:
						case PlcCpuType.S71500:
							try {
                                exist.Plc.Write(dataType, db, startByteAdr, value);
                            } catch (Exception ex) {
								// The new plain Exception carries the original message and stack
								// trace plus the ip, type, rack, slot, area, db and byte offset,
								// and it surfaces to the caller through the awaited Task.
								throw new Exception(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + 
                                    "[" + ip + ", " + type.ToString() + ", " + rack.ToString() + ", " + slot.ToString() + "],\r\n" + 
                                    "[Type:" + dataType.ToString() + "],\r\n" + 
                                    "[db:" + db.ToString() + "],\r\n" + 
                                    "[startByteAdr:" + startByteAdr.ToString() + "],");
							}
							break;
						default:
							break;
					}
				}
			}));
		}

		/// <summary>
		/// 1200读数据。
		/// </summary>
		public static async Task S7Read<T>(PlcCpuType type, string ip, short rack, short slot, string addr,
            Action<T> callback, Action<string> error = null) {
			// This overload addresses data with a single S7.Net address string instead of area, db
			// and offset.
			var exist = S7Nets.Where(x => x.IP == ip && x.Type == type && x.Rack == rack && x.Slot == slot).FirstOrDefault();
			if (exist == null)
				exist = CreateS7Net(type, ip, rack, slot);
            if (exist.Plc == null)
                return;
            if (!exist.Plc.IsConnected)
                return;
            await Task.Run(new System.Action(() => {
				lock (exist._Lock) {
					try {
						// S7.Net parses the address string, for example "DB1.DBW0", and returns
						// the value as an object.
						var value = exist.Plc.Read(addr);
						// Conversion has its own try so that a good read with an unconvertible
						// value is traced and reported as "数据转换失败", apart from communication
						// errors.
						try {
							callback?.Invoke(Modules.Database.DDatabaseHelper.ToObject<T>(value));
						} catch (Exception ex) {
                            Tools.trace("数据转换失败\r\n" + ex.Message + "\r\n" + ex.StackTrace, 0);
                            error?.Invoke("数据转换失败");
						}
					} catch (Exception ex) {
						// Communication failures pass message and stack trace to error; when error
						// is null they are dropped.
						error?.Invoke(ex.Message + "\r\n" + ex.StackTrace);
						return;
					}
				}
			}));
		}

		/// <summary>
		/// 1200读数据。
		/// </summary>
		public static async Task S7Read<T>(PlcCpuType type, string ip, short rack, short slot, DataType dataType, int db, int startByteAdr, 
            VarType varType, int varCount, Action<T> callback, Action<string> error = null) {
			var exist = S7Nets.Where(x => x.IP == ip && x.Type == type && x.Rack == rack && x.Slot == slot).FirstOrDefault();
			if (exist == null)
				exist = CreateS7Net(type, ip, rack, slot);
            if (exist.Plc == null)
                return;
            if (!exist.Plc.IsConnected)
                return;
            await Task.Run(new System.Action(() => {
				lock (exist._Lock) {
					switch (type) {
						case PlcCpuType.S7200:
							break;
						case PlcCpuType.S7200Smart:
							break;
						case PlcCpuType.S71200:
						case PlcCpuType.S71500:
							try {
								// Reads varCount values of varType from db starting at
								// startByteAdr; for example db 1, startByteAdr 4, VarType.Int and
								// varCount 2 read bytes 4 through 7.
								var value = exist.Plc.Read(dataType, db, startByteAdr, varType, varCount);
								try {
									callback?.Invoke(Modules.Database.DDatabaseHelper.ToObject<T>(value));
								} catch (Exception ex) {
                                    Tools.trace("数据转换失败\r\n" + ex.Message + "\r\n" + ex.StackTrace, 0);
                                    error?.Invoke("数据转换失败");
								}
							} catch (Exception ex) {
								error?.Invoke(ex.Message + "\r\n" + ex.StackTrace);
								return;
							}
							break;
						default:
							break;
					}
				}
			}));
		}

		/// <summary>
		/// 释放1200。
		/// </summary>
		public static void S7Release(PlcCpuType type, string ip, short rack, short slot) {
			// Release only looks up existing entries and never creates one; an entry with no Plc
			// is left as it is.
			var exist = S7Nets.Where(x => x.IP == ip && x.Type == type && x.Rack == rack && x.Slot == slot).FirstOrDefault();
			if (exist?.Plc == null)
				return;
			exist.Shutdown();
		}

	}
}
