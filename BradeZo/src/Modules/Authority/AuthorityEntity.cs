/*
 * Holds one user account, raises a change notification whenever a settable property is assigned,
 * and converts the account to and from a JSON object. Permissions are kept per main operation as
 * an integer bitmask, and LevelEnough tests bits of that mask. Serialize writes the scalar fields
 * plus an array of Operator/OperatorInt pairs. Deserialize reads the same keys back through the
 * property setters, so each loaded value also raises a notification, and it rebuilds the
 * permission map from scratch.
 */
using BradeZo.Core;
using BradeZo.Viewer.View;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Interop;

namespace BradeZo.Modules.Authority
{
    public class AuthorityEntity : INotifyPropertyChanged, ISerialize
    {
        #region 成员属性
        public event PropertyChangedEventHandler PropertyChanged;


        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public void createDone(bool getNewId = true)
        {
        }
        public void deleteItem()
        {

        }

        string userName = "";
        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }
        string name = "";
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        string password = "";
        string contactInfo = "";

        bool isEnable = true;

        bool autoLogin = false;
        public bool AutoLogin
        {
            get { return autoLogin; }
            set
            {
                autoLogin = value;
                OnPropertyChanged("AutoLogin");

            }
        }
        AuthorityLevelEnum level = AuthorityLevelEnum.User;
        public AuthorityLevelEnum Level
        {
            get { return level; }
            set
            {
                // LevelStr is derived from Level and has no setter, so bound views only refresh it
                // through this second notification.
                level = value;
                OnPropertyChanged("Level");
                OnPropertyChanged("LevelStr");
            }
        }
        public string LevelStr
        {
            get
            {
                
                // Returns the text attached to the current enum member, so it follows whatever
                // Level holds.
                return Enum_Untity.GetDescriptionByName(Level);
            }
        }
        DateTime loginTime = DateTime.Now;
        public DateTime LoginTime
        {
            get { return loginTime; }
            set
            {
                loginTime = value;
                OnPropertyChanged("LoginTime");
            }
        }
        public string ContactInfo
        {
            get { return contactInfo; }
            set
            {
                contactInfo = value;
                OnPropertyChanged("ContactInfo");
            }
        }
        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
        }
        public bool IsEnable
        {
            get { return isEnable; }
            set
            {
                isEnable = value;
                OnPropertyChanged("IsEnable");
            }
        }

        ConcurrentDictionary<MainOperateEnum, AuthorityNameInfo> nameInfo = new ConcurrentDictionary<MainOperateEnum, AuthorityNameInfo>();
        /// <summary>
        /// The setter accepts null, which LevelEnough treats as having no permissions.
        /// </summary>
        public ConcurrentDictionary<MainOperateEnum, AuthorityNameInfo> NameInfo
        {
            get { return nameInfo; }
            set
            {
                nameInfo = value;
                OnPropertyChanged("NameInfo");
            }
        }
        /// <summary>
        /// Grants access when any bit of needOperate is set in the stored mask for mainOperate; a
        /// missing entry or a null map denies it. For example, with a stored Operate of 5 and
        /// needOperate 4, 5 &amp; 4 = 4, so the result is true; with needOperate 2, 5 &amp; 2 = 0,
        /// so it is false. A combined flag passes if any single bit of it is present.
        /// </summary>
        public bool LevelEnough(MainOperateEnum mainOperate,AuthorityOperateEnum needOperate)
        {
            if (NameInfo == null)
                return false;
            if (NameInfo.TryGetValue(mainOperate,out var value))
            {
                if ((value.Operate & (int)needOperate) != 0)
                    return true;
            }
            return false;
        }
        #endregion

        #region 序列化
        public Newtonsoft.Json.Linq.JObject Serialize()
        {
            Newtonsoft.Json.Linq.JObject jobj = new Newtonsoft.Json.Linq.JObject();
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("UserName", UserName));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("Name", Name));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("AutoLogin", AutoLogin));
            // Level is written as its integer value, which Deserialize casts back to the enum.
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("Level", (int)Level));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("LoginTime", LoginTime));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("ContactInfo", ContactInfo));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("Password", Password));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("IsEnable", IsEnable));
            Newtonsoft.Json.Linq.JArray mdArray = new Newtonsoft.Json.Linq.JArray();
            // Each permission entry becomes a small object keyed by the enum's integer, so the
            // array keeps one element per dictionary key.
            foreach (var pair in NameInfo)
            {
                Newtonsoft.Json.Linq.JObject md = new Newtonsoft.Json.Linq.JObject();
                md.Add(new Newtonsoft.Json.Linq.JProperty("Operator", (int)pair.Key));
                md.Add(new Newtonsoft.Json.Linq.JProperty("OperatorInt", (int)pair.Value.Operate));
                mdArray.Add(md);
            }
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("NameInfo", mdArray));
            return jobj;
        }

        public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
        {
            // Every key written by Serialize must be present, because a missing key yields a null
            // token and these calls then throw.
            UserName = jobj["UserName"].ToString();
            Name = jobj["Name"].ToString();
            AutoLogin = jobj["AutoLogin"].ToObject<bool>();
            Level = (AuthorityLevelEnum)jobj["Level"].ToObject<int>();
            LoginTime = jobj["LoginTime"].ToObject<DateTime>();
            ContactInfo = jobj["ContactInfo"].ToString();
            Password = jobj["Password"].ToString();
            IsEnable = jobj["IsEnable"].ToObject<bool>();
            // If NameInfo is absent or is not an array, mdArray is null and the loop below throws.
            Newtonsoft.Json.Linq.JArray mdArray = jobj["NameInfo"] as Newtonsoft.Json.Linq.JArray;
            // The map is replaced before filling, so entries from the previous state do not
            // survive a load.
            NameInfo = new ConcurrentDictionary<MainOperateEnum, AuthorityNameInfo>();
            foreach (var md in mdArray)
            {
                MainOperateEnum mainOperateEnum = (MainOperateEnum)md["Operator"].ToObject<int>();
                int operate = md["OperatorInt"].ToObject<int>();
                AuthorityNameInfo nameInfo = new AuthorityNameInfo() { Operate = operate };
                // If the array repeats an Operator value, the update delegate keeps the later
                // element's mask.
                NameInfo.AddOrUpdate(mainOperateEnum, nameInfo, (key, value) =>
                {
                    value = nameInfo;
                    return value;
                });
            }
        }
        #endregion
    }
}
