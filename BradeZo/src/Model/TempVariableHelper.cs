/*
 * Typed get and set helpers for a TempVariables collection. Get returns default for a null
 * collection or a missing name, and otherwise converts the stored value with
 * DDatabaseHelper.ToObject. Set adds a new named entry when none exists and stores the raw value.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Database;

namespace BradeZo.Model
{
    public static class TempVariableHelper
    {
        public static T Get<T>(this TempVariables vars, string name)
        {
            if (vars == null) return default;
            TempVariable temp = vars[name];
            if(temp  == null) return default;
            return DDatabaseHelper.ToObject<T>(temp.Value);
        }
        public static void Set<T>(this TempVariables vars, string name,T value)
        {
            if (vars == null) return;
            TempVariable temp = vars[name];
            if (temp == null)
            {
                temp = new TempVariable() { Name = name };
                vars.Vars.Add(temp);
            }
            temp.Value = value;
        }
    }
}
