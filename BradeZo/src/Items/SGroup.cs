/*
 * Model item grouping drawings under one SGroupView, optionally exposed as a named item with a
 * role and a status string. Each constructor builds the SGroupView and points its Model back at
 * this instance. Static initialisers build the type's editor-property and save-property maps once,
 * adding Item's shared properties before its own. AgvOns gathers AGVs from the group's path
 * drawings, and AllLoaded marks every contained drawing as grouped before running Item's load
 * step.
 */
using BradeZo.Dispatch.PPT;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Items
{
    /// <summary>
    /// 3D单子模式组件
    /// </summary>
    public class SGroup : Item
    {
        /// <summary>
        /// Evaluated during SGroup's type initialisation, so the declaring type, and the
        /// collection's name, is SGroup.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } =
            new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Static initialisers run in declaration order, so this must stay below PropertyShow,
        /// which it reads; the same holds for PropertySaveDetail and PropertySave.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } =
                  new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        /// <summary>
        /// 该元件是否作为元件在系统外部显示
        /// </summary>
        public bool BeItem { get; set; } = false;

        public string ItemName { get; set; } = "";

        /// <summary>
        /// 成为元件以后 可以传入工作状态  比如GroupItem的当前显示状态
        /// </summary>
        public string StatusString { get; set; }

        /// <summary>
        /// 小组角色
        /// </summary>
        public RoleEnum Role { get; set; } = RoleEnum.Undefined;
        /// <summary>
        /// The ComboBox entries in addPropertyDetail are listed in the same order as these values.
        /// </summary>
        public enum RoleEnum
        {
            /// <summary>
            /// 默认组数据
            /// </summary>
            Undefined = 0,
            /// <summary>
            /// 转台组数据
            /// </summary>
            ZhuanTai = 1,
            /// <summary>
            /// 切轨组数据
            /// </summary>
            QieGui = 2
        }



        /// <summary>
        /// The given drawings become the view's contents; the parameterless form starts with an
        /// empty list.
        /// </summary>
        public SGroup(List<ISDrawing> drawings)
        {
            View = new SGroupView(drawings);
            View.Model = this;
        }

        public SGroup()
        {
            View = new SGroupView(new List<ISDrawing>());
            View.Model = this;
        }

        /// <summary>
        /// Item's properties go into the collection first, then SGroup's four; ItemName, Role and
        /// StatusString are registered as relations of the BeItem checkbox before being added as
        /// their own entries.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            Item.addPropertyDetail(collection);
            PropertyDetail p;
            p = PPTHelper.PropertyAdd<SGroup, bool>(collection, c => c.BeItem, CoreHelper.Map("作为元件"),
               Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            p.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            p.RelationAdd<SGroup, string>(true, c => c.ItemName);
            p.RelationAdd<SGroup, RoleEnum>(true, c => c.Role);
            p.RelationAdd<SGroup, string>(true, c => c.StatusString);
            p = PPTHelper.PropertyAdd<SGroup, string>(collection, c => c.ItemName, CoreHelper.Map("元件名称"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            p.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            p = PPTHelper.PropertyAdd<SGroup, RoleEnum>(collection, c => c.Role, CoreHelper.Map("工作模型"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            p.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            p.ComboList.Add(CoreHelper.Map("未定义"));
            p.ComboList.Add(CoreHelper.Map("转台"));
            p.ComboList.Add(CoreHelper.Map("切轨"));
            p = PPTHelper.PropertyAdd<SGroup, string>(collection, c => c.StatusString, CoreHelper.Map("状态字符串"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            p.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            return collection.Map;
        }


        /// <summary>
        /// Same four properties as the editor map plus Item's, keyed by the unmapped labels.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            Item.addSavePropertyDetail(collection);
            SavePropertyDetail p;
            p = SavePropertyDetailHelper.PropertyAdd<SGroup, bool>(collection, c => c.BeItem, "作为元件");
            p = SavePropertyDetailHelper.PropertyAdd<SGroup, string>(collection, c => c.ItemName, "元件名称");
            p = SavePropertyDetailHelper.PropertyAdd<SGroup, RoleEnum>(collection, c => c.Role, "工作模型");
            p = SavePropertyDetailHelper.PropertyAdd<SGroup, string>(collection, c => c.StatusString, "状态字符串");
            return collection.Map;
        }

        /// <summary>
        /// 获取元件上所有在线的Agv 这是一个视图对象权限
        /// 按道理来说模型对象只存储关系
        /// </summary>
        public List<IAgv> AgvOns
        {
            get
            {
                // A new list is built on every read; an AGV reported by two path drawings appears
                // twice, since AddRange does not remove duplicates.
                List<IAgv> agvOns = new List<IAgv>();
                SGroupView sGroupView = View as SGroupView;
                if (sGroupView.Drawings.Count > 0)
                {
                    // Only drawings implementing IPath are asked for AGVs; other drawings in the
                    // group are ignored.
                    List<IPath> exploredDrawings = sGroupView.Drawings.Where(x => x is IPath).Cast<IPath>().ToList();
                    if (exploredDrawings.Count > 0)
                    {
                        //每个图元都找agv 但是考虑到实际上组件可能会有问题 用多个组组成 如果会产生冲突
                        //我们要处理agv位置问题
                        foreach (var item in exploredDrawings)
                        {
                            agvOns.AddRange(item.AgvOns);
                        }
                    }
                }

                return agvOns;
            }
        }

        public override void AllLoaded()
        {
            SGroupView sGroupView = View as SGroupView;
            // Network.Deserialize calls AllLoaded only after every item is registered, so each
            // drawing is flagged as grouped before Item's own AllLoaded runs.
            sGroupView.Drawings.Foreach(drawing => {
                drawing.IsInGroup = true;
            });
            base.AllLoaded();
        }
    }
}
