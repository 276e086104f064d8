/*
 * Registers the embedded web server's HTTP routes on an ASP.NET Core WebApplication. A login flow
 * stores the user name and password in the session, and later handlers re-verify them through
 * Global.Instance.AuthorityVerify. An editor reads and writes page files under two view folders.
 * The 3D web view posts selections and sizes that are forwarded to UI objects. Many read endpoints
 * serialize the shared Global.Instance model (AGVs, stations, paths, pictures, storages, tables)
 * into JSON text. Work that touches WPF objects goes through ThreadInvoker.Instance.RunByUiThread,
 * and three private helpers screen the SQL text and file paths that handlers build from request
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Net.NetworkInformation;
using BradeZo.Modules;
using static BradeZo.Viewer.View.DrawingAsset;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.IO;
using BradeZo.Modules.Database;
using System.Net.Mail;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Forms;
using BradeZo.Model.Commu;
using System.Windows.Media.Effects;
using HttpContext = Microsoft.AspNetCore.Http.HttpContext;
using HttpResponse = Microsoft.AspNetCore.Http.HttpResponse;
using BradeZo.Viewer.View.Controls;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Commu;
using System.IO.Ports;
using BradeZo.Modules.BSFrame;
using BradeZo.Model;
using static BradeZo.Modules.Database.DDatabaseHelper;
using QRCoder;
using BradeZo.Modules.UserDefineWindow;
using System.Windows.Media.Media3D;
using System.Windows.Input.Manipulations;
using Microsoft.AspNetCore.StaticFiles;
using System.Xml.Linq;
using BradeZo.Viewer.View;
using BradeZo.Modules.LikeRedis;
using AvalonDock.Layout;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using Modbus.Device;
using System.Data.SqlTypes;
using System.Data.SQLite;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.HttpResults;
using Newtonsoft.Json;
using BradeZo;
using Swashbuckle.AspNetCore.Filters;
using System.Xaml;
using System.Windows.Threading;
using BradeZo.Modules.Property;
using static BradeZo.Viewer.View.Controls.PictureView;
using Microsoft.Win32.SafeHandles;
using System.Drawing.Printing;
using Microsoft.CodeAnalysis;
using System.Reflection.PortableExecutable;
using Newtonsoft.Json.Serialization;
using System.Windows.Ink;
using System.Windows.Media.TextFormatting;
using Microsoft.AspNetCore.Session;
using System.Printing;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Dispatch;
using BradeZo.View.Widgets;
using SKPath = SkiaSharp.SKPath;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class HttpServer
    {
        /// <summary>
        /// Accepts a name for splicing into SQL text when it is non-empty and made entirely of word
        /// characters and dots. "Orders.Date" passes, while "a b" or "x;y" fails. The table
        /// endpoint runs it on search fields, the date field and the sort column before building
        /// where and order clauses.
        /// </summary>
        private static bool IsSqlName(string name)
        {
            // The ^ and $ anchors force the whole string to match. In .NET regex, \w also matches
            // Unicode letters, digits and underscore, so non-ASCII column names are accepted.
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[\w\.]+$");
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal: O'Brien
        /// becomes O''Brien. A null input returns null through the null-conditional operator, and
        /// string.Format later renders that null as empty text.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Decides whether path lies under baseDir by comparing absolute forms. GetFullPath
        /// collapses ".." segments, so "views\Samples\..\..\x.txt" resolves to a location outside
        /// Samples and the check fails.
        /// </summary>
        private static bool IsInsideFolder(string path, string baseDir)
        {
            try
            {
                var full = System.IO.Path.GetFullPath(path);
                var root = System.IO.Path.GetFullPath(baseDir);
                // The trailing separator matters: without it, a sibling folder such as
                // "PagesDictionaryOld" would pass a prefix test against "PagesDictionary".
                if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    root += System.IO.Path.DirectorySeparatorChar;
                // The comparison ignores case to match Windows file-name rules, so "VIEWS\samples"
                // and "views\Samples" count as the same folder.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // GetFullPath throws on empty input or illegal characters, and any such exception
                // is treated as "not inside".
                return false;
            }
        }

        /// <summary>
        /// Maps every route of this server onto app and has to run before the app starts serving
        /// requests. Handlers read context.Session, and ASP.NET Core throws on that property unless
        /// session middleware is configured on the pipeline. Tags given through WithTags group the
        /// routes in the generated API description.
        /// </summary>
        public void SystemHttpApi(WebApplication app)
        {
            // With both session keys present, the stored credentials are verified again on each
            // visit to the root. A valid pair jumps to the front-end root page; an invalid pair is
            // removed and the login page is served.
            app.MapGet("/", (HttpRequest req, HttpContext context) =>
            {
                #region 缓存cookie检测登录
                //做了个删除前端cookie的过程，对后台未验证的用户入口session进行redirect至登录界面
                if (context.Session.Keys.Contains("userName") && context.Session.Keys.Contains("password"))
                {
                    var userName = context.Session.GetString("userName");
                    var password = context.Session.GetString("password");
                    // Because verification happens per request rather than once at login, a
                    // password changed or removed since login sends the browser back to the login
                    // page on its next visit.
                    var pass = Global.Instance.AuthorityVerify(userName, password);
                    if (pass)
                        return Jump("FrontEnd/Root.html");
                    else
                    {
                        // Removing both keys means the next visit skips verification entirely and
                        // falls into the plain login-page branch below.
                        CommuHelper.RemoveSession(req, "userName");
                        CommuHelper.RemoveSession(req, "password");
                        // The login page is read from disk on every request, so edits to
                        // views\index.html show without a restart. A missing file throws and the
                        // request fails.
                        var htmlIndexcontent = File.ReadAllText(Associate.GetApplicationDirectory() + "\\views\\index.html");
                        return Results.Extensions.Html(htmlIndexcontent);
                    }
                }
                else
                {
                    var htmlIndexcontent = File.ReadAllText(Associate.GetApplicationDirectory() + "\\views\\index.html");
                    return Results.Extensions.Html(htmlIndexcontent);
                }
                #endregion
            }).WithTags("系统内部");

            // Verifies the posted form fields. On success both values go into the session, where
            // the root, menu and data handlers later re-read and re-verify them. On failure an
            // alert page is returned whose target is "/".
            app.MapPost("/login_process", async (HttpRequest req, HttpContext context) =>
            {
                // StringValues.ToString yields empty text for a missing field, so an absent
                // userName reaches AuthorityVerify as "" rather than null.
                string userName = req.Form["userName"].ToString();
                string password = req.Form["password"].ToString();
                var pass = Global.Instance.AuthorityVerify(userName, password);
                if (pass)
                {
                    CommuHelper.AddSession(req, "userName", userName);
                    CommuHelper.AddSession(req, "password", password);
                    return Jump("FrontEnd/Root.html");
                }
                return Alert("告警", "用户名或密码错误", "/");
            }).WithTags("系统内部");

            // Clears both session keys and redirects to "/". The permanent and preserveMethod
            // flags are false, so the browser follows with a GET, and the root handler then serves
            // the login page.
            app.MapPost("/exit_process", async (HttpRequest req, HttpContext context) =>
            {
                context.Session.Remove("userName");
                context.Session.Remove("password");
                return Results.Redirect("/",false,false);
            }).WithTags("系统内部");

            // RefreshPages runs once, here, between the login routes and the editor routes, before
            // any request can reach the handlers mapped below.
            RefreshPages();

            // Serves a page file to the editor when fn is GetFile. The answer is JSON with
            // "content" (the file text) and "row", the line last posted through SendFileInfo for
            // the same name, or 0. Any other fn value, or a file that fails the checks, gets an
            // empty 200.
            app.MapGet("/LeafEditor", async (HttpRequest req, HttpContext context) =>
            {
                string basePath = Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\";
                string baseSysPath = Associate.GetApplicationDirectory() + "\\views\\Samples\\";
                var fn = req.Query["fn"].ToString();
                if (fn == "GetFile")
                {
                    var fileName = req.Query["fileName"].ToString();
                    // File.Exists on the raw name picks the branch. A name that already points at
                    // an existing file, such as a full path into Samples, is used as given. A bare
                    // "page1.js" usually does not exist relative to the working directory, so it
                    // is looked up under PagesDictionary.
                    var inSysMenu = System.IO.File.Exists(fileName);
                    var fileNameTmp = inSysMenu ? fileName : basePath + fileName;
                    // The containment check runs on the resolved path. An existing file that lies
                    // outside both PagesDictionary and Samples yields the empty 200 instead of its
                    // content.
                    if (System.IO.File.Exists(fileNameTmp)
                        && (IsInsideFolder(fileNameTmp, basePath) || IsInsideFolder(fileNameTmp, baseSysPath)))
                    {
                        var fileString = System.IO.File.ReadAllText(fileNameTmp);
                        JObject jobj = new JObject();
                        jobj.Add(new JProperty("content", fileString));
                        // FileInfos is keyed by the name exactly as the client sent it, not by the
                        // resolved path. GetFile and SendFileInfo must therefore send the same
                        // string for the stored row to be found.
                        var row = 0; if (FileInfos.ContainsKey(fileName)) row = FileInfos[fileName];
                        jobj.Add(new JProperty("row", row));
                        return Results.Text(jobj.ToString());
                    }
                }

                return Results.Ok();
            }).WithTags("系统内部");

            // Receives notifications from the 3D web view, dispatched on the {type} segment. Every
            // branch answers 200 with no body, and an unknown type also falls through to the final
            // 200.
            app.MapPost("/_3d/info/{type}", async (string type, HttpRequest req, HttpContext context) =>
            {
                if (type == "curMeshSelect")
                {
                    var curMesh = req.Form["curMesh"].ToString();
                    if (!string.IsNullOrEmpty(curMesh))
                    {
                        // The null test and the SetSelection call both sit inside the UI-thread
                        // delegate, so the viewer is checked and used on the thread that owns it
                        // rather than on the request thread.
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            if (Global.Instance.Current3DViewer != null)
                                Global.Instance.Current3DViewer.SetSelection(curMesh);
                        });
                    }

                    return Results.Ok();
                }
                else if (type == "_3d_camera")
                {
                    // A null result from AsJObject leaves any existing camera cookie unchanged.
                    var jobj = await context.AsJObject();
                    if (jobj != null)
                    {
                        // The camera JSON round-trips through a cookie: the mapInfo branch of
                        // /api/info parses req.Cookies["_3d_camera"] and hands it back to the page
                        // as a JSON object.
                        CommuHelper.AddCookies(req, "_3d_camera", jobj.ToString());
                    }

                    return Results.Ok();
                }
                else if (type == "curFrameItemSetting")
                {
                    var frameItem = req.Form["frameItem"].ToString();
                    var infos = req.Form["infos"].ToString();
                    if (!string.IsNullOrEmpty(frameItem))
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            // ConfirmFrameItem receives the raw infos text; an empty infos field
                            // is passed through as "" because only frameItem is tested.
                            if (Global.Instance.Current3DViewer != null)
                                Global.Instance.Current3DViewer.ConfirmFrameItem(frameItem, infos);
                        });
                    }

                    return Results.Ok();
                }
                else if (type == "curModuleSize")
                {
                    var image = req.Form["image"].ToString();
                    var module = req.Form["module"].ToString();
                    var x = Convert.ToDouble(req.Form["x"].ToString());
                    var y = Convert.ToDouble(req.Form["y"].ToString());
                    var z = Convert.ToDouble(req.Form["z"].ToString());
                    // The mesh-name list is stored whenever a module owner exists, even when the
                    // module check below does not match. Any error while storing it is swallowed
                    // so the size caching can still proceed.
                    try
                    {
                        if (Global.Instance.Current3DModuleOwner != null)
                            Global.Instance.Current3DModuleOwner._3DModuleMeshNames = req.Form["names"].ToString();
                    }
                    catch { }
                    if (Global.Instance.Current3DModuleOwner != null)
                    {
                        // Sizes are accepted only when the posted module equals the one currently
                        // viewed, so a late reply for a module the user has already left is
                        // ignored.
                        if (Global.Instance.CurrentModuleViewPath == module)
                        {
                            Global.Instance.Current3DModuleOwner._3DModuleImageCache = image;
                            // The axes are mapped as x to width, z to length and y to height. For
                            // example, x=2, y=3, z=4 caches width 2, length 4 and height 3.
                            Global.Instance.Current3DModuleOwner._3DModuleWidthCache = x;
                            Global.Instance.Current3DModuleOwner._3DModuleLengthCache = z;
                            Global.Instance.Current3DModuleOwner._3DModuleHeightCache = y;
                            // The refresh flag is raised before the invalidate call, so the redraw
                            // it triggers finds the new image and sizes already in place.
                            Global.Instance.Current3DModuleOwner._3DModuleRefreshFlag = true;
                            Global.Instance.Current3DModuleOwner.SafeInvalidate();
                            return Results.Ok();
                        }
                    }
                }

                return Results.Ok();
            });

            // Dispatches editor actions on the fn query value: WriteFile, CompileFile,
            // SendFileInfo, QASelection and UseJson. Only WriteFile and CompileFile return early.
            // The others fall through to the final empty 200.
            app.MapPost("/LeafEditor", async (HttpRequest req, HttpContext context) =>
            {
                string basePath = Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\";
                string baseSysPath = Associate.GetApplicationDirectory() + "\\views\\Samples\\";
                var fn = req.Query["fn"].ToString();
                if (fn == "WriteFile")
                {
                    // The shell's own editor windows post from this machine without a login; other
                    // clients need a logged-in session.
                    var remoteIp = context.Connection.RemoteIpAddress;
                    // Local origin means a loopback address, or a remote address equal to the
                    // connection's own local address, so a same-host request that arrives through
                    // the machine's LAN address also counts.
                    var fromThisMachine = remoteIp != null && (System.Net.IPAddress.IsLoopback(remoteIp) || remoteIp.Equals(context.Connection.LocalIpAddress));
                    // A non-local request with no valid session receives an empty 200 and nothing
                    // is written.
                    if (!fromThisMachine && (!context.Session.Keys.Contains("userName") || !context.Session.Keys.Contains("password")
                        || !Global.Instance.AuthorityVerify(context.Session.GetString("userName"), context.Session.GetString("password"))))
                        return Results.Ok();
                    var fileName = req.Form["fileName"].ToString();
                    var inSysMenu = System.IO.File.Exists(fileName);
                    var file = req.Form["file"].ToString();
                    // GetFileInfo receives the posted content before the path checks, so it runs
                    // even when the write itself is refused below.
                    GetFileInfo(file);
                    var fileNameTmp = (inSysMenu ? fileName : basePath + fileName)!;
                    // Because File.Exists must hold, WriteFile only overwrites existing pages and
                    // never creates a new file. The same two-folder containment rule as GetFile
                    // applies to the resolved path.
                    if (fileName != null && System.IO.File.Exists(fileNameTmp)
                        && (IsInsideFolder(fileNameTmp, basePath) || IsInsideFolder(fileNameTmp, baseSysPath)))
                    {
                        System.IO.File.WriteAllText(fileNameTmp, file);
                        // After the disk write, any handler attached to WriteEditorFileAction is
                        // invoked with the resolved path and the new text.
                        WriteEditorFileAction?.Invoke(fileNameTmp, file);
                        return Results.Ok();
                    }
                }

                if (fn == "CompileFile")
                {
                    // Clears the main window's web cache, refreshes it, and refreshes every
                    // user-defined window viewer. All three run on the UI thread so the edited
                    // pages are reloaded from disk.
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        Global.MainWin.Web_ClearCache_Click(null, null);
                        Global.MainWin.Web_Refresh_Click(null, null);
                        API.UserDefineWindowViewers.Foreach((viewer) => { viewer.Refresh(); });
                    });
                    return Results.Ok();
                }

                if (fn == "SendFileInfo")
                {
                    var fileName = req.Form["fileName"].ToString();
                    var inSysMenu = System.IO.File.Exists(fileName);
                    // The posted line is converted to an int and stored under the file name,
                    // replacing an earlier value. GetFile later returns it as "row" so the editor
                    // can reopen at that line.
                    var line = req.Form["line"].ToString().ToObject<int>();
                    if (!FileInfos.ContainsKey(fileName)) FileInfos.Add(fileName, line);
                    else FileInfos[fileName] = line;
                }

                // Points the helper window at the selected text. An existing helper window is
                // activated and its tree item is selected. Otherwise a new window is created with
                // the text in TagString and then shown.
                if (fn == "QASelection")
                {
                    var text = req.Form["text"].ToString();
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        if (Global.Instance.LeafHelperWin != null)
                        {
                            Global.Instance.LeafHelperWin.Activate();
                            Global.Instance.LeafHelperWin.SelectTreeItem(text);
                        }
                        else
                        {
                            var win = new LeafHelperWin();
                            win.TagString = text;
                            win.Show();                            
                        }
                    });
                }

                if (fn == "UseJson")
                {
                    var text = req.Form["text"].ToString();
                }

                return Results.Ok();
            }).WithTags("系统内部");

            // Returns the menu JSON held in MenusJarr, or "[]" when it is null, to a verified
            // session. Sessions without keys or with failing credentials are redirected to "/".
            app.MapGet("/view/GetMenus", async (HttpRequest req, HttpContext context) =>
            {
                if (context.Session.Keys.Contains("userName") && context.Session.Keys.Contains("password"))
                {
                    var _userName = context.Session.GetString("userName");
                    var _password = context.Session.GetString("password");
                    var pass = Global.Instance.AuthorityVerify(_userName, _password);
                    if (pass)
                        return Results.Text((MenusJarr == null ? "[]" : MenusJarr.ToString()!)!);
                    else
                        return Results.Redirect("/",false,false);
                }
                else
                    return Results.Redirect("/", false, false);
            }).WithTags("系统内部");

            // Turns a .js page path into the relative URL of its .html counterpart and returns
            // that URL as text. Example: "/a/b/page.js" that is not a system menu loses its
            // leading slash, has two slashes, and becomes
            // "../../../PagesDictionary/a/b/page.html".
            app.MapGet("/view/JumpPage", async (HttpRequest req, HttpContext context) =>
            {
                var page = req.Query["page"].ToString();
                var name = req.Query["name"].ToString();
                if (page == "" || page == null)
                    return Jump("/pages/noOpen.html");
                if (page.EndsWith(".js"))
                {
                    // Membership in SysMenus is tested on the page string before the leading slash
                    // is stripped, so entries have to match the query value character for
                    // character.
                    var inSysMenu = SysMenus.Where(x => x["page"].ToString() == page).Any();
                    if (page.StartsWith('/')) page = page.Substring(1);
                    // One "../" per remaining slash climbs out of the page's own subfolders. The
                    // extra "../" added below climbs one more level to the folder that holds both
                    // Samples and PagesDictionary.
                    var count = page.Where((x) => x == '/').Count();
                    var tmpStr = "";
                    for (var i = 0; i < count; i++)
                    {
                        tmpStr += "../";
                    }

                    var dir = inSysMenu ? "Samples" : "PagesDictionary";
                    // The slice drops the three-character ".js" suffix before ".html" is appended:
                    // "a/b/page.js" becomes "a/b/page.html".
                    var pageConv = tmpStr + "../" + dir + "/" + page.Substring(0, page.Length - 3) + ".html";
                    return Results.Text(pageConv);
                }

                return Jump("/pages/noOpen.html");

            }).WithTags("系统内部");

            // The command routes bind to the GetInfo and SetInfo method groups instead of inline
            // lambdas, so their parameters are bound from those methods' signatures.
            app.MapGet("/api/command/{info}", GetInfo).WithTags("公开API");
            app.MapPost("/api/command/{info}", SetInfo).WithTags("公开API");
            // Serves an LRedis list as a paged table. Each item is read at index 3 as date, at
            // index 2 as objName and at index 1 as record. The rows are then sorted, searched,
            // date-filtered and paged, in that order.
            app.MapGet("/api/data/lredis/{tblName}", async (string tblName, HttpRequest req, HttpContext context) =>
            {
                try
                {
                    if (context.Session.Keys.Contains("userName") && context.Session.Keys.Contains("password"))
                    {
                        var _userName = context.Session.GetString("userName");
                        var _password = context.Session.GetString("password");
                        var pass = Global.Instance.AuthorityVerify(_userName, _password);
                        if (!pass)
                            return Results.Ok();
                    }
                    else
                        return Results.Ok();

                    // GetTableQueryInfo gathers the paging, sort, search and date parameters from
                    // the request into one object used by every step below.
                    var info = Leaf2Helper.GetTableQueryInfo(req);
                    if (!string.IsNullOrEmpty(tblName))
                    {
                        var l = LHelper.GetList(tblName)?.ToList();
                        if (l != null)
                        {
                            JArray jarr = new JArray();

                            JObject jobjTmp = new JObject();
                            foreach (var item in l)
                            {
                                var date = LHelper.ToJsonValue<string>(item, 3);
                                var objName = LHelper.ToJsonValue<string>(item, 2);
                                var record = LHelper.ToJsonValue<string>(item, 1);
                                jobjTmp = new JObject
                                {
                                    new JProperty("date", date),
                                    new JProperty("objName", objName),
                                    new JProperty("record", record),
                                };
                                jarr.Add(jobjTmp);
                            }

                            if (!string.IsNullOrEmpty(info.SortBy))
                            {
                                if (info.Order == "asc")
                                {
                                    // Sorting compares the string forms, so numeric text orders
                                    // lexically ("10" before "9"). Only "asc" and "dsc" change the
                                    // order; any other value leaves the list order as read.
                                    var arr = jarr.OrderBy(x => x[info.SortBy].ToString()).ToArray();
                                    jarr = new JArray(arr);
                                }
                                else if (info.Order == "dsc")
                                {
                                    var arr = jarr.OrderByDescending(x => x[info.SortBy].ToString()).ToArray();
                                    jarr = new JArray(arr);
                                }
                            }

                            if (!string.IsNullOrEmpty(info.Search))
                            {
                                // Search is a case-insensitive substring match against all three
                                // values of a row, so "err" matches a record "Error 5" or an
                                // objName "ERR_AGV".
                                var arr = jarr
                                    .Where(x => (x as JObject).Values().Where(y => y.ToString().ToLower().Contains(info.Search.ToLower())).Any())
                                    .ToArray();
                                jarr = new JArray(arr);
                            }
                            // The literal text "undefined", which a JavaScript client sends for an
                            // unset field, is treated as no date.
                            info.StartDate = info.StartDate == "undefined" ? "" : info.StartDate;
                            info.EndDate = info.EndDate == "undefined" ? "" : info.EndDate;
                            if (!string.IsNullOrEmpty(info.StartDate) && !string.IsNullOrEmpty(info.EndDate))
                            {
                                // Both bounds are exclusive. A row dated exactly at StartDate or
                                // EndDate is dropped, unlike the SQL table endpoint, whose bounds
                                // are inclusive.
                                var arr = jarr
                                    .Where(x => Leaf2Helper.ToDate(x["date"]) > Leaf2Helper.ToDate(info.StartDate) && Leaf2Helper.ToDate(x["date"]) < Leaf2Helper.ToDate(info.EndDate)).ToArray();
                                jarr = new JArray(arr);
                            }
                            else if (!string.IsNullOrEmpty(info.StartDate) && string.IsNullOrEmpty(info.EndDate))
                            {
                                var arr = jarr
                                    .Where(x => Leaf2Helper.ToDate(x["date"]) > Leaf2Helper.ToDate(info.StartDate)).ToArray();
                                jarr = new JArray(arr);
                            }
                            else if (string.IsNullOrEmpty(info.StartDate) && !string.IsNullOrEmpty(info.EndDate))
                            {
                                var arr = jarr
                                    .Where(x => Leaf2Helper.ToDate(x["date"]) < Leaf2Helper.ToDate(info.EndDate)).ToArray();
                                jarr = new JArray(arr);
                            }

                            // The total is taken after filtering and before paging, so the client
                            // receives the number of matching rows across all pages.
                            var count = jarr.Count();
                            //分页----------------
                            var pageItems = jarr.Skip((info.PageIndex - 1) * info.PageSize).Take(info.PageSize).ToArray();
                            jarr = new JArray(pageItems);
                            // ToClient packs the page of rows together with the total count into
                            // the response shape the table component reads.
                            return Leaf2Helper.ToClient(jarr, count);
                        }
                    }
                }
                catch (Exception ex) { }

                // Any exception thrown while reading, sorting or filtering is caught above and
                // also ends here as an empty 200.
                return Results.Ok();
            }).WithTags("灵风工具API");

            // Asks the main window to run ActiveScript on the UI thread. Exceptions raised while
            // scheduling are ignored, and the caller gets 200 either way.
            app.MapGet("/DebuggerExit",async (HttpRequest req, HttpContext context) => 
            {
                try
                {
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        Global.MainWin.ActiveScript();
                    });
                }
                catch { }
                return Results.Ok();
            });

            // Data endpoint for verified sessions. lredis returns current values by name, and
            // chart returns series for charts. lredisOperate and other types end in an empty 200.
            app.MapGet("/api/data/{type}", async (string type, HttpRequest req, HttpContext context) =>
            {
                if (context.Session.Keys.Contains("userName") && context.Session.Keys.Contains("password"))
                {
                    var _userName = context.Session.GetString("userName");
                    var _password = context.Session.GetString("password");
                    var pass = Global.Instance.AuthorityVerify(_userName, _password);
                    if (!pass)
                        return Results.Ok();
                }
                else
                    return Results.Ok();
                if (type == "lredis")
                {
                    // When the parameter is repeated, StringValues.ToString joins the values with
                    // commas, so "dataNames[]=a&dataNames[]=b" becomes "a,b" and the split below
                    // recovers both names.
                    var dataString = req.Query["dataNames[]"].ToString();
                    JObject jobj = new JObject();
                    if (!string.IsNullOrEmpty(dataString))
                    {
                        var splits = dataString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var name in splits)
                        {
                            // Skipping duplicates matters because JObject.Add throws when a
                            // property name already exists.
                            if (jobj.ContainsKey(name))
                                continue;
                            // Names that TryRead2 cannot resolve are left out, so the result holds
                            // only readable values. Conversion errors for a single value are
                            // swallowed and that value is omitted.
                            if (LHelper.TryRead2(name, out object value))
                            {
                                try { jobj.Add(new JProperty(name, value.convertToString())); }
                                catch { }
                            }
                        }
                    }
                    return Results.Text(jobj.ToString());
                }
                else if (type == "lredisOperate")
                {
                    try
                    {
                    }
                    catch { }
                }
                else if (type == "chart")
                {
                    try
                    {
                        // The chart request carries a whole JSON object as the first query key,
                        // e.g. "?{...}", which is parsed directly. A request with no query string
                        // throws here, and the catch below turns it into an empty 200.
                        var dataString = req.Query.Keys.FirstOrDefault().ToString();
                        var jobj = JObject.Parse(dataString);
                        // Defaults: count -1 means every item, x and y read column 1, and mode
                        // starts as refresh. A missing info.mode throws, which also ends in the
                        // empty 200.
                        var count = -1;
                        var x = 1; var y = 1;
                        var mode = "refresh";
                        var name = jobj["name"]!.ToString();
                        if (jobj["info"]!["count"] != null)
                            count = jobj["info"]!["count"]!.ToObject<int>();
                        if (jobj["info"]!["x"] != null)
                            x = jobj["info"]!["x"]!.ToObject<int>();
                        if (jobj["info"]!["y"] != null)
                            y = jobj["info"]!["y"]!.ToObject<int>();
                        mode = jobj["info"]!["mode"]!.ToString();

                        JArray jarr = new JArray();

                        if (string.IsNullOrEmpty(mode) || mode == "refresh")
                        {
                            var l = LHelper.GetList(name)?.ToList();
                            if (l != null)
                            {
                                // TakeLast keeps the newest tail: with count 5 and an 8-item list,
                                // items 4 through 8 in list order remain.
                                if (count != -1) l = l.TakeLast(count).ToList();

                                JObject jobjTmp = new JObject();
                                foreach (var item in l)
                                {
                                    var xValue = LHelper.ToJsonValue<string>(item, x);
                                    var yValue = LHelper.ToJsonValue<string>(item, y);
                                    jobjTmp = new JObject()
                                    {
                                        new JProperty("x", xValue),
                                        new JProperty("y", yValue),
                                    };
                                    jarr.Add(jobjTmp);
                                }
                            }
                        }
                        else if (mode == "addNew")
                        {
                            // addNew sends only the last item of the list as a one-element array,
                            // for appending a single point to an existing chart.
                            var item = LHelper.GetList(name)?.Last;
                            if (item != null)
                            {
                                JObject jobjTmp = new JObject();
                                var xValue = LHelper.ToJsonValue<string>(item, x);
                                var yValue = LHelper.ToJsonValue<string>(item, y);
                                jobjTmp = new JObject()
                                {
                                    new JProperty("x", xValue),
                                    new JProperty("y", yValue),
                                };
                                jarr.Add(jobjTmp);
                            }
                        }
                        else if (mode == "merge")
                        {
                            // In merge mode, "name" is an array of list names. The y column of
                            // each list's last item is collected in name order into a flat array,
                            // and names with no list are skipped.
                            var jarrTmp = jobj["name"] as JArray;
                            var list = new List<LRedis.LikeRedisChainItem>();
                            if (jarrTmp?.Count > 0)
                            {
                                foreach (var jitem in jarrTmp)
                                {
                                    name = jitem.ToString();
                                    var item = LHelper.GetList(name)?.Last;
                                    if (item != null)
                                        list.Add(item);
                                }

                                foreach (var item in list)
                                {
                                    JObject jobjTmp = new JObject();
                                    var yValue = LHelper.ToJsonValue<string>(item, y);
                                    jarr.Add(yValue);
                                }
                            }
                        }
                        return Results.Text(jarr.ToString());
                    }
                    catch { }
                }
                return Results.Ok();
            }).WithTags("灵风工具API");

            // Pages a DataCenter table by turning query parameters into SQL fragments for
            // DataCenter.Query and DataCenter.QueryCount. The rows come back as JSON objects, one
            // property per column value.
            app.MapGet("/api/data/table/{tblName}", async (string tblName, HttpRequest req, HttpContext context) =>
            {
                if (context.Session.Keys.Contains("userName") && context.Session.Keys.Contains("password"))
                {
                    var _userName = context.Session.GetString("userName");
                    var _password = context.Session.GetString("password");
                    var pass = Global.Instance.AuthorityVerify(_userName, _password);
                    if (!pass)
                        return Results.Ok();
                }
                else
                    return Results.Ok();

                if (Global.Instance?.DataCenter != null)
                {
                    var info = Leaf2Helper.GetTableQueryInfo(req);
                    JArray jarr = new JArray();
                    ///field LIKE '%keyword%'
                    ///field1 LIKE '%keyword%' OR field2 LIKE '%keyword%'
                    ///(field1 LIKE '%keyword%' OR field2 LIKE '%keyword%') AND field3 BETWEEN 'value1' AND 'value2'
                    ///(field1 LIKE '%keyword%' OR field2 LIKE '%keyword%')
                    ///(field3 >= ‘value1’ AND field3 <= ‘value2’)
                    List<string> andWhere = new List<string>();
                    // With Fields [Name, Code] and Search ab'c, this yields "(Name like '%ab''c%'
                    // or Code like '%ab''c%')". Field names that fail IsSqlName are left out of
                    // the or-list.
                    var searchStr = string.IsNullOrEmpty(info.Search) ? ""
                        : "(" + string.Join(" or ", info.Fields.Where(x => IsSqlName(x.ToString())).Select(x => string.Format("{0} like '%{1}%'", x, EscapeSqlValue(info.Search)))) + ")";

                    if (!string.IsNullOrEmpty(searchStr)) andWhere.Add(searchStr);
                    info.StartDate = info.StartDate == "undefined" ? "" : info.StartDate;
                    info.EndDate = info.EndDate == "undefined" ? "" : info.EndDate;
                    // DateField is used only when it passes IsSqlName; otherwise it is replaced by
                    // empty text.
                    var dateField = IsSqlName(info.DateField) ? info.DateField : "";
                    var dateSearchStr = "";
                    // Both date bounds are inclusive (>= and <=) and are compared as quoted text,
                    // so the stored dates and the request bounds must share one sortable format.
                    if (!string.IsNullOrEmpty(info.StartDate) && !string.IsNullOrEmpty(info.EndDate))
                        dateSearchStr = string.Format("({0} >= '{1}' and {0} <= '{2}')", dateField, EscapeSqlValue(info.StartDate), EscapeSqlValue(info.EndDate));
                    else if (!string.IsNullOrEmpty(info.StartDate) && string.IsNullOrEmpty(info.EndDate))
                        dateSearchStr = string.Format("({0} >= '{1}')", dateField, EscapeSqlValue(info.StartDate));
                    else if (string.IsNullOrEmpty(info.StartDate) && !string.IsNullOrEmpty(info.EndDate))
                        dateSearchStr = string.Format("({0} <= '{1}')", dateField, EscapeSqlValue(info.EndDate));
                    if (!string.IsNullOrEmpty(dateSearchStr)) andWhere.Add(dateSearchStr);

                    // Both clauses are wrapped in parentheses, so joining them with a bare "and"
                    // still gives text such as "(Name like '%x%')and(D >= 'a')".
                    var whereStrTmp = string.Join("and", andWhere);
                    string whereStr = string.IsNullOrEmpty(whereStrTmp) ? "" : string.Format("where {0}", whereStrTmp);
                    //check limites
                    var limitStr = string.Format("limit {0} offset {1}", info.PageSize, ((info.PageIndex - 1) * info.PageSize));
                    // SearchEx is used as the whole where clause when there is none yet, or is
                    // appended after the existing clause as " and (...)".
                    if (!string.IsNullOrEmpty(info.SearchEx)) whereStr = string.IsNullOrEmpty(whereStr) ? "where " + info.SearchEx
                            : whereStr + " and (" + info.SearchEx + ")";

                    var orderStr = "";
                    var order = (info.Order ?? "").ToLower();
                    // Order text is normalized: "DESC", "desc" and "dsc" become desc, and anything
                    // else, including empty, becomes asc.
                    order = order == "desc" || order == "dsc" ? "desc" : "asc";
                    if (!string.IsNullOrEmpty(info.SortBy) && IsSqlName(info.SortBy))
                        orderStr = string.Format("order by LENGTH({0}) {1}, {0} {1}", info.SortBy, order);

                    var results = Global.Instance?.DataCenter.Query(tblName, whereStr, orderStr, limitStr);
                    var count = Global.Instance?.DataCenter.QueryCount(tblName, whereStr);
                    // A null count means the data center was unavailable, and the request ends in
                    // an empty 200. An empty result with a count still returns an empty page and
                    // that total.
                    if (count != null)
                    {
                        if (results?.Count > 0)
                        {
                            foreach (var result in results)
                            {
                                JObject jobj = new JObject();
                                foreach (var value in result.DValues)
                                {
                                    jobj.Add(new JProperty(value.Name, value.Value));
                                }
                                jarr.Add(jobj);
                            }
                        }
                        // QueryCount's result is cast to int for ToClient.
                        var j = Leaf2Helper.ToClient(jarr, (int)count);
                        return j;
                    }
                }

                return Results.Ok();
            }).WithTags("灵风工具API");

            // Generates 200 synthetic rows on every call to exercise the table component, then
            // runs them through the same sort, search, date and paging steps as the LRedis table.
            app.MapGet("/api/test/{type}", async (string type, HttpRequest req, HttpContext context) =>
            {
                if (context.Session.Keys.Contains("userName") && context.Session.Keys.Contains("password"))
                {
                    var _userName = context.Session.GetString("userName");
                    var _password = context.Session.GetString("password");
                    var pass = Global.Instance.AuthorityVerify(_userName, _password);
                    if (!pass)
                        return Results.Ok();
                }
                else
                    return Results.Ok();

                if (type == "table")
                {
                    var info = Leaf2Helper.GetTableQueryInfo(req);
                    JArray jarr = new JArray();
                    var date = DateTime.Now;
                    int total = 200;
                    for (int i = 0; i < total; i++)
                    {
                        // Rows are spaced one hour apart from the current time. For i=3: Number is
                        // floor(100·cos 3) = floor(-98.99) = -99, Boolean is false because 3 is
                        // odd, and Sex is Male because 3 % 3 is 0.
                        var dateTmp = date.AddHours(i);
                        JObject jobj = new JObject
                        {
                            new JProperty("id", i),
                            new JProperty("Name", "name" + i.ToString()),
                            new JProperty("Number", Math.Floor(100 * Math.Cos(i))),
                            new JProperty("Boolean", (i % 2 == 0)),
                            new JProperty("Date", dateTmp.ToString("yyyy-MM-dd HH:mm:ss")),
                            new JProperty("Sex", (i % 3 == 0) ? "Male" : "Female"),
                        };
                        jarr.Add(jobj);
                    }

                    if (!string.IsNullOrEmpty(info.SortBy))
                    {
                        if (info.Order == "asc")
                        {
                            var arr = jarr.OrderBy(x => x[info.SortBy].ToString()).ToArray();
                            jarr = new JArray(arr);
                        }
                        else if (info.Order == "dsc")
                        {
                            var arr = jarr.OrderByDescending(x => x[info.SortBy].ToString()).ToArray();
                            jarr = new JArray(arr);
                        }
                    }

                    if (!string.IsNullOrEmpty(info.Search))
                    {
                        var arr = jarr
                            .Where(x => (x as JObject).Values().Where(y => y.ToString().ToLower().Contains(info.Search.ToLower())).Any())
                            .ToArray();
                        jarr = new JArray(arr);
                    }
                    // Here the date filter reads the capitalized "Date" key that the synthetic
                    // rows use, with the same exclusive bounds as the LRedis table.
                    if (!string.IsNullOrEmpty(info.StartDate) && !string.IsNullOrEmpty(info.EndDate))
                    {
                        var arr = jarr
                            .Where(x => Leaf2Helper.ToDate(x["Date"]) > Leaf2Helper.ToDate(info.StartDate) && Leaf2Helper.ToDate(x["Date"]) < Leaf2Helper.ToDate(info.EndDate)).ToArray();
                        jarr = new JArray(arr);
                    }
                    else if (!string.IsNullOrEmpty(info.StartDate) && string.IsNullOrEmpty(info.EndDate))
                    {
                        var arr = jarr
                            .Where(x => Leaf2Helper.ToDate(x["Date"]) > Leaf2Helper.ToDate(info.StartDate)).ToArray();
                        jarr = new JArray(arr);
                    }
                    else if (string.IsNullOrEmpty(info.StartDate) && !string.IsNullOrEmpty(info.EndDate))
                    {
                        var arr = jarr
                            .Where(x => Leaf2Helper.ToDate(x["Date"]) < Leaf2Helper.ToDate(info.EndDate)).ToArray();
                        jarr = new JArray(arr);
                    }

                    var count = jarr.Count();
                    //分页----------------
                    var pageItems = jarr.Skip((info.PageIndex - 1) * info.PageSize).Take(info.PageSize).ToArray();
                    jarr = new JArray(pageItems);
                    return Leaf2Helper.ToClient(jarr, count);
                }

                return Results.Ok();
            }).WithTags("灵风工具API");

            // Returns details of one AGV or station for a verified session, looked up by query
            // parameters: agvName for agv, mark for station. path, commu and unmatched lookups end
            // in an empty 200.
            app.MapGet("/api/detailInfo/{type}/{id}", async (string type, HttpRequest req, HttpContext context) =>
            {
                if (context.Session.Keys.Contains("userName") && context.Session.Keys.Contains("password"))
                {
                    var _userName = context.Session.GetString("userName");
                    var _password = context.Session.GetString("password");
                    var pass = Global.Instance.AuthorityVerify(_userName, _password);
                    if (!pass)
                        return Results.Ok();
                }
                else
                    return Results.Ok();

                if (type == "agv")
                {
                    var agvName = req.Query["agvName"].ToString();
                    if (!string.IsNullOrEmpty(agvName))
                    {
                        // The first AGV with a matching name is returned. Its angle is converted
                        // from the view's radians to degrees.
                        var agv = Global.Instance.Agvs.Where(x => x.Name == agvName).FirstOrDefault();
                        if (agv != null)
                        {
                            JObject jobj = new JObject();
                            jobj.Add(new JProperty("name", agv.Name));
                            jobj.Add(new JProperty("guid", agv.ID));
                            jobj.Add(new JProperty("position", (agv.View.KeyPoint).convertToString()));
                            jobj.Add(new JProperty("angle", BradeZo.Modules.Algorithm.GeometryHelper.RadianToAngle(agv.View.Radian)));
                            return Results.Text(jobj.ToString());
                        }
                    }
                }
                else if (type == "station")
                {
                    var stationMark = req.Query["mark"].ToString();
                    if (!string.IsNullOrEmpty(stationMark))
                    {
                        // Stations are matched on their mark value, and the first match wins.
                        var station = Global.Instance.Stations.Where(x => x.MarkPointValueMirror == stationMark).FirstOrDefault();
                        if (station != null)
                        {
                            JObject jobj = new JObject();
                            jobj.Add(new JProperty("mark", station.MarkPointValueMirror));
                            jobj.Add(new JProperty("guid", station.ID));
                            jobj.Add(new JProperty("position", (station.View.KeyPoint).convertToString()));
                            return Results.Text(jobj.ToString());
                        }
                    }
                }
                else if (type == "path")
                {

                }
                else if (type == "commu")
                {

                }


                return Results.Ok();
            }).WithTags("灵风工具API");

            // Model snapshot endpoint. curModule and curMesh are answered before the session
            // check, so the 3D page can poll them; every other type below needs verified
            // credentials.
            app.MapGet("/api/info/{type}", async (string type, HttpRequest req, HttpContext context) =>
            {
                if (type == "curModule")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("module", Global.Instance.CurrentModuleViewPath));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "curMesh")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("module", Global.Instance.CurrentModuleViewPath));
                    resultObj.Add(new JProperty("mesh", Global.Instance.CurrentModuleMeshName));
                    resultObj.Add(new JProperty("frameItem", Global.Instance.CurrentFrameItemName));
                    if (Global.Instance.CurrentFrameItem != null)
                        resultObj.Add(new JProperty("transform", Global.Instance.CurrentFrameItem.GetTransformsInfoString()));
                    // The apply flag is one-shot. After one poll reports it, the flag, the
                    // frame-item name and the item are cleared, so the next poll carries neither
                    // "apply" nor "transform".
                    if (Global.Instance.ApplyCurrentFrameItem != false)
                    {
                        resultObj.Add(new JProperty("apply", Global.Instance.ApplyCurrentFrameItem));
                        Global.Instance.ApplyCurrentFrameItem = false;
                        Global.Instance.CurrentFrameItemName = "";
                        Global.Instance.CurrentFrameItem = null;
                    }
                    return Results.Text(resultObj.ToString());
                }

                if (context.Session.Keys.Contains("userName") && context.Session.Keys.Contains("password"))
                {
                    var _userName = context.Session.GetString("userName");
                    var _password = context.Session.GetString("password");
                    var pass = Global.Instance.AuthorityVerify(_userName, _password);
                    if (!pass)
                        return Results.Ok();
                }
                else
                    return Results.Ok();

                if (type == "addModifyItems")
                {
                    // Listing changes also needs Read access on BS_System for the caller's
                    // authority. Missing or insufficient rights produce a 400 problem response
                    // rather than the empty 200 used elsewhere.
                    var authority = GetAuthority(req);
                    if (authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Read))
                        return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
                    JObject resultObj = new JObject();
                    JArray jarr = new JArray();
                    // Deduplicating on Item1 leaves one entry per model item, even if it was added
                    // and then modified several times.
                    var listTmp = Global.Instance.NewAddOrModifyItems.DistinctByToList((x) => x.Item1);
                    foreach (var item in listTmp)
                    {
                        JObject jobj = new JObject();
                        var m = item.Item1 as IAgv;
                        if (m != null)
                        {
                            jobj = GetAgvData(m);
                            jobj.Add(new JProperty("itemType", "agv"));
                        }
                        else if (item.Item1 is IPathModel pathModel)
                        {
                            var path = item.Item1.View as IPath;
                            jobj = GetPathData(path);
                            jobj.Add(new JProperty("itemType", "path"));
                        }
                        else if (item.Item1 is IStation station)
                        {
                            jobj = GetStationData(station);
                            jobj.Add(new JProperty("itemType", "station"));
                        }
                        else if (item.Item1 is Picture pic)
                        {
                            jobj = GetPictureData(pic);
                            jobj.Add(new JProperty("itemType", "pic"));
                        }
                        else if (item.Item1 is Text text)
                        {
                            jobj = GetTextData(text);
                            jobj.Add(new JProperty("itemType", "text"));
                        }
                        else if (item.Item1 is SignalGenerator sg)
                        {
                            jobj = GetSignalGeneratorData(sg);
                            jobj.Add(new JProperty("itemType", "sg"));
                        }

                        // Items of kinds that none of the branches serialize leave an empty
                        // object, which this count test keeps out of the array.
                        if (jobj.Count != 0)
                            jarr.Add(jobj);

                    }
                    resultObj.Add(new JProperty("addModifyItems", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "deleteItems")
                {
                    var authority = GetAuthority(req);
                    if (authority == null || !Global.Instance.AuthorityAccess(authority, MainOperateEnum.BS_System, AuthorityOperateEnum.Read))
                        return Results.Problem("权限不够", "getObjectProperty", 400, "错误");
                    JObject resultObj = new JObject();
                    JArray jarr = new JArray();
                    Global.Instance.NewDeleteItems.Foreach((n) =>
                    {
                        JObject o = new JObject();
                        // Ids are built as "id" plus the GUID text without hyphens, the same form
                        // the agvRoute branch compares against its agvID parameter.
                        o.Add(new JProperty("id", "id" + n.Item1.ID.ToString().Replace("-", "")));
                        if (n.Item1 is IAgv agv)
                        {
                            o.Add(new JProperty("itemType", "agv"));
                        }
                        else if (n.Item1 is IPathModel pathModel)
                        {
                            var path = n.Item1.View as IPath;
                            o.Add(new JProperty("itemType", "path"));
                        }
                        else if (n.Item1 is IStation station)
                        {
                            o.Add(new JProperty("itemType", "station"));
                        }
                        else if (n.Item1 is Picture pic)
                        {
                            o.Add(new JProperty("itemType", "pic"));
                        }
                        else if (n.Item1 is Text text)
                        {
                            o.Add(new JProperty("itemType", "text"));
                        }
                        if (o != null) jarr.Add(o);
                    });

                    resultObj.Add(new JProperty("deleteItems", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "agvs")
                {
                    // Listing AGVs sets NeedRecordAddDeleteItems to true before the snapshot is
                    // built, so any client that loads the full list switches that flag on.
                    Global.Instance.NeedRecordAddDeleteItems = true;
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Agvs.Count));

                    JArray jarr = new JArray();
                    Global.Instance.Agvs.Foreach((bm) =>
                    {
                        var jobj = GetAgvData(bm);
                        jarr.Add(jobj);
                    });
                    resultObj.Add(new JProperty("agvs", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "agvs_cargos")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Agvs.Count));

                    JArray jarr = new JArray();
                    Global.Instance.Agvs.Foreach((db) =>
                    {
                        JObject jobj = GetAgvCargoData(db);

                        jarr.Add(jobj);
                    });
                    resultObj.Add(new JProperty("agvs_cargos", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "agvRoute")
                {
                    // agvID uses the "id" plus hyphen-less GUID form. The cached route and the
                    // current route are each built as an SKPath from the view's route line and
                    // sent as SVG path data. Either property is null when that route or path is
                    // missing.
                    var id = req.Query["agvID"].ToString();
                    if (!string.IsNullOrEmpty(id))
                    {
                        SKPath cachePath = null;
                        SKPath curPath = null;
                        var agv = BradeZo.Model.API.Agvs.Where((x) => "id" + x.ID.ToString().Replace("-", "") == id).FirstOrDefault();
                        var agvView = agv?.View as AgvView;
                        if (agv?.CacheRoute != null) cachePath = agvView.CacheRouteLine?.GetRoutePaths(RouteGlobal.Instance.CacheRouteLineInfo, agv?.CacheRoute, agv?.CacheRoute?.Routes?.ToListUL());
                        var curRoute = agv?.CurRoute;
                        if (curRoute != null) curPath = agvView.NormalRouteLine?.GetRoutePaths(RouteGlobal.Instance.NormalRouteLineInfo, curRoute, curRoute.Routes.ToListUL());
                        JObject resultObj = new JObject();
                        resultObj.Add(new JProperty("cachePath", cachePath?.ToSvgPathData()));
                        resultObj.Add(new JProperty("curRoute", curPath?.ToSvgPathData()));
                        return Results.Text(resultObj.ToString());
                    }
                }
                else if (type == "needRefresh")
                {
                    JObject resultObj = new JObject();
                    // Reports Global.Instance._3DNeedRefresh as read, without resetting it.
                    resultObj.Add(new JProperty("needRefresh", Global.Instance._3DNeedRefresh));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "stations")
                {
                    JObject resultObj = new JObject();
                    // The sum uses RealCount, while the loop enumerates the collection itself.
                    resultObj.Add(new JProperty("sum", Global.Instance.Stations.RealCount));
                    JArray jarr = new JArray();
                    foreach (var station in Global.Instance.Stations)
                    {
                        JObject jobj = GetStationData(station);

                        jarr.Add(jobj);
                    }
                    resultObj.Add(new JProperty("stations", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "stations_simple")
                {
                    // whole=true returns the prebuilt full station text. Any other value returns
                    // SimpleStasInfoChanged.
                    var whole = req.Query["whole"].ToString() == "true";
                    if (whole)
                        return Results.Text(SimpleStasInfo);
                    else
                        return Results.Text(SimpleStasInfoChanged);
                }
                else if (type == "networks")
                {
                    JObject resultObj = new JObject();
                    // The sum covers both network collections, and both are listed in one array,
                    // ordinary networks first and then warehouse networks.
                    resultObj.Add(new JProperty("sum", Global.Instance.Networks.Count + Global.Instance.WareHouseNetworks.Count));
                    JArray jarr = new JArray();
                    foreach (var network in Global.Instance.Networks)
                    {
                        JObject jobj = GetNetworkData(network as Network);
                        jarr.Add(jobj);
                    }
                    foreach (var network in Global.Instance.WareHouseNetworks)
                    {
                        JObject jobj = GetNetworkData(network as Network);
                        jarr.Add(jobj);
                    }
                    resultObj.Add(new JProperty("networks", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "stationsWithCargoArea")
                {
                    // Lists only stations that have cargo areas. Each area is given the names and
                    // sizes of its children, looked up in CargoInfoCollection.
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Stations.RealCount));
                    JArray jarr = new JArray();
                    foreach (var station in Global.Instance.Stations)
                    {
                        if (station.CargoAreas?.Count > 0)
                        {
                            JObject jobj = new JObject();

                            jobj.Add(new JProperty("guid", station.ID));
                            JArray jarrCargoAreas = new JArray();
                            station.CargoAreas.Foreach((cargoArea) =>
                            {
                                JObject jobjCa = new JObject();
                                jobjCa.Add(new JProperty("name", cargoArea.Name));
                                JArray jarrContainer = new JArray();
                                var children = API.GetAllChildren(cargoArea);
                                foreach (var child in children)
                                {
                                    JObject jobjCo = new JObject();
                                    if (child is ICargosContainer container)
                                    {
                                        // Containers are matched to their info by name, while
                                        // cargos below are matched by reference to cargo.Info. A
                                        // child with no match still adds an empty object, so
                                        // positions in the array follow the child order.
                                        var containerInfo = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.Name == container.Name).FirstOrDefault();
                                        if (containerInfo != null)
                                        {
                                            jobjCo.Add(new JProperty("name", containerInfo.Name));
                                            jobjCo.Add(new JProperty("size", containerInfo.Size.convertToString()));
                                        }
                                    }
                                    else if (child is ICargo cargo)
                                    {
                                        var cargoInfo = CargoInfoCollection.Instance.CargoInfos.Where((x) => x == cargo.Info).FirstOrDefault();
                                        if (cargoInfo != null)
                                        {
                                            jobjCo.Add(new JProperty("name", cargoInfo.Name));
                                            jobjCo.Add(new JProperty("size", cargoInfo.Size.convertToString()));
                                        }
                                    }
                                    jarrContainer.Add(jobjCo);
                                }
                                jobjCa.Add(new JProperty("children", jarrContainer));
                                jarrCargoAreas.Add(jobjCa);
                            });
                            jobj.Add(new JProperty("palletAngle", station.CargoPalletAngle));
                            jobj.Add(new JProperty("cargoAreas", jarrCargoAreas));
                            jarr.Add(jobj);
                        }
                    }
                    resultObj.Add(new JProperty("stations", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "cargoAreas")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", CargoInfoCollection.Instance.CargoAreaInfos.Count));
                    JArray jarr = new JArray();
                    CargoInfoCollection.Instance.CargoAreaInfos.Foreach((cargoAreaInfo) =>
                    {
                        JObject jobj = new JObject();
                        jobj.Add(new JProperty("size", cargoAreaInfo.Size.convertToString()));
                        // realSize and the 3D Y offset are converted to pixel sizes before
                        // sending, while size is sent as stored.
                        jobj.Add(new JProperty("realSize", cargoAreaInfo.RealSize.ToPixelSize().convertToString()));
                        jobj.Add(new JProperty("useRealSize", cargoAreaInfo.UseRealSize));
                        jobj.Add(new JProperty("angle", cargoAreaInfo.Angle));
                        jobj.Add(new JProperty("distance", cargoAreaInfo.Distance));
                        jobj.Add(new JProperty("name", cargoAreaInfo.Name));
                        jobj.Add(new JProperty("index", cargoAreaInfo.Index));
                        jobj.Add(new JProperty("yOffset", cargoAreaInfo._3DYOffset.ToPixelSize()));
                        jarr.Add(jobj);
                    });
                    resultObj.Add(new JProperty("cargoAreas", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "cargoContainers")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", CargoInfoCollection.Instance.ContainerInfos.Count));
                    JArray jarr = new JArray();
                    CargoInfoCollection.Instance.ContainerInfos.Foreach((containerInfo) =>
                    {
                        JObject jobj = new JObject();
                        jobj.Add(new JProperty("size", containerInfo.Size.convertToString()));
                        jobj.Add(new JProperty("name", containerInfo.Name));
                        jobj.Add(new JProperty("img", containerInfo.Base64Data));
                        jarr.Add(jobj);
                    });
                    resultObj.Add(new JProperty("cargoContainers", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "agvImg")
                {
                    List<IGrouping<SKImageInfo, Agv>> agvImgs;
                    // If any AGV's image path is not yet in SKImageLib, the grouping is queued on
                    // the UI thread and this request returns an empty array, so the client has to
                    // ask again.
                    if (Global.Instance.Agvs.Where(x => !SKImageLib.HaveImg(x.ImgPath)).Any())
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            agvImgs = Global.Instance.Agvs.GroupBy(x => SKImageLib[x.ImgPath]).ToList();
                        });
                        return Results.Text((new JArray()).ToString());
                    }
                    else
                        agvImgs = Global.Instance.Agvs.GroupBy(x => SKImageLib[x.ImgPath]).ToList();
                    JArray jarr = new JArray();
                    // There is one entry per distinct image, listing the names of every AGV that
                    // shares it, so each image's base64 data is sent once however many AGVs use
                    // it.
                    foreach (var agvImg in agvImgs)
                    {
                        var info = agvImg.Key;
                        var agvs = agvImg.ToList();
                        JObject jobj = new JObject
                        {
                            new JProperty("agvs", new JArray(agvs.Select(x=>x.Name))),
                            new JProperty("data", info.Base64ImgData),
                        };
                        jarr.Add(jobj);

                    }
                    return Results.Text((jarr).ToString());
                }
                else if (type == "warnings")
                {
                    return Results.Text(WarningsBackEndData.Instance.TakeAll());
                }
                else if (type == "consoles")
                {
                    return Results.Text(ConsoleBackEndData.Instance.TakeAll());
                }
                else if (type == "infoOperates")
                {
                    return Results.Text(InfoOperateInit.Instance.GetJson().ToString());
                }
                else if (type == "texts")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Texts.Count));
                    JArray jarr = new JArray();
                    Global.Instance.Texts.Foreach((dp) =>
                    {
                        var jobj = GetTextData(dp);
                        if (jobj != null) 
                            jarr.Add(jobj);
                        return false;
                    });
                    resultObj.Add(new JProperty("texts", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "picsImgs")
                {
                    JObject resultObj = new JObject();
                    List<Frame> frames = new List<Frame>();
                    Global.Instance.Pictures.Foreach((ep) =>
                    {
                        var epView = ep.View as PictureView;
                        frames.AddRange(epView.Frames.Frames);
                    });
                    // Frames from all pictures are grouped by ImgSrc, so each distinct source is
                    // sent once with the base64 data of its first frame. Frames without a source
                    // are skipped.
                    var groups = frames.GroupBy(x => x.ImgSrc).ToList();
                    JArray jarr = new JArray();
                    JObject jobj = new JObject();
                    foreach (var group in groups)
                    {
                        var info = group.Key;
                        if (string.IsNullOrEmpty(info)) continue;
                        var framesList = group.ToList();
                        if (framesList.Count > 0)
                        {
                            var oneFrame = framesList.FirstOrDefault();
                            jobj = new JObject
                            {
                                new JProperty("imgSrc", info),
                                new JProperty("data",oneFrame.Base64ImgData),
                            };
                            jarr.Add(jobj);
                        }
                    }
                    // The default image is read from disk on first use and cached in nopicData,
                    // and every response ends with it under the imgSrc "nopic".
                    if (nopicData == null)
                    {
                        string nopic = Associate.GetApplicationDirectory() + "\\Resources\\Imgs\\default.png";
                        var nopicBytes = File.ReadAllBytes(nopic);
                        nopicData = "data:image/png;base64," + Convert.ToBase64String(nopicBytes);
                    }
                    jobj = new JObject
                    {
                        new JProperty("imgSrc", "nopic"),
                        new JProperty("data",nopicData),
                    };
                    jarr.Add(jobj);

                    resultObj.Add(new JProperty("picsImgs", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "mapInfo")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Items.Count));

                    // The map bounds span every item view: the least Left and Top and the greatest
                    // Right and Bottom. Bounds (0,0)-(10,5) and (-3,2)-(4,8) give minX -3, maxX
                    // 10, minY 0 and maxY 8.
                    var views = Global.Instance.Items
                        .Select(x => x.View)
                        .ToList();

                    var minX = views.Min(x => x.Bound.Left);
                    var maxX = views.Max(x => x.Bound.Right);
                    var minY = views.Min(x => x.Bound.Top);
                    var maxY = views.Max(x => x.Bound.Bottom);


                    resultObj.Add(new JProperty("minX", minX));
                    resultObj.Add(new JProperty("maxX", maxX));
                    resultObj.Add(new JProperty("minY", minY));
                    resultObj.Add(new JProperty("maxY", maxY));

                    resultObj.Add(new JProperty("skyColor", Global.Instance.SkyColor.ToString()));
                    resultObj.Add(new JProperty("groundColor", Global.Instance.GroundColor.ToString()));
                    resultObj.Add(new JProperty("lightColor", Global.Instance.LightColor.ToString()));

                    resultObj.Add(new JProperty("lightWeight", Global.Instance.LightWeight));
                    resultObj.Add(new JProperty("hasGridLine", Global.Instance.HasGridLine));
                    resultObj.Add(new JProperty("gridLineColor", Global.Instance.GridLineColor.ToString()));
                    resultObj.Add(new JProperty("gridLineSpace", Global.Instance.GridLineSpace));
                    resultObj.Add(new JProperty("showStaMark", Global.Instance.ShowStaMark));
                    resultObj.Add(new JProperty("showRoutePath", Global.Instance.ShowRoutePath));
                    resultObj.Add(new JProperty("routePathColor", Global.Instance.RoutePathColor.ToString()));
                    resultObj.Add(new JProperty("routePathThickness", Global.Instance.RoutePathThickness));
                    try
                    {
                        // The camera state saved by the _3d_camera post is read back from the
                        // cookie. A cookie that is not valid JSON is ignored and the map info is
                        // returned without it.
                        if (req.Cookies.ContainsKey("_3d_camera"))
                        {
                            var _3d_camera = JObject.Parse(req.Cookies["_3d_camera"].ToString());
                            resultObj.Add(new JProperty("_3d_camera", _3d_camera));
                        }
                    }
                    catch { }
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "pics")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Pictures.Count));
                    JArray jarr = new JArray();
                    Global.Instance.Pictures.Foreach((ep) =>
                    {
                        var jobj = GetPictureData(ep);
                        jarr.Add(jobj);
                    });
                    resultObj.Add(new JProperty("pics", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "sgs")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.SignalGenerators.Count));
                    JArray jarr = new JArray();
                    // Each signal generator is serialized by GetSignalGeneratorData, the same
                    // routine addModifyItems uses, so full and incremental listings share one
                    // shape.
                    Global.Instance.SignalGenerators.Foreach((@in) =>
                    {
                        var jobj = GetSignalGeneratorData(@in);
                        jarr.Add(jobj);
                    });
                    resultObj.Add(new JProperty("sgs", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "layers")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Layers.Count));
                    JArray jarr = new JArray();
                    // Layers are sent with draw order (depth), visibility, alpha and stroke
                    // settings, and the color as text.
                    Global.Instance.Layers.Foreach((layer) =>
                    {
                        var jobj = new JObject
                        {
                            new JProperty("name", layer.Name),
                            new JProperty("depth", layer.Depth),
                            new JProperty("visible", layer.Visible),
                            new JProperty("alpha", layer.Alpha),
                            new JProperty("strokeWidth", layer.StrokeWidth),
                            new JProperty("strokeColor", layer.Color.convertToString()),
                        };
                        jarr.Add(jobj);
                    });
                    resultObj.Add(new JProperty("layers", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "controlAreas")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.ControlAreas.Count));
                    JArray jarr = new JArray();
                    Global.Instance.ControlAreas.Foreach((controlArea) =>
                    {
                        var jobj = new JObject();

                        // Each control area's shape comes from its view: key point, angle in
                        // degrees, size and outline points. The occupancy figures come from
                        // RealCount of the hit AGVs, the AGVs targeting the area and the hit
                        // items.
                        ControlAreaView view = controlArea.View as ControlAreaView;
                        jobj.Add(new JProperty("guid", controlArea.ID));
                        jobj.Add(new JProperty("position", view.KeyPoint.convertToString()));
                        jobj.Add(new JProperty("angle", BradeZo.Modules.Algorithm.GeometryHelper.RadianToAngle(view.Radian)));
                        jobj.Add(new JProperty("width", view.Size.Width));
                        jobj.Add(new JProperty("height", view.Size.Height));
                        jobj.Add(new JProperty("name", controlArea.Name));
                        jobj.Add(new JProperty("points", new JArray(view.Points.Select(x => x.convertToString()))));
                        jobj.Add(new JProperty("controlType", controlArea.ControlType));
                        jobj.Add(new JProperty("asGroundArea", controlArea.AsGroundArea));
                        jobj.Add(new JProperty("groundColor", controlArea.GroundColor.ToString()));
                        jobj.Add(new JProperty("maxCapacity", controlArea.CollisionMaxCapacity));
                        jobj.Add(new JProperty("agvsCount", controlArea.HitAgvs.RealCount));
                        jobj.Add(new JProperty("asTargetCount", controlArea.AsTargetAgvs.RealCount));
                        jobj.Add(new JProperty("hitItemsCount", controlArea.HitItems.RealCount));
                        jarr.Add(jobj);
                    });
                    resultObj.Add(new JProperty("controlAreas", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "paths")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Paths.Count));
                    JArray jarr = new JArray();
                    // Paths are enumerated through IPath so that GetPathData receives the
                    // view-side path interface.
                    foreach (IPath path in Global.Instance.Paths)
                    {
                        JObject jobj = GetPathData(path);
                        jarr.Add(jobj);
                    }
                    resultObj.Add(new JProperty("paths", jarr));
                    return Results.Text(resultObj.ToString());
                }
                else if (type == "templetes")
                {
                    return Results.Text(GetAllTemplete().ToString());
                }
                else if (type == "paths_simple")
                {
                    return Results.Text(SimplePathInfo);
                }
                else if (type == "storages")
                {
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Storages.Count));
                    JArray jarr = new JArray();
                    foreach (var storage in Global.Instance.Storages)
                    {
                        var jobj = GetStorageData(storage);
                        jarr.Add(jobj);
                    }
                    resultObj.Add(new JProperty("storages", jarr));
                    var storagesStr = resultObj.ToString();
                    return Results.Text(storagesStr);

                }
                else if (type == "storages_simple")
                {
                    // whole=true is passed into GetStorageDataSimple for every storage, and the
                    // storage total is placed in "sum".
                    var whole = req.Query["whole"].ToString() == "true";
                    JObject resultObj = new JObject();
                    resultObj.Add(new JProperty("sum", Global.Instance.Storages.Count));
                    JArray jarr = new JArray();
                    foreach (var storage in Global.Instance.Storages)
                    {
                        JObject jobj = GetStorageDataSimple(storage, whole);
                        jarr.Add(jobj);
                    }
                    resultObj.Add(new JProperty("storages", jarr));
                    var storagesStr = resultObj.ToString();
                    return Results.Text(storagesStr);
                }
                else if (type == "tasks")
                {
                    return Results.Text(TasksBackEndData.Instance.TakeAll());
                }
                else if (type == "commus")
                {

                }

                // Unknown types, an empty agvID, and the empty commus branch end in a 200 with no
                // body.
                return Results.Ok();
            }).WithTags("灵风工具API");
        }
    }
}
