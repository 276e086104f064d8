/*
 * Manages login and permission checks over an observable list of AuthorityEntity objects. It keeps
 * every drawing item in step with its network, its layer, the shared Views and Items lists and one
 * per-type collection, and records pending additions, changes and deletions when
 * NeedRecordAddDeleteItems is set. Items are rebuilt from project JSON through AddItems. A
 * reflective pass stores each shown property's starting value in PropertiesDefaultsCache. A timer
 * handler averages redraw counts. Init must run InitDefaultAuthorityDic before
 * CreateDefaultAuthority, which also logs the new default entity in.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Database;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using BradeZo.Viewer.View.Toys;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Printing;
using System.IO;


using BradeZo.View;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using System.Timers;
using BradeZo.Modules.Authority;
using BradeZo.Core;
using BradeZo.Model.Interface;

namespace BradeZo.Model
{
    public partial class Global : INotifyPropertyChanged, ITaskOwner, IDisposable , IGPropertyShowInMapOwner , ReparseObject , IRecordChild
    {
        #region 权限相关
        /// <summary>
        /// The setter replaces the whole list instance and raises a change notification;
        /// CreateDefaultAuthority relies on this to swap in a fresh list.
        /// </summary>
        public SafeListObserverable<AuthorityEntity> AuthorityEntityList
        {
            get { return authorityEntityList; }
            set
            {
                authorityEntityList = value;
                OnPropertyChanged(nameof(AuthorityEntityList));
            }
        }
        /// <summary>
        /// An empty string means nobody is logged in: LogoutProject sets it to "" and
        /// AuthorityAccess treats "" as not logged in.
        /// </summary>
        public string LoginAuthority
        {
            get { return loginAuthority; }
            set
            {
                loginAuthority = value;
                OnPropertyChanged(nameof(LoginAuthority));
            }
        }

        /// <summary>
        /// Set to "UI_已登录" by TryAutoLogin and LoginProject; LogoutProject does not change it.
        /// </summary>
        public string LoginStatus
        {
            get { return loginStatus; }
            set
            {
                loginStatus = value;
                OnPropertyChanged(nameof(LoginStatus));
            }
        }
        public AuthorityEntity LoginAuthEntity
        {
            get { return loginAuthEntity; }
            set
            {
                loginAuthEntity = value;
                OnPropertyChanged(nameof(LoginAuthEntity));
            }
        }

        public bool IsLoginProject
        {
            get { return isLoginProject; }
            set
            {
                isLoginProject = value;
                OnPropertyChanged(nameof(IsLoginProject));
            }
        }
        /// <summary>
        /// The notification is raised with the list's own property name, so bindings refresh even
        /// though the list instance stays the same.
        /// </summary>
        public void AuthorityEntityListAdd(AuthorityEntity auth)
        {
            AuthorityEntityList.Add(auth);
            OnPropertyChanged(nameof(AuthorityEntityList));
        }
        #region 自动登录相关
        /// <summary>
        /// Picks the first entity in list order that has AutoLogin set. It applies the same state
        /// as a successful LoginProject, but it checks no password and raises no LoginChangedEvent.
        /// Returns false when no entity is flagged.
        /// </summary>
        public bool TryAutoLogin()
        {
            var auth = AuthorityEntityList.Where(x=>x.AutoLogin).FirstOrDefault();
            if (auth != null)
            {
                LoginAuthEntity = auth;
                LoginAuthority = auth.Name;
                auth.LoginTime = DateTime.Now;
                IsLoginProject = true;
                LoginStatus = "UI_已登录";
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Makes the named entity the only auto-login one: every other entity's flag is cleared. If
        /// no name matches, all flags end up false. If names repeat, each match is flagged, and
        /// TryAutoLogin then takes the first.
        /// </summary>
        public void RememberAuth(string name)
        {
            if (AuthorityEntityList == null || AuthorityEntityList.Count == 0)
                return;
            foreach (AuthorityEntity auth in AuthorityEntityList)
            {
                if (auth.Name == name)
                    auth.AutoLogin = true;
                else
                    auth.AutoLogin = false;
            }
        }
        #endregion
        /// <summary>
        /// Subscribers get the old and new account names on a login, the attempted name on a failed
        /// login, and the account plus operation descriptions on each permission check.
        /// </summary>
        public delegate void LoginChangedEventHandler(object sender, LoginChangedEventArgs e);
        public event LoginChangedEventHandler LoginChangedEvent;//登录用户改变
        public delegate void LoginErrorEventHandler(object sender, LoginErrorEventArgs e);
        public event LoginErrorEventHandler LoginErrorEvent;//登录失败
        public delegate void OperateChangedEventHandler(object sender, OperateChangedEventArgs e);
        public event OperateChangedEventHandler OperateChangedEvent;
        /// <summary>
        /// A null or empty account list returns true without changing any login state. Otherwise
        /// the first entity whose name and password both match by string equality wins. Any other
        /// result raises LoginErrorEvent and returns false.
        /// </summary>
        public bool LoginProject(string name, string password, bool rememberMe = false)
        {

            if (AuthorityEntityList == null || AuthorityEntityList.Count == 0)
                return true;
            string prevName = LoginAuthority == "" ? "未登录账户" : LoginAuthority;
            foreach (AuthorityEntity auth in AuthorityEntityList)
            {
                if (auth.Name == name && auth.Password == password)
                {
                    // Raised before the state below changes, so handlers see the previous
                    // LoginAuthority as the old name and the matched name as the new one.
                    LoginChangedEvent?.Invoke(this, new LoginChangedEventArgs(LoginAuthority, auth.Name));

                    // RememberAuth runs before the login state is set. With rememberMe false,
                    // existing AutoLogin flags are left as they are.
                    if (rememberMe)
                        RememberAuth(name);
                    LoginAuthEntity = auth;
                    LoginAuthority = auth.Name;
                    auth.LoginTime = DateTime.Now;
                    IsLoginProject = true;

                    LoginStatus = "UI_已登录";
                    return true;
                }
            }

            LoginErrorEvent?.Invoke(this, new LoginErrorEventArgs(name));
            return false;
        }

        /// <summary>
        /// Returns false and does nothing when not logged in. Otherwise it clears the entity and
        /// the name, so later AuthorityAccess calls report "not logged in".
        /// </summary>
        public bool LogoutProject()
        {
            if (!IsLoginProject)
                return false;
            LoginAuthEntity = null;
            LoginAuthority = "";
            IsLoginProject = false;

            return true;
        }

        /// <summary>
        /// With no login it always shows the warning and returns false, whatever showMsgBox is.
        /// Otherwise LevelEnough decides. OperateChangedEvent fires for each checked operation,
        /// allowed or denied. showMsgBox only controls the denial message.
        /// </summary>
        public bool AuthorityAccess(MainOperateEnum mainOperate, AuthorityOperateEnum operate , bool showMsgBox = true)
        {
            if (LoginAuthEntity == null || LoginAuthority == "")
            {
                BradeZo.Modules.Warning.DWarningHelper.WarningFactory(BradeZo.Modules.Warning.WarningTypeEnum.Warning, "权限异常", "系统", "当前未登录任何账号，请先登录后操作！");
                return false;
            }
            var ret = LoginAuthEntity.LevelEnough(mainOperate, operate);
            // The empty-name case already returned above, so here prevName is always the logged-in
            // name.
            string prevName = LoginAuthority == "" ? "未登录账户" : LoginAuthority;
            OperateChangedEvent?.Invoke(this, new OperateChangedEventArgs(prevName, Enum_Untity.GetDescriptionByName<MainOperateEnum>(mainOperate),
                        Enum_Untity.GetDescriptionByName<AuthorityOperateEnum>(operate)));
            if (showMsgBox && !ret)
            {
                BradeZo.Modules.Warning.DWarningHelper.WarningFactory(BradeZo.Modules.Warning.WarningTypeEnum.Warning, "权限异常", "系统",
                    $"您不具备 {Enum_Untity.GetDescriptionByName<AuthorityOperateEnum>(operate)} {Enum_Untity.GetDescriptionByName<MainOperateEnum>(mainOperate)} 的权限");
            }
            return ret;
        }
        /// <summary>
        /// Checks a given entity without reading or changing login state and without raising
        /// OperateChangedEvent. A null entity still shows the not-logged-in warning.
        /// </summary>
        public bool AuthorityAccess(AuthorityEntity authority, MainOperateEnum mainOperate, AuthorityOperateEnum operate)
        {
            if (authority == null)
            {
               
                BradeZo.Modules.Warning.DWarningHelper.WarningFactory(BradeZo.Modules.Warning.WarningTypeEnum.Warning, "权限异常", "系统", "当前未登录任何账号，请先登录后操作！");
                return false;
            }
            var ret = authority.LevelEnough(mainOperate, operate);
            
            return ret;
        }

        /// <summary>
        /// Returns the first entity with that name, or null when there is none.
        /// </summary>
        public AuthorityEntity GetAuthority(string name)
        {
            return AuthorityEntityList.Where(x=>x.Name==name).FirstOrDefault();
        }

        /// <summary>
        /// Needs both name and password to match; returns null on no match.
        /// </summary>
        public AuthorityEntity GetAuthority(string name , string password)
        {
            return AuthorityEntityList.Where(x => x.Name == name && x.Password == password).FirstOrDefault();
        }

        /// <summary>
        /// Uses the same predicate as the two-argument GetAuthority, returning only whether any
        /// entity matches.
        /// </summary>
        public bool AuthorityVerify(string name, string password)
        {
            return AuthorityEntityList.Where(x => x.Name == name && x.Password == password).Any();
        }
        /// <summary>
        /// Removes only the first entity with that name; an unknown name is a no-op with no
        /// notification.
        /// </summary>
        public void AuthorityEntityListRemove(string name)
        {
            var entity = AuthorityEntityList.Where(x => x.Name == name).FirstOrDefault();

            if (entity == null)
                return;

            AuthorityEntityListRemove(entity);
        }

        /// <summary>
        /// Removes the entity and re-raises the list notification, as AuthorityEntityListAdd does.
        /// </summary>
        public void AuthorityEntityListRemove(AuthorityEntity auth)
        {
            AuthorityEntityList.Remove(auth);
            OnPropertyChanged(nameof(AuthorityEntityList));
        }
        #endregion

        /// <summary>
        /// Clear empties the old instance before it is replaced, so anything still holding the old
        /// list reference sees it empty. The new list then holds one Master-level, auto-login
        /// entity, which is logged in at once.
        /// </summary>
        public void CreateDefaultAuthority()
        {
            AuthorityEntityList.Clear();
            AuthorityEntityList = new SafeListObserverable<AuthorityEntity>();
            AuthorityEntity admin = new AuthorityEntity()
            {
                IsEnable = true,
                Level = AuthorityLevelEnum.Master,
                Name = "admin",
                Password = "admin",
                AutoLogin = true
            };
            // NameInfo is filled from the level's defined name info, so it must be built after
            // Level is set in the initializer.
            admin.NameInfo = GetDefinedLevelNameInfo(admin.Level);
            AuthorityEntityListAdd(admin);
            // This succeeds because the list now holds exactly this one entity. Passing false
            // keeps the AutoLogin flag set in the initializer.
            LoginProject(admin.Name, admin.Password, false);
        }

        /// <summary>
        /// The name is an enum description turned back into a MainOperateEnum key. It returns null
        /// when that key is missing from AuthorityDefaultSwitchList or has no entry for the level.
        /// Otherwise it returns new info carrying only that entry's Operate.
        /// </summary>
        public AuthorityNameInfo GetDefinedInfoFromNameAndLevel(string name, AuthorityLevelEnum level)
        {
            var mainName = Enum_Untity.GetEnumFromDescription<MainOperateEnum>(name);
            if (!AuthorityDefaultSwitchList.ContainsKey(mainName))
                return null;
            var info = new AuthorityNameInfo();

            var levelList = AuthorityDefaultSwitchList[mainName];
            var levelInfo = levelList.Where(info => info.Level == level).FirstOrDefault();
            if (levelInfo == null)
                return null;
            info.Operate = levelInfo.Operate;
            return info;
        }
        /// <summary>
        /// The default dictionary is built first, then CreateDefaultAuthority replaces all accounts
        /// with the default one and logs it in.
        /// </summary>
        public void Init()
        {
            InitDefaultAuthorityDic();
            CreateDefaultAuthority();
        }
        /// <summary>
        /// Fills PropertiesDefaultsCache with starting values keyed by (detail name, property name,
        /// type name). Keys use Global's type name for Global itself, and the item and control type
        /// names for each shown drawing type. GetValue(null) means each PropertyShow must be
        /// static.
        /// </summary>
        public void GetDefaultProperties()
        {
            Type globalType = Global.Instance.GetType();
            PropertyInfo pis = globalType.GetProperty("PropertyShow", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (pis != null)
            {
                PropertyDetailCollection pd = pis.GetValue(null) as PropertyDetailCollection;
                // A detail's PropertyInfo is used when present, otherwise its GPropertyInfo.
                // Details with neither are skipped. Values are read from the live Global.Instance,
                // so they reflect its state when this runs.
                foreach (var pair in pd.Map)
                {
                    var pdd = pair.Value;
                    var tt = pdd.PropertyInfo;
                    if (tt != null)
                    {
                        var value = tt.GetValue(Global.Instance);
                        PropertiesDefaultsCache.Instance.Add(pdd.Name, tt.Name, globalType.Name, new PropertyDefaultsCache() { Name = tt.Name, DefaultValue = value, PD = pdd });
                    }
                    else
                    {
                        var gpi = pdd.GPropertyInfo;
                        if (gpi != null)
                        {
                            var value = gpi.GetValue(Instance);
                            PropertiesDefaultsCache.Instance.Add(pdd.Name, gpi.Name, globalType.Name, new PropertyDefaultsCache() { Name = gpi.Name, DefaultValue = value, PD = pdd });
                        }
                    }
                }
            }

            // Every public class in the Controls namespace must have an Info property readable
            // with a null target, or the loop throws.
            List<Type> DrawingTypes = (from t in Assembly.GetExecutingAssembly().GetTypes() where t.IsClass && t.IsPublic && t.Namespace == "BradeZo.Viewer.View.Controls" select t).ToList();
            foreach (var t in DrawingTypes)
            {
                PropertyInfo pi = t.GetProperty("Info", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                var info = pi.GetValue(null) as SDrawingInfo;

            }

            // One buffer is reused and cleared for each type group, so each group is sorted on its
            // own.
            List<SDrawingInfo> temp = new List<SDrawingInfo>();
            foreach (var tp in SDrawingTypeCollection.TypeList)
            {
                temp.Clear();
                foreach (var ctp in tp.ControlTypeList)
                {
                    PropertyInfo tpi = ctp.GetProperty("Info", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    var info = tpi.GetValue(null) as SDrawingInfo;
                    // Only infos marked AllowShow are kept, then ordered by ShowNumber ascending;
                    // for example, ShowNumber 3, 1, 2 is processed as 1, 2, 3.
                    if (info.AllowShow)
                        temp.Add(info);
                }
                temp = temp.OrderBy(x => x.ShowNumber).ToList();
                foreach (SDrawingInfo info in temp)
                {

                    // A throwaway item is built with the parameterless constructor, so the cached
                    // values are what a newly made item and its view start with.
                    var item = Activator.CreateInstance(info.ItemType) as Item;
                    var itemPropertyShow = info.ItemType.GetProperty("PropertyShow", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);


                    if (itemPropertyShow != null)
                    {
                        PropertyDetailCollection pd = itemPropertyShow.GetValue(null) as PropertyDetailCollection;
                        foreach (var pair in pd.Map)
                        {
                            var pdd = pair.Value;
                            var tt = pdd.PropertyInfo;
                            if (tt != null)
                            {
                                var value = tt.GetValue(item);
                                PropertiesDefaultsCache.Instance.Add(pdd.Name, tt.Name, info.ItemType.Name, new PropertyDefaultsCache() { Name = tt.Name, DefaultValue = value, PD = pdd });
                            }
                            else
                            {
                                var gpi = pdd.GPropertyInfo;
                                if (gpi != null)
                                {
                                    var value = gpi.GetValue(item);
                                    PropertiesDefaultsCache.Instance.Add(pdd.Name, gpi.Name, info.ItemType.Name, new PropertyDefaultsCache() { Name = gpi.Name, DefaultValue = value, PD = pdd });
                                }
                            }
                        }
                    }
                    // Control defaults are read from the temporary item's View, not from a
                    // separately created control.
                    PropertyInfo controlPropertyShow = info.ControlType.GetProperty("PropertyShow", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (controlPropertyShow != null)
                    {
                        PropertyDetailCollection pd = controlPropertyShow.GetValue(null) as PropertyDetailCollection;
                        foreach (var pair in pd.Map)
                        {
                            var pdd = pair.Value;
                            var tt = pdd.PropertyInfo;
                            if (tt != null)
                            {
                                var value = tt.GetValue(item.View);
                                PropertiesDefaultsCache.Instance.Add(pdd.Name, tt.Name, info.ControlType.Name, new PropertyDefaultsCache() { Name = tt.Name, DefaultValue = value, PD = pdd });
                            }
                            else
                            {
                                var gpi = pdd.GPropertyInfo;
                                if (gpi != null)
                                {
                                    var value = gpi.GetValue(item.View);
                                    PropertiesDefaultsCache.Instance.Add(pdd.Name, gpi.Name, info.ControlType.Name, new PropertyDefaultsCache() { Name = gpi.Name, DefaultValue = value, PD = pdd });
                                }
                            }
                        }
                    }

                    // The temporary view is deleted before its item. Exceptions in this cleanup
                    // are swallowed, so one type failing to delete does not stop the pass.
                    try
                    {
                        item?.View?.Delete(false);
                        item?.Delete();
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Each signal's value is read with GetValue(true) and stored in ValueCache. Then every
        /// SignalGenerator that shows quick signals and lists this signal in QuickSignalsConv has
        /// its view repainted. Exceptions are caught per signal, so one bad signal does not stop
        /// the rest.
        /// </summary>
        public async System.Threading.Tasks.Task SIGNALProcess()
        {
            API.SIGNALs.Foreach(signal =>
            {
                try
                {
                    var rosult = signal.GetValue(true);
                    signal.ValueCache = rosult;
                    List<SignalGenerator> ss = SignalGenerators.Where(x => x.AsQuickSignalsViewer && x.QuickSignalsConv.IndexOf(signal) != -1).ToList();
                    foreach (SignalGenerator s in ss)
                    {
                        s?.View?.SafeInvalidate();
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// The System database is created with default settings. The LowCode database is given a
        /// special directory, which is created first if it does not exist.
        /// </summary>
        public void InitDataCenter()
        {
            SystemDataCenter = DataCenterHelper.DataCenterFactory<Modules.Database.DB.DBSqlite>("System", db => db.DbName = "System");
            
            if (!Directory.Exists(lowCodeDBDir))
                Directory.CreateDirectory(lowCodeDBDir);
            
            LowCodeDataCenter = DataCenterHelper.DataCenterFactory<Modules.Database.DB.DBSqlite>("LowCode", db => { db.DbName = "LowCode"; db.SpecialFileDirectory = lowCodeDBDir; });
        }
        public void InitAllData()
        {
            AllData.Instance.Init();
        }
        /// <summary>
        /// Duration makes both gaps positive, even if a stored time is later than now. Once at
        /// least 1 s has passed since the last average, ReDrawCount becomes the list average
        /// divided by ViewsCount, rounded to 2 places. For example, counts 30 and 50 with 4 views
        /// give 40 / 4 = 10. Any exception is swallowed.
        /// </summary>
        private void ATimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            double secondsSinceTrim = 0, secondsSinceAverage = 0;
            var sinceTrim = redrawTrimTime - DateTime.Now;
            sinceTrim = sinceTrim.Duration();
            secondsSinceTrim = sinceTrim.TotalSeconds;

            var sinceAverage = redrawAverageTime - DateTime.Now;
            sinceAverage = sinceAverage.Duration();
            secondsSinceAverage = sinceAverage.TotalSeconds;

            try
            {
                if (secondsSinceAverage >= 1)
                {
                    redrawAverageTime = DateTime.Now;
                    // Both counts must be positive: an empty list cannot be averaged, and zero
                    // views would make the divisor zero.
                    if (ReDrawCountList.Count > 0 && ViewsCount > 0)
                    {
                        ReDrawCountList.Lock(list =>
                        {
                            ReDrawCount = Math.Round(list.Average() / ViewsCount, 2);
                        });
                    }
                }

                // Every 5 s or more, a list longer than 101 entries is cut to its newest 100; for
                // example, 150 entries skip 50. A list of exactly 101 is left as is.
                if (secondsSinceTrim >= 5)
                {
                    redrawTrimTime = DateTime.Now;
                    if (ReDrawCountList.Count > 101)
                        ReDrawCountList = ReDrawCountList.Skip(ReDrawCountList.Count - 100).ToSafeList();
                }
            }
            catch { }
        }

        /**
 * 处理数据修改记录
 */
        private void View_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender must be an ISDrawing. Changes on IAgv models and on views already flagged
            // deleted are ignored. Otherwise the item's one entry in NewAddOrModifyItems gets a
            // fresh timestamp, or a new entry is added, so each item appears at most once.
            var item = (sender as ISDrawing).Model;
            if(item is IAgv)
            {

            }
            else
            {
                if (item.View.DeleteFlag) return;

                var val = NewAddOrModifyItems.WhereFirstOrDefault(x => x.Item1 == item);
                var index = NewAddOrModifyItems.IndexOf(val);
                if (index != -1)
                    NewAddOrModifyItems[index] = (item, DateTime.Now);
                else
                    NewAddOrModifyItems.Add((item, DateTime.Now));
            }
        }

        /// <summary>
        /// Undoes AddItems: it detaches the item from its network and layer, drops it from Views
        /// and Items, then removes it from the first per-type collection whose test matches. Paths
        /// are matched through the view. CircleDot is removed through DotInfoHelper.
        /// </summary>
        public void DeleteItem(Items.Item item)
        {
           item?.Network?.RemoveItem(item);
            item.View?.Layer?.RemoveChild(item.View);
            Views.Remove(item.View);
            this.Items.Remove(item);
            if (item.View is IPath path) Paths.Remove(path);
            else if (item is Station station) Stations.Remove(station);
            else if (item is Agv agv) Agvs.Remove(agv);
            else if (item is ControlArea control) ControlAreas.Remove(control);
            else if (item is SGroup sGroup) SGroups.Remove(sGroup);
            else if (item is CircleDot circleDot) DotInfoHelper.DotInfoRemove(circleDot);
            else if (item is SignalGenerator signalGenerator) SignalGenerators.Remove(signalGenerator);
            else if (item is Picture picture) Pictures.Remove(picture);
            else if (item is Text text) Texts.Remove(text);
            else if (item is PointCloud pointCloud) PointClouds.Remove(pointCloud);
            else if (item is Storage storage) Storages.Remove(storage);
            else if (item is Door door) Doors.Remove(door);

            // 当修改的元素从画布中删除的时候，是不需要记录的，只记录delete
            if (NeedRecordAddDeleteItems)
            {
                // A pending add or modify entry is dropped, so an item deleted after being added
                // or changed is reported only as a deletion.
                var recorded = NewAddOrModifyItems.WhereFirstOrDefault(x => x.Item1 == item);
                var recordIndex = NewAddOrModifyItems.IndexOf(recorded);
                if (recordIndex != -1)
                    NewAddOrModifyItems.RemoveAt(recordIndex);

                NewDeleteItems.Add((item, DateTime.Now)); // 由于所有的删除都会执行确保只删除一次，所以firstordefault不会出问题
            }

            if (NeedRecordAddDeleteItems)
            {
                // Unsubscribing stops later changes to the removed view from being recorded as
                // modifications.
                item.View.PropertyChanged -= View_PropertyChanged;
            }
        }

        /// <summary>
        /// 添加项到本地化主控（只有添加Item对象才能这样做，其余的元素如View都不可以，否则会导致主控类不统一）
        /// </summary>
        /// <param name="item"></param>
        public void AddItems(Items.Item item, Layer layer = null, INetwork network = null)
        {
            // The item is first taken off its previous network. It is taken off its previous layer
            // only when no project is loading.
            if (item.Network != null) item.Network.RemoveItem(item);
            if (item.View.Layer != null && !instance.LoadingProject) item.View.Layer.RemoveChild(item.View);
            // The network is the explicit argument, else CurrentAdditionNetwork, else
            // CurrentNetwork. The parameter itself is overwritten, and that later decides
            // recording. Passing none while an addition network differs from CurrentNetwork means
            // no record and no subscription.
            if (Instance.CurrentAdditionNetwork != null && network == null)
                network = Instance.CurrentAdditionNetwork;

            if (network != null) item.Network = network;
            else item.Network = CurrentNetwork;

            // FloorNet is taken from the addition network only outside project loading; during
            // loading DeserializeItems sets it instead.
            if(!Instance.LoadingProject)
            {
                if (Instance.CurrentAdditionNetwork != null)
                    item.View.FloorNet = Instance.CurrentAdditionNetwork;
            }

            item.Network.AddItem(item);
            // An explicit layer wins. Otherwise Agv, Station and path items look up "设备层", "站点层"
            // and "线路层" by name, and anything else, or a failed lookup, falls back to
            // CurrentLayer.
            Layer defaultLayer;
            if (layer != null) item.View.Layer = layer;
            else
            {
                defaultLayer = CurrentLayer;
                if (item is Agv) defaultLayer = Instance.GetLayerFromName("设备层");
                else if (item is Station) defaultLayer = Instance.GetLayerFromName("站点层");
                else if (item.View is IPath) defaultLayer = Instance.GetLayerFromName("线路层");
                item.View.Layer = defaultLayer == null ? CurrentLayer : defaultLayer;
            }
            // A null layer leaves the view unattached but still tracked in Views and Items.
            if (item.View.Layer != null) item.View.Layer.AddChild(item.View);
            Views.Add(item.View);
            Items.Add(item);
            // Only the first matching branch runs. CircleDot is registered through DotInfoHelper
            // under its view's Name at point (0, 0) instead of a list.
            if (item.View is IPath path) Paths.Add(path);
            else if (item is Station station) Stations.Add(station);
            else if (item is Storage storage) Storages.Add(storage);
            else if (item is SGroup sGroup) SGroups.Add(sGroup);
            else if (item is Agv agv) Agvs.Add(agv);
            else if (item is ControlArea control) ControlAreas.Add(control);
            else if (item is CircleDot circleDot) DotInfoHelper.DotInfoFactory(((circleDot.View as CircleDotView).Name), new System.Windows.Point(0, 0), circleDot);
            else if (item is SignalGenerator signalGenerator) SignalGenerators.Add(signalGenerator);
            else if (item is Picture picture) Pictures.Add(picture);
            else if (item is Text text) Texts.Add(text);
            else if (item is PointCloud pointCloud) PointClouds.Add(pointCloud);
            else if (item is Door door) Doors.Add(door);
            
            // Only items on the current network are recorded; an existing entry gets a new
            // timestamp rather than a duplicate.
            if (NeedRecordAddDeleteItems)
            {
                if (network == null || network == CurrentNetwork)
                {
                    var val = NewAddOrModifyItems.WhereFirstOrDefault(x => x.Item1 == item);
                    var index = NewAddOrModifyItems.IndexOf(val);
                    if (index != -1)
                        NewAddOrModifyItems[index] = (item, DateTime.Now);
                    else
                        NewAddOrModifyItems.Add((item, DateTime.Now));
                }
            }

            // The PropertyChanged subscription has the same network condition as recording, so
            // DeleteItem's unsubscribe pairs with it.
            if (NeedRecordAddDeleteItems)
            {
                if (network == null || network == CurrentNetwork)
                    item.View.PropertyChanged += View_PropertyChanged;
            }
        }

        #region 绘图对象序列区

        /// <summary>
        /// 对json数组进行反序列化
        /// </summary>
        /// <param name="jobj"></param>
        internal static void DeserializeAllItem(JObject jobj)
        {
            // A missing "ItemsInNet" key loads nothing; each array element is handed to
            // DeserializeItems as one object.
            if (jobj["ItemsInNet"] != null)
            {
                JArray jarr = jobj["ItemsInNet"] as JArray;
                foreach (JToken t in jarr)
                {
                    DeserializeItems(t as JObject);
                }
            }
        }

        /// <summary>
        /// 对json对象进行反序列化
        /// </summary>
        /// <param name="jobj"></param>
        internal static void DeserializeItems(JObject jobj)
        {
            // Each "network" entry finds its network by GUID when one is present, else by the
            // integer ID, which is always read. Entries with an unknown network or an empty model
            // are skipped. AllLoaded runs on the loaded items only after the whole array has been
            // added.
            List<Item> items = new List<Item>();
            if (jobj["network"] != null)
            {
                JArray jarr = jobj["network"] as JArray;
                foreach (JToken t in jarr)
                {
                    JObject o = t as JObject;
                    int netID = o["ID"].ToObject<int>();
                    INetwork net = null;
                    if (o["GUID"] != null)
                    {
                        Guid g = o["GUID"].ToObject<Guid>();
                        net = Instance.GetNetFromID(g);
                    }
                    else net = Instance.GetNetFromID(netID);
                    if (net != null && o["model"].HasValues)
                    {
                        var iitem = Item.Deserialize(o["model"] as JObject);
                        if (iitem != null)
                        {
                            var uiItem = iitem as Item;

                            uiItem.ID = iitem.ID;// 因为构造函数默认会视为新创建的ID，但是此处是原先绘制的ID
                            var jView = o["view"] as JObject;
                            // The view is rebuilt for this item, and its stored layer is passed to
                            // AddItems so the item goes back on its saved layer.
                            var view = SDrawing.Deserialize(uiItem, jView) as ISDrawing;
                            Instance.AddItems(uiItem, view.Layer, net);
                            // Bounds are calculated and Loaded hooks run only after AddItems has
                            // placed the item on its network and layer.
                            view.CalcBound();
                            view.Loaded();
                            uiItem.Loaded();
                            // A network with a non-empty warehouse floor number becomes the view's
                            // FloorNet. This runs after AddItems, so it replaces any value set
                            // there.
                            if(!string.IsNullOrEmpty(net.WareHouseFloorNumber))
                                view.FloorNet = net;
                            items.Add(uiItem);
                        }
                    }
                }

                foreach (Item i in items)
                {
                    i.AllLoaded();
                }
            }
        }

        #endregion

        /// <summary>
        /// 当画布中的任何控件属性发生了变化时，都应当首先调用该函数
        /// </summary>
        public void Invalidate()
        {
            // Only raises the flag; no drawing happens here.
            AllDirty = true;
        }

        /// <summary>
        /// Appends without a duplicate check, so attaching the same toy twice adds it twice.
        /// </summary>
        public void ViewAddToyFactory(ISDrawing view, IAttachToy toy)
        {
            view.AttachToys.AttachToys.Add(toy);
        }

        
        /// <summary>
        /// Duplicates are ignored under lockGlobalViews; GlobalViewsRemove is likewise a no-op for
        /// a view not present.
        /// </summary>
        public void GlobalViewsAdd(IGlobalView globalView)
        {
            lock (lockGlobalViews)
            {
                if (!GlobalViews.Contains(globalView))
                    GlobalViews.Add(globalView);
            }
        }

        public void GlobalViewsRemove(IGlobalView globalView)
        {
            lock (lockGlobalViews)
            {
                if (GlobalViews.Contains(globalView))
                    GlobalViews.Remove(globalView);
            }
        }
        /// <summary>
        /// 当返回True的时候退出循环
        /// </summary>
        /// <param name="func"></param>
        public void GlobalViewsForeach(Func<IGlobalView, bool> func)
        {
            // The lock is held while each callback runs, so other threads calling GlobalViewsAdd
            // or GlobalViewsRemove wait until the loop finishes or a callback returns true.
            lock (lockGlobalViews)
            {
                foreach (var temp in GlobalViews)
                {
                    bool isCancel = func(temp);
                    if (isCancel)
                        return;
                }
            }
        }

        /// <summary>
        /// 属性默认值：GetDefaultProperties 记录的一个属性的初始值
        /// </summary>
        public class PropertyDefaultsCache
        {
            public string Name { get; set; }
            public object DefaultValue { get; set; }
            /// <summary>
            /// The PropertyDetail entry the value was captured from, kept with the value for later
            /// lookups.
            /// </summary>
            public PropertyDetail PD { get; set; }
        }

        /// <summary>
        /// 属性默认值缓存，按 (属性条目名, 属性名, 类型名) 查找；PropertyMonitor 用它判断一行是否仍为默认值
        /// </summary>
        public class PropertiesDefaultsCache
        {
            /// <summary>
            /// One shared instance is filled by GetDefaultProperties and read through Get. The
            /// concurrent dictionary allows calls from several threads.
            /// </summary>
            public static PropertiesDefaultsCache Instance { get; } = new PropertiesDefaultsCache();
            private readonly ConcurrentDictionary<(string, string, string), PropertyDefaultsCache> caches = new ConcurrentDictionary<(string, string, string), PropertyDefaultsCache>();

            /// <summary>
            /// Writing to an existing key replaces the earlier entry, so the last capture for a
            /// (detail, property, type) triple wins.
            /// </summary>
            public void Add(string detailName, string propertyName, string typeName, PropertyDefaultsCache cache)
            {
                caches[(detailName, propertyName, typeName)] = cache;
            }

            /// <summary>
            /// Returns null for a triple that was never added; all three parts must match exactly.
            /// </summary>
            public PropertyDefaultsCache Get(string detailName, string propertyName, string typeName)
            {
                return caches.TryGetValue((detailName, propertyName, typeName), out var cache) ? cache : null;
            }
        }
    }
}
