/*
 * Models a container node that holds mixed child items and keeps two filtered views of them: one
 * of containers and one of cargo. Every change to Children rebuilds both views, so children should
 * be added and removed through Children and not through the filtered lists. Disposing a container
 * disposes each child and detaches the change handler. Name comes from the attached Info, and
 * AreaID comes from the parent container's ID.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using static BradeZo.Model.Global;
using BradeZo.Model.Navigation;
using BradeZo.Viewer.View;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Windows;
using BradeZo.Modules.Database;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    /// <summary>
    /// 容器-构造所有支持容器层级的项目
    /// </summary>
    public class Container : IContainer, IContainerChild, ICargoBase, IDisposable, ICargosContainer
    {
        static string typeName = typeof(Container).Name;

        /// <summary>
        /// 容器属性:容器自身唯一标识符
        /// </summary>
        public Guid GUID { get;  }

        /// <summary>
        /// 容器属性:下属子成员
        /// </summary>
        [DataProtectItem(SqlDbType.Text)]
        public BradeZo.Model.Navigation.RouteHelper.SmartArray<IContainerChild> Children { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<IContainerChild>();

        /// <summary>
        /// (隶属于容器)	下属子成员-容器
        /// </summary>
        public BradeZo.Model.Navigation.RouteHelper.SmartArray<IContainer> ContainerChildren { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<IContainer>();

        /// <summary>
        /// (隶属于容器)	下属子成员-货物
        /// </summary>
        public BradeZo.Model.Navigation.RouteHelper.SmartArray<ICargo> CargoChildren { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<ICargo>();

        /// <summary>
        /// 容器属性:容器类别
        /// 1.用于添加的时候创建
        /// </summary>
        [DataProtectItem(SqlDbType.Text)]
        public string TypeName { get; } = typeName;

        /// <summary>
        /// The identifier is assigned once here. The handler is attached before any child can be
        /// added, so the filtered lists never miss a change.
        /// </summary>
        public Container()
        {
            GUID = Global.GetID();
            Children.CollectionChanged += Children_CollectionChanged;
        }

        #region 父类的属性

        [DataProtectItem(SqlDbType.Text)]
        public int AreaID => ParentContainer.ID;

        public IContainerInfo Info { get; set; }
        public ICargosContainer ParentContainer { get; set; }
        public object Tag { get; set; }

        [DataProtectItem(SqlDbType.Text)]
        public string Name=> Info?.Name;

        [DataProtectItem(SqlDbType.Int)]
        public int ID { get; set; }

        public BradeZo.Model.Navigation.RouteHelper.SmartArray<IContainerChild> ChildrenPrev { get; set; }

        public bool Empty => Children.Count == 0;

        public Point PositionTemp { get; set; }

        public double RadianTemp { get; set; }

        public Size SizeTmp { get; set; }

        public double Quanlity { get; }

        public double Quality { get; }

        #endregion

        #region 方法
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            // Both lists are rebuilt in full from Children on every change. They filter by the
            // concrete Container and Cargo classes, so other implementations of IContainer or
            // ICargo held in Children appear in neither list.
            ContainerChildren.Replace(Children.Where((x)=>x is Container).Cast<IContainer>());
            CargoChildren.Replace(Children.Where((x) => x is Cargo).Cast<ICargo>());
           
        }

        public void Dispose()
        {
            Children.Foreach((child) =>
            {
                child.Dispose();
            });
            // Children is emptied only after every child has been disposed, and the change handler
            // is detached last.
            Children.Clear();
            ContainerChildren.Clear();
            CargoChildren.Clear();
            Children.CollectionChanged -= Children_CollectionChanged;
        }
        #endregion
    }
}
