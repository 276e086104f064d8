/*
 * Creates named route strategies and registers them in the shared RouteAPICollection singleton,
 * reusing any entry already registered under the same name. Each factory returns the existing
 * entry when its type matches. It returns null when the name is held by another RouteAPI type, so
 * a name appears at most once across all types. RouteAPIActive then sets Active on one named entry
 * and clears it on the other entries of the same type.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;

namespace BradeZo.Items
{
    public static class RouteAPIHelper
    {
        public static RouteRatios RouteRatiosFactory(string name, Func<IRunTimeInfoCollection, IPathDir, Decision, IViViItem, bool, double?> ratioFunc)
        {
            RouteAPI exist = Exist(name);
            // When an existing entry is returned, the func passed in is discarded, so the first
            // registration's delegate stays in use.
            if (exist != null)
            {
                if (exist is RouteRatios)
                    return exist as RouteRatios;
                else
                    return null;
            }
            RouteRatios route = new RouteRatios();
            route.Name = name;
            route.RatioFunc = ratioFunc;
            RouteAPICollection.Instance.RouteAPIs.Add(route);
            return route;
        }

        public static RouteFoundOne RouteFoundOneFactory(string name, Func<IViViItem, IViViItem> foundOneFunc)
        {
            RouteAPI exist = Exist(name);
            if (exist != null)
            {
                if (exist is RouteFoundOne)
                    return exist as RouteFoundOne;
                else
                    return null;
            }
            RouteFoundOne route = new RouteFoundOne();
            route.Name = name;
            route.FoundOneFunc = foundOneFunc;
            RouteAPICollection.Instance.RouteAPIs.Add(route);
            return route;
        }

        public static RouteAPI Exist(string name)
        {
            // This is a linear search with string ==, so matching is ordinal and case-sensitive,
            // and the first match in list order wins.
            return RouteAPICollection.Instance.RouteAPIs.Where(x => x.Name == name).FirstOrDefault();
        }
        public static void RouteAPIActive<T>(string name)
        {
            RouteAPI exist = RouteAPICollection.Instance.RouteAPIs.Where(x => x.Name == name && x is T).FirstOrDefault();
            // An unknown name, or a name registered under a different type, leaves every Active
            // flag unchanged.
            if (exist == null)
                return;
            RouteAPICollection.Instance.RouteAPIs.Foreach(routeAPI =>
            {
                // Entries of other types keep their flags, so one active entry per type can
                // coexist. For example, a RouteRatios and a RouteFoundOne can both be active.
                if (routeAPI is T)
                {
                    if (routeAPI == exist)
                        exist.Active = true;
                    else
                        routeAPI.Active = false;
                }
            });
        }
    }
}
