/*
 * Runs as a separate service process that talks to a host over two named pipes using JSON-RPC. As
 * a client on the ServerFunc pipe it pulls the map and can call the host back through IServerFunc.
 * As a server on the ClientFunc pipe it exposes ClientFunc, which lets the host add vehicles,
 * change items and cargo, and create, query or end tasks on the shared Model.Instance. Main
 * creates a log file named by start time, starts the pipes and a once-per-second settings poll,
 * then loops until the host process is gone. A set of static helpers turns .NET types, with their
 * XML doc files, or JSON samples into proto3 files under a proto folder; they share the
 * NeedCreateProtoInfos queue and the XMLDocMapping cache.
 */
using System.Diagnostics;
using System.Windows;
using DalmeTo.Core;
using Newtonsoft.Json.Linq;
using StreamJsonRpc;
using System.IO.Pipes;
using Newtonsoft.Json;
using ProtoBuf;
using System.Reflection;
using System.IO;
using System.Xml.Linq;
using static System.Environment;
using static DalmeTo.Program.MemberXmlInfo;

namespace DalmeTo
{
    /// <summary>
    /// All state here is static, so the RPC objects, the log path, the proto queue and the XML doc
    /// cache are shared by the whole process and every thread that touches them.
    /// </summary>
    public class Program
    {
        #region RPC
        /// <summary>
        /// 作为服务端连接至客户端的远程过程调用协议对象
        /// </summary>
        public static JsonRpc ServerRPC { get; set; } = null;
        /// <summary>
        /// 作为服务端连接至客户端的远程过程调用协议函数实体对象
        /// </summary>
        public static IServerFunc ServerRPCObj { get; set; } = null;
        /// <summary>
        /// The order matters. The outgoing pipe connects first and the map is built from
        /// GetMapAsync, and only then does the ClientFunc listener start, so no call from the host
        /// can reach a model that has no map. ConnectAsync has no timeout and waits until the
        /// ServerFunc pipe exists.
        /// </summary>
        private static async Task MainAsync()
        {
            PipeOptions pipeOptions = PipeOptions.Asynchronous;
            // "." names the local machine, and the pipe name must match the one the host serves.
            var stream = new NamedPipeClientStream(".", "ServerFunc", PipeDirection.InOut, pipeOptions);
            await stream.ConnectAsync();

            // Attach starts reading the stream at once. Attach<IServerFunc> then gives a proxy
            // whose calls become JSON-RPC requests named after the interface methods, so
            // IServerFunc must match what the host exposes.
            ServerRPC = JsonRpc.Attach(stream);
            ServerRPCObj = ServerRPC.Attach<IServerFunc>();

            // The map arrives as one string. When EnableLog is set it is logged as is, and then it
            // is handed to Global.CreateMapFunc.
            var mapStr = await ServerRPCObj.GetMapAsync();
            if (Model.Instance.EnableLog) LogInfoFactory(DirectionEnum.KernelToShell, ClassifyEnum.Return, "GetMapAsync", mapStr);
            Global.CreateMapFunc(mapStr);

            //客户端监听
            _ = Task.Run(async () =>
            {
                var pipeOptions = PipeOptions.Asynchronous;
                // Server end of the second pipe. MaxAllowedServerInstances permits more instances
                // of the same name, but this task waits for a single connection.
                var stream = new NamedPipeServerStream("ClientFunc", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, pipeOptions);

                await stream.WaitForConnectionAsync();

                // Every public instance method of ClientFunc becomes callable by the host. The RPC
                // object is disposed only after Completion ends, which happens when the connection
                // closes.
                using (JsonRpc clientRPC = JsonRpc.Attach(stream, new ClientFunc()))
                {
                    // Blocks this pool thread for as long as the connection lasts. Once the host
                    // disconnects, this listener task ends.
                    clientRPC.Completion.Wait();
                }
            });
        }
        #endregion

        #region 日志
        /// <summary>
        /// 日志相关的枚举定义
        /// </summary>
        public enum DirectionEnum
        {
            /// <summary>
            /// Written by name into the Direction field of each log entry. CreateTaskStatic logs
            /// with ShellToKernel and map fetches log with KernelToShell.
            /// </summary>
            ShellToKernel,
            KernelToShell,
        }
        public enum ClassifyEnum
        {
            /// <summary>
            /// Paras marks logged call arguments and Return marks logged results. LogInfo stores
            /// it, but Serialize does not write it.
            /// </summary>
            Paras = 0,
            Return = 1,
        }
        /// <summary>
        /// 用于调试的日志类型
        /// </summary>
        public class LogInfo
        {
            public DateTime Time { get; set; }
            public DirectionEnum Direction { get; set; }
            public ClassifyEnum Classify { get; set; }
            public string APIName { get; set; }
            public string Message { get; set; }
            /// <summary>
            /// Creating a LogInfo is what writes it. The constructor appends the serialized entry
            /// and two line breaks to LogDirPathPath, creating the file on first use, so Main must
            /// have set that path and created its folder first.
            /// </summary>
            public LogInfo(DirectionEnum direction, ClassifyEnum classify, string apiName, string message)
            {
                // Time is taken when the entry is built, just before it is written.
                Time = DateTime.Now;
                Direction = direction;
                APIName = apiName;
                Message = message;
                Classify = classify;
                // Both branches leave the same text in the file; the check only decides which call
                // creates the file.
                if (File.Exists(LogDirPathPath))
                {
                    File.AppendAllText(LogDirPathPath, Serialize() + NewLine + NewLine);
                }
                else
                {
                    File.WriteAllText(LogDirPathPath, Serialize() + NewLine + NewLine);
                }
            }
            /// <summary>
            /// Produces an indented JSON object with Time as yyyy-MM-dd HH:mm:ss, Direction by enum
            /// name, APIName and Message. Classify is not included.
            /// </summary>
            public string Serialize()
            {
                JObject jObject = new JObject();
                jObject.Add(new JProperty("Time", Time.ToString("yyyy-MM-dd HH:mm:ss")));
                jObject.Add(new JProperty("Direction", Direction.ToString()));
                jObject.Add(new JProperty("APIName", APIName));
                jObject.Add(new JProperty("Message", Message));
                return jObject.ToString();
            }
        }
        /// <summary>
        /// 创建日志对象并写入日志文件
        /// </summary>
        public static void LogInfoFactory(DirectionEnum direction, ClassifyEnum classify, string apiName, string message)
        {
            // The object is not kept, because constructing it already wrote the entry.
            LogInfo logInfo = new LogInfo(direction, classify, apiName, message);
        }
        /// <summary>
        /// Switches Main between live pipe mode and an offline replay of saved map and task files.
        /// When true, the watchdog loop also keeps running without the host process.
        /// </summary>
        private static bool TestLog = false;
        /// <summary>
        /// When true, the main loop prints every vehicle, ordered by name, to the debug output each
        /// second.
        /// </summary>
        private static bool TestConsole = true;
        /// <summary>
        /// The replay branch in Main runs only while this is empty.
        /// </summary>
        private static string TestLogPath = "";
        /// <summary>
        /// 本次日志记录的文件名
        /// </summary>
        public static string LogDirPathName = "";
        /// <summary>
        /// 本次日志记录的文件路径
        /// </summary>
        public static string LogDirPathPath = "";
        #endregion

