/*
 * Handles POST requests that change the live AGV scene. The route value picks one case in SetInfo,
 * and every case first checks the caller's authority, then reads the JSON body and acts on an AGV,
 * a station, a map item or the Global instance. AGVs and stations are found through API lookups.
 * Map items are found in the current network by a key built from their ID. Generic property writes
 * and button presses go through a static PropertyShow collection found by reflection on the
 * target's type. Missing objects and thrown exceptions answer with 400 problems, and most other
 * paths end in OK.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Database;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Global = BradeZo.Model.Global;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class HttpServer
    {
        /// <summary>
        /// The route value selects the action and the request body carries its arguments. Each case
        /// sits in its own braces, so locals such as authority and jobj can reuse their names from
        /// case to case. The Swagger example is registered against object, so the documented body
        /// has no fixed schema and each case reads only the fields it needs. Problems all use
        /// status 400 and title 错误, with a per-case instance string as the second argument.
        /// </summary>
        [HttpPost]
        [Consumes("application/json")]
		[SwaggerRequestExample(typeof(object), typeof(SetInfoRequestProvider))]
        private async Task<Microsoft.AspNetCore.Http.IResult> SetInfo([Microsoft.AspNetCore.Mvc.FromRoute] SendInfoEnum info, Microsoft.AspNetCore.Http.HttpRequest req)
        {
            // Any exception thrown inside a case is caught here, such as a missing required
            // field or a value that fails to convert. The request then gets a 400 problem, not
            // the final OK.
            try
            {
				// 传入消息并响应
                switch (info)
                {
                    // Agv派送任务
                    case SendInfoEnum.move:
                        {
						// A null authority or a failed AuthorityAccess check for BS_System with
						// Modify ends the request here. The body has not been read yet at this
						// point. Every case opens with this same guard and differs only in the
						// operation it asks for.
						AuthorityEntity authority = GetAuthority(req);
						if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
						{
							return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
						}
						// The body is parsed only after the guard has passed, so a rejected caller
						// never has the request body read.
						JObject jobj = await CommuHelper.ToJObject(req);

                        // Both fields must be present. For example, a body
                        // {"agvName":"A1","station":"S3"} looks up A1 and calls GoTo("S3") on it.
                        // A missing field gives a problem, not a silent OK.
                        if (jobj["agvName"] != null && jobj["station"] != null)
                        {
                            string agvName = jobj["agvName"].ToString();
                            string station = jobj["station"].ToString();
                            // API.GetAgv resolves the AGV by the name as sent. A null result means
                            // no AGV has that name, and the caller gets a problem instead of a
                            // dispatch.
                            IAgv agv = API.GetAgv(agvName);
                            if (agv != null)
                                agv.GoTo(station);
							else
								return Results.Problem("找不到Agv", "move", 400, "错误");
                        }
                        else
                            return Results.Problem("没有Agv或站点信息", "move", 400, "错误");

                        // Falls to the final OK. That OK only reports that the AGV was found and
                        // GoTo was called.
                        break;
                    }
                    // 强制设置对象属性
                    case SendInfoEnum.setObjectProperty:
                        {
							// Same Modify guard as the other cases. The problem instance string
							// here is the same literal used by every guard in this method.
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);
                            // The id field is required. A missing token makes this call throw, and
                            // the outer catch turns that into a 400 problem. allValue is expected
                            // to be an array of objects, each with a name and a value. Any other
                            // shape leaves jarr null.
                            string id = jobj["id"].ToObject<string>();
                            JArray jarr = jobj["allValue"] as JArray;

                                // The key is "id" followed by the ID's text with every hyphen
                                // removed. For an ID whose text is
                                // 1b4e28ba-2fa1-11d2-883f-0016d3cca427, the client must send
                                // id1b4e28ba2fa111d2883f0016d3cca427. The string comparison is
                                // exact and case-sensitive. The first matching item in the
                                // network's order is used.
                                IItem item = Global.Instance.CurrentNetwork.Items.Where(x => "id" + x.ID.ToString().Replace("-", "") == id).FirstOrDefault();
                            // When no item matches, the case breaks and the request still answers
                            // OK with nothing changed.
                            if (item != null)
                            {
                                // This try covers both the item pass and the view pass. An
                                // exception that escapes the per-property tries stops the
                                // remaining writes, is swallowed, and leaves the response at OK.
                                try
                                {
                                    Type type = item.GetType();
                                    // The lookup flags allow a static or instance, public or
                                    // non-public PropertyShow. The value is read with a null
                                    // target, as a static member of the item's concrete type, so
                                    // all items of that type share the same description table. If
                                    // the type has no such property, the item pass is skipped and
                                    // the view pass still runs.
                                    PropertyInfo ps = type.GetProperty("PropertyShow", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                                    if (ps != null)
                                    {
                                        PropertyDetailCollection psVal = ps.GetValue(null) as PropertyDetailCollection;
                                        // The JSON entries are matched against each detail's Name,
                                        // not against the map key. name holds the key but nothing
                                        // reads it.
                                        foreach (var kv in psVal.Map)
										{
                                            try
                                            {
                                                var name = kv.Key;
                                                var pd = kv.Value;
                                                // Read-only details are never written, even when the
                                                // body names them.
                                                if (!pd.IsReadonly)
                                                {
                                                    var control = pd.ControlType;
                                                    // The first array entry whose name equals the
                                                    // detail's Name wins, and later duplicates are
                                                    // ignored. Entries that name no writable detail are
                                                    // never reached. If allValue was absent, jarr is
                                                    // null and this throws, and the try above skips this
                                                    // detail. With no allValue, every detail is skipped
                                                    // this way.
                                                    JToken jitem = jarr.Where(x => x["name"].ToString() == pd.Name).FirstOrDefault();
                                                    if (jitem != null)
                                                    {
                                                        // This inner try means that one value that fails to
                                                        // convert, or a converter or setter that throws,
                                                        // skips only this property. The other properties are
                                                        // still written.
                                                        try
                                                        {
                                                            // A missing value is skipped. So is a value whose
                                                            // text is null in any letter case, such as "NULL".
                                                            // Those properties keep their current value instead
                                                            // of being cleared.
                                                            if (jitem["value"] != null && jitem["value"].ToString().ToLower() != "null")
                                                            {
                                                                // The value is converted from its text to the
                                                                // detail's PropertyType by DDatabaseHelper.ToObject.
                                                                // A JSON number 3.5 and a JSON string "3.5" give the
                                                                // same text "3.5", so both forms convert the same
                                                                // way.
                                                                object value = DDatabaseHelper.ToObject(jitem["value"].ToString(), pd.PropertyType);
                                                                object valueConv;
                                                                // When the detail has a ValueConverter, it receives
                                                                // the target object and the converted value. Its
                                                                // return value, not the raw converted value, is what
                                                                // gets stored.
                                                                if (pd.ValueConverter != null)
                                                                    valueConv = pd.ValueConverter(item, value);
                                                                else
                                                                    valueConv = value;
                                                                
                                                                // PropertyInfo is used when it is set. GPropertyInfo
                                                                // is used only when PropertyInfo is null. With
                                                                // neither, nothing is written and no error is
                                                                // raised.
                                                                if (pd.PropertyInfo != null)
                                                                    pd.PropertyInfo.SetValue(item, valueConv);
                                                                else if (pd.GPropertyInfo != null)
                                                                    pd.GPropertyInfo.SetValue(item, valueConv);
                                                            }
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                    
                                    // 视图自己的属性
                                    ISDrawing view = item.View;
                                    // The second pass repeats the same rules on the item's view,
                                    // using the view type's own PropertyShow. It runs after the
                                    // item pass, so a name that matches a writable detail on both
                                    // is written to both, and the view is written last. Converters
                                    // here receive the view as their target.
                                    type = view.GetType();
                                    ps = type.GetProperty("PropertyShow", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                                    if (ps != null)
                                    {
                                        PropertyDetailCollection psVal = ps.GetValue(null) as PropertyDetailCollection;
                                        foreach (var kv in psVal.Map)
                                        {
                                            try
                                            {
                                                var name = kv.Key;
                                                var pd = kv.Value;
                                                if (!pd.IsReadonly)
                                                {
                                                    // This is the same first-match rule against allValue
                                                    // as in the item pass. A name that belongs only to
                                                    // the item pass is ignored here.
                                                    JToken jitem = jarr.Where(x => x["name"].ToString() == pd.Name).FirstOrDefault();
                                                    if (jitem != null)
                                                    {
                                                        try
                                                        {
                                                            if (jitem["value"] != null && jitem["value"].ToString().ToLower() != "null")
                                                            {
                                                                // The value goes through the same text conversion as
                                                                // the item pass, but to the view detail's
                                                                // PropertyType. The same JSON entry can therefore
                                                                // convert to different types on the item and on the
                                                                // view.
                                                                object value = DDatabaseHelper.ToObject(jitem["value"].ToString(), pd.PropertyType);
                                                                object valueConv;
                                                                if (pd.ValueConverter != null)
                                                                    valueConv = pd.ValueConverter(view, value);
                                                                else
                                                                    valueConv = value;

                                                                if (pd.PropertyInfo != null)
                                                                    pd.PropertyInfo.SetValue(view, valueConv);
                                                                else if (pd.GPropertyInfo != null)
                                                                    pd.GPropertyInfo.SetValue(view, valueConv);
                                                            }
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                catch { }
                            }
                            break;
                        }
                    // 强制设置全局变量对象属性
                    case SendInfoEnum.setGlobalProperty:
                        {
							// Same Modify guard as the item setter. No id is read, because the
							// target is always the single Global instance.
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);
                            // Only allValue is read. Its shape is the same array of name and value
                            // objects, for example {"allValue":[{"name":"N","value":"5"}]}.
                            JArray jarr = jobj["allValue"] as JArray;

                            try
                            {
                                // PropertyShow is looked up on the runtime type of Global.Instance
                                // and read as a static member, the same way as for items.
                                Type type = Global.Instance.GetType();
                                PropertyInfo ps = type.GetProperty("PropertyShow", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                                if (ps != null)
                                {
                                    PropertyDetailCollection psVal = ps.GetValue(null) as PropertyDetailCollection;
                                    foreach (var kv in psVal.Map)
									{
                                        try
                                        {
                                            var name = kv.Key;
                                            var pd = kv.Value;
                                            // Read-only details are skipped here as well, so a
                                            // body entry for one is ignored without any error.
                                            if (!pd.IsReadonly)
                                            {
                                                var control = pd.ControlType;
                                                JToken jitem = jarr.Where(x => x["name"].ToString() == pd.Name).FirstOrDefault();
                                                if (jitem != null)
                                                {
                                                    try
                                                    {
                                                        // The same null rules apply: a missing value or one
                                                        // whose text is null in any case leaves the global
                                                        // property unchanged.
                                                        if (jitem["value"] != null && jitem["value"].ToString().ToLower() != "null")
                                                        {
                                                            object value = DDatabaseHelper.ToObject(jitem["value"].ToString(), pd.PropertyType);
                                                            object valueConv;
                                                            // Converters and setters receive Global.Instance as
                                                            // their target.
                                                            if (pd.ValueConverter != null)
                                                                valueConv = pd.ValueConverter(Global.Instance, value);
                                                            else
                                                                valueConv = value;

                                                            if (pd.PropertyInfo != null)
                                                                pd.PropertyInfo.SetValue(Global.Instance, valueConv);
                                                            else if (pd.GPropertyInfo != null)
                                                                pd.GPropertyInfo.SetValue(Global.Instance, valueConv);
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                                // Falls to the final OK, including when no entry matched or every
                                // write failed.
                                break;
                            }
                    // 更改AGV定位
                    case SendInfoEnum.changeAgvLocation:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            // Without agvName the case breaks to OK and nothing moves.
                            if (jobj["agvName"] != null)
                            {
                                string agvName = jobj["agvName"].ToString();
                                // "location" is required once agvName is present; without it this
                                // line throws and the outer catch answers with a problem.
                                Point location = jobj["location"].ToObject<Point>();
                                IAgv agv = API.GetAgv(agvName);
                                if (agv != null)
                                {
                                    // The AGV's view is cast with as and moved to the given point.
                                    // The case returns OK right away instead of falling through.
                                    AgvView agvView = agv.View as AgvView;
                                    agvView.Move(location);
                                    return Results.Ok();
                                }
                                else
                                    return Results.Problem("找不到Agv", "changeAgvLocation", 400, "错误");
                            }
                            break;
                        }
                            
                    // 更改AGV角度
                    case SendInfoEnum.changeAgvAngle:
                    {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                        if (jobj["agvName"] != null)
                        {
                            string agvName = jobj["agvName"].ToString();
                            // angle is required once agvName is present. A missing angle throws
                            // and becomes a 400 problem. The number is stored as given, with no
                            // range check.
                            double angle = jobj["angle"].ToObject<double>();
                            IAgv agv = API.GetAgv(agvName);
                            if (agv != null)
                            {
                                AgvView agvView = agv.View as AgvView;
                                // The angle is set on the AGV's view, not on the AGV object.
                                agvView.Angle = angle;
                                return Results.Ok();
                            }
                            else
                                return Results.Problem("找不到Agv", "changeAgvAngle", 400, "错误");
                        }
                        break;
                    }
                    // 更改对象角度
                    case SendInfoEnum.changeCargoAreaAngle:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            // Without an id the case breaks to OK with nothing changed.
                            if (jobj["id"] != null)
                            {
                                string id = jobj["id"].ToString();
                                // angle is read before the item lookup, so a missing angle fails
                                // with a problem even when the id matches nothing.
                                double angle = jobj["angle"].ToObject<double>();

                                IItem item = Global.Instance.CurrentNetwork.Items.Where(x => "id" + x.ID.ToString().Replace("-", "") == id).FirstOrDefault();
                                if (item != null)
                                {
                                    // IAgv is tried first and IStation only when the item is not
                                    // an AGV. An item of any other kind is left unchanged, but the
                                    // request still gets OK.
                                    IAgv agv = item as IAgv;
                                    if (agv != null)
                                    {
                                        agv.CargoPalletAngle = angle;
                                    }
                                    else
                                    {
                                        IStation station = item as IStation;
                                        if (station != null)
                                        {
                                            station.CargoPalletAngle = angle;
                                        }
                                    }
                                    return Results.Ok();
                                }
                                else
                                    return Results.Problem("找不到对象", "changeCargoAreaAngle", 400, "错误");
                            }
                            break;
                        }
                    // 激活Agv
                    case SendInfoEnum.onLine:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            // Without agvName the case breaks to OK.
                            if (jobj["agvName"] != null)
                            {
                                string agvName = jobj["agvName"].ToString();
                                IAgv agv = API.GetAgv(agvName);
                                if (agv != null)
                                {
                                    // Sets OnLine and returns OK at once. The offLine case breaks
                                    // to the final OK instead, which gives the same response.
                                    agv.OnLine = true;
                                    return Results.Ok();
                                }
                                else
                                    return Results.Problem("找不到Agv", "changeAgvAngle", 400, "错误");
                            }
                            break;
                        }
                    // 取消激活Agv
                    case SendInfoEnum.offLine:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}

							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["agvName"] != null)
                            {
                                string agvName = jobj["agvName"].ToString();
                                IAgv agv = API.GetAgv(agvName);
                                if (agv != null)
                                {
                                    // Clears OnLine. Because this falls through to the final OK, a
                                    // success here looks the same as the onLine case.
                                    agv.OnLine = false;
                                }
                                else
                                    return Results.Problem("找不到Agv", "changeAgvAngle", 400, "错误");
                            }
                            break;
                        }
                    // 删除图中某个物体
                    case SendInfoEnum.removeUIObject:
                        {
							AuthorityEntity authority = GetAuthority(req);
							// Removal asks for the Delete operation instead of Modify.
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Delete))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["id"] != null)
                            {
                                string id = jobj["id"].ToString();
                                IItem item = Global.Instance.CurrentNetwork.Items.Where(x => "id" + x.ID.ToString().Replace("-", "") == id).FirstOrDefault();
                                if (item != null)
                                {
                                    // The view performs the deletion. Its argument is passed
                                    // unchanged, and the item is not removed from the collection
                                    // here.
                                    item.View.Delete(false);
                                    return Results.Ok();
                                }
                                else
                                    return Results.Problem("找不到对象", "changeAgvAngle", 400, "错误");
                            }
                            break;
                        }
                    // 添加图中某个物体（直接传入信息）
                    case SendInfoEnum.addUIObject:
                        {
							AuthorityEntity authority = GetAuthority(req);
							// Adding asks for the Create operation instead of Modify.
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Create))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            // The body has a type and a createInfo. createInfo is required once
                            // type is present, because the ToString call throws on a missing
                            // token. An empty type gives a problem.
                            if (jobj["type"] != null)
                            {
                                // The type match is exact and case-sensitive against Station,
                                // Line, Arc and Bezier. Any other non-empty value adds nothing and
                                // still answers OK.
                                string type = jobj["type"].ToString();
                                string createInfo = jobj["createInfo"].ToString();
                                if (!string.IsNullOrEmpty(type))
                                {
                                    if (type == "Station")
                                    {
                                        // createInfo is parsed as its own JSON document. It can be
                                        // a string that holds JSON, or a nested object, whose text
                                        // form parses the same way.
                                        JObject jobjInfo = JObject.Parse(createInfo);
                                        // The point is converted from the text of center by the
                                        // string ToObject extension, not deserialized from the
                                        // token.
                                        Point center = jobjInfo["center"].ToString().ToObject<Point>();
                                        Station station = new Station();
                                        // The new station's view is moved to the center. Bounds
                                        // are recomputed after that and before AddItems, so the
                                        // item enters the current layer of the current network
                                        // with bounds that match its position.
                                        StationView stationView = station.View as StationView;
                                        (station.View as StationView).Move(center);
                                        stationView.CalcBound();
                                        Global.Instance.AddItems(station, Global.Instance.CurrentLayer, Global.Instance.CurrentNetwork);
                                    }
                                    else if (type == "Line")
                                    {
                                        JObject jobjInfo = JObject.Parse(createInfo);
                                        // A line takes its P1 and P2 from the text of those
                                        // fields. Its bounds are recomputed before it is added.
                                        Line line = new Line();
                                        (line.View as LineView).P1 = jobjInfo["P1"].ToString().ToObject<Point>();
                                        (line.View as LineView).P2 = jobjInfo["P2"].ToString().ToObject<Point>();
                                        line.View.CalcBound();
                                        // Path items go to the layer named 线路层 by an exact name
                                        // match. When no layer has that name, the current layer is
                                        // used.
                                        var pathLayer = Global.Instance.Layers.Where(x => x.Name == "线路层").FirstOrDefault();
                                        if (pathLayer == null)
                                            pathLayer = Global.Instance.CurrentLayer;
                                        Global.Instance.AddItems(line, pathLayer, Global.Instance.CurrentNetwork);
                                    }
                                    else if (type == "Arc")
                                    {
                                        JObject jobjInfo = JObject.Parse(createInfo);
                                        // An arc takes P1, P2 and Center as points from text, and
                                        // Radius as a number read directly. The four values are
                                        // stored as given, and the code does not check that they
                                        // fit each other.
                                        Arc arc = new Arc();
                                        (arc.View as ArcView).P1 = jobjInfo["P1"].ToString().ToObject<Point>();
                                        (arc.View as ArcView).P2 = jobjInfo["P2"].ToString().ToObject<Point>();
                                        (arc.View as ArcView).Radius = jobjInfo["Radius"].ToObject<double>();
                                        (arc.View as ArcView).Center = jobjInfo["Center"].ToString().ToObject<Point>();
                                        arc.View.CalcBound();
                                        var pathLayer = Global.Instance.Layers.Where(x => x.Name == "线路层").FirstOrDefault();
                                        if (pathLayer == null)
                                            pathLayer = Global.Instance.CurrentLayer;
                                        Global.Instance.AddItems(arc, pathLayer, Global.Instance.CurrentNetwork);
                                    }
                                    else if (type == "Bezier")
                                    {
                                        JObject jobjInfo = JObject.Parse(createInfo);
                                        // A Bezier takes P1, P2, C1 and C2, each converted from
                                        // text. It gets the same layer choice as lines and arcs.
                                        Bezier bezier = new Bezier();
                                        (bezier.View as BezierView).P1 = jobjInfo["P1"].ToString().ToObject<Point>();
                                        (bezier.View as BezierView).P2 = jobjInfo["P2"].ToString().ToObject<Point>();
                                        (bezier.View as BezierView).C1 = jobjInfo["C1"].ToString().ToObject<Point>();
                                        (bezier.View as BezierView).C2 = jobjInfo["C2"].ToString().ToObject<Point>();
                                        bezier.View.CalcBound();
                                        var pathLayer = Global.Instance.Layers.Where(x => x.Name == "线路层").FirstOrDefault();
                                        if (pathLayer == null)
                                            pathLayer = Global.Instance.CurrentLayer;
                                        Global.Instance.AddItems(bezier, pathLayer, Global.Instance.CurrentNetwork);
                                    }

                                    // Reached for every non-empty type, including names that
                                    // matched no branch.
                                    return Results.Ok();
                                }
                                else
                                    return Results.Problem("找不到对象", "addUIObject", 400, "错误");
                            }
                            // Reached only when type is absent, and it answers OK with nothing
                            // added.
                            break;
                        }
                    // 打断线路（直接传入信息）
                    case SendInfoEnum.splitPath:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["id"] != null)
                            {
                                string id = jobj["id"].ToString();
                                IItem item = Global.Instance.CurrentNetwork.Items.Where(x => "id" + x.ID.ToString().Replace("-", "") == id).FirstOrDefault();
                                if (item != null)
                                {
                                    ISDrawing view = item.View;
                                    IPath path = view as IPath;
                                    if (path != null)
                                    {
                                        return Results.Ok();
                                    }
                                }
                                else
                                    return Results.Problem("找不到对象", "splitPath", 400, "错误");
                            }
                            break;
                        }
                    // 移动某个物体到特定位置（直接传入信息）
                    case SendInfoEnum.moveUIObject:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["id"] != null)
                            {
                                string id = jobj["id"].ToString();
                                // point is read before the item lookup, so a missing point gives a
                                // problem even when the id matches nothing.
                                Point point = jobj["point"].ToString().ToObject<Point>();
                                IItem item = Global.Instance.CurrentNetwork.Items.Where(x => "id" + x.ID.ToString().Replace("-", "") == id).FirstOrDefault();
                                if (item != null)
                                {
                                    ISDrawing view = item.View;
                                    // The view is moved first. ForceCalcAreaLocks is set next so
                                    // that the following CalcBound runs with it set.
                                    // SafeInvalidate comes last, after the bounds are updated.
                                    view.Move(point);
									view.ForceCalcAreaLocks = true;
                                    view.CalcBound();
                                    view.SafeInvalidate();
                                    return Results.Ok();
                                }
                                else
                                    return Results.Problem("找不到对象", "moveUIObject", 400, "错误");
                            }
                            break;
                        }
                    // 触发按钮
                    case SendInfoEnum.triggerPropertyButton:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if (authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

							if (jobj["id"] != null)
							{
								string id = jobj["id"].ToString();
								// The literal id "global" selects Global.Instance. Any other id is
								// treated as an item key built from the item's ID.
								if (id == "global")
								{
									// Global全局对象按钮
									string btnName = jobj["btnName"].ToString();
									Type type = Global.Instance.GetType();
									PropertyInfo ps = type.GetProperty("PropertyShow", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
									if (ps != null)
									{
										bool catchOne = false;
										PropertyDetailCollection psVal = ps.GetValue(null) as PropertyDetailCollection;
										// A detail matches when btnName equals its ButtonName, its
										// Keyname or its Name. Only the first match in the Map's
										// enumeration order is used. For example, btnName "Reset"
										// matches a detail whose ButtonName is Reset even when its
										// Name differs.
										var kv = psVal.Map.Where(x => (x.Value.ButtonName == btnName || x.Value.Keyname == btnName) || x.Value.Name == btnName).FirstOrDefault();
										// When nothing matches, FirstOrDefault returns a default
										// pair whose Value is null, so this test is how the code
										// tells a match from no match.
										if (kv.Value != null)
										{
											catchOne = true;
											var detail = kv.Value;
                                            // The button's function runs through ThreadInvoker on
                                            // the UI thread, with the target and its detail. A
                                            // detail with no ButtonFunc does nothing.
                                            ThreadInvoker.Instance.RunByUiThread(() =>
                                            {
                                                if (detail.ButtonFunc != null)
                                                    detail.ButtonFunc(Global.Instance, detail);
                                            });
                                        }
									}
									// OK is returned whether or not a button matched, and also
									// when Global has no PropertyShow.
									return Results.Ok();
								}
								else
								{
									// Item自己对象按钮
									IItem item = Global.Instance.CurrentNetwork.Items.Where(x => "id" + x.ID.ToString().Replace("-", "") == id).FirstOrDefault();
									// btnName is required. Without it this line throws before the
									// item check, and the outer catch answers with a problem.
									string btnName = jobj["btnName"].ToString();
									if (item != null)
									{
										ISDrawing view = item.View;
										Type type = item.GetType();
										// The item's own type is searched first. Its matched
										// ButtonFunc receives the item as its target.
										PropertyInfo ps = type.GetProperty("PropertyShow", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
										if (ps != null)
										{
											bool catchOne = false;
											PropertyDetailCollection psVal = ps.GetValue(null) as PropertyDetailCollection;
											var kv = psVal.Map.Where(x => (x.Value.ButtonName == btnName || x.Value.Keyname == btnName) || x.Value.Name == btnName).FirstOrDefault();
											if (kv.Value != null)
											{
												catchOne = true;
												var detail = kv.Value;
                                                ThreadInvoker.Instance.RunByUiThread(() =>
                                                {
                                                    if (detail.ButtonFunc != null)
                                                        detail.ButtonFunc(item, detail);
                                                });
                                            }
											// The view's buttons are searched only when the item
											// type has a PropertyShow and none of its entries
											// matched. A matched view button receives the view as
											// its target.
											if(!catchOne)
											{
												type = view.GetType();
												ps = type.GetProperty("PropertyShow", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
												if (ps != null)
												{
													psVal = ps.GetValue(null) as PropertyDetailCollection;
													kv = psVal.Map.Where(x => (x.Value.ButtonName == btnName || x.Value.Keyname == btnName) || x.Value.Name == btnName).FirstOrDefault();
													if (kv.Value != null)
													{
														catchOne = true;
														var detail = kv.Value;
                                                        ThreadInvoker.Instance.RunByUiThread(() =>
                                                        {
                                                            if (detail.ButtonFunc != null)
                                                                detail.ButtonFunc(view, detail);
                                                        });
                                                    }
												}
											}
										}
										// These steps run after the button has been handed to
										// RunByUiThread, whether or not one matched. If
										// RunByUiThread defers the call, they can run before the
										// button's function.
										view.ForceCalcAreaLocks = true;
										view.CalcBound();
										view.SafeInvalidate();
										return Results.Ok();
									}
									else
										return Results.Problem("找不到对象", "moveUIObject", 400, "错误");
								}
							}
							else
								return Results.Problem("找不到对象", "moveUIObject", 400, "错误");
                        }
                    // 传入属性的结构体来设定属性
                    case SendInfoEnum.setMultiProperties:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            // A missing id gives a problem here, unlike most cases, which break to
                            // OK.
                            if (jobj["id"] != null)
                            {
                                string id = jobj["id"].ToString();
                                IItem item = Global.Instance.CurrentNetwork.Items.Where(x => "id" + x.ID.ToString().Replace("-", "") == id).FirstOrDefault();
                                if (item != null)
                                {
                                    ISDrawing view = item.View;

                                    Type itemType = item.GetType();
                                    Type viewType = view.GetType();
                                    if (jobj["propertiesModel"] != null)
                                    {
                                        // propertiesModel can be a nested object or a string that
                                        // holds one. Each key names a property on the item. For
                                        // example, {"propertiesModel":{"Foo":2}} sets the item's
                                        // public property Foo to the text 2 converted to Foo's
                                        // type.
                                        JObject propertiesModel = JObject.Parse(jobj["propertiesModel"].ToString());
                                        foreach (KeyValuePair<string, JToken> property in propertiesModel)
                                        {
                                            try
                                            {
                                                var name = property.Key;
                                                // Only public instance properties with a public
                                                // setter are used. The name lookup is
                                                // case-sensitive. Keys that name nothing settable
                                                // are skipped without any error.
                                                PropertyInfo propertyInfo = itemType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                                                if (propertyInfo == null || propertyInfo.GetSetMethod() == null)
                                                    continue;
                                                // The value's text is converted to the property's
                                                // type by the ToObject extension. A failed
                                                // conversion or a setter that throws skips only this
                                                // key.
                                                propertyInfo.SetValue(item, property.Value.ToString().ToObject(propertyInfo.PropertyType));
                                            }
                                            catch { }
                                        }
                                    }
                                    if (jobj["propertiesView"] != null)
                                    {
                                        // The view keys are applied after the item keys, with the
                                        // same lookup and conversion rules.
                                        JObject propertiesView = JObject.Parse(jobj["propertiesView"].ToString());
                                        foreach (KeyValuePair<string, JToken> property in propertiesView)
                                        {
                                            try
                                            {
                                                var name = property.Key;
                                                PropertyInfo propertyInfo = viewType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                                                if (propertyInfo == null || propertyInfo.GetSetMethod() == null)
                                                    continue;
                                                propertyInfo.SetValue(view, property.Value.ToString().ToObject(propertyInfo.PropertyType));
                                            }
                                            catch { }
                                        }
                                    }
                                    
                                    // This is the same bound recalculation and invalidation as
                                    // moveUIObject, run once after all writes. It runs even when
                                    // no key matched.
                                    view.ForceCalcAreaLocks = true;
                                    view.CalcBound();
                                    view.SafeInvalidate();
                                    return Results.Ok();
                                }
                                else
                                    return Results.Problem("找不到对象", "moveUIObject", 400, "错误");
                            }
                            else
                                return Results.Problem("找不到对象", "moveUIObject", 400, "错误");
                        }
                    // 强行结束任务
                    case SendInfoEnum.forceTaskDone:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            // Without agvName the case breaks to OK. When the AGV is found,
                            // TaskKillAll is called on it.
                            if (jobj["agvName"] != null)
                            {
                                string agvName = jobj["agvName"].ToString();
                                IAgv agv = API.GetAgv(agvName);
                                if (agv != null)
                                    agv.TaskKillAll();
                                else
                                    return Results.Problem("找不到Agv", "move", 400, "错误");
                            }
                            break;
                        }
                    // 强行重新导航
                    case SendInfoEnum.renavigate:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

							if (jobj["agvName"] != null)
                            {
                                // When the AGV is found, KillAllRoute is called on it with true as
                                // given. A missing agvName breaks to OK.
                                string agvName = jobj["agvName"].ToString();
                                IAgv agv = API.GetAgv(agvName);
                                if (agv != null)
                                    agv.KillAllRoute(true);
                                else
                                    return Results.Problem("找不到Agv", "move", 400, "错误");
                            }
                            break;
                        }
                        // 把对象上面的全部容器取下
                    case SendInfoEnum.takeAllCargo:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["agvName"] != null)
                            {
                                // When the AGV is found, it is passed to API.TakeAll. A missing
                                // agvName breaks to OK.
                                string agvName = jobj["agvName"].ToString();
                                IAgv agv = API.GetAgv(agvName);
                                if (agv != null)
                                    API.TakeAll(agv);
                                else
                                    return Results.Problem("找不到Agv", "move", 400, "错误");
                            }
                            break;
                        }
                    // 仿真在AGV上放下一个托盘
                    case SendInfoEnum.placePallet:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["agvName"] != null)
                            {
                                string agvName = jobj["agvName"].ToString();
                                IAgv agv = API.GetAgv(agvName);
                                if (agv != null)
                                {
                                    // A null CargoAreas makes the count null, and the comparison
                                    // with 0 is then false. An AGV with no cargo areas therefore
                                    // gets nothing placed and still answers OK.
                                    if (agv.CargoAreas?.Count > 0)
                                    {
                                        ICargoArea firstCargoArea = agv.CargoAreas.FirstOrDefault();
                                        // Only the first cargo area is used, even when there are
                                        // several. The container placed is the first registered
                                        // ContainerInfo whose DefaultType is Pallet. When there is
                                        // none, nothing is placed.
                                        ContainerInfo container = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.Pallet).FirstOrDefault();
                                        if(container != null)
                                            API.ContainerPlace(firstCargoArea, container);
                                    }
                                }
                                else
                                    return Results.Problem("找不到Agv", "move", 400, "错误");
                            }
                            break;
                        }
                    // 仿真在AGV上放下一个料箱
                    case SendInfoEnum.placeCargoBox:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["agvName"] != null)
                            {
                                string agvName = jobj["agvName"].ToString();
                                IAgv agv = API.GetAgv(agvName);
                                if (agv != null)
                                {
                                    if (agv.CargoAreas?.Count > 0)
                                    {
                                        ICargoArea firstCargoArea = agv.CargoAreas.FirstOrDefault();
                                        // This is the same as the pallet case but picks the first
                                        // ContainerInfo with DefaultType CargoBox.
                                        ContainerInfo container = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.CargoBox).FirstOrDefault();
                                        if (container != null)
                                            API.ContainerPlace(firstCargoArea, container);
                                    }
                                }
                                else
                                    return Results.Problem("找不到Agv", "move", 400, "错误");
                            }
                            break;
                        }
                    // 仿真在AGV上放下一个料车
                    case SendInfoEnum.placeCargoCar:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["agvName"] != null)
                            {
                                string agvName = jobj["agvName"].ToString();
                                IAgv agv = API.GetAgv(agvName);
                                if (agv != null)
                                {
                                    if (agv.CargoAreas?.Count > 0)
                                    {
                                        ICargoArea firstCargoArea = agv.CargoAreas.FirstOrDefault();
                                        // This is the same as the pallet case but picks the first
                                        // ContainerInfo with DefaultType CargoCar.
                                        ContainerInfo container = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.CargoCar).FirstOrDefault();
                                        if (container != null)
                                            API.ContainerPlace(firstCargoArea, container);
                                    }
                                }
                                else
                                    return Results.Problem("找不到Agv", "move", 400, "错误");
                            }
                            break;
                        }
                    // 仿真把站点上面的全部容器取下
                    case SendInfoEnum.takeAllCargoStation:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["mark"] != null)
                            {
                                string mark = jobj["mark"].ToString();
                                // Station cases read the station from mark and resolve it with
                                // API.GetStation. A missing mark breaks to OK.
                                IStation station = API.GetStation(mark);
                                if (station != null)
                                    API.TakeAll(station);
                                else
                                    return Results.Problem("找不到站点", "move", 400, "错误");
                            }
                            break;
                        }
                    // 仿真在站点上放下一个托盘
                    case SendInfoEnum.placePalletStation:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["mark"] != null)
                            {
                                string mark = jobj["mark"].ToString();
                                IStation station = API.GetStation(mark);
                                if (station != null)
                                {
                                    // Same null-safe count check as the AGV version: a station
                                    // with no cargo areas gets nothing placed.
                                    if (station.CargoAreas?.Count > 0)
                                    {
                                        ICargoArea firstCargoArea = station.CargoAreas.FirstOrDefault();
                                        // Places into the station's first cargo area the first
                                        // ContainerInfo whose DefaultType is Pallet, if one
                                        // exists.
                                        ContainerInfo container = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.Pallet).FirstOrDefault();
                                        if (container != null)
                                            API.ContainerPlace(firstCargoArea, container);
                                    }
                                }
                                else
                                    return Results.Problem("找不到站点", "move", 400, "错误");
                            }
                            break;
                        }
                    // 仿真在站点上放下一个料箱
                    case SendInfoEnum.placeCargoBoxStation:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["mark"] != null)
                            {
                                string mark = jobj["mark"].ToString();
                                IStation station = API.GetStation(mark);
                                if (station != null)
                                {
                                    if (station.CargoAreas?.Count > 0)
                                    {
                                        ICargoArea firstCargoArea = station.CargoAreas.FirstOrDefault();
                                        // Places into the station's first cargo area the first
                                        // ContainerInfo whose DefaultType is CargoBox, if one
                                        // exists.
                                        ContainerInfo container = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.CargoBox).FirstOrDefault();
                                        if (container != null)
                                            API.ContainerPlace(firstCargoArea, container);
                                    }
                                }
                                else
                                    return Results.Problem("找不到站点", "move", 400, "错误");
                            }
                            break;
                        }
                    // 仿真在站点上放下一个料车
                    case SendInfoEnum.placeCargoCarStation:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

                            if (jobj["mark"] != null)
                            {
                                string mark = jobj["mark"].ToString();
                                IStation station = API.GetStation(mark);
                                if (station != null)
                                {
                                    if (station.CargoAreas?.Count > 0)
                                    {
                                        ICargoArea firstCargoArea = station.CargoAreas.FirstOrDefault();
                                        // Places into the station's first cargo area the first
                                        // ContainerInfo whose DefaultType is CargoCar, if one
                                        // exists.
                                        ContainerInfo container = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.DefaultType == ContainerInfo.DefaultTypeEnum.CargoCar).FirstOrDefault();
                                        if (container != null)
                                            API.ContainerPlace(firstCargoArea, container);
                                    }
                                }
                                else
                                    return Results.Problem("找不到站点", "move", 400, "错误");
                            }
                            break;
                        }
                       // 从空闲在线的Agv中找出最近的一台来请求
				   case SendInfoEnum.getAgvCome:
                        {
							AuthorityEntity authority = GetAuthority(req);
							if(authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Modify))
							{
								return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
							}
							JObject jobj = await CommuHelper.ToJObject(req);

							if (jobj["station"] != null)
                            {
                                // The same station text is used twice: once for the lookup here
                                // and again for GoTo in the callback.
                                string stationName = jobj["station"].ToString();
                                IStation station = API.GetStation(stationName);
								if (station != null)
								{
									// The candidates are the AGVs that API.GetFreeOnlineAgv
									// returns from API.Agvs, collected into a list. An empty list
									// gives a problem before any distance is computed.
									List<IAgv> agvs = API.GetFreeOnlineAgv(API.Agvs).ToList();
									if(agvs.Count > 0)
									{
										// GetShortest receives the candidates, the station and a
										// callback. A null AGV in the callback means none was
										// chosen, and nothing is sent. The OK that follows reports
										// only that the search was started, not that an AGV was
										// dispatched.
										API.GetShortest(agvs, station, agvGet =>
										{
											if (agvGet == null)
												return;

											agvGet.GoTo(stationName);
										});
									}
									else
										return Results.Problem("找不到合适的Agv", "getAgvCome", 400, "错误");
								}
								else
									return Results.Problem("找不到站点", "getAgvCome", 400, "错误");
							}
							else
								return Results.Problem("没有站点信息", "getAgvCome", 400, "错误");
                        }
                        // Reached only after GetShortest has been called, because every other path
                        // through this case returns a problem.
                        break;
                }

            }
            catch (Exception ex)
            {
                // The exception's message becomes the problem detail, with instance setInfo and
                // status 400. This covers every case, including exceptions thrown during body
                // parsing.
                return Results.Problem(ex.Message, "setInfo", 400, "错误");
            }

            // Reached by every case that breaks, including lookups that found nothing to change.
            return Results.Ok();
        }
    }
}
