/*
 * Event arguments pairing an integer index with a boolean value, both settable after construction.
 */
using System;

namespace BradeZo.Items;

public class NewSignalEventArgs : EventArgs
{
	public int Idx { get; set; }
	public bool Value { get; set; }

	public NewSignalEventArgs(int idx, bool value)
	{
		this.Idx = idx;
		this.Value = value;
	}
}
