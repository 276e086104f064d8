/*
 * Registers lists and dictionaries for display and connects UDP and TCP endpoints to caller
 * callbacks. ShowList stores a ShowListInfo in ShowListInfos under a name, derives column names
 * and types from the collection's generic arguments, and adds a toolbar button on the UI thread.
 * Btn_Click maps that button's Tag back to the entry, and Show opens a ListViewer for it. The
 * socket helpers reuse a cached UdpCommu, TcpClientCommu or TcpServerCommu that matches the
 * endpoint, or create and cache one, then subscribe wrapped callbacks through EventAdd so that
 * exceptions in caller code are traced and not propagated.
 */
using BradeZo;
using BradeZo.Dispatch;
using BradeZo.Model;
using BradeZo.Model.Commu.Low;
using BradeZo.PublicAPI;
using BradeZo.UControl;
using BradeZo.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.Model {
    public static partial class API {

		/// <summary>
		/// Dictionary绑定列表并显示列表。
		/// </summary>
		public static ShowListInfo ShowList(this IDictionary dic,
			string listName, List<string> fields = null, bool enableAdd = true, 
            bool enableRemove = true, bool enableItemEdit = true) {
			try {
				// Names are unique keys: an earlier entry with the same name is dropped and its
				// button removed through the UI thread, so registering one name twice leaves one
				// entry.
				var befor = ShowListInfos.Where(x => x.Name == listName).FirstOrDefault();
				if (befor != null) {
					ThreadInvoker.Instance.RunByUiThread(() => {
						var btn = Global.MainWin.IconButtonContainer.Children.OfType<FButton>().Where(x => (x.Tag as string) == listName).FirstOrDefault();
						if (btn != null) {
							btn.Click -= Btn_Click;
							Global.MainWin.IconButtonContainer.Children.Remove(btn);
						}
					});
					ShowListInfos.Remove(befor);
				}
				var info = new ShowListInfo() {
					Name = listName,
					Dictionary = dic,
					Fields = fields,
					EnableAdd = enableAdd,
					EnableRemove = enableRemove,
					EnableItemEdit = enableItemEdit
				};
				var dicType = dic.GetType();
				// Only generic dictionaries yield columns. For Dictionary<string,int> the
				// arguments are string and int, giving Fields ["Key","Value"] when no fields were
				// passed and FieldTypes [string, int]. A non-generic Hashtable leaves Fields as
				// passed and adds no types.
				if (dicType.GenericTypeArguments?.Count() > 0) {
					bool fisrt = false;
					// Caller-supplied names are kept as given even if their count differs from the
					// number of type arguments; only a null or empty list is filled in.
					if (info.Fields == null || info.Fields?.Count == 0) {
						info.Fields = new List<string>();
						fisrt = true;
					}

					for (var i = 0; i < dicType.GenericTypeArguments.Count(); i++) {
						var argType = dicType.GenericTypeArguments[i];
						if (fisrt)
							info.Fields.Add(i == 0 ? "Key" : "Value");
						info.FieldTypes.Add(argType);
					}
				}
				// The entry is stored before the button is created, so the lookup in Btn_Click
				// finds it.
				ShowListInfos.Add(info);
				ThreadInvoker.Instance.RunByUiThread(() => {
					var btn = new FButton();
					btn.Style = Application.Current.FindResource("小工具栏按钮") as Style;
					btn.FIcon3 = "\uE6D2";
					// Btn_Click finds the entry by Tag, which holds the list name.
					btn.SetResourceReference(Control.ForegroundProperty, "地图编辑器绘图工具栏前景色");
					btn.SetResourceReference(FrameworkElement.WidthProperty, "地图编辑器图标尺寸");
					btn.SetResourceReference(FrameworkElement.HeightProperty, "地图编辑器图标尺寸");
					btn.FIcon = "";
					btn.BorderThickness = new Thickness(0, 0, 0, 0);
					btn.Background = Brushes.Transparent;
					btn.ToolTip = "打开" + listName + "列表";
					btn.FIcon2Size = 8;
					btn.FIconMargin = new Thickness(3, 0, 0, 0);
					btn.FIcon3Margin = new Thickness(3, 0, 0, 0);
					btn.FIcon3Size = 13;
					btn.Click += Btn_Click;
					btn.Tag = listName;
					Global.MainWin.IconButtonContainer.Children.Add(btn);
				});
				// The returned info can be chained with AddRightMenu or Show; any exception in
				// this method yields null instead.
				return info;
			} catch {
				return null;
			}
		}

		/// <summary>
		/// List绑定列表并显示列表。
		/// </summary>
		public static ShowListInfo ShowList(this IList list,
			string listName, List<string> fields = null, bool enableAdd = true,
            bool enableRemove = true, bool enableItemEdit = true) {
			try {
				var befor = ShowListInfos.Where(x => x.Name == listName).FirstOrDefault();
				if (befor != null) {
					ThreadInvoker.Instance.RunByUiThread(() => {
						var btn = Global.MainWin.IconButtonContainer.Children.OfType<FButton>().Where(x => (x.Tag as string) == listName).FirstOrDefault();
						if (btn != null) {
							btn.Click -= Btn_Click;
							Global.MainWin.IconButtonContainer.Children.Remove(btn);
						}
					});
					ShowListInfos.Remove(befor);
				}
				var info = new ShowListInfo() {
					Name = listName,
					List = list,
					Fields = fields,
					EnableAdd = enableAdd,
					EnableRemove = enableRemove,
					EnableItemEdit = enableItemEdit
				};
				var listType = list.GetType();
				// For List<T>, T decides the columns in one of three ways: a ValueTuple, a
				// non-generic type with public properties that take no index, or anything else as
				// one "Item" column.
				if (listType.GenericTypeArguments?.Count() > 0) {
					var itemType = listType.GenericTypeArguments.FirstOrDefault();
					// ValueTupleType is set to the item type whether or not the item is a tuple.
					info.ValueTupleType = itemType;
					// For example, List<(int, string)> gives FieldInfos for Item1 and Item2,
					// default Fields ["Item1","Item2"] and FieldTypes [int, string].
					if (itemType.Name.StartsWith("ValueTuple")) {
						var tupleArgs = itemType.GenericTypeArguments;
						if (tupleArgs?.Count() > 0) {
							bool fisrt = false;
							if (info.Fields == null || info.Fields?.Count == 0) {
								info.Fields = new List<string>();
								fisrt = true;
							}
							for (var i = 0; i < tupleArgs.Count(); i++) {
								info.FieldInfos.Add(itemType.GetField("Item" + (i + 1).ToString()));
								if (fisrt)
									info.Fields.Add("Item" + (i + 1).ToString());
							}
							info.FieldTypes.AddRange(tupleArgs);
						}
					} else {
						// innerType is the item type's own first generic argument, and it is null
						// for non-generic items.
						var innerType = itemType.GenericTypeArguments.FirstOrDefault();
						// A non-generic item with public properties gets one column per property,
						// in GetProperties order. string items also land here.
						// Indexers such as string's Chars take an index, so they are no column.
						var props = itemType.GetProperties().Where(x => x.GetIndexParameters().Length == 0).ToArray();
						// For example, List<Point> gives PropertyInfos X and Y, default Fields
						// ["X","Y"] and FieldTypes [double, double].
						if (innerType == null && props.Length != 0) {
							bool fisrt = false;
							if (info.Fields == null || info.Fields?.Count == 0) {
								info.Fields = new List<string>();
								fisrt = true;
							}
							for (var i = 0; i < props.Count(); i++) {
								info.PropertyInfos.Add(props[i]);
								if (fisrt)
									info.Fields.Add(props[i].Name);
								info.FieldTypes.Add(props[i].PropertyType);
							}
						} else {
							// Generic items such as List<int> inside List<List<int>> get one
							// "Item" column typed by their inner argument, int here. List<int>
							// also lands here: int has no public properties and no generic
							// argument, so a null type is added.
							bool fisrt = false;
							if (info.Fields == null || info.Fields?.Count == 0) {
								info.Fields = new List<string>();
								fisrt = true;
							}
							if (fisrt)
								info.Fields.Add("Item");
							info.FieldTypes.AddRange(new Type[] { innerType });
						}
					}
				}
				ShowListInfos.Add(info);
				ThreadInvoker.Instance.RunByUiThread(() => {
					var btn = new FButton();
					btn.Style = Application.Current.FindResource("小工具栏按钮") as Style;
					btn.FIcon3 = "\uE6D2";
					btn.SetResourceReference(Control.ForegroundProperty, "地图编辑器绘图工具栏前景色");
					btn.SetResourceReference(FrameworkElement.WidthProperty, "地图编辑器图标尺寸");
					btn.SetResourceReference(FrameworkElement.HeightProperty, "地图编辑器图标尺寸");
					btn.FIcon = "";
					btn.BorderThickness = new Thickness(0, 0, 0, 0);
					btn.Background = Brushes.Transparent;
					btn.ToolTip = "打开" + listName + "列表";
					btn.FIcon2Size = 8;
					btn.FIconMargin = new Thickness(3, 0, 0, 0);
					btn.FIcon3Margin = new Thickness(3, 0, 0, 0);
					btn.FIcon3Size = 13;
					btn.Click += Btn_Click;
					btn.Tag = listName;
					Global.MainWin.IconButtonContainer.Children.Add(btn);
				});
				return info;
			} catch {
				return null;
			}
		}

		/// <summary>
		/// The lookup happens at click time, so the button opens whichever entry currently carries
		/// its name, and nothing opens if there is none.
		/// </summary>
		private static void Btn_Click(object sender, RoutedEventArgs e) {
			// Buttons are matched by Tag, which holds the list name.
			var btn = sender as FButton;
			var listName = btn.Tag as string;
			var info = ShowListInfos.Where(x => x.Name == listName).FirstOrDefault();
			if (info != null)
				Show(info);
		}

		/// <summary>
		/// 显示列表。
		/// </summary>
		public static void Show(this ShowListInfo listInfo) {
			if (listInfo == null)
				return;
			// Each call creates and shows a separate ListViewer, so two calls give two viewers of
			// the same entry.
			ThreadInvoker.Instance.RunByUiThread(() => {
				var viewer = new ListViewer();
				viewer.ListInfo = listInfo;
				viewer.Show();
			});
		}

		/// <summary>
		/// 添加右键菜单。
		/// </summary>
		public static ShowListInfo AddRightMenu(this ShowListInfo listInfo, string header, Action<string, object> func) {
			if (listInfo == null)
				return null;
			// Menus are appended in call order and a repeated header is kept. Returning listInfo
			// lets calls chain, as in list.ShowList("A").AddRightMenu("X", f).Show(), and a null
			// from a failed ShowList passes through.
			listInfo.RightMenus.Add(new RightMenu() { Header = header, Func = func });
			return listInfo;
		}

		/// <summary>
		/// The Create helpers construct and cache without checking for a match; the public methods
		/// look up first.
		/// </summary>
		internal static UdpCommu CreateUdp(string ip, int port, string localIP = null, int localPort = -1) {
			var newCommu = new UdpCommu(ip, port, localIP, localPort);
			UdpCommus.Add(newCommu);
			return newCommu;
		}

		internal static UdpCommu CreateUdp(string localIP = null, int localPort = -1) {
			var newCommu = new UdpCommu(localIP, localPort);
			UdpCommus.Add(newCommu);
			return newCommu;
		}

		/// <summary>
		/// UDP发送。
		/// </summary>
		public static async void UdpSend(string ip, int port, string localIP, int localPort,
            byte[] data, int length, Action sendCallback = null, Action<string> errorCallback = null) {
			// The key is the full remote and local endpoint compared with string equality, so a
			// null localIP and an empty localIP are different keys.
			var exist = UdpCommus.Where(x => x.RemoteIP == ip && x.RemotePort == port && x.LocalIP == localIP && x.LocalPort == localPort).FirstOrDefault();
			if (exist == null)
				exist = CreateUdp(ip, port, localIP, localPort);
			if (exist != null) {
				// The Task<bool> result picks the callback: true calls sendCallback and false
				// reports "Send failed". Reading t.Result rethrows a faulted send, and the catch
				// only traces it, so errorCallback is not called in that case.
				await exist.Udp.Send(data, length).ContinueWith(t => {
					try {
						if (t.Result)
							sendCallback?.Invoke();
						else
							errorCallback?.Invoke("Send failed");
					} catch (Exception ex) {
						PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace, 0);
					}
				});
			}
		}

		/// <summary>
		/// UDP接收。
		/// </summary>
		public static async void UdpRecv(string localIP, int localPort, Action<RecvDataEventArgs> recvDataCallback) {
			// Only the local endpoint is matched here, so a receiver reuses a sending UdpCommu
			// bound to the same local IP and port whatever its remote end.
			var exist = UdpCommus.Where(x => x.LocalIP == localIP && x.LocalPort == localPort).FirstOrDefault();
			if (exist == null)
				exist = CreateUdp(localIP, localPort);
			if (exist != null) {
				// The wrapper traces any exception from recvDataCallback so that it does not
				// propagate to the code raising the event; the callback's Target is passed on to
				// EventAdd.
				EventAdd<RecvDataEventArgs>(exist.Udp, (sender, e) => {
					try {
						recvDataCallback?.Invoke(e);
					} catch (Exception ex) {
						PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace, 0);
					}
				}, recvDataCallback?.Target);
			}
		}

		internal static TcpClientCommu CreateTcpClient(string ip, int port, string bindingIP = null) {
			var newCommu = new TcpClientCommu(ip, port, bindingIP);
			TcpClientCommus.Add(newCommu);
			return newCommu;
		}

		/// <summary>
		/// TCP客户端接收。
		/// </summary>
		public static async void TcpClientRecv(string ip, int port, string bindingIP, Action<ClientConnecttedEventArgs> connecttedCallback,
			Action<ClientDisconnecttedEventArgs> disconnecttedCallback, Action<RecvDataEventArgs> recvDataCallback) {
			// Clients are keyed by remote IP, port and binding IP.
			var exist = TcpClientCommus.Where(x => x.IP == ip && x.Port == port && x.BindingIP == bindingIP).FirstOrDefault();
			if (exist == null)
				exist = CreateTcpClient(ip, port, bindingIP);
			if (exist != null) {
				// The three events are subscribed the same way, each callback in its own try/catch
				// and paired with its own Target.
				EventAdd<ClientConnecttedEventArgs>(exist.Client, (sender, e) => {
					try {
						connecttedCallback?.Invoke(e);
					} catch (Exception ex) {
						PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace, 0);
					}
				}, connecttedCallback?.Target);
				EventAdd<ClientDisconnecttedEventArgs>(exist.Client, (sender, e) => {
					try {
						disconnecttedCallback?.Invoke(e);
					} catch (Exception ex) {
						PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace, 0);
					}
				}, disconnecttedCallback?.Target);
				EventAdd<RecvDataEventArgs>(exist.Client, (sender, e) => {
					try {
						recvDataCallback?.Invoke(e);
					} catch (Exception ex) {
						PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace, 0);
					}
				}, recvDataCallback?.Target);
			}
        }

		internal static TcpServerCommu CreateTcpServer(string ip, int port) {
			var newCommu = new TcpServerCommu(ip, port);
			TcpServerCommus.Add(newCommu);
			return newCommu;
		}

		/// <summary>
		/// TCP服务端接收。
		/// </summary>
		public static async void TcpServerRecv(string ip, int port, Action<ClientConnecttedEventArgs> connecttedCallback,
			Action<ClientDisconnecttedEventArgs> disconnecttedCallback, Action<RecvDataEventArgs> recvDataCallback) {
			// Servers are keyed by listen IP and port, so repeated TcpServerRecv calls on one
			// endpoint share a single TcpServerCommu.
			var exist = TcpServerCommus.Where(x => x.IP == ip && x.Port == port).FirstOrDefault();
			if (exist == null)
				exist = CreateTcpServer(ip, port);
			if (exist != null) {
				EventAdd<ClientConnecttedEventArgs>(exist.Server, (sender, e) => {
					try {
						connecttedCallback?.Invoke(e);
					} catch (Exception ex) {
						PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace, 0);
					}
				}, connecttedCallback?.Target);
				EventAdd<ClientDisconnecttedEventArgs>(exist.Server, (sender, e) => {
					try {
						disconnecttedCallback?.Invoke(e);
					} catch (Exception ex) {
						PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace, 0);
					}
				}, disconnecttedCallback?.Target);
				EventAdd<RecvDataEventArgs>(exist.Server, (sender, e) => {
					try {
						recvDataCallback?.Invoke(e);
					} catch (Exception ex) {
						PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace, 0);
					}
				}, recvDataCallback?.Target);
			}
		}

    }
}
