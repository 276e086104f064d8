/*
 * Builds the built-in catalog of workflow functions and provides the helpers that edit action-unit
 * containers. Classifies form a tree whose roots live in Global.Instance.Classifies.
 * FunctionFactory finds a classify by name, attaches a new function definition to it and registers
 * that definition in Global.Instance.FunctionDefines; the chainable AddParaDefine and SetResult
 * extensions then describe its parameters and result. Each function body reads its inputs through
 * the unit indexer by the names given to AddParaDefine, so those strings must match. Containers
 * keep their units' Prev and Next links in list order, and the ELSE-IF and ELSE checks read those
 * links.
 */
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Modules.Database;
using System.Linq;

namespace BradeZo.Modules.Castle
{
    public static class WorkFlowHelper
    {
        /// <summary>
        /// 默认模板的工厂
        /// </summary>
        public static void DefaultTempleteFactory()
        {
            // The classifies are created first because every Generate call below looks up its
            // classify by name. A function whose classify name is not found is still registered
            // globally but belongs to no classify.
            ClassifyFactory("一般", false);
            ClassifyFactory("系统资源", false);
            ClassifyFactory("获取对象", false);
            ClassifyFactory("流程", false);
            ClassifyFactory("循环", false);
            // AddChild returns 数学运算 itself, and 简单数学 is created as a non-root child; GenerateMath
            // still finds it because FindClassify searches children recursively.
            ClassifyFactory("数学运算", false)
                .AddChild("简单数学");
            ClassifyFactory("逻辑运算", false);
            GenerateNormal();
            GenerateObject();
            GenerateResources();
            GenerateCondition();
            GenerateCirculate();
            GenerateMath();
        }

        /// <summary>
        /// 生成循环语句类函数
        /// </summary>
        public static void GenerateCirculate()
        {
            // The nested calls run innermost first, so While gets its parameters in the order
            // condition, atLeastOnce, interval. The two bools default to false, and interval
            // defaults to default(double), which is 0.
            AddParaDefine<double>(AddParaDefine<bool>(AddParaDefine<bool>(FunctionFactory("循环", "While", true, async unit =>
            {
                return new Result();
            }),"condition","循环条件",false),"atLeastOnce","至少执行一次",false),"interval","循环时间间隔");
            // The same nesting gives For the parameters initValue, condition, step, with both
            // doubles defaulting to 0 and condition to false.
            AddParaDefine<double>(AddParaDefine<bool>(AddParaDefine<double>(FunctionFactory("循环", "For", true, async unit =>
            {
                return new Result();
            }),"initValue","起始值"),"condition", "循环条件", false),"step","步进值");

            ///跳过后续循环体内内容,从条件判断处重新开始计算
            FunctionFactory("循环", "Continue[略过后续重新循环]", false, async unit =>
            {
                return new Result();
            });
            ///中断循环
            FunctionFactory("循环", "Break[跳出循环]", false, async unit =>
            {
                return new Result();
            });
        }

