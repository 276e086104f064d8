/*
 * A WPF window for editing user accounts and the permissions each account has on each function.
 * The list on the left is bound to Global.Instance.AuthorityEntityList. Selecting an account
 * copies its per-function permissions into CurrentNameInfoDic, a working dictionary keyed by each
 * function's description text. Adding functions, removing them, changing their operations or
 * applying a preset only edit that dictionary, and DetectLevel compares it with
 * Global.AuthorityDefaultSwitchList to find a matching preset level. Only Click_Add and
 * Click_Modify write the dictionary back into an AuthorityEntity, turning the text keys back into
 * MainOperateEnum values.
 */
using Modbus.Device;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection.Emit;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Animation;
using System.Windows.Media.Converters;
using System.Data;
using System.Linq.Expressions;
using System.CodeDom.Compiler;
using BradeZo.Windows;
using BradeZo.Core;
using BradeZo.Model;
using BradeZo.Converter;
using BradeZo.Viewer.View;
using BradeZo.Modules.RegisterDir;


namespace BradeZo.Modules.Authority
{
    /// <summary>
    /// 权限查看窗口
    /// </summary>
    public partial class AuthorityEditFrm : DockUserControl, IWindow
    {
        /// <summary>
        /// 页面关闭方法
        /// </summary>
        public void CleanClose()
        {
        }

        /// <summary>
        /// 前置窗口方法
        /// </summary>
        public void FocusFront()
        {
        }
        //全局选中的设备实体
        AuthorityEntity selectedAuth = null;
        /// <summary>
        /// The key/value pair last picked in SelectedFuncList; it is reassigned whenever that
        /// list's selection or the operation checklist changes.
        /// </summary>
        KeyValuePair<string, AuthorityNameInfo> selectedNameInfo;
        /// <summary>
        /// The working permission set for the account being edited, keyed by function description
        /// text rather than by MainOperateEnum, so its keys match the strings shown in FuncList.
        /// </summary>
        Dictionary<string, AuthorityNameInfo> currentNameInfoDic = new Dictionary<string, AuthorityNameInfo>();

        /// <summary>
        /// 构造函数，初始化权限查看窗口，设置窗口的标题、图标等。
        /// </summary>
        public AuthorityEditFrm()
        {
            InitializeComponent();
            // Registers the window as non-docked and 800 by 660, with the mapped title, an icon
            // string, and the grid and control bar it uses.
            Init(ModeEnum.NotDock, false, 800, 660, CoreHelper.Map("用户权限配置"), "&#xe780;", MainGrid, controlBar);
            this.TopMost = false;
            Transparent = true;
        }
        /// <summary>
        /// 获取或设置当前选定的权限对象。
        /// </summary>
        public AuthorityEntity SelectedAuth
        {
            get => selectedAuth;
            set => selectedAuth = value;
        }

        /// <summary>
        /// 窗口加载完成事件
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {

            // These removals change the shared static Global.AuthorityDefaultSwitchList itself.
            // The hidden functions therefore also drop out of FuncList, RefreshFuncList and
            // DetectLevel, and any other code that reads the list sees the change.
            if (ThemeConfig.Instance.NotShowQRCode)
                Global.AuthorityDefaultSwitchList.Remove(MainOperateEnum.BS_System);
            if (ThemeConfig.Instance.NotShowLowCode)
                Global.AuthorityDefaultSwitchList.Remove(MainOperateEnum.UIProgramSystem);
            // The final true argument is passed to the access check for the Read operation on the
            // Authority function; when access is refused, the window is closed from the dock and
            // from its own window if it has one.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.Authority, AuthorityOperateEnum.Read, true))
            {
                Global.MainWin.DockClose(this);
                if (DockWin != null) DockWin.Close();
            }
            //绑定列表数据
            LV_AuthorityEntityList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("AuthorityEntityList") { Source = Global.Instance, Mode = BindingMode.OneWay });
            //绑定密码
            TB_ExitPassword.SetBinding(TextBox.TextProperty, new Binding("SafetyExitPassword") { Source = Global.Instance, Mode = BindingMode.OneWay });
            // Fills FuncList with every function's description. This runs before any account is
            // selected, so CurrentNameInfoDic is still empty and every function is shown.
            foreach (KeyValuePair<MainOperateEnum, List<AuthorityLevelInfo>> kv in Global.AuthorityDefaultSwitchList)
            {
                string name = Enum_Untity.GetDescriptionByName<MainOperateEnum>(kv.Key);
                List<AuthorityLevelInfo> infos = kv.Value;
                FuncList.Items.Add(name);
            }
            // The level and operation pickers list enum descriptions, and later code turns them
            // back into enum values with GetEnumFromDescription. A description must therefore map
            // to exactly one value.
            List<string> levels = Enum_Untity.GetAllItemDescription(typeof(AuthorityLevelEnum));
            CB_Level.ItemsSource = levels;

