/*
 * A draggable bend point of a polyline wire, optionally attached to an endpoint, that tracks the
 * segments touching it in its Lines list. Move snaps the point, shifts the rest of the wire when
 * both joined nodes are selected, and then refreshes those segments so their From and To follow
 * the new Position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BradeZo.Dispatch.LowCode {
	/// <summary>
	/// Class ConnectionPolylineHandler
	/// </summary>

	public class ConnectionPolylineHandler : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged([CallerMemberName] string propertyName = "") {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Filled by ConnectionPolylineLine's constructor and emptied by the parent's LinesClear.
		/// </summary>
		public List<ConnectionPolylineLine> Lines { get; set; } = new List<ConnectionPolylineLine>();
		private Point position = new Point();

		/// <summary>
		/// double.MinValue marks a handler that has not moved yet, so the first Move produces no
		/// shift.
		/// </summary>
		private Point prevPoint = new Point(double.MinValue, double.MinValue);

		public ConnectionPolylineHandler(ConnectionPolyline parent) {
			Parent = parent;
		}

		/// <summary>
		/// Copies only Position and Endpoint; Lines and the previous move point start empty.
		/// </summary>
		public ConnectionPolylineHandler Clone(ConnectionPolyline parent) {
			ConnectionPolylineHandler chandler = new ConnectionPolylineHandler(parent);
			chandler.Position = Position;
			chandler.Endpoint = Endpoint;
			return chandler;
		}

		public ConnectionPolyline Parent { get; set; }
		public Endpoint Endpoint { get; set; }

		public Point Position {
			get { return position; }
			set {
				position = value;
				OnPropertyChanged("Position");
			}
		}

		/// <summary>
		/// Move handler
		/// </summary>
		public void Move(Point point, bool dontNearly = false) {
			//Magnet to handlers near
			if (Endpoint == null && !dontNearly) {
				// An unattached handler snaps each axis separately to a neighbor within 5 units.
				// With a neighbor at (100,50), a move to (103,80) ends at (100,80). Parent must be
				// set and must contain this handler.
				List<ConnectionPolylineHandler> near = Parent.GetNearlyHandler(this);

				var closestX = near.Where(t => Math.Abs(t.Position.X - point.X) < 5).FirstOrDefault();
				var closestY = near.Where(t => Math.Abs(t.Position.Y - point.Y) < 5).FirstOrDefault();

				point.X = closestX != null ? closestX.Position.X : point.X;
				point.Y = closestY != null ? closestY.Position.Y : point.Y;

			}

			Position = point;

			//Move also the other handlers
			if (Parent.Input != null && Parent.Output != null &&
				Parent.Input.Parent != null && Parent.Output.Parent != null &&
				Parent.Input.Parent.IsSelectted && Parent.Output.Parent.IsSelectted) {

				// When both joined nodes are selected, moving an input-attached handler shifts
				// every handler not attached to an input endpoint by the same delta, with snapping
				// off. Those moves do not repeat the shift, because those handlers are not
				// input-attached.
				if (Endpoint != null && Endpoint is InputEndpoint && prevPoint.X != double.MinValue) {
					Vector diff = Position - prevPoint;
					var oHandlers = Parent.Handlers.Where(x => !(x.Endpoint is InputEndpoint)).ToList();

					foreach (var h in oHandlers) {
						h.Move(h.Position + diff, true);
					}
				}
			}
			prevPoint = Position;




			//Refresh lines
			List<ConnectionPolylineLine> lines = Lines.ToList();

			// Brings each segment touching this handler up to date with the new Position.
			foreach (ConnectionPolylineLine line in Lines) {
				line.Refresh();
			}
		}
	}
}
