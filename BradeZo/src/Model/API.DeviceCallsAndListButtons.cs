/*
 * Runs Modbus reads and writes, S7 PLC reads and writes, and TCP client and server sends through
 * connection objects kept in shared static lists (ModbusCommus, S7Nets, TcpClientCommus,
 * TcpServerCommus), each found by its endpoint keys. Modbus and S7 calls create and register a
 * connection on first use, while the TCP sends only use entries already in their lists. Results
 * reach the caller through callbacks, not return values. Modbus and TCP calls invoke these
 * callbacks from task continuations, and S7 calls invoke them on the caller's thread while the
 * connection's lock is held. Each Modbus call repeats its operation after a reconnect and a two
 * second pause while the connection reports itself down, up to 30 times for a found entry or 5 for
 * a new one, and each write then reads the same addresses back to compare them. Two more methods
 * add or remove a tagged tool button wired to Btn_Click in the main window's IconButtonContainer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Data;
using System.Windows.Controls;
using System.Windows;
using Modbus.Device;
using Size = System.Drawing.Size;
using BradeZo.Modules.Database;
using BradeZo.PublicAPI;
using S7.Net;

namespace BradeZo.Model
{
    public static partial class API
    {
        #region Modbus

        /// <summary>
        /// Writes one holding register, then reads the same address back and compares it with
        /// value. Results arrive through the callbacks on task continuations. The method waits for
        /// the write and its reconnect retries, not for the read-back.
        /// </summary>
        public static void ModBusWrite_Holding(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, ushort value, Action writeCallback,
            Action<string> errorCallback, int timeoutMs = 2000)
        {
            // Connections are shared through ModbusCommus and matched on mode, IP, port and
            // slave ID together, so two slave IDs behind one IP get separate entries.
            var exist = ModbusCommus.FirstOrDefault(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID);
            // The found entry is reused; only when no entry exists is a new ModbusCommu created and
            // added to the global list.
            if (exist != null && exist.ModBus != null)
            {
                // A reused connection gets up to 30 reconnect attempts, and the new-connection
                // branch below gets 5. Each attempt blocks for a 2 second pause, so a device that
                // stays down holds the caller here for at least 60 seconds before "Connection
                // abort" is reported.
                var retryCnt = 30;
                // Both retry and retryCnt are captured by the continuation's closure. The
                // continuation changes them, and after Wait() returns the loop reads those
                // changes.
                var retry = false;
                // Each pass sends one new write. The loop ends on the first pass whose
                // continuation leaves retry false, whether the read-back then succeeds or not.
                do
                {
                    // Waited for, so the check below sees the retry the continuation sets. Task.Run
                    // keeps the write's awaits off the caller's context; the callbacks the
                    // continuation calls run while the caller waits.
                    Task.Run(() => exist.ModBus
                        .WriteSingleRegisterAsync(addr, value))
                        .ContinueWith(t =>
                        {
                            // ConnectStatus is read here, after the write task has finished.
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                // Task.Delay(2000).Wait(2000) blocks the continuation's thread for
                                // two seconds after Reconnect, before the loop sends the write
                                // again. The outer Wait() covers this continuation, so the caller
                                // is blocked for the same two seconds.
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                // Counts down to zero. Starting at 30, passes 1 to 30 reconnect
                                // and retry, and the 31st pass that finds the connection still
                                // down falls into the else branch and reports the abort.
                                retryCnt--;
                            }
                            else
                            {
                                // This branch runs when the write left the connection up or when
                                // the retries are used up. Only the second case reports the abort,
                                // and in both cases the read-back below is still sent.
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        // errorCallback is caller code. The try keeps an exception
                                        // it throws from faulting this continuation, which would
                                        // otherwise surface through the outer Wait() as an
                                        // AggregateException.
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // 读取
                                exist.ModBus
                                    .ReadHoldingRegistersAsync(addr, 1)
                                    .ContinueWith(readTask =>
                                    {
                                        // Here t is the write task, not readTask. A faulted write
                                        // is traced with its message and neither callback runs,
                                        // even when the read-back itself succeeded.
                                        if (t.Exception != null)
                                        {
                                            Tools.trace(t.Exception.Message);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // A null result, an empty array or a different value
                                                // all report "Write failed". If the read task
                                                // faulted, readTask.Result throws an AggregateException,
                                                // which the catch below traces without calling
                                                // either callback.
                                                if (readTask.Result != null && readTask.Result.Length > 0 && readTask.Result[0] == value)
                                                {
                                                    // This runs on the read task's continuation, which
                                                    // nothing waits for, so it may run after
                                                    // ModBusWrite_Holding has already returned to its
                                                    // caller.
                                                    writeCallback?.Invoke();
                                                }
                                                else
                                                {
                                                    // An example mismatch: writing 500 and reading 499
                                                    // back from addr reports "Write failed", just as an
                                                    // empty or null read result does.
                                                    errorCallback?.Invoke("Write failed");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // Catches exceptions that readTask.Result throws on
                                                // a faulted read and exceptions thrown by either
                                                // callback. Nothing is rethrown, so Tools.trace
                                                // output is the only record of these failures.
                                                Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                            }
                                        }
                                    });
                            }
                        }).Wait();
                    // A true value means the continuation reconnected. Clearing it before the next
                    // pass lets that pass's continuation decide again.
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        // Leaves the loop after the first pass that asked for no retry. The
                        // read-back continuation may still be pending at this point.
                        break;
                    }
                } while (true);
            }
            else
            {
                // The new entry stays in ModbusCommus after this call, where later calls
                // with the same four keys can find it.
                var newCommu = new ModbusCommu(ip, port, mode, slaveID);
                // This else branch also runs when a matching entry exists but its ModBus is null.
                // In that case a second entry with the same four keys is added.
                ModbusCommus.Add(newCommu);
                // Reassigning exist lets the continuation code below, which captures exist, use
                // the new connection.
                exist = newCommu;

                // A new connection gets five reconnect attempts, each with a 2 second pause, so
                // "Connection abort" comes after about 10 seconds if the device never answers.
                var retryCnt = 5;
                var retry = false;
                do
                {
                    // This is the same write, disconnect test and read-back as the branch above.
                    // Only the retry budget differs.
                    Task.Run(() => exist.ModBus
                        .WriteSingleRegisterAsync(addr, value))
                        .ContinueWith(t =>
                        {
                            // The ConnectStatus of the newly created connection decides whether to
                            // reconnect. A connection that never came up uses all five retries
                            // here.
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                // Example: retryCnt goes 5, 4, 3, 2, 1, 0, and the sixth pass that
                                // finds the connection still down falls through to the abort
                                // report.
                                retryCnt--;
                            }
                            else
                            {
                                // After the five retries are spent, the abort is reported and the
                                // read-back below is still sent on this connection.
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // 读取
                                exist.ModBus
                                    .ReadHoldingRegistersAsync(addr, 1)
                                    .ContinueWith(readTask =>
                                    {
                                        // Again t is the write task. When the write faulted, the
                                        // read result is not examined at all.
                                        if (t.Exception != null)
                                        {
                                            Tools.trace(t.Exception.Message);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // Same comparison as above. A faulted read throws
                                                // from readTask.Result into the catch below.
                                                if (readTask.Result != null && readTask.Result.Length > 0 && readTask.Result[0] == value)
                                                {
                                                    // Success is reported only when the register read
                                                    // back at addr equals value exactly.
                                                    writeCallback?.Invoke();
                                                }
                                                else
                                                {
                                                    errorCallback?.Invoke("Write failed");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                            }
                                        }
                                    });
                            }
                        }).Wait();
                    // The loop runs again only after a reconnect. Any other outcome ends the
                    // method.
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);
            }

        }

        /// <summary>
        /// Writes one coil with the same lookup, retry loop and read-back as ModBusWrite_Holding.
        /// The read-back reads one coil at addr and compares its bool with value. The caller waits
        /// only for the write and any reconnect pauses, and the result callbacks arrive later from
        /// the read continuation.
        /// </summary>
        public static void ModBusWrite_Coil(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, bool value, Action writeCallback,
            Action<string> errorCallback, int timeoutMs = 2000)
        {
            // The lookup keys are the same as for the register methods, so coils and registers on
            // one device share a connection entry.
            var exist = ModbusCommus.FirstOrDefault(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID);
            // Same rule as the register write: a found entry is reused, otherwise a new one is added.
            if (exist != null && exist.ModBus != null)
            {
                // This is the retry budget for a reused connection. Each retry costs a Reconnect
                // plus a 2 second blocking pause.
                var retryCnt = 30;
                var retry = false;
                do
                {
                    // Task.Run unwraps the Task returned by WriteSingleCoilAsync, so ContinueWith
                    // fires when the coil write completes, not when it starts.
                    Task.Run(() => exist.ModBus
                        .WriteSingleCoilAsync(addr, value))
                        .ContinueWith(t =>
                        {
                            // The test is ConnectStatus, not t.Exception. A write that faults
                            // while the link is down therefore also comes here, and its fault is
                            // dropped while the write is repeated.
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                // Once retries run out, this reports the abort. The ReadCoilsAsync
                                // below still follows on the same connection.
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // 读取
                                exist.ModBus
                                    .ReadCoilsAsync(addr, 1)
                                    .ContinueWith(readTask =>
                                    {
                                        // A faulted coil write is only traced, and neither
                                        // callback fires for it.
                                        if (t.Exception != null)
                                        {
                                            Tools.trace(t.Exception.Message);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // The first returned coil must equal value. A
                                                // faulted read throws from readTask.Result and lands in
                                                // the catch.
                                                if (readTask.Result != null && readTask.Result.Length > 0 && readTask.Result[0] == value)
                                                {
                                                    // Reached only when the first coil read back has the
                                                    // same bool as value.
                                                    writeCallback?.Invoke();
                                                }
                                                else
                                                {
                                                    // Reading true back after writing false, or false
                                                    // after writing true, comes here with "Write
                                                    // failed".
                                                    errorCallback?.Invoke("Write failed");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                            }
                                        }
                                    });
                            }
                        }).Wait();
                    // Loops again only when the continuation reconnected. Otherwise the method
                    // returns and the read-back continues on its own.
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);
            }
            else
            {
                // Created on the first use of this mode, IP, port and slave ID combination, or
                // when the found entry had no ModBus.
                var newCommu = new ModbusCommu(ip, port, mode, slaveID);
                ModbusCommus.Add(newCommu);
                exist = newCommu;

                // Five reconnect attempts for a new connection, the same as the new-connection
                // branch of the register write.
                var retryCnt = 5;
                var retry = false;
                do
                {
                    Task.Run(() => exist.ModBus
                        .WriteSingleCoilAsync(addr, value))
                        .ContinueWith(t =>
                        {
                            // If the new connection reports itself down after the first write, the
                            // reconnect path starts at once and uses the shorter budget.
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // 读取
                                exist.ModBus
                                    .ReadCoilsAsync(addr, 1)
                                    .ContinueWith(readTask =>
                                    {
                                        // t still refers to the coil write here, so a write fault
                                        // stops the check no matter what the read returned.
                                        if (t.Exception != null)
                                        {
                                            Tools.trace(t.Exception.Message);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // Only the first coil returned is compared. A null
                                                // or empty result counts as a mismatch.
                                                if (readTask.Result != null && readTask.Result.Length > 0 && readTask.Result[0] == value)
                                                {
                                                    writeCallback?.Invoke();
                                                }
                                                else
                                                {
                                                    errorCallback?.Invoke("Write failed");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                            }
                                        }
                                    });
                            }
                        }).Wait();
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);

            }

        }

        /// <summary>
        /// Writes a block of consecutive holding registers from addr in one request, then reads
        /// value.Length registers back from the same address and compares them index by index. The
        /// lookup, retry budgets and reconnect pauses follow ModBusWrite_Holding.
        /// </summary>
        public static void ModBusWrite_HoldingMulti(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, ushort[] value, Action writeCallback,
            Action<string> errorCallback, int timeoutMs = 2000)
        {
            var exist = ModbusCommus.FirstOrDefault(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID);
            // A found entry is reused. Otherwise a new entry is added to the global list.
            if (exist != null && exist.ModBus != null)
            {
                // The same 30-attempt budget as the single register write. The whole block is one
                // unit for the retry logic.
                var retryCnt = 30;
                var retry = false;
                do
                {
                    // The whole array goes out in one WriteMultipleRegistersAsync request, and a
                    // retry resends the entire block, not single registers.
                    Task.Run(() => exist.ModBus
                        .WriteMultipleRegistersAsync(addr, value))
                        .ContinueWith(t =>
                        {
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // 读取
                                var cnt = value.Length;
                                // The read count is value.Length cast to ushort. Example: value
                                // {10, 20, 30} at addr 100 reads registers 100 to 102 back.
                                exist.ModBus
                                    .ReadHoldingRegistersAsync(addr, (ushort)cnt)
                                    .ContinueWith(readTask =>
                                    {
                                        // A faulted block write is traced and the compare below is
                                        // skipped, so no callback reports it.
                                        if (t.Exception != null)
                                        {
                                            Tools.trace(t.Exception.Message);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // flag starts true, so an empty value array skips
                                                // the loop and reports success without comparing
                                                // anything.
                                                bool flag = true;
                                                // Stops at the first difference. Example: {10, 20,
                                                // 30} written and {10, 20, 31} read back: indexes 0
                                                // and 1 match, index 2 differs, so flag becomes
                                                // false and "Write failed" is reported.
                                                for (int i = 0; i < cnt; i++)
                                                {
                                                    // A null result counts as a failed write. A faulted
                                                    // read instead throws from readTask.Result into the catch
                                                    // below.
                                                    if (readTask?.Result == null)
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                    // A result shorter than cnt makes this indexer throw
                                                    // IndexOutOfRangeException. The catch below traces
                                                    // it and calls neither callback.
                                                    if (readTask.Result[i] != value[i])
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                                if (flag)
                                                {
                                                    // Every one of the cnt registers matched, so the
                                                    // whole block counts as written.
                                                    writeCallback?.Invoke();
                                                }
                                                else
                                                {
                                                    errorCallback?.Invoke("Write failed");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                // Covers a faulted read, an index past the end of
                                                // the result, and exceptions thrown by either
                                                // callback.
                                                Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                            }
                                        }
                                    });
                            }
                        }).Wait();
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);
            }
            else
            {
                // The new entry stays in ModbusCommus for later calls.
                var newCommu = new ModbusCommu(ip, port, mode, slaveID);
                // The entry is added before the first write, so it stays in the list even if every
                // retry fails.
                ModbusCommus.Add(newCommu);
                exist = newCommu;

                // Five attempts for the new connection, as in the other new-connection branches.
                var retryCnt = 5;
                var retry = false;
                do
                {
                    // The same block write as above, now on the new connection.
                    Task.Run(() => exist.ModBus
                        .WriteMultipleRegistersAsync(addr, value))
                        .ContinueWith(t =>
                        {
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // 读取
                                var cnt = value.Length;
                                // The read-back count is value.Length, the same length that was
                                // just written.
                                exist.ModBus
                                    .ReadHoldingRegistersAsync(addr, (ushort)cnt)
                                    .ContinueWith(readTask =>
                                    {
                                        if (t.Exception != null)
                                        {
                                            Tools.trace(t.Exception.Message);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                bool flag = true;
                                                for (int i = 0; i < cnt; i++)
                                                {
                                                    // Inside ContinueWith the read task has already
                                                    // completed, so readTask.Result returns at once or
                                                    // throws for a faulted read. The null test repeats
                                                    // on every pass, but only the first pass can hit it.
                                                    if (readTask?.Result == null)
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                    // Each register read back must equal the one written
                                                    // at the same index.
                                                    if (readTask.Result[i] != value[i])
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                                if (flag)
                                                {
                                                    writeCallback?.Invoke();
                                                }
                                                else
                                                {
                                                    errorCallback?.Invoke("Write failed");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                            }
                                        }
                                    });
                            }
                        }).Wait();
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);

            }

        }
        
        /// <summary>
        /// Writes consecutive coils from addr using the bool array, then reads value.Length coils
        /// back and compares each one. Lookup, retries and callback handling match the other write
        /// methods.
        /// </summary>
        public static void ModBusWrite_CoilMulti(ModBusModeEnum mode, string ip, int port, byte slaveID, ushort addr, bool[] value, Action writeCallback,
            Action<string> errorCallback, int timeoutMs = 2000)
        {
            // Coil writes share the same connection entries as every other Modbus call with these
            // keys.
            var exist = ModbusCommus.FirstOrDefault(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID);
            // A found entry is reused. Otherwise a new entry is added.
            if (exist != null && exist.ModBus != null)
            {
                var retryCnt = 30;
                var retry = false;
                do
                {
                    // One WriteMultipleCoilsAsync request carries the whole array, and a retry
                    // resends all of it.
                    Task.Run(() => exist.ModBus
                        .WriteMultipleCoilsAsync(addr, value))
                        .ContinueWith(t =>
                        {
                            // The write's outcome is judged only by whether the link is still up
                            // afterwards. Its data is checked later by the read-back.
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // 读取
                                var cnt = value.Length;
                                // Example: value {true, false, true} at addr 8 reads coils 8 to 10
                                // and expects the same three flags in order.
                                exist.ModBus
                                    .ReadCoilsAsync(addr, (ushort)cnt)
                                    .ContinueWith(readTask =>
                                    {
                                        if (t.Exception != null)
                                        {
                                            Tools.trace(t.Exception.Message);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // With an empty array this stays true and success is
                                                // reported without a read comparison.
                                                bool flag = true;
                                                for (int i = 0; i < cnt; i++)
                                                {
                                                    if (readTask?.Result == null)
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                    // Compares coil i with value[i]. Only the first cnt
                                                    // entries of the returned array are checked, so
                                                    // extra entries after them do not matter.
                                                    if (readTask.Result[i] != value[i])
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                                if (flag)
                                                {
                                                    writeCallback?.Invoke();
                                                }
                                                else
                                                {
                                                    // A single differing coil is enough to report the
                                                    // whole block as failed.
                                                    errorCallback?.Invoke("Write failed");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                            }
                                        }
                                    });
                            }
                        }).Wait();
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);
            }
            else
            {
                // Created when no entry matched or the matched entry had no ModBus. It is kept in
                // ModbusCommus afterwards.
                var newCommu = new ModbusCommu(ip, port, mode, slaveID);
                ModbusCommus.Add(newCommu);
                exist = newCommu;

                var retryCnt = 5;
                var retry = false;
                do
                {
                    Task.Run(() => exist.ModBus
                        .WriteMultipleCoilsAsync(addr, value))
                        .ContinueWith(t =>
                        {
                            // A new connection that is down after the write uses up to five
                            // reconnects before reporting.
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // 读取
                                var cnt = value.Length;
                                // Reads back exactly as many coils as were written, starting at
                                // addr.
                                exist.ModBus
                                    .ReadCoilsAsync(addr, (ushort)cnt)
                                    .ContinueWith(readTask =>
                                    {
                                        if (t.Exception != null)
                                        {
                                            Tools.trace(t.Exception.Message);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                bool flag = true;
                                                for (int i = 0; i < cnt; i++)
                                                {
                                                    if (readTask?.Result == null)
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                    // A shorter result throws here and is traced by the
                                                    // catch, and neither callback runs.
                                                    if (readTask.Result[i] != value[i])
                                                    {
                                                        flag = false;
                                                        break;
                                                    }
                                                }
                                                if (flag)
                                                {
                                                    writeCallback?.Invoke();
                                                }
                                                else
                                                {
                                                    errorCallback?.Invoke("Write failed");
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                            }
                                        }
                                    });
                            }
                        }).Wait();
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);

            }

        }

        /// <summary>
        /// Reads one holding register at addr and passes the returned array to readCallback, using
        /// the same lookup and reconnect loop as the writes. Here the callbacks run inside the
        /// waited continuation, so they have finished by the time the method returns.
        /// </summary>
        public static void ModBusRead_Holding(ModBusModeEnum mode, string ip, int port,
            byte slaveID, ushort addr, ushort value,
            Action<ushort[]> readCallback, Action<string> errorCallback, int timeoutMs = 2000)
        {

            var exist = ModbusCommus.FirstOrDefault(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID);
            // As with the writes, a found entry is reused.
            if (exist != null && exist.ModBus != null)
            {
                // Reads use the same 30-attempt budget for a reused connection as writes do.
                var retryCnt = 30;
                var retry = false;
                do
                {
                    // 读取
                    Task.Run(() => exist.ModBus
                        .ReadHoldingRegistersAsync(addr, 1))
                        .ContinueWith(t =>
                        {
                            // A read that finishes while the connection is down is thrown away and
                            // repeated after Reconnect, so readCallback never sees data from such
                            // a pass.
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                // With the retries spent, "Connection abort" is reported, and the
                                // t.Exception check below can then report a second error for the
                                // same failed read.
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // A faulted read is traced and reported to errorCallback.
                                if (t.Exception != null)
                                {
                                    Tools.trace(t.Exception.Message);
                                    try
                                    {
                                        // errorCallback receives the Message of the
                                        // AggregateException that wraps the read failure.
                                        errorCallback?.Invoke(t.Exception.Message);
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Passes on the array returned for a count of 1 unchanged,
                                        // and the caller indexes it itself.
                                        readCallback?.Invoke(t.Result);
                                    }
                                    catch (Exception e)
                                    {
                                        // An exception thrown inside readCallback is traced and
                                        // not reported to errorCallback.
                                        Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                    }
                                }
                            }
                        }).Wait();
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        // Leaves the loop after the first pass that delivered a value or an error.
                        break;
                    }
                } while (true);
            }
            else
            {
                // The new entry stays in ModbusCommus for later calls.
                var newCommu = new ModbusCommu(ip, port, mode, slaveID);
                ModbusCommus.Add(newCommu);
                exist = newCommu;

                // A new connection gets five read attempts with reconnects between them.
                var retryCnt = 5;
                var retry = false;
                do
                {
                    // 读取
                    Task.Run(() => exist.ModBus
                        .ReadHoldingRegistersAsync(addr, 1))
                        .ContinueWith(t =>
                        {
                            // The same disconnect test as the reused-connection branch, applied to
                            // the new entry.
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // A faulted read is traced and reported, as in the branch above.
                                if (t.Exception != null)
                                {
                                    Tools.trace(t.Exception.Message);
                                    try
                                    {
                                        errorCallback?.Invoke(t.Exception.Message);
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Runs inside the waited continuation, so the value is
                                        // delivered before ModBusRead_Holding returns.
                                        readCallback?.Invoke(t.Result);
                                    }
                                    catch (Exception e)
                                    {
                                        Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                    }
                                }
                            }
                        }).Wait();
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);
            }

        }

        /// <summary>
        /// Reads one coil at addr and passes the bool array to readCallback. Its structure, retry
        /// budgets and error reporting match ModBusRead_Holding.
        /// </summary>
        public static void ModBusRead_Coil(ModBusModeEnum mode, string ip, int port,
            byte slaveID, ushort addr, bool value,
            Action<bool[]> readCallback, Action<string> errorCallback, int timeoutMs = 2000)
        {
            var exist = ModbusCommus.FirstOrDefault(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID);
            // A found entry is reused. Otherwise a new entry is added.
            if (exist != null && exist.ModBus != null)
            {
                // Up to 30 reconnect attempts on a found connection, each followed by a 2 second
                // pause.
                var retryCnt = 30;
                var retry = false;
                do
                {
                    // 读取
                    Task.Run(() => exist.ModBus
                        .ReadCoilsAsync(addr, 1))
                        .ContinueWith(t =>
                        {
                            // A coil read on a link that dropped is repeated, not reported, while
                            // retries remain.
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // A faulted read is traced and reported to errorCallback.
                                if (t.Exception != null)
                                {
                                    Tools.trace(t.Exception.Message);
                                    try
                                    {
                                        // A faulted coil read with retries left over is reported
                                        // here even though the connection stayed up.
                                        errorCallback?.Invoke(t.Exception.Message);
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Delivered inside the waited continuation, before
                                        // ModBusRead_Coil returns.
                                        readCallback?.Invoke(t.Result);
                                    }
                                    catch (Exception e)
                                    {
                                        Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                    }
                                }
                            }
                        }).Wait();
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);

            }
            else
            {
                var newCommu = new ModbusCommu(ip, port, mode, slaveID);
                ModbusCommus.Add(newCommu);
                exist = newCommu;

                // Five attempts for a newly created entry.
                var retryCnt = 5;
                var retry = false;
                do
                {
                    // 读取
                    Task.Run(() => exist.ModBus
                        .ReadCoilsAsync(addr, 1))
                        .ContinueWith(t =>
                        {
                            if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus && retryCnt > 0)
                            {
                                // 更新连接
                                exist?.Reconnect();
                                Task.Delay(2000).Wait(2000);
                                // 重新执行
                                retry = true;
                                retryCnt--;
                            }
                            else
                            {
                                if (exist != null && exist.ModBus != null && !exist.ModBus.ConnectStatus)
                                {
                                    try
                                    {
                                        errorCallback?.Invoke("Connection abort");
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }

                                // A faulted read is traced and reported to errorCallback.
                                if (t.Exception != null)
                                {
                                    Tools.trace(t.Exception.Message);
                                    try
                                    {
                                        errorCallback?.Invoke(t.Exception.Message);
                                    }
                                    catch (Exception ec)
                                    {
                                        Tools.trace(ec.Message + "\r\n" + ec.StackTrace, 0);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // The returned bool array goes unchanged to readCallback,
                                        // which reads the coil state from it.
                                        readCallback?.Invoke(t.Result);
                                    }
                                    catch (Exception e)
                                    {
                                        Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                                    }
                                }
                            }
                        }).Wait();
                    if (retry)
                    {
                        retry = false;
                    }
                    else
                    {
                        break;
                    }
                } while (true);
            }

        }

        #endregion

        #region S7消息

        /// <summary>
        /// Writes value to the PLC area given by dataType, db and startByteAdr through a shared
        /// S7Net entry keyed by IP, CPU type, rack and slot, creating and listing one on first use.
        /// The write and the callback run on the caller's thread under the entry's _Lock, so calls
        /// that reach one entry run one at a time.
        /// </summary>
        public static void S7_Write<T>(string ip, PlcCpuType type, short rack, short slot, DataType dataType,
            int db, int startByteAdr, T value, Action<string> callback = null)
        {
            // Entries differ when any of the four keys differ, so the same IP with another rack or
            // slot gets its own S7Net.
            var exist = S7Nets.FirstOrDefault(x => x.IP == ip && x.Type == type && x.Rack == rack && x.Slot == slot);
            if (exist == null)
            {
                // Created and added before any write, so the entry stays in S7Nets even if this
                // write fails.
                exist = new S7Net(type, ip, rack, slot);
                S7Nets.Add(exist);
            }
            // The lock is held while callback runs. Monitor locks are reentrant, so a callback on
            // this thread can call S7_Write or S7_Read for the same PLC again, while other threads
            // wait.
            lock (exist._Lock)
            {
                try
                {
                    // An exception from Plc.Write is turned into a callback message in the catch
                    // below instead of reaching the caller.
                    exist.Plc.Write(dataType, db, startByteAdr, value);
                    // callback is the only report of the outcome: it gets an empty string here and
                    // the exception text in the catch.
                    callback?.Invoke("");
                }
                catch (Exception ec)
                {
                    // An exception thrown by callback in the try above is also caught here, so
                    // callback can be invoked a second time with that exception's text.
                    callback?.Invoke(ec.Message + "\r\n" + ec.StackTrace);
                }
            }
        }
        /// <summary>
        /// Reads varCount values of varType from the PLC area and converts the object Plc.Read
        /// returns to T with ToObject before passing it to callback. Read failures and conversion
        /// failures reach error with different messages. Lookup, creation and locking follow
        /// S7_Write.
        /// </summary>
        public static void S7_Read<T>(string ip, PlcCpuType type, short rack, short slot,
            DataType dataType, int db, int startByteAdr, VarType varType, int varCount,
            Action<T> callback, Action<string> error
            )
        {
            // The same four keys as S7_Write, so reads and writes to one PLC share an entry and
            // its lock.
            var exist = S7Nets.FirstOrDefault(x => x.IP == ip && x.Type == type && x.Rack == rack && x.Slot == slot);
            if (exist == null)
            {
                exist = new S7Net(type, ip, rack, slot);
                S7Nets.Add(exist);
            }
            // Holding the lock keeps another read or write on this entry from running between the
            // PLC read and the callback.
            lock (exist._Lock)
            {
                try
                {
                    // o is the raw result of Plc.Read. T must be a type that ToObject can produce
                    // from it.
                    var o = exist.Plc.Read(dataType, db, startByteAdr, varType, varCount);
                    try
                    {
                        // This try covers both the conversion and callback, so an exception thrown
                        // by callback itself is also reported with the fixed conversion message.
                        callback?.Invoke(o.ToObject<T>());
                    }
                    catch (Exception ec)
                    {
                        Tools.trace("数据转换失败" + "\r\n" + ec.Message + "\r\n" + ec.StackTrace);
                        error?.Invoke("数据转换失败");
                    }

                }
                catch (Exception ec)
                {
                    // Reached when Plc.Read throws. error gets the message and stack trace, and
                    // callback is not called.
                    error?.Invoke(ec.Message + "\r\n" + ec.StackTrace);
                    return;
                }
            }
        }

        #endregion

        #region 图片插图列表2
        /// <summary>
        /// 显示公用列表，指定空间和按钮的名字，在地图编辑器显示工具图标，
        /// 点击按钮后添加用户控件到显示界面容器里
        /// </summary>
        /// <param name="listName"></param>
        /// <param name="show"></param>
        public static void ShowListModifyIconBtnEvent_MapSeditor(string listName, bool show)
        {
            // A button is created only when ShowListInfos has no entry named listName.
            // Hiding removes the button only when such an entry exists, and this method never
            // changes ShowListInfos itself. Buttons are found by Tag, which holds listName.
            if (show)
            {
                // 查找是否已经创建按钮
                if (!ShowListInfos.WhereAny(x => x.Name == listName))
                {
                    // 创建按钮
                    var btnTakeScreen = new UControl.FButton
                    {
                        Style = Application.Current.FindResource("小工具栏按钮") as Style,
                        FIcon3 = "\ue6d2",
                        FIcon = "",
                        BorderThickness = new Thickness(0, 0, 0, 0),
                        Background = System.Windows.Media.Brushes.Transparent,
                        ToolTip = "打开" + listName + "列表",
                        FIcon2Size = 8,
                        FIconMargin = new Thickness(3, 0, 0, 0),
                        FIcon3Margin = new Thickness(3, 0, 0, 0),
                        FIcon3Size = 13
                    };
                    // SetResourceReference ties Foreground to the named resource dynamically, so a
                    // later change to that resource updates the button. FindResource for Style
                    // above resolves only once and throws if its key is missing.
                    btnTakeScreen.SetResourceReference(Control.ForegroundProperty, "地图编辑器绘图工具栏前景色");
                    // Width and Height take the same size resource, so the button stays square
                    // when that resource changes.
                    btnTakeScreen.SetResourceReference(FrameworkElement.WidthProperty, "地图编辑器图标尺寸");
                    btnTakeScreen.SetResourceReference(FrameworkElement.HeightProperty, "地图编辑器图标尺寸");
                    // Btn_Click is a shared handler, and the hide branch detaches it with -=
                    // before removing the button.
                    btnTakeScreen.Click += Btn_Click;
                    // Tag carries listName. The hide branch finds the button by Tag.
                    btnTakeScreen.Tag = listName;
                    // The button is appended to the end of IconButtonContainer's children, after
                    // any tool buttons already there.
                    Global.MainWin.IconButtonContainer.Children.Add(btnTakeScreen);
                }
            }
            else
            {
                // 查找是否已经创建按钮
                var exist = ShowListInfos.Where(x => x.Name == listName).FirstOrDefault();
                // When ShowListInfos has no entry for listName, nothing is removed, even if a
                // tagged button is in the container.
                if (exist != null)
                {
                    // 删掉按钮
                    var button = Global.MainWin.IconButtonContainer.Children.OfType<UControl.FButton>().Where(x => (x.Tag as string) == listName).FirstOrDefault();
                    // Only the first FButton whose Tag string equals listName is removed. A Tag
                    // that is not a string becomes null in the comparison.
                    if (button != null)
                    {
                        button.Click -= Btn_Click;
                        // Removing the button from Children takes it off the toolbar.
                        // ShowListInfos is left as it was.
                        Global.MainWin.IconButtonContainer.Children.Remove(button);
                    }
                }
            }
        }

        /// <summary>
        /// 显示公用列表，指定空间和按钮的名字，在地图编辑器显示工具图标，
        /// 点击按钮后添加用户控件到显示界面容器里
        /// </summary>
        /// <param name="listName"></param>
        /// <param name="show"></param>
        public static void ShowListModifyIconBtnEvent_SCADA(string listName, bool show)
        {
            // Same logic and resource keys as ShowListModifyIconBtnEvent_MapSeditor, including the
            // map editor's foreground and size resources. Both use the same IconButtonContainer
            // and match buttons on Tag, so either method can remove a button the other added.
            if (show)
            {
                // 查找是否已经创建按钮
                if (!ShowListInfos.WhereAny(x => x.Name == listName))
                {
                    // 创建按钮
                    var btnTakeScreen = new UControl.FButton
                    {
                        Style = Application.Current.FindResource("小工具栏按钮") as Style,
                        FIcon3 = "\ue6d2",
                        FIcon = "",
                        BorderThickness = new Thickness(0, 0, 0, 0),
                        Background = System.Windows.Media.Brushes.Transparent,
                        ToolTip = "打开" + listName + "列表",
                        FIcon2Size = 8,
                        FIconMargin = new Thickness(3, 0, 0, 0),
                        FIcon3Margin = new Thickness(3, 0, 0, 0),
                        FIcon3Size = 13
                    };
                    btnTakeScreen.SetResourceReference(Control.ForegroundProperty, "地图编辑器绘图工具栏前景色");
                    btnTakeScreen.SetResourceReference(FrameworkElement.WidthProperty, "地图编辑器图标尺寸");
                    btnTakeScreen.SetResourceReference(FrameworkElement.HeightProperty, "地图编辑器图标尺寸");

                    // The same shared handler, so Btn_Click sees a button from either method the
                    // same way.
                    btnTakeScreen.Click += Btn_Click;
                    // Tag must hold listName for the hide branch of either method to find this
                    // button again.
                    btnTakeScreen.Tag = listName;
                    Global.MainWin.IconButtonContainer.Children.Add(btnTakeScreen);
                }
            }
            else
            {
                // 查找是否已经创建按钮
                var exist = ShowListInfos.Where(x => x.Name == listName).FirstOrDefault();
                if (exist != null)
                {
                    // 删掉按钮
                    var button = Global.MainWin.IconButtonContainer.Children.OfType<UControl.FButton>().Where(x => (x.Tag as string) == listName).FirstOrDefault();
                    if (button != null)
                    {
                        // Detached before removal, as in the map editor method.
                        button.Click -= Btn_Click;
                        Global.MainWin.IconButtonContainer.Children.Remove(button);
                    }
                }
            }
        }

        #endregion

        #region TCP Client通讯
        /// <summary>
        /// Looks up a TCP client connection by IP, port and bindingIP and, when one exists, starts
        /// SendAsync(default) without waiting for it. With no match the method returns and neither
        /// callback is called.
        /// </summary>
        public static void TcpClient_Send(string ip, int port, string bindingIP,
            Action sendCallback, Action<string> errorCallback)
        {
            // Unlike the Modbus and S7 methods, no connection is created here, so an entry must
            // already be in TcpClientCommus.
            var exist = TcpClientCommus.FirstOrDefault(x => x.IP == ip
                && x.Port == port && x.BindingIP == bindingIP);
            if (exist != null)
            {
                // The send task is neither awaited nor returned, so the caller cannot wait on it.
                // Results arrive only through the continuation.
                var t = exist.SendAsync(default);
                t.ContinueWith(t =>
                {
                    try
                    {
                        // A true result invokes sendCallback and false reports "Send failed". A
                        // faulted send makes t.Result throw, and that exception is only traced.
                        if (t.Result)
                        {
                            sendCallback?.Invoke();
                        }
                        else
                        {
                            errorCallback?.Invoke("Send failed");
                        }
                    }
                    catch (Exception e)
                    {
                        Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                    }

                });
            }
        }

        /// <summary>
        /// Passes data and length to a matching client connection's SendAsync. As async void it
        /// returns to its caller at the first await, and callers can neither await it nor observe
        /// its exceptions.
        /// </summary>
        public static async void TcpClient_Send(string ip, int port, string bindingIP, byte[] data, int length,
            Action sendCallback, Action<string> errorCallback)
        {
            var exist = TcpClientCommus.FirstOrDefault(x => x.IP == ip
                && x.Port == port && x.BindingIP == bindingIP);
            if (exist != null)
            {
                try
                {
                    // Awaiting the ContinueWith task means the method resumes only after the
                    // callbacks have run. The continuation catches everything, so this await
                    // itself completes normally.
                    await exist.SendAsync(data, length, default).ContinueWith(t =>
                    {
                        try
                        {
                            if (t.Result)
                            {
                                sendCallback?.Invoke();
                            }
                            else
                            {
                                errorCallback?.Invoke("Send failed");
                            }
                        }
                        catch (Exception e)
                        {
                            Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                        }
                    });
                }
                catch (Exception e)
                {
                    // Catches an exception that SendAsync throws before returning a task, keeping
                    // it inside this async void method.
                    Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                }
            }
        }
        #endregion

        #region TCP Server通讯
        /// <summary>
        /// Works like the client overload but looks up TcpServerCommus by IP and port only, so
        /// bindingIP takes no part in the match.
        /// </summary>
        public static void TcpServer_Send(string ip, int port, string bindingIP,
            Action sendCallback, Action<string> errorCallback)
        {
            var exist = TcpServerCommus.FirstOrDefault(x => x.IP == ip
                && x.Port == port);
            if (exist != null)
            {
                // Started without waiting, and the continuation below reports the result later.
                var t = exist.SendAsync(default);
                t.ContinueWith(t =>
                {
                    try
                    {
                        // A faulted send throws from t.Result into the catch, and neither callback
                        // runs.
                        if (t.Result)
                        {
                            sendCallback?.Invoke();
                        }
                        else
                        {
                            errorCallback?.Invoke("Send failed");
                        }
                    }
                    catch (Exception e)
                    {
                        Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                    }

                });
            }
        }

        /// <summary>
        /// Awaits the server send directly and invokes the callbacks after the await. A false
        /// result reports "Write failed", where the other TCP methods report "Send failed".
        /// </summary>
        public static async void TcpServer_Send(string ip, int port, string bindingIP, byte[] data, int length,
            Action sendCallback, Action<string> errorCallback)
        {
            var exist = TcpServerCommus.FirstOrDefault(x => x.IP == ip
                && x.Port == port);
            if (exist != null)
            {
                // This await is outside the try below, so only exceptions from the callbacks are
                // caught and traced there.
                var sent = await exist.SendAsync(data, length, default);
                try
                {
                    // sent is the bool result of SendAsync. true calls sendCallback, and false
                    // calls errorCallback.
                    if (sent)
                    {
                        sendCallback?.Invoke();
                    }
                    else
                    {
                        errorCallback?.Invoke("Write failed");
                    }
                }
                catch (Exception e)
                {
                    Tools.trace(e.Message + "\r\n" + e.StackTrace, 0);
                }
            }
        }
        #endregion
    }
}