        /// <summary>
        /// 生成条件判定函法
        /// </summary>
        public static void GenerateCondition()
        {
            AddParaDefine<bool>(FunctionFactory("流程", "IF", true, async unit =>
            {
                // The IF result carries the converted condition value, which a following ELSE-IF
                // or ELSE reads through its Prev unit.
                bool value = DDatabaseHelper.ToObject<bool>(unit["condition"]);
                return new Result() { Value = value };
            }), "condition","条件",false);

            // Evaluates its own condition only when the previous branch's result is false;
            // otherwise it yields null, so its body is skipped and so are the later ELSE-IF and
            // ELSE of the chain.
            AddParaDefine<bool>(FunctionFactory("流程", "ELSE-IF", true, async unit =>
            {
                ///上一个分支未满足时才进行条件判定
                if (unit.Prev.Result?.Value is false)
                {
                    // Example: IF gave false and this condition converts to true, so this branch's
                    // Value is true; a following ELSE-IF then yields null and a following ELSE
                    // yields false.
                    bool value = DDatabaseHelper.ToObject<bool>(unit["condition"]);
                    return new Result() { Value = value };
                }
                ///跳过该判断分支
                return new Result() { Value = null };
            }, (unit) =>
            {
                // The check passes only when the unit directly follows an IF or an ELSE-IF. A unit
                // with no Prev fails, and so does one that follows any other function.
                if (unit.Prev == null)
                    return false;
                else if (unit.Prev?.GenerateBy.Name != "IF" && unit.Prev?.GenerateBy.Name != "ELSE-IF")
                    return false;
                return true;
            }), "condition", "条件", false);

            AddParaDefine<bool>(FunctionFactory("流程", "ELSE", true, async unit =>
            {
                // Value is true only when the previous branch yielded exactly false. A previous
                // null, meaning an earlier branch already matched, or a previous true gives false.
                // Example: IF false then ELSE-IF true makes ELSE false, while IF false then
                // ELSE-IF false makes it true.
                if (unit.Prev.Result?.Value is false)
                    return new Result() { Value = true };
                return new Result() { Value = false};
            }, (unit) =>
            {
                // Same placement rule as ELSE-IF: ELSE must directly follow an IF or an ELSE-IF.
                if (unit.Prev == null)
                    return false;
                else if (unit.Prev?.GenerateBy.Name != "IF" && unit.Prev?.GenerateBy.Name != "ELSE-IF")
                    return false;
                return true;
            }), "condition", "条件", false);
        }

        /// <summary>
        /// 生成对象获取类方法
        /// </summary>
        public static void GenerateObject()
        {
            ///获取agv
            SetResult<Model.Interface.IAgv>(
                AddParaDefine<string>(FunctionFactory("获取对象", "获取AGV", false, async (unit) =>
                {
                    // The agvName value is turned into a string with ToString and passed to
                    // Global.Instance.GetAgv; the result is declared as IAgv under the name Agv.
                    return new Result() { Value = BradeZo.Model.Global.Instance.GetAgv(unit["agvName"].ToString()) };
                }),
                "agvName",
                "Agv名称",
                null
                ),
                "Agv"
            );
            ///获取站点
            SetResult<Model.Interface.IStation>(
                AddParaDefine<string>(FunctionFactory("获取对象", "获取站点", false, async (unit) =>
                {
                    return new Result() { Value = BradeZo.Model.Global.Instance.GetStation(unit["stationMark"].ToString()) };
                }),
                "stationMark",
                "站点地标",
                null
                ),
                "Station"
            );
        }

        /// <summary>
        /// 生成资源获取类方法
        /// </summary>
        public static void GenerateResources()
        {
            ///获取agv集合
            SetResult<List<Model.Interface.IAgv>>(
                FunctionFactory("系统资源", "Agv集合", false, async (unit) =>
                {
                    // Each resource function takes no parameters and returns whatever ToList
                    // produces from the global collection at the moment it runs.
                    return new Result() { Value = BradeZo.Model.Global.Instance.Agvs.ToList() };
                }),
                "Agvs"
            );
            ///获取站点集合
            SetResult<List<Model.Interface.IStation>>(
                FunctionFactory("系统资源", "站点集合", false, async (unit) =>
                {
                    return new Result() { Value = BradeZo.Model.Global.Instance.Stations.ToList() };
                }),
                "Stations"
            );
            ///获取路径集合
            SetResult<List<Viewer.View.IPath>>(
                FunctionFactory("系统资源", "路径集合", false, async (unit) =>
                {
                    return new Result() { Value = BradeZo.Model.Global.Instance.Paths.ToList() };
                }),
                "Paths"
            );
        }

