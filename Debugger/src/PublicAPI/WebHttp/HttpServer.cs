/*
 * Hosts an embedded ASP.NET Core web server for the debugger's browser views. InitServerResource
 * builds the WebApplication with session, MVC, Swagger and five static folders under views;
 * SystemHttpApi maps the login, menu, page-jump and leaf-editor routes; StartServer adds the
 * remaining middleware and starts the server without waiting for it. The parameterless constructor
 * runs all three steps for the shared Instance, listening on port 10001 on every interface, while
 * the other constructor leaves StartServer to its caller. RefreshPages merges the Samples and
 * PagesDictionary menu.json files into one level-tagged menu tree and writes an HTML host page
 * beside each page script, built from BasePage.html. A Swagger document filter appends tables of
 * enum values to schema and parameter descriptions.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json.Linq;
using static Debugger.Viewer.View.CoreHelper;
using MyJsonTool;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.IO;
using Debugger.Model.Commu;


namespace Debugger.PublicAPI.WebHttp
{
	public class HttpServer
	{
		/// <summary>
		/// Builder and app are kept as a pair: Stop sets builder to null so that the next
		/// InitServerResource creates a fresh builder before it builds a new app.
		/// </summary>
		private WebApplicationBuilder builder;
		private WebApplication app;
		static DateTime RunTime = DateTime.Now;
        /// <summary>
        /// Template for every generated page. Static initializers run in textual order, so this
        /// path and the cache below are set before the instance field further down runs the
        /// constructor, which reaches GenerateHtml through RefreshPages.
        /// </summary>
        static string pageHtml = Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\BasePage.html";
        /// <summary>
        /// Caches the template text. GenerateHtml reads it only while this is empty, so template
        /// edits made after the first generation in a process are not picked up.
        /// </summary>
        static string pageHtmlFile = "";
		static HttpServer instance = new HttpServer();

        public static HttpServer Instance { get { return instance; } }
		public WebApplication App { get { return app; } }
		/// <summary>
		/// Builds a small HTML page whose script shows the message and then either goes back one
		/// history step (empty gotoUrl) or navigates to gotoUrl. Nulls become empty strings first.
		/// For example, Alert("T", "Saved", "") yields a script of alert('Saved');history.back();.
		/// The arguments are placed into the markup and script exactly as given.
		/// </summary>
		public IResult Alert(string title, string message, string gotoUrl)
		{
			if (title == null) title = "";
			if (message == null) message = "";
			if (gotoUrl == null) gotoUrl = "";
			return Results.Text(
				string.Format("<html><head><meta http-equiv='Content-Type' content='text/html; charset = utf-8' /><title>{0}'</title></head><body><script type='text/javascript'>alert('{1}');{2}</script></body></html>", title, message, gotoUrl == "" ? "history.back();" : "location.href='" + gotoUrl + "';"), "text/html");
		}
        /// <summary>
        /// Returns a text/html response whose only content is a script that sets location.href, so
        /// the browser follows it as a client-side redirect rather than through an HTTP redirect
        /// status.
        /// </summary>
        public IResult Jump(string url)
        {
            return Results.Text(
				string.Format("<script type='text/javascript'>location.href='{0}'</script>", url), "text/html");
        }
		/// <summary>
		/// Adds middleware that appends the same fixed cookie to every response before the rest of
		/// the pipeline runs. The cookie is valid for one day on path "/" and is readable from page
		/// script. InitServerResource calls this before it registers the file servers, so static
		/// file responses carry the cookie too.
		/// </summary>
		public void Configure(IApplicationBuilder app, IHostingEnvironment env)
		{
			app.Use(async (context, next) =>
			{
				var cookieOpt = new CookieOptions()
				{
					Path = "/",
					Expires = DateTimeOffset.UtcNow.AddDays(1),
					IsEssential = true,
					HttpOnly = false,
					Secure = false
				};
				context.Response.Cookies.Append("MyCookieId", "SomeCookieID", cookieOpt);
				await next.Invoke();
			});
		}
		public Model.Global.SafeList<RemoteConnections> RemoteConnections { get; set; } = new Model.Global.SafeList<RemoteConnections>();
		public string Url { set; get; } = "";
		/// <summary>
		/// Constructor used by the static Instance. It must run in this order: the app has to exist
		/// before routes are mapped, and the routes have to be mapped before StartServer adds
		/// routing and starts listening.
		/// </summary>
		public HttpServer()
		{
			InitServerResource();
            SystemHttpApi(app);
            Url = string.Format("http://{0}:{1}", "*", 10001);
			StartServer();
		}
		/// <summary>
		/// Builds the app and sets the listen URL but does not start anything. The caller must call
		/// StartServer. With single set to true, none of the system routes (login, menus, editor)
		/// are mapped.
		/// </summary>
		public HttpServer(string scriptUrl, bool single = false)
		{
			InitServerResource();
			if (!single)
				SystemHttpApi(app);
			Url = scriptUrl;
        }
		bool breakFlag = false;
		Task task = null;
		CancellationTokenSource cancellationTokenSource = null;
		/// <summary>
		/// Maps a file name, exactly as the editor client sent it, to the last line number it
		/// reported. SendFileInfo writes entries and GetFile reads them back as "row", which is 0
		/// when no entry exists.
		/// </summary>
		public Dictionary< string, int> FileInfos { get; set; } = new Dictionary<string, int>();
		/// <summary>
		/// An empty Url leaves the server unstarted. Session, routing and Swagger are added here,
		/// after the cookie middleware and file servers from InitServerResource, so a request
		/// answered by a file server ends there and never reaches them. RunAsync is not awaited, so
		/// this returns while the server keeps running.
		/// </summary>
		public void StartServer()
		{
			if (Url != "")
			{
				app.UseSession();
                app.UseStaticFiles();
                app.UseRouting();
                app.UseAuthorization();
                app.MapDefaultControllerRoute();
                app.UseSwagger();
                app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v1/swagger.json", "Api v1"));
                app.RunAsync(Url);
            }
		}
		/// <summary>
		/// Cancels any pending token, blocks until the host has stopped, and clears builder so that
		/// a later InitServerResource starts from a new builder.
		/// </summary>
		public void Stop()
		{
            breakFlag = true;
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = null;
            app.StopAsync().GetAwaiter().GetResult();
            builder = null;
		}
        /// <summary>
        /// Creates the builder only when none exists. Logging is switched off, and the content root
        /// is the application's views folder. Because the environment name is Staging,
        /// IsDevelopment is false and the developer exception page is not added. Every service
        /// registration below runs on each call.
        /// </summary>
        public void InitServerResource()
		{
			breakFlag = false;
			if (task != null) cancellationTokenSource?.Cancel();
			if (builder == null)
			{
                builder = WebApplication.CreateBuilder(new WebApplicationOptions
                {
                    ApplicationName = typeof(HttpServer).Assembly.FullName,
                    ContentRootPath = Associate.GetApplicationDirectory()+ "\\views\\",
                    EnvironmentName = Environments.Staging,
                });
                builder.Logging.SetMinimumLevel(LogLevel.None);
            }
            builder.Services.AddEndpointsApiExplorer();
            builder.Services.AddDistributedMemoryCache();
            builder.Services.AddSession();

			builder.Services.AddControllersWithViews();
            builder.Services.AddDirectoryBrowser();
            // Swagger is set up with example filters, the enum description filter declared below,
            // inline enum schemas, and XML comments read from a file named after the executing
            // assembly in the base directory.
            builder.Services.AddSwaggerGen(opts =>
            {
                opts.ExampleFilters();
                //修改enum类型在swagger中展示
                opts.DocumentFilter<SwaggerAddEnumDescriptions>();
                opts.UseInlineDefinitionsForEnums();
                //添加xml参数
                var xmlFile = $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name}.xml";
                opts.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, xmlFile));
                opts.SwaggerDoc("v1", new OpenApiInfo { Title = "Api", Version = "v1" });
            });
            builder.Services.AddSwaggerExamplesFromAssemblies(System.Reflection.Assembly.GetEntryAssembly());
            app = builder.Build();
			if (app.Environment.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();

			}
			// The env argument is passed as null. Configure only installs the cookie middleware.
			Configure(app,null);
            // Each folder under views is served at the request path of the same name, with
            // directory listings enabled. PhysicalFileProvider throws when its folder does not
            // exist, and the empty catch then skips every mount after the missing folder. For
            // example, a missing Samples folder leaves Resources unmounted as well.
            try
            {
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "FrontEnd")),
                    RequestPath = "/FrontEnd",
                    EnableDirectoryBrowsing = true,
                });
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "JavaScript")),
                    RequestPath = "/JavaScript",
                    EnableDirectoryBrowsing = true,
                });
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "PagesDictionary")),
                    RequestPath = "/PagesDictionary",
                    EnableDirectoryBrowsing = true,
                });
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "Samples")),
                    RequestPath = "/Samples",
                    EnableDirectoryBrowsing = true,
                });
                app.UseFileServer(new FileServerOptions
                {
                    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "Resources")),
                    RequestPath = "/Resources",
                    EnableDirectoryBrowsing = true,
                });
            }
            catch
            {
            }            
		}

        /// <summary>
        /// Called after a WriteFile request has saved a file, with the resolved path and the new
        /// content.
        /// </summary>
        public Action<string, string> WriteEditorFileAction { get; set; }

        /// <summary>
        /// Merged menu tree from GenerateMenu that /view/GetMenus returns. It stays null, and the
        /// route returns "[]", until RefreshPages has parsed both menu files.
        /// </summary>
        public JArray MenusJarr { get; set; } = null;
        public JArray UserMenus { get; set; }
        public JArray SysMenus { get; set; }
        string menu = Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\menu.json";
        string sysMenu = Associate.GetApplicationDirectory() + "\\views\\Samples\\menu.json";
        string menuFile = "";
        JObject menuObj = null;
        /// <summary>
        /// Returns at once, without regenerating any pages, unless both menu files exist. The
        /// clones are taken before AddRange, because AddRange changes menusSys in place. SysMenus
        /// and UserMenus therefore keep the separate lists, while MenusJarr holds the system
        /// entries followed by the user ones. A parse failure is swallowed and leaves the previous
        /// menus as they were. Every .js file under both folders then gets its HTML host page
        /// regenerated, and a failure on one file does not stop the rest.
        /// </summary>
        public void RefreshPages()
        {
            if (!File.Exists(menu)) return;
			if (!File.Exists(sysMenu)) return;
            menuFile = File.ReadAllText(menu);
			var sysMenuFile = File.ReadAllText(sysMenu);
            try
            {
                menuObj = JObject.Parse(menuFile);
                var sysObj = JObject.Parse(sysMenuFile);
                if (menuObj["menus"] != null && sysObj["menus"] != null)
				{
                    JArray menusSys = sysObj["menus"] as JArray;
                    JArray menusA = menuObj["menus"] as JArray;
					SysMenus = menusSys.DeepClone() as JArray;
					UserMenus = menusA.DeepClone() as JArray;
					menusSys.AddRange(menusA);
					MenusJarr = GenerateMenu(0, menusSys);
				}

			}
            catch
            { 
            }
            var files = Directory.GetFiles(Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\", "*.*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                if (file.EndsWith(".js"))
                {
                    try
                    {
                        GenerateHtml(file);
                    }
                    catch
                    {
                    }
                }
            }
            var files1 = Directory.GetFiles(Associate.GetApplicationDirectory() + "\\views\\Samples\\", "*.*", SearchOption.AllDirectories);
            foreach (var file in files1)
            {
                if (file.EndsWith(".js"))
                {
                    try
                    {
                        GenerateHtml(file,"Samples");
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds each menu entry with only name, icon and page, plus a fixed manager=false and
        /// its depth. Nested "items" recurse with level+1, so a top-level entry gets level 0 and
        /// its children get level 1. A missing key becomes a null-valued property, and an empty or
        /// absent items list adds no "items" property.
        /// </summary>
        public JArray GenerateMenu(int level, JArray menus)
        {
            JArray jarr = new JArray();
            foreach (var item in menus)
            {
                JObject jobj = new JObject();
                var name = item["name"]?.ToString();
                var minUserType = item["minUserType"]?.ToString();
                var mode = item["mode"]?.ToString();
                var icon = item["icon"]?.ToString();
                var page = item["page"]?.ToString();
                JArray usingFile = item["using"] as JArray;
                JArray items = item["items"] as JArray;
                jobj.Add(new JProperty("name", name));
                jobj.Add(new JProperty("icon", icon));
                jobj.Add(new JProperty("page", page));
                jobj.Add(new JProperty("manager", false));
                jobj.Add(new JProperty("level", level));
                if (items != null && items.Count > 0)
                {
                    var jarr2 = GenerateMenu(level + 1, items);
                    jobj.Add(new JProperty("items", jarr2));
                }
                jarr.Add(jobj);
            }
            return jarr;
        }
        /// <summary>
        /// Normalizes both paths to full form and tests, ignoring case, whether the file lies under
        /// any of the folders. The separator is added so that a root of views\Samples does not
        /// match views\SamplesOld\x.js. Any exception from path normalization gives false.
        /// </summary>
        private static bool IsInsideFolder(string path, params string[] folders)
        {
            try
            {
                var full = Path.GetFullPath(path);
                foreach (var folder in folders)
                {
                    var root = Path.GetFullPath(folder);
                    if (!root.EndsWith(Path.DirectorySeparatorChar)) root += Path.DirectorySeparatorChar;
                    if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Walks the tree depth-first and sets the directory, each of its files and each
        /// subdirectory to FileAttributes.Normal, which also clears read-only. A null argument does
        /// nothing.
        /// </summary>
        private void ClearReadOnly(DirectoryInfo parentDirectory)
        {
            if (parentDirectory != null)
            {
                parentDirectory.Attributes = FileAttributes.Normal;
                foreach (var fi in parentDirectory.GetFiles())
                {
                    fi.Attributes = FileAttributes.Normal;
                }
                foreach (var di in parentDirectory.GetDirectories())
                {
                    ClearReadOnly(di);
                }
            }
        }

        /// <summary>
        /// Makes an HTML host page for one page script. The script's depth below subPath sets how
        /// many "../" steps lead back to the views level. For example, dir\sub\a.js gives
        /// "sub/a.js", one slash, and pre "../".
        /// </summary>
        public static void GenerateHtml(string filename, string subPath = "PagesDictionary")
        {
            if (!File.Exists(pageHtml)) return;
            if (pageHtmlFile == "") pageHtmlFile = File.ReadAllText(pageHtml);
            
            var content = File.ReadAllText(filename);
            string dir = Associate.GetApplicationDirectory() + "\\views\\" + subPath;
            IEnumerable<string> lines = File.ReadLines(filename);
            // Only lines that begin with "import" once leading spaces are removed count as
            // imports.
            List<string> sentences = lines.Where(x => x.TrimStart(' ').StartsWith("import")).ToList();
            string jsStr = "";
            string cssStr = "";
            List<string> strr = new List<string>();
            string pre0 = filename.Replace(dir, "");
            pre0 = pre0.Replace("\\", "/");
            if (pre0.StartsWith('/')) pre0 = pre0.Substring(1);
            int counts = pre0.Where(x => x == '/').Count();
            string pre = "";
            for (int i = 0; i < counts; i++)
            {
                pre += "../";
            }
            List<string> importSentences = new List<string>();
            foreach (var str in sentences)
            {
                if (str.Contains("import"))
                {
                    // Only the second space-separated token is used as the import target. Its
                    // leading quote is removed, every "../" is stripped, and the path is rebased
                    // onto the views level. With pre "../", the line import '../JavaScript/x.js';
                    // becomes import '../../JavaScript/x.js';. A line with fewer than two tokens
                    // is kept unchanged.
                    var d= str.Split(' ',StringSplitOptions.RemoveEmptyEntries);
                    if (d.Length >= 2)
                    {
						if (d[1].StartsWith('\'')) d[1] = d[1].Substring(1);
						var file = d[1].Replace("../", "");
                        file = "import '" + pre + "../" + file;
                        importSentences.Add(file);
				    }
                    else importSentences.Add(str);
                }

            }
            
            string cssOneStr = "";
            foreach (var str in importSentences)
            {
                // Removes "import " and the last character, which for import '…'; is the
                // semicolon, leaving the quoted path. Paths that end in .css' become link tags,
                // and the quotes carry over as the attribute quotes.
                var trimStrStart = str.TrimStart(' ');
				trimStrStart = trimStrStart.TrimEnd(' ');
                var pureStr = trimStrStart.Substring("import ".Length);
				pureStr = pureStr.Substring(0, pureStr.Length - 1);
				if (pureStr.EndsWith(".css'"))
                {
                    cssOneStr = string.Format("<link rel=\"stylesheet\" href={0}>", pureStr);
                    strr.Add(cssOneStr);
                }
            }
            cssStr = string.Join(Environment.NewLine, strr);
            strr.Clear();
            // Same parsing as the CSS pass, but .js' targets become classic script tags. strr was
            // cleared above so that the two groups stay separate.
            foreach (var str in importSentences)
            {
                var trimStrStart = str.TrimStart(' ');
                trimStrStart = trimStrStart.TrimEnd(' ');
                var pureStr = trimStrStart.Substring("import ".Length);
                pureStr = pureStr.Substring(0, pureStr.Length - 1);
                if (pureStr.EndsWith(".js'"))
                {
                    cssOneStr = string.Format("<script type=\"text/javascript\" src={0}></script>", pureStr);
                    strr.Add(cssOneStr);
                }
            }
            jsStr = string.Join(Environment.NewLine, strr);
            // The template's {JavaScript}, {Style} and {Binding leaf} placeholders receive the
            // generated tags. For dir\sub\a.js, filenameC becomes "../PagesDictionary/sub/a.js"
            // once backslashes are turned into slashes and doubled slashes are collapsed.
            var fileStr = pageHtmlFile.Replace("{JavaScript}", jsStr);
            fileStr = fileStr.Replace("{Style}", cssStr);
            var filenameC = "../"+ subPath + "/" + filename.Replace(dir, "");
            filenameC = filenameC.Replace("\\", "/");
            filenameC = filenameC.Replace("//", "/");
            // Only scripts in subfolders need this. The template's jQuery references are written
            // relative to the top folder, so they get the extra "../" steps, and the read-only
            // flag on the target folder is cleared first, with any failure ignored.
            if (pre != "")
            {
                try 
                { 
                    File.SetAttributes(dir, File.GetAttributes(dir) & ~FileAttributes.ReadOnly); 
                }                
                catch
                { }
                fileStr = fileStr.Replace("../JavaScript/jquery.min.js", pre + "../JavaScript/jquery.min.js");
                fileStr = fileStr.Replace("../JavaScript/jquery-ui.min.js", pre + "../JavaScript/jquery-ui.min.js");
            }

			// The page script itself is loaded as an ES module. For sub/a.js its src is
			// "../../PagesDictionary/sub/a.js".
			fileStr = fileStr.Replace("{Binding leaf}", string.Format("<script type='module' src={0}></script>", pre + filenameC));
            // The last three characters are dropped on the assumption that the name ends in ".js",
            // which holds for the files RefreshPages passes in. The path
            // views\PagesDictionary\../PagesDictionary/sub/a + ".html" resolves to sub\a.html
            // beside the script. Any existing file is deleted and then rewritten.
            if (filenameC.Contains(".js"))
            {
                filenameC = filenameC.Substring(0, filenameC.Length - 3);
                var filenameSub = Associate.GetApplicationDirectory() + "\\views\\" + subPath + "\\" + filenameC + ".html";
                if (File.Exists(filenameSub))File.Delete(filenameSub);
				File.WriteAllText(filenameSub, fileStr);
			}
		}
		/// <summary>
		/// Registers the built-in routes, all tagged for Swagger, and calls RefreshPages so that
		/// the menus and generated pages exist before the server starts.
		/// </summary>
		public void SystemHttpApi(WebApplication app)
		{
			// A session holding both userName and password is sent on to the front-end root page.
			// Otherwise views\index.html is read from disk on every request and returned.
			app.MapGet("/", (HttpRequest req) => 
				{
					if (req.HttpContext.Session.Keys.Contains("userName") && req.HttpContext.Session.Keys.Contains("password")) 
					{
						string userName = req.HttpContext.Session.GetString("userName");
						string password = req.HttpContext.Session.GetString("password");
						return Jump("FrontEnd/Root.html");
					}
					string indexFile = File.ReadAllText(Associate.GetApplicationDirectory() + "\\views\\index.html");
					return Results.Extensions.Html(indexFile);
                }).WithTags("系统内部");
            // Hands the posted form values to CommuHelper for the session and a cookie, using the
            // same key names that "/" and WriteFile test for, and then sends the browser to the
            // front-end root page.
            app.MapPost("/login_process", async (HttpRequest req, HttpContext context) =>
            {
                var userName = req.Form["userName"].ToString();
				var password = req.Form["password"].ToString();
                Model.Commu.CommuHelper.AddSession(req, "userName", userName);
                Model.Commu.CommuHelper.AddSession(req, "password", password);
                Model.Commu.CommuHelper.AddCookies(req, "userName", userName);
                return Jump("FrontEnd/Root.html");
            }).WithTags("系统内部");
            RefreshPages();
			app.MapGet("/LeafEditor", async (HttpRequest req, HttpContext context) =>
			{
                var basePath = Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\";
                var baseSysPath = Associate.GetApplicationDirectory() + "\\views\\Samples\\";

                // For fn=GetFile, a fileName that already exists as a path is used unchanged, and
                // any other name is taken as relative to PagesDictionary. The resolved file must
                // lie inside PagesDictionary or Samples. The reply is JSON with the file text and
                // the remembered row. Any other fn, a missing file or a path outside both folders
                // gets an empty 200 OK.
                var fn = req.Query["fn"].ToString();
                if (fn == "GetFile")
                {
                    var fileName = req.Query["fileName"].ToString();
                    bool inSysMenu = File.Exists(fileName);
                    var fileNameTmp = inSysMenu ?fileName: basePath + fileName;
                    if (File.Exists(fileNameTmp) && IsInsideFolder(fileNameTmp, basePath, baseSysPath))
                    {
                        string fileString = File.ReadAllText(fileNameTmp);
                        var jobj = new JObject();
                        jobj.Add(new JProperty("content", fileString));
                        
                        int row = 0;
                        if (FileInfos.ContainsKey(fileName)) row = FileInfos[fileName];
                        jobj.Add(new JProperty("row", row));
                        return Results.Text(jobj.ToString());
                    }
                    
                }
                return Results.Ok();

			}).WithTags("系统内部");
            app.MapPost("/LeafEditor", async (HttpRequest req, HttpContext context) =>
            {
                var basePath = Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\";
                var baseSysPath = Associate.GetApplicationDirectory() + "\\views\\Samples\\";

                var fn = req.Query["fn"].ToString();
                if (fn == "WriteFile")
                {
                    // The editor windows post from this machine without a login; other clients need a logged-in session.
                    var remoteIp = context.Connection.RemoteIpAddress;
                    var fromThisMachine = remoteIp != null && (System.Net.IPAddress.IsLoopback(remoteIp) || remoteIp.Equals(context.Connection.LocalIpAddress));
                    if (!fromThisMachine && (!context.Session.Keys.Contains("userName") || !context.Session.Keys.Contains("password")))
                        return Results.Ok();
                    // Only files that already exist are overwritten, and only inside the two page
                    // folders, using the same name resolution as GetFile. After writing,
                    // WriteEditorFileAction receives the resolved path.
                    var fileName = req.Form["fileName"].ToString();
                    bool inSysMenu = File.Exists(fileName);
                    var file = req.Form["file"].ToString();
                    var fileNameTmp = inSysMenu ? fileName : basePath + fileName;
                    if (fileName != null && File.Exists(fileNameTmp) && IsInsideFolder(fileNameTmp, basePath, baseSysPath))
                    {
                        File.WriteAllText(fileNameTmp, file);
                        WriteEditorFileAction?.Invoke(fileNameTmp, file);
                        return Results.Ok();
                    }
                }
                // Records the editor's current line for a file name, adding or replacing the
                // entry. GetFile looks the entry up by the same unresolved name.
                if(fn == "SendFileInfo")
                {
                    var fileName = req.Form["fileName"].ToString();
					bool inSysMenu = File.Exists(fileName);
					var line = Model.API.ToObject<int>( req.Form["line"].ToString());
					if (!FileInfos.ContainsKey(fileName))FileInfos.Add(fileName, line);
                    else FileInfos[fileName] = line;
                }

                return Results.Ok();

            }).WithTags("系统内部");
			// Returns the merged tree from RefreshPages as JSON text, or "[]" when none has been
			// built.
			app.MapGet("/view/GetMenus", async (HttpRequest req, HttpContext context) =>
			{
				return Results.Text(MenusJarr == null ? "[]" : MenusJarr.ToString());
			}).WithTags("系统内部");
            // Turns a menu page script into the relative URL of its generated HTML page and
            // returns it as plain text, not as a redirect. An empty page, or one not ending in
            // .js, gets a redirect page to /pages/noOpen.html instead.
            app.MapGet("/view/JumpPage", async (HttpRequest req, HttpContext context) =>
            {

                var page = req.Query["page"].ToString();
                var name = req.Query["name"].ToString();
				if (page == "" || page == null) return Jump("/pages/noOpen.html");
                if (page.EndsWith(".js"))
                {
					// Samples is chosen when SysMenus, set by RefreshPages, lists the exact page
					// string before its leading slash is removed. For page "sub/a.js" outside
					// SysMenus, one slash gives "../../PagesDictionary/sub/a.html".
					bool inSysMenu = SysMenus.Where(x => x["page"]?.ToString() == page).Any();
					if (page.StartsWith('/')) page = page.Substring(1);
					int counts = page.Where(x => x == '/').Count();
                    string tmpStr = "";
                    for (int i = 0; i < counts; i++)
                    {
                        tmpStr += "../";
                    }
                    string dir = inSysMenu ?"Samples":"PagesDictionary";
					var pageConv = tmpStr + "../" + dir + "/" + page.Substring(0, page.Length - 3) + ".html";
					return Results.Text(pageConv);
				}
				return Jump("/pages/noOpen.html");
			}).WithTags("系统内部");
		}
        /// <summary>
        /// Swagger document filter that appends a line for each enum value (number, name and
        /// description text) to enum schemas and to enum-typed operation parameters.
        /// </summary>
        public class SwaggerAddEnumDescriptions : IDocumentFilter
        {
            /// <summary>
            /// Enum schemas are matched to a CLR type by their schema key. Parameters are matched
            /// through the API explorer descriptions for each path and method.
            /// </summary>
            public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
            {
                foreach (var prop in swaggerDoc.Components.Schemas
               .Where(x => x.Value?.Enum?.Count > 0))
                {
                    IList<Microsoft.OpenApi.Any.IOpenApiAny> list = prop.Value.Enum;
                    if (list != null && list.Count > 0)
                    {
                        prop.Value.Description += DescribeEnum(list, prop.Key);
                    }
                }

                foreach (var path in swaggerDoc.Paths)
                {
                    DescribeEnumParameters(path.Value.Operations, swaggerDoc, context.ApiDescriptions, path.Key);
                }
            }
            /// <summary>
            /// Swagger paths start with "/" while ApiDescription.RelativePath does not, so the path
            /// is trimmed before matching. Each operation is then paired with its description by
            /// HTTP method, ignoring case, and each parameter with its description by name.
            /// </summary>
            private void DescribeEnumParameters(IDictionary<OperationType, OpenApiOperation> operations, OpenApiDocument swaggerDoc, IEnumerable<ApiDescription> apiDescriptions, string path)
            {
                path = path.Trim('/');

                if (operations != null)
                {
                    var apiParams = apiDescriptions.Where(a => a.RelativePath == path);

                    foreach (var oper in operations)
                    {
                        var actionApiDes = apiParams.FirstOrDefault(a => a.HttpMethod.Equals(oper.Key.ToString(), StringComparison.InvariantCultureIgnoreCase));
                        foreach (var param in oper.Value.Parameters)
                        {
                            var apiParamDes = actionApiDes.ParameterDescriptions.FirstOrDefault(a => a.Name == param.Name);
                            if (apiParamDes != null && TryGetEnumType(apiParamDes.Type, out Type enumType))
                            {
                                IList<Microsoft.OpenApi.Any.IOpenApiAny> list = param.Schema.Enum;
                                if (list != null && list.Count > 0)
                                {
                                    param.Description += DescribeEnum(list, enumType);
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Accepts a plain enum, Nullable of an enum, or a type that is or implements
            /// IEnumerable of an enum. For example, List&lt;TaskUnitEnum&gt; is found through its
            /// IEnumerable&lt;TaskUnitEnum&gt; interface. A Nullable of a non-enum type returns
            /// false without looking at interfaces.
            /// </summary>
            private bool TryGetEnumType(Type type, out Type enumType)
            {
                if (type.IsEnum)
                {
                    enumType = type;

                    return true;
                }

                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var underlyingType = Nullable.GetUnderlyingType(type);

                    if (underlyingType != null && underlyingType.IsEnum)
                    {
                        enumType = underlyingType;

                        return true;
                    }
                }
                else
                {
                    var enumerableType = GetTypeIEnumerableType(type);
                    if (enumerableType != null && enumerableType.IsEnum)
                    {
                        enumType = enumerableType;

                        return true;
                    }

                    var interfaces = type.GetInterfaces();
                    foreach (var i in interfaces)
                    {
                        enumerableType = GetTypeIEnumerableType(i);
                        if (enumerableType != null && enumerableType.IsEnum)
                        {
                            enumType = enumerableType;

                            return true;
                        }
                    }
                }

                enumType = null;

                return false;
            }
            /// <summary>
            /// Returns the element type only when the type is exactly IEnumerable&lt;T&gt; and T is
            /// an enum. Otherwise it returns null.
            /// </summary>
            private Type GetTypeIEnumerableType(Type type)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    var enumerableType = type.GetGenericArguments()[0];

                    if (enumerableType.IsEnum)
                    {
                        return enumerableType;
                    }
                }

                return null;
            }
            /// <summary>
            /// Searches every type in every loaded assembly by simple name and takes the first
            /// match, so two types with the same name resolve to whichever comes first.
            /// </summary>
            private Type GetEnumTypeByName(string enumTypeName)
            {
                return AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes()).FirstOrDefault(x => x.Name == enumTypeName);
            }
            /// <summary>
            /// String entries are parsed by name and cast to int, and integer entries are mapped
            /// back to a name. For TaskUnitEnum with integer entries 0 and 1 the result is
            /// "&lt;/br&gt;0 = Move […], &lt;/br&gt;1 = DoAction […]", where each bracket holds the
            /// ToDescriptionString text.
            /// </summary>
            private string DescribeEnum(IList<Microsoft.OpenApi.Any.IOpenApiAny> enums, Type enumType)
            {
                List<string> enumDescriptions = new List<string>();

                foreach (var item in enums)
                {
                    if (item is Microsoft.OpenApi.Any.OpenApiString string_enum)
                    {
                        string value = string_enum.Value;

                        enumDescriptions.Add($"</br>{(int)Enum.Parse(enumType, value)} = {value} [{Enum.Parse(enumType, value).ToDescriptionString()}]");
                    }
                    else if (item is Microsoft.OpenApi.Any.OpenApiInteger int_enum)
                    {
                        int value = int_enum.Value;
                        enumDescriptions.Add($"</br>{value} = {Enum.GetName(enumType, value)} [{Enum.GetName(enumType, value).ToDescriptionString()}]");
                    }
                }

                return string.Join(", ", enumDescriptions.ToArray());
            }

            /// <summary>
            /// Schema variant that resolves the enum type from its name. When no type matches it
            /// returns null, and appending null to a description leaves that description unchanged.
            /// </summary>
            private string DescribeEnum(IList<Microsoft.OpenApi.Any.IOpenApiAny> enums, string proprtyTypeName)
            {
                List<string> enumDescriptions = new List<string>();
                var enumType = GetEnumTypeByName(proprtyTypeName);

                if (enumType == null)
                    return null;

                foreach (Microsoft.OpenApi.Any.IOpenApiAny item in enums)
                {
                    if (item is Microsoft.OpenApi.Any.OpenApiString string_enum)
                    {
                        string value = string_enum.Value;
                        enumDescriptions.Add($"</br>{(int)Enum.Parse(enumType, value)} = {value} {Enum.Parse(enumType, value).ToDescriptionString()}");
                    }
                    else if (item is Microsoft.OpenApi.Any.OpenApiInteger int_enum)
                    {
                        int value = int_enum.Value;
                        enumDescriptions.Add($"</br>{value} = {Enum.GetName(enumType, value)} {Enum.GetName(enumType, value).ToDescriptionString()}");
                    }
                }

                return string.Join(", ", enumDescriptions.ToArray());
            }
        }
        /// <summary>
        /// 请求agv信息示例对象
        /// </summary>
        public class GetInfoRequestProvider : IMultipleExamplesProvider<object>
        {
            /// <summary>
            /// Yields a single named example. Swashbuckle.AspNetCore.Filters discovers example
            /// providers through AddSwaggerExamplesFromAssemblies, which is given the entry
            /// assembly.
            /// </summary>
            public IEnumerable<SwaggerExample<object>> GetExamples()
            {
                yield return SwaggerExample.Create<object>(
                    "info等于getAgvInfo情况",
                    new q<string>("Agv-1")
                    );
            }
        }
        /// <summary>
        /// Holds a list of units together with the one marked as current. Units uses the same
        /// SafeList type as RemoteConnections.
        /// </summary>
        public class SeqTask
        {  
            public SeqTaskUnit Current { get; set; }
            public Model.Global.SafeList<SeqTaskUnit> Units { get; set; } = new Model.Global.SafeList<SeqTaskUnit>();
		}
        public class SeqTaskUnit
        {
            public enum TaskUnitEnum
            {
                Move,
                DoAction,
                ChangeProperty,
                ChangeLRedis
            }
            public string Name { get; set; }
        }
    }
}
