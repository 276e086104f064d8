/*
 * A restriction that holds one WorkTrueAngle value, starting at 0, with Mode SetRevert and Union
 * true; its setter stores the value before raising a change notification named after the property.
 */
namespace DalmeTo
{
    public class WorkTrueAngleRestriction : Restriction
    {
        public static string TypeName { get; set; } = "限制必须的角度";
        public override string TypeNameShow { get => TypeName; }
        private double workTrueAngle = 0;
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.SetRevert;
        public double WorkTrueAngle
        {
            get => workTrueAngle; set
            {
                workTrueAngle = value;
                OnPropertyChanged("WorkTrueAngle");
            }
        }
        public override bool Union { get; set; } = true;
    }
}
