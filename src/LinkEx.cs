/*
 * Extends a LinkLabel link with extra per-link data: a width, its own display text, a bounding
 * rectangle and a reference to another link, so links can be chained into a singly linked list
 * through NextLink. Text starts as an empty string, Bounds as Rectangle.Empty, and NextLink as
 * null, which ends a chain.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
    public class LinkEx : LinkLabel.Link
    {
        private int m_width;
        private LinkEx m_nextLink;
        private string m_text = "";
        private Rectangle m_rc = Rectangle.Empty;

        public LinkEx(int start, int length, object linkData)
            : base(start, length, linkData)
        {
        }

        /// <summary>
        /// Same as the three-argument constructor, with no link data attached.
        /// </summary>
        public LinkEx(int start, int length)
            : base(start, length, null)
        {
        }

        public int Width
        {
            set { m_width = value; }
            get { return m_width; }
        }

        public string Text
        {
            set { m_text = value; }
            get { return m_text; }
        }

        public Rectangle Bounds
        {
            set { m_rc = value; }
            get { return m_rc; }
        }

        public LinkEx NextLink
        {
            set { m_nextLink = value; }
            get { return m_nextLink; }
        }
    }
}
