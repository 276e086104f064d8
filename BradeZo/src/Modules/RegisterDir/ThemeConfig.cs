/*
 * Holds a set of feature flags, text settings and one frame-rate number in a single shared object,
 * and persists them as JSON. Every setter raises PropertyChanged, so views bound to an instance
 * refresh when a value changes. Save writes each setting under its own property name to
 * themesConfig.ini in the application directory. Load takes an already parsed JObject and assigns
 * only the keys it finds, so absent keys keep the field defaults. Clone and CopyFrom move every
 * public instance property by reflection through those setters, and the static Server method
 * resolves an address through the Servers map of the shared Instance.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Reflection;
using System.Dynamic;

namespace BradeZo.Modules.RegisterDir
{
    public class ThemeConfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached. Every setter here
        /// passes its name explicitly with nameof, so the CallerMemberName default only comes into
        /// play when this is called with no argument.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The one shared object, created when the type is first used. Server reads Servers from
        /// this object only, so separate objects made by Clone or by new ThemeConfig() never affect
        /// address lookup.
        /// </summary>
        static ThemeConfig instance = new ThemeConfig();
        public static ThemeConfig Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Backing fields for the toggles. These initial values are what a setting keeps when Load
        /// receives a JObject without its key; notShowBugReport starts true and the others here
        /// start false.
        /// </summary>
        bool closeQA = false;
        bool notShowBradeZo = false;
        bool notShowQRCode = false;
        bool notShowWMS = false;
        bool notShowEvaluation = false;
        bool notShow3D = false;
        bool notShowUpdate = false;
        bool notShowLowCode = false;
        bool notShowTooltip = false;
        bool notShowBugReport = true;
        bool fixedFPS = false;
        /// <summary>
        /// Frame-rate value, 60 by default, kept until FixedFPSValue is set or Load finds a
        /// FixedFPSValue key. Save writes it as a JSON integer and Load reads it back with
        /// ToObject&lt;int&gt;.
        /// </summary>
        int fixedFPSValue = 60;
        bool improveFPS = false;
        public bool FixedFPS
        {
            get { return fixedFPS; }
            set
            {
                // Like every setter in this class, this one stores the value and then notifies
                // without comparing it to the old one. Assigning the same value again still raises
                // PropertyChanged, so Load and CopyFrom notify for every property they assign.
                fixedFPS = value; OnPropertyChanged(nameof(FixedFPS));
            }
        }
        public int FixedFPSValue
        {
            get { return fixedFPSValue; }
            set
            {
                fixedFPSValue = value; OnPropertyChanged(nameof(FixedFPSValue));
            }
        }
        public bool ImproveFPS
        {
            get { return improveFPS; }
            set
            {
                improveFPS = value; OnPropertyChanged(nameof(ImproveFPS));
            }
        }
        public bool NotShowBugReport
        {
            get { return notShowBugReport; }
            set
            {
                notShowBugReport = value; OnPropertyChanged(nameof(NotShowBugReport));
            }
        }
        /// <summary>
        /// Backing text for CompileReplace, empty until set. It is saved and loaded under the key
        /// "CompileReplace".
        /// </summary>
        string compileReplace = "";
        public bool CloseQA
        {
            get { return closeQA; }
            set
            {
                closeQA = value; OnPropertyChanged(nameof(CloseQA));
            }
        }

        /// <summary>
        /// Settings for the fixed server addresses the code names (git, update, licence, QA):
        /// the key is the address as written in the code, the value the address used instead.
        /// Server returns the address itself while no other one is set.
        /// </summary>
        public Dictionary<string, string> Servers { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Looks the address up in the Servers map of the shared Instance. For example, with
        /// Servers holding {"x": "y"}, Server("x") returns "y". Server("z") returns "z" unchanged,
        /// and so does a key mapped to "" or null. A null address makes Dictionary.TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        public static string Server(string address)
        {
            return instance.Servers.TryGetValue(address, out var other) && !string.IsNullOrEmpty(other) ? other : address;
        }

        /// <summary>
        /// Save writes these account strings into the same JSON file as the other settings, under
        /// GitToken, GitUserName, GitEmail and GitPassword. Load restores each one only when its
        /// key is present.
        /// </summary>
        string gitToken = "";
        public string GitToken
        {
            get { return gitToken; }
            set
            {
                gitToken = value; OnPropertyChanged(nameof(GitToken));
            }
        }
        string git_userName = "";
        public string GitUserName
        {
            get { return git_userName; }
            set
            {
                git_userName = value; OnPropertyChanged(nameof(GitUserName));
            }
        }
        string git_email = "";
        public string GitEmail
        {
            get { return git_email; }
            set
            {
                git_email = value; OnPropertyChanged(nameof(GitEmail));
            }
        }
        string git_password = "";
        public string GitPassword
        {
            get { return git_password; }
            set
            {
                git_password = value; OnPropertyChanged(nameof(GitPassword));
            }
        }
        string password = "";
        public string Password
        {
            get { return password; }
            set
            {
                password = value; OnPropertyChanged(nameof(Password));
            }
        }
        /// <summary>
        /// Starts empty and changes only through the setter or a CurrentVersion key read by Load.
        /// </summary>
        string currentVersion = "";
        public string CurrentVersion
        {
            get { return currentVersion; }
            set
            {
                currentVersion = value; OnPropertyChanged(nameof(CurrentVersion));
            }
        }

        /// <summary>
        /// Starts true, so DisableUpdate stays on until a caller or a loaded DisableUpdate key sets
        /// it to false.
        /// </summary>
        bool disableUpdate = true;
        public bool DisableUpdate
        {
            get { return disableUpdate; }
            set
            {
                disableUpdate = value; OnPropertyChanged(nameof(DisableUpdate));
            }
        }
        /// <summary>
        /// Default text for UpdateSource. Load replaces it only when the JSON has an UpdateSource
        /// key.
        /// </summary>
        string updateSource = "尝鲜版";
        public string UpdateSource
        {
            get { return updateSource; }
            set
            {
                updateSource = value; OnPropertyChanged(nameof(UpdateSource));
            }
        }
        string companyName = "";

        public string CompanyName
        {
            get { return companyName; }
            set
            {
                companyName = value; OnPropertyChanged(nameof(CompanyName));
            }
        }
        string accountName = "";
        public string AccountName
        {
            get { return accountName; }
            set
            {
                accountName = value; OnPropertyChanged(nameof(AccountName));
            }
        }
        /// <summary>
        /// Initial values of CurrentTheme and CurrentLanguage, kept whenever the loaded JSON lacks
        /// those keys.
        /// </summary>
        string currentTheme = "灰暗";
        string currentLanguage = "中文";

        /// <summary>
        /// The two Import strings and the two UseImport flags are stored and persisted
        /// independently. Nothing in this class ties a flag to its string or checks one against the
        /// other.
        /// </summary>
        string importTheme = "";
        string importLanguage = "";
        bool useImportTheme = false;
        bool useImportLanguage = false;
        /// <summary>
        /// The field, the property and the JSON key all share this spelling. Save and Load must
        /// keep the key "Administriater" identical, or a saved value will not be read back.
        /// </summary>
        bool administriater = false;
        public string ImportTheme
        {
            get { return importTheme; }
            set
            {
                importTheme = value; OnPropertyChanged(nameof(ImportTheme));
            }
        }
        public string ImportLanguage
        {
            get { return importLanguage; }
            set
            {
                importLanguage = value; OnPropertyChanged(nameof(ImportLanguage));
            }
        }
        public bool UseImportTheme
        {
            get { return useImportTheme; }
            set
            {
                useImportTheme = value; OnPropertyChanged(nameof(UseImportTheme));
            }
        }

        public bool UseImportLanguage
        {
            get { return useImportLanguage; }
            set
            {
                useImportLanguage = value; OnPropertyChanged(nameof(UseImportLanguage));
            }
        }
        public bool Administriater
        {
            get { return administriater; }
            set
            {
                administriater = value; OnPropertyChanged(nameof(Administriater));
            }
        }

        /// <summary>
        /// 当前编辑器主题
        /// </summary>
        public string CurrentTheme
        {
            get { return currentTheme; }
            set
            {
                currentTheme = value; OnPropertyChanged(nameof(CurrentTheme));
            }
        }
        /// <summary>
        /// 语言环境
        /// </summary>
        public string CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                currentLanguage = value; OnPropertyChanged(nameof(CurrentLanguage));
            }
        }
        /// <summary>
        /// Starts true, unlike most of the other NotShow fields, so NotShowSolar is on unless the
        /// loaded JSON says otherwise.
        /// </summary>
        bool notShowSolar = true;
        /// <summary>
        /// 不显示Solar
        /// </summary>
        public bool NotShowSolar
        {
            get { return notShowSolar; }
            set
            {
                notShowSolar = value; OnPropertyChanged(nameof(NotShowSolar));
            }
        }

        /// <summary>
        /// 商务版本
        /// </summary>
        bool businessVersion = false;
        public bool BusinessVersion
        {
            get { return businessVersion; }
            set
            {
                businessVersion = value; OnPropertyChanged(nameof(BusinessVersion));
            }
        }
        
        /// <summary>
        /// 不显示Settings
        /// </summary>
        bool notShowSettings = false;

        /// <summary>
        /// 不显示视频墙
        /// </summary>
        bool notShowVideosWall = false;
        /// <summary>
        /// 不显示UpCloud
        /// </summary>
        bool notShowUpCloud = false;
        /// <summary>
        /// 不显示Git
        /// </summary>
        bool notShowGit = false;
        /// <summary>
        /// 不显示Record
        /// </summary>
        bool notShowRecord = false;
        /// <summary>
        /// 不显示OperateHistory
        /// </summary>
        bool notShowOperateHistory = false;
        public bool NotShowSettings
        {
            get { return notShowSettings; }
            set
            {
                notShowSettings = value; OnPropertyChanged(nameof(NotShowSettings));
            }
        }
        public bool NotShowVideosWall
        {
            get { return notShowVideosWall; }
            set
            {
                notShowVideosWall = value; OnPropertyChanged(nameof(NotShowVideosWall));
            }
        }
        public bool NotShowUpCloud
        {
            get { return notShowUpCloud; }
            set
            {
                notShowUpCloud = value; OnPropertyChanged(nameof(NotShowUpCloud));
            }
        }
        public bool NotShowGit
        {
            get { return notShowGit; }
            set
            {
                notShowGit = value; OnPropertyChanged(nameof(NotShowGit));
            }
        }
        public bool NotShowRecord
        {
            get { return notShowRecord; }
            set
            {
                notShowRecord = value; OnPropertyChanged(nameof(NotShowRecord));
            }
        }
        public bool NotShowOperateHistory
        {
            get { return notShowOperateHistory; }
            set
            {
                notShowOperateHistory = value; OnPropertyChanged(nameof(NotShowOperateHistory));
            }
        }
        public bool NotShowBradeZo
        {
            get { return notShowBradeZo; }
            set
            {
                notShowBradeZo = value; OnPropertyChanged(nameof(NotShowBradeZo));
            }
        }
        public bool NotShowQRCode
        {
            get { return notShowQRCode; }
            set
            {
                notShowQRCode = value; OnPropertyChanged(nameof(NotShowQRCode));
            }
        }
        public bool NotShowWMS
        {
            get { return notShowWMS; }
            set
            {
                notShowWMS = value; OnPropertyChanged(nameof(NotShowWMS));
            }
        }
        public bool NotShowEvaluation
        {
            get { return notShowEvaluation; }
            set
            {
                notShowEvaluation = value; OnPropertyChanged(nameof(NotShowEvaluation));
            }
        }
        public bool NotShow3D
        {
            get { return notShow3D; }
            set
            {
                notShow3D = value; OnPropertyChanged(nameof(NotShow3D));
            }
        }
        public bool NotShowUpdate
        {
            get { return notShowUpdate; }
            set
            {
                notShowUpdate = value; OnPropertyChanged(nameof(NotShowUpdate));
            }
        }
        public bool NotShowLowCode
        {
            get { return notShowLowCode; }
            set
            {
                notShowLowCode = value; OnPropertyChanged(nameof(NotShowLowCode));
            }
        }
        public bool NotShowTooltip
        {
            get { return notShowTooltip; }
            set
            {
                notShowTooltip = value; OnPropertyChanged(nameof(NotShowTooltip));
            }
        }
        /// <summary>
        /// 编译替換
        /// </summary>
        public string CompileReplace
        {
            get { return compileReplace; }
            set
            {
                compileReplace = value;
                OnPropertyChanged(nameof(CompileReplace));
            }
        }

        /// <summary>
        /// Text setting, empty by default, persisted under the key "OpenSystemWithProject".
        /// </summary>
        string openSystemWithProject = "";
        public string OpenSystemWithProject
        {
            get { return openSystemWithProject; }
            set
            {
                openSystemWithProject = value;
                OnPropertyChanged(nameof(OpenSystemWithProject));
            }
        }

        /// <summary>
        /// 复制全部属性
        /// </summary>
        /// <returns></returns>
        public ThemeConfig Clone()
        {
            //新建对象
            ThemeConfig config = new ThemeConfig();

            //绑定所有的公开属性到对象
            List<PropertyInfo> PropertyList = new List<PropertyInfo>();
            // GetCurrentMethod().DeclaringType resolves to ThemeConfig here. BindingFlags.Instance
            // leaves out the static Instance property, so only per-object settings are collected.
            // Every property shown in this class has both a getter and a setter, so each one
            // passes the filter, and a property added later is picked up without editing this
            // method.
            foreach (PropertyInfo p in MethodBase.GetCurrentMethod().DeclaringType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (p.CanRead || p.CanWrite) PropertyList.Add(p);
            }
            foreach (PropertyInfo p in PropertyList)
            {
                // Value-type settings are copied by value. Servers is a reference, so the clone
                // receives the same Dictionary object, and adding an entry through the clone also
                // changes the source.
                object val = p.GetValue(this, null);           //取原值
                // Assigns through the setter, which raises PropertyChanged on the new object. That
                // object was created just above and has no handlers yet.
                p.SetValue(config, val, null);                 //存入新值
            }
            return config;
        }
        public void CopyFrom(ThemeConfig cfg)
        {
            // 绑定所有的公开属性到对象
            var propertyList = new List<PropertyInfo>();
            // Uses the same property enumeration as Clone, so both methods always move the same
            // set of properties. A null cfg makes the first GetValue throw before any property of
            // this object is changed.
            foreach (var prop in MethodBase.GetCurrentMethod().DeclaringType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (prop.CanRead || prop.CanWrite)
                {
                    propertyList.Add(prop);
                }
            }

            // 遍历每个属性并将值复制到该对象
            foreach (var prop in propertyList)
            {
                object val = prop.GetValue(cfg, null);  // 从配置中读取原始值
                // Each assignment goes through the setter, so handlers on this object, such as
                // bindings on Instance, see one PropertyChanged per property, even for unchanged
                // values. Servers is again shared by reference with cfg.
                prop.SetValue(this, val, null);        // 设置存储为新值
            }
        }
        public void Save()
        {
            // Joins the directory and file name with a backslash, the Windows separator. The file
            // holds JSON text despite its .ini suffix.
            string configPath = Associate.GetApplicationDirectory() + "\\themesConfig.ini";
            JObject jobj = new JObject();
            // Each key matches the property name that Load checks. Some lines read the backing
            // field and others read the property, which gives the same value because each getter
            // only returns its field.
            jobj.Add(new JProperty("NotShowBradeZo", NotShowBradeZo));
            jobj.Add(new JProperty("NotShowUpCloud", this.notShowUpCloud));
            jobj.Add(new JProperty("NotShowGit", this.notShowGit));
            jobj.Add(new JProperty("NotShowRecord", this.NotShowRecord));
            jobj.Add(new JProperty("NotShowOperateHistory", this.notShowOperateHistory));
            jobj.Add(new JProperty("NotShowQRCode", NotShowQRCode));
            jobj.Add(new JProperty("NotShowWMS", NotShowWMS));
            jobj.Add(new JProperty("NotShow3D", NotShow3D));
            jobj.Add(new JProperty("NotShowUpdate", NotShowUpdate));
            jobj.Add(new JProperty("NotShowLowCode", NotShowLowCode));
            jobj.Add(new JProperty("NotShowTooltip", NotShowTooltip));
            jobj.Add(new JProperty("NotShowEvaluation", NotShowEvaluation));
            jobj.Add(new JProperty("NotShowSolar", NotShowSolar));
            jobj.Add(new JProperty("CompileReplace", CompileReplace));
            jobj.Add(new JProperty("NotShowVideosWall", this.notShowVideosWall));
            jobj.Add(new JProperty("Password", this.Password));
            jobj.Add(new JProperty("GitToken", this.GitToken));
            jobj.Add(new JProperty("GitUserName", this.GitUserName));
            jobj.Add(new JProperty("GitEmail", this.GitEmail));
            jobj.Add(new JProperty("GitPassword", this.GitPassword));
            jobj.Add(new JProperty("BusinessVersion", this.businessVersion));
            jobj.Add(new JProperty("CurrentVersion", this.CurrentVersion));
            jobj.Add(new JProperty("DisableUpdate", this.DisableUpdate));
            jobj.Add(new JProperty("UpdateSource", this.UpdateSource));
            jobj.Add(new JProperty("CompanyName", this.CompanyName));
            jobj.Add(new JProperty("AccountName", this.AccountName));
            jobj.Add(new JProperty("ImportTheme", this.ImportTheme));
            jobj.Add(new JProperty("ImportLanguage", this.ImportLanguage));
            jobj.Add(new JProperty("UseImportTheme", this.UseImportTheme));
            jobj.Add(new JProperty("UseImportLanguage", this.UseImportLanguage));
            jobj.Add(new JProperty("Administriater", this.Administriater));
            jobj.Add(new JProperty("CurrentTheme", this.CurrentTheme));
            jobj.Add(new JProperty("CurrentLanguage", this.CurrentLanguage));
            jobj.Add(new JProperty("NotShowSettings", this.notShowSettings));
            jobj.Add(new JProperty("CloseQA", this.closeQA));
            jobj.Add(new JProperty("NotShowBugReport", this.notShowBugReport));
            jobj.Add(new JProperty("FixedFPS", this.fixedFPS));
            jobj.Add(new JProperty("FixedFPSValue", this.fixedFPSValue));
            jobj.Add(new JProperty("ImproveFPS", this.improveFPS));
            jobj.Add(new JProperty("OpenSystemWithProject", this.OpenSystemWithProject));
            // JObject.FromObject turns the dictionary into a nested object such as {"x": "y"}.
            // Load turns it back with ToObject<Dictionary<string, string>>.
            jobj.Add(new JProperty("Servers", JObject.FromObject(this.Servers)));

            // WriteAllText replaces the whole file on each call, and JObject.ToString produces
            // indented JSON. I/O exceptions are not caught here and reach the caller.
            File.WriteAllText(configPath, jobj.ToString());
        }
        /// <summary>
        /// Takes an already parsed object, so reading and parsing the file is left to the caller.
        /// Keys are applied in this order and each one only when present, so a partial object
        /// changes only those settings. If a value cannot convert, such as text under a bool key,
        /// ToObject throws; the settings above it are already assigned and the rest are skipped.
        /// </summary>
        public void Load(JObject jobj)
        {
            if (jobj["NotShowUpCloud"] != null) NotShowUpCloud = jobj["NotShowUpCloud"].ToObject<bool>();
            if (jobj["NotShowGit"] != null) NotShowGit = jobj["NotShowGit"].ToObject<bool>();
            if (jobj["NotShowRecord"] != null) NotShowRecord = jobj["NotShowRecord"].ToObject<bool>();
            if (jobj["NotShowOperateHistory"] != null) NotShowOperateHistory = jobj["NotShowOperateHistory"].ToObject<bool>();
            if (jobj["GitToken"] != null) GitToken = jobj["GitToken"].ToObject<string>();
            if (jobj["GitUserName"] != null) GitUserName = jobj["GitUserName"].ToObject<string>();
            if (jobj["GitEmail"] != null) GitEmail = jobj["GitEmail"].ToObject<string>();
            if (jobj["GitPassword"] != null) GitPassword = jobj["GitPassword"].ToObject<string>();
            if (jobj["Password"] != null) Password = jobj["Password"].ToObject<string>();
            if (jobj["NotShowBradeZo"] != null) NotShowBradeZo = jobj["NotShowBradeZo"].ToObject<bool>();
            if (jobj["NotShowEvaluation"] != null) NotShowEvaluation = jobj["NotShowEvaluation"].ToObject<bool>();
            if (jobj["NotShowQRCode"] != null) NotShowQRCode = jobj["NotShowQRCode"].ToObject<bool>();
            if (jobj["NotShowVideosWall"] != null) NotShowVideosWall = jobj["NotShowVideosWall"].ToObject<bool>();
            if (jobj["NotShowWMS"] != null) NotShowWMS = jobj["NotShowWMS"].ToObject<bool>();
            if (jobj["NotShow3D"] != null) NotShow3D = jobj["NotShow3D"].ToObject<bool>();
            if (jobj["NotShowUpdate"] != null) NotShowUpdate = jobj["NotShowUpdate"].ToObject<bool>();
            if (jobj["NotShowLowCode"] != null) NotShowLowCode = jobj["NotShowLowCode"].ToObject<bool>();
            if (jobj["NotShowTooltip"] != null) NotShowTooltip = jobj["NotShowTooltip"].ToObject<bool>();
            if (jobj["NotShowSolar"] != null) NotShowSolar = jobj["NotShowSolar"].ToObject<bool>();
            if (jobj["CompileReplace"] != null) CompileReplace = jobj["CompileReplace"].ToObject<string>();
            if (jobj["BusinessVersion"] != null) BusinessVersion = jobj["BusinessVersion"].ToObject<bool>();
            if (jobj["CurrentVersion"] != null) CurrentVersion = jobj["CurrentVersion"].ToObject<string>();
            if (jobj["DisableUpdate"] != null) DisableUpdate = jobj["DisableUpdate"].ToObject<bool>();
            if (jobj["UpdateSource"] != null) UpdateSource = jobj["UpdateSource"].ToObject<string>();
            if (jobj["CompanyName"] != null) CompanyName = jobj["CompanyName"].ToObject<string>();
            if (jobj["AccountName"] != null) AccountName = jobj["AccountName"].ToObject<string>();
            if (jobj["ImportTheme"] != null) ImportTheme = jobj["ImportTheme"].ToObject<string>();
            if (jobj["ImportLanguage"] != null) ImportLanguage = jobj["ImportLanguage"].ToObject<string>();
            if (jobj["UseImportTheme"] != null) UseImportTheme = jobj["UseImportTheme"].ToObject<bool>();
            if (jobj["UseImportLanguage"] != null) UseImportLanguage = jobj["UseImportLanguage"].ToObject<bool>();
            if (jobj["Administriater"] != null) Administriater = jobj["Administriater"].ToObject<bool>();
            if (jobj["CurrentTheme"] != null) CurrentTheme = jobj["CurrentTheme"].ToObject<string>();
            if (jobj["CurrentLanguage"] != null) CurrentLanguage = jobj["CurrentLanguage"].ToObject<string>();
            if (jobj["NotShowSettings"] != null) NotShowSettings = jobj["NotShowSettings"].ToObject<bool>();
            if (jobj["CloseQA"] != null) CloseQA = jobj["CloseQA"].ToObject<bool>();
            if (jobj["NotShowBugReport"] != null) NotShowBugReport = jobj["NotShowBugReport"].ToObject<bool>();
            if (jobj["FixedFPS"] != null) FixedFPS = jobj["FixedFPS"].ToObject<bool>();
            // ToObject<int> takes a JSON integer such as 60, and any int it yields is stored as it
            // is.
            if (jobj["FixedFPSValue"] != null) FixedFPSValue = jobj["FixedFPSValue"].ToObject<int>();
            if (jobj["ImproveFPS"] != null) ImproveFPS = jobj["ImproveFPS"].ToObject<bool>();
            if (jobj["OpenSystemWithProject"] != null) OpenSystemWithProject = jobj["OpenSystemWithProject"].ToObject<string>();
            // Replaces the whole dictionary rather than merging into it, so entries absent from
            // the JSON are dropped. Servers is an auto-property without notification, so no
            // PropertyChanged is raised for this assignment.
            if (jobj["Servers"] != null) Servers = jobj["Servers"].ToObject<Dictionary<string, string>>();
        }

    }
}