            List<string> ops = Enum_Untity.GetAllItemDescription(typeof(AuthorityOperateEnum));
            MCB_Operate.ItemsSource = ops;
        }
        /// <summary>
        /// 刷新可供管理的功能列表，将当前权限配置允许设置的功能项实时展示在界面的列表中。
        /// </summary>
        public void RefreshFuncList()
        {
            // FuncList shows only the functions that have not yet been granted. When the working
            // dictionary is empty, both branches give the full list.
            FuncList.Items.Clear();
            if (CurrentNameInfoDic == null || CurrentNameInfoDic.Count == 0)
            {
                foreach (KeyValuePair<MainOperateEnum, List<AuthorityLevelInfo>> kv in Global.AuthorityDefaultSwitchList)
                {
                    string name = Enum_Untity.GetDescriptionByName<MainOperateEnum>(kv.Key);
                    List<AuthorityLevelInfo> infos = kv.Value;
                    FuncList.Items.Add(name);
                }
            }
            else
            {
                foreach (KeyValuePair<MainOperateEnum, List<AuthorityLevelInfo>> kv in Global.AuthorityDefaultSwitchList)
                {

                    string name = Enum_Untity.GetDescriptionByName<MainOperateEnum>(kv.Key); List<AuthorityLevelInfo> infos = kv.Value;
                    // Names are compared as description strings, so this filter depends on
                    // CurrentNameInfoDic being keyed with the same GetDescriptionByName text.
                    if (!CurrentNameInfoDic.ContainsKey(name))
                        FuncList.Items.Add(name);
                }
            }
        }
        /// <summary>
        /// 根据当前已选的功能名称和操作值，检测应当属于的权限等级。
        /// 依据预设规则，匹配所有权限档位中的功能映射，判断当前配置是否符合某一档位标准。
        /// 若匹配成功，则返回正确档位；若无匹配，则归入“用户自定义”类型。
        /// </summary>
        /// <returns>返回检测到的权限等级（如管理员、操作员、用户自定义等）</returns>
        public AuthorityLevelEnum DetectLevel()
        {
            // Levels are tried in enum declaration order, and the first one that matches is
            // returned. If two presets hold identical permissions, the one declared earlier wins.
            Type type = typeof(AuthorityLevelEnum);
            Array values = Enum.GetValues(type);
            bool mismatch = false; // 用于表示当前权限档位是否不匹配

            foreach (object _enum in values)
            {
                // Reset for each candidate level; a mismatch found inside the inner loop stops
                // that loop at its next pass through the check below.
                mismatch = false;
                // 遍历所有操作与权限的映射关系
                foreach (KeyValuePair<MainOperateEnum, List<AuthorityLevelInfo>> kv in Global.AuthorityDefaultSwitchList)
                {
                    if (mismatch)
                    {
                        break;
                    }
                    string name = Enum_Untity.GetDescriptionByName<MainOperateEnum>(kv.Key);
                    List<AuthorityLevelInfo> infos = kv.Value;
                    // First() throws InvalidOperationException if a function's list has no entry
                    // for the level being tested. Every function in the default list therefore
                    // needs one AuthorityLevelInfo for each AuthorityLevelEnum value.
                    AuthorityLevelInfo info = infos.Where(info => info.Level == (AuthorityLevelEnum)_enum).First();
                    // 如果当前权限档位包含该操作，则进行进一步比较
                    if (CurrentNameInfoDic.ContainsKey(name))
                    {
                        // Bitmasks are compared as whole ints, so an exact match is needed. A
                        // preset value of 3 against a configured 1 is a mismatch, even though the
                        // bits of 1 are contained in 3.
                        AuthorityNameInfo infoCompare = CurrentNameInfoDic[name];
                        // 如果当前权限配置的操作不等于当前等级的操作，标记为不符合
                        if (info.Operate != infoCompare.Operate)
                        {
                            mismatch = true;
                            continue;
                        }
                    }
                    else
                    {
                        // 如果当前权限配置中不包含该操作，且该操作的权限等级不是“无权限”，则标记为不符合
                        if (info.Operate == 0)
                        {
                            // A function that is missing from the working dictionary counts as a
                            // match only when the preset grants it nothing. For example, a preset
                            // of {A:3, B:0} matches a dictionary of {A:3}, but a preset of {A:3,
                            // B:1} does not.
                            continue;
                        }
                        else
                        {
                            mismatch = true;
                            continue;
                        }
                    }
                }
                // Entries in the working dictionary whose names are not in the default list are
                // never looked at, so they cannot cause a mismatch.
                if (!mismatch)
                {
                    // 如果当前权限档位符合，则返回该权限档位
                    return (AuthorityLevelEnum)_enum;
                }
            }
            // 如果没有匹配到任何预设的权限档位，则返回用户自定义权限档位
            return AuthorityLevelEnum.UserDefine;
        }

