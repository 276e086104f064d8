/*
 * Provides the Swagger helper and the data shapes for the HTTP server's web API. A document filter
 * runs over the generated OpenAPI document in two passes. First, it lists the values of enum
 * schemas by finding a loaded CLR type with the schema's name. Second, it lists the enum values of
 * operation parameters by matching each path and HTTP method back to ApiExplorer descriptions and
 * resolving each parameter's CLR type to an enum. The DataContract classes describe map shapes,
 * stations and vehicles; each carries a MapInfoTypeEnum kind, and the road shapes also carry a
 * RoadType code set by their constructors. Static strings, the page path and the single instance
 * are process-wide state, and the example providers feed named request samples to the Swagger UI.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using BradeZo.Items;
using BradeZo.Modules;
using BradeZo.Modules.UserDefineWindow;
using BradeZo.Viewer.View;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.Filters;
using Microsoft.OpenApi.Models;
using Microsoft.AspNetCore.Http;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using static BradeZo.Viewer.View.DrawingAsset;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using static BradeZo.Model.Global;
using System.Windows.Controls;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;
using BradeZo.Model.Interface;
using BradeZo.Modules.Information;
using System.Windows.Forms;
using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;
using Microsoft.Extensions.Configuration;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.Windows.Controls.Primitives;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using Swashbuckle.AspNetCore.SwaggerUI;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi.Any;
using System.Collections;
using Point = System.Windows.Point;
using Size = System.Windows.Size;


namespace BradeZo.PublicAPI.WebHttp
{
    public partial class HttpServer
    {
        #region swagger帮助枚举库
        /// <summary>
        /// Turns bare enum value lists into readable text. Each value becomes "&lt;/br&gt;number =
        /// name" followed by description text, and the entries are joined with commas, so the
        /// Swagger UI shows one value per line.
        /// </summary>
        public class SwaggerAddEnumDescriptions : IDocumentFilter
        {
            /// <summary>
            /// Swashbuckle calls this after building the document. Schemas are matched to CLR types
            /// by name alone, so a schema whose key is not the simple name of a loaded enum type
            /// gets nothing appended.
            /// </summary>
            public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
            {
                // The null-conditional chain skips schemas whose Value or Enum is null as well as
                // those with no values.
                foreach (var property in swaggerDoc.Components.Schemas.Where(x => x.Value?.Enum?.Count > 0))
                {
                    IList<IOpenApiAny> propertyEnums = property.Value.Enum;
                    if (propertyEnums != null && propertyEnums.Count > 0)
                    {
                        // DescribeEnum returns null when no loaded type has this name, and
                        // appending null adds no text.
                        property.Value.Description += DescribeEnum(propertyEnums, property.Key);
                    }
                }

                // Path keys are templates such as "/api/map"; each key is passed on so the
                // matching ApiExplorer entries can be found.
                if (swaggerDoc.Paths.Count > 0)
                {
                    foreach (var pathItem in swaggerDoc.Paths)
                    {
                        DescribeEnumParameters(pathItem.Value.Operations, swaggerDoc, context.ApiDescriptions, pathItem.Key);
                    }

                }
            }

            /// <summary>
            /// Links OpenAPI operations back to ApiExplorer metadata, because only
            /// ApiParameterDescription carries the parameter's CLR Type that decides whether it is
            /// an enum.
            /// </summary>
            private void DescribeEnumParameters(IDictionary<OperationType, OpenApiOperation> operations, OpenApiDocument swaggerDoc, IEnumerable<ApiDescription> apiDescriptions, string path)
            {
                // OpenAPI path keys start with a slash while RelativePath does not, e.g.
                // "/api/agv/{id}" becomes "api/agv/{id}" so the equality test below can match.
                path = path.Trim('/');

                if (operations != null)
                {
                    // This query is deferred and runs again for each operation below, each time
                    // yielding the descriptions for this one path.
                    var requestApiDescriptions = apiDescriptions.Where(a => a.RelativePath == path);

                    foreach (var oper in operations)
                    {
                        // OperationType names are Pascal case (Get, Post) while HttpMethod is
                        // usually upper case (GET, POST), hence the case-insensitive comparison.
                        var apiDescription = requestApiDescriptions.FirstOrDefault(a => a.HttpMethod.Equals(oper.Key.ToString(), StringComparison.InvariantCultureIgnoreCase));

                        foreach (var param in oper.Value.Parameters)
                        {
                            // Parameters are paired by exact, case-sensitive name; a parameter
                            // with no matching description is left as it is.
                            var apiParameterDescription = apiDescription.ParameterDescriptions.FirstOrDefault(a => a.Name == param.Name);

                            // Alter description to include allowable values
                            if (apiParameterDescription != null && TryGetEnumType(apiParameterDescription.Type, out Type enumType))
                            {
                                // Takes the values already in the parameter's schema, so the
                                // listing shows exactly what the schema exposes, whether names or
                                // numbers.
                                IList<IOpenApiAny> paramEnums = param.Schema.Enum;
                                if (paramEnums != null && paramEnums.Count > 0)
                                {
                                    // This overload receives the resolved Type, so no search over
                                    // loaded assemblies happens for parameters.
                                    param.Description += DescribeEnum(paramEnums, enumType);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Recognises four shapes and reports the enum inside: the enum itself, a Nullable of
            /// an enum, IEnumerable of an enum, or any type implementing IEnumerable of an enum.
            /// For example, Color? gives Color, and List&lt;Color&gt; or Color[] gives Color
            /// through their interfaces. A string gives false because its element type, char, is
            /// not an enum.
            /// </summary>
            private bool TryGetEnumType(Type type, out Type enumType)
            {
                if (type.IsEnum)
                {
                    enumType = type;
                    return true;
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    Type underlyingType = Nullable.GetUnderlyingType(type);
                    if (underlyingType != null && underlyingType.IsEnum)
                    {
                        enumType = underlyingType;
                        return true;
                    }
                }
                else
                {
                    //IEnumerable<Enumtype>
                    Type itemsEnumType = GetTypeIEnumerableType(type);//若非则null，若是，则返回type类型
                    if (itemsEnumType != null && itemsEnumType.IsEnum)
                    {
                        enumType = itemsEnumType;
                        return true;
                    }

                    // Needed for concrete collections: List<Color> is not itself the generic
                    // IEnumerable<>, but it lists IEnumerable<Color> among its interfaces. The
                    // first interface that yields an enum wins.
                    Type[] interfacesType = type.GetInterfaces();
                    foreach (var interfaceType in interfacesType)
                    {
                        //从继承的接口获取类型
                        itemsEnumType = GetTypeIEnumerableType(interfaceType);//若非则null，若是，则返回type类型
                        if (itemsEnumType != null && itemsEnumType.IsEnum)
                        {
                            enumType = itemsEnumType;
                            return true;
                        }
                    }
                }

                // The out parameter must be assigned on every path, so the failure case sets it to
                // null.
                enumType = null;
                return false;
            }

            /// <summary>
            /// Recognises only a constructed IEnumerable&lt;T&gt; itself. For any other type, or
            /// when T is not an enum, it returns null, which is why TryGetEnumType also walks the
            /// interfaces.
            /// </summary>
            private Type GetTypeIEnumerableType(Type type)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    var listType = type.GetGenericArguments()[0];
                    if (listType.IsEnum)
                    {
                        return listType;
                    }
                }

                return null;
            }

            /// <summary>
            /// Scans every type of every loaded assembly and returns the first whose simple Name
            /// matches, ignoring the namespace. If two types share the name, the one found depends
            /// on assembly and type order. It returns null when nothing matches, and the scan is
            /// repeated for each enum schema.
            /// </summary>
            private Type GetEnumTypeByName(string enumTypeName)
            {
                return AppDomain.CurrentDomain.GetAssemblies()
                     .SelectMany(x => x.GetTypes())
                     .FirstOrDefault(x => x.Name == enumTypeName);
            }

            /// <summary>
            /// Builds one entry per value: the number, the name and, in brackets, the text returned
            /// by CoreHelper.ToDescriptionString. String values are parsed to the enum member and
            /// cast to int, and that branch passes the parsed value to ToDescriptionString. Integer
            /// values are turned into names with Enum.GetName, and that branch passes the name
            /// string. For example, integer 8 of MapInfoTypeEnum gives "&lt;/br&gt;8 = Agv [...]".
            /// Values of any other OpenApiAny kind add no entry, and an empty list yields an empty
            /// string.
            /// </summary>
            private string DescribeEnum(IList<IOpenApiAny> enums, Type enumType)
            {
                var enumDescriptions = new List<string>();

                foreach (var openApiAny in enums)
                {
                    if (openApiAny is OpenApiString)
                    {
                        var valueStr = ((OpenApiString)openApiAny).Value;
                        enumDescriptions.Add(string.Format("</br>{0} = {1} [{2}]",
                            (int)Enum.Parse(enumType, valueStr),
                            valueStr,
                            CoreHelper.ToDescriptionString(Enum.Parse(enumType, valueStr))
                            ));
                    }
                    else if (openApiAny is OpenApiInteger)
                    {
                        var valueInt = ((OpenApiInteger)openApiAny).Value;
                        enumDescriptions.Add(string.Format("</br>{0} = {1} [{2}]",
                            valueInt,
                            Enum.GetName(enumType, valueInt),
                            CoreHelper.ToDescriptionString(Enum.GetName(enumType, valueInt))
                            ));

                    }
                }
                // Each entry already starts with </br>, so in the rendered description each comma
                // ends up at the end of the previous line.
                return string.Join(", ", enumDescriptions.ToArray());
            }

            /// <summary>
            /// Gives the same listing as the Type overload but without brackets around the
            /// description text. The enum type is first looked up from the schema name, and the
            /// method returns null rather than an empty string when no type of that name is loaded.
            /// </summary>
            private string DescribeEnum(IList<IOpenApiAny> enums, string proprtyTypeName)
            {
                var enumDescriptions = new List<string>();

                Type enumType = GetEnumTypeByName(proprtyTypeName);
                if (enumType == null)
                    return null;

                foreach (var openApiAny in enums)
                {
                    if (openApiAny is OpenApiString openApiString)
                    {
                        // The cast to OpenApiPrimitive<string> reads the same Value that
                        // OpenApiString holds; the integer branch below does likewise with
                        // OpenApiPrimitive<int>.
                        var valueStr = ((OpenApiPrimitive<string>)openApiString).Value;
                        enumDescriptions.Add(string.Format("</br>{0} = {1} {2}",
                            (int)Enum.Parse(enumType, valueStr),
                            valueStr,
                            CoreHelper.ToDescriptionString(Enum.Parse(enumType, valueStr))
                            ));
                    }
                    else if (openApiAny is OpenApiInteger openApiInteger)
                    {
                        var valueInt = ((OpenApiPrimitive<int>)openApiInteger).Value;
                        enumDescriptions.Add(string.Format("</br>{0} = {1} {2}",
                            valueInt,
                            Enum.GetName(enumType, valueInt),
                            CoreHelper.ToDescriptionString(Enum.GetName(enumType,valueInt))
                            ));

                    }
                }
                return string.Join(", ", enumDescriptions.ToArray());
            }
        }
        #endregion
        #region 结构体
        /// <summary>
        /// Base of the map payloads; sn is its only member and is written with every derived
        /// object. Under DataContract, data contract serializers write only the members marked
        /// DataMember.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class WebInfo
        {
            [System.Runtime.Serialization.DataMember]
            public string sn { get; set; }
        }

        /// <summary>
        /// Vehicle pose on the map. The constructor sets InfoType to Agv (8 in MapInfoTypeEnum) and
        /// the position, angle and Idx. It leaves Type at 0 and sn at null unless they are set
        /// afterwards.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class MapAgv : WebInfo
        {
            [System.Runtime.Serialization.DataMember]
            public MapInfoTypeEnum InfoType { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float CenterX { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float CenterY { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float Angle { get; set; }
            [System.Runtime.Serialization.DataMember]
            public Guid Idx { get; set; }

            [System.Runtime.Serialization.DataMember]
            public int Type { get; set; }

            public MapAgv(float centerX, float centerY, float angle, Guid idx)
            {
                
                InfoType = MapInfoTypeEnum.Agv;
                CenterX = centerX;
                CenterY = centerY;
                Angle = angle;
                Idx = idx;
            }
        }
        /// <summary>
        /// These shared JSON strings start as an empty object "{}", so each holds valid JSON before
        /// any content is assigned; being static, one value is seen process-wide.
        /// </summary>
        public static string SimpleStasInfo = "{}";

        public static string SimpleStasInfoChanged = "{}";
        public static string SimplePathInfo = "{}";

        /// <summary>
        /// Station point. The parameterless constructor fixes InfoType to Station (7) and leaves X,
        /// Y and IC at their defaults: 0, 0 and null.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class StationInfo : WebInfo
        {
            [System.Runtime.Serialization.DataMember]
            public MapInfoTypeEnum InfoType { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float X { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float Y { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string IC { get; set; }

            public StationInfo()
            {
                InfoType = MapInfoTypeEnum.Station;
            }
        }

        /// <summary>
        /// Groups lines, arcs and texts. The three lists have no initializers and stay null until
        /// assigned.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class MapInfo : WebInfo
        {
            /// <summary>
            /// Numeric code written into the int Type member of the road shapes. These numbers
            /// differ from MapInfoTypeEnum; for example, an arc has Type 1 but InfoType Arc, which
            /// is 3.
            /// </summary>
            public enum RoadType
            {
                Line = 0,
                Arc = 1,
                Text = 2,
                Bezier = 3,
                Polygon = 4,
            }

            [System.Runtime.Serialization.DataMember]
            public SafeList<MapLine> Lines { get; set; }
            [System.Runtime.Serialization.DataMember]
            public SafeList<MapArc> Arcs { get; set; }
            [System.Runtime.Serialization.DataMember]
            public SafeList<MapTextEx> Texts { get; set; }
        }

        /// <summary>
        /// Straight segment between (P1X, P1Y) and (P2X, P2Y). The members are declared P1X, P2X,
        /// P1Y, P2Y, while the constructors take an x/y pair per point and assign by name. Without
        /// an Order on DataMember, data contract serialization writes members alphabetically after
        /// the base class's sn, so the declaration order does not affect the output.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class MapLine : WebInfo
        {
            [System.Runtime.Serialization.DataMember]
            public MapInfoTypeEnum InfoType { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P1X { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P2X { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P1Y { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P2Y { get; set; }
            [System.Runtime.Serialization.DataMember]
            public int Direction { get; set; }
            [System.Runtime.Serialization.DataMember]
            public int Type { get; set; }
            [System.Runtime.Serialization.DataMember]
            public String P1IC { get; set; }
            [System.Runtime.Serialization.DataMember]
            public String P2IC { get; set; }

            /// <summary>
            /// The short form leaves P1IC and P2IC null. Both constructors set Type to
            /// RoadType.Line (0) and InfoType to Line (2).
            /// </summary>
            public MapLine(float p1x, float p1y, float p2x, float p2y, int direction)
            {
                P1X = p1x;
                P1Y = p1y;
                P2X = p2x;
                P2Y = p2y;
                Direction = direction;
                Type = (int)MapInfo.RoadType.Line;
                InfoType = MapInfoTypeEnum.Line;
            }

            /// <summary>
            /// Same as the short form, with P1IC and P2IC also set for the two end points.
            /// </summary>
            public MapLine(float p1x, float p1y, float p2x, float p2y, int direction,String p1IC,String p2IC)
            {
                P1X = p1x;
                P1Y = p1y;
                P2X = p2x;
                P2Y = p2y;
                P1IC = p1IC;
                P2IC = p2IC;
                Direction = direction;
                Type = (int)MapInfo.RoadType.Line;
                InfoType = MapInfoTypeEnum.Line;
            }
        }


        /// <summary>
        /// Arc segment storing end points P1 and P2, a center (ArcCenterX, ArcCenterY) and a
        /// Radius. Both constructors set Type to RoadType.Arc (1) and InfoType to Arc (3).
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class MapArc : WebInfo
        {
            [System.Runtime.Serialization.DataMember]
            public MapInfoTypeEnum InfoType { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P1X { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P2X { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P1Y { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P2Y { get; set; }
            [System.Runtime.Serialization.DataMember]
            public int Direction { get; set; }

            [System.Runtime.Serialization.DataMember]
            public float ArcCenterX { get; set; }

            [System.Runtime.Serialization.DataMember]
            public float ArcCenterY { get; set; }

            [System.Runtime.Serialization.DataMember]
            public float Radius { get; set; }
            [System.Runtime.Serialization.DataMember]
            public int Type { get; set; }
            [System.Runtime.Serialization.DataMember]
            public String P1IC { get; set; }
            [System.Runtime.Serialization.DataMember]
            public String P2IC { get; set; }


            /// <summary>
            /// The short form leaves P1IC and P2IC null.
            /// </summary>
            public MapArc(float p1x, float p1y, float p2x, float p2y, float arcCenterX, float arcCenterY, float radius, int direction)
            {
                P1X = p1x;
                P1Y = p1y;
                P2X = p2x;
                P2Y = p2y;
                ArcCenterX = arcCenterX;
                ArcCenterY = arcCenterY;
                Radius = radius;
                Direction = direction;
                Type = (int)MapInfo.RoadType.Arc;
                InfoType = MapInfoTypeEnum.Arc;
            }

            public MapArc(float p1x, float p1y, float p2x, float p2y, float arcCenterX, float arcCenterY, float radius, int direction, String p1IC, String p2IC)
            {
                P1X = p1x;
                P1Y = p1y;
                P2X = p2x;
                P2Y = p2y;
                P1IC = p1IC;
                P2IC = p2IC;
                ArcCenterX = arcCenterX;
                ArcCenterY = arcCenterY;
                Radius = radius;
                Direction = direction;
                Type = (int)MapInfo.RoadType.Arc;
                InfoType = MapInfoTypeEnum.Arc;
            }
        }


        /// <summary>
        /// Bezier segment with end points P1 and P2 and control points C1 and C2, exactly as passed
        /// in. Type is RoadType.Bezier (3) and InfoType is Bezier (5).
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class MapBezier : WebInfo
        {
            [System.Runtime.Serialization.DataMember]
            public MapInfoTypeEnum InfoType { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P1X { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P2X { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P1Y { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float P2Y { get; set; }

            [System.Runtime.Serialization.DataMember]
            public int Direction { get; set; }

            [System.Runtime.Serialization.DataMember]
            public float C1X { get; set; }

            [System.Runtime.Serialization.DataMember]
            public float C1Y { get; set; }

            [System.Runtime.Serialization.DataMember]
            public float C2X { get; set; }

            [System.Runtime.Serialization.DataMember]
            public float C2Y { get; set; }
            [System.Runtime.Serialization.DataMember]
            public int Type { get; set; }
            [System.Runtime.Serialization.DataMember]
            public String P1IC { get; set; }
            [System.Runtime.Serialization.DataMember]
            public String P2IC { get; set; }



            /// <summary>
            /// The short form leaves P1IC and P2IC null.
            /// </summary>
            public MapBezier(float p1x, float p1y, float p2x, float p2y, float c1x, float c1y, float c2x, float c2y, int direction)
            {
                P1X = p1x;
                P1Y = p1y;
                P2X = p2x;
                P2Y = p2y;
                C1X = c1x;
                C1Y = c1y;
                C2X = c2x;
                C2Y = c2y;
                Direction = direction;
                Type = (int)MapInfo.RoadType.Bezier;
                InfoType = MapInfoTypeEnum.Bezier;
            }

            public MapBezier(float p1x, float p1y, float p2x, float p2y, float c1x, float c1y, float c2x, float c2y, int direction, String p1IC, String p2IC)
            {
                P1X = p1x;
                P1Y = p1y;
                P2X = p2x;
                P2Y = p2y;
                P1IC = p1IC;
                P2IC = p2IC;
                C1X = c1x;
                C1Y = c1y;
                C2X = c2x;
                C2Y = c2y;
                Direction = direction;
                Type = (int)MapInfo.RoadType.Bezier;
                InfoType = MapInfoTypeEnum.Bezier;
            }
        }

        /// <summary>
        /// Shape assembled from lists of MapLine, MapArc and MapBezier parts. The lists start empty
        /// through their initializers, so parts can be added right after construction. Type is
        /// RoadType.Polygon (4) and InfoType is Polygon (6).
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class MapPolygon : WebInfo
        {
            [System.Runtime.Serialization.DataMember]
            public MapInfoTypeEnum InfoType { get; set; }
            [System.Runtime.Serialization.DataMember]
            public SafeList<MapLine> Lines { get; set; } = new SafeList<MapLine>();
            [System.Runtime.Serialization.DataMember]
            public SafeList<MapArc> Arcs { get; set; } = new SafeList<MapArc>();
            [System.Runtime.Serialization.DataMember]
            public SafeList<MapBezier> Beziers { get; set; } = new SafeList<MapBezier>();
            [System.Runtime.Serialization.DataMember]
            public int Direction { get; set; }

            [System.Runtime.Serialization.DataMember]
            public int Type { get; set; }
            [System.Runtime.Serialization.DataMember]
            public String P1IC { get; set; }
            [System.Runtime.Serialization.DataMember]
            public String P2IC { get; set; }


            public MapPolygon(int direction, String p1IC, String p2IC)
            {
                Direction = direction;
                P1IC = p1IC;
                P2IC = p2IC;
                Type = (int)MapInfo.RoadType.Polygon;
                InfoType = MapInfoTypeEnum.Polygon;
            }
        }



        /// <summary>
        /// Text label placed at (CenterX, CenterY). It has no Type member; only InfoType is set, to
        /// Text (4).
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class MapTextEx : WebInfo
        {
            [System.Runtime.Serialization.DataMember]
            public MapInfoTypeEnum InfoType { get; set; }
            [System.Runtime.Serialization.DataMember]
            public int Direction { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float CenterX { get; set; }
            [System.Runtime.Serialization.DataMember]
            public float CenterY { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string Text { get; set; }
            [System.Runtime.Serialization.DataMember]
            public int Size { get; set; }


            public MapTextEx(float centerX, float centerY, int direction, string text, int size)
            {
                Text = text;
                CenterX = centerX;
                CenterY = centerY;
                Direction = direction;
                Size = size;
                InfoType = MapInfoTypeEnum.Text;
            }
        }
        #endregion

        #region 属性/变量
        /// <summary>
        /// Captured once, when the class's static fields are initialized, not on each request.
        /// </summary>
        private static DateTime RunTime = DateTime.Now;

        /// <summary>
        /// Path to the base HTML page, formed by appending a fixed backslash-separated relative
        /// path to the application directory.
        /// </summary>
        private static string pageHtml = Associate.GetApplicationDirectory() + "\\views\\PagesDictionary\\BasePage.html";

        private static string pageHtmlFile = "";
        /// <summary>
        /// Single shared HttpServer, created during static initialization.
        /// </summary>
        private static HttpServer instance = new HttpServer();


        /// <summary>
        /// Pairs a number LN with a text String and a Depth. The two-argument constructor leaves
        /// Depth at 0.
        /// </summary>
        public class LineInfo
        {
            public int LN { get; set; }
            public string String { get; set; }
            public int Depth { get; set; }

            public LineInfo(int ln, string str)
            {
                LN = ln;
                String = str;
            }

            public LineInfo(int ln, string str, int depth)
            {
                LN = ln;
                String = str;
                Depth = depth;
            }
        }

        #endregion

        #region 启动

        /// <summary>
        /// A static ulong, so one count is shared by every user of HttpServer in the process.
        /// </summary>
        private static ulong GlobalCargoAreasCount = 0; // 初始化全局计数器为 0
        #endregion

        #region 请求表单

        #region WebAPi
        public enum MapInfoTypeEnum { Info, All, Line, Arc, Text, Bezier, Polygon, Station, Agv, GLaserCount, Image };

        /// <summary>
        /// Example provider from Swashbuckle.AspNetCore.Filters. Each yielded SwaggerExample is a
        /// named sample request body for the Swagger UI, and its anonymous object is serialized as
        /// the example JSON.
        /// </summary>
        public class GetInfoRequestProvider : IMultipleExamplesProvider<object>
        {
            public IEnumerable<SwaggerExample<object>> GetExamples()
            {
                yield return SwaggerExample.Create<object>("info等于getAgvInfo情况", new
                {
                    agvOrMover = "Agv-1",
                });
            }

        }
        /// <summary>
        /// Offers three named examples, one per request variant. The empty string arrays appear as
        /// [] in the JSON, so the UI shows which array fields are expected.
        /// </summary>
        public class SetInfoRequestProvider : IMultipleExamplesProvider<object>
        {
            public IEnumerable<SwaggerExample<object>> GetExamples()
            {
                yield return SwaggerExample.Create<object>("info等于move情况", new
                {
                    agvOrMover = "Agv-1",
                    idx = 10,
                    exPoints2_PCS = new string[] { },
                    exPointsName = new string[] { },
                });
                yield return SwaggerExample.Create<object>("info等于getAgvCome情况", new
                {
                    idx = 10,
                    exPoints2_PCS = new string[] { },
                    exPointsName = new string[] { },
                    ICs = new string[] { },
                });
                yield return SwaggerExample.Create<object>("info等于pickAndDrop情况", new
                {
                    blankSubstrateAccessTab_ID = 10,
                    loadSubstrateAccessTab_ID = 12,
                    loadSubType = 1,
                    unloadSubType = 3,
                    loadPortSlotNo = 1,
                    unloadPortSlotNo = 1,
                });
            }
        }
        #endregion
        #region 输出列表
        /// <summary>
        /// A new sequence starts with an empty Units list, while Current stays null until it is
        /// set.
        /// </summary>
        public class SeqTask
        {
            public SeqTaskUnit Current { get; set; }
            public SafeList<SeqTaskUnit> Units { get; set; } = new SafeList<SeqTaskUnit>();
        }

        /// <summary>
        /// Each unit stores only a Name.
        /// </summary>
        public class SeqTaskUnit
        {
            public enum TaskUnitEnum
            {
                Move,
                DoAction,
                ChangeProperty,
                ChangeLRedis,
            }

            public string Name { get; set; }
        }
        #endregion

        #endregion

        #region 静态html页面
        /// <summary>
        /// Starts as null, not as an empty string, so code reading it must allow for null.
        /// </summary>
        private static string nopicData = null;
        #endregion
    }
}
