/*
 * A restriction with no data of its own that supplies only its display name and the defaults Mode
 * ChangeValue and Union true.
 */
namespace DalmeTo
{
    public class AllowBackwardRestriction : Restriction
    {
        public static string TypeName { get; set; } = "允许反向行驶";
        public override string TypeNameShow { get => TypeName; }
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.ChangeValue;
        public override bool Union { get; set; } = true;
    }
}
