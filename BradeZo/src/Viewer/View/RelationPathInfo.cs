/*
 * Records that path Self connects to path Other and by which relation type; the constructor sets
 * all three properties, which remain settable.
 */
using BradeZo.Model.Navigation;

namespace BradeZo.Viewer.View
{
    public class RelationPathInfo : IRelationPathInfo
    {
        public IPath Self { get; set; }

        public IPath Other { get; set; }

        public RelationTypeEnum ConnectType { get; set; }

        public RelationPathInfo(IPath self, IPath other, RelationTypeEnum type)
        {
            this.Self = self;
            this.Other = other;
            this.ConnectType = type;
        }

    }

}
