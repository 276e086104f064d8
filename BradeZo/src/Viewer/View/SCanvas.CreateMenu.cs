/*
 * Builds the canvas's right-click menu from what is currently selected. A chain of blocks tests
 * the selection count, the runtime type of the selected views or of their models, the edit mode
 * and the user's map or task rights, and each block that passes appends entries to
 * ContextMenuMain. One local variable holds the entry created most recently, and the blocks that
 * build submenus attach their children to it, so it must point at the intended parent when they
 * run. Apart from that shared local, no block depends on another's outcome, so one selection can
 * match many blocks and the menu's order is the order of the blocks. Entries that a drawing class
 * registers through a RightMenuInfoCollection property, read without an instance, run their own
 * callbacks instead of the common handler.
 */
using Newtonsoft.Json;

using BradeZo.Core;
using BradeZo.Model;
using BradeZo.Modules.Authority;
using BradeZo.Modules.RegisterDir;
using BradeZo.Viewer.View.Controls;

using System;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using static System.Net.Mime.MediaTypeNames;

using Application = System.Windows.Application;
using BinaryReader = System.IO.BinaryReader;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using Pen = System.Drawing.Pen;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 画布模板
    /// </summary>
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {

		    /// <summary>
		    /// Rebuilds the whole context menu for the current selection and the user's rights,
		    /// then opens it. Apart from the plug-in entries, every clickable entry shares
		    /// ContextMenuItem_Click, so that handler has to tell entries apart from the clicked item
		    /// itself. Entry order follows the order of the blocks below.
		    /// </summary>
		    public void CreateMenu()
        {
            // While a shape is being drawn the method returns before anything is cleared, so the
            // menu is neither rebuilt nor opened.
            if (IsDrawing) { return; }
            // An empty selection also returns before the clear. Because of this return, every
            // later test of Count > 0 or Count >= 1 is already true when it is reached, and only
            // the other conditions beside it decide.
            if (ItemSelecttion.Count == 0) return;
            // Resets the mouseRightDown field only once a menu is really going to be built; the
            // two early returns above leave the field as it was.
            mouseRightDown = false;
            // Each call starts from an empty menu. Without this, the entries from the previous
            // right-click would stay and the new ones would be appended after them.
            ContextMenuMain.Items.Clear();
            // Holds the entry added most recently. The submenu blocks (过滤选择, 子分类, 货物移动) add
            // children to it, so it must refer to the parent at that moment. The local shares its
            // name with its type, and C# still resolves new MenuItem to the type, because a simple
            // name that matches both a variable and that variable's type may stand for either.
            MenuItem MenuItem = null;
            #region Lock
            // Unlock is offered when at least one selected drawing is locked. A mixed selection,
            // for example two locked items and one unlocked item, passes both this test and the
            // one below, so it gets both 解锁 and 锁定.
            if (ItemSelecttion.Count > 0 && ItemSelecttion.ToDrawingList.Where(x => x.IsLock).Count() > 0)
            {
                // Both lock entries need the map Modify right. Without it this block adds nothing,
                // even for a selection that is entirely locked.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("M解锁"),
                    };
                    MenuItem = menu;
                    // Each entry gets its glyph through the ControlAttachProperty attached setter.
                    // Some entries further down pass an empty string here, and a few never call
                    // it.
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE7C6");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
            }
            // This is the mirror of the test above: it needs at least one selected drawing that is
            // not locked.
            if (ItemSelecttion.Count > 0 && ItemSelecttion.ToDrawingList.Where(x => !x.IsLock).Count() > 0)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("M锁定"),
                        Icon = "\uE615",
                    };
                    MenuItem = menu;
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
            }
            #endregion

            #region 查看器
            // The three viewer entries need exactly one selected item, and that item must be an
            // AgvView. No right is checked for any of them.
            if (ItemSelecttion.Count == 1)
            {
                // Because Count is 1 here, FirstOrDefault returns the only selected item, and the
                // pattern just tests its type.
                if (ItemSelecttion.Selections.FirstOrDefault() is AgvView agvView)
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("打开API调用查看器"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE751");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                    MenuItem menu2 = new MenuItem
                    {
                        Header = CoreHelper.Map("打开通讯对接查看器"),
                    };
                    MenuItem = menu2;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE720");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);

                    MenuItem menu3 = new MenuItem
                    {
                        Header = CoreHelper.Map("打开数据解析查看器"),
                    };
                    MenuItem = menu3;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE871");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
            }
            #endregion
            #region 获取名称
            // Offered whenever some selected drawing is unlocked, with no right checked. A fully
            // locked selection therefore does not get it.
            if (ItemSelecttion.Count > 0 && ItemSelecttion.ToDrawingList.Where(x => !x.IsLock).Count() > 0)
            {
                MenuItem menu = new MenuItem
                {
                    Header = CoreHelper.Map("获取名称"),
                };
                MenuItem = menu;
                ControlAttachProperty.SetFIcon(MenuItem, "\uE64F");
                MenuItem.Click += ContextMenuItem_Click;
                ContextMenuMain.Items.Add(MenuItem);
            }
            #endregion

            #region 组合的模板
            if (ItemSelecttion.Count == 1)
            {
                // Both template entries need a single selection whose item is an ISGroupView.
                // Index 0 exists because Count is 1 in this branch.
                if (ItemSelecttion[0] is ISGroupView GroupView)
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("M组合作为模板"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE6AA");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                    MenuItem menu2 = new MenuItem
                    {
                        Header = CoreHelper.Map("M更新模板"),
                    };
                    MenuItem = menu2;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE79E");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
            }
            #endregion
            #region 组合
            // Everything down to the matching else-if needs two or more items. That includes the
            // filter submenu, which has no rights check, and the alignment submenu with all ten of
            // its alignment and mirror entries.
            if (ItemSelecttion.Count > 1)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    //仅选择了两个或者以上才可以组合
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("M组合"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE72B");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }

                //点云组合=============================
                if (ItemSelecttion.Count == ItemSelecttion.ToDrawingList.Where(x => x is PointCloudView).Count())
                {
                    if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("点云组合"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE72B");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);

                    }
                }
                #region 创建封闭路径
                // The combined-path entry depends on the class's SelectionsIs<IPath>() test and on
                // Modify. The splitting entry below needs only Modify.
                if (SelectionsIs<IPath>())
                {
                    if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("M创建组合路径"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uEDDC");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }
                }
                // Splitting intersecting paths is offered for any multi-selection that has Modify,
                // whatever the item types. The combined-path entry above also depends on an IPath
                // test.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("自动分割相交路径"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE73A");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
                #endregion
                // The 过滤选择 parent gets no Click handler and no rights check, so only its eight
                // children, added next, reach ContextMenuItem_Click. MenuItem is pointed at this
                // parent so that those children attach to it.
                MenuItem menu2 = new MenuItem
                {
                    Header = CoreHelper.Map("过滤选择"),
                };
                MenuItem = menu2;
                ControlAttachProperty.SetFIcon(MenuItem, "\uE719");
                ContextMenuMain.Items.Add(MenuItem);

                // Each line creates one child, gives it an empty icon, wires it and adds it to the
                // parent. Reusing v does not move the earlier children, because each assignment
                // creates a new object that the parent's Items already holds.
                MenuItem v = new MenuItem { Header = CoreHelper.Map("所有AGV") };
                ControlAttachProperty.SetFIcon(v, ""); v.Click += ContextMenuItem_Click; MenuItem.Items.Add(v);
                v = new MenuItem { Header = CoreHelper.Map("所有路径") };
                ControlAttachProperty.SetFIcon(v, ""); v.Click += ContextMenuItem_Click; MenuItem.Items.Add(v);
                v = new MenuItem { Header = CoreHelper.Map("所有竖直路径") };
                ControlAttachProperty.SetFIcon(v, ""); v.Click += ContextMenuItem_Click; MenuItem.Items.Add(v);
                v = new MenuItem { Header = CoreHelper.Map("所有水平路径") };
                ControlAttachProperty.SetFIcon(v, ""); v.Click += ContextMenuItem_Click; MenuItem.Items.Add(v);
                v = new MenuItem { Header = CoreHelper.Map("所有图元") };
                ControlAttachProperty.SetFIcon(v, ""); v.Click += ContextMenuItem_Click; MenuItem.Items.Add(v);
                v = new MenuItem { Header = CoreHelper.Map("所有文本") };
                ControlAttachProperty.SetFIcon(v, ""); v.Click += ContextMenuItem_Click; MenuItem.Items.Add(v);
                v = new MenuItem { Header = CoreHelper.Map("所有站点") };
                ControlAttachProperty.SetFIcon(v, ""); v.Click += ContextMenuItem_Click; MenuItem.Items.Add(v);
                v = new MenuItem { Header = CoreHelper.Map("所有曲线") };
                ControlAttachProperty.SetFIcon(v, ""); v.Click += ContextMenuItem_Click; MenuItem.Items.Add(v);


                // Like 过滤选择, the alignment parent has no Click handler of its own. Its children
                // are added through EqualOutMenuItem directly rather than through MenuItem.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    MenuItem EqualOutMenuItem = new MenuItem
                    {
                        Header = CoreHelper.Map("对齐与阵列"),
                    };
                    MenuItem = EqualOutMenuItem;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE7C9");
                    ContextMenuMain.Items.Add(MenuItem);

                    #region 对齐
                    // The six alignment entries and the two distribution entries act on several
                    // items, so they appear only in this multi-selection branch. The two mirror
                    // entries at the end are also the ones the single-item branch offers.
                    MenuItem leftMenu = new MenuItem { Header = CoreHelper.Map("左对齐") };
                    ControlAttachProperty.SetFIcon(leftMenu, "\uE7C8"); leftMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(leftMenu);
                    MenuItem rightMenu = new MenuItem { Header = CoreHelper.Map("右对齐") };
                    ControlAttachProperty.SetFIcon(rightMenu, "\uE7C7"); rightMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(rightMenu);
                    MenuItem topMenu = new MenuItem { Header = CoreHelper.Map("上对齐") };
                    ControlAttachProperty.SetFIcon(topMenu, "\uE7CB"); topMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(topMenu);
                    MenuItem downMenu = new MenuItem { Header = CoreHelper.Map("下对齐") };
                    ControlAttachProperty.SetFIcon(downMenu, "\uE7CF"); downMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(downMenu);
                    MenuItem hcenterMenu = new MenuItem { Header = CoreHelper.Map("水平居中") };
                    ControlAttachProperty.SetFIcon(hcenterMenu, "\uE7CD"); hcenterMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(hcenterMenu);
                    MenuItem vcenterMenu = new MenuItem { Header = CoreHelper.Map("垂直居中") };
                    ControlAttachProperty.SetFIcon(vcenterMenu, "\uE7C9"); vcenterMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(vcenterMenu);
                    MenuItem hdenDistributeMenu = new MenuItem { Header = CoreHelper.Map("水平均分") };
                    ControlAttachProperty.SetFIcon(hdenDistributeMenu, "\uE7CA"); hdenDistributeMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(hdenDistributeMenu);
                    MenuItem vdenDistributeMenu = new MenuItem { Header = CoreHelper.Map("垂直均分") };
                    ControlAttachProperty.SetFIcon(vdenDistributeMenu, "\uE7CE"); vdenDistributeMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(vdenDistributeMenu);
                    MenuItem hMenu = new MenuItem { Header = CoreHelper.Map("水平镜像") };
                    ControlAttachProperty.SetFIcon(hMenu, ""); hMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(hMenu);
                    MenuItem vMenu = new MenuItem { Header = CoreHelper.Map("垂直镜像") };
                    ControlAttachProperty.SetFIcon(vMenu, ""); vMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(vMenu);
                    #endregion
                }
            }
            else if (ItemSelecttion.Count == 1)
            {
                // A single item gets the same 对齐与阵列 header but only the two mirror entries,
                // because aligning and distributing need more than one item.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    MenuItem EqualOutMenuItem = new MenuItem
                    {
                        Header = CoreHelper.Map("对齐与阵列"),
                    };
                    MenuItem = EqualOutMenuItem;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE7C9");
                    ContextMenuMain.Items.Add(MenuItem);

                    MenuItem hMenu = new MenuItem { Header = CoreHelper.Map("水平镜像") };
                    ControlAttachProperty.SetFIcon(hMenu, ""); hMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(hMenu);
                    MenuItem vMenu = new MenuItem { Header = CoreHelper.Map("垂直镜像") };
                    ControlAttachProperty.SetFIcon(vMenu, ""); vMenu.Click += ContextMenuItem_Click; EqualOutMenuItem.Items.Add(vMenu);
                }
            }
            #endregion

            if (ItemSelecttion.Count > 0)
            {
                // ContainsType is tested against PolygonView, so a selection that has at least one
                // PolygonView among other items still gets 分解组合路径.
                if (ItemSelecttion.ContainsType(typeof(PolygonView)))
                {
                    if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("M分解组合路径"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE73A");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }

                }
            }
            if (ItemSelecttion.Count == 1)
            {
                // 精确定位 needs one selected item that ContainsType matches as a StationView. No
                // right is checked.
                if (ItemSelecttion.ContainsType(typeof(StationView)))
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("精确定位"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE6FB");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
            }

            #region  柔性连接
            if (ItemSelecttion.Count == 2)
            {
                // 柔性连接 needs exactly two items, both IPath, and the map Create right rather than
                // Modify. One path plus one station give a count of 1, so no entry appears.
                if (ItemSelecttion.Selections.Where(x => x is IPath).Count() == 2)
                {
                    if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Create))
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("柔性连接"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uEDDC");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }

                }

            }
            #endregion

            #region 货物
            if (ItemSelecttion.Count > 0)
            {
                // The whole cargo block appears only while Global.Instance.Editing is true. This
                // comes on top of the rights that each entry checks.
                if (Global.Instance.Editing)
                {
                    if (ItemSelecttion.Selections.Count == 1)
                    {
                        if (ItemSelecttion[0] is StorageView storage)
                        {
                            // The property pattern is false when StorageInfoStatus is null and
                            // also when its Units list is empty. Only a status with one or more
                            // units adds the entry.
                            if ((storage.Model as Items.Storage).StorageInfoStatus is { Units.Count: > 0 })
                            {
                                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                                {
                                    MenuItem menu = new MenuItem
                                    {
                                        Header = CoreHelper.Map("货物配置"),
                                    };
                                    MenuItem = menu;
                                    ControlAttachProperty.SetFIcon(MenuItem, "\uEC54");
                                    MenuItem.Click += ContextMenuItem_Click;
                                    ContextMenuMain.Items.Add(MenuItem);
                                }

                            }
                        }
                    }

                    // Picks every selected item whose model implements ICargoAreaOwner. For a
                    // selection of one such owner and one other drawing, the list holds one
                    // element and the area-selection entry appears.
                    var cargoAreaList = ItemSelecttion.Selections.Where(x => (x as ISDrawing).Model is Items.ICargoAreaOwner).ToList();
                    if (cargoAreaList.Count > 0)
                    {
                        if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                        {
                            MenuItem menu = new MenuItem
                            {
                                Header = CoreHelper.Map("货物区域选择"),
                            };
                            MenuItem = menu;
                            ControlAttachProperty.SetFIcon(MenuItem, "\uEC13");
                            MenuItem.Click += ContextMenuItem_Click;
                            ContextMenuMain.Items.Add(MenuItem);
                        }


                        // Reduces the matching items to their owner models so that the next test
                        // can read their CargoAreas.
                        var cargoAreaOwnerList = cargoAreaList.Select(x => (x as ISDrawing).Model as Items.ICargoAreaOwner).ToList();

                        // Owner-level cargo configuration appears as soon as any selected owner
                        // has at least one cargo area. Owners with no areas do not count, and if
                        // every owner is empty the block stops here.
                        if (cargoAreaOwnerList.Where(x => x.CargoAreas.Count > 0).Any())
                        {
                            if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                            {
                                MenuItem menu = new MenuItem
                                {
                                    Header = CoreHelper.Map("货物配置"),
                                };
                                MenuItem = menu;
                                ControlAttachProperty.SetFIcon(MenuItem, "\uEC54");
                                MenuItem.Click += ContextMenuItem_Click;
                                ContextMenuMain.Items.Add(MenuItem);
                            }
                            // Cargo moves need a single selected owner, checked again through the
                            // ISDrawing and ICargoAreaOwner patterns. The owner must also have
                            // children according to API.GetAllChildren.
                            if (ItemSelecttion.Count == 1)
                            {
                                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                                {
                                    if (ItemSelecttion[0] is ISDrawing drawingView)
                                    {
                                        if (drawingView.Model is Items.ICargoAreaOwner CargoAreaOwner)
                                        {
                                            //货物仅在物体有子级的情况下可操作
                                            if (API.GetAllChildren(CargoAreaOwner).Count > 0)
                                            {
                                                MenuItem menu = new MenuItem
                                                {
                                                    Header = CoreHelper.Map("货物移动"),
                                                };
                                                // MenuItem now refers to 货物移动, and the two children
                                                // below are added to it. Unlike 过滤选择, this parent
                                                // also has its own Click handler.
                                                MenuItem = menu;
                                                ControlAttachProperty.SetFIcon(MenuItem, "\uE6D5");
                                                MenuItem.Click += ContextMenuItem_Click;
                                                ContextMenuMain.Items.Add(MenuItem);
                                                MenuItem allMove = new MenuItem { Header = CoreHelper.Map("全部移动") };
                                                ControlAttachProperty.SetFIcon(allMove, "\uE7BC"); allMove.Click += ContextMenuItem_Click; MenuItem.Items.Add(allMove);
                                                MenuItem areaMove = new MenuItem { Header = CoreHelper.Map("按照区域移动") };
                                                ControlAttachProperty.SetFIcon(areaMove, "\uE7BC"); areaMove.Click += ContextMenuItem_Click; MenuItem.Items.Add(areaMove);

                                            }

                                        }
                                    }
                                }

                            }
                        }


                    }
                }
            }
            #endregion

            #region
            if (ItemSelecttion.Count > 0)
            {
                // 子分类 appears when any one of Create, Modify or Delete is granted. The three
                // checks below then each add one child for their own right, so a user who holds
                // only Delete gets a parent that contains just the removal entry.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Create)
                    || Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify)
                    || Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Delete))
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("子分类"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE7BC");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Create))
                {
                    MenuItem createPlate = new MenuItem
                    {
                        Header = CoreHelper.Map("建立新的子分类"),
                    };
                    ControlAttachProperty.SetFIcon(createPlate, "\uE7BC");
                    createPlate.Click += ContextMenuItem_Click;
                    // These three sub-entries attach to MenuItem as it stands here. It refers to
                    // the 子分类 entry whenever any of the three rights passed.
                    MenuItem.Items.Add(createPlate);
                }
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    MenuItem addplateMenu = new MenuItem
                    {
                        Header = CoreHelper.Map("加入某个子分类"),
                    };
                    ControlAttachProperty.SetFIcon(addplateMenu, "\uE6E3");
                    addplateMenu.Click += ContextMenuItem_Click;
                    MenuItem.Items.Add(addplateMenu);
                }
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Delete))
                {
                    MenuItem reduceMenu = new MenuItem
                    {
                        Header = CoreHelper.Map("从某个子分类中移除"),
                    };
                    ControlAttachProperty.SetFIcon(reduceMenu, "\uE739");
                    reduceMenu.Click += ContextMenuItem_Click;
                    MenuItem.Items.Add(reduceMenu);
                }
            }
            // Viewing an object's sub-categories needs a single item and no right. It is a
            // top-level entry and not a child of 子分类, because MenuItem is replaced by this new
            // object.
            if (ItemSelecttion.Count == 1)
            {
                MenuItem menu = new MenuItem
                {
                    Header = CoreHelper.Map("查看对象的子分类"),
                };
                MenuItem = menu;
                ControlAttachProperty.SetFIcon(MenuItem, "\uE6E8");
                MenuItem.Click += ContextMenuItem_Click;
                ContextMenuMain.Items.Add(MenuItem);
            }
            #endregion
            #region 打散组合
            //打散组合
            if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is ISGroupView)
            {
                // 打散组合 uses the same single-ISGroupView test as the template block above, plus the
                // Modify right.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("M打散组合"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE71E");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }

            }
            #endregion
            if (ItemSelecttion.Count > 0)
            {
                // Hide and vector move each check Modify on their own. With that right, both
                // appear for any non-empty selection.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("M隐藏"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE7C5");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("向量移动"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE6C4");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }

            }
            #region 通讯监视
            if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is SDrawing drawing)
            {
                // The local is named agv but holds the model of any SDrawing. The entry depends
                // only on that model having a Commus collection that is non-null and non-empty.
                var agv = drawing.Model;
                if (agv.Commus != null && agv.Commus.Count > 0)
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("通讯监视"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE780");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
            }
            #endregion
            #region 自定义，通用可自定义扩展的右键菜单
            if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is SDrawing sDrawingMenu)
            {
                // The plug-in entries come from the concrete type found at run time, so two
                // drawings of different subclasses can list different entries.
                Type type = sDrawingMenu.GetType();
                // The binding flags admit public and non-public members, static or instance, so
                // the lookup finds the property whatever its access. A null result means the type
                // has no such property, and the block adds nothing.
                var addinProperty = type.GetProperty("RightMenuInfoCollection", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
                if (addinProperty != null)
                {
                    // GetValue is given a null target, which reads the property as a static
                    // member. The result is cast with as, so a value of any other type gives null
                    // and nothing is added.
                    var infoCollection = addinProperty.GetValue(null) as RightMenuInfoCollection;
                    if (infoCollection != null)
                    {
                        // The separator is added as soon as a collection exists, before any
                        // VisibleDetect test. If no info passes, this block leaves a bare
                        // separator at the end of what has been built so far. FindResource looks
                        // the style key up through the control's and the application's resources.
                        Separator separator = new() { Style = FindResource("HorizontalSeparatorStyle") as Style };
                        ContextMenuMain.Items.Add(separator);
                        foreach (var menu in infoCollection.RightMenuInfoList)
                        {
                            // VisibleDetect receives the drawing itself, so each plug-in entry
                            // decides for each instance whether it shows.
                            if (menu.VisibleDetect(sDrawingMenu))
                            {
                                MenuItem menuItem = new MenuItem
                                {
                                    Header = CoreHelper.Map(menu.Text),
                                };
                                // These entries bypass ContextMenuItem_Click, because the lambda
                                // calls the info's own Click with the drawing. Since C# 5 the
                                // foreach variable is fresh in each iteration, so with three infos
                                // each of the three lambdas keeps its own menu instead of all
                                // three calling the last one.
                                menuItem.Click += (sender, e) => { menu.Click(sDrawingMenu); };
                                MenuItem = menuItem;
                                ControlAttachProperty.SetFIcon(MenuItem, menu.Icon);
                                ContextMenuMain.Items.Add(MenuItem);
                            }
                        }
                    }
                }
            }
            #endregion

            #region 批量导入地标信息
            if (ItemSelecttion.Count == 1)
            {
                // 批量导入地标信息 needs one item that is an IPath. With Count at 1, the Where and
                // FirstOrDefault pair is only a type test on that item.
                var item = ItemSelecttion.Selections.Where(x => x is IPath).FirstOrDefault();
                if (item != null)
                {
                    if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("批量导入地标信息"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE71D");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }

                }
            }
            #endregion
            #region 均匀分布路径
            // Everything from here to the end of the stereo-warehouse entries runs for any
            // selection that reaches this point.
            if (ItemSelecttion.Count >= 1)
            {
                var items = ItemSelecttion.Selections.Where(x => x is IPath).ToList();
                // 均分路径 needs every selected item to be an IPath. Two paths and a station give 2 !=
                // 3, so no entry appears.
                if (items.Count == ItemSelecttion.Count)
                {
                    if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("均分路径"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE6C7");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }

                }
                // 附加配置 accepts a mix of paths, stations and doors, but any other type in the
                // selection removes it. For example, one path, one door and one AgvView give 2 of
                // 3.
                var extraConfigSelections = ItemSelecttion.Selections.Where(x => x is IPath || x is StationView || x is DoorView).ToList();
                if (extraConfigSelections.Count == ItemSelecttion.Count)
                {
                    if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("附加配置"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE797");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        // A single station also gets its match-point window.
                        if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is StationView)
                        {
                            // This entry is created without a SetFIcon call, unlike the entries
                            // around it.
                            MenuItem = new MenuItem { Header = CoreHelper.Map("站点识别点") };
                            MenuItem.Click += ContextMenuItem_Click;
                            ContextMenuMain.Items.Add(MenuItem);
                        }
                    }
                }

                #region 立体库的四个层结构
                // The stereo-warehouse entries need the Create right. Cast<ISDrawing>() expects
                // every selected item to implement ISDrawing.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Create))
                {
                    // The three warehouse-floor entries appear only when no StorageView is
                    // selected. A single StorageView anywhere in the selection removes all three.
                    if (!ItemSelecttion.Selections.Cast<ISDrawing>().Where(x => x is StorageView).Any())
                    {
                        MenuItem autoGeneStorage = new MenuItem
                        {
                            Header = CoreHelper.Map("立库楼层自动生成"),
                        };
                        MenuItem = autoGeneStorage;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE7E6");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        MenuItem ToStorageAreaMenu = new MenuItem
                        {
                            Header = CoreHelper.Map("转移到立库楼层中"),
                        };
                        MenuItem = ToStorageAreaMenu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE79A");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        MenuItem ToCanvasMenu = new MenuItem
                        {
                            Header = CoreHelper.Map("转移到全局网表"),
                        };
                        MenuItem = ToCanvasMenu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE996");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }
                    // Column and row generation need at least one StationView in the selection,
                    // with other types allowed. This test is independent of the one above, so a
                    // selection of stations only gets all five entries.
                    if (ItemSelecttion.Selections.Cast<ISDrawing>().Where(x => x is StationView).Any())
                    {
                        MenuItem menu2 = new MenuItem
                        {
                            Header = CoreHelper.Map("自动生成列数据"),
                        };
                        MenuItem = menu2;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uEC56");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        MenuItem autoGene = new MenuItem
                        {
                            Header = CoreHelper.Map("自动生成行数据"),
                        };
                        MenuItem = autoGene;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE727");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }
                }
                #endregion 立体库的四个层结构
            }

            #endregion

            // 属性 has no condition, so every menu that gets built contains it, placed after all the
            // blocks above.
            MenuItem attributeMenu = new MenuItem
            {
                Header = CoreHelper.Map("属性"),
            };
            MenuItem = attributeMenu;
            ControlAttachProperty.SetFIcon(MenuItem, "\uE776");
            MenuItem.Click += ContextMenuItem_Click;
            ContextMenuMain.Items.Add(MenuItem);

            #region 提取属性
            //提取属性得到可复制粘贴的属性
            if (ItemSelecttion.Count == 1)
            {
                // Extracting needs exactly one item as its source. Applying, below, accepts one or
                // more targets.
                MenuItem copyAttributeMenu = new MenuItem
                {
                    Header = CoreHelper.Map("提取属性"),
                };
                MenuItem = copyAttributeMenu;
                ControlAttachProperty.SetFIcon(MenuItem, "\uE73E");
                MenuItem.Click += ContextMenuItem_Click;
                ContextMenuMain.Items.Add(MenuItem);
            }
            if (ItemSelecttion.Count >= 1)
            {
                MenuItem pasteAttributeMenu = new MenuItem
                {
                    Header = CoreHelper.Map("应用提取得属性"),
                };
                MenuItem = pasteAttributeMenu;
                ControlAttachProperty.SetFIcon(MenuItem, "\uE74D");
                MenuItem.Click += ContextMenuItem_Click;
                ContextMenuMain.Items.Add(MenuItem);
            }

            #endregion

            //电梯上下移动
            if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is ElevatorView elevatorView)
            {
                // The elevator entries need one ElevatorView, edit mode and the Modify right, and
                // all six pass an empty icon string. The door block further down adds entries with
                // the same 开门 and 关门 headers for a single DoorView.
                if (Global.Instance.Editing)
                {
                    if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                    {
                        MenuItem toTop = new MenuItem
                        {
                            Header = CoreHelper.Map("上移到顶部"),
                        };
                        MenuItem = toTop;
                        ControlAttachProperty.SetFIcon(MenuItem, "");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        MenuItem toUp = new MenuItem
                        {
                            Header = CoreHelper.Map("上移一层"),
                        };
                        MenuItem = toUp;
                        ControlAttachProperty.SetFIcon(MenuItem, "");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        MenuItem downMenu = new MenuItem
                        {
                            Header = CoreHelper.Map("下移一层"),
                        };
                        MenuItem = downMenu;
                        ControlAttachProperty.SetFIcon(MenuItem, "");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        MenuItem toDown = new MenuItem
                        {
                            Header = CoreHelper.Map("下移到底部"),
                        };
                        MenuItem = toDown;
                        ControlAttachProperty.SetFIcon(MenuItem, "");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        MenuItem openDoor = new MenuItem
                        {
                            Header = CoreHelper.Map("开门"),
                        };
                        MenuItem = openDoor;
                        ControlAttachProperty.SetFIcon(MenuItem, "");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        MenuItem closeDoor = new MenuItem
                        {
                            Header = CoreHelper.Map("关门"),
                        };
                        MenuItem = closeDoor;
                        ControlAttachProperty.SetFIcon(MenuItem, "");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }
                }
            }

            #region 复制阵列
            // 阵列生成 takes two to four items. A single item, or five or more, gives no entry.
            if (ItemSelecttion.Count >= 2 && ItemSelecttion.Count <= 4)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Create))
                {
                    if (ItemSelecttion[0] is ISDrawing first)
                    {
                        // Counts the items whose exact runtime type differs from the first item's.
                        // GetType compares concrete classes, so a subclass counts as different.
                        // Three StationViews give 0 and the entry appears; two StationViews and a
                        // path give 1 and it does not.
                        int count = ItemSelecttion.Selections.Where(x => x.GetType() != first.GetType()).Count();
                        if (count == 0)
                        {
                            MenuItem menu = new MenuItem
                            {
                                Header = CoreHelper.Map("阵列生成"),
                            };
                            MenuItem = menu;
                            ControlAttachProperty.SetFIcon(MenuItem, "\uEC57");
                            MenuItem.Click += ContextMenuItem_Click;
                            ContextMenuMain.Items.Add(MenuItem);
                        }
                    }
                }
            }
            #endregion
            #region 1.0-删除阵列
            if (ItemSelecttion.Count == 1)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Delete))
                {
                    if (ItemSelecttion[0] is ISDrawing drawingView)
                    {
                        // Only the anchor of an array offers deletion. Members whose ArrayInfoRole
                        // is Child are covered by the grid-alignment entry further down.
                        if (drawingView.BelongArrayInfo != null && drawingView.ArrayInfoRole == ArrayBindingWin.ArrayInfoRoleEnum.Anchor)
                        {
                            MenuItem menu = new MenuItem
                            {
                                Header = CoreHelper.Map("删除阵列"),
                            };
                            MenuItem = menu;
                            ControlAttachProperty.SetFIcon(MenuItem, "\uE739");
                            MenuItem.Click += ContextMenuItem_Click;
                            ContextMenuMain.Items.Add(MenuItem);
                        }
                    }
                }
            }
            #endregion
            #region 显示导航路径信息
            if (ItemSelecttion.Count == 1)
            {
                if (ItemSelecttion[0] is ISDrawing drawingView)
                {
                    //仅仅AGV有导航路径要求
                    if (drawingView is AgvView agvView)
                    {
                        var agv = agvView.Model as BradeZo.Model.Interface.IAgv;
                        // The route entry appears only when the model's CacheRoute is non-null.
                        // 显示任务视图, below, does not depend on it and is offered for every single
                        // AgvView, with no right checked.
                        if (agv.CacheRoute != null)
                        {
                            MenuItem menu = new MenuItem
                            {
                                Header = CoreHelper.Map("显示导航路径信息"),
                            };
                            MenuItem = menu;
                            ControlAttachProperty.SetFIcon(MenuItem, "\uEC5A");
                            MenuItem.Click += ContextMenuItem_Click;
                            ContextMenuMain.Items.Add(MenuItem);
                        }
                        MenuItem showTasks = new MenuItem
                        {
                            Header = CoreHelper.Map("显示任务视图"),
                        };
                        MenuItem = showTasks;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE7B3");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }
                }
            }
            if (ItemSelecttion.Count == 1)
            {
                if (ItemSelecttion[0] is ISDrawing drawingView)
                {
                    //仅仅AGV有导航路径要求
                    if (drawingView is AgvView agvView)
                    {
                        // This block reads the model as Items.Agv, while the block above reads it
                        // through the IAgv interface. Both start from the same AgvView.Model.
                        var agv = agvView.Model as Items.Agv;
                        if (agv.CacheRoute != null)
                        {
                            // The blocking reason is offered only when a route is cached and the
                            // vehicle is blocked (a reason other than None).
                            if (agv?.CurrentBlockReason != null && agv.CurrentBlockReason.Suppose != BradeZo.Model.Navigation.RouteHelper.Suppose.None)
                            {
                                MenuItem menu = new MenuItem
                                {
                                    Header = CoreHelper.Map("显示阻塞原因"),
                                };
                                MenuItem = menu;
                                ControlAttachProperty.SetFIcon(MenuItem, "\uE76E");
                                MenuItem.Click += ContextMenuItem_Click;
                                ContextMenuMain.Items.Add(MenuItem);
                            }

                        }
                    }
                    // Moving to the top or bottom layer is offered for any single ISDrawing, not
                    // only vehicles, and needs no right. It sits inside the ISDrawing test but
                    // outside the AgvView test.
                    MenuItem toTop = new MenuItem
                    {
                        Header = CoreHelper.Map("置于顶层"),
                    };
                    MenuItem = toTop;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE70C");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                    MenuItem toDown = new MenuItem
                    {
                        Header = CoreHelper.Map("置于底层"),
                    };
                    MenuItem = toDown;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE722");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
            }

            #endregion

            #region "立体库"层的切换
            if (ItemSelecttion.Count == 1)
            {
                // Layer switching needs a single selected StorageView and the map Delete right.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Delete))
                {
                    if (ItemSelecttion[0] is ISDrawing drawingView)
                    {
                        if (drawingView is StorageView storageView)
                        {
                            if (storageView.LayerCount > 0)
                            {
                                // Adds one entry per layer, numbered from 1. With LayerCount 3,
                                // the loop adds three entries whose headers end in 1, 2 and 3.
                                for (int i = 0; i < storageView.LayerCount; i++)
                                {
                                    MenuItem menu = new MenuItem
                                    {
                                        Header = CoreHelper.Map("切换到层") + (i + 1),
                                    };
                                    MenuItem = menu;
                                    ControlAttachProperty.SetFIcon(MenuItem, "");
                                    MenuItem.Click += ContextMenuItem_Click;
                                    // The check mark compares the 1-based number, as text, with
                                    // CurrentFloor. With CurrentFloor "2", the entry for i = 1 is
                                    // checked, while a value such as "02" matches no entry.
                                    MenuItem.IsChecked = (i + 1).ToString() == storageView.CurrentFloor;
                                    ContextMenuMain.Items.Add(MenuItem);
                                }
                            }
                            // These two entries follow the layer list. They appear even when
                            // LayerCount is zero, because they sit outside that if.
                            MenuItem copyMenu = new MenuItem
                            {
                                Header = CoreHelper.Map("连接关系复制到其他层"),
                            };
                            MenuItem = copyMenu;
                            ControlAttachProperty.SetFIcon(MenuItem, "\uE73E");
                            MenuItem.Click += ContextMenuItem_Click;
                            ContextMenuMain.Items.Add(MenuItem);
                            MenuItem relateMenu = new MenuItem
                            {
                                Header = CoreHelper.Map("手动关联站点"),
                            };
                            MenuItem = relateMenu;
                            ControlAttachProperty.SetFIcon(MenuItem, "");
                            MenuItem.Click += ContextMenuItem_Click;
                            ContextMenuMain.Items.Add(MenuItem);
                        }
                    }
                }
            }
            if (ItemSelecttion.Count > 0)
            {
                // Automatic station association needs at least one StorageView among the selected
                // items and no right.
                if (ItemSelecttion.Selections.Where(x => x is StorageView).Any())
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("自动寻找关联站点"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
            }

            #endregion

            // 对齐到阵列网格
            if (ItemSelecttion.Count >= 1)
            {
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    // Keeps the selected items that are children of an array. The entry appears
                    // only when every selected item is such a child.
                    var items = ItemSelecttion.Selections.Where(x => (x as ISDrawing).BelongArrayInfo != null && (x as ISDrawing).ArrayInfoRole == ArrayBindingWin.ArrayInfoRoleEnum.Child).ToList();
                    if (items.Count == ItemSelecttion.Count)
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("对齐到阵列网格"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE7C9");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }

                }
            }
            //增加曲线的平滑度
            if (ItemSelecttion.Count >= 1)
            {
                // Smoothing is offered as soon as any BezierView is selected, even alongside items
                // of other types.
                if (ItemSelecttion.Selections.Where(x => x is BezierView).Count() > 0)
                {
                    if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("曲线平滑"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE61E");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }

                }
            }
            //门的开门或者关门
            if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is DoorView DoorView)
            {
                // The door entries need one DoorView, the Modify right and edit mode. The checks
                // run in a different order from the elevator block, but they combine in the same
                // way.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
                {
                    if (Global.Instance.Editing)
                    {
                        MenuItem openDoor = new MenuItem
                        {
                            Header = CoreHelper.Map("开门"),
                        };
                        MenuItem = openDoor;
                        ControlAttachProperty.SetFIcon(MenuItem, "");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                        MenuItem closeDoor = new MenuItem
                        {
                            Header = CoreHelper.Map("关门"),
                        };
                        MenuItem = closeDoor;
                        ControlAttachProperty.SetFIcon(MenuItem, "");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }
                }

            }
            #region 立即执行任务.立即导航
            if (ItemSelecttion.Count == 1 && ItemSelecttion[0] is AgvView AgvView)
            {
                // Navigation and pick-up-and-delivery need the Task Create right, not a map right.
                if (Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Create))
                {
                    MenuItem menu = new MenuItem
                    {
                        Header = CoreHelper.Map("导航"),
                    };
                    MenuItem = menu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE687");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
                if (Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Create))
                {
                    MenuItem ToWorkMenu = new MenuItem
                    {
                        Header = CoreHelper.Map("取送货"),
                    };
                    MenuItem = ToWorkMenu;
                    ControlAttachProperty.SetFIcon(MenuItem, "\uE683");
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
                // The model is read as Items.Agv for the task list and for the cached route below.
                var agv = AgvView.Model as Items.Agv;
                if (Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Delete))
                {
                    // Adds one cancel entry for each unfinished task. The task's ShowName is
                    // appended after the mapped prefix, so a vehicle with two open tasks lists two
                    // entries that differ only in that suffix. The lambda assigns the outer
                    // MenuItem local, which it captures.
                    agv.Tasks.Foreach(task =>
                    {
                        if (task.Status != BradeZo.Model.Interface.TaskStatusEnum.Finished)
                        {
                            MenuItem cancelMenu = new MenuItem
                            {
                                Header = CoreHelper.Map("取消任务") + " - " + task.ShowName,
                            };
                            MenuItem = cancelMenu;
                            ControlAttachProperty.SetFIcon(MenuItem, "\uE69C");
                            MenuItem.Click += ContextMenuItem_Click;
                            ContextMenuMain.Items.Add(MenuItem);
                        }

                    });
                }
                if (Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Delete))
                {
                    // The null-conditional chain yields a nullable bool. A null agv or a null
                    // CacheRoute gives null, and null == false is false, so the entry appears only
                    // for a route that exists and is not empty.
                    if (agv?.CacheRoute?.Empty == false)
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("取消所有路径"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE69C");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }

                }
            }
            #region 批量导航
            if (Global.Instance.AuthorityAccess(MainOperateEnum.Task, AuthorityOperateEnum.Create))
            {
                // Batch navigation needs more than one item, and every one of them must be an
                // AgvView. The test on the first item is already covered by the count comparison
                // on the next line.
                if (ItemSelecttion.Count > 1 && ItemSelecttion[0] is AgvView)
                {
                    if (ItemSelecttion.Selections.Where(x => x is AgvView).Count() == ItemSelecttion.Selections.Count)
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("批量导航"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE687");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }
                }
            }
            #endregion

            #endregion

            #region 禁止导航,启动导航
            if (Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify))
            {
                IPath path;
                // Only the first selected item decides. If it is an IPath, its RouteEnable chooses
                // between 禁止导航 and 允许导航, and the other selected paths are not consulted. With path
                // A enabled and path B disabled, only 禁止导航 appears.
                if (ItemSelecttion.Count >= 1 && (path = ItemSelecttion[0] as IPath) != null)
                {
                    if (path.RouteEnable)
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("禁止导航"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE610");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }
                    else
                    {
                        MenuItem menu = new MenuItem
                        {
                            Header = CoreHelper.Map("允许导航"),
                        };
                        MenuItem = menu;
                        ControlAttachProperty.SetFIcon(MenuItem, "\uE71A");
                        MenuItem.Click += ContextMenuItem_Click;
                        ContextMenuMain.Items.Add(MenuItem);
                    }
                }
            }
            #endregion
            // If RightMenus is null, ?. turns the test into null > 0, which is false, so nothing
            // is added. Each registered entry contributes only its Header, used as it is without
            // CoreHelper.Map, and routes to ContextMenuItem_Click.
            if (API.RightMenus?.Count > 0)
            {
                foreach (var menu in API.RightMenus)
                {
                    MenuItem xzMenuItem = new MenuItem() { Header = menu.Header };
                    MenuItem = xzMenuItem;
                    MenuItem.Click += ContextMenuItem_Click;
                    ContextMenuMain.Items.Add(MenuItem);
                }
            }
            // The menu is enabled and then opened as the last step, once all entries are in place.
            // Every path past the two early returns reaches this point.
            ContextMenuMain.IsEnabled = true;
            ContextMenuMain.IsOpen = true;
        }
        
    }

}
