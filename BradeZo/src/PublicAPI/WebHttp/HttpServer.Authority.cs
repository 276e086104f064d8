/*
 * Reads the user name and password from the request's session and passes both to the global
 * authority lookup.
 */
using Microsoft.AspNetCore.Http;
using BradeZo.Modules.Authority;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class HttpServer
    {
        public BradeZo.Modules.Authority.AuthorityEntity GetAuthority(Microsoft.AspNetCore.Http.HttpRequest req)
        {
            // Either value is null if the session lacks that key, and is passed on unchanged.
            string UserName = req.HttpContext.Session.GetString("userName");
            string Password = req.HttpContext.Session.GetString("password");
            return BradeZo.Model.Global.Instance.GetAuthority(UserName, Password);
        }
    }
}
