/*
 * Named temporary values. TempVariables keeps them in a Global.SafeList, and its read-only indexer
 * returns the entry found by WhereFirstOrDefault for a matching Name.
 */
namespace BradeZo.Model
{
    public class TempVariable
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class TempVariables
    {
        public TempVariable this[string name]
        {
            get => Vars.WhereFirstOrDefault(x => x.Name == name);
        }

        public Global.SafeList<TempVariable> Vars { get; set; } = new Global.SafeList<TempVariable>();
    }
}
