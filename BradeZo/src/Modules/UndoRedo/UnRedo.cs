/*
 * Records edits to the current network as undoable changes, groups them into timed steps and
 * replays those steps backwards on Undo and forwards on Redo. Each item added or removed in the
 * network, and each batch of property changes, becomes one UnRedoInfo. Changes that arrive within
 * IntervalConst seconds of a step's start join that step. A background loop started by Init closes
 * a step once that time has passed, even when no further change arrives. Current and PrevAction
 * decide which step the next Undo or Redo applies. Recording a new change after navigating
 * discards the steps ahead, and Dispose stops both the recording and the loop.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using static BradeZo.Model.Global;

namespace BradeZo.Modules.UndoRedo
{
    public class UnRedo : IDisposable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Steps in order, oldest first. Current is one of them, and the history view reads its
        /// rows from this collection.
        /// </summary>
        public SafeListObserverable<IntervalInfo> IntervalInfos { get; set; } = new SafeListObserverable<IntervalInfo>();
        /// <summary>
        /// Seconds a step stays open, counted from its StartTime and not from its latest change.
        /// With 0.2, a change made 0.15 s after a step began joins it, while one made at 0.25 s
        /// starts a new step.
        /// </summary>
        public static double IntervalConst = 0.2;
        private static UnRedo instance = new UnRedo();
        private readonly object _lock = new object();
        /// <summary>
        /// Set by Dispose and checked by the polling loop after each delay, so the loop ends even
        /// if cancellation is missed.
        /// </summary>
        private bool breakFlag = false;
        private Task task = null;
        private CancellationTokenSource cancellationTokenSource = null;
        /// <summary>
        /// Once a new change pushes the count above this value, the oldest step is removed. Only
        /// one step is removed per change.
        /// </summary>
        private static int MaxRecordCount = 1024;
        public static UnRedo Instance { get => instance; }

        /// <summary>
        /// One recorded change. Object holds the drawing for Add and Remove, a MultiTranslateInfo
        /// for MultiTransform, and a list of (target, property, old value, new value) tuples for
        /// ModifyProperty.
        /// </summary>
        public class UnRedoInfo
        {
            public ActionType Action { get; set; } = ActionType.None;
            public object Object { get; set; }
        }

        public enum ActionType { None, Add, Remove, ModifyProperty, MultiTransform }

        /// <summary>
        /// Tells whether the last navigation was an Undo or a Redo. That choice decides which step
        /// the next navigation applies and how many steps a new change discards.
        /// </summary>
        public enum PrevActionEnum { Undo, Redo, Normal }

        public PrevActionEnum PrevAction { get; set; } = PrevActionEnum.Normal;

        public class IntervalInfo
        {
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            /// <summary>
            /// Looks the action up in ActionTypeMapping. An action with no entry, such as None,
            /// gives (null, null).
            /// </summary>
            public (string, string) GetName(ActionType action)
            {
                var item = ActionTypeMapping.Where(x => x.Item1 == action).Select(x => (x.Name, x.Icon)).FirstOrDefault();
                return (item.Name, item.Icon);
            }
            /// <summary>
            /// Yields one (Name, Icon) pair per distinct action in this step, in the order each
            /// action first appears. For example, Add, Add, Remove gives the Add entry and then the
            /// Remove entry.
            /// </summary>
            public List<(string Name, string Icon)> GetActions()
            {
                return Infos.GroupBy(x => x.Action).Select(x => x.First()).Select(x => GetName(x.Action)).ToList();
            }

            /// <summary>
            /// Display name and icon for each action type. None has no entry.
            /// </summary>
            public static List<(ActionType ActionType, string Name, string Icon)> ActionTypeMapping = new List<(ActionType ActionType, string Name, string Icon)>() {
                (ActionType.Add,CoreHelper.Map("元素添加操作"),"\uE6D1"),
                (ActionType.Remove,CoreHelper.Map("元素删除操作"),"\uE648"),
                (ActionType.MultiTransform,CoreHelper.Map("元素移动变形操作"),"\uE696"),
                (ActionType.ModifyProperty,CoreHelper.Map("属性修改"),"\uE69B") };
            /// <summary>
            /// All changes recorded while this step was open, replayed in list order on redo and in
            /// reverse order on undo.
            /// </summary>
            public SafeList<UnRedoInfo> Infos { get; set; } = new SafeList<UnRedoInfo>();
        }


        /// <summary>
        /// The step that is still open for new changes. Null means the next change starts a new
        /// step. It is shared with the polling loop and is only read or changed under _lock.
        /// </summary>
        public IntervalInfo NewCreateIntervalInfo { get; set; }

        private IntervalInfo current;
        /// <summary>
        /// Raises PropertyChanged named "Current", which the history view uses to move its
        /// highlight.
        /// </summary>
        public IntervalInfo Current { get => current; set { current = value; this.OnPropertyChanged(); } }
        /// <summary>
        /// Step the last Undo reversed or the last Redo replayed.
        /// </summary>
        private IntervalInfo lastStep;
        /// <summary>
        /// Reverses one step and moves Current to the step before it. At index 0 Current stays, so
        /// another Undo replays step 0 again.
        /// </summary>
        public void Undo()
        {
            // Returns without any change when Current is not in the list.
            var currentIndex = IntervalInfos.IndexOf(Current);
            if (currentIndex == -1) return;


            if (Current != null)
            {
                SafeList<UnRedoInfo> tmpList = Current.Infos;
                // After a Redo, the step that Redo replayed is reversed. Example: a Redo of step 2
                // left Current at 3; step 2 is reversed and Current ends at 1.
                if (PrevAction == PrevActionEnum.Redo)
                {
                    currentIndex = IntervalInfos.IndexOf(lastStep);
                    tmpList = lastStep.Infos;
                }
                // Remembered so that a following Redo replays exactly this step.
                lastStep = IntervalInfos[currentIndex];


                // The collection handler is detached while changes are replayed, so the deletions
                // and re-additions made here are not recorded as new changes. It is attached again
                // after the loop.
                Global.Instance.CurrentNetwork.ItemsInner.CollectionChanged -= Items_CollectionChanged;

                // Changes are reversed newest first, so later changes that depend on earlier ones
                // are undone before them.
                foreach (var item in tmpList.Reverse())
                {
                    // Each change is replayed on its own. If one throws, the exception is dropped
                    // and the remaining changes are still reversed.
                    try
                    {
                        if (item.Action == ActionType.Add)
                        {
                            ISDrawing drawing = item.Object as ISDrawing;
                            // Undoing an addition deletes the drawing again.
                            drawing.Delete(false);


                        }
                        else if (item.Action == ActionType.Remove)
                        {
                            ISDrawing drawing = item.Object as ISDrawing;
                            // The drawing comes back only if no item with its model ID is already
                            // in the network, so undoing the same removal twice does not add it
                            // twice.
                            if (!Global.Instance.CurrentNetwork.Items.Where(x => x.ID == drawing.Model.ID).Any())
                            {
                                drawing.DeleteFlag = false;
                                Global.Instance.AddItems(drawing.Model, drawing.Layer, drawing.Model.Network);
                                drawing.Model.Init();
                                drawing.CalcBound();
                                drawing.SafeInvalidate();
                            }
                        }
                        else if (item.Action == ActionType.MultiTransform)
                        {
                            if (item.Object is SCanvas.MultiTranslateInfo multiTranslateInfo)
                            {
                                // Origins holds the state before the transform. A path gets its
                                // geometry back; any other drawing gets its start point, rotation
                                // and size back.
                                foreach (var subItem in multiTranslateInfo.Origins)
                                {
                                    ISDrawing drawing = subItem.Drawing;
                                    if (drawing is IPath)
                                    {
                                        drawing.SetKeyInfo(subItem.GeometrySource);
                                    }
                                    else
                                    {
                                        drawing.Move(subItem.StartPoint, true);
                                        drawing.Radian = subItem.Radian;
                                        drawing.Size = subItem.Size;
                                    }

                                    drawing.SafeInvalidate();
                                }

                            }
                        }
                        else if (item.Action == ActionType.ModifyProperty)
                        {
                            // Each tuple is (target, property, old value, new value). Undo writes
                            // the old value back. Only drawings and the Global object are handled,
                            // and any other target is skipped.
                            if (item.Object is List<(object, System.Reflection.PropertyInfo, object, object)> modifyProperty)
                            {
                                foreach (var subItem in modifyProperty)
                                {
                                    var obj = subItem.Item1;
                                    if (obj is ISDrawing)
                                    {
                                        ISDrawing drawing = obj as ISDrawing;
                                        subItem.Item2.SetValue(drawing, subItem.Item3);
                                        drawing.CalcBound();
                                        drawing.SafeInvalidate();
                                    }
                                    else if (obj is Global)
                                    {
                                        Global global = obj as Global;
                                        subItem.Item2.SetValue(global, subItem.Item3);
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }

                Global.Instance.CurrentNetwork.ItemsInner.CollectionChanged += Items_CollectionChanged;
            }

            // Example with no Redo before this call: Current at 3 reverses step 3 and leaves
            // Current at 2. At index 0 the index stays at 0.
            if (currentIndex > 0)
            {
                currentIndex--;
            }
            Current = IntervalInfos[currentIndex];
            PrevAction = PrevActionEnum.Undo;
        }
        /// <summary>
        /// Replays one step and moves Current to the step after it. At the last step Current stays,
        /// so another Redo replays it again.
        /// </summary>
        public void Redo()
        {
            // Returns without any change when Current is not in the list. This mirrors Undo:
            // changes replay oldest first and Current moves forward by one.
            var currentIndex = IntervalInfos.IndexOf(Current);
            if (currentIndex == -1) return;




            if (Current != null)
            {

                SafeList<UnRedoInfo> tmpList = Current.Infos;
                // After an Undo, the step that Undo reversed is replayed. Example: an Undo of step
                // 2 left Current at 1; step 2 is replayed and Current ends at 3.
                if (PrevAction == PrevActionEnum.Undo)
                {
                    currentIndex = IntervalInfos.IndexOf(lastStep);
                    tmpList = lastStep.Infos;
                }
                // Remembered so that a following Undo reverses exactly this step.
                lastStep = IntervalInfos[currentIndex];

                // Detached for the same reason as in Undo: replayed changes must not be recorded
                // again.
                Global.Instance.CurrentNetwork.ItemsInner.CollectionChanged -= Items_CollectionChanged;

                foreach (var item in tmpList)
                {
                    try
                    {
                        if (item.Action == ActionType.Add)
                        {
                            ISDrawing drawing = item.Object as ISDrawing;
                            // Redoing an addition re-adds the drawing only when no item with its
                            // model ID is already present.
                            if (!Global.Instance.CurrentNetwork.Items.Where(x => x.ID == drawing.Model.ID).Any())
                            {
                                drawing.DeleteFlag = false;
                                Global.Instance.AddItems(drawing.Model, drawing.Layer, drawing.Model.Network);
                                drawing.Model.Init();
                                drawing.CalcBound();
                                drawing.SafeInvalidate();
                            }
                        }
                        else if (item.Action == ActionType.Remove)
                        {
                            ISDrawing drawing = item.Object as ISDrawing;
                            drawing.Delete(false);
                        }
                        else if (item.Action == ActionType.MultiTransform)
                        {
                            if (item.Object is SCanvas.MultiTranslateInfo multiTranslateInfo)
                            {
                                // Currents holds the state after the transform, so the drawings
                                // return to where the change left them.
                                foreach (var subItem in multiTranslateInfo.Currents)
                                {
                                    ISDrawing drawing = subItem.Drawing;
                                    if (drawing is IPath)
                                    {
                                        drawing.SetKeyInfo(subItem.GeometrySource);
                                    }
                                    else
                                    {
                                        drawing.Move(subItem.StartPoint, true);
                                        drawing.Radian = subItem.Radian;
                                        drawing.Size = subItem.Size;
                                    }
                                    drawing.SafeInvalidate();
                                }

                            }
                        }
                        else if (item.Action == ActionType.ModifyProperty)
                        {
                            // Redo writes the new value, the fourth tuple item, into each
                            // property.
                            if (item.Object is List<(object, System.Reflection.PropertyInfo, object, object)> modifyProperty)
                            {
                                foreach (var subItem in modifyProperty)
                                {
                                    var obj = subItem.Item1;
                                    if (obj is ISDrawing)
                                    {
                                        ISDrawing drawing = obj as ISDrawing;
                                        subItem.Item2.SetValue(drawing, subItem.Item4);
                                        drawing.CalcBound();
                                        drawing.SafeInvalidate();
                                    }
                                    else if (obj is Global)
                                    {
                                        Global global = obj as Global;
                                        subItem.Item2.SetValue(global, subItem.Item4);
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }


                Global.Instance.CurrentNetwork.ItemsInner.CollectionChanged += Items_CollectionChanged;
            }


            // Example with no Undo before this call: with 5 steps and Current at 2, step 2 is
            // replayed and Current becomes 3. At the last index Current stays.
            if (currentIndex + 1 < IntervalInfos.Count)
            {
                currentIndex++;
            }
            Current = IntervalInfos[currentIndex];
            PrevAction = PrevActionEnum.Redo;
        }

        /// <summary>
        /// Adds one change to the open step, or opens a new step first when none is open. It holds
        /// the same lock as the polling loop, so a step cannot be closed halfway through an add.
        /// </summary>
        public void IntervalInfosAdd(UnRedoInfo info)
        {
            lock (_lock)
            {

                if (NewCreateIntervalInfo == null)
                {
                    // The new step's StartTime begins the IntervalConst window for every change
                    // that joins it.
                    NewCreateIntervalInfo = new IntervalInfo() { StartTime = DateTime.Now };
                    if (Current != null)
                    {
                        var currentIndex = IntervalInfos.IndexOf(Current);
                        var removeItems = new List<IntervalInfo>();
                        // After Undo, the steps after Current are removed, and Current too when
                        // Undo reversed it as the first step. Example: with 5 steps and Current at
                        // 2, steps 3 and 4 go. PrevAction is reset here, so the Redo branch below
                        // cannot also run.
                        if (PrevAction == PrevActionEnum.Undo)
                        {
                            for (int i = Current == lastStep ? currentIndex : currentIndex + 1; i < IntervalInfos.Count; i++)
                            {
                                removeItems.Add(IntervalInfos[i]);
                            }
                            PrevAction = PrevActionEnum.Normal;
                        }

                        // After Redo, Current itself goes too, unless Redo replayed it as the last
                        // step. Example: with 5 steps and Current at 2, steps 2, 3 and 4 go.
                        if (PrevAction == PrevActionEnum.Redo)
                        {
                            for (int i = Current == lastStep ? currentIndex + 1 : currentIndex; i < IntervalInfos.Count; i++)
                            {
                                removeItems.Add(IntervalInfos[i]);
                            }
                            PrevAction = PrevActionEnum.Normal;
                        }
                        // The steps are collected first and removed afterwards, so the indices
                        // used in the loops stay valid. Each removal raises a collection event,
                        // and the history view drops the matching row.
                        foreach (var item in removeItems)
                            IntervalInfos.Remove(item);
                    }
                    else
                    {
                        // With no Current there is no step to navigate from, so only the
                        // navigation state is reset.
                        PrevAction = PrevActionEnum.Normal;
                    }
                    // The new step becomes Current and is added at the end of the list.
                    Current = NewCreateIntervalInfo;
                    IntervalInfos.Add(NewCreateIntervalInfo);
                }
                NewCreateIntervalInfo.Infos.Add(info);
                // Example: adding the 1025th step removes step 0, so the list holds 1024 steps
                // again.
                if (IntervalInfos?.Count > MaxRecordCount)
                    IntervalInfos.RemoveAt(0);


                // The time is also checked here, so a change that arrives after the window has
                // passed still joins the open step and then closes it. For example, a change at
                // 0.3 s goes into the step that began at 0, and the step then closes.
                DateTime date = DateTime.Now;
                TimeSpan calSpans = date.Subtract(NewCreateIntervalInfo.StartTime).Duration();
                if (calSpans.TotalSeconds >= IntervalConst)
                {
                    NewCreateIntervalInfo.EndTime = DateTime.Now;
                    NewCreateIntervalInfo = null;
                }
            }
        }
        /// <summary>
        /// Subscribes to item changes of the current network when there is one, then restarts the
        /// polling loop, cancelling any loop started earlier. Changes are only recorded after this
        /// call.
        /// </summary>
        public void Init()
        {
            if (Global.Instance.CurrentNetwork != null)
                Global.Instance.CurrentNetwork.ItemsInner.CollectionChanged += Items_CollectionChanged;
            breakFlag = false;
            if (task != null)
                cancellationTokenSource.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            // Polls every 50 ms, so a step with no further changes closes roughly 0.2 to 0.25 s
            // after it started. The loop ends when breakFlag is set or its token is cancelled.
            task = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    lock (_lock)
                    {
                        if (NewCreateIntervalInfo != null)
                        {
                            DateTime date = DateTime.Now;
                            TimeSpan calSpans = date.Subtract(NewCreateIntervalInfo.StartTime).Duration();
                            if (calSpans.TotalSeconds >= IntervalConst)
                            {
                                NewCreateIntervalInfo.EndTime = DateTime.Now;
                                NewCreateIntervalInfo = null;
                            }
                        }
                    }
                    await Task.Delay(50);
                    if (breakFlag)
                    {
                        break;
                    }
                }
            }, cancellationTokenSource.Token).ContinueWith(task =>
            {

            }, TaskContinuationOptions.NotOnCanceled);
        }
        /// <summary>
        /// Records a batch of property changes as a single ModifyProperty change, so one Undo
        /// restores all of them together. One log line is written per tuple. A logging failure is
        /// ignored, so the change is still recorded.
        /// </summary>
        public void PropertyChangedAction(List<(object, System.Reflection.PropertyInfo, object, object)> changes)
        {
            var info = new UnRedoInfo() { Action = UnRedo.ActionType.ModifyProperty, Object = changes };
            try
            {
                foreach (var change in changes)
                {
                    var item = IntervalInfo.ActionTypeMapping.Where(x => x.ActionType == info.Action).Select(x => (x.Name, x.Icon)).FirstOrDefault();

                    var log = $"操作记录 : {item.Name} 属性名 {change.Item2?.Name}\t 修改前 {change.Item3?.ToString()}\t 修改后 {change.Item4?.ToString()}\t 对象 {change.Item1?.ToString()}";
                    SLogHelper.SLogCreate(log, SLogTypeEnum.Info, BradeZo.Model.SLogSourceEnum.UI);
                }
            }
            catch { }
            UnRedo.Instance.IntervalInfosAdd(info);
        }
        /// <summary>
        /// Turns item additions and removals in the network into Add and Remove changes. Nothing is
        /// recorded while a project is loading, and items whose view has IsDrawing set are skipped.
        /// Each view becomes its own change, but changes made close together fall into the same
        /// step.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!Global.Instance.LoadingProject)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    if (e.NewItems?.Count > 0)
                    {
                        var addedViews = e.NewItems.Cast<BradeZo.Items.Item>().Select(x => x.View).ToList();
                        foreach (ISDrawing item in addedViews)
                        {
                            if (!item.IsDrawing)
                            {
                                UnRedoInfo info = new UnRedoInfo() { Action = ActionType.Add, Object = item };


                                try
                                {
                                    var type = IntervalInfo.ActionTypeMapping.Where(x => x.ActionType == info.Action).Select(x => (x.Name, x.Icon)).FirstOrDefault();
                                    var log = $"操作记录 : {type.Name} {item.ToString()}";
                                    SLogHelper.SLogCreate(log, SLogTypeEnum.Info, BradeZo.Model.SLogSourceEnum.UI);
                                }
                                catch { }
                                IntervalInfosAdd(info);
                            }
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    if (e.OldItems?.Count > 0)
                    {
                        var removedViews = e.OldItems.Cast<BradeZo.Items.Item>().Select(x => x.View).ToList();
                        foreach (ISDrawing item in removedViews)
                        {
                            if (!item.IsDrawing)
                            {
                                UnRedoInfo info = new UnRedoInfo() { Action = ActionType.Remove, Object = item };
                                try
                                {
                                    var type = IntervalInfo.ActionTypeMapping.Where(x => x.ActionType == info.Action).Select(x => (x.Name, x.Icon)).FirstOrDefault();
                                    var log = $"操作记录 : {type.Name} {item.ToString()}";
                                    SLogHelper.SLogCreate(log, SLogTypeEnum.Info, BradeZo.Model.SLogSourceEnum.UI);
                                }
                                catch { }
                                IntervalInfosAdd(info);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears all steps, detaches from the current network and stops the polling loop through
        /// both the flag and the token.
        /// </summary>
        public void Dispose()
        {
            IntervalInfos.Clear();
            if (Global.Instance.CurrentNetwork != null) Global.Instance.CurrentNetwork.ItemsInner.CollectionChanged -= Items_CollectionChanged;
            breakFlag = true;
            cancellationTokenSource?.Cancel();
        }
    }
}
