/*
 * Runs a background polling loop that searches map objects whenever the search text changes and
 * then shows the matches in a popup list, and builds the short property labels an item's view
 * draws on the map. Each pass of the loop first refreshes every AGV's lock areas and cached route
 * bounds, then gathers case-insensitive name matches from stations, paths, control areas, texts
 * and pictures, or from a cargo query when cargo focus mode is on. The sorted results are handed
 * to the UI thread, which sets the list source and opens the popup. SearchTextPrev records the
 * last searched text so the same text is not searched twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Property;
using BradeZo.View.Widgets;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {
        /// <summary>
        /// Never returns: it checks the search state every 200 ms, so it is meant to be started
        /// once and left running as a background task.
        /// </summary>
        public async Task ForSearch()
        {
            while (true)
            {
                // Searches only when there is text and it differs from the last searched text;
                // clearing the box leaves the old results in place.
                if (!string.IsNullOrEmpty(SearchText) && SearchTextPrev != SearchText)
                {
                    // Debounce by elapsed time since SearchTextRecordTime: if the text was
                    // recorded at t, a check at t+250 ms does nothing and a check at t+400 ms
                    // searches. Duration() makes the test work whichever side of now the recorded
                    // time is.
                    if ((SearchTextRecordTime.Subtract(DateTime.Now)).Duration().TotalMilliseconds>300)
                    {
                        var searchs = new List<SearchItem>();
                        if (!Global.Instance.CargoFocusMode)
                        {
                            // The AGV route work runs only on passes that actually search, not on
                            // every poll. The flag is cleared before CalcLockAreas, so the lock
                            // areas are recalculated once per time the flag is set.
                            Global.Instance.Agvs.Foreach(agv =>
                             {
                                 var cc = agv.View as AgvView;
                                 if (agv.NeedCalcLockAreas)
                                 {
                                     agv.NeedCalcLockAreas = false;
                                     agv.CalcLockAreas(true);
                                 }
                                 // With no route line or an empty cached route, the dirty
                                 // rectangle is reset to an empty rect at the origin.
                                 if (cc.CacheRouteLine != null && agv?.CacheRoute?.Empty == false)
                                 {
                                     var tt = cc.CacheRouteLine?.GetRouteBound(agv?.CacheRoute,
                                         agv?.CacheRoute?.Routes?.ToListUL());
                                     if (tt != null)
                                         cc.CacheRouteDirty = tt.Value;
                                     else
                                         cc.CacheRouteDirty = new Rect(0, 0, 0, 0);
                                 }
                                 else
                                 {
                                     cc.CacheRouteDirty = new Rect(0, 0, 0, 0);
                                 }
                             });
                            foreach (var station in Global.Instance.Stations)
                            {
                                // Stations are matched on the string form of their mark point
                                // value, not on a name, and that same string is shown in the list.
                                if ((station.MarkPoint.GetValue().ToString().ToUpper().Contains(SearchText.ToUpper())))
                                    searchs.Add(new SearchItem() { Name = station.MarkPoint.GetValue().ToString(), Object = station });
                            }

                            foreach (var path in Global.Instance.Paths)
                            {
                                if (path.Name
                                    .ToUpper().Contains(SearchText.ToUpper()))
                                    searchs.Add(new SearchItem() { Name = path.Name, Object = path });
                            }

                            foreach (var controlArea in Global.Instance.ControlAreas)
                            {
                                if (
                                    controlArea.Name.ToUpper().Contains(SearchText.ToUpper()))
                                    searchs.Add(new SearchItem() { Name = controlArea.Name, Object = controlArea });
                            }

                            foreach (var text in Global.Instance.Texts)
                            {
                                if (text.Name.ToUpper().Contains(SearchText.ToUpper()))
                                    searchs.Add(new SearchItem() { Name = text.Name, Object = text });
                            }

                            foreach (var picture in Global.Instance.Pictures)
                            {
                                if (picture.Name.ToUpper().Contains(SearchText.ToUpper()))
                                    searchs.Add(new SearchItem() { Name = picture.Name, Object = picture });
                            }
                        }
                        else
                        {
                            // In cargo focus mode the matching is left to the API call, so only
                            // cargo results appear and map objects are not searched.
                            var vagueSearchCargos =
                                 API.VagueSearchCargoInfos((SearchText));
                            foreach (var cargo in vagueSearchCargos)
                            {
                                searchs.Add(new SearchItem() { Name = cargo.Name, Object = cargo });
                            }
                        }
                        // Shorter names come first, then alphabetical order: "A10", "B", "A2"
                        // becomes "B", "A2", "A10". Items with a null name sort ahead of the rest.
                        searchs = searchs.OrderBy(x => x.Name?.Length).ThenBy(x => x.Name).ToList();
                        try
                        {
                            // Each pass builds a new list that the UI thread uses as its item
                            // source. Exceptions from the invoke or the popup are swallowed so the
                            // polling loop keeps running.
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                SearchList.ItemsSource = searchs;
                                try
                                {
                                    SearchPopup.IsOpen = true;
                                }
                                catch
                                {
                                }
                            });
                        }
                        catch
                        {
                        }

                        // Set only after a completed search, so a text change during the debounce
                        // window is still searched on a later poll.
                        SearchTextPrev = SearchText;
                    }
                }

                await Task.Delay(200);
            }
        }
        /// <summary>
        /// Rebuilds the item view's list of (name, value, type) entries for the global properties
        /// marked to show on the map, then redraws the view. The result is false on every path.
        /// </summary>
        private bool NewGPropertyShow(Items.IItem? item)
        {
            if (item == null)
                return false;
            if (item.GPropertyInMapInfo?.Count > 0)
            {
                var fs = item.GPropertyInMapInfo?.ShowIn();
                if (fs?.Count > 0)
                {
                    item.View.GPropertyShowInMaps.Clear();
                    foreach (var gProperty in fs)
                    {
                        try
                        {
                            var name = gProperty.Name;
                            var obj = GlobalPropertyHelper.GetValue(item, name);
                            Type? objType = obj?.GetType();
                            // Names longer than 10 characters are cut to their first 10.
                            if (name.Length >= 10)
                                name = name.Substring(0, 10);
                            if (obj != null)
                            {
                                // Values other than bool are cut to their first 20 characters, so
                                // a 25-character value keeps 20. The entry still carries the type
                                // read before the cut, so a truncated value appears as a string
                                // but keeps its original type.
                                if (!(obj is bool))
                                {
                                    var objstr = obj.ToString();
                                    if (objstr.Length >= 20)
                                        obj = objstr.Substring(0, 20);
                                }
                            }
                            // Properties whose value is null are left out of the list.
                            if (obj != null && objType != null)
                            {
                                item.View.GPropertyShowInMaps.Add((name, (object)obj, (Type)objType));
                            }
                        }
                        catch
                        {
                        }
                    }


                    item.View.SafeInvalidate();
                }
                else
                {
                    // When the item has map properties but none are to be shown, the old entries
                    // are cleared without a redraw.
                    item.View.GPropertyShowInMaps.Clear();
                }
            }
            return false;
        }
    }
}
