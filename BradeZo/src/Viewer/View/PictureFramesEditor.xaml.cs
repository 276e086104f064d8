/*
 * Holds one PictureFrame tile per frame in the panel sp and keeps their order and single selection
 * in step with a PictureSelecttor. RefreshFrames rebuilds the tiles from a PictureView, and the
 * add, remove and move methods each change one tile. A tile's mouse press calls SelecttedChanged,
 * which deselects all tiles, selects that one and tells the selector which frame is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// PictureFramesEditor.xaml 的交互逻辑
    /// </summary>
    public partial class PictureFramesEditor : UserControl
    {
        PictureSelecttor form = null;

        public PictureFramesEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exposes the panel's children directly; each entry is expected to be a PictureFrame.
        /// </summary>
        public UIElementCollection Models { get { return sp.Children; } }

        public PictureSelecttor Form
        {
            get { return form; }
            set { form = value; }
        }

        public void RefreshFrames(Controls.PictureView pic)
        {
            Models.Clear();
            // Tiles are created in the order of pic.Frames, after the old tiles are cleared.
            pic.Frames.ForEach((frame) => {
                Models.Add(new PictureFrame(this, frame));
            });
        }

        public void AddFrame(Frame frame)
        {
            Models.Add(new PictureFrame(this, frame));
        }

        public void RemoveFrame(Frame frame)
        {
            PictureFrame del = null;
            // The loop does not stop at a match, so with duplicate entries the last tile holding
            // the frame is the one removed.
            foreach (var item in Models)
            {
                var model = item as PictureFrame;
                if (model.Frame == frame)
                {
                    del = model;
                }
            }
            if (del != null) Models.Remove(del);
        }

        /// <summary>
        /// Changes only the order of the tiles in Models; the Frame objects and their Index values
        /// are not touched here.
        /// </summary>
        public void FrameMoveLeft(Frame frame)
        {
            if (Models.Count <= 1) return;
            var index = -1;
            for (int i = 0; i < Models.Count; i++)
            {
                var model = Models[i] as PictureFrame;
                if (model.Frame == frame)
                {
                    index = i;
                    break;
                }
            }
            if (index == 0 || index == -1) return;
            var prev = Models[index - 1];
            var current = Models[index];
            // Both removals use index - 1 because the first one shifts current down; for [A,B,C]
            // moving B, the list goes [C], then [B,C], then [B,A,C].
            Models.RemoveAt(index - 1);
            Models.RemoveAt(index - 1);
            Models.Insert(index - 1, current);
            Models.Insert(index, prev);
        }

        public void FrameMoveRight(Frame frame)
        {
            if(Models.Count <= 1) return;
            var index = -1;
            for (int i = 0; i < Models.Count; i++)
            {
                var model = Models[i] as PictureFrame;
                if (model.Frame == frame)
                {
                    index = i;
                    break;
                }
            }
            // A frame that is already last, or that is not found, is left where it is.
            if (index == Models.Count - 1 || index == -1) return;
            var next = Models[index + 1];
            var current = Models[index];
            // The same position is used twice: for [A,B,C] moving B, the list becomes [A], then
            // [A,B], then inserting C at 1 gives [A,C,B].
            Models.RemoveAt(index);
            Models.RemoveAt(index);
            Models.Insert(index, current);
            Models.Insert(index, next);
        }

        public void SelecttedChanged(PictureFrame frameItem)
        {
            // All tiles are cleared first, so at most one stays selected, even if the clicked tile
            // was already selected.
            foreach (var item in Models)
            {
                var model = item as PictureFrame;
                model.IsSelectted = false;
            }
            frameItem.IsSelectted = true;

            // form must be set before any tile is clicked, since the chosen frame is passed on to
            // it.
            form.SelecttedChanged(frameItem.Frame);
        }
    }
}
