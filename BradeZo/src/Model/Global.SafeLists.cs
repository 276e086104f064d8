/*
 * Provides thread-safe collection wrappers used by Global, along with event-argument types,
 * extension helpers, a debouncing delay runner and marker attributes. SafeListObserverable guards
 * an observable range collection with a private lock object. SafeList wraps a plain List<T>
 * exposed as Objects and pairs most locked members with UL-suffixed ones that take no lock. Both
 * lists serialize to a JObject holding one array under the element type's name and rebuild
 * themselves from that shape, creating each element by reflection and letting it read its own
 * token. DelayTask cancels any pending run whenever Action is called again, so only the last call
 * inside the delay window executes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using Task = System.Threading.Tasks.Task;

namespace BradeZo.Model
{
	public partial class Global : INotifyPropertyChanged, IDisposable, ITaskOwner, IGPropertyShowInMapOwner, ReparseObject, IRecordChild
	{
		/// <summary>
		/// 线程安全的可观察集合
		/// </summary>
		public partial class SafeListObserverable<T> : ObservableRangeCollection<T>, ISerialize
		{
			/// <summary>
			/// Single monitor shared by every locked member of this collection; because C# locks
			/// are reentrant, a callback run inside Foreach can call other locked members on the
			/// same thread.
			/// </summary>
			private readonly object lockOn = new object();

			public SafeListObserverable()
			{
			}

			public void RemoveRange(IList<T> items)
			{
				if (items == null) return;
				lock (lockOn)
				{
					base.RemoveRange((IEnumerable<T>)items);
				}
			}

			public bool IsReadOnly => false;

			/// <summary>
			/// Hides the base indexer so reads and writes go through the lock; an out-of-range read
			/// yields default(T) and an out-of-range write is silently ignored rather than
			/// throwing.
			/// </summary>
			public new T this[int index]
			{
				get
				{
					lock (lockOn)
					{
						if (index < 0 || index >= base.Count) return default;
						return base[index];
					}
				}
				set
				{
					lock (lockOn)
					{
						if (index < 0 || index >= base.Count) return;
						base[index] = value;
					}
				}
			}

			public IList<T> ToList()
			{
				lock (lockOn)
				{
					return Enumerable.ToList<T>(this);
				}
			}

			public IEnumerable<T> Take(int count)
			{
				lock (lockOn)
				{
					return Enumerable.Take<T>(this, count);
				}
			}

			public new void Clear()
			{
				lock (lockOn)
				{
					base.Clear();
				}
			}

			public new void Add(T obj)
			{
				lock (lockOn)
				{
					base.Add(obj);
				}
			}

			public void AddRange(IList<T> objs)
			{
				lock (lockOn)
				{
					base.AddRange(objs);
				}
			}

			public void AddRange(IEnumerable<T> objs)
			{
				lock (lockOn)
				{
					base.AddRange(objs);
				}
			}

			public void Foreach(Action<T> action)
			{
				lock (lockOn)
				{
					foreach (var item in this)
					{
						action.Invoke(item);
					}
				}
			}

			/// <summary>
			/// 遍历集合，返回 true 时停止
			/// </summary>
			public void Foreach(Func<T, bool> action)
			{
				lock (lockOn)
				{
					foreach (var item in this)
					{
						if (action.Invoke(item)) break;
					}
				}
			}

			/// <summary>
			/// Hands out an enumerator over a new list built under the lock, so the caller iterates
			/// a snapshot while other threads keep changing the collection.
			/// </summary>
			public new IEnumerator<T> GetEnumerator()
			{
				lock (lockOn)
				{
					return ToList().GetEnumerator();
				}
			}

			public JObject Serialize()
			{
				// T is the collection's single generic argument, and its Name becomes the JSON
				// property key, so T Foo gives {"Foo": [ ... ]}; a T that does not implement
				// ISerialize yields null.
				var itemType = GetType().GenericTypeArguments[0];
				if (itemType.GetInterfaces().Contains(typeof(ISerialize)))
				{
					var result = new JObject();
					var array = new JArray();
					lock (lockOn)
					{
						foreach (var item in ((IEnumerable)this).Cast<ISerialize>())
						{
							array.Add(item.Serialize());
						}
					}
					result.Add(new JProperty(itemType.Name, array));
					return result;
				}
				else return null;
			}

			/// <summary>
			/// Clears the collection before it reads anything, so a non-null jobj without an array
			/// under T's name leaves the collection empty, while a null jobj leaves the contents
			/// untouched.
			/// </summary>
			public void Deserialize(object obj, JObject jobj)
			{
				if (jobj == null) return;
				Clear();
				var itemType = GetType().GenericTypeArguments[0];
				var isInterface = itemType.IsInterface;
				var baseType = itemType;
				if (itemType.GetInterfaces().Contains(typeof(ISerialize)))
				{
					if (jobj[itemType.Name] != null)
					{
						var array = jobj[itemType.Name] as JArray;
						foreach (var token in array)
						{
							// When T is an interface, a token may carry a "Type" string resolved
							// through Type.GetType; the token is skipped if that type cannot be
							// found or is not assignable to T.
							if (isInterface && token["Type"] != null)
							{
								var namedType = Type.GetType(token["Type"].ToString());
								if (namedType == null || !baseType.IsAssignableFrom(namedType)) continue;
								itemType = namedType;
							}

							// Requires a public parameterless constructor on the concrete type.
							// The new item then fills itself from its token and receives this
							// collection as its owner.
							var instance = Activator.CreateInstance(itemType);
							(instance as ISerialize).Deserialize(this, (JObject)token);
							try
							{
								// Duplicates, by the collection's Contains, are not added again;
								// any exception from the cast or the add is swallowed and that
								// token is dropped.
								if (!Contains((T)instance)) Add((T)instance);
							}
							catch { }
						}
					}
				}
			}
		}

		/// <summary>
		/// 线程安全的列表，UL 后缀的方法不加锁
		/// </summary>
		public class SafeList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, ISerialize
		{
			/// <summary>
			/// The backing list is public so the UL members and Lock callbacks can reach it
			/// directly; AddRange swaps in a new List instance, so a reference held from before
			/// that call goes stale.
			/// </summary>
			public List<T> Objects { get; set; } = new List<T>();

			private readonly object lockOn = new object();

			public SafeList()
			{
			}

			public void Replace(IList<T> newItems)
			{
				lock (lockOn)
				{
					// Copies the source before clearing, which keeps Replace correct even when
					// newItems is Objects itself or a lazy query over it; clearing first would
					// empty such a source.
					var items = newItems.ToList();
					Objects.Clear();
					Objects.AddRange(items);
				}
			}

			public void Replace(IEnumerable<T> newItems)
			{
				lock (lockOn)
				{
					var items = newItems.ToList();
					Objects.Clear();
					Objects.AddRange(items);
				}
			}

			/// <summary>
			/// Runs the action with the raw list while the lock is held, letting a caller perform
			/// several steps atomically. UL members are suited to use inside it because the lock is
			/// already taken.
			/// </summary>
			public void Lock(Action<List<T>> action)
			{
				lock (lockOn)
				{
					action.Invoke(Objects);
				}
			}

			/// <summary>
			/// An index outside 0..Count-1 reads default(T) and makes a write a no-op instead of
			/// throwing.
			/// </summary>
			public T this[int index]
			{
				get
				{
					lock (lockOn)
					{
						if (Objects.Count == 0) return default;
						if (index < 0 || index >= Objects.Count) return default;
						return Objects[index];
					}
				}
				set
				{
					lock (lockOn)
					{
						if (Objects.Count == 0) return;
						if (index < 0 || index >= Objects.Count) return;
						Objects[index] = value;
					}
				}
			}

			public int WhereCount(Func<T, bool> predicate)
			{
				lock (lockOn)
				{
					return Objects.Where(predicate).Count();
				}
			}

			public IEnumerable<T> WhereUL(Func<T, bool> predicate)
			{
				return Objects.Where(predicate);
			}

			public IEnumerable<T> Where(Func<T, bool> predicate)
			{
				lock (lockOn)
				{
					return Objects.Where(predicate);
				}
			}

			public IEnumerable<T> Skip(int count)
			{
				lock (lockOn)
				{
					return Objects.Skip(count);
				}
			}

			public IEnumerable<T> SkipUL(int count)
			{
				return Objects.Skip(count);
			}

			public T WhereFirstOrDefault(Func<T, bool> predicate)
			{
				lock (lockOn)
				{
					return Objects.Where(predicate).FirstOrDefault();
				}
			}

			public T WhereFirstOrDefaultUL(Func<T, bool> predicate)
			{
				return Objects.Where(predicate).FirstOrDefault();
			}

			public List<T> DistinctToList()
			{
				lock (lockOn)
				{
					return Objects.Distinct().ToList();
				}
			}

			public bool WhereAny(Func<T, bool> predicate)
			{
				lock (lockOn)
				{
					return Objects.Where(predicate).Any();
				}
			}

			public bool WhereAnyUL(Func<T, bool> predicate)
			{
				return Objects.Where(predicate).Any();
			}

			public List<T> WhereToList(Func<T, bool> predicate)
			{
				lock (lockOn)
				{
					return Objects.Where(predicate).ToList();
				}
			}

			public List<T> WhereToListUL(Func<T, bool> predicate)
			{
				return Objects.Where(predicate).ToList();
			}

			public IEnumerable<T> IntersectBy<TKey>(IEnumerable<TKey> second, Func<T, TKey> keySelector)
			{
				lock (lockOn)
				{
					return Objects.IntersectBy(second, keySelector);
				}
			}

			public IEnumerable<T> IntersectByUL<TKey>(IEnumerable<TKey> second, Func<T, TKey> keySelector)
			{
				return Objects.IntersectBy(second, keySelector);
			}

			public IEnumerable<TResult> Select<TResult>(Func<T, TResult> predicate)
			{
				lock (lockOn)
				{
					return Objects.Select(predicate);
				}
			}

			public IEnumerable<TResult> SelectUL<TResult>(Func<T, TResult> predicate)
			{
				return Objects.Select(predicate);
			}

			public TResult SelectFirstOrDefault<TResult>(Func<T, TResult> predicate)
			{
				lock (lockOn)
				{
					return Objects.Select(predicate).FirstOrDefault();
				}
			}

			public TResult SelectFirstOrDefaultUL<TResult>(Func<T, TResult> predicate)
			{
				return Objects.Select(predicate).FirstOrDefault();
			}

			public bool SelectAny<TResult>(Func<T, TResult> predicate)
			{
				lock (lockOn)
				{
					return Objects.Select(predicate).Any();
				}
			}

			public bool SelectAnyUL<TResult>(Func<T, TResult> predicate)
			{
				return Objects.Select(predicate).Any();
			}

			public List<TResult> SelectToList<TResult>(Func<T, TResult> predicate)
			{
				lock (lockOn)
				{
					return Objects.Select(predicate).ToList();
				}
			}

			public List<TResult> SelectToListUL<TResult>(Func<T, TResult> predicate)
			{
				return Objects.Select(predicate).ToList();
			}

			public int Count => Objects.Count;

			public int IndexOf(T item)
			{
				lock (lockOn)
				{
					return Objects.IndexOf(item);
				}
			}

			public int IndexOfUL(T item)
			{
				return Objects.IndexOf(item);
			}

			public void Insert(int index, T item)
			{
				lock (lockOn)
				{
					Objects.Insert(index, item);
				}
			}

			public void InsertUL(int index, T item)
			{
				Objects.Insert(index, item);
			}

			public void InsertRange(int index, IList<T> item)
			{
				lock (lockOn)
				{
					Objects.InsertRange(index, item);
				}
			}

			public void RemoveAtUL(int index)
			{
				Objects.RemoveAt(index);
			}

			public void RemoveAt(int index)
			{
				lock (lockOn)
				{
					Objects.RemoveAt(index);
				}
			}

			public void RemoveRange(int index, int count)
			{
				// Returns without change for a negative index, a count of zero or less, or an
				// index at or past the end.
				if (!(index >= 0 && count > 0) || !(index < Objects.Count)) return;
				lock (lockOn)
				{
					// Clamps count to the items left after index; with 5 items, index 3 and count
					// 10, removeCount is 5 - 3 = 2, removing the last two.
					var removeCount = Objects.Count - index >= count ? count : Objects.Count - index;
					Objects.RemoveRange(index, removeCount);
				}
			}

			public IList<T> DistinctByToList<TKey>(Func<T, TKey> selector)
			{
				lock (lockOn)
				{
					return Objects.DistinctBy(selector).ToList();
				}
			}

			public void RemoveRangeUL(int index, int count)
			{
				if (!(index >= 0 && count > 0) || !(index < Objects.Count)) return;
				// Same clamping as the locked RemoveRange: 5 items, index 3, count 10 gives
				// removeCount 2.
				var removeCount = Objects.Count - index >= count ? count : Objects.Count - index;
				Objects.RemoveRange(index, removeCount);
			}

			public bool Contains(T item)
			{
				lock (lockOn)
				{
					return Objects.Contains(item);
				}
			}

			public bool ContainsUL(T item)
			{
				return Objects.Contains(item);
			}

			public void CopyTo(T[] array, int arrayIndex)
			{
				lock (lockOn)
				{
					Objects.CopyTo(array, arrayIndex);
				}
			}

			public bool Remove(T item)
			{
				lock (lockOn)
				{
					return Objects.Remove(item);
				}
			}

			public bool RemoveUL(T item)
			{
				return Objects.Remove(item);
			}

			/// <summary>
			/// Removes only the first matching occurrence of each given item; items not present are
			/// ignored.
			/// </summary>
			public void RemoveRange(IEnumerable<T> items)
			{
				if (items == null) return;
				lock (lockOn)
				{
					foreach (var item in items)
					{
						Objects.Remove(item);
					}
				}
			}

			public void RemoveRangeUL(IEnumerable<T> items)
			{
				if (items == null) return;
				foreach (var item in items)
				{
					Objects.Remove(item);
				}
			}

			public void RemoveRange(IList<T> items)
			{
				if (items == null) return;
				lock (lockOn)
				{
					foreach (var item in items)
					{
						Objects.Remove(item);
					}
				}
			}

			public bool IsReadOnly => false;

			public IList<T> ToList()
			{
				lock (lockOn)
				{
					return Objects.ToList();
				}
			}

			public IList<T> ToListUL()
			{
				return Objects.ToList();
			}

			public void Clear()
			{
				lock (lockOn)
				{
					Objects.Clear();
				}
			}

			public void ClearUL()
			{
				Objects.Clear();
			}

			public void Add(T obj)
			{
				lock (lockOn)
				{
					Objects.Add(obj);
				}
			}

			/// <summary>
			/// 添加并去重
			/// </summary>
			public void AddRange(IList<T> objs)
			{
				if (objs == null) return;
				lock (lockOn)
				{
					// Appends and then rebuilds the whole list with Distinct, which keeps first
					// occurrences in order and also drops duplicates that were already present, so
					// [a, b] plus [b, c] becomes [a, b, c].
					Objects.AddRange(objs);
					Objects = Objects.Distinct().ToList();
				}
			}

			public void Foreach(Action<T> action)
			{
				lock (lockOn)
				{
					try
					{
						// The loop reads Count on every pass, so items the action appends are
						// visited too. An exception from the action ends the loop silently, and
						// later items are not visited.
						for (int i = 0; i < Objects.Count; i++)
						{
							action.Invoke(Objects[i]);
						}
					}
					catch { }
				}
			}

			public void ForeachUL(Action<T> action)
			{
				try
				{
					for (int i = 0; i < Objects.Count; i++)
					{
						action.Invoke(Objects[i]);
					}
				}
				catch { }
			}

			/// <summary>
			/// 倒序遍历
			/// </summary>
			public void ForeachI(Action<T> action)
			{
				lock (lockOn)
				{
					try
					{
						for (int i = Objects.Count - 1; i >= 0; i--)
						{
							action.Invoke(Objects[i]);
						}
					}
					catch { }
				}
			}

			/// <summary>
			/// 遍历集合，返回 true 时停止
			/// </summary>
			public void Foreach(Func<T, bool> action)
			{
				lock (lockOn)
				{
					try
					{
						for (int i = 0; i < Objects.Count; i++)
						{
							// The first true returned by the action ends the loop; an exception
							// ends it as well and is swallowed.
							if (action.Invoke(Objects[i])) break;
						}
					}
					catch { }
				}
			}

			/// <summary>
			/// 倒序遍历，返回 true 时停止
			/// </summary>
			public void ForeachI(Func<T, bool> action)
			{
				lock (lockOn)
				{
					try
					{
						for (int i = Objects.Count - 1; i >= 0; i--)
						{
							if (action.Invoke(Objects[i])) break;
						}
					}
					catch { }
				}
			}

			public IEnumerator<T> GetEnumerator()
			{
				lock (lockOn)
				{
					// Returns an enumerator over a copy taken under the lock, so a foreach over
					// this list does not hold the lock and is not disturbed by concurrent changes.
					return Objects.ToList().GetEnumerator();
				}
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// Produces the same shape as SafeListObserverable.Serialize: one array of each item's
			/// own JSON stored under T's Name, or null when T does not implement ISerialize.
			/// </summary>
			public JObject Serialize()
			{
				var itemType = GetType().GenericTypeArguments[0];
				if (itemType.GetInterfaces().Contains(typeof(ISerialize)))
				{
					var result = new JObject();
					var array = new JArray();
					lock (lockOn)
					{
						foreach (var item in ((IEnumerable)this).Cast<ISerialize>())
						{
							array.Add(item.Serialize());
						}
					}
					result.Add(new JProperty(itemType.Name, array));
					return result;
				}
				else return null;
			}

			/// <summary>
			/// Mirrors SafeListObserverable.Deserialize: clears first, resolves an optional
			/// per-token "Type" when T is an interface, builds each item by reflection, and skips
			/// items the list already contains.
			/// </summary>
			public void Deserialize(object obj, JObject jobj)
			{
				if (jobj == null) return;
				Clear();
				var itemType = GetType().GenericTypeArguments[0];
				var isInterface = itemType.IsInterface;
				var baseType = itemType;
				if (itemType.GetInterfaces().Contains(typeof(ISerialize)))
				{
					if (jobj[itemType.Name] != null)
					{
						var array = jobj[itemType.Name] as JArray;
						foreach (var token in array)
						{
							if (isInterface && token["Type"] != null)
							{
								var namedType = Type.GetType(token["Type"].ToString());
								if (namedType == null || !baseType.IsAssignableFrom(namedType)) continue;
								itemType = namedType;
							}

							var instance = Activator.CreateInstance(itemType);
							(instance as ISerialize).Deserialize(this, (JObject)token);
							try
							{
								if (!Contains((T)instance)) Add((T)instance);
							}
							catch { }
						}
					}
				}
			}
		}

		/// <summary>
		/// Event data for a login change, carrying the previous account and the account that
		/// replaced it.
		/// </summary>
		public class LoginChangedEventArgs : EventArgs
		{
			public string OriginAccount { get; set; }
			public string CurrentAccount { get; set; }

			public LoginChangedEventArgs(string originAccount, string currentAccount)
			{
				OriginAccount = originAccount;
				CurrentAccount = currentAccount;
			}
		}

		/// <summary>
		/// Event data naming the account whose login failed.
		/// </summary>
		public class LoginErrorEventArgs : EventArgs
		{
			public string ErrorAccount { get; set; }

			public LoginErrorEventArgs(string errorAccount)
			{
				ErrorAccount = errorAccount;
			}
		}

		/// <summary>
		/// Event data carrying an account together with its main operation and its current
		/// operation.
		/// </summary>
		public class OperateChangedEventArgs : EventArgs
		{
			public string Account { get; set; }
			public string MainOperate { get; set; }
			public string Operate { get; set; }

			public OperateChangedEventArgs(string account, string mainOperate, string operate)
			{
				Account = account;
				Operate = operate;
				MainOperate = mainOperate;
			}
		}

		/// <summary>
		/// PC脚本：应用脚本、初始化脚本和协议脚本共同的标记接口，载入后记入 PCScripts
		/// </summary>
		public interface IPCScript
		{
		}

		/// <summary>
		/// 仿真模式
		/// </summary>
		public enum SimulatorModeEnum : int
		{
			Virtual = 0,
			DigitalTwin = 1,
		}
	}

	public static class SafeListHelper
	{
		/// <summary>
		/// Builds a fresh SafeList and fills it from source through CoreHelper.AddRange.
		/// </summary>
		public static Global.SafeList<TSource> ToSafeList<TSource>(this IEnumerable<TSource> source)
		{
			var list = new Global.SafeList<TSource>();
			CoreHelper.AddRange<TSource>(list, source);
			return list;
		}
	}

	public static class ExceptionHelper
	{
		/// <summary>
		/// 输出异常的堆栈位置到跟踪与日志
		/// </summary>
		public static void ToExceptionString(this Exception ex)
		{
			// Passing true asks the StackTrace for file and line information, which is present
			// only for frames that have debug symbols.
			var stackTrace = new StackTrace(ex, true);
			for (int i = 0; i < stackTrace.FrameCount; i++)
			{
				var frame = stackTrace.GetFrame(i);
				var fileName = frame.GetFileName();
				var lineNumber = frame.GetFileLineNumber();
				var methodName = frame.GetMethod()?.Name;
				// Frames whose method name contains "<RunMain>" are skipped, as are frames without
				// a file name or line number, so only locatable frames are traced.
				if (methodName?.Contains("<RunMain>") ?? false) continue;
				if (string.IsNullOrEmpty(fileName) || lineNumber == 0) continue;

				Tools.trace($"可能的异常跟踪，双击自动跳转。 文件: {fileName}, 行号: {lineNumber}, 可能的所在函数[{methodName ?? ""}]", 0);
			}

			// After the per-frame lines, the full exception text is traced and also written to the
			// log at Info level; only the first level of InnerException is reported in the same
			// way.
			Tools.trace(ex.ToString(), 0);
			Tools.Log(ex.ToString(), Tools.LogType.Info);
			if (ex.InnerException != null)
			{
				Tools.trace(ex.InnerException.ToString(), 0);
				Tools.Log(ex.InnerException.ToString(), Tools.LogType.Info);
			}
		}
	}

	/// <summary>
	/// 延迟执行，重复调用时取消上一次
	/// </summary>
	public class DelayTask
	{
		/// <summary>
		/// Holds the most recent delay and its cancellation source; each Action call replaces both,
		/// which is how an earlier pending run gets cancelled.
		/// </summary>
		private Task delayTask = null;
		private CancellationTokenSource cancellationTokenSource = null;

		public int DelayTime { get; set; } = 100;

		/// <summary>
		/// When true, the action is marshalled onto the WPF dispatcher; when false, it runs on the
		/// thread-pool thread of the continuation.
		/// </summary>
		public bool IsUIThread = true;

		public DelayTask(int delayTime = 100, bool isUIThread = true)
		{
			DelayTime = delayTime;
			IsUIThread = isUIThread;
		}

		public void Cancel()
		{
			// Cancelling the pending delay stops the NotOnCanceled continuation, so the queued
			// action never runs.
			if (delayTask != null) cancellationTokenSource?.Cancel();
		}

		public void Action(System.Action action)
		{
			// Counts every Action call, including calls that are later superseded and never run.
			GlobalAsset.DelayTaskCount++;
			// Debounces repeated calls: with DelayTime 100, calls at 0 ms and 50 ms cancel the
			// first delay, so the action runs once, about 150 ms after the first call.
			if (delayTask != null) cancellationTokenSource?.Cancel();
			cancellationTokenSource = new CancellationTokenSource();
			delayTask = Task.Delay(DelayTime, cancellationTokenSource.Token);
			delayTask.ContinueWith(t =>
			{
				// Dispatcher.Invoke blocks the continuation until the action finishes on the UI
				// thread. If Application.Current is null, the action is skipped.
				if (IsUIThread)
					Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, action);
				else
				{
					try
					{
						action.Invoke();
					}
					catch
					{
						// Errors on the background path are only written to debug output, and the
						// exception does not reach the caller.
						Debug.Write("延迟执行线程错误！");
						if (delayTask != null) cancellationTokenSource.Cancel();
					}
				}
			}, TaskContinuationOptions.NotOnCanceled);
		}
	}

	/// <summary>
	/// Marker attribute with no data, allowed on any target.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class NotAPIAttribute : Attribute
	{
		public NotAPIAttribute()
		{
		}
	}

	/// <summary>
	/// Property-level flags; Copiable defaults to true and NotApplyWithFormat to false when no
	/// arguments are given.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CopiableAttribute : Attribute
	{
		public bool Copiable { get; }
		public bool NotApplyWithFormat { get; }

		public CopiableAttribute(bool copiable = true, bool notApplyWithFormat = false)
		{
			Copiable = copiable;
			NotApplyWithFormat = notApplyWithFormat;
		}
	}

	/// <summary>
	/// Tags a property with the SaveModeEnum value passed in, exposed through Mode.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class SaveAttribute : Attribute
	{
		public SaveModeEnum Mode { get; }

		public SaveAttribute(SaveModeEnum mode)
		{
			Mode = mode;
		}
	}
}
