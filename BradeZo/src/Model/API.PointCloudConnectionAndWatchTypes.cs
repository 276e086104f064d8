/*
 * Reads point clouds from .pcd and .xmap files, wraps S7 PLC, UDP and TCP connections, and
 * describes script variables that are watched and shown. PCDReader.Open parses a PCD header line
 * by line and calls PCDFile.Init to split the header strings into index-aligned per-field lists.
 * It then builds PointCloud items either from ascii lines or from the binary payload that follows
 * the DATA line. Each connection wrapper builds its low-level object in Init from its
 * constructor's arguments, and its Shutdown disposes it and removes it from the matching shared
 * list in API. SeeVarInfo and SIGNALType read a variable through a stored expression, format it
 * into ValueString and raise PropertyChanged, while SetValue writes back through FieldInfo or
 * PropertyInfo on the script.
 */
using BradeZo.Viewer.View;
using BradeZo.Dispatch;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Media.TextFormatting;
using BradeZo.Modules.Database;
using S7.Net;
using System.Text.Json.Serialization;
using static BradeZo.Model.API;
using Newtonsoft.Json.Linq;
using System.Data;
using System.ComponentModel;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Runtime.CompilerServices;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// Right Menu 右键菜单
        /// </summary>
        public class RightMenu
        {
            /// <summary>
            /// Text of the menu entry; Func is the action paired with it.
            /// </summary>
            public string Header { get; set; }
            public Action<string, object> Func { get; set; }
        }


        /// <summary>
        /// Describes one collection to show: the collection itself in List or Dictionary, the
        /// display names in Fields, the reflection members that read each item, and the flags and
        /// menu entries for editing it.
        /// </summary>
        public class ShowListInfo
        {
            public ShowListInfo()
            {
            }

            /// <summary>
            /// SeeVarInfo.Dispose finds the icon button to remove by comparing its Tag with this
            /// Name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// List<object> objs
            /// </summary>
            public IList List { get; set; }

            /// <summary>
            /// IDictionary dic
            /// </summary>
            public IDictionary Dictionary { get; set; }

            public Type ValueTupleType { get; set; }

            /// <summary>
            /// Turns one collection item into a name-to-value map by pairing Fields[i] with the
            /// i-th reflected member and reading that member from item.
            /// </summary>
            public Dictionary<string, object> GetValues(object item)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();

                // FieldInfos win: PropertyInfos are read only when there are no FieldInfos. A null
                // list makes the ?. comparison false, so it counts as empty.
                if (FieldInfos?.Count > 0)
                {
                    for (int i = 0; i < FieldInfos.Count; i++)
                    {
                        // Names come from Fields by position, so Fields needs at least as many
                        // entries as FieldInfos. Two equal names make Dictionary.Add throw
                        // ArgumentException.
                        string name = Fields[i];
                        System.Reflection.FieldInfo info = FieldInfos[i];
                        object value = info.GetValue(item);
                        result.Add(name, value);
                    }
                }
                else if(PropertyInfos?.Count > 0)
                {
                    for (int i = 0; i < PropertyInfos.Count; i++)
                    {
                        // Property mode uses the same positional pairing: with Fields
                        // ["Id","Name"] and two properties, the result is {"Id": value0, "Name":
                        // value1}.
                        string name = Fields[i];
                        System.Reflection.PropertyInfo info = PropertyInfos[i];
                        // An indexer needs an index to be read, so it is left empty; the other
                        // values keep their place beside their field names.
                        object value = info.GetIndexParameters().Length == 0 ? info.GetValue(item) : null;
                        result.Add(name, value);
                    }
                }
                // With no fields and no properties the map is empty, not null.
                return result;
            }

            /// <summary>
            /// 集合显示字段
            /// </summary>
            public List<string> Fields { get; set; } = new List<string>();
            public List<Type> FieldTypes { get; set; } = new List<Type>();

            /// <summary>
            /// FieldInfos and PropertyInfos are alternatives read by GetValues. Only one of them is
            /// used for a given item, with fields taking priority.
            /// </summary>
            public List<System.Reflection.FieldInfo> FieldInfos { get; set; } = new List<System.Reflection.FieldInfo>();
            public List<System.Reflection.PropertyInfo> PropertyInfos { get; set; } = new List<System.Reflection.PropertyInfo>();

            /// <summary>
            /// Whether to allow modification
            /// </summary>
            public bool EnableAdd { get; set; } = true;
            public bool EnableRemove { get; set; } = true;
            public bool EnableItemEdit { get; set; } = true;

            /// <summary>
            /// Right key function definition
            /// </summary>
            public List<RightMenu> RightMenus { get; set; } = new List<RightMenu>();
        }


        public partial class PCDFile
        {
            /// <summary>
            /// PCDReader.Open adds points here in the order they appear in the file.
            /// </summary>
            public List<PointCloud> Points { get; set; } = new List<API.PointCloud>();

            /// <summary>
            /// Splits the space-separated FIELDS, SIZE, TYPE and COUNT header strings into lists
            /// that share one index per field. For example, "x y z", "4 4 4", "F F F" and "1 1 1"
            /// give FieldsConv [x,y,z], SizeConv [4,4,4], TypeConv [F,F,F] and CountConv [1,1,1].
            /// </summary>
            public void Init()
            {
                // Nothing is parsed when no FIELDS line was read. The lists line up only when
                // every header line names one entry per field.
                if (!string.IsNullOrEmpty(this.Fields))
                {
                    string[] fieldss = Fields.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    this.FieldsConv = fieldss.ToList();

                    string[] sizes = Size.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Convert.ToInt32 throws FormatException on a token that is not a whole
                    // number, and that exception leaves Open.
                    this.SizeConv = sizes.Select(x => Convert.ToInt32(x)).ToList();

                    string[] types = Type.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    this.TypeConv = types.ToList();

                    string[] counts = Count.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    this.CountConv = counts.Select(x => Convert.ToInt32(x)).ToList();
                }
            }
        }


        /// <summary>
        /// Loads the file named by ReadFile into a PCDFile, choosing the parser by file extension.
        /// </summary>
        public class PCDReader
        {
            public string ReadFile { get; set; } = "";

            /// <summary>
            /// Returns null for a missing file or an unknown extension. For .pcd, the header lines
            /// fill the PCDFile and the DATA line switches the loop to reading points. For .xmap,
            /// each point element becomes a two-value point.
            /// </summary>
            public PCDFile Open()
            {
                // A missing file gives null rather than an exception.
                if (!System.IO.File.Exists(ReadFile))
                    return null;

                // ToLower makes the extension check case-insensitive, so "SCAN.PCD" is read as
                // well.
                if (ReadFile.ToLower().EndsWith(".pcd"))
                {
                    // 不能使用StreamReader去读取文件，因为二进制内容编码必须通过ASCII编码才能获取，而StreamReader读取文本使用的是UTF8编码。
                    string str = System.IO.File.ReadAllText(ReadFile);

                    // 直接读取二进制文件内容
                    byte[] arry = System.IO.File.ReadAllBytes(ReadFile);

                    // datArry stays null for ascii files; only the binary branch uses it.
                    byte[] datArry = null;

                    bool isBinaryType = false;

                    // Only the first 2048 bytes are decoded for the header search. ASCII decoding
                    // maps each byte to one char, so an index into headstr is also a byte index
                    // into arry.
                    var headbytes = arry.Take(2048).ToArray();
                    string headstr = Encoding.ASCII.GetString(headbytes);
                    //判断PCD文件的存储类型
                    if (headstr.Contains("DATA binary"))
                    {
                        // The payload begins after the line feed that ends the marker line, so
                        // datArry starts at the first byte of point data. The marker is only
                        // searched for within the first 2048 bytes.
                        int pindex = headstr.IndexOf('\n', headstr.IndexOf("DATA binary")) + 1;
                        datArry = arry.Skip(pindex).ToArray();
                        isBinaryType = true;
                    }



                    // False while header lines are read. It becomes true at the DATA line, after
                    // which every line is treated as point data.
                    bool IsStartHeader = false;
                    PCDFile pcd = new PCDFile();
                    using (var reader = new System.IO.StringReader(str))
                    {
                        string val = "";
                        // str holds the whole file as text, so in a binary file the header lines
                        // come out readable and the lines after DATA are payload bytes.
                        while ((val = reader.ReadLine()) != null)
                        {
                            if (IsStartHeader)
                            {
                                // Format must match "ascii" or "binary" exactly. Any other DATA
                                // value, such as binary_compressed, reaches neither branch and
                                // adds no points.
                                if (pcd.Format == "ascii") //ASCII
                                {
                                    // Each ascii line is one point; Origin keeps the raw line.
                                    PointCloud item = new PointCloud();
                                    item.Parent = pcd;
                                    item.Origin = val;

                                    // Tokens are matched to fields by position, one token per
                                    // field, and COUNT is not used here. A line with fewer tokens
                                    // than fields throws IndexOutOfRangeException.
                                    string[] splitvals = val.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                    for (int i = 0; i < pcd.FieldsConv.Count; i++)
                                    {
                                        var field = pcd.FieldsConv[i];
                                        var count = pcd.CountConv[i];
                                        var size = pcd.SizeConv[i];
                                        var type = pcd.TypeConv[i];
                                        var token = splitvals[i];
                                        if (type.ToUpper() == "F")
                                        {
                                            var fieldValue = Convert.ToSingle(token);
                                            item.Values.Add(new PointCloudValue()
                                            {
                                                Name = field,
                                                Value = fieldValue,
                                                Type = typeof(float),
                                            });
                                        }
                                        else if (type.ToUpper() == "I")
                                        {
                                            if (size == 1)
                                            {
                                                var fieldValue = Convert.ToSByte(token);
                                                item.Values.Add(new PointCloudValue()
                                                {
                                                    Name = field,
                                                    Value = fieldValue,
                                                    Type = typeof(byte),
                                                });
                                            }
                                            else if (size == 2)
                                            {
                                                Int16 fieldValue = Convert.ToInt16(token);
                                                item.Values.Add(new PointCloudValue()
                                                {
                                                    Name = field,
                                                    Value = fieldValue,
                                                    Type = typeof(Int16),
                                                });
                                            }
                                            else if (size == 4)
                                            {
                                                Int32 fieldValue = Convert.ToInt32(token);
                                                item.Values.Add(new PointCloudValue()
                                                {
                                                    Name = field,
                                                    Value = fieldValue,
                                                    Type = typeof(Int32),
                                                });
                                            }
                                        }
                                        else if (type.ToUpper() == "U")
                                        {
                                            if (size == 1)
                                            {
                                                var fieldValue = Convert.ToByte(token);
                                                item.Values.Add(new PointCloudValue()
                                                {
                                                    Name = field,
                                                    Value = fieldValue,
                                                    Type = typeof(byte),
                                                });
                                            }
                                            else if (size == 2)
                                            {
                                                UInt16 fieldValue = Convert.ToUInt16(token);
                                                item.Values.Add(new PointCloudValue()
                                                {
                                                    Name = field,
                                                    Value = fieldValue,
                                                    Type = typeof(UInt16),
                                                });
                                            }
                                            else if (size == 4)
                                            {
                                                var fieldValue = Convert.ToUInt32(token);
                                                item.Values.Add(new PointCloudValue()
                                                {
                                                    Name = field,
                                                    Value = fieldValue,
                                                    Type = typeof(UInt32),
                                                });
                                            }
                                        }
                                    }

                                    // The point is added first, and its Init runs once all values
                                    // from the line are in place.
                                    pcd.Points.Add(item);
                                    item.Init();
                                }
                                else if (pcd.Format == "binary") //Binary
                                {
                                    // byteOffset is declared outside the point loop, so it runs
                                    // across the whole payload instead of restarting at each
                                    // point.
                                    int pocount = 0;
                                    int byteOffset = 0;
                                    // Every one of PointsTotal points is decoded when the first
                                    // line after DATA arrives.
                                    while (pocount < pcd.PointsTotal)
                                    {
                                        PointCloud item = new PointCloud();
                                        item.Parent = pcd;
                                        // The point is added to the file before its values are
                                        // read.
                                        pcd.Points.Add(item);

                                        for (int i = 0; i < pcd.FieldsConv.Count; i++)
                                        {
                                            var field = pcd.FieldsConv[i];
                                            var count = pcd.CountConv[i];
                                            var size = pcd.SizeConv[i];
                                            var type = pcd.TypeConv[i];
                                            // The byte offset is the running sum of SIZE times
                                            // COUNT of all earlier fields. For fields x y z with
                                            // SIZE 4 4 4 and COUNT 1 1 1, the second point's y is
                                            // at offset 16.
                                            var fieldBytes = datArry.Skip(byteOffset).Take(size).ToArray();
                                            // BitConverter reads the bytes in the machine's byte
                                            // order.
                                            if (type.ToUpper() == "F")
                                            {
                                                float fieldValue = BitConverter.ToSingle(fieldBytes, 0);
                                                item.Values.Add(new PointCloudValue()
                                                {
                                                    Name = field,
                                                    Value = fieldValue,
                                                    Type = typeof(float),
                                                });
                                            }
                                            else if (type.ToUpper() == "I")
                                            {
                                                if (size == 1)
                                                {
                                                    item.Values.Add(new PointCloudValue()
                                                    {
                                                        Name = field,
                                                        Value = fieldBytes[0],
                                                        Type = typeof(byte),
                                                    });
                                                }
                                                else if (size == 2)
                                                {
                                                    var fieldValue = BitConverter.ToInt16(fieldBytes, 0);
                                                    item.Values.Add(new PointCloudValue()
                                                    {
                                                        Name = field,
                                                        Value = fieldValue,
                                                        Type = typeof(Int16),
                                                    });
                                                }
                                                else if (size == 4)
                                                {
                                                    var fieldValue = BitConverter.ToInt32(fieldBytes, 0);
                                                    item.Values.Add(new PointCloudValue()
                                                    {
                                                        Name = field,
                                                        Value = fieldValue,
                                                        Type = typeof(Int32),
                                                    });
                                                }
                                            }
                                            else if (type.ToUpper() == "U")
                                            {
                                                if (size == 1)
                                                {
                                                    item.Values.Add(new PointCloudValue()
                                                    {
                                                        Name = field,
                                                        Value = fieldBytes[0],
                                                        Type = typeof(byte),
                                                    });
                                                }
                                                else if (size == 2)
                                                {
                                                    var fieldValue = BitConverter.ToUInt16(fieldBytes, 0);
                                                    item.Values.Add(new PointCloudValue()
                                                    {
                                                        Name = field,
                                                        Value = fieldValue,
                                                        Type = typeof(UInt16),
                                                    });
                                                }
                                                else if (size == 4)
                                                {
                                                    var fieldValue = BitConverter.ToUInt32(fieldBytes, 0);
                                                    item.Values.Add(new PointCloudValue()
                                                    {
                                                        Name = field,
                                                        Value = fieldValue,
                                                        Type = typeof(UInt32),
                                                    });
                                                }
                                            }
                                            // The offset advances by SIZE times COUNT so later
                                            // fields stay aligned; for a repeated field only its
                                            // first element goes into Values. With SIZE 4 and
                                            // COUNT 3, four bytes are read and twelve are skipped.
                                            byteOffset += size * count;
                                        }
                                        item.Init();
                                        pocount++;
                                    }
                                    // After the payload is decoded, the remaining text lines are
                                    // the same bytes seen as text, so the loop stops here.
                                    if (isBinaryType)
                                    {
                                        break;
                                    }
                                }

                                // Data lines never reach the header parsing below.
                                continue; //Skip read header
                            }

                            
                            //Read header
                            if (val.StartsWith("VERSION"))
                                pcd.Version = val.Substring("VERSION".Length + 1);
                            // Each header value is the text after the key and one separator
                            // character, so "FIELDS x y z" gives "x y z". The key lines must come
                            // before DATA, because pcd.Init runs at DATA.
                            if (val.StartsWith("FIELDS"))
                                pcd.Fields = val.Substring("FIELDS".Length + 1);
                            if (val.StartsWith("SIZE"))
                                pcd.Size = val.Substring("SIZE".Length + 1);
                            if (val.StartsWith("TYPE"))
                                pcd.Type = val.Substring("TYPE".Length + 1);
                            if (val.StartsWith("COUNT"))
                                pcd.Count = val.Substring("COUNT".Length + 1);
                            // "Points" has the same length as "POINTS", so the substring skips the
                            // key; "POINTS 1000" gives 1000 after Trim.
                            if (val.StartsWith("POINTS"))
                                pcd.PointsTotal = Convert.ToInt32(val.Substring("Points".Length + 1).Trim());
                            if (val.StartsWith("DATA"))
                            {
                                // Format is the rest of the line, for example "ascii" or "binary".
                                pcd.Format = val.Substring("DATA".Length + 1);
                                IsStartHeader = true;
                                // Init runs before the first data line so that the per-field lists
                                // exist when point parsing starts.
                                pcd.Init();
                            }
                        }
                    }

                    if (pcd != null)
                        return pcd;
                }
                else if (ReadFile.ToLower().EndsWith(".xmap"))
                {
                    // Load the XML Document
                    XDocument xml = XDocument.Load(ReadFile);

                    // Only the direct children of the root element are read.
                    var xml_point = xml.Root.Elements();

                    // Create a resulting object
                    PCDFile result = new PCDFile();
                    foreach (var item in xml_point)
                    {
                        // Header elements are skipped, and elements with other names are ignored.
                        if (item.Name == "header")
                        {
                        }
                        else if (item.Name == "point")
                        {
                            // The first attribute becomes X and the last becomes Y, in document
                            // order, without checking attribute names. An element with one
                            // attribute gets the same number for both.
                            var x = item.FirstAttribute.Value.ToObject<float>();
                            var y = item.LastAttribute.Value.ToObject<float>();

                            var pt = new PointCloud();
                            pt.Parent = result;
                            result.Points.Add(pt);

                            pt.Values.Add(new PointCloudValue()
                            {
                                Name = "X",
                                Value = x,
                                Type = typeof(float),
                            });
                            pt.Values.Add(new PointCloudValue()
                            {
                                Name = "Y",
                                Value = y,
                                Type = typeof(float),
                            });
                            // Init runs after both values are added.
                            pt.Init();
                        }
                    }

                    // The result is returned even when it holds no points.
                    return result;
                }

                // Files with any other extension give null.
                return null;
            }
        }

        /// <summary>
        /// Holds one S7.Net Plc for the given CPU type, address, rack and slot, and keeps it
        /// connected from a background loop.
        /// </summary>
        internal class S7Net : IDisposable, IAPICommu
        {
            /// <summary>
            /// https://github.com/S7NetPlus/s7netplus
            /// </summary>
            public S7.Net.Plc Plc { get; set; }
            public PlcCpuType Type { get; set; }
            public string IP { get; set; }
            public short Rack { get; set; }
            public short Slot { get; set; }

            public object _Lock { get; set; } = new object();
            public bool BreakFlag { get; set; } = false;
            public bool Connectted { get; set; } = false;

            /// <summary>
            /// Init runs inside the constructor, so the reconnect loop starts as soon as the object
            /// exists.
            /// </summary>
            public S7Net(PlcCpuType type, string ip, short rack, short slot)
            {
                Type = type;
                IP = ip;
                Rack = rack;
                Slot = slot;

                Init();
            }

            public void Init()
            {
                Plc = new Plc(Type, IP, Rack, Slot);

                // Every 500 ms the loop opens the connection if it has dropped. Exceptions are
                // swallowed so a failed open is simply retried. When Plc is null, null == false is
                // false, so no open is attempted.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        try
                        {
                            if (Plc?.IsConnected == false)
                            {
                                await Plc.OpenAsync(); //不用await 大概率会崩溃
                            }

                            // The stop flag is checked after the open attempt, so the loop ends on
                            // its next pass after Dispose, up to 500 ms later.
                            if (BreakFlag)
                                break;
                        }
                        catch (Exception ex)
                        {
                        }
                        await Task.Delay(500);
                    }
                });
            }

            /// <summary>
            /// Logs the close, then disposes and removes this instance from S7Nets.
            /// </summary>
            public void Shutdown()
            {
                SLogHelper.SLogCreate($"S7通讯已关闭 IP:{IP}, rack:{Rack}, slot:{Slot}",
                    SLogTypeEnum.Info, SLogSourceEnum.Commu);

                Dispose();
                S7Nets.Remove(this);
            }

            /// <summary>
            /// BreakFlag is set before the connection is closed so the loop stops instead of
            /// reopening it.
            /// </summary>
            public void Dispose()
            {
                BreakFlag = true;
                Plc.Close();
                Plc = null;
            }
        }

        /// <summary>
        /// Wraps a UdpLow socket with optional fixed local and remote endpoints and logs when it is
        /// opened and closed.
        /// </summary>
        internal class UdpCommu : IDisposable, IAPICommu
        {
            public BradeZo.Model.Commu.Low.UdpLow Udp { get; set; }
            public string RemoteIP { get; set; }
            public int RemotePort { get; set; } = -1;
            public string LocalIP { get; set; }
            public int LocalPort { get; set; } = -1;

            public UdpCommu(string ip, int port, string localIP = null, int localPort = -1)
            {
                this.RemoteIP = ip;
                this.RemotePort = port;
                this.LocalIP = localIP;
                this.LocalPort = localPort;
                Init();
            }

            /// <summary>
            /// Local-only form: RemoteIP stays null and RemotePort stays -1, and both are still
            /// copied to UdpLow in Init.
            /// </summary>
            public UdpCommu(string localIP = null, int localPort = -1)
            {
                this.LocalIP = localIP;
                this.LocalPort = localPort;
                Init();
            }

            /// <summary>
            /// An empty LocalIP or a LocalPort of -1 means "not given", so UdpLow keeps its own
            /// local settings for that part. The remote values are always copied.
            /// </summary>
            public void Init()
            {
                Udp = new Commu.Low.UdpLow();
                Udp.RemoteIP = RemoteIP;
                Udp.RemotePort = RemotePort;
                if (!string.IsNullOrEmpty(LocalIP))
                    Udp.LocalIP = LocalIP;
                if (LocalPort != -1)
                    Udp.LocalPort = LocalPort;
                // Connect runs before the log line, so an exception from Connect leaves nothing
                // logged.
                Udp.Connect();

                SLogHelper.SLogCreate($"Udp通讯已建立 LocalIP:{LocalIP}, LocalPort:{LocalPort}, RemoteIP:{RemoteIP}, RemotePort:{RemotePort},",
                                              SLogTypeEnum.Info, SLogSourceEnum.Commu);
            }
            /// <summary>
            /// Logs the disconnect, then disposes and removes this instance from UdpCommus.
            /// </summary>
            public void Shutdown()
            {

                SLogHelper.SLogCreate($"Udp通讯已断开 LocalIP:{LocalIP}, LocalPort:{LocalPort}, RemoteIP:{RemoteIP}, RemotePort:{RemotePort},",
                                               SLogTypeEnum.Info, SLogSourceEnum.Commu);


                Dispose();
                UdpCommus.Remove(this);
            }
            /// <summary>
            /// Null-safe, so a second call does nothing.
            /// </summary>
            public void Dispose()
            {
                Udp?.Dispose();
                Udp = null;
            }
        }

        /// <summary>
        /// Wraps a TcpClientLow with an optional local binding address and a background loop that
        /// reconnects it.
        /// </summary>
        internal class TcpClientCommu : IDisposable, IAPICommu
        {
            public BradeZo.Model.Commu.Low.TcpClientLow Client { get; set; }
            public string IP { get; set; }
            public int Port { get; set; }
            public string BindingIP { get; set; }
            public System.Threading.CancellationTokenSource CTS { get; set; }
            public bool Break { get; set; } = false;

            public TcpClientCommu(string ip, int port, string bindingIP = null)
            {
                this.IP = ip;
                this.Port = port;
                this.BindingIP = bindingIP;
                Init();
            }

            /// <summary>
            /// Connects once right away, then starts the reconnect loop.
            /// </summary>
            public void Init()
            {
                Client = new Commu.Low.TcpClientLow();
                Client.RemoteIP = IP;
                Client.RemotePort = Port;
                if (!string.IsNullOrEmpty(BindingIP))
                    Client.BindingIP = BindingIP;
                Client.Connect();

                CTS = new System.Threading.CancellationTokenSource();
                // The loop polls every 500 ms and calls Connect again when the client reports it
                // is not connected. Break ends the loop. The token passed to Task.Run only stops
                // the task from starting if it is already cancelled.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        if (!Client.Connectted)
                        {
                            Client.Connect();
                        }

                        if (Break)
                            break;
                        await Task.Delay(500);
                    }
                }, CTS.Token);
            }

            /// <summary>
            /// Sends length bytes of data; false when the client is not connected, the send fails
            /// or the token is already cancelled.
            /// </summary>
            public async Task<bool> SendAsync(byte[] data, int length, System.Threading.CancellationToken token)
            {
                // A cancelled token or a disposed client gives false without sending.
                if (token.IsCancellationRequested || Client == null)
                    return false;
                // The result is whatever Client.Send reports.
                return await Client.Send(data, length);
            }

            /// <summary>
            /// A send with no payload.
            /// </summary>
            public Task<bool> SendAsync(System.Threading.CancellationToken token) => SendAsync(new byte[0], 0, token);

            /// <summary>
            /// Disposes and removes this instance from TcpClientCommus.
            /// </summary>
            public void Shutdown()
            {
                Dispose();
                TcpClientCommus.Remove(this);
            }

            /// <summary>
            /// Break stops the reconnect loop on its next pass; Client is then disposed and
            /// cleared, and repeat calls are null-safe.
            /// </summary>
            public void Dispose()
            {
                Break = true;
                CTS?.Cancel();
                Client?.Dispose();
                Client = null;
            }
        }

        /// <summary>
        /// Runs a TcpServerLow on a local address and port and sends to its connected sessions.
        /// </summary>
        internal class TcpServerCommu : IDisposable, IAPICommu
        {
            public BradeZo.Model.Commu.Low.TcpServerLow Server { get; set; }
            public string IP { get; set; }
            public int Port { get; set; }

            public TcpServerCommu(string ip, int port)
            {
                this.IP = ip;
                this.Port = port;
                Init();
            }

            /// <summary>
            /// Start runs before the log line, which reads the endpoint back from Server.
            /// </summary>
            public void Init()
            {
                Server = new Commu.Low.TcpServerLow();
                Server.LocalIP = IP;
                Server.LocalPort = Port;
                Server.Start();

                SLogHelper.SLogCreate($"Tcp服务器已侦听 LocalIP:{Server.LocalIP}, LocalPort:{Server.LocalPort},",
                                               SLogTypeEnum.Info, SLogSourceEnum.Commu);
            }
            /// <summary>
            /// Sends length bytes of data to every connected client; true when it reached at least
            /// one.
            /// </summary>
            public async Task<bool> SendAsync(byte[] data, int length, System.Threading.CancellationToken token)
            {
                // A cancelled token or a disposed server gives false without sending.
                if (token.IsCancellationRequested || Server == null)
                    return false;
                bool sent = false;
                // ToList takes a copy, so sessions joining or leaving during the awaits below do
                // not disturb the loop.
                foreach (var session in Server.Sessions.ToList())
                {
                    try
                    {
                        // |= keeps any success. With three sessions where only the third send
                        // returns true, the result is true.
                        sent |= await Server.Send(session.RemoteIP, session.RemotePort, data, length);
                    }
                    catch (Exception e)
                    {
                        // A failing session is traced and the loop moves on to the next one.
                        PublicAPI.Tools.trace(e.Message, 0);
                    }
                }
                return sent;
            }

            /// <summary>
            /// A send with no payload.
            /// </summary>
            public Task<bool> SendAsync(System.Threading.CancellationToken token) => SendAsync(new byte[0], 0, token);

            /// <summary>
            /// Disposes and removes this instance from TcpServerCommus.
            /// </summary>
            public void Shutdown()
            {
                Dispose();
                TcpServerCommus.Remove(this);
            }
            /// <summary>
            /// Null-safe, so repeat calls do nothing.
            /// </summary>
            public void Dispose()
            {
                Server?.Dispose();
                Server = null;
            }
        }

        /// <summary>
        /// 变量监视信息
        /// </summary>
        internal class SeeVarInfo : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in the calling member's name when no name is passed.
            /// </summary>
            public void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            //直接返回值会导致变量对象真实指向关系被破坏。所以建立变量名称<=>变量对象的表达式映射关系，间接获取值。
            public System.Linq.Expressions.Expression<Func<object>> Expression { get; set; }

            /// <summary>
            /// Display name
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// variable type
            /// </summary>
            public Type Type { get; set; }
            public string ScriptName { get; set; }
            public string TypeName { get => Type.Name; }

            /// <summary>
            /// Holds the last formatted value; it is not cleared when the variable becomes null.
            /// </summary>
            public string ValueString { get; set; }
            public DateTime RefreshTime { get; set; }

            public API.ShowListInfo ShowListInfo { get; set; }

            public System.Reflection.FieldInfo FieldInfo { get; set; }
            public System.Reflection.PropertyInfo PropertyInfo { get; set; }
            public Global.IPCScript Script { get; set; }

            /// <summary>
            /// The ValueString from the previous read, used by GetValue to detect a change.
            /// </summary>
            string valueStringPrev = "";

            /// <summary>
            /// Removes the icon button tagged with this list's name and detaches its click handler,
            /// then drops the list from API.ShowListInfos. Errors are swallowed.
            /// </summary>
            public void Dispose()
            {
                if (this.ShowListInfo != null)
                {
                    try
                    {
                        // The button lives in the main window, so it is changed on the UI thread.
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            var btn = Global.MainWin.IconButtonContainer.Children.OfType<BradeZo.UControl.FButton>()
                                          .Where(x => (x.Tag as string) == this.ShowListInfo.Name).FirstOrDefault();
                            if (btn != null)
                            {
                                btn.Click -= Btn_Click;
                                Global.MainWin.IconButtonContainer.Children.Remove(btn);
                            }
                        });
                        // The list entry is removed whether or not a button was found.
                        API.ShowListInfos.Remove(this.ShowListInfo);
                    }
                    catch
                    {

                    }
                }
            }

            /// <summary>
            /// Reads the current value and, for a list or dictionary, builds a ShowListInfo under
            /// the name ScriptName_Name, for example "Main_buf", then shows it.
            /// </summary>
            public void ShowList()
            {
                // Compiling the expression here reads the variable as it is now, not as it was
                // when the expression was stored.
                var func = Expression.Compile();
                var val = func();
                if (val is System.Collections.IList list)
                    ShowListInfo = API.ShowList(list, $"{ScriptName}_{Name}");
                else if (val is IDictionary dictionary)
                    ShowListInfo = API.ShowList(dictionary, $"{ScriptName}_{Name}");
                // When the value is neither a list nor a dictionary, ShowListInfo keeps its
                // earlier value, which may be null, and is still passed to API.Show.
                API.Show(ShowListInfo);
            }

            /// <summary>
            /// 设置值 set value
            /// </summary>
            /// <param name="value"></param>
            public void SetValue(object value)
            {
                // Writes are possible only when a script instance is attached.
                if (Script == null)
                    return;
                try
                {
                    // If both a field and a property are set, both are written. A failing write,
                    // such as a wrong value type, is swallowed and the variable is left as it was.
                    if (FieldInfo != null)
                        FieldInfo.SetValue(Script, value);
                    if (PropertyInfo != null)
                        PropertyInfo.SetValue(Script, value);
                }
                catch
                {
                }
            }

            /// <summary>
            /// 获取值 get value
            /// </summary>
            /// <returns></returns>
            public object GetValue(bool refresh = false)
            {
                try
                {
                    // The expression is compiled again on every read.
                    var func = Expression.Compile();
                    var val = func();
                    //现在显示的值
                    if (val is System.Collections.IList || val is System.Collections.IDictionary)
                    {
                        // Collections are shown as placeholder text instead of their contents.
                        ValueString = "Show Detail [Double Click]";
                    }
                    else
                    {
                        // A null value leaves the previous text in place.
                        if (val != null)
                            ValueString = CoreHelper.convertToString(val);
                    }
                    // RefreshTime moves forward when a refresh is forced or the text changed;
                    // reading "5" after "4" updates it, while reading "5" again does not.
                    if (refresh || valueStringPrev != ValueString)
                        RefreshTime = DateTime.Now;

                    // PropertyChanged is raised on every read, even when the text is unchanged.
                    OnPropertyChanged(nameof(ValueString));

                    valueStringPrev = ValueString;
                    return val;
                }
                catch
                {
                    //表达式获取值错误，变量可能已经被释放
                    return null;
                }
            }
        }
        /// <summary>
        /// How a signal registered with IS_SIGNAL is drawn by its SignalGeneratorView: its value
        /// as text, a lamp, or a bar.
        /// </summary>
        public enum SIGNALControlType
        {
            ValueShow,
            LED,
            Bar
        }


        /// <summary>
        /// 变量监视信息
        /// </summary>
        internal class SIGNALType : INotifyPropertyChanged
        {
            /// <summary>
            /// Reads, writes and formats a variable in the same way as SeeVarInfo, and also carries
            /// how and where the value is drawn.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            //直接返回值会导致变量对象真实指向关系被破坏。所以建立变量名称<=>变量对象的表达式映射关系，间接获取值。
            public System.Linq.Expressions.Expression<Func<object>> Expression { get; set; }

            /// <summary>
            /// 显示名称Display name
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 变量类型,variable type
            /// </summary>
            public Type Type { get; set; }
            public string ScriptName { get; set; }
            public string TypeName { get => Type.Name; }
            public System.Reflection.FieldInfo FieldInfo { get; set; }
            public System.Reflection.PropertyInfo PropertyInfo { get; set; }
            public Global.IPCScript Script { get; set; }

            public object ValueCache { get; set; }


            /// <summary>
            /// Set by Dispose; nothing else in this class releases resources.
            /// </summary>
            public bool DisposeFlag { get; set; }
            public string ValueString { get; set; }
            public DateTime RefreshTime { get; set; }
            /// <summary>
            /// Chooses whether the value is drawn as text, a lamp or a bar.
            /// </summary>
            public SIGNALControlType Control { get; set; }
            public string Classify { get; set; }
            /// <summary>
            /// 别名 缩写
            /// </summary>
            public string Alias { get; set; }
            string valueStringPrev = "";

            /// <summary>
            /// Only raises DisposeFlag; no button or list is removed here.
            /// </summary>
            public void Dispose()
            {
                DisposeFlag = true;
            }


            /// <summary>
            /// 设置值 set value
            /// </summary>
            /// <param name="value"></param>
            public void SetValue(object value)
            {
                // Writes are possible only when a script instance is attached.
                if (Script == null)
                    return;
                try
                {
                    // If both a field and a property are set, both are written; failures are
                    // swallowed.
                    if (FieldInfo != null)
                        FieldInfo.SetValue(Script, value);
                    if (PropertyInfo != null)
                        PropertyInfo.SetValue(Script, value);
                }
                catch
                {
                }
            }

            /// <summary>
            /// 获取值 get value
            /// </summary>
            /// <returns></returns>
            public object GetValue(bool refresh = false)
            {
                try
                {
                    // The expression is compiled on every read, so the variable's current value is
                    // returned.
                    var func = Expression.Compile();
                    var val = func();
                    //现在显示的值
                    if (val is System.Collections.IList || val is System.Collections.IDictionary)
                    {
                        ValueString = "Show Detail [Double Click]";
                    }
                    else
                    {
                        // A null value leaves the previous text in place.
                        if (val != null)
                            ValueString = CoreHelper.convertToString(val);
                    }
                    // RefreshTime moves forward only when a refresh is forced or the text differs
                    // from the previous read.
                    if (refresh || valueStringPrev != ValueString)
                        RefreshTime = DateTime.Now;

                    // Raised on every read, changed or not.
                    OnPropertyChanged(nameof(ValueString));

                    valueStringPrev = ValueString;
                    return val;
                }
                catch
                {
                    //表达式获取值错误，变量可能已经被释放
                    return null;
                }
            }
        }
    }
}
