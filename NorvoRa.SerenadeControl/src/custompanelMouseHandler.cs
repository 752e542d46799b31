using System;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system for notifying users of custom form panel being moved
	/// </summary>
	public delegate void custompanelMouseHandler(System.Drawing.Point deltaMove);
}
