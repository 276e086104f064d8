/*
 * Tracks which drawings are currently selected in the viewer and keeps shared global state in step
 * with that selection. Add, AddRange, Remove, Set and Clear change the HashSet, set each affected
 * drawing's IsSelectted flag, and update Global.Instance.IsMultiSelect. They also refill
 * Global.Instance.SelecttedSpecialStationType from a lone selected AgvView or StationView, call
 * Invalidate, and then raise SelectionChanged. Readers such as Count, the indexer, the list
 * projections and the Contains methods take the same lock as the writers.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// Holds the selection as a set, so a drawing is selected at most once. Adding a drawing that
    /// is already selected toggles it off again.
    /// </summary>
    public class ItemSelecttion: INotifyPropertyChanged
    {
        /// <summary>
        /// Carries the selection object itself rather than a copy, so handlers read its contents as
        /// they are at the time they run.
        /// </summary>
        public class SelectionChangedEventArgs : EventArgs
        {
            public ItemSelecttion ItemSelecttion
            {
                get; set;
            }
            public SelectionChangedEventArgs(ItemSelecttion itemSelecttion)
            {
                this.ItemSelecttion = itemSelecttion;
            }
        }
        /// <summary>
        /// Handlers receive this selection as the sender and also inside the event args.
        /// </summary>
        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
        public event SelectionChangedEventHandler? SelectionChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the name of the calling member when no argument
        /// is given.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Holds the selected drawings. Membership and toggling depend on the drawings' own
        /// equality, and enumeration order is whatever order the HashSet yields.
        /// </summary>
        public HashSet<ISelectionDrawing> Selections
        {
            get;set;
        } = new HashSet<ISelectionDrawing>();

        /// <summary>
        /// Multi Thread Read Write Lock
        /// </summary>
        private readonly object lockSelections = new object();

        /// <summary>
        /// Counts under the lock, so a writer on another thread cannot change the set mid-count.
        /// </summary>
        public int Count
        {
            get
            {
                lock (lockSelections)
                {
                    return Selections.Count();
                }
            }
        }
        /// <summary>
        /// Returns the first drawing in the set's enumeration order, or null when nothing is
        /// selected. With several selected, which one comes first is not defined by insertion
        /// order.
        /// </summary>
        public ISelectionDrawing? Single
        {
            get
            {
                if (Selections.Count > 0) return Selections.First();
                else return null;
            }
        }
        /// <summary>
        /// Positional access into an unordered set. The index is only meaningful for the
        /// enumeration order at the moment of the call, and it walks the set up to idx each time.
        /// </summary>
        public ISelectionDrawing? this[int idx]
        {
            get
            {
                lock (lockSelections)
                {
                    // An index equal to or past Count gives null instead of an exception. For
                    // example, with 2 selected, idx 2 returns null.
                    if (idx >= Selections.Count) return null;
                    return Selections.ElementAt(idx);
                }
            }
        }
        /// <summary>
        /// Builds a new list on each call. Cast requires every selected item to be an ISDrawing and
        /// fails on any that is not.
        /// </summary>
        public List<ISDrawing> ToDrawingList
        {
            get
            {
                lock (lockSelections)
                {
                    List<ISDrawing> selections = Selections.Cast<ISDrawing>().ToList();
                    return selections;
                }
            }
        }
        /// <summary>
        /// Unlike ToDrawingList, OfType silently skips selected items that are not IPath, so the
        /// result can be shorter than Count.
        /// </summary>
        public List<IPath> ToPathsList
        {
            get
            {
                lock (lockSelections)
                {
                    List<IPath> selections = Selections.OfType<IPath>().ToList();
                    return selections;
                }
            }
        }

        /// <summary>
        /// Returns a fresh list of the selected view objects themselves, typed as object.
        /// </summary>
        public List<object> ToViewList
        {
            get
            {
                lock (lockSelections)
                {
                    List<object> selections = Selections.Cast<object>().ToList();
                    return selections;
                }
            }
        }

        /// <summary>
        /// Collects the Model behind each selected view. Items whose Model is null are left out, so
        /// the result can be shorter than Count.
        /// </summary>
        public List<object> ToModelList
        {
            get
            {
                lock (lockSelections)
                {
                    List<object> selections = new List<object>();
                    foreach (ISelectionDrawing item in Selections)
                    {

                        // Model is read through dynamic binding, so it is resolved at runtime
                        // against each item's actual type rather than through ISelectionDrawing.
                        if ((item as dynamic).Model != null)
                        {
                            selections.Add((item as dynamic).Model);
                        }
                    }
                    return selections;
                }
            }
        }

        /// <summary>
        /// Toggles a drawing: it is added if absent and removed if present. The global station-type
        /// highlight is then recomputed and SelectionChanged is raised.
        /// </summary>
        public void Add(ISelectionDrawing drawing)
        {
            // Null input returns before the lock, and no event is raised.
            if (drawing == null) return;

            // Only ISDrawing items go through the group and multi-select checks. Other
            // ISelectionDrawing types go straight to the toggle.
            if (drawing is ISDrawing sDrawing)
            {
                //채결 된 항목에 대해서는 선택불가함.
                if (sDrawing.IsInGroup) return;
                // A drawing that is not MultiSelectable can only be the first selection. Once
                // anything is selected, it is refused, even if it is already selected and would
                // otherwise be toggled off.
                if (Selections.Count > 0)
                {
                    if (!sDrawing.MultiSelectable) return;
                }
            }
            lock (lockSelections)
            {
                // Toggle step. Clicking a selected drawing again deselects it and clears its
                // IsSelectted flag.
                if (!Selections.Contains(drawing))
                {
                    Selections.Add(drawing);
                    drawing.IsSelectted = true;
                }
                else
                {
                    Selections.Remove(drawing);
                    drawing.IsSelectted = false;
                }
                // Add only ever raises IsMultiSelect. Dropping back to one item here leaves the
                // flag as it was, and it is lowered in Remove, Clear and Set.
                if (Selections.Count > 1) Global.Instance.IsMultiSelect = true;
                // The special station types are only kept when exactly one drawing is selected.
                // For example, selecting one AgvView whose model lists two supported types fills
                // the global list with those two. Adding a second drawing makes Count 2, and the
                // else branch clears the list.
                if (Selections.Count == 1)
                {
                    if (Selections.FirstOrDefault() is AgvView stationViewer1)
                    {
                        IAgv stationModel = stationViewer1.Model as IAgv;
                        // A null SupportStationTypes makes the comparison false, so the global
                        // list is cleared just as for an empty list.
                        if (stationModel.SupportStationTypes?.Count > 0)
                        {
                            //Special Station Type Selcet : Style Changed
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.SelecttedSpecialStationType.AddRange(stationModel.SupportStationTypes.Select(x => x).ToList());
                            Global.Instance.Invalidate();
                        }
                        else
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.Invalidate();
                        }
                    }
                    else if (Selections.FirstOrDefault() is StationView stationViewer)
                    {
                        // A lone StationView contributes its single StationType. A null
                        // StationType means no special type, and the list is cleared.
                        IStation stationView = stationViewer.Model as IStation;
                        if (stationView.StationType == null)
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.Invalidate();
                        }
                        else
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.SelecttedSpecialStationType.Add(stationView.StationType);
                            Global.Instance.Invalidate();
                        }
                    }
                    else
                    {
                        // A lone selection of any other kind shows no special station type.
                        Global.Instance.SelecttedSpecialStationType.Clear();
                        Global.Instance.Invalidate();
                    }
                }
                else
                {
                    // Reached with zero or two or more selected items. In every branch Invalidate
                    // follows, so the canvas redraws with the new highlight.
                    Global.Instance.SelecttedSpecialStationType.Clear();
                    Global.Instance.Invalidate();
                }
                // Raised while still holding the lock, so handlers on this thread can query the
                // selection safely.
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs(this));
            }
        }
        /// <summary>
        /// Adds several drawings without toggling. Drawings that are already selected stay
        /// selected, and SelectionChanged fires once for the whole batch.
        /// </summary>
        public void AddRange(IList<ISDrawing> drawings)
        {
            if (drawings == null || drawings.Count == 0) return;

            lock (lockSelections)
            {
                foreach (ISDrawing drawing in drawings)
                {
                    // Stricter than Add: grouped, locked and non-multi-selectable drawings are all
                    // skipped, even when the selection starts empty. For example, given three
                    // drawings where one is locked, only two are added.
                    if (drawing.IsInGroup || drawing.GetIsLock() || !drawing.MultiSelectable) continue;

                    if (!Selections.Contains(drawing))
                    {
                        Selections.Add(drawing);
                        drawing.IsSelectted = true;
                    }
                }
                // As in Add, this only raises IsMultiSelect. It is not lowered when the batch
                // leaves one or zero items.
                if (Selections.Count > 1) Global.Instance.IsMultiSelect = true;
                // Same single-selection rule as in Add: one AgvView or StationView sets the
                // special station types, and any other count clears them.
                if (Selections.Count == 1)
                {
                    if (Selections.FirstOrDefault() is AgvView stationViewer1)
                    {
                        IAgv stationModel = stationViewer1.Model as IAgv;
                        if (stationModel.SupportStationTypes?.Count > 0)
                        {
                            //Special Station Type Selcet : Style Changed
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.SelecttedSpecialStationType.AddRange(stationModel.SupportStationTypes.Select(x => x).ToList());
                            Global.Instance.Invalidate();
                        }
                        else
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.Invalidate();
                        }
                    }
                    else if (Selections.FirstOrDefault() is StationView stationViewer)
                    {
                        IStation stationView = stationViewer.Model as IStation;
                        if (stationView.StationType == null)
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.Invalidate();
                        }
                        else
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.SelecttedSpecialStationType.Add(stationView.StationType);
                            Global.Instance.Invalidate();
                        }
                    }
                    else
                    {
                        Global.Instance.SelecttedSpecialStationType.Clear();
                        Global.Instance.Invalidate();
                    }
                }
                else
                {
                    Global.Instance.SelecttedSpecialStationType.Clear();
                    Global.Instance.Invalidate();
                }
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Removes without toggling. IsSelectted is cleared even when the drawing was not in the
        /// set, and the event still fires.
        /// </summary>
        public void Remove(ISelectionDrawing? drawing)
        {
            if (drawing == null) return;

            lock (lockSelections)
            {
                if (Selections.Contains(drawing)) Selections.Remove(drawing);
                drawing.IsSelectted = false;

                // Dropping to one or zero items ends multi-select mode. This is the counterpart to
                // the raise in Add and AddRange.
                if (Selections.Count <= 1) Global.Instance.IsMultiSelect = false;
                // After removal, a single remaining AgvView or StationView again drives the
                // special station types. For example, removing one of two selected stations leaves
                // the other's StationType highlighted.
                if (Selections.Count == 1)
                {
                    if (Selections.FirstOrDefault() is AgvView stationViewer1)
                    {
                        IAgv stationModel = stationViewer1.Model as IAgv;
                        if (stationModel.SupportStationTypes?.Count > 0)
                        {
                            //Special Station Type Selcet : Style Changed
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.SelecttedSpecialStationType.AddRange(stationModel.SupportStationTypes.Select(x => x).ToList());
                            Global.Instance.Invalidate();
                        }
                        else
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.Invalidate();
                        }
                    }
                    else if (Selections.FirstOrDefault() is StationView stationViewer)
                    {
                        IStation stationView = stationViewer.Model as IStation;
                        if (stationView.StationType == null)
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.Invalidate();
                        }
                        else
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.SelecttedSpecialStationType.Add(stationView.StationType);
                            Global.Instance.Invalidate();
                        }
                    }
                    else
                    {
                        Global.Instance.SelecttedSpecialStationType.Clear();
                        Global.Instance.Invalidate();
                    }
                }
                else
                {
                    Global.Instance.SelecttedSpecialStationType.Clear();
                    Global.Instance.Invalidate();
                }
                // Fires on every call that gets past the null check, whether or not anything was
                // actually removed.
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Deselects everything. Each drawing's flag is reset before the set is emptied, so no
        /// drawing is left marked as selected.
        /// </summary>
        public void Clear()
        {
            lock (lockSelections)
            {
                foreach (ISelectionDrawing selection in Selections)
                {
                    selection.IsSelectted = false;
                }
                Selections.Clear();
                Global.Instance.IsMultiSelect = false;
                // Redraws the selection rectangle for the now-empty selection.
                Global.Canvas.DrawSelecttionRectangle();
                // Handlers run before the special station types are cleared, so during this event
                // the global list can still hold the previous single selection's types.
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs(this));
                // Invalidate is skipped when there was no station-type highlight to remove.
                if (Global.Instance.SelecttedSpecialStationType.Count > 0)
                {
                    Global.Instance.SelecttedSpecialStationType.Clear();
                    Global.Instance.Invalidate();
                }
            }
        }   

        /// <summary>
        /// Replaces the whole selection with one drawing. A C# lock is reentrant on the same
        /// thread, which lets this call Clear and Add while already holding lockSelections.
        /// </summary>
        public void Set(ISelectionDrawing drawing)
        {
            if (drawing == null) return;

            lock (lockSelections)
            {
                // Emptying first means Add's toggle always adds here, and its MultiSelectable
                // check does not apply because nothing is selected yet. A drawing that is in a
                // group is still refused, which leaves the selection empty.
                Clear();
                Add(drawing);
                // Forced off because at most one item remains after Clear and Add.
                Global.Instance.IsMultiSelect = false;
                Global.Canvas.DrawSelecttionRectangle();
                // This repeats the station-type update Add just made, so the result is the same. A
                // single call to Set can raise SelectionChanged up to three times: once from
                // Clear, once from Add, and once below.
                if (Selections.Count == 1)
                {
                    if (Selections.FirstOrDefault() is AgvView stationViewer1)
                    {
                        IAgv stationModel = stationViewer1.Model as IAgv;
                        if (stationModel.SupportStationTypes?.Count > 0)
                        {
                            //Special Station Type Selcet : Style Changed
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.SelecttedSpecialStationType.AddRange(stationModel.SupportStationTypes.Select(x => x).ToList());
                            Global.Instance.Invalidate();
                        }
                        else
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.Invalidate();
                        }
                    }
                    else if (Selections.FirstOrDefault() is StationView stationViewer)
                    {
                        IStation stationView = stationViewer.Model as IStation;
                        if (stationView.StationType == null)
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.Invalidate();
                        }
                        else
                        {
                            Global.Instance.SelecttedSpecialStationType.Clear();
                            Global.Instance.SelecttedSpecialStationType.Add(stationView.StationType);
                            Global.Instance.Invalidate();
                        }
                    }
                    else
                    {
                        Global.Instance.SelecttedSpecialStationType.Clear();
                        Global.Instance.Invalidate();
                    }
                }
                else
                {
                    Global.Instance.SelecttedSpecialStationType.Clear();
                    Global.Instance.Invalidate();
                }
                // Final notification after the rectangle redraw, so handlers see the finished
                // single selection.
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs(this));
            }
        }

        /// <summary>
        /// Matches the exact runtime type only. A subclass of the given type does not count.
        /// </summary>
        public bool ContainsType(Type type)
        {
            lock (lockSelections)
            {
                foreach (ISelectionDrawing item in Selections)
                {
                    if (item.GetType() == type) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the is test, so derived types and implemented interfaces also match, unlike
        /// ContainsType(Type).
        /// </summary>
        public bool ContainsType<T>()
        {
            lock (lockSelections)
            {
                foreach (ISelectionDrawing item in Selections)
                {
                    if (item is T) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes an ISDrawing, so selections of other ISelectionDrawing kinds can only be checked
        /// through ContainsType.
        /// </summary>
        public bool Contains(ISDrawing drawing)
        {
            lock (lockSelections)
            {
                return Selections.Contains(drawing);
            }
        }

        /// <summary>
        /// Visits selected drawings under the lock. The callback returns true to stop early and
        /// false to continue. It must not add or remove selections, because the set is being
        /// enumerated.
        /// </summary>
        public void Foreach(Func<ISelectionDrawing, bool> action)
        {
            lock (lockSelections)
            {
                foreach (ISelectionDrawing item in Selections)
                {
                    // Returning true here also ends the lock at once, so remaining items are never
                    // visited.
                    if (action(item))
                    {
                        break;
                    }
                }
            }
        }
    }
}
