/*
 * Serves read-only GET queries about the running vehicle system and its map, and replies with JSON
 * text chosen by the GetInfoEnum route value. Simple lists come straight from Global.Instance:
 * vehicles, stations, work stations and paths. The two property branches use reflection on a
 * static PropertyShow collection to describe each property: its names, its type, the input control
 * a client should show, its combo choices, its read-only flag and its current value. Both property
 * branches first check the caller's Read authority on BS_System. Output is built with Newtonsoft
 * JSON objects and sent as text, and failures become 400 problem replies.
 */
namespace BradeZo.PublicAPI.WebHttp
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Newtonsoft.Json.Linq;
    using BradeZo.Dispatch.PPT;
    using BradeZo.Items;
    using BradeZo.Model;
    using BradeZo.Model.Interface;
    using BradeZo.Model.Navigation;
    using BradeZo.Modules.Algorithm;
    using BradeZo.Modules.Authority;
    using BradeZo.Viewer.View;
    using BradeZo.Viewer.View.Controls;
    using Swashbuckle.AspNetCore.Filters;
    using static BradeZo.Viewer.View.Controls.PolygonView.PolygonInfo;

    public partial class HttpServer
    {
        /// <summary>
        /// Dispatches by comparing info against each GetInfoEnum value in turn, and the first
        /// matching branch builds and returns its reply. Only getAgvInfo uses subInfo. The property
        /// branches read objectId from the raw query string instead of a bound parameter.
        /// </summary>
        [HttpGet]
        [SwaggerRequestExample(typeof(object), typeof(GetInfoRequestProvider))]
        private async Task<IResult> GetInfo([FromRoute] GetInfoEnum info, [FromQuery] string subInfo, HttpRequest req, HttpContext context)
        {
            // Anything thrown outside the inner catch blocks ends in the outer catch. The caller
            // then gets a 400 problem whose detail is the exception message, and no partial body
            // is sent.
            try
            {
                // Free vehicles come from Global.Instance.GetFreeAgvs, unlike the next branch,
                // which filters the full vehicle list through API.GetFreeOnlineAgv. Both reply
                // with names only.
                if (info == GetInfoEnum.getFreeAgvs)
                {
                    var agvs = Global.Instance.GetFreeAgvs();
                    // JArray.ToString writes indented JSON, and Results.Text sends it as a plain
                    // string, so clients parse the body themselves. For example, two free vehicles
                    // named A1 and A2 give ["A1","A2"] spread over several lines.
                    return Results.Text(new JArray(agvs.Select(x => x.Name)).ToString());
                }
                else if (info == GetInfoEnum.getFreeOnlineAgvs)
                {
                    // API.GetFreeOnlineAgv decides which vehicles count as free and online,
                    // working from the whole vehicle list, and only their names are sent.
                    var agvs = API.GetFreeOnlineAgv(Global.Instance.Agvs);
                    return Results.Text(new JArray(agvs.Select(x => x.Name)).ToString());
                }
                else if (info == GetInfoEnum.getObjectProperty)
                {
                    // GetAuthority takes the authority from the request. A null result, or one
                    // without Read on BS_System, stops here with a 400 problem before any object
                    // is looked up. The second Problem argument fills the reply's instance field
                    // with the branch name.
                    var authority = GetAuthority(req);
                    if (authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Read))
                        return Results.Problem("权限不够", "getObjectProperty", 400, "错误", null, null);
                    // A missing objectId key gives an empty string, which matches no item and
                    // leads to the not-found reply.
                    var objectId = req.Query["objectId"].ToString();
                    if (objectId != null)
                    {
                        // Items are matched on "id" plus the ID text with its hyphens removed. If
                        // an ID prints as 1b4e28ba-2fa1-11d2-883f-0016d3cca427, the caller must
                        // send objectId=id1b4e28ba2fa111d2883f0016d3cca427. The scan runs over all
                        // network items and takes the first match.
                        var itemTemp = Global.Instance.CurrentNetwork.Items.Where((x) => $"id{x.ID.ToString().Replace("-", "")}" == objectId).FirstOrDefault();
                        if (itemTemp != null)
                        {
                            try
                            {
                                // The reply holds two arrays, "model" for the item's own
                                // properties and "view" for its view's properties. They are built
                                // in that order with the same per-property steps.
                                JObject jobjResult = new();
                                JArray jarr = new ();
                                var type = itemTemp.GetType();
                                // The lookup uses the runtime type, so a subclass's PropertyShow
                                // is found. The flags accept a static or instance declaration,
                                // public or non-public.
                                var ps = type.GetProperty("PropertyShow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                                if (ps != null)
                                {
                                    // GetValue with a null target reads a static property, so the
                                    // property list is shared by all items of a type, and only the
                                    // values are read per item further down. A PropertyShow that
                                    // needs an instance throws here and ends in the not-found
                                    // reply.
                                    var psVal = ps.GetValue(null) as PropertyDetailCollection;
                                    foreach (var kv in psVal.Map)
                                    {
                                        // Each property gets its own try block, so a property that
                                        // fails while being described or read is left out of the
                                        // array and the rest are still returned.
                                        try
                                        {
                                            JObject jobj = new ();
                                            var name = kv.Key;
                                            var pd = kv.Value;
                                            // name and kname come from the PropertyDetail itself
                                            // rather than from the map key.
                                            jobj.Add(new JProperty("name", pd.Name));
                                            jobj.Add(new JProperty("kname", pd.Keyname));
                                            // type holds the short CLR type name, such as Double
                                            // or Boolean, or null when the detail has no type.
                                            jobj.Add(new JProperty("type", pd.PropertyType?.Name));
                                            // The control starts as None, is inferred from the
                                            // type, and can then be overridden by an explicit
                                            // ControlType. Strings, Point and Rect map to TextBox
                                            // and bool maps to CheckBox. The listed integer types,
                                            // double and any enum map to TextBox, or to ComboBox
                                            // when ComboList already has entries. Any other type,
                                            // such as float or decimal, stays None unless
                                            // overridden.
                                            var control = PropertyDetail.PropertyCtrlEnum.None;
                                            if (pd.PropertyType != null)
                                            {
                                                // Point and Rect are offered as text boxes because
                                                // their values travel as strings made by
                                                // convertToString.
                                                if (pd.PropertyType == typeof(string) || pd.PropertyType == typeof(System.Windows.Point) || pd.PropertyType == typeof(System.Windows.Rect))
                                                {
                                                    control = PropertyDetail.PropertyCtrlEnum.TextBox;
                                                }
                                                else if (pd.PropertyType == typeof(bool))
                                                {
                                                    control = PropertyDetail.PropertyCtrlEnum.CheckBox;
                                                }
                                                else if (pd.PropertyType == typeof(double) || pd.PropertyType == typeof(int) || pd.PropertyType == typeof(uint)
                                                    || pd.PropertyType == typeof(short) || pd.PropertyType == typeof(long) || pd.PropertyType == typeof(ulong) || pd.PropertyType == typeof(ushort)
                                                    || typeof(Enum).IsAssignableFrom(pd.PropertyType))
                                                {
                                                    control = PropertyDetail.PropertyCtrlEnum.TextBox;
                                                    // An int property whose ComboList already holds
                                                    // three entries becomes ComboBox, and the same
                                                    // property with an empty list stays TextBox.
                                                    if (pd != null && pd.ComboList.Count > 0)
                                                        control = PropertyDetail.PropertyCtrlEnum.ComboBox;
                                                }
                                            }
                                            // A non-zero ControlType wins over the inferred
                                            // choice, and zero counts as unset. For example, a
                                            // bool property with ControlType set to TextBox is
                                            // sent as TextBox.
                                            if (pd.ControlType != 0)
                                                control = pd.ControlType;
                                            // The enum is stored in a JValue, which Newtonsoft
                                            // writes as its numeric value.
                                            jobj.Add(new JProperty("control", control));
                                            // The binding action gets the concrete item, so it can
                                            // fill ComboList for this instance. It runs after the
                                            // control was chosen, so the ComboBox decision above
                                            // saw the list as it stood before this call.
                                            pd.ComboListBindingAction?.Invoke(itemTemp, pd);
                                            // comboList is added only when the list has entries,
                                            // and a null or empty list leaves the key out.
                                            if (pd.ComboList?.Count > 0) jobj.Add(new JProperty("comboList", new JArray(pd.ComboList)));
                                            jobj.Add(new JProperty("checkType", pd.ValueCheckType));
                                            jobj.Add(new JProperty("readonly", pd.IsReadonly));
                                            var v = default(object);
                                            // PropertyInfo is preferred, and GPropertyInfo is
                                            // tried only when PropertyInfo is null. With neither,
                                            // the value stays null.
                                            if (pd.PropertyInfo != null) v = pd.PropertyInfo.GetValue(itemTemp);
                                            else if (pd.GPropertyInfo != null) v = pd.GPropertyInfo.GetValue(itemTemp);
                                            // Values are sent as text made by
                                            // CoreHelper.convertToString, so numbers, points and
                                            // enums arrive as strings, while a null value becomes
                                            // JSON null.
                                            jobj.Add(new JProperty("value", v == null ? null : CoreHelper.convertToString(v)));
                                            jarr.Add(jobj);
                                            v = null;
                                        }
                                        catch { }
                                    }
                                }
                                // The "model" array is added even when the item type has no
                                // PropertyShow, in which case it is empty.
                                jobjResult.Add(new JProperty("model", jarr));
                                jarr = new JArray();
                                // The same steps repeat for the item's view, with the view as
                                // target for the binding action and the getters. A null View makes
                                // GetType throw, and the catch below turns this into the not-found
                                // reply, so the model array built so far is lost.
                                var view = itemTemp.View;
                                type = view.GetType();
                                ps = type.GetProperty("PropertyShow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                                if (ps != null)
                                {
                                    // As above, the property list is read statically, here from
                                    // the view's runtime type.
                                    var psVal = ps.GetValue(null) as PropertyDetailCollection;
                                    foreach (var kv in psVal.Map)
                                    {
                                        try
                                        {
                                            JObject jobj = new ();
                                            var name = kv.Key;
                                            var pd = kv.Value;
                                            jobj.Add(new JProperty("name", pd.Name));
                                            jobj.Add(new JProperty("kname", pd.Keyname));
                                            jobj.Add(new JProperty("type", pd.PropertyType?.Name));
                                            var control = PropertyDetail.PropertyCtrlEnum.None;
                                            if (pd.PropertyType != null)
                                            {
                                                if (pd.PropertyType == typeof(string) || pd.PropertyType == typeof(System.Windows.Point) || pd.PropertyType == typeof(System.Windows.Rect))
                                                {
                                                    control = PropertyDetail.PropertyCtrlEnum.TextBox;
                                                }
                                                else if (pd.PropertyType == typeof(bool))
                                                {
                                                    control = PropertyDetail.PropertyCtrlEnum.CheckBox;
                                                }
                                                else if (pd.PropertyType == typeof(double) || pd.PropertyType == typeof(int) || pd.PropertyType == typeof(uint)
                                                    || pd.PropertyType == typeof(short) || pd.PropertyType == typeof(long) || pd.PropertyType == typeof(ulong) || pd.PropertyType == typeof(ushort)
                                                    || typeof(Enum).IsAssignableFrom(pd.PropertyType))
                                                {
                                                    control = PropertyDetail.PropertyCtrlEnum.TextBox;
                                                    if (pd != null && pd.ComboList.Count > 0)
                                                        control = PropertyDetail.PropertyCtrlEnum.ComboBox;
                                                }
                                            }
                                            if (pd.ControlType != 0)
                                                control = pd.ControlType;
                                            jobj.Add(new JProperty("control", control));
                                            // The view, not the item, is handed to the binding
                                            // action, so combo lists are bound against view state.
                                            pd.ComboListBindingAction?.Invoke(view, pd);
                                            if (pd.ComboList?.Count > 0) jobj.Add(new JProperty("comboList", new JArray(pd.ComboList)));
                                            jobj.Add(new JProperty("checkType", pd.ValueCheckType));
                                            jobj.Add(new JProperty("readonly", pd.IsReadonly));
                                            var v = default(object);
                                            if (pd.PropertyInfo != null) v = pd.PropertyInfo.GetValue(view);
                                            else if (pd.GPropertyInfo != null) v = pd.GPropertyInfo.GetValue(view);
                                            jobj.Add(new JProperty("value", v == null ? null : CoreHelper.convertToString(v)));
                                            jarr.Add(jobj);
                                            v = null;
                                        }
                                        catch { }
                                    }
                                }
                                jobjResult.Add(new JProperty("view", jarr));
                                // This is the only success reply of the branch. Both arrays are
                                // always present in it, though either may be empty.
                                return Results.Text(jobjResult.ToString());
                            }
                            catch { }
                        }
                    }
                    // Reached when no item matched the id, or when building the reply threw
                    // outside the per-property guards.
                    return Results.Problem("找不到对象", "getObjectProperty", 400, "错误", null, null);
                }
                else if (info == GetInfoEnum.getGlobalProperty)
                {
                    // Global properties need the same Read authority on BS_System as object
                    // properties.
                    var authority = GetAuthority(req);
                    if (authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Read))
                        return Results.Problem("权限不够", "getObjectProperty", 400, "错误", null, null);
                    var objectId = req.Query["objectId"].ToString();
                    // The described object is always Global.Instance, and objectId is only
                    // compared against null here.
                    if (objectId != null)
                    {
                        try
                        {
                            JObject jobjResult = new();
                            JArray jarr = new ();
                            // The same per-property steps as for items run against
                            // Global.Instance's runtime type. That object supplies the static
                            // PropertyShow list and is also the target for values and combo
                            // binding.
                            var type = Global.Instance.GetType();
                            var ps = type.GetProperty("PropertyShow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                            if (ps != null)
                            {
                                // As with items, a null target reads the shared static
                                // PropertyShow of Global's type.
                                var psVal = ps.GetValue(null) as PropertyDetailCollection;
                                foreach (var kv in psVal.Map)
                                {
                                    try
                                    {
                                        JObject jobj = new ();
                                        var name = kv.Key;
                                        var pd = kv.Value;
                                        jobj.Add(new JProperty("name", pd.Name));
                                        jobj.Add(new JProperty("kname", pd.Keyname));
                                        jobj.Add(new JProperty("type", pd.PropertyType?.Name));
                                        var control = PropertyDetail.PropertyCtrlEnum.None;
                                        if (pd.PropertyType != null)
                                        {
                                            if (pd.PropertyType == typeof(string) || pd.PropertyType == typeof(System.Windows.Point) || pd.PropertyType == typeof(System.Windows.Rect))
                                            {
                                                control = PropertyDetail.PropertyCtrlEnum.TextBox;
                                            }
                                            else if (pd.PropertyType == typeof(bool))
                                            {
                                                control = PropertyDetail.PropertyCtrlEnum.CheckBox;
                                            }
                                            else if (pd.PropertyType == typeof(double) || pd.PropertyType == typeof(int) || pd.PropertyType == typeof(uint)
                                                || pd.PropertyType == typeof(short) || pd.PropertyType == typeof(long) || pd.PropertyType == typeof(ulong) || pd.PropertyType == typeof(ushort)
                                                || typeof(Enum).IsAssignableFrom(pd.PropertyType))
                                            {
                                                control = PropertyDetail.PropertyCtrlEnum.TextBox;
                                                if (pd != null && pd.ComboList.Count > 0)
                                                    control = PropertyDetail.PropertyCtrlEnum.ComboBox;
                                            }
                                        }
                                        if (pd.ControlType != 0)
                                            control = pd.ControlType;
                                        jobj.Add(new JProperty("control", control));
                                        // Combo binding and value reads receive Global.Instance as
                                        // their target.
                                        pd.ComboListBindingAction?.Invoke(Global.Instance, pd);
                                        if (pd.ComboList?.Count > 0) jobj.Add(new JProperty("comboList", new JArray(pd.ComboList)));
                                        jobj.Add(new JProperty("checkType", pd.ValueCheckType));
                                        jobj.Add(new JProperty("readonly", pd.IsReadonly));
                                        var v = default(object);
                                        if (pd.PropertyInfo != null) v = pd.PropertyInfo.GetValue(Global.Instance);
                                        else if (pd.GPropertyInfo != null) v = pd.GPropertyInfo.GetValue(Global.Instance);
                                        jobj.Add(new JProperty("value", v == null ? null : CoreHelper.convertToString(v)));
                                        jarr.Add(jobj);
                                        v = null;
                                    }
                                    catch { }
                                }
                            }
                            jobjResult.Add(new JProperty("model", jarr));
                            // Unlike the object branch, this reply has only a "model" array.
                            return Results.Text(jobjResult.ToString());
                        }
                        catch { }
                    }
                    // Reached only when building the reply threw outside the per-property guards.
                    return Results.Problem("找不到对象", "getGlobalProperty", 400, "错误", null, null);
                }
                else if (info == GetInfoEnum.getAgvInfo)
                {
                    // subInfo carries the vehicle name, and an empty or missing value is rejected
                    // with its own 400 problem.
                    if (!string.IsNullOrEmpty(subInfo))
                    {
                        // Names are compared with ==, so the match is exact and case-sensitive,
                        // and the first vehicle with that name is used.
                        var agv = Global.Instance.Agvs.Where(x => x.Name == subInfo).FirstOrDefault();
                        if (agv != null)
                        {
                            JObject jobj = new ();
                            jobj.Add(new JProperty("name", agv.Name));
                            // guid is the ID value as JSON writes it, not the "id"-prefixed,
                            // hyphen-free form that getObjectProperty matches.
                            jobj.Add(new JProperty("guid", agv.ID));
                            jobj.Add(new JProperty("idle", agv.Idle));
                            // routesSta is a plain comma-joined string of the cached route's
                            // station marks, for example "3,7,12" for three stations. With no
                            // cached route it is the literal text "[]", not a JSON array.
                            jobj.Add(new JProperty("routesSta", agv.CacheRoute != null ? string.Join(",", agv.CacheRoute?.Stations.Select(x => x.MarkPointValueMirror).ToList()) : "[]"));
                            // position is the view's KeyPoint as text from convertToString, and
                            // angle is the view's Radian passed through RadianToAngle.
                            jobj.Add(new JProperty("position", CoreHelper.convertToString(agv.View.KeyPoint)));
                            jobj.Add(new JProperty("angle", GeometryHelper.RadianToAngle(agv.View.Radian)));
                            return Results.Text(jobj.ToString());
                        }
                        return Results.Problem("找不到Agv", "getAgvInfo", 400, "错误", null, null);
                    }
                    return Results.Problem("请在查询字段中指定Agv", "getAgvInfo", 400, "错误", null, null);
                }
                else if (info == GetInfoEnum.getAllAgvInfo)
                {
                    // Every vehicle in Global.Instance.Agvs gets the same fields as in getAgvInfo,
                    // in list order.
                    var agvs = Global.Instance.Agvs;
                    JArray jarr = new ();
                    // No per-vehicle guard: one vehicle that throws, for example one without a
                    // view, drops the whole list and the caller gets the problem reply.
                    foreach (var agv in agvs)
                    {
                        JObject jobj = new ();
                        jobj.Add(new JProperty("name", agv.Name));
                        jobj.Add(new JProperty("guid", agv.ID));
                        jobj.Add(new JProperty("idle", agv.Idle));
                        jobj.Add(new JProperty("routesSta", agv.CacheRoute != null ? string.Join(",", agv.CacheRoute?.Stations.Select(x => x.MarkPointValueMirror).ToList()) : "[]"));
                        jobj.Add(new JProperty("position", CoreHelper.convertToString(agv.View.KeyPoint)));
                        jobj.Add(new JProperty("angle", GeometryHelper.RadianToAngle(agv.View.Radian)));
                        jarr.Add(jobj);
                    }
                    return Results.Text(jarr.ToString());
                }
                else if (info == GetInfoEnum.getAgvs)
                {
                    // Lists the names of every vehicle, free or not. ToList builds a new list
                    // before the names are projected.
                    var agvs = Global.Instance.Agvs.ToList();
                    return Results.Text(new JArray(agvs.Select(x => x.Name)).ToString());
                }
                else if (info == GetInfoEnum.getStations)
                {
                    var stations = Global.Instance.Stations.ToList();
                    // Stations are listed by MarkPointValueMirror, the same value used in
                    // routesSta and in the mark field of getStationsInfo.
                    return Results.Text(new JArray(stations.Select(x => x.MarkPointValueMirror)).ToString());
                }
                else if (info == GetInfoEnum.getStationsInfo)
                {
                    // Each station becomes one object with its mark, work-station flag, id, view
                    // style and view geometry.
                    JArray jarr = new ();
                    foreach (var station in Global.Instance.Stations)
                    {
                        JObject jobj = new ();
                        jobj.Add(new JProperty("mark", station.MarkPointValueMirror));
                        jobj.Add(new JProperty("workStation", station.IsWorkStation));
                        jobj.Add(new JProperty("guid", station.ID));
                        // The cast assumes every station's view is a StationView. Any other view
                        // throws here and the whole list is replaced by the problem reply.
                        jobj.Add(new JProperty("viewType", (station.View as StationView).StationViewStyle));
                        jobj.Add(new JProperty("position", CoreHelper.convertToString(station.View.KeyPoint)));
                        // width and height come from the view's Size, and layerName is null when
                        // the view has no layer.
                        jobj.Add(new JProperty("width", station.View.Size.Width));
                        jobj.Add(new JProperty("height", station.View.Size.Height));
                        jobj.Add(new JProperty("layerName", station.View.Layer?.Name));
                        jarr.Add(jobj);
                    }
                    return Results.Text(jarr.ToString());
                }
                else if (info == GetInfoEnum.getPathsInfo)
                {
                    // Each path is classified by trying LineView, BezierView, ArcView and
                    // PolygonView in that order, and the first cast that succeeds decides the
                    // type-specific keys. A path of any other type gets no "type" key but still
                    // gets the common fields below.
                    var paths = Global.Instance.Paths.ToList();
                    JArray jarr = new ();
                    foreach (var path in paths)
                    {
                        JObject jobj = new ();
                        LineView line = path as LineView;
                        if (line != null)
                        {
                            // A line needs no extra keys, because its ends come from the common sp
                            // and ep.
                            jobj.Add(new JProperty("type", "line"));
                        }
                        else
                        {
                            BezierView bezier = path as BezierView;
                            if (bezier != null)
                            {
                                jobj.Add(new JProperty("type", "bezier"));
                                // c1 and c2 are the curve's two control points, written as text.
                                jobj.Add(new JProperty("c1", CoreHelper.convertToString(bezier.C1)));
                                jobj.Add(new JProperty("c2", CoreHelper.convertToString(bezier.C2)));
                            }
                            else
                            {
                                ArcView arc = path as ArcView;
                                if (arc != null)
                                {
                                    jobj.Add(new JProperty("type", "arc"));
                                    jobj.Add(new JProperty("center", CoreHelper.convertToString(arc.Center)));
                                    // A standalone arc sends its center and radius plus P1Angle
                                    // and P2Angle as stored on the ArcView.
                                    jobj.Add(new JProperty("radius", arc.Radius));
                                    jobj.Add(new JProperty("p1Angle", arc.P1Angle));
                                    jobj.Add(new JProperty("p2Angle", arc.P2Angle));
                                }
                                else
                                {
                                    PolygonView polygon = path as PolygonView;
                                    if (polygon != null)
                                    {
                                        jobj.Add(new JProperty("type", "polygon"));
                                        JArray polygonArray = new ();
                                        // Each polygon segment becomes its own object in
                                        // "polygons", in the order Foreach visits them.
                                        polygon.Polygons.Foreach((polygonChild) =>
                                        {
                                            JObject j = new ();
                                            if (polygonChild.VerbType == PolygonView.PolygonInfo.VerbTypeEnum.Line)
                                            {
                                                j.Add(new JProperty("type", "line"));
                                            }
                                            else if (polygonChild.VerbType == PolygonView.PolygonInfo.VerbTypeEnum.Cubic)
                                            {
                                                j.Add(new JProperty("type", "bezier"));
                                                // Cubic segments read their control points from the
                                                // CubicClip held in Path.
                                                j.Add(new JProperty("c1", CoreHelper.convertToString((polygonChild.Path as PolygonView.CubicClip).C1.Point)));
                                                j.Add(new JProperty("c2", CoreHelper.convertToString((polygonChild.Path as PolygonView.CubicClip).C2.Point)));
                                            }
                                            else if (polygonChild.VerbType == PolygonView.PolygonInfo.VerbTypeEnum.Arc)
                                            {
                                                j.Add(new JProperty("type", "arc"));
                                                // Arc segments send RadianOriginP1 and
                                                // RadianOriginP2 from the ArcClip under the keys
                                                // p1Angle and p2Angle, not the P1Angle and P2Angle
                                                // used for a standalone arc.
                                                j.Add(new JProperty("center", CoreHelper.convertToString((polygonChild.Path as PolygonView.ArcClip).Center)));
                                                j.Add(new JProperty("radius", (polygonChild.Path as PolygonView.ArcClip).Radius));
                                                j.Add(new JProperty("p1Angle", (polygonChild.Path as PolygonView.ArcClip).RadianOriginP1));
                                                j.Add(new JProperty("p2Angle", (polygonChild.Path as PolygonView.ArcClip).RadianOriginP2));
                                            }
                                            // sp and ep are added for every segment, so a segment
                                            // whose verb is none of the three above carries only
                                            // these two keys.
                                            j.Add(new JProperty("sp", CoreHelper.convertToString(polygonChild.Path.StartPoint.Point)));
                                            j.Add(new JProperty("ep", CoreHelper.convertToString(polygonChild.Path.EndPoint.Point)));
                                            polygonArray.Add(j);
                                        });
                                        jobj.Add(new JProperty("polygons", polygonArray));
                                    }
                                }
                            }
                        }
                        // Every path gets these common fields: its ends from GetStartPoint and
                        // GetEndPoint, its key point, name and id, and its layer name, which is
                        // null when the path has no layer.
                        jobj.Add(new JProperty("sp", CoreHelper.convertToString(path.GetStartPoint())));
                        jobj.Add(new JProperty("ep", CoreHelper.convertToString(path.GetEndPoint())));
                        jobj.Add(new JProperty("keyPoint", CoreHelper.convertToString(path.KeyPoint)));
                        jobj.Add(new JProperty("name", path.Name));
                        jobj.Add(new JProperty("guid", path.ID));
                        jobj.Add(new JProperty("layerName", path.Layer?.Name));
                        jarr.Add(jobj);
                    }
                    return Results.Text(jarr.ToString());
                }
                else if (info == GetInfoEnum.getWorkStations)
                {
                    // Work stations are the stations with IsWorkStation set, listed by mark as in
                    // getStations.
                    var stations = Global.Instance.Stations.Where(x => x.IsWorkStation).ToList();
                    return Results.Text(new JArray(stations.Select(x => x.MarkPointValueMirror)).ToString());
                }
            }
            catch (Exception ex)
            {
                // The problem has status 400 and the given title, with getInfo as its instance and
                // the exception message as its detail.
                return Results.Problem(ex.Message, "getInfo", 400, "错误");
            }
            // Fallback for route values with no branch. The body is empty.
            return Results.Ok();
        }
    }
}