        #region 生成Proto格式描述文件
        /// <summary>
        /// 类型C#类型名称转换为proto类型名称
        /// </summary>
        private static Dictionary<string, string> TypeNameMapping = new Dictionary<string, string>() {
           { "System.Boolean","bool" },
           { "System.String","string" },
           { "System.Double","double" },
           { "System.Single","float" },
           { "System.Int32","int32" },
           { "System.Int64","int64" },
           { "System.UInt32","uint32" },
           { "System.UInt64","uint64" },
        };
        /// <summary>
        /// 产生类型的项目命名空间集合
        /// </summary>
        private static string[] innerAssemblies = new string[] { "CommonStruct", "Algorithm", "GeomotryAsset", "TrafficControl", "TorvaLio" };
        private static Assembly[] assemblies = null;
        /// <summary>
        /// One queued entry: a type and the file stem it belongs to, which is GetNamespaceShort of
        /// its namespace. Entries are matched on both fields, so a type is queued once per stem.
        /// </summary>
        public class NeedCreateProtoInfo
        {
            public string NS { get; set; }
            public Type Type { get; set; }
        }
        /// <summary>
        /// 待分析的类型集合
        /// </summary>
        public static List<NeedCreateProtoInfo> NeedCreateProtoInfos = new List<NeedCreateProtoInfo>();
        /// <summary>
        /// 已经由Json生成过的文件名记录
        /// </summary>
        private static List<string> generateFromJsonRecord = new List<string>();
        /// <summary>
        /// 判断待分析的类型集合中是否已经存在该类型
        /// </summary>
        public static bool Exists(string ns, Type type)
        {
            // Linear scan that compares Type by reference. GetAllReference, GetProt and their
            // recursion call it before adding, so the queue holds no repeats.
            return NeedCreateProtoInfos.Where(x => x.NS == ns && x.Type == type).Any();
        }
        /// <summary>
        /// 得到要发送出去对象类型的引用
        /// </summary>
        public static void GetAllReference()
        {
            // Works on a snapshot because the recursive overload appends to NeedCreateProtoInfos.
            // Only the types queued at the start are roots; the types they reach are handled
            // inside the recursion.
            var funcs = NeedCreateProtoInfos.ToList();
            foreach (var item in funcs)
            {
                GetAllReference(item.Type);
            }
        }
        /// <summary>
        /// Walks the property graph of type depth first and queues every referenced type that has
        /// no scalar mapping, then recurses into each newly queued one. Properties are chosen as in
        /// GetProt: readable ones marked ProtoMember, or every readable one when the type marks
        /// none. Because the recursion stops at types already queued, cyclic references terminate.
        /// </summary>
        public static void GetAllReference(Type type)
        {
            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
            int index = 0;
            // When no property carries ProtoMember, every readable property counts, whether
            // instance or static, public or not.
            bool noProtoMembers = props.Where(x => Attribute.GetCustomAttribute(x, typeof(ProtoMemberAttribute)) as ProtoMemberAttribute != null).Any() == false;
            foreach (PropertyInfo prop in props)
            {
                Type subType = prop.PropertyType;
                if (prop.CanRead)
                {
                    var protoMember = Attribute.GetCustomAttribute(prop, typeof(ProtoMemberAttribute)) as ProtoMemberAttribute;
                    if ((protoMember != null) || noProtoMembers)
                    {
                        string typeName = subType.FullName;
                        string varName = prop.Name;
                        int tag;
                        if (protoMember == null)
                        {
                            tag = ++index;
                        }
                        else tag = protoMember.Tag;

                        // Arrays, IEnumerable<object> types and List<T> are reduced to their
                        // element type, so a List<Station> property queues Station, not the list.
                        // IEnumerable<object> covers only reference element types, so List<int> is
                        // caught by the IsGenericList test instead.
                        if (subType.IsArray)
                        {
                            typeName = subType.GetElementType().FullName;
                            subType = subType.GetElementType();
                        }
                        else if (typeof(IEnumerable<object>).IsAssignableFrom(subType) || IsGenericList(subType))
                        {
                            typeName = subType.GenericTypeArguments[0].FullName;
                            subType = subType.GenericTypeArguments[0];
                        }
                        // Types listed in TypeNameMapping become proto scalars and are not
                        // followed. Any other type is queued under its namespace stem, including
                        // enums and framework types such as System.DateTime.
                        if (!TypeNameMapping.ContainsKey(typeName))
                        {
                            Type outerType = null;
                            if (innerAssemblies.Where(x => subType.Assembly.FullName.Contains(x)).Any())
                                outerType = subType;
                            else
                                outerType = subType;
                            // The stem also names the .proto file that will hold the type. For
                            // example, CommonStruct.Models gives commonstruct_models.
                            var ns = GetNamespaceShort(outerType.Namespace);
                            var td = "." + ns;
                            string curNS = $"import \"{ns}.proto\";";
                            // Checking before recursing is what ends the walk on cycles, such as a
                            // parent and a child that refer to each other.
                            if (Exists(ns, outerType) == false)
                            {
                                NeedCreateProtoInfos.Add(new NeedCreateProtoInfo()
                                {
                                    NS = ns,
                                    Type = outerType
                                });
                                GetAllReference(outerType);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 分析全部引用类型，并按命名空间生成或追加proto文件
        /// </summary>
        public static void GenerateReference()
        {
            // Fills the queue first, then writes one .proto file per namespace stem. The first
            // type of a stem creates the file with a full header. Later types of that stem are
            // appended as message blocks, and any imports they are missing are added near the top.
            GetAllReference();
            if (NeedCreateProtoInfos.Count > 0)
            {
                // Removes duplicates by stem plus full type name. The groups are built from this
                // list once, so types that GetProt queues during the loop below are not written by
                // this call.
                NeedCreateProtoInfos = NeedCreateProtoInfos.DistinctBy(x => x.NS + x.Type.FullName).ToList();
                var groups = NeedCreateProtoInfos.GroupBy(x => x.NS).ToList();
                foreach (var group in groups)
                {
                    string ns = group.Key;
                    foreach (var info in group)
                    {
                        Type type = info.Type;
                        // Files go to a proto folder under the application base directory and are
                        // named after the stem. The folder is not created here, so it must already
                        // exist.
                        var fileAbstractPath = AppDomain.CurrentDomain.BaseDirectory + "\\proto\\" + ns + ".proto";
                        if (!File.Exists(fileAbstractPath))
                        {
                            // The stream returned by Create is disposed at once so that OpenWrite
                            // below can open the file again. Once the file exists, later types of
                            // the same stem and later runs take the append branch.
                            File.Create(fileAbstractPath).Dispose();
                            var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                            // force is true only when the type marks no property with ProtoMember,
                            // which matches the rule GetAllReference used when it queued the
                            // type's references.
                            bool hasProtoMember = props.Where(x => Attribute.GetCustomAttribute(x, typeof(ProtoMemberAttribute)) as ProtoMemberAttribute != null).Any();
                            List<string> needImport = new List<string>();
                            // In full mode GetProt writes the syntax and package lines and puts
                            // import lines right after them itself, so needImport is not read in
                            // this branch.
                            string strRes = GetProt(type, ref needImport, !hasProtoMember, false);
                            using (FileStream fs = File.OpenWrite(fileAbstractPath))
                            {
                                byte[] data = System.Text.Encoding.UTF8.GetBytes(strRes);
                                fs.Write(data, 0, data.Length);
                                fs.Flush();
                                fs.Close();
                            }
                        }
                        else
                        {
                            // An existing file is only extended. A type whose header, for example
                            // message Station {, is already in the text is skipped, so running the
                            // generator again does not duplicate message blocks.
                            string prefix = $"message {type.Name} " + "{";
                            string fileText = File.ReadAllText(fileAbstractPath);
                            if (!fileText.Contains(prefix))
                            {
                                var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                                bool hasProtoMember = props.Where(x => Attribute.GetCustomAttribute(x, typeof(ProtoMemberAttribute)) as ProtoMemberAttribute != null).Any();
                                List<string> needImport = new List<string>();
                                // In message-only mode GetProt hands imports back through
                                // needImport. The block is framed by line breaks so it starts on
                                // its own line after the existing text.
                                string message = NewLine + GetProt(type, ref needImport, !hasProtoMember, true) + NewLine;
                                needImport = needImport.Distinct().ToList();
                                foreach (var import in needImport)
                                {
                                    if (string.IsNullOrEmpty(import)) continue;
                                    // Searching the whole file text keeps an import that is
                                    // already present anywhere from being added a second time.
                                    if (fileText.Contains(import)) continue;
                                    // When the file has no import yet, the new line goes after the
                                    // package line. Otherwise it goes after the first import line,
                                    // so new imports collect near the top, before any message.
                                    int importIndex = fileText.IndexOf("import");
                                    if (importIndex == -1)
                                    {
                                        //没有导入语句时插入到package语句之后
                                        int insertIndex = fileText.IndexOf(NewLine, fileText.IndexOf("package")) + 1;
                                        fileText = fileText.Insert(insertIndex, NewLine + import + NewLine);
                                    }
                                    else
                                    {
                                        int insertIndex = fileText.IndexOf(NewLine, fileText.IndexOf("import")) + 2;
                                        fileText = fileText.Insert(insertIndex, import + NewLine);
                                    }
                                }
                                // The whole file is rewritten once for each appended type: the
                                // updated header text followed by the new message.
                                File.WriteAllText(fileAbstractPath, fileText + message);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 将Json字符串转换为proto3格式的描述，并写入以fileName命名的proto文件
        /// 嵌套的对象或数组会递归生成各自的proto文件
        /// </summary>
        /// <param name="json">待转换的Json字符串</param>
        /// <param name="fileName">生成的消息名称和文件名</param>
        public static void GenerateFromJson(string json, string fileName)
        {
            // Builds a proto3 message named fileName from the members of a JSON object sample, in
            // package <FILENAME>Type, and writes it to proto/<fileName>.proto. Nested objects and
            // object arrays recurse into their own files named after the key. The field refers to
            // such a file as <KEY>Type.<key> and an import for it is added. Each fileName is
            // generated once per process; it is recorded before parsing, which also stops a
            // repeated key from recursing again.
            if (string.IsNullOrEmpty(json)) return;
            if (!generateFromJsonRecord.Contains(fileName)) generateFromJsonRecord.Add(fileName);
            else return;
            //构建字符串的容器
            List<string> strings = new List<string>();
            //注入总头
            strings.Add("syntax = " + '"' + "proto3" + '"' + ";" + NewLine);
            // The package name is the upper-cased fileName followed by Type, for example Item
            // gives ITEMType. Field lines for nested messages use the same spelling, so the two
            // must stay in step.
            strings.Add($"package {fileName.ToUpper()}Type;" + NewLine);
            //添加大括号
            strings.Add($"message {fileName} " + "{");

            try
            {
                // If the sample fails to parse, no file is written. The exception is swallowed
                // below, and the name stays recorded as done.
                var jobj = JObject.Parse(json);

                //转换字符串的临时容器

                string strOut = "";

                //下标变量
                //从1开始，每处理一个成员后自增
                int index = 1;

                // Tags follow the member order of the JSON object, starting at 1. index rises for
                // every member, so an empty array adds no field but still uses up its tag number.
                foreach (var item in jobj)
                {
                    string key = item.Key;
                    JToken value = item.Value;

                    //如果下一级为数组类型
                    if (value is JArray jArray)
                    {
                        // A plural key is made singular by dropping one trailing s, so Items
                        // becomes Item both as the field name and as the nested file name. The
                        // original key is not kept.
                        if (key.EndsWith("s")) key = key.Substring(0, key.Length - 1);
                        //包含子节点，表示这里是一个类
                        if (jArray.FirstOrDefault()?.HasValues ?? false)
                        {
                            //生成新的类型
                            GenerateFromJson(jArray.FirstOrDefault().ToString(), key);
                            // Reached when the first array element has child values; that element
                            // alone is the sample for the nested message. For
                            // {"Name":"a","Items":[{"X":1}]}, Name gives string Name = 1. Items
                            // writes Item.proto with int32 X = 1 and adds repeated ITEMType.Item
                            // Item = 2.
                            strOut = $"    repeated {key.ToUpper()}Type.{key} {key} = {index};";
                            strings.Add(strOut);
                            var strImport = $"import \"{key}.proto\";";
                            // Imports are inserted at position 2, after the syntax and package
                            // entries. The check keeps a second field of the same type from adding
                            // the line twice.
                            if (!strings.Contains(strImport + NewLine)) strings.Insert(2, strImport + NewLine);
                        }
                        else if (jArray.FirstOrDefault() is JValue arrValue)
                        {
                            // Only the first element of a scalar array is sampled. Integer maps to
                            // int32, Float to double, Boolean to bool, and anything else, dates
                            // included, to string.
                            string arrTypeName = "string";
                            if (arrValue.Type == JTokenType.Integer) arrTypeName = "int32";
                            else if (arrValue.Type == JTokenType.Float) arrTypeName = "double";
                            else if (arrValue.Type == JTokenType.Boolean) arrTypeName = "bool";
                            strOut = $"    repeated {arrTypeName} {key} = {index};";
                            strings.Add(strOut);
                        }
                    }
                    //继续判断Value类型
                    else
                    {
                        // A nested object becomes its own message file named after the key, which
                        // is not made singular here, and a single field of that type.
                        if (value is JObject jObject)
                        {
                            GenerateFromJson(jObject.ToString(), key);
                            strOut = $"    {key.ToUpper()}Type.{key} {key} = {index};";
                            strings.Add(strOut);
                            var strImport = $"import \"{key}.proto\";";
                            if (!strings.Contains(strImport + NewLine)) strings.Insert(2, strImport + NewLine);
                        }
                        else if (value is JValue jValue)
                        {
                            // The field type comes only from the sample value's JSON token type:
                            // Integer gives int32, Float double, String string and Boolean bool.
                            // Null and any other token give string.
                            string typeName = "";
                            if (jValue.Type == JTokenType.Integer) typeName = "int32";
                            else if (jValue.Type == JTokenType.Float) typeName = "double";
                            else if (jValue.Type == JTokenType.String) typeName = "string";
                            else if (jValue.Type == JTokenType.Boolean) typeName = "bool";
                            else if (jValue.Type == JTokenType.Null) typeName = "string";
                            else typeName = "string";
                            strOut = $"    {typeName} {key} = {index};";
                            strings.Add(strOut);
                        }
                    }
                    index++;
                }
                //生成末尾的花括号
                strings.Add("}");
                //连接成一个完整的字符串
                var strRes = string.Join(NewLine, strings);
                // The file is written only when it is missing; an existing file with that name is
                // left as it is.
                var fileAbstractPath = AppDomain.CurrentDomain.BaseDirectory + $"\\proto\\{fileName}.proto";
                if (!System.IO.File.Exists(fileAbstractPath))
                {
                    System.IO.File.Create(fileAbstractPath).Dispose();
                    using (FileStream fs = System.IO.File.OpenWrite(fileAbstractPath))
                    {
                        byte[] data = System.Text.Encoding.UTF8.GetBytes(strRes);
                        fs.Write(data, 0, data.Length);
                        fs.Flush();
                        fs.Close();
                    }
                }
                else
                {
                    string prefix = $"message {fileName} " + "{";
                    string fileText = System.IO.File.ReadAllText(fileAbstractPath);
                    if (!fileText.Contains(prefix))
                    {
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// True only for a closed List&lt;T&gt; itself. Types derived from List&lt;T&gt; and other
        /// generic collections do not match.
        /// </summary>
        public static bool IsGenericList(Type oType)
        {
            return oType.IsGenericType &&
                    (oType.GetGenericTypeDefinition() == typeof(List<>));
        }
        /// <summary>
        /// 生成类型对应的proto描述文本
        /// </summary>
        /// <param name="typeInner">需要导出的类型</param>
        /// <param name="needImport">需要导入的其他proto文件语句</param>
        /// <param name="force">未标注ProtoMember的属性也导出</param>
        /// <param name="onlyMessage">只生成消息部分，不生成文件头</param>
        public static string GetProt(Type typeInner, ref List<string> needImport, bool force = false, bool onlyMessage = false)
        {

            #region 配置文件头部信息
            //根据外部传入的类型
            //生成对应的proto描述
            var type = typeInner;


            // Renders one enum or message block for typeInner, with syntax, package and imports in
            // front when onlyMessage is false. Here fileName is the namespace stem, and the type
            // itself is queued under it first so GenerateReference knows its file is needed. Every
            // non-scalar property type met below is queued too.
            var fileName = GetNamespaceShort(typeInner.Namespace);

            if (Exists(fileName, typeInner) == false)
            {
                NeedCreateProtoInfos.Add(new NeedCreateProtoInfo()
                {
                    NS = fileName,
                    Type = typeInner
                });
            }

            //构建字符串的容器
            var strings = new List<string>();

            // The package is the full .NET namespace, which is also how fields in other files
            // refer to these types.
            if (!onlyMessage)
            {
                //注入总头
                strings.Add("syntax = " + '"' + "proto3" + '"' + ";" + NewLine);

                strings.Add($"package {type.Namespace};" + NewLine);
            }

            //添加大括号

            var typeComment = GetTypeComments(typeInner);
            // When the XML docs give a summary, it is written as a // line right above the enum or
            // message header, in the same list entry.
            if (typeInner.IsEnum)
            {
                if (typeComment != "") strings.Add("//" + typeComment + NewLine + $"enum {type.Name} " + "{");
                else strings.Add($"enum {type.Name} " + "{");
            }
            else
            {
                if (typeComment != "") strings.Add("//" + typeComment + NewLine + $"message {type.Name} " + "{");
                else strings.Add($"message {type.Name} " + "{");
            }
            #endregion

            #region 添加子类型信息
            List<(string, Type)> msgs = new List<(string, Type)>();
            string needAddString;
            if (typeInner.IsEnum)
            {
                int index = 0;
                string strOut = "";
                // Enum members are written with their numeric values, converted to the underlying
                // type, and not with a running index. For example, a member Idle declared as 3 is
                // written Idle = 3.
                foreach (var name in Enum.GetValues(typeInner))
                {
                    var propComment = GetEnumComments(typeInner, name.ToString());
                    strOut = $"    {name} = {Convert.ChangeType(name, Enum.GetUnderlyingType(typeInner))};" + (propComment == "" ? "" : " //" + propComment);
                    strings.Add(strOut);
                    index++;
                }
            }
            else
            {
                //取出类型的全部属性
                var validProps = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);

                #region 局部变量声明
                //proto的容器
                int index = 0;
                string strOut = "";

                #endregion

                // Properties come in reflection order, so with force set the implicit tags 1, 2, 3
                // follow that order. A property with ProtoMember keeps its own Tag, and index
                // grows only for unmarked properties.
                foreach (var prop in validProps)
                {
                    Type subType = prop.PropertyType;
                    if (prop.CanRead == false) continue;
                    var protoMember = Attribute.GetCustomAttribute(prop, typeof(ProtoMemberAttribute)) as ProtoMemberAttribute;
                    if ((protoMember == null) && !force) continue;
                    string typeName = subType.FullName;
                    string varName = prop.Name;

                    int tag;
                    if (protoMember == null)
                    {
                        tag = ++index;
                    }
                    else tag = protoMember.Tag;

                    bool repeated = false;
                    // Arrays, IEnumerable<object> types and List<T> become repeated fields of
                    // their element type.
                    if (subType.IsArray)
                    {
                        typeName = subType.GetElementType().FullName;
                        subType = subType.GetElementType();
                        repeated = true;
                    }
                    else if (typeof(IEnumerable<object>).IsAssignableFrom(subType))
                    {
                        typeName = subType.GenericTypeArguments[0].FullName;
                        subType = subType.GenericTypeArguments[0];
                        repeated = true;
                    }
                    else if (IsGenericList(subType))
                    {
                        typeName = subType.GenericTypeArguments[0].FullName;
                        subType = subType.GenericTypeArguments[0];
                        repeated = true;
                    }
                    // A type that is still generic after that is replaced by its first type
                    // argument. For example, int? becomes System.Int32 and is then written as
                    // int32; List<int?> becomes repeated int32.
                    if (subType.GenericTypeArguments?.Count() > 0)
                    {
                        typeName = subType.GenericTypeArguments[0].FullName;
                        subType = subType.GenericTypeArguments[0];
                    }

                    string comments = GetPropertyComments(typeInner, prop);
                    if (comments == "")
                    {
                        var splitRes = typeInner.FullName.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        if (splitRes.Count > 0)
                        {
                            splitRes[splitRes.Count - 1] = "I" + splitRes[splitRes.Count - 1];
                            var strRes = string.Join(".", splitRes);
                            foreach (var assemblyName in innerAssemblies)
                            {
                                // The first assembly in which this name resolves is used, even if
                                // its docs hold no comment for the property.
                                var newType = Type.GetType(strRes + "," + assemblyName);
                                if (newType != null)
                                {
                                    comments = GetPropertyComments(newType, prop);
                                    break;
                                }
                            }
                        }
                    }

                    if (TypeNameMapping.ContainsKey(typeName))
                    {
                        // Scalar fields are written with their proto type. For example, a
                        // List<string> property Marks that is the second unmarked property gives
                        // repeated string Marks = 2;.
                        strOut = $"    {(repeated ? "repeated " : "")}{TypeNameMapping[typeName]} {varName} = {tag};" + (comments == "" ? "" : " //" + comments);
                    }
                    else
                    {
                        Type outerType2 = null;
                        if (innerAssemblies.Where(x => subType.Assembly.FullName.Contains(x)).Any())
                            outerType2 = subType;
                        else outerType2 = subType;
                        // Non-scalar fields refer to a message by name. A type from another
                        // namespace also needs an import of its stem file; the import is recorded
                        // in needImport and, in full mode, placed right after the header lines.
                        var ns = GetNamespaceShort(outerType2.Namespace);
                        var path = '.' + ns;
                        string curPathText = $"import \"{ns}.proto\";";
                        if (outerType2.Namespace != typeInner.Namespace)
                        {
                            needImport.Add(curPathText);
                            if (!onlyMessage)
                            {
                                if (!strings.Contains(curPathText + NewLine)) strings.Insert(2, curPathText + NewLine);
                            }
                        }

                        // Queuing here is what makes GenerateReference produce files for the types
                        // met while rendering.
                        if (Exists(ns, outerType2) == false)
                        {
                            NeedCreateProtoInfos.Add(new NeedCreateProtoInfo()
                            {
                                NS = ns,
                                Type = outerType2
                            });
                        }

                        // A reference to another namespace is qualified with that full .NET
                        // namespace, which matches the package line written for that namespace's
                        // file. A reference within the same namespace uses the bare name.
                        if (outerType2.Namespace != typeInner.Namespace)
                        {
                            strOut = $"    {(repeated ? "repeated " : "")}{outerType2.Namespace}.{subType.Name} {varName} = {tag};" + (comments == "" ? "" : " //" + comments);
                        }
                        else
                        {
                            strOut = $"    {(repeated ? "repeated " : "")}{subType.Name} {varName} = {tag};" + (comments == "" ? "" : " //" + comments);
                        }
                    }


                    strings.Add(strOut);
                }
            }
            // Closes the block. Entries are joined with line breaks, and the header entries
            // already end in one, which leaves blank lines after syntax and package.
            strings.Add("}");
            needAddString = String.Join(NewLine, strings);
            #endregion

            return needAddString;
        }
        #endregion

        #region 生成注释
        /// <summary>
        /// 状态改变的原因
        /// </summary>
        public class StatusChangedInfo
        {
            public string AgvName { get; set; }
            public string AgvOn { get; set; }
            public double Angle { get; set; }
            public string TaskID { get; set; }
            public string Time { get; set; }
            public string BlockReason { get; set; }
            public string Detail { get; set; }
            public double Percent { get; set; }
            public bool Waiting { get; set; }
        }

        /// <summary>
        /// 保存生成XML文件时必要的对象数据
        /// </summary>
        public class MemberXmlInfo
        {
            /// <summary>
            /// 方法或Set属性的参数定义类
            /// </summary>
            public class ParamDefine
            {
                string name = null;
                /// <summary>
                /// 参数的名称
                /// </summary>
                public string Name { get => name; set => name = value; }
                string comment = null;
                /// <summary>
                /// 参数的描述说明
                /// </summary>
                public string Comment { get => comment; set => comment = value; }
                public ParamDefine(string name, string comment)
                {
                    this.name = name;
                    this.comment = comment;
                }
            }
            public class EventParaInfo
            {
                string paraName = null;
                public string ParaName { get => paraName; set => paraName = value; }
                XElement paraComment = null;
                public XElement ParaComment { get => paraComment; set => paraComment = value; }
                List<MemberXmlInfo> paraMemberInfo = null;
                public List<MemberXmlInfo> ParaMemberInfo { get => paraMemberInfo; set => paraMemberInfo = value; }
                Type paraType = null;
                public Type ParaType { get => paraType; set => paraType = value; }
            }
            /// <summary>
            /// Set by the Name setter to the last dotted segment before any parameter list, for
            /// example Method for M:Ns.Cls.Method(System.String).
            /// </summary>
            string singleName = null;
            public string SingleName { get => singleName; set => singleName = value; }
            /// <summary>
            /// Holds the member kind prefix that GetWholeInfoFromXmlMember cuts from the name
            /// attribute, such as T, P, F or M.
            /// </summary>
            public string Type
            {
                get { return type; }
                set { type = value; }
            }
            /// <summary>
            /// 方法或属性注释的摘要
            /// </summary>
            public string Summary
            {
                // When filled by GetWholeInfoFromXmlMember, leading and trailing spaces and line
                // breaks are already trimmed.
                get { return summary; }
                set { summary = value; }
            }
            /// <summary>
            /// 方法或属性的参数类
            /// </summary>
            public List<ParamDefine> Param
            {
                // Filled in document order, one entry per param element. An entry without a name
                // attribute gets an empty name.
                get { return param; }
                set { param = value; }
            }
            public string ReturnsComment
            {
                get { return returnsComment; }
                set { returnsComment = value; }
            }
            public string Remarks
            {
                get { return remarks; }
                set { remarks = value; }
            }

            /// <summary>
            /// Setting Name also derives KeyName, ChildName and SingleName. For
            /// M:Ns.Cls.Method(System.String), KeyName is Ns.Cls.Method(System.String), the part
            /// before ( is Ns.Cls.Method, ChildName becomes Cls.Method and SingleName becomes
            /// Method. A name without a colon only sets Name. Name must not be set to null.
            /// </summary>
            public string Name
            {
                get { return name; }
                set
                {
                    name = value;
                    if (name.Contains(":"))
                    {
                        string[] namePairs = name.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        // With fewer than two parts, KeyName keeps its earlier value and the
                        // remaining steps work from that.
                        if (namePairs.Length >= 2) keyName = namePairs[1];
                        string tempStr = "";
                        if (keyName.Contains("("))
                        {
                            tempStr = keyName.Substring(0, keyName.IndexOf("("));
                        }
                        else
                        {
                            tempStr = keyName;
                        }
                        if (tempStr.Contains("."))
                        {
                            string childType = tempStr.Substring(0, tempStr.LastIndexOf("."));
                            // Only the last segment of the declaring type is kept, so outer
                            // namespaces do not appear in ChildName.
                            if (childType.Contains(".")) childType = childType.Substring(childType.LastIndexOf(".") + 1);
                            childName = childType + tempStr.Substring(tempStr.LastIndexOf("."));
                            try
                            {
                                SingleName = tempStr.Substring(tempStr.LastIndexOf(".") + 1);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            private string type = "";
            /// <summary>
            /// 字段或类型成员的名称
            /// </summary>
            string keyName = "";
            public string KeyName
            {
                get { return keyName; }
                set { keyName = value; }
            }
            private string summary = "";
            private string returnsComment = "";
            private string remarks = "";
            string name = "";

            /// <summary>
            /// 如果是方法，则为子类型，用于搜索响应的注释信息
            /// </summary>
            string childName = "";
            /// <summary>
            /// The declaring type's short name plus the member name, as derived by the Name setter.
            /// </summary>
            public string ChildName { get => childName; set => childName = value; }
            string returnStr = "";
            public string ReturnStr { get => returnStr; set => returnStr = value; }

            /// <summary>
            /// Pairs a parameter's short type name, without namespace, with its name. MI fills
            /// these in declaration order.
            /// </summary>
            public class MethodParamPair
            {
                string paramTypeName = null;
                public string ParamTypeName { get => paramTypeName; set => paramTypeName = value; }
                string paramName = null;
                public string ParamName { get => paramName; set => paramName = value; }
                public MethodParamPair(string paramTypeName, string paramName)
                {
                    this.paramTypeName = paramTypeName;
                    this.paramName = paramName;
                }
            }
            List<MethodParamPair> mppList = null;
            public List<MethodParamPair> MppList { get => mppList; set => mppList = value; }

            #region 方法
            private List<ParamDefine> param = new List<ParamDefine>();
            MethodBase mi = null;
            /// <summary>
            /// 对应的MethodInfo对象，和字段二选一
            /// </summary>
            public MethodBase MI
            {
                // Setting MI rebuilds MppList from the method's parameters. Setting null leaves
                // the previous MppList as it was.
                get { return mi; }
                set
                {
                    mi = value;
                    if (mi != null)
                    {
                        MppList = new List<MethodParamPair>();
                        foreach (var paraPair in mi.GetParameters())
                        {
                            MppList.Add(new MethodParamPair(paraPair.ParameterType.Name, paraPair.Name));
                        }
                    }
                }
            }
            #endregion

            #region 枚举
            /// <summary>
            /// 附加的枚举成员，也可以调用枚举成员的反射得到列表
            /// </summary>
            public List<string> EnumStrList { get; set; }

            #endregion

            #region 嵌套类
            /// <summary>
            /// 嵌套类型
            /// </summary>
            public Type NestedType { get; set; }

            #endregion

            #region 属性信息
            /// <summary>
            /// 属性信息
            /// </summary>
            public PropertyInfo PropertyInfo { get; set; }
            /// <summary>
            /// 属性类型
            /// </summary>
            public Type PropertyType { get; set; }
            /// <summary>
            /// 属性名称
            /// </summary>
            public string PropertyName { get; set; }
            /// <summary>
            /// 属性的返回类型的注释，在Returns注释属性中标注
            /// </summary>
            public Type ReturnType { get; set; }

            #endregion

            #region 示例
            /// <summary>
            /// 属性示例信息
            /// </summary>
            public string Example { get; set; }
            /// <summary>
            /// 示例代码
            /// </summary>
            public string Code { get; set; }
            #endregion

            #region 构造函数
            public ConstructorInfo ConstructorInfo { get; set; }

            #endregion

            #region 方法
            /// <summary>
            /// 方法
            /// </summary>
            public MethodInfo MethodInfo { get; set; }
            #endregion

            #region 事件
            /// <summary>
            /// 事件信息
            /// </summary>
            public EventInfo EventInfo { get; set; }
            public List<EventParaInfo> EventParaInfoList { get; set; }
            public Type EventHandlerType { get; set; }
            #endregion
        }
        /// <summary>
        /// 字典用于保存XMLDOC的XDocument对象
        /// </summary>
        public static Dictionary<string, XDocument> XMLDocMapping = new Dictionary<string, XDocument>();

        /// <summary>
        /// 得到类型的注释
        /// </summary>
        public static string GetTypeComments(Type propertyType)
        {
            // Returns the summary of the type's T: entry from the XML doc file next to the
            // application, or an empty string. Only types from assemblies whose full name contains
            // one of innerAssemblies are looked up. Each file is parsed once and kept in
            // XMLDocMapping. A missing file is not cached, so its existence is checked again on
            // every call.
            string strXmlDoc = "";
            if (innerAssemblies.Where(x => propertyType.Assembly.FullName.Contains(x)).Any())
            {
                var filePath = AppDomain.CurrentDomain.BaseDirectory + "\\" + propertyType.Assembly.GetName().Name + ".xml";
                XDocument doc = null;
                if (XMLDocMapping.ContainsKey(filePath))
                {
                    doc = XMLDocMapping[filePath];
                }
                else
                {
                    if (File.Exists(filePath))
                    {
                        doc = XDocument.Load(filePath);
                        XMLDocMapping.Add(filePath, doc);
                    }
                }
                List<XElement> list = new List<XElement>();
                string name = "";
                // Nested types use + in FullName but . in XML doc names, so Outer+Inner is
                // searched as Outer.Inner.
                if (propertyType.FullName != "" && propertyType.FullName.Contains("+"))
                    name = propertyType.FullName.Replace("+", ".");
                else
                    name = propertyType.FullName;
                // SearchWholeElements matches by substring, so T:Ns.Item also finds T:Ns.ItemInfo.
                // The first match in document order is the one used.
                if (doc != null) SearchWholeElements(doc.Root, list, $"{"T"}:{name}");

                if (list.Count > 0)
                {
                    var memberInfo = GetWholeInfoFromXmlMember(list.FirstOrDefault().ToString());
                    strXmlDoc = memberInfo.Summary;
                }
            }
            // Backslashes and slashes become underscores and stars are dropped, so the text holds
            // no slash at all once it is placed after // in a proto line.
            strXmlDoc = strXmlDoc.Replace("\\", "_");
            strXmlDoc = strXmlDoc.Replace("/", "_");
            strXmlDoc = strXmlDoc.Replace("*", "");
            return strXmlDoc;
        }
        /// <summary>
        /// Same lookup as GetTypeComments, but for one enum member through its F: entry, for
        /// example F:Ns.Mode.Auto for value Auto of Ns.Mode. _val is the member name as produced by
        /// ToString on the enum value.
        /// </summary>
        public static string GetEnumComments(Type type, string _val)
        {
            string strXmlDoc = "";
            if (innerAssemblies.Where(x => type.Assembly.FullName.Contains(x)).Any())
            {
                var filePath = AppDomain.CurrentDomain.BaseDirectory + "\\" + type.Assembly.GetName().Name + ".xml";
                XDocument doc = null;
                if (XMLDocMapping.ContainsKey(filePath))
                {
                    doc = XMLDocMapping[filePath];
                }
                else
                {
                    if (File.Exists(filePath))
                    {
                        doc = XDocument.Load(filePath);
                        XMLDocMapping.Add(filePath, doc);
                    }
                }
                List<XElement> list = new List<XElement>();
                var name = type.FullName.Replace("+", ".") + "." + _val;
                if (doc != null) SearchWholeElements(doc.Root, list, $"{"F"}:{name}");

                if (list.Count > 0)
                {
                    var memberInfo = GetWholeInfoFromXmlMember(list.FirstOrDefault().ToString());
                    strXmlDoc = memberInfo.Summary;
                }
            }
            strXmlDoc = strXmlDoc.Replace("\\", "_");
            strXmlDoc = strXmlDoc.Replace("/", "_");
            strXmlDoc = strXmlDoc.Replace("*", "");
            return strXmlDoc;
        }
        public static string GetPropertyComments(Type type, PropertyInfo propertyInfo)
        {
            string strXmlDoc = "";
            if (innerAssemblies.Where(x => type.Assembly.FullName.Contains(x)).Any())
            {
                var filePath = AppDomain.CurrentDomain.BaseDirectory + "\\" + type.Assembly.GetName().Name + ".xml";
                XDocument doc = null;
                if (XMLDocMapping.ContainsKey(filePath))
                {
                    doc = XMLDocMapping[filePath];
                }
                else
                {
                    if (File.Exists(filePath))
                    {
                        doc = XDocument.Load(filePath);
                        XMLDocMapping.Add(filePath, doc);
                    }
                }
                List<XElement> list = new List<XElement>();
                var name = type.FullName.Replace("+", ".") + "." + propertyInfo.Name;
                if (doc != null) SearchWholeElements(doc.Root, list, $"{"P"}:{name}");
                if (list.Count > 0)
                {
                    var memberInfo = GetWholeInfoFromXmlMember(list.FirstOrDefault().ToString());
                    strXmlDoc = memberInfo.Summary;
                }
                else
                {
                    try
                    {
                        var splitRes = type.FullName.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        if (splitRes.Count > 0)
                        {
                            splitRes[splitRes.Count - 1] = "I" + splitRes[splitRes.Count - 1];
                            var strRes = string.Join(".", splitRes);
                            name = strRes.Replace("+", ".") + "." + propertyInfo.Name;
                            SearchWholeElements(doc.Root, list, $"{"P"}:{name}");
                            if (list.Count > 0)
                            {
                                var memberInfo = GetWholeInfoFromXmlMember(list.FirstOrDefault().ToString());
                                strXmlDoc = memberInfo.Summary;
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            strXmlDoc = strXmlDoc.Replace("\\", "_");
            strXmlDoc = strXmlDoc.Replace("/", "_");
            strXmlDoc = strXmlDoc.Replace("*", "");
            return strXmlDoc;
        }
        /// <summary>
        /// 解析XML元素,测试采集备用
        /// </summary>
        public static void SearchWholeElements(XElement root, List<XElement> list, string name)
        {
            // Depth-first walk over every descendant of root. Each element whose first attribute
            // contains name is appended, so matches arrive in document order and the walk does not
            // stop at the first one. Only the first attribute is tested.
            if (list == null)
            {
                list = new List<XElement>();
            }

            var children = root.Elements();
            foreach (var item in children)
            {
                if (item.FirstAttribute != null)
                {
                    if (item.FirstAttribute.Value.Contains(name))
                        list.Add(item);
                }
                SearchWholeElements(item, list, name);
            }
        }
        /// <summary>
        /// 递归解析子结点
        /// </summary>
        public static XElement SearchElements(XElement ele, string name)
        {
            // Returns the first member element whose first attribute equals name exactly,
            // searching depth first. An element that has attributes but is not a member is skipped
            // along with its whole subtree; elements without attributes are searched into.
            var children = ele.Elements();
            foreach (var item in children)
            {
                if (item.FirstAttribute != null)
                {
                    if (item.Name.LocalName != "member")//一般是member
                    {
                        continue;
                    }
                    if (item.FirstAttribute.Value == name)
                    {
                        return item;
                    }
                }
                var tempItem = SearchElements(item, name);
                if (tempItem != null) return tempItem;
            }
            return null;
        }
        /// <summary>
        /// 将XmlMember结点解析为MemberInfo类型
        /// 一个结点对应一个MemberInfo
        /// </summary>
        public static MemberXmlInfo GetWholeInfoFromXmlMember(string member)
        {
            // Parses the markup of one member element and copies its direct children into a new
            // MemberXmlInfo: summary, param, returns, remarks, example and code. Tags nested
            // inside these are flattened to their text by XElement.Value. The element must have a
            // first attribute, which is normally name.
            var element = XElement.Parse(member);
            var nameStr = element.FirstAttribute.Value;
            string strFrontType = "";
            // The kind prefix is the text before the first colon, for example P for
            // P:Ns.Station.Mark.
            if (nameStr != "" && nameStr.Contains(":"))
            {
                strFrontType = nameStr.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[0];
            }

            var mi = new MemberXmlInfo();
            mi.Type = strFrontType;
            // Assigning Name runs its setter, which derives KeyName, ChildName and SingleName from
            // the same string.
            mi.Name = element.FirstAttribute.Value;
            foreach (var ele in element.Elements())
            {
                if (ele.Name == "summary")
                {
                    var strSummary = ele.Value;
                    // Trims leading line breaks and spaces one character at a time. The loop stops
                    // at length 1, so a one-character summary is kept even if it is a space. Tabs
                    // are not trimmed.
                    while (true)
                    {
                        if (strSummary.Length > 1)
                        {
                            if (strSummary.StartsWith("\n"))
                            {
                                strSummary = strSummary.Substring(1);
                            }
                            else if (strSummary.StartsWith("\r"))
                            {
                                strSummary = strSummary.Substring(1);
                            }
                            else if (strSummary.StartsWith(" "))
                            {
                                strSummary = strSummary.Substring(1);
                            }
                            else break;
                        }
                        else break;
                    }
                    // Same trimming at the end of the text, with the same stop at one character.
                    while (true)
                    {
                        if (strSummary.Length > 1)
                        {
                            if (strSummary.EndsWith("\n"))
                            {
                                strSummary = strSummary.Substring(0, strSummary.Length - 1);
                            }
                            else if (strSummary.EndsWith("\r"))
                            {
                                strSummary = strSummary.Substring(0, strSummary.Length - 1);
                            }
                            else if (strSummary.EndsWith(" "))
                            {
                                strSummary = strSummary.Substring(0, strSummary.Length - 1);
                            }
                            else break;
                        }
                        else break;
                    }
                    mi.Summary = strSummary;
                }
                // Each param element adds one entry, in order.
                if (ele.Name == "param")
                {
                    if (ele.FirstAttribute != null && ele.FirstAttribute.Value != "")
                        mi.Param.Add(new ParamDefine(ele.FirstAttribute.Value, ele.Value));
                    else
                        mi.Param.Add(new ParamDefine("", ele.Value));
                }
                if (ele.Name == "returns")
                {
                    mi.ReturnsComment = ele.Value;
                }
                if (ele.Name == "remarks")
                {
                    mi.Remarks = ele.Value;
                }
                if (ele.Name == "example")
                {
                    mi.Example = ele.Value;
                }
                // Only a code element directly under member is read here. A code element inside
                // example stays part of Example's text.
                if (ele.Name == "code")
                {
                    mi.Code = ele.Value;
                }
            }
            return mi;
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// 根据条件得到地图对象
        /// </summary>
        /// <param name="type">枚举详见定义</param>
        /// <param name="id">查找的ID</param>
        public static IItem GetItem(TransferItemPropertyTypeEnum type, Guid id)
        {
            // Agv searches only Model.Instance.Agvs; every other enum value searches
            // Model.Instance.Items. Returns null when no ID matches.
            if (type == TransferItemPropertyTypeEnum.Agv)
            {
                return Model.Instance.Agvs.Where(x => x.ID == id).FirstOrDefault();
            }
            else return Model.Instance.Items.Where(x => x.ID == id).FirstOrDefault();
        }
        public static void TransferGlobalProperty(string str)
        {
            // Copies eight switches and the scale from a JSON object into Model.Instance in a
            // fixed order. Every key must be present: a missing one throws and leaves the later
            // settings unchanged.
            var jobj = JObject.Parse(str);
            Model.Instance.EnableCollisionArea = jobj["EnableCollisionArea"].ToObject<bool>();
            Model.Instance.EnablePush = jobj["EnablePush"].ToObject<bool>();
            Model.Instance.CollisionOnlyByPlan = jobj["CollisionOnlyByPlan"].ToObject<bool>();
            Model.Instance.Scale = jobj["Scale"].ToObject<double>();
            Model.Instance.DontRoutingTest = jobj["DontRoutingTest"].ToObject<bool>();
            Model.Instance.UseHardwareAcc = jobj["UseHardwareAcc"].ToObject<bool>();
            Model.Instance.EnablePocketLine = jobj["EnablePocketLine"].ToObject<bool>();
            Model.Instance.EnableSameDirectionRatio = jobj["EnableSameDirectionRatio"].ToObject<bool>();
            Model.Instance.EnableResPoint = jobj["EnableResPoint"].ToObject<bool>();
        }
        #endregion

        #region 杂项

        /// <summary>
        /// Turns a namespace into a file stem. Segments are lower-cased, cut to 32 characters each
        /// and joined with underscores, so CommonStruct.Models gives commonstruct_models. str must
        /// not be null.
        /// </summary>
        public static string GetNamespaceShort(string str)
        {
            var arr = str.Split('.', StringSplitOptions.RemoveEmptyEntries);
            var strRes = arr.Select(x => new string(x.ToLower().Take(32).ToArray()));
            return string.Join("_", strRes);
        }
        #endregion
        /// <summary>
        /// Sets up the log file, then either connects to the host or replays saved files, and
        /// finally stays in a watchdog loop until the host process disappears.
        /// </summary>
        public static void Main(string[] args)
        {
            //创建日志存储路径
            if (string.IsNullOrEmpty(LogDirPathName))
            {
                // One log file per run, named yyyyMMdd_HHmmss.log after the start time, in a log
                // folder under the base directory that is created when missing.
                LogDirPathName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log";
                LogDirPathPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log", LogDirPathName);
                if (!Directory.Exists(System.IO.Path.GetDirectoryName(LogDirPathPath))) Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LogDirPathPath));
            }
            if (!TestLog)
            {
                //建立进程之间的通信
                MainAsync();
                // Once a second, fetches the same settings TransferGlobalProperty reads, each by
                // its property name through AccessHelper.GetProperty, and stores them on
                // Model.Instance. The loop has no break, so it lasts as long as the process.
                _ = Task.Run(async () =>
                {
                    while (true)
                    {
                        DateTime dtNow = DateTime.Now;
                        Model.Instance.EnableCollisionArea = AccessHelper.GetProperty<bool>(nameof(Model.Instance.EnableCollisionArea));
                        var duration = dtNow.Subtract(DateTime.Now).Duration();
                        double minStart = duration.TotalMinutes;
                        Model.Instance.EnablePush = AccessHelper.GetProperty<bool>(nameof(Model.Instance.EnablePush));
                        Model.Instance.CollisionOnlyByPlan = AccessHelper.GetProperty<bool>(nameof(Model.Instance.CollisionOnlyByPlan));
                        Model.Instance.Scale = AccessHelper.GetProperty<double>(nameof(Model.Instance.Scale));
                        Model.Instance.DontRoutingTest = AccessHelper.GetProperty<bool>(nameof(Model.Instance.DontRoutingTest));
                        Model.Instance.UseHardwareAcc = AccessHelper.GetProperty<bool>(nameof(Model.Instance.UseHardwareAcc));
                        Model.Instance.EnablePocketLine = AccessHelper.GetProperty<bool>(nameof(Model.Instance.EnablePocketLine));
                        Model.Instance.EnableSameDirectionRatio = AccessHelper.GetProperty<bool>(nameof(Model.Instance.EnableSameDirectionRatio));
                        Model.Instance.EnableResPoint = AccessHelper.GetProperty<bool>(nameof(Model.Instance.EnableResPoint));
                        await Task.Delay(1000);
                    }
                });
            }
            else
            {
                // Replay mode. Builds the map from a saved map file in the tasks folder and places
                // two vehicles on fixed station marks. It then runs every file whose name starts
                // with Task, in the order Directory.GetFiles returns them, waiting for each
                // CreateTaskStatic call to finish.
                if (string.IsNullOrEmpty(TestLogPath))
                {
                    var testLogPath = AppDomain.CurrentDomain.BaseDirectory + "\\tasks\\Map-2025-04-11-15-04-49.json";
                    var strMap = File.ReadAllText(testLogPath);
                    Global.CreateMapFunc(strMap);
                    if (Model.Instance.EnableLog) LogInfoFactory(DirectionEnum.KernelToShell, ClassifyEnum.Return, "GetMapAsync", strMap);

                    Debug.WriteLine("地图建立完成");

                    //先生成2台AGV,并赋予其实际位置
                    ClientFunc.ChangeAgvOnStatic("14", "11-43-11").GetAwaiter().GetResult();
                    ClientFunc.ChangeAgvOnStatic("16", "11-48-11").GetAwaiter().GetResult();
                    var files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "\\tasks\\");
                    int i = 0;
                    foreach (var file in files)
                    {
                        if (System.IO.Path.GetFileName(file).StartsWith("Task"))
                        {
                            var curFile = file;
                            var taskJson = File.ReadAllText(curFile);
                            Debug.WriteLine($"执行第{i}个任务");
                            ClientFunc.CreateTaskStatic(taskJson).GetAwaiter().GetResult();
                            i++;
                        }
                    }
                }
            }

            // Watchdog: once a second, looks for a process with the expected name, compared
            // without regard to case. In live mode its absence ends the loop, after which Main
            // disposes ServerRPC and returns.
            while (true)
            {
                //宿主进程不存在时，该服务自动退出
                var processes = Process.GetProcesses();
                var processExe = processes.Where(x => x.ProcessName.ToLower() == "BradeZo".ToLower()).FirstOrDefault();
                if (processExe == null && !TestLog)
                {
                    //退出程序
                    break;
                }

                // The vehicle dump is ordered by name so successive snapshots line up.
                if (TestConsole)
                {
                    foreach (var agv in Model.Instance.Agvs.OrderBy(x => x.Name))
                    {
                        Debug.WriteLine(agv.ToString());
                    }
                    Debug.WriteLine(Environment.NewLine);
                    Debug.WriteLine(Environment.NewLine);
                }
                Thread.Sleep(1000);
            }

            //应用退出，服务终止，释放掉RPC句柄
            ServerRPC?.Dispose();
        }
        /// <summary>
        /// Tears down the current map state in a fixed order. The model is marked not ready before
        /// it is disposed, then the analysis singleton is disposed and the static helpers are
        /// rebuilt. Reload calls this before asking the host for a new map.
        /// </summary>
        public static void Dispose()
        {
            Model.Instance.MapIsReady = false;
            Model.Instance.Dispose();
            MapAnalysisInfo.Instance.Dispose();
            MapAnalysisInfo.Rebuild();
            MovementModuleGlobal.Rebuild();
            RouteAPICollection.Rebuild();
        }
        /// <summary>
        /// Contract for calls this process makes to the host over the ServerFunc pipe.
        /// StreamJsonRpc sends calls by method name, so the names and parameter lists must match
        /// the host's targets.
        /// </summary>
        public interface IServerFunc
        {
            /// <summary>
            /// 用于获取地图对象
            /// </summary>
            Task<string> GetMapAsync();
            /// <summary>
            /// 用于获取直接调用Shell程序的结果
            /// </summary>
            Task<string> GetPropertiesAsync(string message);
            /// <summary>
            /// 用于版本1，判断是否是用了新路径
            /// </summary>
            /// <param name="cacheRoute">用于弹出路径</param>
            /// <param name="curRoute">用于压入路径</param>
            Task GenerateNewRoute(string cacheRoute, string curRoute);

            /// <summary>
            /// 确定新路段
            /// </summary>
            Task CallEnterNewRouteItemAsync(string message);
            /// <summary>
            /// 调用任务结束
            /// </summary>
            Task CallTaskFinishedAsync(string message);
            /// <summary>
            /// 调用路径结束
            /// </summary>
            Task CallRouteFinishedAsync(string message);
            /// <summary>
            /// 来自客户端创建的任务
            /// </summary>
            Task CallCreateTaskFromClientAsync(string message);
            /// <summary>
            /// 通知客户端和Shell端AGV的状态发生改变
            /// </summary>
            Task CallWaitingChangedAsync(string message);
            /// <summary>
            /// 通知客户端AGV的路线发生改变
            /// </summary>
            Task CallRouteInfoChanged(string message);
        }

        /// <summary>
        /// Contract for calls the host makes into this process. ClientFunc implements it, and the
        /// ClientFunc pipe also exposes ClientFunc's other public instance methods, such as
        /// CallMethod.
        /// </summary>
        public interface IClientFunc
        {
            /// <summary>
            /// 加载地图
            /// </summary>
            Task Reload();
            /// <summary>
            /// 获取并处理Shell程序传递过来的任务
            /// </summary>
            Task CreateTask(string message);
            /// <summary>
            /// 改变AGV所在
            /// </summary>
            /// <param name="position">AGV所在的位置</param>
            Task ChangeAgvOn(string agv, Point position);
            /// <summary>
            /// 让作为路段1的AGV进入路段1
            /// </summary>
            Task<string> EnterNewRouteItem(string agvName, string mark);
            /// <summary>
            /// 结束AGV所在的路线
            /// </summary>
            Task<bool> KillAllRoute(string agvName);
            /// <summary>
            /// 添加AGV
            /// </summary>
            Task<bool> AddAgv(string message);
            /// <summary>
            /// 设置Item类型属性
            /// </summary>
            Task<bool> SetItemProperty(string message);
            /// <summary>
            /// 根据Agv名称查找其对应的任务
            /// </summary>
            Task<string> QueryTask(string agvName);
            /// <summary>
            /// 根据TaskID查找任务
            /// </summary>
            Task<string> QueryTask(Guid taskID);
            /// <summary>
            /// 根据TaskID,查找全局任务
            /// </summary>
            Task<string> QueryTaskGlobal(string taskID);
            /// <summary>
            /// 删除Agv的所有任务
            /// </summary>
            Task<bool> KillAgvAllTasks(string agvName);
            /// <summary>
            /// 删除Agv的指定任务
            /// </summary>
            Task<bool> KillAgvTaskByID(string agvName, Guid taskID);
            /// <summary>
            /// 忽略Agv，通过TaskID删除任务
            /// </summary>
            Task<bool> KillTaskByID(Guid taskID);
            /// <summary>
            /// 设置货物和货物范围的属性
            /// </summary>
            Task<bool> CargoChanged(string message);

        }

        #region DestConvert

        /// <summary>
        /// Only Reload waits on another process. The other methods do their work synchronously
        /// against Model.Instance before their task completes.
        /// </summary>
        public class ClientFunc : IClientFunc
        {
            /// <summary>
            /// 重新加载地图
            /// </summary>
            public async Task Reload()
            {
                // The old model is torn down before the new map is requested. If ServerRPCObj is
                // null, the model stays empty.
                Dispose();
                if (ServerRPCObj != null)
                {
                    var mapStr = await ServerRPCObj.GetMapAsync();
                    Global.CreateMapFunc(mapStr);
                }
            }

            /// <summary>
            /// 第一条路径
            /// </summary>
            public async Task<string> EnterNewRouteItem(string agvName, string mark)
            {
                // An unknown vehicle name gives an empty string rather than an error; otherwise
                // the vehicle's own result is returned.
                var agv = ModelHelper.GetAgv(agvName);
                if (agv == null) return "";
                return agv.EnterNewRouteItem(mark);
            }
            /// <summary>
            /// 结束路径
            /// </summary>
            public async Task<bool> KillAllRoute(string agvName)
            {
                // false is returned only for an unknown vehicle name. The true argument is passed
                // on to the vehicle's KillAllRoute as is.
                var agv = ModelHelper.GetAgv(agvName);
                if (agv == null) return false;
                agv.KillAllRoute(true);
                return true;
            }

            #region 属性

            /// <summary>
            /// 添加AGV，由Json字符串生成新的AGV对象
            /// </summary>
            public async Task<bool> AddAgv(string message)
            {
                // Builds a vehicle from JSON. The string forms of the IDs and the position are
                // converted, and cargo areas default to an empty list. Network and type are looked
                // up by ID and by name and stay null when not found. The vehicle is put on the
                // station named by AgvOn and added to Agvs and Items, then Init runs. Any
                // exception, such as an ID string that is not a valid Guid, returns false.
                try
                {
                    var agv = Newtonsoft.Json.JsonConvert.DeserializeObject<AgvStruct>(message);
                    agv.ID = new Guid(agv.IDStr);
                    agv.NetworkGUID = new Guid(agv.NetworkGUIDStr);
                    agv.Position = agv.PositionS.ToPoint();
                    var cargoAreasStr = string.IsNullOrEmpty(agv.CargoAreasStrs) ? "[]" : agv.CargoAreasStrs;
                    agv.CargoAreas = ModelHelper.ParseCargoAreas(JArray.Parse(cargoAreasStr));
                    agv.Network = Model.Instance.Networks.Where(x => x.ID == agv.NetworkGUID).FirstOrDefault() as Network;
                    agv.AgvType = Model.Instance.AgvTypes.Where(x => x.Name == agv.AgvTypeName).FirstOrDefault();
                    agv.Location = new LocationInfo();
                    agv.Location.OnStation = ModelHelper.GetStation(agv.AgvOn);
                    if (agv.Location.OnStation != null)
                    {
                        // The vehicle joins the station's list only if it is not already in it.
                        if (agv.Location.OnStation.AgvOns?.IndexOf(agv) == -1) agv.Location.OnStation.AgvOns?.Add(agv);
                    }
                    Model.Instance.Agvs.Add(agv);
                    Model.Instance.Items.Add(agv);
                    agv.Init();
                }
                catch
                {
                    return false;
                }
                return true;
            }
            /// <summary>
            /// 修改属性,使用的是JObject.
            /// 这里假设不生成新的类型
            /// </summary>
            public async Task<bool> SetItemProperty(string message)
            {
                // Updates an existing item in place instead of replacing it. The message is
                // deserialized into a new object of the same concrete type, then every readable
                // property marked JsonProperty is copied from it onto the existing item. A
                // property missing from the message is copied as the new object's default value.
                // An unknown ID or a parse failure returns false.
                try
                {
                    var jobj = JObject.Parse(message);
                    var idStr = jobj["IDStr"].ToString();
                    var id = new Guid(idStr);
                    var exist = Model.Instance.Items.Where(x => x.ID == id).FirstOrDefault();
                    if (exist != null)
                    {
                        List<PropertyInfo> properties = new List<PropertyInfo>();
                        IItem item = null;
                        // The type checks run in order: AgvStruct, StationStruct, LinePath,
                        // ArcPath, BezierPath. An item of any other type gets no properties copied
                        // but still gets PropertiesChanged and returns true.
                        if (exist is AgvStruct)
                        {
                            item = Newtonsoft.Json.JsonConvert.DeserializeObject<AgvStruct>(message);
                            properties = GetCopiableProperties(typeof(AgvStruct));
                        }
                        else if (exist is StationStruct)
                        {
                            item = Newtonsoft.Json.JsonConvert.DeserializeObject<StationStruct>(message);
                            properties = GetCopiableProperties(typeof(StationStruct));
                        }
                        else if (exist is LinePath)
                        {
                            item = Newtonsoft.Json.JsonConvert.DeserializeObject<LinePath>(message);
                            properties = GetCopiableProperties(typeof(LinePath));
                        }
                        else if (exist is ArcPath)
                        {
                            item = Newtonsoft.Json.JsonConvert.DeserializeObject<ArcPath>(message);
                            properties = GetCopiableProperties(typeof(ArcPath));
                        }
                        else if (exist is BezierPath)
                        {
                            item = Newtonsoft.Json.JsonConvert.DeserializeObject<BezierPath>(message);
                            properties = GetCopiableProperties(typeof(BezierPath));
                        }
                        foreach (var property in properties)
                        {
                            // A property that cannot be written, such as one without a setter, is
                            // skipped without stopping the rest.
                            try
                            {
                                var val = property.GetValue(item);
                                property.SetValue(exist, val);
                            }
                            catch
                            {

                            }
                        }
                        // Raised once, after all the copies.
                        exist.PropertiesChanged();
                        return true;
                    }
                }
                catch
                {

                }
                return false;
            }
            /// <summary>
            /// Selects readable properties of any visibility, static ones included, that carry
            /// Newtonsoft's JsonProperty attribute. That attribute decides which members
            /// SetItemProperty copies.
            /// </summary>
            internal static List<PropertyInfo> GetCopiableProperties(Type type)
            {
                List<PropertyInfo> list = new List<PropertyInfo>();
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                foreach (var prop in properties)
                {
                    if (prop.CanRead)
                    {
                        JsonPropertyAttribute at = Attribute.GetCustomAttribute(prop, typeof(JsonPropertyAttribute)) as JsonPropertyAttribute;
                        if (at != null)
                        {
                            list.Add(prop);
                        }
                    }
                }
                return list;
            }
            /// <summary>
            /// 调用任意属性的任意公开方法
            /// </summary>
            public async Task<string> CallMethod(string message)
            {
                // Exposed over RPC alongside the interface methods; it forwards to the static
                // form.
                return await CallMethodStatic(message);
            }
            /// <summary>
            /// 调用任意属性的任意公开方法
            /// </summary>
            public static async Task<string> CallMethodStatic(string message)
            {
                // Expects JSON with cmd set to CallMethod plus ID, TypeName, MName and Paras.
                // TypeName Agv searches Agvs and Station searches Stations. The target must be a
                // public instance method taking exactly one string. Paras is passed as the token's
                // ToString text, so a JSON string arrives without quotes and an object as JSON
                // text. A null result, or an unknown type, ID or method, gives an empty string.
                var jobj = JObject.Parse(message);
                if (jobj["cmd"] != null)
                {
                    var cmd = jobj["cmd"].ToString();
                    if (cmd == "CallMethod")
                    {
                        var ID = jobj["ID"].ToObject<Guid>();
                        var TypeName = jobj["TypeName"].ToObject<string>();
                        var MName = jobj["MName"].ToObject<string>();
                        var Paras = jobj["Paras"].ToString();
                        object obj = null;
                        if (TypeName == "Agv")
                            obj = Model.Instance.Agvs.Where(x => x.ID == ID).FirstOrDefault();
                        else if (TypeName == "Station")
                            obj = Model.Instance.Stations.Where(x => x.ID == ID).FirstOrDefault();
                        if (obj != null)
                        {
                            // Passing a type array with just string selects only an overload that
                            // takes one string parameter.
                            var method = obj.GetType().GetMethod(MName, BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(string) }, null);
                            if (method != null)
                            {
                                DateTime dtNow = DateTime.Now;
                                var res = method.Invoke(obj, new object[] { Paras });
                                var duration = dtNow.Subtract(DateTime.Now).Duration();
                                double diffTime = duration.TotalSeconds;
                                if (res != null) return res.ToString();
                            }
                        }
                    }
                }
                return "";
            }
            /// <summary>
            /// Serializes the whole item with Newtonsoft's default settings.
            /// </summary>
            internal string GetItemPropertyTest(IItem item)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(item);
            }
            /// <summary>
            /// 根据位置修改Agv所在的站点
            /// </summary>
            public async Task ChangeAgvOn(string agvName, Point position)
            {
                await ChangeAgvOnStatic(agvName, position);
            }
            /// <summary>
            /// Picks the first station, in Model.Instance.Stations order, whose position is less
            /// than 5 units from position, which is not necessarily the nearest one. If no station
            /// is in range, the vehicle stays where it is.
            /// </summary>
            public static async Task ChangeAgvOnStatic(string agvName, Point position)
            {
                var agv = ModelHelper.GetAgv(agvName);
                if (agv != null)
                {
                    var staAgvOn = Model.Instance.Stations.Where(x => GeometryHelper.Dist(x.Position, position) < 5).FirstOrDefault();
                    ChangeAgvOnStaticInner(agv, staAgvOn);
                }
            }
            /// <summary>
            /// 修改Agv所在的站点
            /// </summary>
            public static async Task ChangeAgvOnStatic(string agvName, string mark)
            {
                // The station is looked up by exact mark. An unknown vehicle or mark changes
                // nothing.
                var agv = ModelHelper.GetAgv(agvName);
                if (agv != null)
                {
                    var staAgvOn = Model.Instance.Stations.Where(x => x.Mark == mark).FirstOrDefault();
                    ChangeAgvOnStaticInner(agv, staAgvOn);
                }
            }
            /// <summary>
            /// Moves the vehicle from one station list to another. It leaves the AgvOns of the
            /// station named by its old AgvOn, takes the new mark and OnStation, and joins that
            /// station's list once. Its position is then set to the station's position and
            /// PositionChanged is raised, which needs the vehicle to be an AgvStruct.
            /// </summary>
            internal static void ChangeAgvOnStaticInner(IAgv agv, IStation staAgvOn)
            {
                if (staAgvOn != null)
                {
                    string str = staAgvOn.Mark;
                    var oldSta = ModelHelper.GetStation(agv.AgvOn);
                    if (oldSta != null) oldSta.AgvOns.Remove(agv);
                    agv.AgvOn = str;
                    agv.Location.OnStation = ModelHelper.GetStation(str);
                    if (agv.Location.OnStation.AgvOns?.IndexOf(agv) == -1) agv.Location.OnStation.AgvOns?.Add(agv);
                    //更新经纬度
                    agv.Position = staAgvOn.Position;
                    (agv as AgvStruct).PositionChanged();
                }
            }
            /// <summary>
            /// Finds the first vehicle holding a task with this ID and serializes that task.
            /// Returns an empty string when there is none.
            /// </summary>
            internal string QueryTaskInner(Guid taskID)
            {
                var agv = Model.Instance.Agvs.Where(x => x.Tasks.Any(y => y.ID == taskID)).FirstOrDefault();
                if (agv == null) return "";
                else
                {
                    var task = agv.Tasks.Where(x => x.ID == taskID).FirstOrDefault();
                    if (task == null) return "";
                    else return task.Serialize();
                }
            }
            /// <summary>
            /// Returns only the first task in the vehicle's list, serialized. An unknown vehicle or
            /// an empty list gives an empty string.
            /// </summary>
            internal string QueryTaskInner(string agvName)
            {
                var agv = ModelHelper.GetAgv(agvName);
                if (agv == null) return "";
                else if (agv.Tasks.Count == 0) return "";
                else
                {
                    var task = agv.Tasks[0];
                    return task.Serialize();
                }
            }
            public async Task<string> QueryTask(string agvName)
            {
                return QueryTaskInner(agvName);
            }
            public async Task<string> QueryTask(Guid taskID)
            {
                return QueryTaskInner(taskID);
            }
            /// <summary>
            /// Matches against the Guid's default string form, so taskID must be lower-case with
            /// hyphens to be found.
            /// </summary>
            public async Task<string> QueryTaskGlobal(string taskID)
            {
                var task = Model.Instance.Tasks.Where(x => x.ID.ToString() == taskID).FirstOrDefault();
                if (task == null) return "";
                else return task.Serialize();
            }
            /// <summary>
            /// 结束AGV上的所有任务
            /// </summary>
            public async Task<bool> KillAgvAllTasks(string agvName)
            {
                // Kill is called on each task in turn. Any known vehicle returns true, even one
                // with no tasks.
                var agv = ModelHelper.GetAgv(agvName);
                if (agv == null) return false;
                foreach (var task in agv.Tasks)
                {
                    task.Kill();
                }
                return true;
            }
            /// <summary>
            /// 结束AGV上的指定任务
            /// </summary>
            public async Task<bool> KillAgvTaskByID(string agvName, Guid taskID)
            {
                // The vehicle is matched by exact Name. Returns false when the vehicle, or its
                // task with that ID, is missing.
                var agv = Model.Instance.Agvs.Where(x => x.Name == agvName).FirstOrDefault();
                if (agv == null) return false;
                var task = agv.Tasks.Where(x => x.ID == taskID).FirstOrDefault();
                if (task == null) return false;
                task.Kill();
                return true;
            }
            /// <summary>
            /// 结束任务
            /// </summary>
            public async Task<bool> KillTaskByID(Guid taskID)
            {
                // The owning vehicle is not given: the first vehicle whose list contains the ID is
                // used.
                var agv = Model.Instance.Agvs.Where(x => x.Tasks.Any(y => y.ID == taskID)).FirstOrDefault();
                if (agv == null) return false;
                var task = agv.Tasks.Where(x => x.ID == taskID).FirstOrDefault();
                if (task == null) return false;
                task.Kill();
                return true;
            }

            /// <summary>
            /// Deserializes a change request and finds the owner among Model.Instance.Items, which
            /// must be an ICargoAreaOwner. Cargo changes go to ChangeCargo and Container changes go
            /// to ChangeContainer. Any other change type, an unknown owner or any exception returns
            /// false.
            /// </summary>
            public async Task<bool> CargoChanged(string message)
            {
                try
                {
                    var info = Newtonsoft.Json.JsonConvert.DeserializeObject<AccessHelper.CargoChangeInfo>(message);
                    if (info == null) return false;
                    // OwnerID is compared with the Guid's default string form, lower-case with
                    // hyphens.
                    var owner = Model.Instance.Items.Where(x => x.ID.ToString() == info.OwnerID).FirstOrDefault() as ICargoAreaOwner;
                    if (owner == null) return false;
                    if (info.ChangeType == AccessHelper.ChangeTypeEnum.Cargo)
                    {
                        return ChangeCargo(owner, info.CargoAreaName, info.ChangeCargoType, info.CargoName, info.Quanlity);
                    }
                    else if (info.ChangeType == AccessHelper.ChangeTypeEnum.Container)
                    {
                        return ChangeContainer(owner, info.CargoAreaName, info.ChangeCargoType, info.ContainerName);
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            /// <summary>
            /// Works on the cargo area with the given name and needs the cargo name to exist in
            /// Model.Instance.CargoInfos. An existing cargo is searched among all descendants of
            /// the area, while a new cargo is added directly under the area.
            /// </summary>
            internal bool ChangeCargo(ICargoAreaOwner owner, string cargoAreaName, AccessHelper.ChangeCargoTypeEnum type, string cargoName, double quanlity)
            {
                if (owner != null)
                {
                    var cargoArea = owner.CargoAreas.Where(x => x.Info.Name == cargoAreaName).FirstOrDefault() as CargoArea;
                    var info = Model.Instance.CargoInfos.Where(x => x.Name == cargoName).FirstOrDefault();
                    if (cargoArea != null && info != null)
                    {
                        var exist = CargoHelper.GetAllChildren(cargoArea).Where(x => x is Cargo && (x as Cargo).Info.Name == cargoName).FirstOrDefault() as Cargo;
                        // Add merges into an existing cargo of the same name by raising its
                        // quantity, for example 3 plus 2 gives 5. Otherwise a new cargo with the
                        // given quantity is created.
                        if (type == AccessHelper.ChangeCargoTypeEnum.Add)
                        {
                            if (exist == null)
                            {
                                Cargo cargo = new Cargo() { Info = info, Quanlity = quanlity, ParentContainer = cargoArea };
                                cargoArea.Children.Add(cargo);
                                return true;
                            }
                            else
                            {
                                exist.Quanlity += quanlity;
                                return true;
                            }
                        }
                        else if (type == AccessHelper.ChangeCargoTypeEnum.Reduce)
                        {
                            if (exist == null) return false;
                            // Reduce: asking for more than is held removes the cargo and returns
                            // false, for example 3 held and 5 asked. An exact amount, 5 held and 5
                            // asked, reaches 0, removes the cargo and returns true. 5 held and 2
                            // asked leaves 3.
                            if (exist.Quanlity < quanlity)
                            {
                                //报警
                                cargoArea.Children.Remove(exist);
                                return false;
                            }
                            exist.Quanlity -= quanlity;
                            if (exist.Quanlity == 0) cargoArea.Children.Remove(exist);
                            return true;
                        }
                        else if (type == AccessHelper.ChangeCargoTypeEnum.Clear)
                        {
                            // Clear removes the cargo whatever its quantity and returns false only
                            // when none is found.
                            if (exist == null) return false;
                            cargoArea.Children.Remove(exist);
                            return true;
                        }
                    }
                }
                return false;
            }
            /// <summary>
            /// Same lookup as ChangeCargo, checked against Model.Instance.ContainerInfos. Add
            /// leaves an existing container of that name as it is and returns true either way.
            /// Reduce needs an existing container and removes it. Clear removes it if present and
            /// returns true either way.
            /// </summary>
            internal bool ChangeContainer(ICargoAreaOwner owner, string cargoAreaName, AccessHelper.ChangeCargoTypeEnum type, string containerName)
            {
                if (owner != null)
                {
                    var cargoArea = owner.CargoAreas.Where(x => x.Info.Name == cargoAreaName).FirstOrDefault() as CargoArea;
                    var info = Model.Instance.ContainerInfos.Where(x => x.Name == containerName).FirstOrDefault();
                    if (cargoArea != null && info != null)
                    {
                        var exist = CargoHelper.GetAllChildren(cargoArea).Where(x => x is Container && (x as Container).Info.Name == containerName).FirstOrDefault() as Container;
                        if (type == AccessHelper.ChangeCargoTypeEnum.Add)
                        {
                            if (exist == null)
                            {
                                // New containers start with an empty child list.
                                Container container = new Container() { Info = info, ParentContainer = cargoArea, Children = new SmartArray<IChild>() };
                                cargoArea.Children.Add(container);
                            }
                            return true;
                        }
                        else if (type == AccessHelper.ChangeCargoTypeEnum.Reduce)
                        {
                            if (exist == null) return false;
                            cargoArea.Children.Remove(exist);
                            return true;
                        }
                        else if (type == AccessHelper.ChangeCargoTypeEnum.Clear)
                        {
                            if (exist != null) cargoArea.Children.Remove(exist);
                            return true;
                        }
                    }
                }
                return false;
            }

            #endregion

            #region 任务

            /// <summary>
            /// 增加任务
            /// </summary>
            public async Task CreateTask(string message)
            {
                await CreateTaskStatic(message);
            }

            /// <summary>
            /// Builds an STask for the vehicle named by info.agv, with its ID from info.id, its
            /// target mark from dest and its start time set to now. A new ID is added to the
            /// vehicle and to the global task list before Renavigate. For a known ID only
            /// Renavigate runs, with the newly built object, and the stored task stays in the
            /// lists. An unknown vehicle name does nothing. info.id must be a valid Guid string or
            /// the call throws.
            /// </summary>
            public static async Task CreateTaskStatic(string message)
            {
                var info = Newtonsoft.Json.JsonConvert.DeserializeObject<AccessHelper.CreateTaskInfo>(message);
                // The message is logged only after deserialization, so a message that fails to
                // deserialize is not logged.
                if (Model.Instance.EnableLog) LogInfoFactory(DirectionEnum.ShellToKernel, ClassifyEnum.Paras, nameof(ClientFunc.CreateTaskStatic), message);
                var taskInfo = info.TaskInfo;
                if (info.datetime != null)
                {
                    DateTime callDateTime = DateTime.Parse(info.datetime);

                    var duration = callDateTime.Subtract(DateTime.Now).Duration();
                    var diffTime = duration.TotalMinutes;
                }
                var agv = Model.Instance.Agvs.Where(x => x.Name == info.agv).FirstOrDefault();
                if (agv != null)
                {
                    var task = new STask()
                    {
                        ID = new Guid(info.id),
                        ToMark = info.dest.ToString(),
                        TaskInfo = taskInfo,
                        StartTime = DateTime.Now,
                        WithAgv = agv
                    };
                    //如果存在任务，则更新任务
                    var exist = agv.Tasks.Where(x => x.ID == task.ID).FirstOrDefault();
                    if (exist == null)
                    {
                        agv.Tasks.Add(task);
                        Model.Instance.Tasks.Add(task);
                        agv.Renavigate(task, null);
                    }
                    else
                    {
                        agv.Renavigate(task, null);
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Only Agv changes where GetItem searches. Station, Path and Item all look in
        /// Model.Instance.Items.
        /// </summary>
        public enum TransferItemPropertyTypeEnum
        {
            Agv,
            Station,
            Path,
            Item
        }

        #endregion
    }
}
