/*
 * Deep-copies attach toys from one drawing's collection into another's. The target list is
 * emptied, then each toy is cloned and given the target drawing as parent. A binding that pointed
 * at an item or a drawing is repointed at the target's model or at the target itself.
 */
namespace BradeZo.Viewer.View
{
    using static BradeZo.Model.Navigation.RouteHelper;
    using BradeZo.Viewer.View.Toys;
    using System.Windows;

    public static class SDrawingHelper
    {
        public static void CopyTo(this SmartArray<IAttachToy> toys, SmartArray<IAttachToy> other, ISDrawing otherParent)
        {
            other.Clear();
            toys.Foreach(toy =>
            {
                var clone = toy.Clone();
                clone.Parent = otherParent;

                // Bindings to any other kind of object stay as Clone left them.
                if (toy.BindingInfo.Object is BradeZo.Items.IItem)
                    clone.BindingInfo.Object = otherParent.Model;
                else if (toy.BindingInfo.Object is ISDrawing)
                    clone.BindingInfo.Object = otherParent;

				other.Add(clone);
            });
        }

        public static void CopyTo(this AttachToyCollection toys, AttachToyCollection other, ISDrawing otherParent)
        {
            toys.AttachToys.CopyTo(other.AttachToys, otherParent);
        }
    }
}
