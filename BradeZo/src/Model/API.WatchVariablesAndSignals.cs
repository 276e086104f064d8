/*
 * Registers script members for watching, taking each from a lambda such as () => count: SeeVar
 * adds a SeeVarInfo to SeeVarInfos and IS_SIGNAL adds a SIGNALType to SIGNALs. Both read the field
 * or property out of the expression tree and key the entry by member name, member type and the
 * file name of the declaring module. When the declaring type or an enclosing type has that name,
 * the matching PCScripts instance is linked. A repeat call refreshes the existing entry, and both
 * methods end by calling GetValue(true).
 */
using BradeZo.Model;
using BradeZo.PublicAPI;
using BradeZo.UControl;
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace BradeZo.Model {
    public static partial class API {
        public static void SeeVar(Expression<Func<object>> expression) {
            // Every failure during registration is swallowed, so SeeVar never throws into the
            // calling script.
            try {
                MemberInfo member = null;
                // Value-type members arrive boxed, which makes the body a Convert around the
                // member access; reference-type members arrive as a plain MemberAccess. Any other
                // body, such as a method call, is ignored.
                if (expression.Body.NodeType == System.Linq.Expressions.ExpressionType.Convert) {
                    var ueMember = expression.Body as UnaryExpression;
                    var me = ueMember.Operand as MemberExpression;
                    member = me.Member;
                } else if (expression.Body.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess) {
                    var me = expression.Body as MemberExpression;
                    member = me.Member;
                } else {
                    return;
                }
                Type variableType = null;
                if (member is FieldInfo fi) {
                    variableType = fi.FieldType;
                } else if (member is PropertyInfo pi) {
                    variableType = pi.PropertyType;
                }
                if (variableType == null)
                    return;
                // ScopeName is the module's file name, so "Foo.dll" gives the script name "Foo",
                // which GetRootScript then compares with type names.
                var script = Path.GetFileNameWithoutExtension(member?.Module?.ScopeName);
                var varName = member.Name;
                var seeVarInfo = SeeVarInfos.Where(x => x.Name == varName && x.Type == variableType && x.ScriptName == script).FirstOrDefault();
                if (seeVarInfo == null) {//如果不存在，新建
                    seeVarInfo = new SeeVarInfo() {
                        Name = varName,
                        Type = variableType,
                        ScriptName = script,
                        Expression = expression,
                        RefreshTime = DateTime.Now
                    };
                    if (GetRootScript(member.DeclaringType, script)) {
                        seeVarInfo.Script = Global.Instance.PCScripts.Where(x => x.script.GetType()?.Name == script).FirstOrDefault().script;
                    }
                    if (member is FieldInfo field) {
                        seeVarInfo.FieldInfo = field;
                    } else if (member is PropertyInfo pro) {
                        seeVarInfo.PropertyInfo = pro;
                    }
                    SeeVarInfos.Add(seeVarInfo);
                } else {
                    seeVarInfo.RefreshTime = DateTime.Now;
                }
                seeVarInfo?.GetValue(true);//第一次尝试获取值，避免SeeVar观察窗未打开时，已经有数据但又得不到值的尴尬状况
            }
            catch {
            }
        }

		/// <summary>
		/// 判断Type是否是name的类型，或者Type 外嵌类型是name 的类型。
		/// </summary>
		public static bool GetRootScript(this Type type, string name) {
			// Walks outward through DeclaringType: for a nested type Outer+Inner, the name "Outer"
			// matches on the second step, and a top-level type with no match returns false.
			if (type == null)
				return false;
			if (type.Name == name)
				return true;
			if (type.DeclaringType != null) {
				var outerMatches = GetRootScript(type.DeclaringType, name);
				if (outerMatches == true)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike SeeVar this has no catch, so failures reach the caller.
		/// </summary>
		public static void IS_SIGNAL(Expression<Func<object>> expression, SIGNALControlType control = SIGNALControlType.ValueShow,
            string name="", string classify="") {
			MemberInfo member = null;
			if (expression.Body.NodeType == System.Linq.Expressions.ExpressionType.Convert) {
				var ueMember = expression.Body as UnaryExpression;
				var me = ueMember.Operand as MemberExpression;
				member = me.Member;
			} else if (expression.Body.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess) {
				var me = expression.Body as MemberExpression;
				member = me.Member;
			} else {
				return;
			}
			Type variableType = null;
			if (member is FieldInfo fi) {
				variableType = fi.FieldType;
			} else if (member is PropertyInfo pi) {
				variableType = pi.PropertyType;
			}
			if (variableType == null)
				return;
			var script = Path.GetFileNameWithoutExtension(member?.Module?.ScopeName);
			var varName = member.Name;
			var signal = SIGNALs.Where(x => x.Name == varName && x.Type == variableType && x.ScriptName == script).FirstOrDefault();
			if (signal == null) {//如果不存在，新建
				signal = new SIGNALType() {
					Name = varName,
					Control = control,
					Type = variableType,
					ScriptName = script,
					Expression = expression,
					RefreshTime = DateTime.Now,
					Classify = classify,
					Alias = name
                };
				if (GetRootScript(member.DeclaringType, script)) {
					signal.Script = Global.Instance.PCScripts.Where(x => x.script.GetType()?.Name == script).FirstOrDefault().script;
				}
				if (member is FieldInfo field) {
					signal.FieldInfo = field;
				} else if (member is PropertyInfo pro) {
					signal.PropertyInfo = pro;
				}
				SIGNALs.Add(signal);
			} else {
				// A repeat call overwrites Classify and Alias, while Control keeps the value from
				// the first registration.
				signal.RefreshTime = DateTime.Now;
				signal.Classify = classify;
				signal.Alias = name;
			}
			signal?.GetValue(true);//第一次尝试获取值，避免SeeVar观察窗未打开时，已经有数据但又得不到值的尴尬状况
		}
    }
}
