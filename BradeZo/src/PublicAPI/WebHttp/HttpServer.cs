/*
 * Runs the application's embedded ASP.NET Core web server and builds the menu and HTML pages it
 * serves. InitServerResource creates the builder, registers services, builds the app and mounts
 * folders under views as browsable file servers. StartServer then adds sessions, static files,
 * routing, controllers and Swagger, and starts listening on Url without waiting. Stop tears this
 * down and clears the builder so the next InitServerResource starts over. RefreshPages merges the
 * system and user menu files into MenusJarr and has GenerateHtml write an HTML page beside each
 * page script. The remaining helpers return small HTML alert or redirect responses and JSON
 * snapshots of AGV positions.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class HttpServer
    {
        /// <summary>
        /// Created once by InitServerResource and reused while non-null; Stop sets it to null so
        /// the next InitServerResource creates a new builder.
        /// </summary>
        private WebApplicationBuilder builder;
        /// <summary>
        /// Built from builder in InitServerResource; both StartServer and the file servers add
        /// middleware to this instance.
        /// </summary>
        private WebApplication app;
        public static HttpServer Instance => instance;
        public WebApplication App
        {
            get 
            {
                return app;
            }
        }

        /// <summary>
        /// Null arguments become empty. The title is HTML-encoded and the message
        /// JavaScript-encoded before being placed in the page. An empty gotoUrl makes the script go
        /// back in history; any other value is JavaScript-encoded and assigned to location.href.
        /// </summary>
        public IResult Alert(string title, string message, string gotoUrl)
        {
            if (title == null) title = "";
            if (message == null) message = "";
            if (gotoUrl == null) gotoUrl = "";
            return Results.Text(string.Format("<html><head><meta http-equiv='Content-Type' content='text/html; charset = utf-8' /><title>{0}'</title></head><body>" +
            "<script type='text/javascript'>alert('{1}');{2}</script></body></html>", HtmlEncoder.Default.Encode(title), JavaScriptEncoder.Default.Encode(message), gotoUrl == ""? "history.back();" : "location.href='"+JavaScriptEncoder.Default.Encode(gotoUrl)+"';"), "text/html");
        }
        /// <summary>
        /// A null url becomes empty, and the JavaScript-encoded value is assigned to location.href.
        /// </summary>
        public IResult Jump(string url)
        {
            return Results.Text(string.Format("<script type='text/javascript'>location.href='{0}'</script>", JavaScriptEncoder.Default.Encode(url ?? "")), "text/html");
        }

        /// <summary>
        /// Adds a middleware that passes each request to the next one unchanged; InitServerResource
        /// calls it with a null environment right after building the app.
        /// </summary>
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            app.Use(async (context, next) =>
            {
                await next();
            });
        }

        /// <summary>
        /// Defaults to an empty list.
        /// </summary>
        public SafeList<RemoteConnections> RemoteConnections { get; set; } = new SafeList<RemoteConnections>();
        /// <summary>
        /// The address handed to RunAsync. While it is empty, StartServer does nothing, so a server
        /// made with the second constructor needs Url set before StartServer is called.
        /// </summary>
        public string Url { get; set; } = "";
        /// <summary>
        /// The merged menu tree produced by GenerateMenu in RefreshPages; it stays null until a
        /// refresh succeeds.
        /// </summary>
        public JArray MenusJarr { get; set; } = null;
        /// <summary>
        /// Set by Stop to end the one-second loop that InitServerResource starts;
        /// InitServerResource clears it again.
        /// </summary>
        private bool breakFlag = false;
        private Task task = null;
        /// <summary>
        /// Replaced on every InitServerResource call, and the previous source is cancelled first;
        /// Stop cancels it and sets it to null.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;

        public System.Collections.Generic.Dictionary<string, int> FileInfos { get; set; } = new System.Collections.Generic.Dictionary<string, int>();
        
        /// <summary>
        /// The user menu file; RefreshPages needs both this file and sysMenu to exist.
        /// </summary>
        private string menu = Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\menu.json";
        /// <summary>
        /// The system menu file; its entries come before the user entries in the merged menu.
        /// </summary>
        private string sysMenu = Associate.GetApplicationDirectory() + "\\views\\Samples\\menu.json";
        private string menuFile = "";
        /// <summary>
        /// Hold the text and parsed form of the user menu from the most recent RefreshPages.
        /// </summary>
        private JObject menuObj = null;
        public SafeList<WebInfo> MapInfoList { get; set; } = new SafeList<WebInfo>();
        
        /// <summary>
        /// Every 10 seconds, takes the active drones that implement IDrone and passes each PV
        /// variable marked AutoSaveDB to MapServer.Insert, with the drone's code, "PV", this
        /// class's name, the variable's key, its value as text and its two times. The loop has no
        /// exit, and each call, including every InitServerResource, starts one more of these loops.
        /// </summary>
        public static void StaticTask()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(10000);
                    // Works on a list copied from Actives, so the loop below runs over a fixed set
                    // of drones.
                    var droneActions = BradeZo.Interface.Instance.Drones.Actives.OfType<IDrone>().ToList();
                    if (droneActions.Count > 0)
                    {
                        foreach (var item in droneActions)
                        {
                            foreach (var kv in item.PV.Variables)
                            {
                                if (kv.Value.AutoSaveDB)
                                {
                                    MapServer.Insert(item.Code, "PV", typeof(HttpServer).Name, kv.Key, kv.Value.Value.ToString(), kv.Value.ModifyTime, kv.Value.UpdateTime);
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Order matters: InitServerResource must build app before SystemHttpApi and StartServer
        /// use it, and Url must be set before StartServer, which does nothing while Url is empty.
        /// GetInfoFromUL then runs in the background.
        /// </summary>
        public HttpServer()
        {
            InitServerResource();
            SystemHttpApi(this.app);
            // Listens on port 10001 on every host name.
            Url = $"http://{"*"}:{10001}";
            StartServer();
            Task.Run(GetInfoFromUL);
        }
        /// <summary>
        /// Builds the app but does not start it; the caller starts it with StartServer. When single
        /// is true, SystemHttpApi is not mapped.
        /// </summary>
        public HttpServer(string scriptUrl, bool single = false)
        {
            InitServerResource();
            if(!single)SystemHttpApi(this.app);
            Url = scriptUrl;
        }

        /// <summary>
        /// Requires InitServerResource to have run, since it uses app and builder. Middleware runs
        /// in the order it is registered, so the file servers added in InitServerResource come
        /// before everything added here.
        /// </summary>
        public void StartServer()
        {
            if (Url != "")
            {
                app.UseSession();
                // Adds content types for 3D model, material and shader files so they are served
                // under /Resources instead of being refused as unknown types.
                var provider = new FileExtensionContentTypeProvider();
                provider.Mappings[".gltf"] = "model/gltf+json";
                provider.Mappings[".glb"] = "model/gltf-binary";
                provider.Mappings[".fbx"] = "application/octet-stream";
                provider.Mappings[".obj"] = "application/octet-stream";
                provider.Mappings[".mtl"] = "application/octet-stream";
                provider.Mappings[".vert"] = "text/plain";
                provider.Mappings[".frag"] = "text/plain";
                provider.Mappings[".c"] = "text/plain";
                app.UseStaticFiles(new StaticFileOptions()
                {
                    FileProvider = new PhysicalFileProvider(
                             System.IO.Path.Combine(builder.Environment.ContentRootPath, "Resources")
                    ),
                    RequestPath = "/Resources",
                    ContentTypeProvider = provider
                });
                // Lets a browser list the contents of the Resources folder under the same
                // /Resources path.
                app.UseDirectoryBrowser(new DirectoryBrowserOptions()
                {
                    FileProvider = new PhysicalFileProvider(
                                      System.IO.Path.Combine(builder.Environment.ContentRootPath, "Resources")
                              ),
                    RequestPath = "/Resources"
                });
                app.UseRouting();
                app.UseAuthorization();
                app.MapDefaultControllerRoute();
                app.UseSwagger();
                // The JSON document is the "v1" document registered with SwaggerDoc in
                // InitServerResource.
                app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v1/swagger.json", "Api v1"));
                // RunAsync is not awaited, so StartServer returns while the server keeps running
                // until Stop calls StopAsync.
                app.RunAsync(Url);
            }
        }
        /// <summary>
        /// cancellationTokenSource is set to null here, so Stop needs a preceding
        /// InitServerResource each time it is called. Clearing builder makes the next
        /// InitServerResource create a new one.
        /// </summary>
        public void Stop()
        {
            breakFlag = true;
            cancellationTokenSource.Cancel();
            cancellationTokenSource = null;
            // Blocks the calling thread until the host has stopped.
            app.StopAsync().GetAwaiter().GetResult();
            builder = null;
        }

        /// <summary>
        /// Can run again after Stop. It restarts the one-second loop and the PV save loop, creates
        /// the builder only when none exists, registers services, builds app and mounts the views
        /// folders as file servers.
        /// </summary>
        public void InitServerResource()
        {
            StaticTask();
            breakFlag = false;
            // Cancels the source of the previous loop, if any, before a new one replaces it.
            if (this.task != null) cancellationTokenSource?.Cancel();

            Dictionary<IAgv, Point> pointRecrod = new Dictionary<IAgv, Point>();
            cancellationTokenSource = new CancellationTokenSource();
            // Polls breakFlag once a second and ends after Stop sets it. The continuation runs
            // only when the task was not cancelled.
            this.task = Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(1000);
                    if (breakFlag) break;
                }
            }, cancellationTokenSource.Token).ContinueWith(task => { }, TaskContinuationOptions.NotOnCanceled);
            
            if (builder == null)
            {
                // The content root is the views folder, and every file provider below combines
                // folder names with it.
                builder = WebApplication.CreateBuilder(new WebApplicationOptions
                {
                    ApplicationName = typeof(HttpServer).Assembly.FullName,
                    ContentRootPath = Associate.GetApplicationDirectory() + "\\views\\",
                    EnvironmentName = Environments.Staging
                });

                // Turns off all logging from the web host.
                builder.Logging.SetMinimumLevel(LogLevel.None);
            }
            builder.Services.AddEndpointsApiExplorer();
            builder.Services.AddDistributedMemoryCache();
            builder.Services.AddSession();
            builder.Services.AddControllersWithViews();
            builder.Services.AddDirectoryBrowser();
            builder.Services.AddSwaggerGen(opts =>
            {
                opts.ExampleFilters();
                opts.DocumentFilter<SwaggerAddEnumDescriptions>();
                opts.UseInlineDefinitionsForEnums();
                
                // The XML documentation file is looked up in the application's base directory
                // under the executing assembly's name.
                string xmlFile = $"{Assembly.GetExecutingAssembly().GetName().Name}.xml";
                opts.IncludeXmlComments(System.IO.Path.Combine(AppContext.BaseDirectory, xmlFile), false);
                opts.SwaggerDoc("v1", new OpenApiInfo { Title = "Api", Version = "v1" });
            });
            builder.Services.AddSwaggerExamplesFromAssemblies(Assembly.GetEntryAssembly());
            // Registers content types for glTF and binary files in the shared static file options.
            builder.Services.Configure<StaticFileOptions>(options =>
            {
                options.ContentTypeProvider = new FileExtensionContentTypeProvider
                {
                    Mappings =
                    {
                        [".gltf"] = "model/gltf+json",
                        [".glb"] = "model/gltf-binary",
                        [".bin"] = "application/octet-stream"
                    }
                };
            });
            // Build must follow every service registration above, because the service collection
            // cannot be changed after the app is built.
            app = builder.Build();
            if (app.Environment.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            // Configure the HTTP request pipeline.
            Configure(app, null);
            // Each listed folder under views is served at the same path name, with directory
            // browsing enabled. The calls share one try block, so an exception from one of them
            // skips all the folders after it, and the rest of startup continues.
            try
            {
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new PhysicalFileProvider(
                        System.IO.Path.Combine(builder.Environment.ContentRootPath, "FrontEnd")),
                    RequestPath = "/FrontEnd",
                    EnableDirectoryBrowsing = true
                });
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new PhysicalFileProvider(
                        System.IO.Path.Combine(builder.Environment.ContentRootPath, "JavaScript")),
                    RequestPath = "/JavaScript",
                    EnableDirectoryBrowsing = true
                });
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new PhysicalFileProvider(
                        System.IO.Path.Combine(builder.Environment.ContentRootPath, "PagesDictionary")),
                    RequestPath = "/PagesDictionary",
                    EnableDirectoryBrowsing = true
                });
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new PhysicalFileProvider(
                        System.IO.Path.Combine(builder.Environment.ContentRootPath, "Samples")),
                    RequestPath = "/Samples",
                    EnableDirectoryBrowsing = true
                });
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new PhysicalFileProvider(
                        System.IO.Path.Combine(builder.Environment.ContentRootPath, "Resources")),
                    RequestPath = "/Resources",
                    EnableDirectoryBrowsing = true
                });
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new PhysicalFileProvider(
                        System.IO.Path.Combine(builder.Environment.ContentRootPath, "node_modules")),
                    RequestPath = "/node_modules",
                    EnableDirectoryBrowsing = true
                });
                // JumpPage answers "/pages/noOpen.html" for a menu entry with no page.
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new PhysicalFileProvider(
                        System.IO.Path.Combine(builder.Environment.ContentRootPath, "pages")),
                    RequestPath = "/pages",
                    EnableDirectoryBrowsing = true
                });

            }
            catch
            {

            }


        }
        public Action<string, string> WriteEditorFileAction { get; set; }

        /// <summary>
        /// Deep copies of the user and system menu arrays taken by RefreshPages before the two are
        /// merged.
        /// </summary>
        public JArray UserMenus { get; set; }
        public JArray SysMenus { get; set; }
        /// <summary>
        /// Returns without doing anything, including regenerating pages, unless both menu files
        /// exist. A parse error or a missing "menus" key leaves MenusJarr and the copies unchanged,
        /// but page generation still runs. A failure on one page script is ignored and the next
        /// file is processed.
        /// </summary>
        public void RefreshPages()
        {
            if (!System.IO.File.Exists(menu)) return;
            if (!System.IO.File.Exists(sysMenu)) return;
            menuFile = System.IO.File.ReadAllText(menu);
            string sysMenuFile = System.IO.File.ReadAllText(sysMenu);
            try
            {
                menuObj = JObject.Parse(menuFile);
                JObject sysMenuObj = JObject.Parse(sysMenuFile);
                // Both files must have a "menus" entry; an entry that is not an array makes the
                // cast null, and the exception that follows is caught below.
                if (menuObj["menus"] != null && sysMenuObj["menus"] != null)
                {
                    JArray sysMenuArr = sysMenuObj["menus"] as JArray;
                    JArray userMenuArr = menuObj["menus"] as JArray;
                    // The copies are taken before the merge, so SysMenus does not contain the user
                    // entries added next.
                    this.SysMenus = sysMenuArr.DeepClone() as JArray;
                    this.UserMenus = userMenuArr.DeepClone() as JArray;
                    // Appends the user entries after the system entries, and the merged array is
                    // the one GenerateMenu converts.
                    sysMenuArr.AddRange<JToken>(userMenuArr);

                    MenusJarr = GenerateMenu(0, sysMenuArr);
                }
            }
            catch
            {

            }
            // Searches every subfolder. The checks test the whole path, so any path that contains
            // ProgModels or DataModels is skipped, as are files whose names do not end in the
            // lowercase ".js".
            foreach (var file in Directory.GetFiles(Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\", "*.*", SearchOption.AllDirectories))
            {
                if (file.Contains("ProgModels"))
                {
                    continue;
                }
                if (file.Contains("DataModels"))
                {
                    continue;
                }
                if (file.EndsWith(".js"))
                {
                    try
                    {
                        GenerateHtml(file, "PagesDictionary");
                    }
                    catch
                    {

                    }
                }
            }

            // Page scripts under Samples are converted without excluding any subfolders.
            foreach (var file in Directory.GetFiles(Associate.GetApplicationDirectory() + "\\views\\Samples\\", "*.*", SearchOption.AllDirectories))
            {
                if (file.EndsWith(".js"))
                {
                    try
                    {
                        GenerateHtml(file, "Samples");
                    }
                    catch
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Copies only name, icon and page, and adds "manager" set to false and the nesting level.
        /// A key missing from a source entry becomes a null value. Nested "items" are converted
        /// recursively with level plus one; for example, a top-level entry has level 0 and its
        /// children level 1. An entry without children gets no "items" property.
        /// </summary>
        public JArray GenerateMenu(int level, JArray menus)
        {
            JArray newMenus = new JArray();
            foreach (var item in menus)
            {
                JObject obj = new JObject();
                // The cast to object makes a missing key give a null string through the
                // null-conditional operator instead of throwing.
                string name = ((object)item["name"])?.ToString();
                string minUserType = ((object)item["minUserType"])?.ToString();
                string mode = ((object)item["mode"])?.ToString();
                string icon = ((object)item["icon"])?.ToString();
                string page = ((object)item["page"])?.ToString();
                JArray userings = item["using"] as JArray;
                JArray items = item["items"] as JArray;

                obj.Add(new JProperty("name", name));
                obj.Add(new JProperty("icon", icon));
                obj.Add(new JProperty("page", page));
                obj.Add(new JProperty("manager", false));
                obj.Add(new JProperty("level", level));

                if (items != null && items.Count > 0)
                {
                    JArray subMenus = GenerateMenu(level + 1, items);
                    obj.Add(new JProperty("items", subMenus));
                }
                newMenus.Add(obj);
            }
            return newMenus;
        }
        /// <summary>
        /// Sets the attributes of the folder, its files and every nested folder to Normal. This
        /// replaces all attributes, not only read-only; a null folder does nothing.
        /// </summary>
        private void ClearReadOnly(DirectoryInfo parentDirectory)
        {
            if (parentDirectory != null)
            {
                parentDirectory.Attributes = FileAttributes.Normal;

                foreach (FileInfo currentFile in parentDirectory.GetFiles())
                {
                    currentFile.Attributes = FileAttributes.Normal;
                }
                foreach (DirectoryInfo childDirectory in parentDirectory.GetDirectories())
                {
                    ClearReadOnly(childDirectory);
                }
            }
        }

        /// <summary>
        /// Fills the page template named by pageHtml with the CSS and script imports of one page
        /// script and writes the result as an .html file with the same name in the same folder. The
        /// template text is cached in pageHtmlFile after the first read.
        /// </summary>
        public static void GenerateHtml(string filename, string subPath = "PagesDictionary")
        {
            if (!System.IO.File.Exists(pageHtml)) return;
            if (pageHtmlFile == "") pageHtmlFile = System.IO.File.ReadAllText(pageHtml);
            var text = System.IO.File.ReadAllText(filename);
            string rootDir = Associate.GetApplicationDirectory() + "\\views\\" + subPath;


            //获取文件内容的所有行
            var allLines = System.IO.File.ReadLines(filename);
            //获取所有含有import的行
            List<string> importLines = allLines.Where(x => x.TrimStart(' ').StartsWith("import")).ToList<string>();
            string importJavaScript = "";
            string importStyle = "";
            List<string> result = new List<string>();
            // pageName is the script's path relative to rootDir with forward slashes; for example,
            // rootDir\a\b\page.js gives "a/b/page.js".
            string pageName = filename.Replace(rootDir, "");
            pageName = pageName.Replace("\\", "/");
            if (pageName.StartsWith('/')) pageName = pageName.Substring(1);
            // Each slash is one folder level, so "a/b/page.js" gives 2 and perDir "../../", which
            // leads from the page's folder back to rootDir.
            int count = pageName.Where(x => x == '/').Count();
            string perDir = "";
            for (int i = 0; i < count; i++)
            {
                perDir += "../";
            }
            List<string> importLines1 = new List<string>();
            foreach (var line in importLines)
            {
                if (line.Contains("import"))
                {
                    // A line with fewer than two space-separated parts is kept unchanged. For
                    // longer lines only the second part is kept, so anything after it is dropped.
                    string[] sps = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (sps.Length < 2)
                    {
                        importLines1.Add(line);
                        continue;
                    }
                    if (sps[1].StartsWith('\'')) sps[1] = sps[1].Substring(1);
                    // Removes every "../" and rebuilds the path from the page's depth. For
                    // example, "'../../JavaScript/x.js';" at depth 2 becomes "import
                    // '../../../JavaScript/x.js';".
                    string p = sps[1].Replace("../", "");
                    p = "import '" + perDir + "../" + p;
                    importLines1.Add(p);
                }
            }
            string str = "";
            foreach (var line in importLines1)
            {
                string source = line.TrimStart(' ');
                source = source.TrimEnd(' ');
                // Drops "import " and the last character, which is expected to be the semicolon. A
                // line without one loses its closing quote instead, so it matches neither the
                // ".css'" test nor the ".js'" test and is left out. A bare "import" line is too
                // short for this Substring and throws.
                string s_source = source.Substring("import ".Length);
                s_source = s_source.Substring(0, s_source.Length - 1);
                if (s_source.EndsWith(".css'"))
                {
                    // s_source keeps its quotes, so the href value is quoted.
                    str = string.Format("<link rel=\"stylesheet\" href={0}>", s_source);
                    result.Add(str);
                }
            }
            importStyle = string.Join(Environment.NewLine, result);
            result.Clear();
            foreach (var line in importLines1)
            {
                string source = line.TrimStart(' ');
                source = source.TrimEnd(' ');
                string s_source = source.Substring("import ".Length);
                s_source = s_source.Substring(0, s_source.Length - 1);
                if (s_source.EndsWith(".js'"))
                {
                    str = string.Format("<script type=\"text/javascript\" src={0}></script>", s_source);
                    result.Add(str);
                }

            }
            importJavaScript = string.Join(Environment.NewLine, result);
            // {JavaScript} and {Style} in the template receive the script tags and stylesheet
            // links, each joined by line breaks.
            var js = pageHtmlFile.Replace("{JavaScript}", importJavaScript);
            js = js.Replace("{Style}", importStyle);

            // Builds the script's URL relative to the views folder. For example,
            // "../PagesDictionary/" plus "\a\b\page.js" becomes "../PagesDictionary//a/b/page.js"
            // after the slash swap, and the double slash is then collapsed.
            string furl = "../" + subPath + "/" + filename.Replace(rootDir, "");
            furl = furl.Replace("\\", "/");

            furl = furl.Replace("//", "/");

            // Only pages in subfolders need their template's jQuery paths lengthened by perDir; a
            // failure to clear the read-only attribute on rootDir is ignored.
            if (perDir != "")
            {
                try
                {
                    System.IO.File.SetAttributes(rootDir, System.IO.File.GetAttributes(rootDir) & ~FileAttributes.ReadOnly);
                }
                catch
                {

                }

                js = js.Replace("../JavaScript/jquery.min.js", perDir + "../JavaScript/jquery.min.js");
                js = js.Replace("../JavaScript/jquery-ui.min.js", perDir + "../JavaScript/jquery-ui.min.js");
            }
            // The page loads its own script as a module; for the example above the src is
            // "../../../PagesDictionary/a/b/page.js".
            js = js.Replace("{Binding leaf}", string.Format("<script type='module' src={0}></script>", perDir + furl));

            if (furl.Contains(".js"))
            {
                // Cuts off the ".js" extension, which holds because callers pass only .js files.
                // The path "views\PagesDictionary\" plus "../PagesDictionary/a/b/page.html"
                // resolves back to views\PagesDictionary\a\b\page.html, and any existing file
                // there is replaced.
                furl = furl.Substring(0, furl.Length - 3);
                var htmlUrl = Associate.GetApplicationDirectory() + "\\views\\" + subPath + "\\" + furl + ".html";
                if (System.IO.File.Exists(htmlUrl)) System.IO.File.Delete(htmlUrl);
                System.IO.File.WriteAllText(htmlUrl, js);
            }
        }


        /// <summary>
        /// Each dictionary entry becomes one property. The dynamic cast makes JProperty's
        /// constructor be chosen from the value's runtime type. A null dictionary throws.
        /// </summary>
        public JObject ConvertToJObject(System.Collections.Generic.Dictionary<string, object> dic)
        {
            JObject jObject = new JObject();
            foreach (var item in dic)
            {
                jObject.Add(new JProperty(item.Key, (dynamic)item.Value));
            }
            return jObject;
        }

        /// <summary>
        /// The JSON text comes from JObject.ToString, which uses indented formatting.
        /// </summary>
        public string ConvertToJsonString(System.Collections.Generic.Dictionary<string, object> dic)
        {
            JObject jObject = ConvertToJObject(dic);
            if (jObject == null) return "";
            return jObject.ToString();
        }


        /// <summary>
        /// Semicolon-separated lists set by PrepareAgvPositionInterval, one entry per AGV in the
        /// same order as DP_Statistic_Idx.
        /// </summary>
        public string DP_Statistic_XStr { get; set; }
        public string DP_Statistic_YStr { get; set; }
        public string DP_Statistic_AngleStr { get; set; }
        public string DP_Statistic_TimeStr { get; set; }
        public string DP_Statistic_Idx { get; set; }
        public string AgvPositionModifyTime { get; set; } = "";
        /// <summary>
        /// Walks all AGVs and builds one semicolon-terminated list each for IDs, X, Y, angle and
        /// time. For example, AGVs 1 and 2 give Idx "1;2;", and the nth entry of each list belongs
        /// to the nth ID. If anything throws, the lists keep their previous values, but ModifyTime
        /// has already been updated.
        /// </summary>
        public JObject PrepareAgvPositionInterval()
        {
            System.Collections.Generic.Dictionary<string, object> obj = new System.Collections.Generic.Dictionary<string, object>();
            try
            {
                // Stamped before the AGVs are read, so the time is set even when the loop below
                // fails.
                string curTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                AgvPositionModifyTime = curTime;
                string idx_list = "";
                string xstr_list = "";
                string ystr_list = "";
                string anglestr_list = "";
                string timestr_list = "";
                BradeZo.Model.Global.Instance.Agvs.Foreach(agv =>
                {
                    idx_list += agv.ID.ToString() + ";";
                    // A null result becomes four null entries, which appear as empty items between
                    // the semicolons. A result with fewer than four items throws on indexing, and
                    // the exception is caught below.
                    string[] info = agv.MovementInfoOutput(2000) ?? new string[4];
                    if (info != null)
                    {
                        xstr_list += info[0] + ";";
                        ystr_list += info[1] + ";";
                        anglestr_list += info[2] + ";";
                        timestr_list += info[3] + ";";
                    }
                });
                // The properties change only after every AGV has been read, so a failure partway
                // through leaves all of them at their earlier values.
                DP_Statistic_Idx = idx_list;
                DP_Statistic_XStr = xstr_list;
                DP_Statistic_YStr = ystr_list;
                DP_Statistic_AngleStr = anglestr_list;
                DP_Statistic_TimeStr = timestr_list;
            }
            catch
            {
                
            }

            // Reads the properties back, so the response carries either the new lists or the
            // previous ones, which are null until a pass succeeds.
            obj.Add("XStr", DP_Statistic_XStr);
            obj.Add("YStr", DP_Statistic_YStr);
            obj.Add("AngleStr", DP_Statistic_AngleStr);
            obj.Add("TimeStr", DP_Statistic_TimeStr);
            obj.Add("Idx", DP_Statistic_Idx);
            obj.Add("ModifyTime", AgvPositionModifyTime);
            return ConvertToJObject(obj);
        }
    }
}
