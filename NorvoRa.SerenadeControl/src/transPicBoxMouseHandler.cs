using System;
using System.Drawing;

namespace NorvoRa.SerenadeControl
{
	// delegate for custom mouse triggered events being subscribed
	/// <summary>
	/// Delegate for custom event system for when mouse events are triggered being subscribed to by client
	/// </summary>
	public delegate void transPicBoxMouseHandler(Point deltaMove);
}
