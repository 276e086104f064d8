/*
 * A restriction with no data of its own that supplies only its display name and the defaults Mode
 * StrongCut and Union true.
 */
namespace DalmeTo
{
    public class ForbiddenRotateRestriction : Restriction
    {
        public static string TypeName { get; set; } = "禁止转向";
        public override string TypeNameShow { get => TypeName; }
        public override RestrictionModeType Mode { get; set; } = RestrictionModeType.StrongCut;
        public override bool Union { get; set; } = true;
    }
}
