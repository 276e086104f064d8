/*
 * A restriction with no data of its own that sets only its display name and Mode KeepAngle,
 * leaving Union as inherited.
 */
namespace DalmeTo
{
    public class MustDontWithRotateRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止随动";
        public override string TypeNameShow { get => TypeName; }
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.KeepAngle;
    }
}
