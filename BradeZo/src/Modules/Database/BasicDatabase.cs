/*
 * Builds, by reflection, the table layout of the collections an IDataProtect object holds. The
 * three helpers must run in order: marked properties first, then the element type of each, then a
 * typed DField for every DataProtectItem property of those types. Each step returns early when the
 * list from the step before is empty.
 */
using MySqlX.XDevAPI.Relational;
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace BradeZo.Modules.Database
{
	/// <summary>
	/// 标记属性时的属性
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DataProtectPropertyAttribute : Attribute
    {
		public DataProtectPropertyAttribute() { }
	}

	/// <summary>
	/// 标记每个集合的每个属性时要使用的属性
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class DataProtectItemAttribute : Attribute
	{
		/// <summary>
		/// Column type used for the field; Text unless given.
		/// </summary>
		public SqlDbType DbType { get; set; } = SqlDbType.Text;
		public DataProtectItemAttribute(SqlDbType dbType)
		{
			DbType = dbType;
		}
	}


	public static class DataProtectHelper
	{
		/// <summary>
		/// 获取属性
		/// </summary>
		public static void GetAllProtectProperties(this BradeZo.Items.IDataProtect protect)
		{
			List<PropertyInfo> protectProperties = new List<PropertyInfo>();
			// Static and non-public properties are searched too, not only public instance ones.
			var properties = protect.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (var property in properties)
			{
				if (property.CanRead)
				{
					var pattr = (DataProtectPropertyAttribute)Attribute.GetCustomAttribute(property, typeof(DataProtectPropertyAttribute));
					if (pattr != null)
						protectProperties.Add(property);
				}
			}
			protect.ProtectProperties.Clear();
			// The list is replaced, so calling again does not duplicate entries.
			protect.ProtectProperties.AddRange(protectProperties);
		}
		/// <summary>
		/// 获取大保护项的泛型
		/// </summary>
		public static void GetAllProtectTypes(this BradeZo.Items.IDataProtect protect)
		{
			if (protect.ProtectProperties == null || protect.ProtectProperties.Count == 0) return;
			List<Type> protectTypes = new List<Type>();
			foreach (var property in protect.ProtectProperties)
			{
				var type = property.PropertyType;
				// Only types with exactly one generic argument count, for example List<CargoInfo>
				// gives CargoInfo; a property of type Dictionary<K,V> is skipped.
				if(type.IsGenericType ==true && type.GenericTypeArguments.Count()==1)
				{
					var genericType = type.GenericTypeArguments[0];
					protectTypes.Add(genericType);
				}
			}
			protect.ProtectTypes.Clear();
			protect.ProtectTypes.AddRange(protectTypes);
		}
		public static List<(PropertyInfo pinfo,DataProtectItemAttribute dpattr)> GetTypeFields(this Type type)
		{
			List<(PropertyInfo, DataProtectItemAttribute)> fields = new List<(PropertyInfo, DataProtectItemAttribute)> ();
			var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (var property in properties)
			{
				if (property.CanRead)
				{
					// For CargoInfo this yields Name (Text), Quality (Real), NotCalcAreaLock (Int)
					// and the other tagged properties; ImageSource and CargoTypeString carry no
					// attribute and are left out.
					var pattr = (DataProtectItemAttribute)Attribute.GetCustomAttribute(property, typeof(DataProtectItemAttribute));
					if (pattr != null)
						fields.Add((property, pattr));
				}
			}
			return fields;
		}
		/// <summary>
		/// 获取集合的每个字段和类型
		/// </summary>
		public static void GetAllTypeFields(this BradeZo.Items.IDataProtect protect)
		{
			if (protect.ProtectTypes == null || protect.ProtectTypes.Count == 0) return;
			var type = typeof(DField<>);
			foreach (var pType in protect.ProtectTypes)
			{
				var fields = GetTypeFields(pType);
				List<DFieldBase> tempProtectFields = new List<DFieldBase>();

				foreach (var item in fields)
				{
					// The DField is closed over the property's own type, for example
					// DField<string> for Name and DField<bool> for NotCalcAreaLock.
					DFieldBase field = Activator.CreateInstance(type.MakeGenericType(item.pinfo.PropertyType)) as DFieldBase;
					field.FieldName = item.pinfo.Name;
					field.Name = item.pinfo.Name;
					field.DbType = item.dpattr.DbType;
					tempProtectFields.Add(field);
				}
				// ProtectFields is appended to without clearing, so each call adds another entry
				// per type.
				protect.ProtectFields.Add((pType, tempProtectFields));
			}
		}
	}
}
