/*
 * Holds an ordered list of panel-based context menu entries and keeps them all the same width.
 * Each Add wires active entries to the collection's relay handler, which re-raises a clicked
 * entry's index through the collection's own OnMenuItemClick, so one subscriber there hears every
 * active entry. Adding also re-measures every entry's text and applies the widest result to all
 * entries, so Width and Height give the whole menu's pixel size.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace NorvoRa.SerenadeControl
{
	public class ContextMenuItems : System.Collections.CollectionBase
	{
		public delegate void OnMenuItemClickHandler(int menuItemIndex);
		public OnMenuItemClickHandler OnMenuItemClick;

		#region Add MenuItem

		/// <summary>
		/// The new entry's index is the list count before it is inserted, so indexes run 0, 1, 2 in
		/// the order entries are added.
		/// </summary>
		public ctxMenuItem Add(string menuText, bool active)
		{
			ctxMenuItem item = new ctxMenuItem(menuText, List.Count, active);
			if(active)
				item.OnMenuItemClick += new OnMenuItemClickHandler(ctxMenuItem_OnMenuItemClick);
			List.Add(item);
			this.SetWidths();
			return item;

		}

		/// <summary>
		/// A prebuilt entry keeps the index its own constructor was given, which need not match its
		/// position in this list.
		/// </summary>
		public ctxMenuItem Add(ctxMenuItem menuItem, bool active)
		{
			if(active)
				menuItem.OnMenuItemClick += new OnMenuItemClickHandler(ctxMenuItem_OnMenuItemClick);
			List.Add(menuItem);
			this.SetWidths();
			return menuItem;

		}

		public ctxMenuItem this[int index]
		{
			get
			{
				return (ctxMenuItem)List[index];
			}
		}

		#endregion

		#region MenuClicked

		public void ctxMenuItem_OnMenuItemClick(int menuItemIndex)
		{
			if(OnMenuItemClick != null)
			{
				OnMenuItemClick(menuItemIndex);
			}
		}

		#endregion

		#region Height

		/// <summary>
		/// Every entry is taken to be as tall as the first. For example, three 14-pixel entries
		/// give 3 × (14 + 1) + 2 = 47 pixels.
		/// </summary>
		public int Height
		{
			get
			{
				if(List.Count == 0)
					return 0;
				else
					return List.Count * (((ctxMenuItem)List[0]).Height + 1) + 2;
			}
		}

		#endregion

		#region Width

		public int Width
		{
			get
			{
				int width = 0;
				if(List.Count == 0)
					return width;
				Graphics gfx;
				// Measuring text needs a window-backed Graphics, so one is borrowed from the first
				// entry's label. The result is the widest text, cut to whole pixels, plus 2.
				gfx = Graphics.FromHwnd(((ctxMenuItem)List[0]).lblMenuItem.Handle);
				SizeF size;
				foreach(ctxMenuItem item in List)
				{
					size = gfx.MeasureString(item.lblMenuItem.Text, item.lblMenuItem.Font);
					if((int)size.Width > width)
						width = (int)size.Width;
				}
				gfx.Dispose();
				return width + 2;
			}
		}

		#endregion

		#region SetWidths

		/// <summary>
		/// Called after every Add, so entries added earlier widen when a longer text arrives.
		/// </summary>
		public void SetWidths()
		{
			int width = this.Width;
			foreach(ctxMenuItem ctxMI in List)
			{
				ctxMI.Width = width;
			}
		}

		#endregion

		#region ctxMenuItem

		public class ctxMenuItem : System.Windows.Forms.Panel
		{
			public OnMenuItemClickHandler OnMenuItemClick;

			#region Fields

			int m_Index;
			Label m_MenuItem;
			bool m_Active;

			#endregion

			#region lblMenuItem

			public Label lblMenuItem
			{
				get
				{
					return m_MenuItem;
				}
			}

			#endregion

			#region Constructor

			public ctxMenuItem(string menuText, int index, bool active)
			{
				m_MenuItem = new System.Windows.Forms.Label();
				m_MenuItem.Font = new Font("Arial", (float)7.0);
				m_MenuItem.Text = menuText;
				m_MenuItem.BackColor = Color.White;
				m_MenuItem.TextAlign = ContentAlignment.MiddleCenter;
				m_MenuItem.MouseEnter+=new System.EventHandler(m_MenuItem_MouseEnter);
				m_MenuItem.MouseLeave+=new System.EventHandler(lblMenuItem_MouseLeave);
				m_Index = index;
				m_Active = active;
				m_MenuItem.Dock = DockStyle.Fill;
				m_MenuItem.Click += new System.EventHandler(m_MenuItem_Click);

				// With 1-pixel padding and the label docked to fill, the panel shows as a 1-pixel
				// frame around the label.
				this.DockPadding.All = 1;
				this.Height = 14;

				this.Controls.Add(m_MenuItem);
			}

			#endregion

			#region MenuClick

			private void m_MenuItem_Click (object sender, System.EventArgs e)
			{
				// Clicks need both a subscriber and the active flag. The index sent is the one
				// fixed when the entry was built.
				if(OnMenuItemClick != null && m_Active)
				{
					OnMenuItemClick(m_Index);
				}
			}

			#endregion

			#region MouseEnter

			private void m_MenuItem_MouseEnter(object sender, System.EventArgs e)
			{
				if(m_Active == true)
					m_MenuItem.BackColor = Color.Yellow;
			}

			#endregion

			#region MouseLeave

			private void lblMenuItem_MouseLeave(object sender, System.EventArgs e)
			{
				if(m_Active == true)
					m_MenuItem.BackColor = Color.White;
			}

			#endregion
		}

		#endregion ctxMenuItem

	}

}
