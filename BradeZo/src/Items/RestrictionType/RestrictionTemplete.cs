/*
 * Plain data types: event arguments carrying routing marks, paths, an AGV and its angle; a holder
 * for one IRestriction; and an attribute tying a property to a control Type.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using System;

namespace BradeZo.Items.RestrictionType
{
    public class TestRoutingEventArgs : System.EventArgs
    {
        public string SourceMark { get; set; }

        public string DestMark { get; set; }

        public string PrevMark { get; set; }

        public string CurMark { get; set; }

        public string PrevPath { get; set; }
        public string CurPath { get; set; }

        public IAgv Agv { get; set; }
        public double AgvAngle { get; set; }
    }
    public class RestrictionTemplete
    {
        public IRestriction Restriction { get; set; }
    }

    /// <summary>
    /// Only properties can carry it; the constructor stores the given Type unchanged as
    /// ControlType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyControlAttribute : Attribute
    {
        public Type ControlType { get; }
        public PropertyControlAttribute(Type controlType)
        {
            ControlType = controlType;
        }
    }
}
