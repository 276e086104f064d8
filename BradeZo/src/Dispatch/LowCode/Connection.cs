/*
 * Models a wire between an input endpoint and an output endpoint of nodes in a Network, and
 * converts it to and from JSON. A new Connection adds itself to both endpoints' connection lists
 * unless notAdd is set, and leaves Parent for the caller to assign. Serialize writes the network
 * ID, the wire type, the endpoint identifiers and each handler's endpoint ID and position. The
 * static Deserialize resolves these against the live network and returns a plain Connection for
 * Bezier or a ConnectionPolyline for Polyline. Convert replaces an existing wire with a polyline
 * copy inside the same network.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace BradeZo.Dispatch.LowCode {
	/// <summary>
	/// Class Connection
	/// </summary>
	public class Connection : Assist.NotifyChangedObject, IConnection, INotifyPropertyChanged {
		public void OnPropertyChanged([CallerMemberName] string propertyName = "") {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Builds the polyline with notAdd set, so its constructor does not register it with the
		/// endpoints. Registration happens here, after the old wire has been taken out of the
		/// network, and then the polyline joins the same Parent. Parent is dereferenced without a
		/// check, so it must be set. The polyline constructor clones the handlers and may drop a
		/// second-to-last handler that lies within 5 units of the last.
		/// </summary>
		public ConnectionPolyline Convert(Connection connection) {
			ConnectionPolyline polyline = new ConnectionPolyline(connection.Input, connection.Output, connection.Handlers, true);
			polyline.Parent = connection.Parent;
			connection.Parent.RemoveConnection(connection);
			if (connection.Input != null)
				connection.Input.ConnectionsAdd(polyline);
			if (connection.Output != null)
				connection.Output.ConnectionsAdd(polyline);
			polyline.Parent.AddConnection(polyline);
			return polyline;
		}



		/// <summary>
		/// Bend points of the wire. A plain Connection only stores them, so they survive
		/// serialization and a later Convert; ConnectionPolyline builds its segments from them.
		/// </summary>
		private ObservableCollection<ConnectionPolylineHandler> handlers = new ObservableCollection<ConnectionPolylineHandler>();


		public Network Parent { get; set; }
		public IConnectionView ConnectionView { get; set; }
		public InputEndpoint Input { get; set; } = null;
		public OutputEndpoint Output { get; set; } = null;


		/// <summary>
		/// Both IDs are -1 when the endpoint or its owning node is missing, the same value
		/// Deserialize uses for a missing key.
		/// </summary>
		public long InputNodeID => Input != null && Input.Parent != null ? Input.Parent.ID : -1;
		public long OutputNodeID => Output != null && Output.Parent != null ? Output.Parent.ID : -1;

		public string InputName => Input == null ? "" : Input.Name;
		public string OutputName => Output == null ? "" : Output.Name;

		public long InputID => Input == null ? -1 : Input.ID;
		public long OutputID => Output == null ? -1 : Output.ID;



		/// <summary>
		/// The setter replaces the whole collection and raises Handlers so bindings pick up the new
		/// instance; edits inside the collection are reported by ObservableCollection itself.
		/// </summary>
		public ObservableCollection<ConnectionPolylineHandler> Handlers {
			get { return handlers; }
			set {
				handlers = value;
				OnPropertyChanged("Handlers");
			}
		}


		/// <summary>
		/// Virtual so ConnectionPolyline can default to Polyline. Serialize writes this value, and
		/// Deserialize uses it to choose which class to build.
		/// </summary>
		public virtual ConnectionTypeEnum Type { get; set; } = ConnectionTypeEnum.Bezier;

		public enum ConnectionTypeEnum { Bezier, Polyline }


		/// <summary>
		/// With notAdd set to true, the wire is not added to the endpoints' connection lists;
		/// Convert relies on this to add the replacement itself after removing the old wire.
		/// </summary>
		public Connection(InputEndpoint input, OutputEndpoint output, bool notAdd = false) {
			Input = input; Output = output;
			if (!notAdd) {
				if (input != null)
					input.ConnectionsAdd(this);
				if (output != null)
					output.ConnectionsAdd(this);
			}
		}

		/// <summary>
		/// Parent must be set because ParentID is read from it. The input and output blocks are
		/// written only when that endpoint exists. Each handler's position is written as "x,y" in
		/// invariant culture, so the point (12.5, 40) becomes "12.5,40" whatever the machine's
		/// decimal separator.
		/// </summary>
		public virtual JObject Serialize() {
			JObject jconnection = new JObject();
			jconnection.Add(new JProperty("ParentID", Parent.NetID));
			jconnection.Add(new JProperty("Type", Type));

			if (Input != null) {
				jconnection.Add(new JProperty("InputNodeId", InputNodeID));
				jconnection.Add(new JProperty("InputNodeName", InputName));
				jconnection.Add(new JProperty("InputID", InputID));
			}

			if (Output != null) {
				jconnection.Add(new JProperty("OutputNodeId", OutputNodeID));
				jconnection.Add(new JProperty("OutputNodeName", OutputName));
				jconnection.Add(new JProperty("OutputID", OutputID));
			}



			JArray jhandlers = new JArray();
			List<ConnectionPolylineHandler> hs = Handlers.ToList();


			foreach (ConnectionPolylineHandler h in hs) {
				JObject jhandler = new JObject();
				// An unattached handler is stored with endpoint -1.
				jhandler.Add(new JProperty("Endpoint", h.Endpoint == null ? -1 : h.Endpoint.ID));
				jhandler.Add(new JProperty("Position", string.Format(CultureInfo.InvariantCulture, "{0},{1}", h.Position.X, h.Position.Y)));
				jhandlers.Add(jhandler);
			}

			jconnection.Add(new JProperty("Handlers", jhandlers));



			return jconnection;
		}

		/// <summary>
		/// Rebuilds a wire from JSON. It returns null when the network is not found or either
		/// endpoint cannot be resolved. ParentID must be present; InputNodeId, InputNodeName,
		/// OutputNodeId, OutputNodeName, Type, InputID, OutputID and Handlers are optional.
		/// </summary>
		public static Connection Deserialize(JToken connection) {

			// ParentID is read without a null check, so a token that lacks it throws. The node
			// keys fall back to -1 and the names to an empty string.
			long networkID = connection["ParentID"].ToObject<long>();
			long inputNodeID = connection["InputNodeId"]?.ToObject<long>() ?? -1;
			string inputNodeName = connection["InputNodeName"]?.ToString() ?? "";
			long outputNodeID = connection["OutputNodeId"]?.ToObject<long>() ?? -1;
			string outputNodeName = connection["OutputNodeName"]?.ToString() ?? "";
			JArray handlers = null;
			Connection.ConnectionTypeEnum type = Connection.ConnectionTypeEnum.Bezier;
			if (connection["Type"] != null) {
				type = connection["Type"].ToObject<Connection.ConnectionTypeEnum>();
			}

			JObject jConnection = connection as JObject;

			// ContainsKey requires the token to be a JObject.
			long inputID = jConnection.ContainsKey("InputID") ? connection["InputID"].ToObject<long>() : -1;
			long outputID = jConnection.ContainsKey("OutputID") ? connection["OutputID"].ToObject<long>() : -1;

			Network network = Global.GetNetworkFromID(networkID);
			if (network != null) {

				LowCodeNode inputNode = network.GetNodeFromID(inputNodeID);
				LowCodeNode outputNode = network.GetNodeFromID(outputNodeID);

				InputEndpoint input = null;
				OutputEndpoint output = null;
				// Nodes flagged NotDetectID match endpoints by name only, and other nodes match by
				// name and ID. Either way, a failed match falls back to a name-only lookup, so an
				// endpoint whose ID changed but whose name stayed the same is still found.
				if (inputNode != null && inputNode.NotDetectID)
					input = inputNode?.GetInputFromName(inputNodeName);
				else
					input = inputNode?.GetInputFromNameAndID(inputNodeName, inputID);
				if (outputNode != null && outputNode.NotDetectID)
					output = outputNode?.GetOutputFromName(outputNodeName);
				else
					output = outputNode?.GetOutputFromNameAndID(outputNodeName, outputID);

				if (input == null)
					input = inputNode?.GetInputFromName(inputNodeName);
				if (output == null)
					output = outputNode?.GetOutputFromName(outputNodeName);
				if (input != null && output != null) {

					Connection _Connection = null;

					ObservableCollection<ConnectionPolylineHandler> handlersEx = new ObservableCollection<ConnectionPolylineHandler>();
					//Handlers
					if (connection["Handlers"] != null) {
						handlers = connection["Handlers"] as JArray;
						foreach (JToken jHandler in handlers) {
							JObject jHandlerO = jHandler as JObject;
							// A stored endpoint ID is checked against the resolved input first and
							// then the output; -1 or any other ID leaves the handler unattached.
							// These handlers have no parent; the Polyline branch clones them onto
							// the new wire.
							long endpointID = jHandlerO["Endpoint"].ToObject<long>();
							Point position = jHandlerO["Position"].ToObject<Point>();
							handlersEx.Add(new ConnectionPolylineHandler(null) {
								Position = position,
								Endpoint = endpointID != -1 ? (input.ID == endpointID ? input : (output.ID == endpointID ? (Endpoint)output : null)) : null,
							});
						}
					}

					// A Bezier wire registers itself with both endpoints in its constructor and
					// keeps the raw handler list. Neither branch sets Parent, and a Type value
					// other than these two leaves the result null.
					if (type == ConnectionTypeEnum.Bezier) {
						_Connection = new Connection(input, output);
						((Connection)_Connection).Handlers = handlersEx;
					} else if (type == ConnectionTypeEnum.Polyline) {
						ConnectionPolyline polyline = new ConnectionPolyline(input, output, handlersEx);
						_Connection = polyline;
					}

					return _Connection;

				} else {

					// When both nodes exist but an endpoint cannot be matched, the raw token is
					// kept once in each node's LegacyJsonConnections and null is returned.
					if (inputNode != null && outputNode != null) {
						if (outputNode.LegacyJsonConnections.IndexOf(connection) == -1)
							outputNode.LegacyJsonConnections.Add(connection);
						if (inputNode.LegacyJsonConnections.IndexOf(connection) == -1)
							inputNode.LegacyJsonConnections.Add(connection);
					}

				}
			}

			return null;

		}
	}
}
