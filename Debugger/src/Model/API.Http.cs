using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.SwaggerGen;
using static Debugger.Model.API;

namespace Debugger.Model
{
    public static partial class API
    {

    }
}
