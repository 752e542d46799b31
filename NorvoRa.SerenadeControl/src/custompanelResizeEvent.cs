using System;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system for notifying users of resizing of custom form panel
	/// </summary>
	public delegate void custompanelResizeEvent(System.Drawing.Point delta,
			bool m_nearTopEdge, bool m_nearBottomEdge, 
			bool m_nearLeftEdge, bool m_nearRightEdge);

}
