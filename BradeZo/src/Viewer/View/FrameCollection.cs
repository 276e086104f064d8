/*
 * Keeps an ordered list of Frame objects for a PictureView, with CurrentIndex naming the selected
 * or playing frame. Most reads and edits go through members that take lockFrames. Adding, removing
 * or moving a frame renumbers every frame's Index, so Index equals list position after those
 * calls. Clone and CopyTo build separate copies by cloning each frame. Serialize writes the frames
 * as a JSON array. Deserialize rebuilds them, appending to the current list and repairing image
 * paths that no longer exist.
 */
namespace BradeZo.Viewer.View
{
    using static BradeZo.Model.Global;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Runtime.CompilerServices;
    using Newtonsoft.Json.Linq;
    using System.IO;
    using BradeZo.Viewer.View.Controls;


    public class FrameCollection : INotifyPropertyChanged, ICopiable, ISerialize
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #region 属性
        SafeList<Frame> frames = new SafeList<Frame>();

        /// <summary>
        /// currentIndex starts at 0 and is not adjusted when frames are removed or cleared, so
        /// CurrentFrame checks it against the count.
        /// </summary>
        int currentIndex = 0;
        /// <summary>
        /// This lock is taken by Count, CurrentFrame, Clone, CopyTo, the add, remove, clear and
        /// move methods, ForEach and Serialize.
        /// </summary>
        readonly object lockFrames = new object();
        /// <summary>
        /// 帧的个数
        /// </summary>
        public int Count
        {
            get
            {
                // A null list reads as zero frames, which can only happen if the Frames setter was
                // given null.
                if (frames == null)
                    return 0;
                else
                {
                    lock (lockFrames)
                    {
                        return frames.Count;
                    }
                }
            }
        }

        /// <summary>
        /// 当前选中的帧
        /// </summary>
        public int CurrentIndex
        {
            get
            {
                return currentIndex;
            }
            set
            {
                // Out-of-range values are dropped silently, with no PropertyChanged. With no
                // frames, every assignment is rejected.
                if (value < 0 || value >= Frames.Count)
                    return;
                currentIndex = value;
                OnPropertyChanged("CurrentIndex");
            }
        }

        /// <summary>
        /// 当前播放的帧
        /// </summary>
        public Frame CurrentFrame
        {
            get
            {
                lock (lockFrames)
                {
                    // Returns null when the index points past the end, for example index 2 after a
                    // list of three shrinks to two.
                    if (currentIndex < frames.Count)
                        return Frames[currentIndex];
                    return null;
                }
            }
        }

        /// <summary>
        /// 克隆实例
        /// </summary>
        /// <returns></returns>
        public FrameCollection Clone()
        {
            FrameCollection f = new FrameCollection();
            // The source lock is held while each frame is cloned and added. FramesAdd on the new
            // collection takes that collection's own lock and renumbers Index.
            lock (lockFrames)
            {
                //先清空目标帧组
                f.FramesClear();
                //再写入
                foreach (var frame1 in frames)
                {
                    Frame frame = frame1.Clone();
                    f.FramesAdd(frame);
                }
            }
            return f;
        }

        public ICopiable IClone(object obj = null)
        {
            return Clone();
        }

        /// <summary>
        /// 复制到
        /// </summary>
        /// <param name="collection"></param>
        public void CopyTo(FrameCollection collection)
        {
            lock (lockFrames)
            {
                // The target is emptied and then filled with clones, so no Frame object is shared
                // between the two collections.
                collection.FramesClear();
                foreach (var frame1 in frames)
                {
                    Frame frame = frame1.Clone();
                    collection.FramesAdd(frame);
                }
            }
        }

        /// <summary>
        /// 帧s
        /// </summary>
        public SafeList<Frame> Frames
        {
            get
            {
                // This returns the live list, so callers that change it directly bypass both the
                // lock and the renumbering.
                return frames;
            }
            set
            {
                frames = value;
                OnPropertyChanged("Frames");
            }
        }
        #endregion


        #region 方法
        /// <summary>
        /// 添加新帧
        /// </summary>
        /// <param name="frame"></param>
        public void FramesAdd(Frame frame)
        {
            lock (lockFrames)
            {
                // A frame already in the list is not added twice, but the renumbering below still
                // runs.
                if (!frames.Contains(frame))
                    frames.Add(frame);
                //重新对齐
                for (int i = 0; i < frames.Count; i++)
                {
                    // After each add, Index is rewritten to list position. For example, adding D
                    // to [A,B,C] gives D an Index of 3.
                    frames[i].Index = i;
                }
            }
        }

