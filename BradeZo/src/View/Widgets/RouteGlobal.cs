/*
 * Holds one shared set of route line styles, each a stroke width and colour, reached through
 * Instance. Every property has a setter, so a style replaced through Instance is what every later
 * reader gets.
 */
using BradeZo.Viewer.View;

namespace BradeZo.View.Widgets;

public class RouteGlobal
{
    public static RouteGlobal Instance => instance;

    /// <summary>
    /// The history and cache styles are drawn at width 15, three times the width of the normal and
    /// both PBS styles.
    /// </summary>
    public RouteLineInfo HistoryRouteLineInfo { get; set; } = new RouteLineInfo() {
        StrokeWidth = 15,
        Stroke = "#FAFF00".ToColor(),
    };
    public RouteLineInfo CacheRouteLineInfo { get; set; } = new RouteLineInfo() {
        StrokeWidth = 15,
        Stroke = "#3000FF00".ToColor(),
    };
    public RouteLineInfo NormalRouteLineInfo { get; set; } = new RouteLineInfo() {
        StrokeWidth = 5,
        Stroke = "#00FF00".ToColor(),
    };
    public RouteLineInfo FrontPBSRouteLineInfo { get; set; } = new RouteLineInfo() {
        StrokeWidth = 5,
        Stroke = "#CB5A52".ToColor(),
    };
    public RouteLineInfo BackPBSRouteLineInfo { get; set; } = new RouteLineInfo() {
        StrokeWidth = 5,
        Stroke = "#6181A3".ToColor(),
    };
    /// <summary>
    /// Bound lines are the thinnest style, at width 2.
    /// </summary>
    public RouteLineInfo BoundLineInfo { get; set; } = new RouteLineInfo() {
        StrokeWidth = 2,
        Stroke = "#CFFC28".ToColor(),
    };

    /// <summary>
    /// Created once when the type is first used; Instance always returns this object.
    /// </summary>
    static RouteGlobal instance = new RouteGlobal();
}
