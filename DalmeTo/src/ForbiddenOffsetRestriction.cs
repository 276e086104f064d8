/*
 * A restriction with no data of its own that supplies only its display name and the defaults Mode
 * ChangeValue and Union true.
 */
namespace DalmeTo
{
    public class ForbiddenOffsetRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止漂移";
        public override string TypeNameShow { get => TypeName; }
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.ChangeValue;
        public override bool Union { get; set; } = true;
    }
}