        /// <summary>
        /// 生成数学运算方法
        /// </summary>
        public static void GenerateMath()
        {
            SetResult<double>(
                AddParaDefine<double>(
                AddParaDefine<double>(FunctionFactory("简单数学", "加法", false, async unit =>
                {
                    // Both operands go through DDatabaseHelper.ToObject<double>. For example, d1 =
                    // 2.5 and d2 = 4 give 6.5, under the result name 和.
                    return new Result() { Value = DDatabaseHelper.ToObject<double>(unit["d1"]) + DDatabaseHelper.ToObject<double>(unit["d2"]) };
                }), "d1", "被加数"), "d2", "加数"),
                "和"
            );

            SetResult<double>(
               AddParaDefine<double>(
               AddParaDefine<double>(FunctionFactory("简单数学", "减法", false, async unit =>
               {
                   return new Result() { Value = DDatabaseHelper.ToObject<double>(unit["d1"]) - DDatabaseHelper.ToObject<double>(unit["d2"]) };
               }), "d1", "被减数"), "d2", "减数"),
               "差"
           );

            SetResult<double>(
               AddParaDefine<double>(
               AddParaDefine<double>(FunctionFactory("简单数学", "乘法", false, async unit =>
               {
                   return new Result() { Value = DDatabaseHelper.ToObject<double>(unit["d1"]) * DDatabaseHelper.ToObject<double>(unit["d2"]) };
               }), "d1", "被乘数"), "d2", "乘数"),
               "积"
           );

            SetResult<double>(
               AddParaDefine<double>(
               AddParaDefine<double>(FunctionFactory("简单数学", "除法", false, async unit =>
               {
                   // This is double division, so d2 = 0 does not throw. For example, 7 / 0 gives
                   // positive Infinity, and 0 / 0 gives NaN.
                   return new Result() { Value = DDatabaseHelper.ToObject<double>(unit["d1"]) / DDatabaseHelper.ToObject<double>(unit["d2"]) };
               }), "d1", "被除数"), "d2", "除数"),
               "商"
           );

            SetResult<double>(
               AddParaDefine<double>(
               AddParaDefine<double>(FunctionFactory("简单数学", "取余", false, async unit =>
               {
                   // % on doubles keeps the sign of d1 and allows fractions: 7.5 % 2 gives 1.5,
                   // and -7 % 3 gives -1.
                   return new Result() { Value = DDatabaseHelper.ToObject<double>(unit["d1"]) % DDatabaseHelper.ToObject<double>(unit["d2"]) };
               }), "d1", "数据"), "d2", "取余数"),
               "余数"
           );

            SetResult<bool>(
               AddParaDefine<bool>(
               AddParaDefine<bool>(FunctionFactory("逻辑运算", "逻辑与", false, async unit =>
               {
                   // && short-circuits, so b2 is neither read nor converted when b1 is false; ||
                   // below skips b2 when b1 is true.
                   return new Result() { Value = DDatabaseHelper.ToObject<bool>(unit["b1"]) && DDatabaseHelper.ToObject<bool>(unit["b2"]) };
               }), "b1", "条件1"), "b2", "条件2"),
               "结果"
           );

            SetResult<bool>(
               AddParaDefine<bool>(
               AddParaDefine<bool>(FunctionFactory("逻辑运算", "逻辑或", false, async unit =>
               {
                   return new Result() { Value = DDatabaseHelper.ToObject<bool>(unit["b1"]) || DDatabaseHelper.ToObject<bool>(unit["b2"]) };
               }), "b1", "条件1"), "b2", "条件2"),
               "结果"
           );

            SetResult<bool>(
               AddParaDefine<bool>(
               FunctionFactory("逻辑运算", "逻辑取反", false, async unit =>
               {
                   // Negation defines only b1, so no b2 parameter exists for this function.
                   return new Result() { Value = !DDatabaseHelper.ToObject<bool>(unit["b1"]) };
               }), "b1", "条件1"),
               "结果"
           );
        }
    
        /// <summary>
        /// 生成常规动作执行类函数
        /// </summary>
        public static void GenerateNormal()
        {
            ///定义常数
            SetResult<string>(
                AddParaDefine<string>(FunctionFactory("一般", "定义常数", false, async unit =>
                {
                // The data value is converted with DDatabaseHelper.ToObject<string>, and the
                // parameter's default value is null.
                return new Result() { Value = DDatabaseHelper.ToObject<string>(unit["data"]) };
                }),
                "data",
                "数据",
                null
                ),
                "值");
        }

