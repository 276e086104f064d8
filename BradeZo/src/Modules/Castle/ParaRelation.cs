/*
 * Binds a parameter definition to a unit definition and says how the value is obtained: as
 * constant text or as a C# expression compiled into a delegate. Setting RelationExpression starts
 * GenerateExpression without awaiting it. That method rewrites block references, compiles the text
 * with Roslyn scripting and then either publishes DoExpression or sets ExpressionFault.
 * Serialization embeds the parameter definition next to the type and the expression.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Modules.Castle;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Modules.Castle
{
    public class ParaRelation : IParaRelation, ISerialize, INotifyPropertyChanged
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IActionUnitDefine DefineParent { get; set; }
        public IParaDefine GenerateBy { get; set; }
        public ParaTypeEnum ParaType { get; set; } = ParaTypeEnum.Constant;
        private bool expressionFault = false;
        public bool ExpressionFault
        {
            get
            {
                return expressionFault;
            }
            set
            {
                expressionFault = value;
                OnPropertyChanged("ExpressionFault");
            }
        }

        private string relationExpression = "";
        public string RelationExpression
        {
            get
            {
                return relationExpression;
            }
            set
            {
                relationExpression = value;
                // The task is not awaited, so DoExpression and ExpressionFault can still show the
                // previous state when the setter returns.
                GenerateExpression();
                OnPropertyChanged("RelationExpression");
            }
        }

        public JObject Serialize()
        {
            JObject res = new JObject();            
            res.Add(new JProperty("GenerateBy", GenerateBy.Serialize()));
            res.Add(new JProperty("DefineName", GenerateBy.Name));
            res.Add(new JProperty("ParaType", (int)ParaType));
            res.Add(new JProperty("RelationExpression", RelationExpression));
            return res;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // An attached GenerateBy is kept; the serialized definition is used only when none is
            // set yet.
            if (jobj["GenerateBy"] != null && GenerateBy == null)
            {
                var def = new ParaDefine();
                def.Deserialize(null, jobj["GenerateBy"] as JObject);
                GenerateBy = def;
            }
            // ParaType must be set first, because the expression setter only compiles when the
            // type is already Expression.
            ParaType = (ParaTypeEnum)jobj["ParaType"].ToObject<int>();
            RelationExpression = jobj["RelationExpression"].ToString();
        }

        public Func<UnitCollection, ParaCollection, object> DoExpression { get; set; }
        /// <summary>
        /// Counts compile requests so that only the newest one may publish its result.
        /// </summary>
        private int expressionVersion = 0;
        public async Task GenerateExpression()
        {
            if (ParaType == ParaTypeEnum.Expression)
            {
                // For example, two quick edits get versions 1 and 2. If compile 1 finishes after
                // edit 2 has started, 1 differs from the counter's 2, so its delegate and fault
                // flag are dropped.
                var version = Interlocked.Increment(ref expressionVersion);
                var expression =  RelationExpression;
                // Turns member-style references into indexer lookups. For example,
                // blocks.b12.Value becomes blocks["b12"].Value: the digits 12 give idx 2, and
                // ".Value" is appended after the key. The loop ends because rewritten text no
                // longer contains "blocks.b", and with no digits the key is just "b".
                while (true)
                {
                    var startIdx = expression.IndexOf("blocks.b");
                    if (startIdx == -1)
                        break;
                    var parter = expression.Substring(startIdx + "blocks.b".Length);
                    int idx = 0;
                    string idNum = "";
                    foreach (var _chr in parter)
                    {
                        if (numberString.IndexOf(_chr) == -1)
                            break;
                        idNum += _chr.ToString();
                        idx++;
                    }
                    expression = expression.Substring(0, startIdx + "blocks".Length) + "[\"b" + idNum + "\"]" + expression.Substring(startIdx + "blocks.b".Length + idx);
                }
                // Releases the old delegate and forces a full collection. DoExpression stays null
                // while compiling, so reads in that window give null.
                if (DoExpression != null)
                {
                    DoExpression = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                try
                {
                    // The text becomes a lambda body in which blocks is a UnitCollection and paras
                    // a ParaCollection, and it can see this assembly and the core library.
                    var compiled = await Microsoft.CodeAnalysis.CSharp.Scripting.CSharpScript.EvaluateAsync<Func<UnitCollection, ParaCollection, object>>(@"(blocks,paras) => " + expression, options);
                    if (version == Volatile.Read(ref expressionVersion))
                    {
                        this.DoExpression = compiled;
                        ExpressionFault = false;
                    }
                }
                catch (Exception)
                {
                    if (version == Volatile.Read(ref expressionVersion))
                        ExpressionFault = true;
                }
                finally
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
        }
        static Microsoft.CodeAnalysis.Scripting.ScriptOptions options = Microsoft.CodeAnalysis.Scripting.ScriptOptions.Default.AddReferences(System.Reflection.Assembly.GetExecutingAssembly()).AddReferences(typeof(object[]).Assembly);
        static string numberString = "0123456789";
    }
}
