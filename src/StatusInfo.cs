/*
 * Holds the text, image and colors of one status entry and, once an owning ViewEx is set, makes it
 * repaint whenever one of them changes. Text, BackColor, TextColor and Image each store the value,
 * then call InvalidateStatus and Update on the owner so the change shows at once; with no owner
 * the value is only stored. BoundingRectangle and Owner are plain storage and trigger no repaint.
 */
using System;

namespace EvteTo.CustomControls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for StatusInfo.
	/// </summary>
	public class StatusInfo
	{
		private Image m_image;
		private string m_text = string.Empty;

		private Color m_backColor = SystemColors.Control;
		private Color m_textColor = SystemColors.ControlText;

		private ViewEx m_owner;
		private System.Drawing.Rectangle m_rect;

		public event System.EventHandler OnClickEvent;

		public StatusInfo()
		{

		}

		/// <summary>
		/// Forwards to the OnClickEvent handlers with the given sender and mouse arguments; does
		/// nothing when none are attached.
		/// </summary>
		public void Click(Object sender, MouseEventArgs e)
		{
			if (OnClickEvent != null)
			{
				OnClickEvent(sender, e);
			}
		}

		public StatusInfo(string text)
		{
			m_text = text;
		}

		public StatusInfo(string text, Image image)
		{
			m_text = text;
			m_image = image;
		}

		public string Text
		{
			get { return m_text; }

			set 
			{ 
				m_text = value;
				if(m_owner != null)
				{
					m_owner.InvalidateStatus();
					m_owner.Update();
				}
			}
		}

		public Color BackColor
		{
			get { return m_backColor; }

			set 
			{ 
				m_backColor = value;
				if(m_owner != null)
				{
					m_owner.InvalidateStatus();
					m_owner.Update();
				}
			}
		}

		public Color TextColor
		{
			get { return m_textColor; }

			set 
			{ 
				m_textColor = value;
				if(m_owner != null)
				{
					m_owner.InvalidateStatus();
					m_owner.Update();
				}
			}
		}

		public Image Image
		{
			get { return m_image; }

			set 
			{ 
				m_image = value;
				if(m_owner != null)
				{
					m_owner.InvalidateStatus();
					m_owner.Update();
				}
			}
		}

		public System.Drawing.Rectangle BoundingRectangle
		{
			get{ return m_rect; }
			set{ m_rect = value; }
		}

		public ViewEx Owner
		{
			get{ return m_owner; }
			set{ m_owner = value; }
		}
	}
}
