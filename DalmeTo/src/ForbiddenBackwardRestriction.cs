/*
 * A restriction with no data of its own that supplies only its display name and the defaults Mode
 * SetRevert and Union true.
 */
namespace DalmeTo
{
    public class ForbiddenBackwardRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止反向行驶";
        public override string TypeNameShow { get => TypeName; }
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.SetRevert;
        public override bool Union { get; set; } = true;
    }
}
