/*
 * Extension helpers for table-style HTTP endpoints. They read an edit form or a paging query from
 * an HttpRequest and wrap a page of JSON rows in a standard response object. A handler calls
 * GetTableQueryInfo to turn query parameters into a TableQueryInfo, fetches the matching rows,
 * then passes the page and the total count to ToClient. ChangeTable hands a posted row to a
 * callback only when the form's xName names the expected table, and ToDate parses the fixed
 * "yyyy-MM-dd HH:mm:ss" text used for date filters.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Drawing.Printing;
using System.Globalization;
using System.Reflection.Metadata;

namespace BradeZo.PublicAPI.WebHttp
{
    public static class Leaf2Helper
    {
        /// <summary>
        /// Copies every form field into a JObject as a string, with multi-valued fields joined by
        /// commas, and returns the callback's result. It returns false when xName differs from
        /// matchTable or the callback is null, so false does not separate those cases from a
        /// callback refusal.
        /// </summary>
        public static bool ChangeTable(this HttpRequest req, string matchTable,Func<JObject, bool> callback)
        {
            string xName = req.Form["xName"].ToString();
            string primayId = req.Form["PrimayId"].ToString();
            JObject row = new JObject();
            if (xName == matchTable)
            {
                foreach (var item in req.Form)
                {
                    row.Add(new JProperty(item.Key, item.Value.ToString()));
                }
                if (callback != null)
                {
                    return callback(row);
                }
            }
            else
                return false;
            return false;
        }
        /// <summary>
        /// Paging, search, date-range and sort options filled by GetTableQueryInfo; an option
        /// missing from the query keeps its default (0 for the page numbers).
        /// </summary>
        public class TableQueryInfo
        {
            public int PageSize { get; set; }
            public int PageIndex { get; set; }
            public string Search { get; set; }
            public string SearchEx { get; set; }
            public JArray Fields { get; set; }

            public string CheckUser { get; set; }
            public string StartDate { get; set; }
            public string EndDate { get; set; }

            public string SortBy { get; set; }
            public string Order { get; set; }
            public string SelectPara { get; set; }
            public string DateField { get; set; }
        }
        /// <summary>
        /// errcode is 0, dataLength and totalLength both hold totalCount (all matching rows), and
        /// curLength holds the rows in this page. For example, 25 matches with page size 10 on the
        /// last page gives 25, 25 and 5.
        /// </summary>
        public static IResult ToClient(this JArray rows,int totalCount)
        {
            JObject req = new JObject();
            req.Add(new JProperty("errcode", 0));
            req.Add(new JProperty("dataLength", totalCount));
            req.Add(new JProperty("totalLength", totalCount));
            req.Add(new JProperty("curLength", rows.Count));
            req.Add(new JProperty("rows", rows));
            return Results.Text(req.ToString());
        }
        public static DateTime ToDate(this string dateString)
        {
            // ParseExact throws FormatException unless the text matches the pattern exactly; for
            // example, text without the seconds part fails.
            return DateTime.ParseExact(dateString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        public static DateTime ToDate(this JToken dateJtoken)
        {
            return DateTime.ParseExact(dateJtoken.ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        public static TableQueryInfo GetTableQueryInfo(this HttpRequest req)
        {
            if(req==null)
                return null;
            TableQueryInfo tqi = new TableQueryInfo();

            // The short names size and index win, and pageSize and pageIndex are read only when
            // the short name is absent or empty.
            var sizeStr = req.Query["size"].ToString();
            if (string.IsNullOrEmpty(sizeStr))
                sizeStr = req.Query["pageSize"].ToString();
            var indexStr = req.Query["index"].ToString();
            if (string.IsNullOrEmpty(indexStr))
                indexStr = req.Query["pageIndex"].ToString();
            
            // Absent values become 0; non-numeric text makes Convert.ToInt32 throw, and that is
            // not caught here.
            tqi.PageSize = string.IsNullOrEmpty(sizeStr) ? 0 : Convert.ToInt32(sizeStr);
            tqi.PageIndex = string.IsNullOrEmpty(indexStr) ? 0 : Convert.ToInt32(indexStr);
            tqi.Search = req.Query["search"].ToString();
            tqi.SearchEx = req.Query["searchEx"].ToString();

            var fields = req.Query["fields"].ToString();
            if (!string.IsNullOrEmpty(fields))
            {
                try
                {
                    // Invalid JSON leaves Fields null instead of failing the request.
                    tqi.Fields = JArray.Parse(fields);
                }
                catch { }
            }

            tqi.CheckUser = req.Query["checkUser"].ToString();
            var date = req.Query["date"].ToString();
            if (!string.IsNullOrEmpty(date))
            {
                // The range is "start;end": "a;b" sets both, "a;" sets only StartDate and ";b"
                // sets only EndDate. Text with no semicolon, or with more than two non-empty
                // parts, sets neither.
                if (date.Contains(";"))
                {
                    var datePara = date.Split(new char[] { ';' },StringSplitOptions.RemoveEmptyEntries);
                    if (datePara.Length == 2)
                    {    tqi.StartDate = datePara[0];
                        tqi.EndDate = datePara[1];
                    }
                    else if(datePara.Length==1 && date.EndsWith(";")){
                        tqi.StartDate=datePara[0];
                    }
                    else if (datePara.Length == 1 && date.StartsWith(";"))
                    {
                        tqi.EndDate = datePara[0];
                    }

                }
                
            }
            var sort = req.Query["sort"].ToString();
            if (!string.IsNullOrEmpty(sort))
            {
                try
                {
                    // sort must be a JSON object such as {"sort":"name","order":"asc"}. Either key
                    // may be omitted, and text that cannot be parsed leaves both unset.
                    var sortOb = JObject.Parse(sort);
                    if (sortOb["sort"] != null)
                    {
                        tqi.SortBy = sortOb["sort"].ToString();
                    }
                    if (sortOb["order"] != null)
                    {
                        tqi.Order = sortOb["order"].ToString();
                    }
                }
                catch { }
            }
            tqi.DateField = req.Query["dateField"].ToString();
            tqi.SelectPara = req.Query["selectpara"].ToString();
            return tqi;
        }
     
        /// <summary>
        /// DateTime has its own parameterless ToString, so d.ToString() binds to that, and this
        /// format applies only when called as Leaf2Helper.ToString(d). Its output uses hyphens in
        /// the time and a colon before the milliseconds, so ToDate cannot read it back.
        /// </summary>
        public static string ToString(this DateTime dateTime)
        {
           return dateTime.ToString("yyyy-MM-dd HH-mm-ss:fff");
        }

    }

}