        /// <summary>
        /// The change notification fires only when the whole dictionary is replaced, not when
        /// entries are added, removed or edited. Dictionary also raises no collection events, so
        /// the handlers below clear and re-set the SelectedFuncList binding to make it re-read the
        /// contents.
        /// </summary>
        public Dictionary<string, AuthorityNameInfo> CurrentNameInfoDic
        {
            get => currentNameInfoDic;
            set
            {
                currentNameInfoDic = value;
                OnPropertyChanged("CurrentNameInfoDic");
            }
        }
        /// <summary>
        /// 当用户选择某个权限条目时，切换右侧详细信息的显示内容，等效于当前权限配置的切换，仅更换界面的数据源
        /// </summary>
        private void LV_AuthorityEntityList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_AuthorityEntityList.SelectedItem == null) return;
            SelectedAuth = LV_AuthorityEntityList.SelectedItem as AuthorityEntity;
            // Old bindings are cleared first so the controls stop following the previously
            // selected account before they are bound to the new one.
            BindingOperations.ClearAllBindings(TB_UserName);
            BindingOperations.ClearAllBindings(TB_Name);
            BindingOperations.ClearAllBindings(TB_Password);
            BindingOperations.ClearAllBindings(TB_LoginTime);
            BindingOperations.ClearAllBindings(CB_Level);
            BindingOperations.ClearAllBindings(CBX_IsEnable);
            BindingOperations.ClearAllBindings(SelectedFuncList);
            BindingOperations.ClearAllBindings(TB_ContactInfo);
            //绑定权限相关数据
            TB_UserName.SetBinding(TextBox.TextProperty, new Binding("UserName") { Source = SelectedAuth, Mode = BindingMode.OneWay });
            TB_Name.SetBinding(TextBox.TextProperty, new Binding("Name") { Source = SelectedAuth, Mode = BindingMode.OneWay });
            // PasswordBox.Password is not a dependency property and cannot be bound, so it is
            // copied once here.
            TB_Password.Password = SelectedAuth?.Password;
            TB_LoginTime.SetBinding(TextBox.TextProperty, new Binding("LoginTime") { Source = SelectedAuth, Mode = BindingMode.OneWay, Converter = XConverter.DateTimeToStringConverter });
            CB_Level.SetBinding(ComboBox.SelectedItemProperty, new Binding("Level") { Source = SelectedAuth, Mode = BindingMode.OneWay, Converter = XConverter.EnumToStringConverter });
            CBX_IsEnable.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsEnable") { Source = SelectedAuth, Mode = BindingMode.OneWay });
            CBX_AutoLogin.SetBinding(ToggleButton.IsCheckedProperty, new Binding("AutoLogin") { Source = SelectedAuth, Mode = BindingMode.OneWay });
            TB_ContactInfo.SetBinding(TextBox.TextProperty, new Binding("ContactInfo") { Source = SelectedAuth, Mode = BindingMode.OneWay });
            // Each permission is cloned into a fresh dictionary, so edits in the window leave the
            // selected account unchanged until Click_Modify copies them back. The NameInfo keys
            // are converted to their description text.
            CurrentNameInfoDic = new Dictionary<string, AuthorityNameInfo>();
            foreach (KeyValuePair<MainOperateEnum, AuthorityNameInfo> kv in SelectedAuth.NameInfo)
            {
                CurrentNameInfoDic.Add(Enum_Untity.GetDescriptionByName<MainOperateEnum>(kv.Key), kv.Value.Clone());
            }
            SelectedFuncList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CurrentNameInfoDic") { Source = this, Mode = BindingMode.OneWay });
            // Clearing the selection also leaves the operation checklist as it was until a
            // function is picked again.
            SelectedFuncList.SelectedItem = null;
            RefreshFuncList();

        }

        /// <summary>
        /// 功能权限选中项改变处理方法，显示选中项的操作权限
        /// </summary>
        private void SelectedFuncList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedFuncList.SelectedItem == null) return;
            selectedNameInfo = (KeyValuePair<string, AuthorityNameInfo>)SelectedFuncList.SelectedItem;
            string key = selectedNameInfo.Key;
            AuthorityNameInfo info = selectedNameInfo.Value;
            // The operation handler is detached while the checklist is filled from code. Each Add
            // would otherwise raise MCB_Operate_SelectionChanged, and that handler would write a
            // partly built selection back into the function's Operate value.
            MCB_Operate.SelectionChanged -= MCB_Operate_SelectionChanged;
            MCB_Operate.SelectedItems.Clear();
            // Splits the stored bitmask into the descriptions of its set AuthorityOperateEnum
            // flags, one checklist item per flag.
            List<string> operates = Enum_Untity.ChangeEnumIntToStringList<AuthorityOperateEnum>(info.Operate);
            foreach (string operate in operates)
            {
                MCB_Operate.SelectedItems.Add(operate);
            }
            MCB_Operate.SelectionChanged += MCB_Operate_SelectionChanged;
        }
        /// <summary>
        /// 点击修改参数
        /// </summary>
        private void Click_ModifyGlobal(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.Authority, AuthorityOperateEnum.Modify, true)) return;
            // Stores the exit password typed in the text box. The text box binding is one-way, so
            // typing alone does not change Global.Instance.SafetyExitPassword.
            Global.Instance.SafetyExitPassword = TB_ExitPassword.Text;
        }
        /// <summary>
        /// 添加设备权限
        /// </summary>
        private void Click_Add(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.Authority, AuthorityOperateEnum.Create, true)) return;
            // Account uniqueness is checked by the Name field. A Name that already exists stops
            // creation, even when the other fields differ.
            AuthorityEntity repeat = Global.Instance.GetAuthority(TB_Name.Text);
            if (repeat != null)
            {
                MessageBox.Show(CoreHelper.Map("存在同名用户不可以重复创建"));
                return;
            }
            // IsChecked.Value throws InvalidOperationException if a checkbox is in its
            // indeterminate (null) state.
            AuthorityEntity ae = new AuthorityEntity()
            {
                UserName = TB_UserName.Text,
                Name = TB_Name.Text,
                Password = TB_Password.Password,
                IsEnable = CBX_IsEnable.IsChecked.Value,
                AutoLogin = CBX_AutoLogin.IsChecked.Value,
                ContactInfo = TB_ContactInfo.Text,
            };
            if (ae.AutoLogin)
                Global.Instance.RememberAuth(ae.Name);
            ae.NameInfo.Clear();
            foreach (KeyValuePair<string, AuthorityNameInfo> kv in CurrentNameInfoDic)
            {
                MainOperateEnum mainOperateEnum = Enum_Untity.GetEnumFromDescription<MainOperateEnum>(kv.Key);
                // The entity receives copies of the AuthorityNameInfo instances held by
                // CurrentNameInfoDic, so later edits in this window leave it untouched.
                ae.NameInfo.AddOrUpdate(mainOperateEnum, kv.Value.Clone(), (key, value) =>
                {
                    value = kv.Value.Clone();
                    return value;
                });
            }
            // The new account's level comes from the working dictionary: the first preset it
            // matches exactly, otherwise UserDefine. The combo box is then updated to show that
            // result.
            ae.Level = DetectLevel();
            CB_Level.Text = Enum_Untity.GetDescriptionByName<AuthorityLevelEnum>(ae.Level);
            // The entity is added through Global.Instance; the account list is bound one-way to
            // AuthorityEntityList.
            Global.Instance.AuthorityEntityListAdd(ae);
        }
        /// <summary>
        /// 修改设备权限
        /// </summary>
        private void Click_Modify(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.Authority, AuthorityOperateEnum.Modify, true)) return;
            // The name lookup runs before the null check. It is only used in the test below, which
            // lets an account keep its own name but rejects a name held by a different account.
            AuthorityEntity repeat = Global.Instance.GetAuthority(TB_Name.Text);
            if (SelectedAuth == null)
            {
                MessageBox.Show(CoreHelper.Map("请先选择需要修改的用户"));
                return;
            }
            if (repeat != null && repeat != selectedAuth)
            {
                MessageBox.Show(CoreHelper.Map("存在同名用户不可以重复创建"));
                return;
            }
            SelectedAuth.UserName = TB_UserName.Text;
            SelectedAuth.Name = TB_Name.Text;
            SelectedAuth.Password = TB_Password.Password;
            SelectedAuth.IsEnable = CBX_IsEnable.IsChecked.Value;
            SelectedAuth.AutoLogin = CBX_AutoLogin.IsChecked.Value;
            SelectedAuth.ContactInfo = TB_ContactInfo.Text;
            if (selectedAuth.AutoLogin)
                Global.Instance.RememberAuth(selectedAuth.Name);
            // An empty or null combo text leaves the level unchanged at this point.
            if (CB_Level.Text != null && CB_Level.Text != "")
                SelectedAuth.Level = Enum_Untity.GetEnumFromDescription<AuthorityLevelEnum>(CB_Level.Text);
            //将画面上修改的访问权赋值给当前选中的设备权限对象
            SelectedAuth.NameInfo.Clear();
            // Replaces the account's permissions with clones of the working dictionary, so later
            // edits in the window stay separate from the saved account.
            foreach (KeyValuePair<string, AuthorityNameInfo> kv in CurrentNameInfoDic)
            {
                MainOperateEnum mainOperateEnum = Enum_Untity.GetEnumFromDescription<MainOperateEnum>(kv.Key);
                SelectedAuth.NameInfo.AddOrUpdate(mainOperateEnum, kv.Value.Clone(), (key, value) =>
                {
                    value = kv.Value.Clone();
                    return value;
                });
            }
            // The stored level is recomputed from the permissions just copied. It names a preset
            // only when the dictionary matches that preset exactly, otherwise UserDefine.
            SelectedAuth.Level = DetectLevel();
            CB_Level.Text = Enum_Untity.GetDescriptionByName<AuthorityLevelEnum>(SelectedAuth.Level);
        }
        /// <summary>
        /// 删除设备权限
        /// </summary>
        private void Click_Delete(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.Authority, AuthorityOperateEnum.Delete, true)) return;
            if (SelectedAuth == null)
            {
                MessageBox.Show(CoreHelper.Map("请先选择需要修改的用户"));
                return;
            }
            if (MessageBox.Show(CoreHelper.Map("确认删除该账户一旦删除无法恢复"), CoreHelper.Map("警告"), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return;
            // Removal is by Name, the same field used for the uniqueness checks in Click_Add and
            // Click_Modify.
            Global.Instance.AuthorityEntityListRemove(SelectedAuth.Name);
        }
        /// <summary>
        /// 添加权限项
        /// </summary>
        private void Click_AddFunc(object sender, RoutedEventArgs e)
        {
            if (FuncList.SelectedItems == null || FuncList.SelectedItems.Count == 0)
            {
                MessageBox.Show(CoreHelper.Map("请先选择需要添加的功能"));
                return;
            }
            // A level must be chosen because each newly added function gets its starting
            // operations from that level's preset.
            if (CB_Level.Text == "")
            {
                MessageBox.Show(CoreHelper.Map("请先选择权限类型"));
                return;
            }
            AuthorityLevelEnum level = Enum_Untity.GetEnumFromDescription<AuthorityLevelEnum>(CB_Level.Text);
            // The binding is cleared before the dictionary changes and re-set afterwards, because
            // Dictionary raises no change events that the list could follow.
            BindingOperations.ClearAllBindings(SelectedFuncList);
            foreach (var item in FuncList.SelectedItems)
            {
                string name = item as string;
                // Functions already in the dictionary are skipped, so selecting them again keeps
                // their current operations.
                if (!CurrentNameInfoDic.ContainsKey(name))
                {
                    AuthorityNameInfo infonew = Global.Instance.GetDefinedInfoFromNameAndLevel(name, level);
                    // A function whose preset value at this level is 0 is given 1 instead, so an
                    // added function always has at least its lowest operation bit set.
                    if (infonew.Operate == 0) infonew.Operate = 1;
                    CurrentNameInfoDic.Add(name, infonew);
                }
            }
            RefreshFuncList();
            SelectedFuncList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CurrentNameInfoDic") { Source = this, Mode = BindingMode.OneWay });
            SelectedFuncList.SelectedItem = null;
            // Adding functions can change which preset the set matches, so the level shown is
            // recalculated.
            CB_Level.Text = Enum_Untity.GetDescriptionByName<AuthorityLevelEnum>(DetectLevel());
        }
        /// <summary>
        /// 移除权限项
        /// </summary>
        private void Click_RemoveFunc(object sender, RoutedEventArgs e)
        {
            if (SelectedFuncList.SelectedItem == null)
            {
                MessageBox.Show(CoreHelper.Map("请先选择需要移除的功能"));
                return;
            }
            KeyValuePair<string, AuthorityNameInfo> kv = (KeyValuePair<string, AuthorityNameInfo>)SelectedFuncList.SelectedItem;
            BindingOperations.ClearAllBindings(SelectedFuncList);
            // The removed function appears again in FuncList through RefreshFuncList, and the
            // level is recalculated below.
            CurrentNameInfoDic.Remove(kv.Key);
            RefreshFuncList();
            SelectedFuncList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CurrentNameInfoDic") { Source = this, Mode = BindingMode.OneWay });
            SelectedFuncList.SelectedItem = null;
            CB_Level.Text = Enum_Untity.GetDescriptionByName<AuthorityLevelEnum>(DetectLevel());
        }
        /// <summary>
        /// 修改权限项
        /// </summary>
        private void MCB_Operate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedFuncList.SelectedItem == null) return;
            object item = SelectedFuncList.SelectedItem;
            selectedNameInfo = (KeyValuePair<string, AuthorityNameInfo>)SelectedFuncList.SelectedItem;
            string key = selectedNameInfo.Key;
            AuthorityNameInfo info = selectedNameInfo.Value;
            // A selected pair whose key is no longer in the dictionary is ignored.
            if (CurrentNameInfoDic.ContainsKey(key))
            {
                BindingOperations.ClearAllBindings(SelectedFuncList);
                List<string> strs = new List<string>();
                foreach (var selectedOperate in MCB_Operate.SelectedItems)
                {
                    strs.Add(selectedOperate.ToString());
                }
                // The checked descriptions are turned back into a bitmask and stored on the
                // dictionary entry. If nothing is checked, the result is 0, which counts as 'no
                // permission' in DetectLevel.
                CurrentNameInfoDic[key].Operate = Enum_Untity.ChangeStringListToEnumInt<AuthorityOperateEnum>(strs);
                SelectedFuncList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CurrentNameInfoDic") { Source = this, Mode = BindingMode.OneWay });
                // Re-setting the binding clears the list's selection, so the same entry is
                // selected again to keep the operation checklist on that function.
                SelectedFuncList.SelectedItem = item;
                CB_Level.Text = Enum_Untity.GetDescriptionByName<AuthorityLevelEnum>(DetectLevel());
            }
        }
        /// <summary>
        /// 选中一种默认权限等级模式
        /// </summary>
        private void Click_Accept(object sender, RoutedEventArgs e)
        {
            // Applying a preset replaces the whole working dictionary with that level's defined
            // functions.
            if (CB_Level.Text == "") return;
            AuthorityLevelEnum levelEnum = Enum_Untity.GetEnumFromDescription<AuthorityLevelEnum>(CB_Level.Text);
            ConcurrentDictionary<MainOperateEnum, AuthorityNameInfo> infoConcurrent = Global.Instance.GetDefinedLevelNameInfo(levelEnum);
            BindingOperations.ClearAllBindings(SelectedFuncList);
            CurrentNameInfoDic.Clear();
            foreach (KeyValuePair<MainOperateEnum, AuthorityNameInfo> kv in infoConcurrent)
            {
                // Functions with an operation value of 0 are left out, in line with DetectLevel,
                // which treats an absent function as having no permission.
                if (kv.Value.Operate != 0)
                    CurrentNameInfoDic.Add(Enum_Untity.GetDescriptionByName<MainOperateEnum>(kv.Key), kv.Value);
            }
            RefreshFuncList();
            SelectedFuncList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CurrentNameInfoDic") { Source = this, Mode = BindingMode.OneWay });
            SelectedFuncList.SelectedItem = null;
        }
        /// <summary>
        /// FrameworkElement 类的一个事件处理方法签名
        /// 鼠标左键下按事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">鼠标事件参数</param>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the mouse press to the base class's MouseLeftButtonDownProcess.
            base.MouseLeftButtonDownProcess(sender, e);
        }

        /// <summary>
        /// WPF数据绑定的一个IValueConverter接口的实现类，用于控制XAML文件中
        /// OperateIntToStringConverter。
        /// 实现一个基于位掩码(bitmask)的将整数转换为字符串的值转换器。
        /// </summary>
        public class OperateIntToStringConverterType : System.Windows.Data.IValueConverter
        {
            /// <summary>
            /// Turns an int bitmask into a comma-separated list of enum descriptions. The enum Type
            /// is passed as the converter parameter. For flags 1, 2 and 4 and a value of 5, the
            /// descriptions of 1 and 4 are joined with ", ". An enum member whose value is 0 never
            /// appears, because ANDing with 0 is always 0.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null || parameter == null)
                    return "";
                // The unboxing cast requires the bound value to be a boxed int.
                int v = (int)value;
                Type type = parameter as Type;
                Array values = Enum.GetValues(type);
                List<string> names = new List<string>();
                foreach (var _enum in values)
                {
                    int i = (int)_enum;
                    if ((i & v) != 0)
                    {
                        names.Add(Enum_Untity.GetDescriptionByName<object>(_enum));
                    }
                }
                if (names.Count == 0)
                {
                    return "";
                }
                return string.Join(", ", names);
            }
            /// <summary>
            /// The converter only works one way; converting back throws NotSupportedException.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// A shared instance of the converter above, exposed so the window's bindings can use it.
        /// </summary>
        public static OperateIntToStringConverterType OperateIntToStringConverter { get; set; } = new OperateIntToStringConverterType();
    }

    /// <summary>
    /// One preset entry for a function: the level, and the operation bitmask that level grants.
    /// DetectLevel and the default switch list rely on these entries.
    /// </summary>
    public class AuthorityLevelInfo
    {
        private AuthorityLevelEnum level;
        private int operate;

        public AuthorityLevelEnum Level
        {
            get => level;
            set => level = value;
        }

        public int Operate
        {
            get => operate;
            set => operate = value;
        }
    }

    /// <summary>
    /// The operation bitmask granted to an account for one function; its Operate value is split
    /// into flags and rebuilt in the window.
    /// </summary>
    public class AuthorityNameInfo
    {
        private int operate;

        public int Operate
        {
            get => operate;
            set => operate = value;
        }
        /// <summary>
        /// Returns a new instance with the same Operate value. The window uses it so that working
        /// copies and saved accounts never share an object.
        /// </summary>
        public AuthorityNameInfo Clone()
        {
            AuthorityNameInfo authorityNameInfo = new AuthorityNameInfo();
            authorityNameInfo.Operate = Operate;
            return authorityNameInfo;
        }
    }
}
