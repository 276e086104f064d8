/*
 * Runs Modbus register reads and writes on connection entries cached by mode, IP, port and slave
 * ID, and reports each outcome through optional callbacks. Every method first finds or creates the
 * entry under ModbusCommusLock, then takes that entry's own lock: writes take the writer lock and
 * reads the reader lock, so reads on one connection may overlap while a write excludes all others.
 * The plain and TimeoutRetry methods return at once and release the lock in a continuation; the
 * TimeoutRetry ones call themselves again with a longer read timeout while the connection reports
 * disconnected. The two private Retry methods instead block the calling thread, reconnecting up to
 * five times with a two-second pause. Callback exceptions are caught and traced so a throwing
 * callback cannot skip the lock release that follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;
using BradeZo.PublicAPI;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// Held only for the find-or-create step and released before the per-connection lock is
        /// taken, so a slow Modbus call on one device does not hold up lookups for other devices.
        /// </summary>
        static object ModbusCommusLock= new();
        //超时重试  
        public static void WriteMultipleRegistersTimeoutRetry(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, ushort[] value
             , Action<string>? errorCallback = null, Action? writeCallback = null)
        {
            // Writes registers without blocking the caller. The continuation reports success
            // through writeCallback. A write that fails (WriteMultipleRegisters returns false) is
            // traced and reported to errorCallback.
            ModbusCommu? exist;
            lock(ModbusCommusLock)
            {
                // Every method matches on the same four fields with FirstOrDefault, so all of them
                // reach the same entry for a given device.
                exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
                if (exist == null)
                exist = CreateModbus(mode, ip, port, slaveID);
            }
            // Taken before the background write. It is released at the end of the continuation,
            // or before the retry call.
            exist.Lock.AcquireWriterLock(Timeout.Infinite);
            // Turning a false return into an exception sends a rejected write down the same
            // t.Exception path as a thrown one.
            Task.Run(() => {
                    if (!exist.ModBus.WriteMultipleRegisters(addr, value)) throw new Exception("Write failed");
            }).ContinueWith(t => {
                ModbusCommu? g;
                // The entry is looked up again instead of reusing exist, so an entry dropped from
                // ModbusCommus while the write was running ends the retry chain, and ConnectStatus
                // is read from the fresh entry.
                lock (ModbusCommusLock)
                    g = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
                // Retries only while the entry is still cached, the connection reports
                // disconnected, and ReadTimeout is below 10000. Each retry adds 1000 ms. Starting
                // from 1500 (the Transport default) that gives nine retries, the last raising it
                // to 10500. The raised timeout stays on the shared connection for later calls.
                // The lock is released first, because the retry takes it again.
                if (g!=null &&   exist.ModBus.Transport.ReadTimeout < 10000&&g.ModBus?.ConnectStatus == false)
                {
                    exist.ModBus.Transport.ReadTimeout += 1000;
                    exist.Lock.ReleaseWriterLock();
                    // The recursive call only queues a new attempt and returns, so retries chain
                    // through tasks and not the stack. The last attempt's callbacks report the
                    // outcome; this attempt's exception reaches neither callback.
                    WriteMultipleRegistersTimeoutRetry(mode, ip, port, slaveID, addr, value, errorCallback, writeCallback);
                        return;
                }
                // Reached when no retry applies: the entry is gone, the timeout has reached 10000,
                // or the connection still reports connected. A failed write is then traced on the
                // LogType.ZiDingYi channel.
                if (t.Exception != null)
                {
                    Tools.trace(t.Exception.Message, (int)LogType.ZiDingYi);
                    // The callback is wrapped so an exception from caller code is traced with its
                    // stack and cannot skip the release below.
                    try
                    {
                        errorCallback?.Invoke(t.Exception.Message);
                    }
                    catch (Exception ex)
                    {
                        Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                    }
                }
                else
                {
                    try
                    {
                        writeCallback?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                    }
                }
                // The lock is released only after the callback returns, so other calls on this
                // connection wait for the callback as well as the write.
                exist.Lock.ReleaseWriterLock();

            });
        }
        /// <summary>
        /// Blocks its caller until the write ends or retries run out. With retryCnt 5 there are at
        /// most six attempts, and the writer lock stays held through every attempt and every 2000
        /// ms pause: about ten seconds of pauses, plus the attempts, in the worst case.
        /// </summary>
        static void WriteMultipleRegistersRetry(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, ushort[] value, Action<string>? errorCallback = null, Action? writeCallback = null)
        {
            ModbusCommu? exist;
            int retryCnt = 5;
            lock(ModbusCommusLock)
            {
                exist = ModbusCommus.Where(x=>x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
                if (exist == null)
                exist = CreateModbus(mode, ip, port, slaveID);
            }
            exist.Lock.AcquireWriterLock(Timeout.Infinite);
            bool retry = false;
            try {
                do
                {
                    retry = false;
                    // Waited for, so while (retry) sees the flag the continuation sets and the lock
                    // is held until the write has finished.
                    Task.Run(() => {
                        if (!exist.ModBus.WriteMultipleRegisters(addr, value)) throw new Exception("Write failed");
                    }).ContinueWith(t => {
                        // Only ConnectStatus decides a retry, not t.Exception, so an exception
                        // while the connection still reports up is not retried. Example: five
                        // reconnects take retryCnt from 5 to 0, and the sixth attempt lands in the
                        // else branch and is reported.
                        if (exist?.ModBus?.ConnectStatus == false && retryCnt>0)
                        {
                            // Reconnect runs inside the continuation, and the wait gives the link
                            // 2000 ms before the loop starts the next attempt.
                            exist?.Reconnect();
                            Task.Delay(2000).Wait(2000);
                            retry = true;
                            retryCnt--;
                        }
                        else
                        {
                            // "Connection abort" is reported first, and the checks below run
                            // independently of it. So errorCallback can be called twice, or
                            // errorCallback and writeCallback can both be called if the last write
                            // did not throw.
                            if (exist?.ModBus?.ConnectStatus == false)
                            {
                                try
                                {
                                    errorCallback?.Invoke("Connection abort");
                                }
                                catch (Exception ex)
                                {
                                    Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                                }
                            }
                            if (t.Exception != null)
                            {
                                Tools.trace(t.Exception.Message, 0);
                                try
                                {
                                    errorCallback?.Invoke(t.Exception.Message);
                                }
                                catch (Exception ex)
                                {
                                    Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                                }
                            }
                            else
                            {
                                try
                                {
                                    writeCallback?.Invoke();
                                }
                                catch(Exception ex)
                                {
                                    Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                                }
                            }
                        }
                    }).Wait();
                }
                while (retry);
            }
            finally
            {
                // The finally releases the writer lock even if Wait throws, for example when
                // Reconnect raises inside the continuation.
                exist.Lock.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// Read counterpart of WriteMultipleRegistersRetry, with the same five-retry loop and 2000
        /// ms pause. It holds the reader lock, so other reads on the connection may run alongside
        /// while writes wait.
        /// </summary>
        static void ReadHoldingRegistersRetry(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, ushort regLen, Action<string>? errorCallback = null, Action<ushort[]>? readCallback = null)
        {
            ModbusCommu exist;
            lock (ModbusCommusLock)
            {
                exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
                if(exist==null)
                exist = CreateModbus(mode, ip, port, slaveID);
            }
            exist.Lock.AcquireReaderLock(Timeout.Infinite);
            int retryCnt = 5;
            bool retry = false;
            try
            {
                do
                {
                    retry = false;
                    // Waited for, as in the write version: the retry flag is read after the
                    // continuation sets it, and the reader lock is held until the read is done.
                    Task.Run(() => {
                        // The returned array becomes t.Result and is handed unchanged to
                        // readCallback.
                        return exist.ModBus.ReadHoldingRegisters(addr, regLen);
                    }).ContinueWith(t => {

                        if (exist.ModBus?.ConnectStatus == false && retryCnt > 0)
                        {
                            exist?.Reconnect();
                            Thread.Sleep(2000);
                            retry = true;
                            retryCnt--;
                        }
                        else
                        {
                            if (exist.ModBus?.ConnectStatus == false)
                            {
                                try
                                {
                                    errorCallback?.Invoke("Connection abort");
                                }
                                catch (Exception ex)
                                {
                                    Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                                }
                            }
                            if (t.Exception != null)
                            {
                                // A failed read is traced on the LogType.ZiDingYi channel, where
                                // the write version uses channel 0.
                                Tools.trace(t.Exception.Message, (int)LogType.ZiDingYi);
                                try
                                {
                                    errorCallback?.Invoke(t.Exception.Message);
                                }
                                catch (Exception ex)
                                {
                                    Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                                }
                            }
                            else
                            {
                                try
                                {
                                    readCallback?.Invoke(t.Result);
                                }
                                catch (Exception ex)
                                {
                                    Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                                }
                            }
                        }
                    }).Wait();
                }
                while (retry);
            }
            finally
            {
                exist.Lock.ReleaseReaderLock();
            }
        }
        /// <summary>
        /// Asynchronous read with the same timeout-growing retry rule as
        /// WriteMultipleRegistersTimeoutRetry. The result or error is reported by whichever attempt
        /// no longer qualifies for a retry.
        /// </summary>
        public static void ReadHoldingRegistersTimeoutRetry(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, ushort regLen, Action<string>? errorCallback = null, Action<ushort[]>? readCallback = null)
        {
            ModbusCommu? exist;
            lock (ModbusCommusLock)
            {
                exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
                if (exist == null)
                exist = CreateModbus(mode, ip, port, slaveID);
            }
            exist.Lock.AcquireReaderLock(Timeout.Infinite);
            Task.Run(() => {
                return exist.ModBus.ReadHoldingRegisters(addr, regLen);
            }).ContinueWith(t => {
                ModbusCommu? g;
                lock (ModbusCommusLock)
                    g = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();

                // Applies the same rule as the write path: the entry must still be cached, the
                // timeout below 10000, and the connection disconnected. Each retry adds 1000 ms,
                // and the lock is released before the retry takes it again.
                if (g != null && exist.ModBus.Transport.ReadTimeout < 10000&&g.ModBus?.ConnectStatus == false)
                {
                    exist.ModBus.Transport.ReadTimeout += 1000;
                    exist.Lock.ReleaseReaderLock();
                    ReadHoldingRegistersTimeoutRetry(mode, ip, port, slaveID, addr, regLen, errorCallback, readCallback);
                    return ;
                }
                // A failed read is reported to errorCallback only; this path writes no trace of
                // its own.
                if (t.Exception != null)
                {
                    try
                    {
                        errorCallback?.Invoke(t.Exception.Message);
                    }
                    catch (Exception ex)
                    {
                        Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                    }
                }
                else
                {
                    try
                    {
                        readCallback?.Invoke(t.Result);
                    }
                    catch (Exception ex)
                    {
                        Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                    }
                }
                // The reader lock is released after the callback, so a waiting writer starts only
                // once readCallback has returned.
                exist.Lock.ReleaseReaderLock();
            });
        }
        /// <summary>
        /// One read attempt with no retry and no timeout change. It returns before the read runs
        /// and reports only through the callbacks.
        /// </summary>
        public static void ReadHoldingRegisters(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, ushort regLen, Action<string>? errorCallback = null, Action<ushort[]>? readCallback = null)
        {
            ModbusCommu? exist;
            lock (ModbusCommusLock)
            {
                exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
                if (exist == null)
                exist = CreateModbus(mode, ip, port, slaveID);
            }
            exist.Lock.AcquireReaderLock(Timeout.Infinite);
            Task.Run(() => {
                return exist.ModBus.ReadHoldingRegisters(addr, regLen);
            }).ContinueWith(t => {
                if (t.Exception != null)
                {
                    try
                    {
                        errorCallback?.Invoke(t.Exception.Message);
                    }
                    catch (Exception ex)
                    {
                        Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                    }
                }
                else
                {
                    try
                    {
                        readCallback?.Invoke(t.Result);
                    }
                    catch (Exception ex)
                    {
                        Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                    }
                }
                exist.Lock.ReleaseReaderLock();
            });
        }
        /// <summary>
        /// A single attempt with no retry. A failed write is traced and reported to
        /// errorCallback.
        /// </summary>
        public static void WriteMultipleRegisters(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, ushort[] value
        , Action<string>? errorCallback = null, Action? writeCallback = null)
        {
            ModbusCommu? exist;
            lock (ModbusCommusLock)
            {
                exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
                if (exist == null)
                exist = CreateModbus(mode, ip, port, slaveID);
            }
            exist.Lock.AcquireWriterLock(Timeout.Infinite);
            Task.Run(() => {
                // As in the retry variants, a false return is raised as an exception so it reaches
                // t.Exception.
                if (!exist.ModBus.WriteMultipleRegisters(addr, value)) throw new Exception("Write failed");
            }).ContinueWith(t => {
                if (t.Exception != null)
                {
                    Tools.trace(t.Exception.Message, (int)LogType.ZiDingYi);
                    try
                    {
                        errorCallback?.Invoke(t.Exception.Message);
                    }
                    catch (Exception ex)
                    {
                        Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                    }
                }
                else
                {
                    try
                    {
                        writeCallback?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Tools.trace($"{ex.Message}\r\n{ex.StackTrace}", 0);
                    }
                }
                // Released after either callback, letting queued reads and writes on this
                // connection proceed.
                exist.Lock.ReleaseWriterLock();

            });
        }
    }
}

namespace BradeZo.Model
{
    /// <summary>
    /// The console channel (Tools.trace's watch index) of the failed Modbus requests above.
    /// </summary>
    file enum LogType
    {
        /// <summary>
        /// The enum is file-scoped, so this name is visible only here. Casts pass its value 1 to
        /// Tools.trace, while the other trace calls in the file pass 0 directly.
        /// </summary>
        ZiDingYi = 1
    }
}
