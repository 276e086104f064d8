/*
 * Names a SafeList of DValueCollection rows without adding members.
 */
using static BradeZo.Model.Global;

namespace BradeZo.Modules.Database;

public class DValueList : SafeList<DValueCollection>
{
}
