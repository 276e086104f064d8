/*
 * Declares the contracts for cargo and containers. ICargoInfo describes a cargo and its ICargoType
 * tags. IContainerChild points up through ParentContainer, and ICargosContainer holds its children
 * in SmartArray lists sorted by kind. IContainer is both a child and a container, so containers
 * can nest, and its IContainerInfo carries the lists of cargo types and cargo it is limited to.
 * ICargoInfo and IContainerInfo each extend IInfo and declare Name and Quality again with the same
 * types.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace BradeZo.Items
{
    public interface ICargoInfo : IInfo,  DalmeTo.ISerialize, IDisposable
    {
        /// <summary>
        /// With CallerMemberName, a call with no argument from inside a property setter receives
        /// that property's name. ICargoInfo does not itself extend INotifyPropertyChanged, unlike
        /// IContainerInfo.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = "");
        string Name { get; set; }
        double Quality { get; set; }
        string ImagePath { get; set; }
        double ImageRotate { get; set; }
        ImageSource ImageSource { get; }
        SafeList<ICargoType> CargoType { get; set; }
        CargoSize Size { get; set; }
        CargoAInfos Infos { get; set; }
        bool NotCalcAreaLock { get; set; }
    }

    public interface ICargoType : DalmeTo.ISerialize
    {
        String Name { get; set; }
        String Addition { get; set; }
        CargoAInfos Infos { get; set; }
    }

    public interface ICargosContainer : ICargoBase, IDisposable
    {
        int ID { get; set; }
        string Name { get; }
        object Tag { get; set; }
        /// <summary>
        /// Children uses the common IContainerChild element type. ContainerChildren and
        /// CargoChildren use the narrower IContainer and ICargo types.
        /// </summary>
        RouteHelper.SmartArray<IContainerChild> Children { get; set; }
        RouteHelper.SmartArray<IContainer> ContainerChildren { get; set; }
        RouteHelper.SmartArray<ICargo> CargoChildren { get; set; }
        RouteHelper.SmartArray<IContainerChild> ChildrenPrev { get; set; }
        Point PositionTemp { get; set; }
        double RadianTemp { get; set; }
        Size SizeTmp { get; set; }
    }

    public interface IContainer : IContainerChild, ICargoBase, IDisposable, ICargosContainer
    {
        int AreaID { get; }
        IContainerInfo Info { get; set; }
        /// <summary>
        /// IContainer declares ParentContainer again although IContainerChild already does, so
        /// access through IContainer binds to this declaration. A class with one public
        /// ParentContainer property satisfies both.
        /// </summary>
        ICargosContainer ParentContainer { get; set; }
        bool Empty { get; }
    }

    public interface IContainerChild : ICargoBase, IDisposable
    {
        ICargosContainer ParentContainer { get; set; }
        string TypeName { get; }
        /// <summary>
        /// Both Quanlity and Quality are read-only members here, and an implementer must supply
        /// each.
        /// </summary>
        double Quanlity { get; }
        double Quality { get; }
    }

    public interface IContainerInfo : IInfo, DalmeTo.ISerialize, IDisposable, INotifyPropertyChanged
    {
        void OnPropertyChanged([CallerMemberName] string propertyName = "");
        string Name { get; set; }
        double Quality { get; set; }
        string ImagePath { get; set; }
        bool UseSimpleIcon { get; set; }
        ImageSource ImageSource { get; }
        /// <summary>
        /// The enum type is nested in the ContainerInfo class, so this interface depends on that
        /// concrete class.
        /// </summary>
        ContainerInfo.DefaultTypeEnum DefaultType { get; set; }
        CargoSize Size { get; set; }
        SafeList<ICargoType> LimitedCargoType { get; set; }
        SafeList<ICargoInfo> LimitedCargo { get; set; }
    }
}
