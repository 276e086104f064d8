using System.ComponentModel;

namespace BradeZo.Items;

public partial class Station : Item,
    BradeZo.Model.Interface.IStation,
    ICargoAreaOwner,
    BradeZo.Model.Interface.IDev,
    BradeZo.Model.ISimpleSerialize,
    IItem,
    BradeZo.Viewer.View.ISystemObj,
    BradeZo.Model.Commu.ICommuOwner,
    INotifyPropertyChanged,
    BradeZo.Modules.Property.IGlobalPropertyOwner,
    BradeZo.Modules.Property.ReparseObject,
    BradeZo.Modules.Recorder.IRecordChild,
    BradeZo.Model.IGPropertyShowInMapOwner,
    BradeZo.Model.Interface.IPlacementOwner,
    BradeZo.Items.RestrictionType.ICanRestrictionDevive,
    BradeZo.Viewer.View.ISimulationOwner,
    INeedAckItem
{
}
