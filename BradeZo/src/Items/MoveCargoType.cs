/*
 * Runs a two-step move driven by canvas selection. A caller sets Start together with either a
 * source owner or a source area. The next single-item selection then names the target. An owner
 * source is passed with a different target owner to API.MoveToOtherOwner. An area source moves
 * into the target's area that has the same Info. In either case, once exactly one item is
 * selected, the state is cleared and the quick-operate panel is hidden.
 */
using System.Linq;
using System.Windows;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using static BradeZo.Viewer.View.ItemSelecttion;

namespace BradeZo.Items
{
    public class MoveCargoType
    {
        public MoveCargoType()
        {
            Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;
        }

        private void ItemSelecttion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!Start)
                return;
            if (StartOwner == null && StartArea == null)
                return;
            // If both sources are set, StartOwner takes priority.
            if (StartOwner != null)
            {
                // Selections of zero or several items are ignored and leave the move pending.
                if (e.ItemSelecttion.Count == 1)
                {
                    ISDrawing id = e.ItemSelecttion[0] as ISDrawing;
                    if (id != null && id.Model is ICargoAreaOwner newParent)
                    {
                        //实际存储区域无需检查
                        if (newParent != StartOwner)
                        {
                            API.MoveToOtherOwner(StartOwner, newParent, "", "");
                        }
                    }
                    // This is reached even when the selected item is not an owner, so any single
                    // selection ends the move.
                    Clear();
                    Global.Canvas.HideQuickOperate(false);
                }
            }
            else if (StartArea != null)
            {
                if (e.ItemSelecttion.Count == 1)
                {
                    ISDrawing id = e.ItemSelecttion[0] as ISDrawing;
                    if (id != null && id.Model is ICargoAreaOwner newParent)
                    {
                        // The target area is the first one whose Info matches the source's; a null
                        // or identical result only shows a message.
                        ICargoArea area = newParent.CargoAreas.Where(x => x.Info == StartArea.Info).FirstOrDefault();
                        bool show = true;
                        if (area == StartArea)
                        {
                            MessageBox.Show("移动的区域与原区域相同，操作将不会不执行");
                            show = false;
                        }
                        if (area == null)
                        {
                            MessageBox.Show("目标容器不具备相同类型的货物区域，操作将不会执行");
                            show = false;
                        }
                        if (show)
                            API.MoveToOtherArea(StartArea, area);
                    }
                    Clear();
                    Global.Canvas.HideQuickOperate(false);
                }
            }
        }

        public bool Start { get; set; }
        public ICargoAreaOwner StartOwner { get; set; }
        public ICargoArea StartArea { get; set; }

        public void Clear()
        {
            Start = false;
            StartOwner = null;
            StartArea = null;
        }

    }
}
