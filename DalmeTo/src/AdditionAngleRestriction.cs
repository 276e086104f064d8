/*
 * Defines a restriction that carries one numeric AdditionAngle, starting at 0, and defaults to
 * Mode PositiveChangeValue with Union true. Setting the angle stores it and then raises a change
 * notification named after the property.
 */
namespace DalmeTo
{
    public class AdditionAngleRestriction : Restriction
    {
        public static string TypeName { get; set; } = "终点附加转角";
        public override string TypeNameShow { get => TypeName; }
        private double additionAngle = 0;
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.PositiveChangeValue;
        public double AdditionAngle
        {
            get => additionAngle; set
            {
                additionAngle = value;
                OnPropertyChanged("AdditionAngle");
            }
        }
        public override bool Union { get; set; } = true;
    }
}
