/*
 * A restriction that holds one ForbiddenAngle value, starting at 0, with Mode SetRevert. Union
 * defaults to false here, and the setter stores the angle before raising a change notification
 * named after the property.
 */
namespace DalmeTo
{
    public class ForbiddenAngleRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止角度";
        public override string TypeNameShow { get => TypeName; }
        private double forbiddenAngle = 0;
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.SetRevert;
        public double ForbiddenAngle
        {
            get => forbiddenAngle; set
            {
                forbiddenAngle = value;
                OnPropertyChanged("ForbiddenAngle");
            }
        }
        public override bool Union { get; set; } = false;
    }
}
