/*
 * Provides extension wrappers that add or remove a placement on an owner, and make the call a
 * no-op when the owner or the placement is null. Also defines an empty event-argument type for
 * placement changes.
 */
using BradeZo.Items;
using BradeZo.Viewer.View;
using System;
using System.Windows;

namespace BradeZo.Model.Interface
{
    public class PlacementChangedEventArgs : EventArgs
    {
        public PlacementChangedEventArgs()
        {

        }
    }

    public static class PlacementHelper
    {
        public static void AddPlacement(this IPlacementOwner owner,IPlacement placement)
        {
            if (owner == null || placement == null)
                return;
            owner.AddPlacement(placement);
        }
        public static void RemovePlacement(this IPlacementOwner owner, IPlacement placement)
        {
            if (owner == null || placement == null)
                return;
            owner.RemovePlacement(placement);
        }
    }
}
