/*
 * Represents a wire as a chain of straight segments through an ordered list of handlers, joining
 * each consecutive pair with a ConnectionPolylineLine. Creating, inserting or removing a handler,
 * and constructing the wire, each clear every line together with the handlers' back-references and
 * then build one line per consecutive pair, so n handlers give n - 1 lines. Hit testing and
 * inserting a point both intersect a short diagonal segment through the mouse position with each
 * line. Handlers and Lines each have their own lock object. Convert turns the polyline back into a
 * plain Connection inside the same network.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace BradeZo.Dispatch.LowCode {
	/// <summary>
	/// Class ConnectionPolyline
	/// </summary>
	public class ConnectionPolyline : Connection {
		public override ConnectionTypeEnum Type { get; set; } = ConnectionTypeEnum.Polyline;


		/// <summary>
		/// Segments between consecutive handlers, guarded by lockLines; lockHandlers guards
		/// Handlers.
		/// </summary>
		private ObservableCollection<ConnectionPolylineLine> lines = new ObservableCollection<ConnectionPolylineLine>();
		readonly object lockLines = new object();
		readonly object lockHandlers = new object();

		public ConnectionPolyline(InputEndpoint input, OutputEndpoint output, bool notAdd = false) : base(input, output, notAdd) {
		}

		/// <summary>
		/// Copies the given handlers as clones owned by this wire, snaps the two ends to their
		/// endpoints' positions on screen, then builds the lines.
		/// </summary>
		public ConnectionPolyline(InputEndpoint input, OutputEndpoint output, ObservableCollection<ConnectionPolylineHandler> HandlersEx, bool notAdd = false) : base(input, output, notAdd) {
			lock (lockHandlers) {



				// With three or more handlers, a second-to-last handler that has no endpoint and
				// lies less than 5 units from the last is removed from the caller's collection.
				// For example, a last handler at (200,100) and a previous one at (203,104) are
				// exactly 5 apart, which is not less than 5, so both stay.
				if (HandlersEx.Count >= 3) {
					ConnectionPolylineHandler h0 = HandlersEx[HandlersEx.Count - 1];
					ConnectionPolylineHandler h1 = HandlersEx[HandlersEx.Count - 2];
					if (PointsDistance(h0.Position, h1.Position) < 5 && h1.Endpoint == null) {
						HandlersEx.RemoveAt(HandlersEx.Count - 2);
					}
				}


				foreach (ConnectionPolylineHandler handler in HandlersEx) {
					ConnectionPolylineHandler _handler = handler.Clone(this);
					Handlers.Add(_handler);
				}




				// The first and last handlers move to the view position of their attached
				// endpoint, if any. Any exception is swallowed, so construction still completes
				// and the lines use the stored positions.
				try {
					if (Handlers.Count >= 2) {
						if (Handlers[0].Endpoint != null && Handlers[0].Endpoint.View != null) {
							FirstHandlerMove(Handlers[0].Endpoint.View.Position);
						}

						if (Handlers[Handlers.Count - 1].Endpoint != null && Handlers[Handlers.Count - 1].Endpoint.View != null) {
							LastHandlerMove(Handlers[Handlers.Count - 1].Endpoint.View.Position);
						}
					}
				} catch { }




				LinesClear();
				for (int i = 0; i < Handlers.Count - 1; i++) {
					ConnectionPolylineHandler h1 = this.Handlers[i];
					ConnectionPolylineHandler h2 = this.Handlers[i + 1];

					ConnectionPolylineLine _line = new ConnectionPolylineLine(h1, h2);
					LinesAdd(_line);
				}

			}
		}

		/// <summary>
		/// Rebuilds the lines from the current handler order without taking lockHandlers.
		/// </summary>
		public void Refresh() {
			LinesClear();
			for (int i = 0; i < Handlers.Count - 1; i++) {
				ConnectionPolylineHandler h1 = this.Handlers[i];
				ConnectionPolylineHandler h2 = this.Handlers[i + 1];

				ConnectionPolylineLine _line = new ConnectionPolylineLine(h1, h2);
				LinesAdd(_line);
			}
		}

		/// <summary>
		/// The new Connection registers with the endpoints in its constructor, and is registered
		/// again below after the polyline leaves the network. Clone takes a ConnectionPolyline, so
		/// the copied handlers keep the polyline as their Parent. The polyline's Parent must be
		/// non-null.
		/// </summary>
		public Connection Convert(ConnectionPolyline polyline) {
			Connection connection = new Connection(polyline.Input, polyline.Output);
			foreach (ConnectionPolylineHandler handler in polyline.Handlers) {
				ConnectionPolylineHandler _handler = handler.Clone(polyline);
				connection.Handlers.Add(_handler);
			}
			connection.Parent = polyline.Parent;
			polyline.Parent.RemoveConnection(polyline);
			if (polyline.Input != null)
				polyline.Input.ConnectionsAdd(connection);
			if (polyline.Output != null)
				polyline.Output.ConnectionsAdd(connection);
			connection.Parent.AddConnection(connection);
			return connection;
		}





		/// <summary>
		/// Returns the handlers directly before and after the given one. The list holds two for an
		/// inner handler, one for an end handler, and none when the handler is alone; the method
		/// returns null when the handler is not in this wire. Move uses the result to align a
		/// dragged point.
		/// </summary>
		public List<ConnectionPolylineHandler> GetNearlyHandler(ConnectionPolylineHandler handler) {
			lock (lockHandlers) {
				List<ConnectionPolylineHandler> handlers = new List<ConnectionPolylineHandler>();
				int index = Handlers.IndexOf(handler);
				if (index == -1)
					return null;
				if (index - 1 >= 0)
					handlers.Add(Handlers[index - 1]);
				if (index + 1 < Handlers.Count)
					handlers.Add(Handlers[index + 1]);
				return handlers;
			}
		}

		public ConnectionPolylineHandler FirstHandler() {
			if (Handlers.Count == 0)
				return null;

			ConnectionPolylineHandler handler = Handlers[0];
			return handler;
		}
		public ConnectionPolylineHandler LastHandler() {
			if (Handlers.Count == 0)
				return null;

			ConnectionPolylineHandler handler = Handlers[Handlers.Count - 1];

			return handler;
		}

		/// <summary>
		/// Moves the handler through Move, so snapping, group dragging and line refresh all apply;
		/// with no handlers the call does nothing.
		/// </summary>
		public void FirstHandlerMove(Point mousePoint) {
			if (Handlers.Count == 0)
				return;

			ConnectionPolylineHandler handler = Handlers[0];
			handler.Move(mousePoint);
		}
		public void LastHandlerMove(Point mousePoint) {
			if (Handlers.Count == 0)
				return;

			ConnectionPolylineHandler handler = Handlers[Handlers.Count - 1];
			handler.Move(mousePoint);
		}

		/// <summary>
		/// Create new handler, if index handler is null then it will be added to the end
		/// </summary>
		public void HandlersCreate(Endpoint ep = null, ConnectionPolylineHandler indexHandler = null, Point p = new Point()) {
			// When an endpoint is given, the position comes from the endpoint's view, which must
			// be non-null; otherwise it comes from p. The new handler goes in front of
			// indexHandler, between that handler and the one before it. It is appended when
			// indexHandler is null or not in this wire.
			ConnectionPolylineHandler handler = new ConnectionPolylineHandler(this);
			handler.Endpoint = ep;
			handler.Position = ep != null ? ep.View.Position : p;

			if (indexHandler == null)
				Handlers.Add(handler);
			else {
				int index = Handlers.IndexOf(indexHandler);
				if (index != -1)
					Handlers.Insert(index, handler);
				else
					Handlers.Add(handler);
			}



			// Clearing first removes each handler's stale segments from its Lines. With fewer than
			// two handlers, no line is built.
			LinesClear();
			if (Handlers.Count <= 1)
				return;
			lock (lockHandlers) {
				for (int i = 0; i < Handlers.Count - 1; i++) {
					ConnectionPolylineHandler h1 = this.Handlers[i];
					ConnectionPolylineHandler h2 = this.Handlers[i + 1];

					ConnectionPolylineLine _line = new ConnectionPolylineLine(h1, h2);
					LinesAdd(_line);
				}
			}



		}

		/// <summary>
		/// Euclidean distance; for example, (0,0) to (3,4) is 5.
		/// </summary>
		public static double PointsDistance(Point p1, Point p2) {
			double xdiff = p1.X - p2.X;
			double ydiff = p1.Y - p2.Y;
			return Math.Sqrt(xdiff * xdiff + ydiff * ydiff);
		}

		/// <summary>
		/// Remove handler
		/// </summary>
		public void RemoveHandler(ConnectionPolylineHandler handler) {
			// Removing a handler that is not in the wire changes nothing, but the lines are still
			// rebuilt.
			HandlersRemove(handler);
			LinesClear();



			if (Handlers.Count <= 1)
				return;
			lock (lockHandlers) {
				for (int i = 0; i < Handlers.Count - 1; i++) {
					ConnectionPolylineHandler h1 = this.Handlers[i];
					ConnectionPolylineHandler h2 = this.Handlers[i + 1];

					ConnectionPolylineLine _line = new ConnectionPolylineLine(h1, h2);
					LinesAdd(_line);
				}
			}
		}

		/// <summary>
		/// Add new handler to the end
		/// </summary>
		public void AppendHandler(Point mousePoint) {
			// The new handler has no endpoint and is added at the end, at the mouse point.
			HandlersCreate(null, null, mousePoint);
		}

		/// <summary>
		/// Add new handler to the Selected line location
		/// </summary>
		public void AddHandler(Point mousePoint) {

			// Each line is crossed with a diagonal from (x-6, y-6) to (x+6, y+6). The first
			// intersection that is at least 10 units from every handler selects the line, and the
			// new handler is inserted before that line's ToHandler. For example, the line
			// (0,50)-(100,50) and a click at (40,52) cross at (38,50). When no line is near, or
			// every crossing is too close to a handler, nothing is added.
			lock (lockLines) {
				bool found = false;
				Tuple<ConnectionPolylineLine, Point> data = null;
				foreach (ConnectionPolylineLine line in Lines) {
					Point p1 = new Point(mousePoint.X - 6, mousePoint.Y - 6);
					Point p2 = new Point(mousePoint.X + 6, mousePoint.Y + 6);
					LineGeometry mousepointLineGeometry = new LineGeometry(p1, p2);

					LineGeometry lineGeometry = new LineGeometry(line.From, line.To);

					var intersections = Assist.GetIntersectionPoints(lineGeometry, mousepointLineGeometry).ToList();
					if (intersections.Count > 0) {
						foreach (var intersection in intersections) {
							int c = Handlers.Where(x => PointsDistance(x.Position, intersection) < 10).Count();
							if (c == 0) {
								data = new Tuple<ConnectionPolylineLine, Point>(line, intersection);
								found = true;
								break;
							}
						}
						if (found) {
							break;
						}
					}
				}
				if (data != null) {
					ConnectionPolylineLine line = data.Item1;
					Point intersection = data.Item2;
					HandlersCreate(null, line.ToHandler, intersection);


				}
			}
		}

		/// <summary>
		/// Check if mouse is over line
		/// </summary>
		public bool HitTest(Point mousePoint) {
			// Same test as AddHandler, but with a wider diagonal (±8) and no distance rule. It
			// returns true at the first line crossed and false when there are no lines.
			lock (lockLines) {
				foreach (ConnectionPolylineLine line in Lines) {
					Point p1 = new Point(mousePoint.X - 8, mousePoint.Y - 8);
					Point p2 = new Point(mousePoint.X + 8, mousePoint.Y + 8);
					LineGeometry mousepointLineGeometry = new LineGeometry(p1, p2);

					LineGeometry lineGeometry = new LineGeometry(line.From, line.To);

					var intersections = Assist.GetIntersectionPoints(lineGeometry, mousepointLineGeometry).ToList();
					if (intersections.Count > 0) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Tests the given segment against each line, instead of a diagonal built around a point.
		/// </summary>
		public bool HitTest(Point p1, Point p2) {
			lock (lockLines) {

				foreach (ConnectionPolylineLine line in Lines) {
					LineGeometry mousepointLineGeometry = new LineGeometry(p1, p2);

					LineGeometry lineGeometry = new LineGeometry(line.From, line.To);

					var intersections = Assist.GetIntersectionPoints(lineGeometry, mousepointLineGeometry).ToList();
					if (intersections.Count > 0) {
						return true;
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Lines of polyline
		/// </summary>
		public ObservableCollection<ConnectionPolylineLine> Lines {
			get { return lines; }
			// Replacing the collection raises Lines so bindings switch to the new instance.
			set {
				lines = value;
				OnPropertyChanged("Lines");
			}
		}

		/// <summary>
		/// A given line instance is added at most once.
		/// </summary>
		public void LinesAdd(ConnectionPolylineLine line) {
			lock (lockLines) {
				if (!Lines.Contains(line))
					Lines.Add(line);
			}
		}
		public void LinesRemove(ConnectionPolylineLine line) {
			lock (lockLines) {
				if (Lines.Contains(line))
					Lines.Remove(line);
			}
		}
		/// <summary>
		/// Empties each handler's Lines as well as this wire's Lines, so rebuilt segments do not
		/// pile up on the handlers. The two locks are taken one after the other.
		/// </summary>
		public void LinesClear() {
			lock (lockHandlers) {
				foreach (ConnectionPolylineHandler handler in Handlers) {
					handler.Lines.Clear();
				}
			}
			lock (lockLines) {
				Lines.Clear();
			}
		}



		/// <summary>
		/// A given handler instance is added at most once.
		/// </summary>
		public void HandlersAdd(ConnectionPolylineHandler handler) {
			lock (lockHandlers) {
				if (!Handlers.Contains(handler))
					Handlers.Add(handler);
			}
		}
		public void HandlersRemove(ConnectionPolylineHandler handler) {
			lock (lockHandlers) {
				if (Handlers.Contains(handler))
					Handlers.Remove(handler);
			}
		}
		public void HandlersClear() {
			lock (lockHandlers) {
				Handlers.Clear();
			}
		}




		/// <summary>
		/// Adds nothing to the base JSON. Type already reads Polyline, which makes Deserialize
		/// rebuild a polyline.
		/// </summary>
		public override JObject Serialize() {
			JObject jPolythinesConnection = base.Serialize();



			return jPolythinesConnection;
		}

		/// <summary>
		/// Hides the base static method and forwards to it, so the stored Type decides between a
		/// Connection and a ConnectionPolyline, or null.
		/// </summary>
		public new static Connection Deserialize(JToken connection) {
			return Connection.Deserialize(connection);
		}
	}
}
