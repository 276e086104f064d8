/*
 * Gives outside callers access to the shared component registry BM and to an app activation scheme
 * on disk. Apps are subdirectories of views\app under the application directory, and an app counts
 * as active when its directory holds a file named active.flag. GetAppActiveInfo and GetActiveApp
 * look for that file, and ActiveApp creates it for one app and deletes it from all others. The
 * JSON methods look components up in BM by group and name and return their JSON, or an empty
 * JArray or JObject when nothing matches, while SetItemValue passes client input to the
 * component's SetJson.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class BSFrameModule
    {
        #region ExternalCalled

        /// <summary>
        /// 从APP开发中心获取某个app的激活状态
        /// </summary>
        internal bool GetAppActiveInfo(string appName)//从APP开发中心获取某个app的激活状态
        {
            // The path is joined with backslashes. A missing views\app directory makes
            // GetDirectories throw DirectoryNotFoundException, which is not caught here.
            DirectoryInfo di = new DirectoryInfo(Associate.GetApplicationDirectory() + "\\views\\app");
            DirectoryInfo appDi = null;
            foreach (DirectoryInfo item in di.GetDirectories())
            {
                // Directory names are compared exactly, including case.
                if (item.Name == appName)
                {
                    appDi = item;
                    break;
                }
            }
            if (appDi != null)
            {
                bool isActive = false;
                // Only the presence of active.flag matters, not its content.
                foreach (FileInfo item in appDi.GetFiles())
                {
                    if (item.Name == "active.flag")
                    {
                        isActive = true;
                        break;
                    }
                }
                if (isActive)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 从APP开发中心获取激活状态的APP
        /// </summary>
        internal ActiveAppType GetActiveApp()//从APP开发中心获取激活状态的APP
        {
            DirectoryInfo di = new DirectoryInfo(Associate.GetApplicationDirectory() + "\\views\\app");
            // Returns the first directory holding the flag in the order GetDirectories lists them,
            // so if several hold it, that order decides which one is returned.
            foreach (DirectoryInfo item in di.GetDirectories())
            {
                //存在激活状态
                if (File.Exists(item.FullName + "\\active.flag"))
                {
                    // AppUrl is set to the directory's full file system path, not to a web
                    // address.
                    return new ActiveAppType(item.Name, item.FullName);
                }
            }
            return null;
        }

        /// <summary>
        /// 激活指定APP的角标
        /// </summary>
        internal void ActiveApp(string appName)//激活指定APP的状态
        {
            DirectoryInfo di = new DirectoryInfo(Associate.GetApplicationDirectory() + "\\views\\app");
            // Any failure, such as a missing directory or a file in use, is swallowed, and
            // directories visited before it keep their changes.
            try
            {
                // Every app directory is visited, so afterwards only the named app holds the flag.
                // An unknown name removes the flag from every app.
                foreach (DirectoryInfo item in di.GetDirectories())
                {
                    if (item.Name == appName)
                    {
                        //如果没有激活状态，则激活
                        if (!File.Exists(item.FullName + "\\active.flag")) File.Create(item.FullName + "\\active.flag").Dispose();
                    }
                    else
                    {
                        //存在激活状态,因为目标是激活指定的app，所以非指定app尝试取消激活
                        if (File.Exists(item.FullName + "\\active.flag")) File.Delete(item.FullName + "\\active.flag");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 激活状态的应用
        /// </summary>
        internal class ActiveAppType
        {
            /// <summary>
            /// 应用名
            /// </summary>
            string appName = "";
            /// <summary>
            /// 链接
            /// </summary>
            string appUrl = "";
            /// <summary>
            /// 自动初始化
            /// </summary>
            public ActiveAppType(string appName, string appUrl)
            {
                this.appName = appName;
                this.appUrl = appUrl;
            }

            /// <summary>
            /// 应用名
            /// </summary>
            public string AppName { get => appName; set => appName = value; }
            /// <summary>
            /// 链接
            /// </summary>
            public string AppUrl { get => appUrl; set => appUrl = value; }
        }

        #endregion
        /// <summary>
        /// One shared module instance, which the setter lets callers replace.
        /// </summary>
        static BSFrameModule instance = new BSFrameModule();
        internal static BSFrameModule Instance { get => instance; set => instance = value; }

        //boolean变量，指示后台进程是否在允许执行
        private bool allowRun = true;

        /// <summary>
        /// 自动化框架模块
        /// </summary>
        public BSFrameModule()
        {

        }

        #region 上层访问

        /// <summary>
        /// 静态时间变量
        /// </summary>
        private static DateTime RunTime = DateTime.Now;

        /// <summary>
        /// 自动化动态数据
        /// </summary>
        public static BMType BM
        {
            get => bm;
        }
        /// <summary>
        /// Created with BSFrameModule's static state, which also starts its refresh thread. Every
        /// component's constructor registers its group in this instance.
        /// </summary>
        private static BMType bm = new BMType();

        /// <summary>
        /// 获取组名
        /// </summary>
        public JArray GetGroupArray()
        {
            JArray arr = new();
            // Group names come back in the order the groups were created, including groups that
            // have no components.
            foreach (BMType.BGroup item in BM.GroupList)
            {
                arr.Add(item.GroupName);
            }
            return arr;
        }

        /// <summary>
        /// 把数据库中的数据转换为组件Json
        /// </summary>
        public JArray GetJsonArrayFromGroup(string groupName)
        {
            // A null or empty name is not mapped to 全局 here, so callers must pass the group name
            // as it is stored.
            BMType.BGroup gp = BM.GetGroupFromName(groupName);
            if (gp == null) return new();
            JArray arr = new();
            foreach (BMType.BItem item in gp.Items)
            {
                // Each component's GetJson supplies its full state. The group's items are read
                // outside lockAllBItem.
                arr.Add(item.GetJson());
            }
            return arr;
        }

        /// <summary>
        /// 获取一个组件的
        /// </summary>
        public JObject GetItemValue(string groupName, string name)
        {
            // The lookup maps an empty group to 全局. The component's full JSON is returned, not
            // only its value.
            BMType.BItem item = BM.GetItemFromGroupNameAndName(groupName, name);
            if (item == null) return new();
            return item.GetJson();
        }

        /// <summary>
        /// 获取任意组件的属性值
        /// </summary>
        public JObject GetItemPartValue(string groupName, string name, int pageIdx, int onePageSum)
        {
            BMType.BItem item = BM.GetItemFromGroupNameAndName(groupName, name);
            if (item == null) return new();
            // Only tables produce paged JSON. Every other component returns null from BBase.
            return item.GetPartJson(pageIdx, onePageSum);
        }

        /// <summary>
        /// 设置任意可写组件的属性值
        /// </summary>
        public void SetItemValue(string groupName, string name, dynamic val)
        {
            BMType.BItem item = BM.GetItemFromGroupNameAndName(groupName, name);
            if (item == null) return;
            // val is the JSON text that the component parses. Writable is not checked here, so
            // each component's SetJson decides what a client may change.
            item.SetJson(val);
        }

        #endregion
    }
}
