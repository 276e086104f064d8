/*
 * One straight segment between two consecutive handlers of a polyline. The constructor adds the
 * segment to both handlers' Lines lists and copies their positions. From and To then change only
 * when Refresh runs, which Move triggers, and each change raises PropertyChanged for bindings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BradeZo.Dispatch.LowCode {
	/// <summary>
	/// Class ConnectionPolylineLine
	/// </summary>

	public class ConnectionPolylineLine : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged([CallerMemberName] string propertyName = "") {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private ConnectionPolylineHandler fromHandler = null;
		private ConnectionPolylineHandler toHandler = null;

		private Point from = new Point();
		private Point to = new Point();

		/// <summary>
		/// Both handlers must be non-null.
		/// </summary>
		public ConnectionPolylineLine(ConnectionPolylineHandler fromHandler, ConnectionPolylineHandler toHandler) {
			FromHandler = fromHandler;
			FromHandler.Lines.Add(this);

			ToHandler = toHandler;
			ToHandler.Lines.Add(this);


			Refresh();
		}

		public ConnectionPolylineHandler FromHandler {
			get { return fromHandler; }
			set {
				fromHandler = value;
			}
		}

		public ConnectionPolylineHandler ToHandler {
			get { return toHandler; }
			set {
				toHandler = value;
			}
		}


		/// <summary>
		/// Copies the handlers' current positions; call it when a handler's Position is set outside
		/// Move.
		/// </summary>
		public void Refresh() {
			From = FromHandler.Position;
			To = ToHandler.Position;
		}

		public Point From {
			get { return from; }
			set {
				from = value;
				OnPropertyChanged("From");
			}
		}

		public Point To {
			get { return to; }
			set {
				to = value;
				OnPropertyChanged("To");
			}
		}



	}
}