        /// <summary>
        /// 函数分类构造器
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IClassify ClassifyFactory(string name, bool notTopLevel = false)
        {
            // Names are not checked for uniqueness, so two classifies with the same name can
            // exist, and FindClassify returns whichever comes first. With notTopLevel false the
            // classify becomes a root; with true it exists only for the caller to attach.
            Classify classify = new Classify();
            classify.Name = name;
            if (!notTopLevel)
                Global.Instance.Classifies.Add(classify);
            return classify;
        }

        /// <summary>
        /// 为分类项添加一个子项
        /// </summary>
        /// <param name="classify"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IClassify AddChild(this IClassify classify, string name)
        {
            // A null classify returns null, so a chain of AddChild calls passes the null along.
            if (classify == null)
                return null;
            IClassify newClassfiy = ClassifyFactory(name,true);
            classify.AddChild(newClassfiy);
            // Returns the parent rather than the new child, so chained calls add siblings:
            // X.AddChild("a").AddChild("b") gives X two children.
            return classify;
        }

        /// <summary>
        /// 为分类项添加一个子项
        /// </summary>
        /// <param name="classify"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static IClassify AddChild(this IClassify classify, IClassify child)
        {
            if (classify == null)
                return null;
            // A child already in Children is neither added again nor has its Parent rewritten.
            // Otherwise the child is appended and its Parent points back to this classify.
            if (classify.Children.IndexOf(child) == -1)
            {
                classify.Children.Add(child);
                child.Parent = classify;
            }
            return classify;
        }
        /// <summary>
        /// 内部查找名称为分类
        /// </summary>
        /// <param name="classify"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        internal static IClassify? FindClassifyInner(IClassify classify,string name)
        {
            // Depth-first search in tree order: first the node itself, then each child by name
            // before descending into that child. The first match in this order wins, and null
            // means there is no match anywhere below.
            if (classify.Name == name)
                return classify;
            foreach (IClassify item in classify.Children)
            {
                ///目标元素,直接返回
                if (item.Name == name)
                    return item;
                ///当前元素是子元素集合,那么挨个迭代
                IClassify finded = FindClassifyInner(item,name);
                // A match found deep under an earlier child is returned before any later sibling
                // is examined.
                if(finded != null)
                    return finded;
            }
            return null;
        }

        /// <summary>
        /// 查找分类
        /// </summary>
        /// <returns></returns>
        public static IClassify? FindClassify(string name)
        {
            ///找到主元素对象
            foreach (IClassify item in Global.Instance.Classifies)
            {
                ///通过迭代遍历查询
                var finded = FindClassifyInner(item,name);
                // Roots are searched in their order in Global.Instance.Classifies, and the first
                // root whose subtree holds the name decides.
                if(finded != null)
                    return finded;
            }
            return null;
        }

        /// <summary>
        /// 函数定义的构造函数
        /// </summary>
        /// <param name="classifyName">分类的名称</param>
        /// <param name="name">动作项名称</param>
        /// <param name="isAsync">当前动作项是否支持异步,异步动作项只能单独作为工作流的一部分运行,不能够放入到其他容器内</param>
        /// <param name="func">方法本体</param>
        /// <param name="check">执行时的语法检查和验证的依据</param>
        /// <returns></returns>
        public static IFunctionDefine FunctionFactory(string classifyName, string name,bool isAsync, Func<IActionUnit,Task<IResult>> func,
            Func<IActionUnitDefine, bool>? check = null)
        {
            // A null classify from an unknown name is allowed: the definition still goes to
            // Global.Instance.FunctionDefines, and its Classify stays null.
            IClassify? classify = FindClassify(classifyName);
            FunctionDefine functionDefine = new FunctionDefine();
            functionDefine.Name = name;
            functionDefine.Func = func;
            functionDefine.Check = check;
            functionDefine.IsAsync = isAsync;
            functionDefine.Classify = classify;
            if (classify != null)
                classify.Functions.Add(functionDefine);
            Global.Instance.FunctionDefines.Add(functionDefine);
            return functionDefine;
        }

