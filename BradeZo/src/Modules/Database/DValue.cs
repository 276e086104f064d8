/*
 * Represents one row of named values for a database operation. DValueCollection stores DValue
 * name/value pairs in insertion order, together with the target table, the kind of operation and
 * an optional parameterized where clause. Values are read and written by name through the indexer,
 * appended with Add, and exported to JSON as strings.
 */
using System.Collections;
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Database;

/// <summary>
/// C#类型时的值的抽象类
/// </summary>
public class DValue
{
    public string Name { get; set; }
    public object Value { get; set; }
}

/// <summary>
/// DValue数组
/// </summary>
public class DValueCollection : IEnumerable<DValue>
{

    public enum OperatorEnum
    {
        Insert,
        Update,
        Query,
    }

    public string Table { get; set; }
    public OperatorEnum Operator { get; set; } = OperatorEnum.Insert;
    //在增加更新是可不用
    public string WhereString { get; set; } = null;
    //WhereString中参数@ws0,@ws1...的值
    public object[] WherePara { get; set; } = null;
    public List<DValue> DValues { get; set; } = new List<DValue>();

    public bool ContainsKey(string name)
    {
        return DValues.Where(x => x.Name == name).Any();
    }

    public List<string> Names
    {
        get
        {
            return DValues.Select(x => x.Name).ToList();
        }
    }

    public void Add(string name, object obj)
    {
        // Add always appends, even when the name already exists, while the indexer setter updates
        // the first match; with duplicates, reads see only the first.
        DValue value = new DValue() { Name = name, Value = obj };
        DValues.Add(value);
    }
    public JObject ToJson()
    {
        JObject jObject = new JObject();
        foreach (var item in DValues)
        {
            //未知长度不知道格式
            if (item.Value == null)
            {
                // Null becomes an empty string and every other value is turned into text by
                // convertToString, so numbers are exported as strings; a repeated name makes
                // JObject.Add throw.
                jObject.Add(new JProperty(item.Name, ""));
            }
            else
            {
                jObject.Add(new JProperty(item.Name, CoreHelper.convertToString(item.Value)));
            }
        }
        return jObject;
    }

    /// <summary>
    /// 获取对应DValue的Value
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public object this[string name]
    {
        get
        {
            // A missing name and a stored null both return null, so ContainsKey is needed to tell
            // them apart.
            var value = DValues.Where(x => x.Name == name).FirstOrDefault();
            if (value == null)
                return null;

            return value.Value;
        }
        set
        {
            var item = DValues.Where(x => x.Name == name).FirstOrDefault();
            if (item == null)
            {
                item = new DValue() { Name = name };
                DValues.Add(item);
            }
            item.Value = value;
        }
    }

    public IEnumerator<DValue> GetEnumerator()
    {
        // Count is read again on each step and the list is indexed directly, so values added
        // during enumeration are also yielded and no collection-modified exception is raised.
        for (int i = 0; i < DValues.Count; i++)
        {
            yield return DValues[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