        /// <summary>
        /// 删除帧
        /// </summary>
        /// <param name="frame"></param>
        public void FramesRemove(Frame frame)
        {
            lock (lockFrames)
            {
                // Removing a frame that is not in the list changes nothing except a renumbering.
                // Removing B from [A,B,C] leaves [A,C] with C.Index set to 1.
                if (frames.Contains(frame))
                    frames.Remove(frame);
                //重新对齐
                for (int i = 0; i < frames.Count; i++)
                {
                    frames[i].Index = i;
                }
            }
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void FramesClear()
        {
            lock (lockFrames)
            {
                // Clearing leaves currentIndex unchanged and raises no notification.
                frames.Clear();
            }
        }

        /// <summary>
        /// 遍历每个项目
        /// </summary>
        /// <param name="action"></param>
        public void ForEach(Action<Frame> action)
        {
            // The action runs while the lock is held, so another thread calling a locked member
            // waits until the loop ends.
            lock (lockFrames)
            {
                foreach (var frame in frames)
                {
                    action(frame);
                }
            }
        }

        /// <summary>
        /// 帧左移
        /// </summary>
        /// <param name="frame"></param>
        public void FrameMoveLeft(Frame frame)
        {
            lock (lockFrames)
            {
                if (frames.Count <= 1)
                    return;

                var idx = frames.IndexOf(frame);
                // The first frame, or a frame not in the list, has nothing to swap with.
                if (idx == 0 || idx == -1)
                    return;

                var cuF = frames[idx - 1];
                frames[idx - 1] = frame;
                // The frame swaps places with its left neighbour. Moving C left in [A,B,C] gives
                // [A,C,B], and after renumbering C.Index is 1 and B.Index is 2.
                frames[idx] = cuF;

                //重新对齐
                for (int i = 0; i < frames.Count; i++)
                {
                    frames[i].Index = i;
                }
            }
            // Assigning the list to itself raises PropertyChanged for Frames after the lock is
            // released, so bound views pick up the new order.
            Frames = Frames;
        }

        /// <summary>
        /// 帧右移
        /// </summary>
        /// <param name="frame"></param>
        public void FrameMoveRight(Frame frame)
        {
            lock (lockFrames)
            {
                if (frames.Count <= 1)
                    return;

                var idx = frames.IndexOf(frame);
                // The last frame, or a frame not in the list, stays where it is.
                if (idx == frames.Count - 1 || idx == -1)
                    return;

                var cuF = frames[idx + 1];
                frames[idx + 1] = frame;
                frames[idx] = cuF;

                //重新对齐
                for (int i = 0; i < frames.Count; i++)
                {
                    frames[i].Index = i;
                }
            }
            // As in FrameMoveLeft, the self-assignment announces the new order once the lock has
            // been released.
            Frames = Frames;
        }

        /// <summary>
        /// 序列化为Json字符串
        /// </summary>
        /// <returns></returns>
        public Newtonsoft.Json.Linq.JObject Serialize()
        {
            Newtonsoft.Json.Linq.JObject jobj = new Newtonsoft.Json.Linq.JObject();
            Newtonsoft.Json.Linq.JArray jarr = new Newtonsoft.Json.Linq.JArray();
            lock (lockFrames)
            {
                foreach (Frame item in Frames)
                {
                    Newtonsoft.Json.Linq.JObject _item = new Newtonsoft.Json.Linq.JObject();
                    _item.Add(new JProperty("Alpha", item.Alpha));
                    _item.Add(new JProperty("ImgSrc", item.ImgSrc));
                    _item.Add(new JProperty("Angle", item.Angle));
                    _item.Add(new JProperty("Height", item.Height));
                    _item.Add(new JProperty("Width", item.Width));
                    _item.Add(new JProperty("Index", item.Index));
                    // ImageOriginSize is written as text through CoreHelper.convertToString, and
                    // Deserialize never reads it back.
                    _item.Add(new JProperty("ImageOriginSize", CoreHelper.convertToString(item.ImageOriginSize)));
                    _item.Add(new JProperty("Times", item.Times));
                    jarr.Add(_item);
                }
            }
            jobj.Add(new JProperty("Frames", jarr));
            return jobj;
        }
        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="jobj"></param>
        public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
        {
            if (obj == null)
                return;
            // obj is expected to be a PictureView. An object of any other type gives frames whose
            // PictureView is null.
            PictureView pic = obj as PictureView;

            if (jobj[@"Frames"] != null)
            {
                JArray jarr = jobj[@"Frames"] as JArray;
                foreach (var f in jarr)
                {
                    Frame frame = new Frame(pic);
                    frame.Alpha = f["Alpha"].ToObject<double>();
                    var src = f["ImgSrc"].ToObject<string>();
                    // An existing path is used as is. Otherwise the part from "Resources" onward
                    // is rebased on the application directory, so C:\old\Resources\Imgs\a.png
                    // becomes <app dir>\Resources\Imgs\a.png. If neither file exists, ImgSrc stays
                    // empty and the frame shows NoPic.
                    if (System.IO.File.Exists(src))
                        frame.ImgSrc = src;
                    else
                    {
                        if (src.IndexOf(@"Resources") != -1)
                        {
                            string src1 = Associate.GetApplicationDirectory() + "\\" + src.Substring(src.IndexOf(@"Resources"));
                            if (System.IO.File.Exists(src1))
                                frame.ImgSrc = src1;
                        }
                    }
                    frame.Angle = f["Angle"].ToObject<double>();
                    frame.Height = f["Height"].ToObject<double>();
                    frame.Width = f["Width"].ToObject<double>();
                    frame.Index = f["Index"].ToObject<int>();
                    // Times is optional and keeps its default of 1 when missing. Alpha, ImgSrc,
                    // Angle, Height, Width and Index must all be present.
                    frame.Times = f["Times"]?.ToObject<int>() ?? frame.Times;
                    // Frames are appended to whatever the list already holds, without the lock,
                    // and Index keeps the value read from JSON rather than being renumbered.
                    Frames.Add(frame);
                }
            }
        }
        #endregion
    }
}
