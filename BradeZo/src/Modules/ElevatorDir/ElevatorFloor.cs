/*
 * Holds one elevator floor stop: its name, floor number, a map dot, the elevator it is bound to,
 * and its parent elevator type. Serialize writes the name, the floor number, the dot's name (empty
 * when there is none) and the bound elevator's ID (-1 when there is none) into a JObject.
 * Deserialize reads those keys back and resolves the dot by name from DotInfoCollection and the
 * elevator by ID from the current network's items. Those collections must already be loaded, or
 * the lookups find nothing. Only Name and FloorNumber raise PropertyChanged.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Model;
using System;
using BradeZo.Viewer.View;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BradeZo.Modules.ElevatorDir
{
    public class ElevatorFloor : IElevatorFloor, ISerialize
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private double floorNumber = 0;

        public double FloorNumber
        {
            get => floorNumber;
            set
            {
                floorNumber = value;
                OnPropertyChanged();
            }
        }

        private string name = "";

        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged();
            }
        }

        public IElevatorType Parent
        {
            get;
            set;
        }
        public bool CanEnter
        {
            get;
            set;
        }
        public IElevatorType.DoorTypeStatusEnum Status
        {
            get;
            set;
        }
        public DotInfo Dot
        {
            get;
            set;
        }

        private Elevator bindingElevator = null;

        public Elevator BindingElevator
        {
            get => bindingElevator;
            set
            {
                bindingElevator = value;
            }
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // The as cast leaves Parent null when the owner passed in is not an IElevatorType.
            Parent = obj as IElevatorType;
            Name = jobj["Name"].ToString();
            FloorNumber = jobj["FloorNumber"].ToObject<double>();
            string dotName = jobj["Dot"].ToString();
            // An empty dot name leaves Dot as it was. A name with no matching dot sets Dot to null
            // through FirstOrDefault.
            if (!string.IsNullOrEmpty(dotName))
                Dot = DotInfoCollection.Instance.Dots.Where(x => x.Name == dotName).FirstOrDefault();
            Guid bindingElevatorId = jobj["BindingElevator"].JTokenToGuid();
            // An empty Guid skips the lookup, so BindingElevator stays as it was.
            if (bindingElevatorId != Guid.Empty)
            {
                // Items whose own ID is empty are excluded, so they never match.
                IItem item = Global.Instance.CurrentNetwork.Items.Where(x => x.ID == bindingElevatorId && x.ID!= Guid.Empty).FirstOrDefault();
                // A missing item, or one that is not an Elevator, leaves the binding unchanged.
                if (item is Elevator)
                    BindingElevator = item as Elevator;
            }
        }

        public void Dispose()
        {
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.JsonAdd("Name", Name);
            jobj.JsonAdd("FloorNumber", FloorNumber);
            // The empty string written here is what Deserialize treats as having no dot.
            jobj.JsonAdd("Dot", Dot == null ? "" : Dot.Name);
            // The cast to object gives the int and the Guid branches a common type for the
            // conditional.
            jobj.JsonAdd("BindingElevator", BindingElevator == null ? (object)(-1) : BindingElevator.ID);
            return jobj;
        }
    }
}