        /// <summary>
        /// 为当前动作项添加动作参数配置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="actionUnitDefine"></param>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static IFunctionDefine AddParaDefine<T>(
            this IFunctionDefine? actionUnitDefine,
            string name,
            string showName,
            T defaultValue = default) 
        {
            // A null definition returns null, so later AddParaDefine or SetResult calls in the
            // same chain also return null.
            if (actionUnitDefine == null)
                return null;
            ParaDefine paraDefine = new ParaDefine();
            paraDefine.Name = name;
            paraDefine.ShowName = showName;
            // ValueType records T; for example, AddParaDefine<double> stores typeof(double), and
            // DefaultValue is default(T) unless a value is passed.
            paraDefine.ValueType = typeof(T);
            paraDefine.DefaultValue = defaultValue;
            // Parameters are appended, so their order follows the order of the calls, and
            // duplicate names are not rejected.
            actionUnitDefine.ParasDefine.Add(paraDefine);
            return actionUnitDefine;
        }


        /// <summary>
        /// 为当前动作项添加动作结果配置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="actionUnitDefine"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IFunctionDefine SetResult<T>(this IFunctionDefine? actionUnitDefine, string name)
        {
            if (actionUnitDefine == null)
                return null;
            ResultDefine resultDefine= new ResultDefine();
            resultDefine.Name = name;
            resultDefine.ValueType = typeof(T);
            // A function has one result definition, so a second SetResult call replaces the first.
            actionUnitDefine.ResultDefine = resultDefine;
            return actionUnitDefine;
        }

        /// <summary>
        /// 容器类动作项语法验证
        /// </summary>
        /// <param name="container"></param>
        public static void CheckSyntax(this IContainer container)
        {
            ///遍历所有工作项
            foreach (var item in container.UnitDefines)
            {
                // Fault becomes true only when a Check exists and returns false; a function
                // without a Check counts as valid. Only the container's direct units are visited,
                // not units nested inside them.
                if (item.GenerateBy.Check?.Invoke(item) == false)
                    item.Fault = true;
                else
                    item.Fault = false;
            }
        }

        /// <summary>
        /// 将新的动作项添加到该容器中
        /// </summary>
        /// <param name="container"></param>
        /// <param name="child"></param>
        /// <param name="idx"></param>
        public static bool InsertChildStatic(this IContainer container, int idx, IActionUnitDefine child) 
        {
            // An idx of -1 appends; any other value inserts at that index and shifts the later
            // units one place.
            if (idx == -1)
                container.UnitDefines.Add(child);
            else
                container.UnitDefines.Insert(idx, child);
            child.DirectParent = container;
            if (container.UnitDefines.Count >= 2)
            {
                // After every insert, all neighbouring pairs are relinked. Example: inserting C at
                // 0 into [A, B] gives [C, A, B], with C.Next = A, A.Prev = C, A.Next = B and
                // B.Prev = A; C.Prev and B.Next are not written.
                for (int i = 1; i < container.UnitDefines.Count; i++)
                {
                    var prevUnit = container.UnitDefines[i - 1];
                    var nextUnit = container.UnitDefines[i];
                    prevUnit.Next = nextUnit;
                    nextUnit.Prev = prevUnit;
                }
            }
            return true;
        }

        /// <summary>
        /// 将动作项从容器中移除
        /// </summary>
        /// <param name="container"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static bool RemoveChildStatic(this IContainer container, IActionUnitDefine child)
        {
            // The removed unit keeps its own Prev, Next and DirectParent; only the remaining units
            // are relinked. Example: removing B from [A, B, C] sets A.Next = C and C.Prev = A.
            container.UnitDefines.Remove(child);
            if (container.UnitDefines.Count >= 2)
            {
                for (int i = 1; i < container.UnitDefines.Count; i++)
                {
                    var prevUnit = container.UnitDefines[i - 1];
                    var nextUnit = container.UnitDefines[i];
                    prevUnit.Next = nextUnit;
                    nextUnit.Prev = prevUnit;
                }
            }
            // Returns true whether or not child was in the container.
            return true;
        }
    }
}
