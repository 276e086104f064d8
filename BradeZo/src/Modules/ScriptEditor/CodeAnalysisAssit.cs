using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;

namespace BradeZo.Items
{
    /// <summary>
    /// Turns Roslyn symbols and reflected members into the C# text the script editor's symbol
    /// tips show.
    /// </summary>
    public static class CodeAnalysisAssit
    {
        /// <summary>
        /// The parts of a method's declaration GetMethodDicString returns.
        /// </summary>
        public enum MethodStringTypeEnum
        {
            ReturnType,
            Func,
            ParaType,
            Para
        }

        /// <summary>
        /// Only these built-in types are written as keywords. Every other type falls through to the
        /// array, nullable, generic or plain-name branches of TypeAlias.
        /// </summary>
        private static readonly Dictionary<Type, string> aliases = new Dictionary<Type, string>
        {
            { typeof(void), "void" }, { typeof(object), "object" }, { typeof(string), "string" },
            { typeof(bool), "bool" }, { typeof(char), "char" }, { typeof(byte), "byte" },
            { typeof(sbyte), "sbyte" }, { typeof(short), "short" }, { typeof(ushort), "ushort" },
            { typeof(int), "int" }, { typeof(uint), "uint" }, { typeof(long), "long" },
            { typeof(ulong), "ulong" }, { typeof(float), "float" }, { typeof(double), "double" },
            { typeof(decimal), "decimal" },
        };

        /// <summary>
        /// The type as C# writes it: keywords for the special types ("int", "string"), short
        /// names elsewhere ("List&lt;int&gt;").
        /// </summary>
        public static string GetTypeNameAlias(this ITypeSymbol type)
        {
            // A null symbol gives an empty string rather than throwing, so a missing return or
            // parameter type leaves an empty slot.
            if (type == null)
                return "";
            return type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
        }

        /// <summary>
        /// Reflection counterpart of GetTypeNameAlias. The order of the checks matters: by-ref
        /// first, then keywords, arrays, nullables and generics, with the plain name last.
        /// </summary>
        private static string TypeAlias(Type type)
        {
            if (type == null)
                return "";
            // The ref, out and in modifiers are dropped, so a "ref int" parameter shows as "int".
            if (type.IsByRef)
                return TypeAlias(type.GetElementType());
            if (aliases.TryGetValue(type, out string alias))
                return alias;
            // The rank sets the commas: int[,] has rank 2 and gives one comma, "int[,]". A jagged
            // int[][] recurses to "int[][]".
            if (type.IsArray)
                return TypeAlias(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            // This check must come before the generic branch. Nullable<int> is itself generic and
            // would otherwise print as "Nullable<int>" instead of "int?".
            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
                return TypeAlias(nullable) + "?";
            if (type.IsGenericType)
            {
                string name = type.Name;
                int tick = name.IndexOf('`');
                if (tick >= 0)
                    name = name.Substring(0, tick);
                // Arguments are joined without spaces: Dictionary`2 of string and int gives
                // "Dictionary<string,int>".
                return name + "<" + string.Join(",", type.GetGenericArguments().Select(TypeAlias)) + ">";
            }
            // Namespace and declaring type are dropped, so a nested type shows only its own name.
            return type.Name;
        }

        public static Dictionary<MethodStringTypeEnum, List<string>> GetMethodDicString(this MethodInfo method)
        {
            return MethodDic(TypeAlias(method.ReturnType), method.Name,
                method.GetParameters().Select(p => TypeAlias(p.ParameterType)), method.GetParameters().Select(p => p.Name));
        }

        /// <summary>
        /// A constructor reads "new TypeName ( … )".
        /// </summary>
        public static Dictionary<MethodStringTypeEnum, List<string>> GetMethodDicString(this ConstructorInfo constructor)
        {
            return MethodDic("new", TypeAlias(constructor.DeclaringType),
                constructor.GetParameters().Select(p => TypeAlias(p.ParameterType)), constructor.GetParameters().Select(p => p.Name));
        }

        public static Dictionary<MethodStringTypeEnum, List<string>> GetMethodDicString(this IMethodSymbol method)
        {
            // For a constructor the containing type's simple Name is used, so its type arguments
            // are not shown.
            bool constructor = method.MethodKind == MethodKind.Constructor;
            return MethodDic(constructor ? "new" : GetTypeNameAlias(method.ReturnType),
                constructor ? method.ContainingType.Name : method.Name,
                method.Parameters.Select(p => GetTypeNameAlias(p.Type)), method.Parameters.Select(p => p.Name));
        }

        /// <summary>
        /// ReturnType and Func always hold exactly one entry. ParaType and Para hold the same
        /// number of entries, in parameter order, and are empty for a method without parameters.
        /// </summary>
        private static Dictionary<MethodStringTypeEnum, List<string>> MethodDic(string returnType, string name, IEnumerable<string> paraTypes, IEnumerable<string> paras)
        {
            return new Dictionary<MethodStringTypeEnum, List<string>>
            {
                { MethodStringTypeEnum.ReturnType, new List<string> { returnType } },
                { MethodStringTypeEnum.Func, new List<string> { name } },
                { MethodStringTypeEnum.ParaType, paraTypes.ToList() },
                { MethodStringTypeEnum.Para, paras.ToList() },
            };
        }
    }
}
