/*
 * A restriction with two numeric settings, RouteDirection and RouteDirectionRatio, both starting
 * at 0, plus Mode ChangeValue and Union true. Each setter stores its value before raising a change
 * notification carrying the property's own name, so a listener reading the property gets the new
 * value.
 */
namespace DalmeTo
{
    public class RouteDirectionRestriction : Restriction
    {
        public static string TypeName { get; set; } = "尽可能从一端到另一端";
        public override string TypeNameShow { get => TypeName; }
        private double routeDirection = 0;
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.ChangeValue;
        public double RouteDirection
        {
            get => routeDirection; set
            {
                routeDirection = value;
                OnPropertyChanged("RouteDirection");
            }
        }
        private double routeDirectionRatio = 0;
        public double RouteDirectionRatio
        {
            get => routeDirectionRatio; set
            {
                routeDirectionRatio = value;
                OnPropertyChanged("RouteDirectionRatio");
            }
        }
        public override bool Union { get; set; } = true;
    }
}
