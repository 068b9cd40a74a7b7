/*
 * Event data for a link click: the ObjectEx is fixed at construction, while Link stays null until
 * a caller assigns it.
 */
using System;
using System.Windows.Forms;

namespace EvteTo.CustomControls
{
    public class LinkLabelClickedEventArgs : EventArgs
    {
        private LinkEx m_link;
        private ObjectEx m_linkObject;

        public LinkLabelClickedEventArgs(ObjectEx linkObject)
        {
            m_linkObject = linkObject;
        }

        public LinkEx Link
        {
            set { m_link = value; }
            get { return m_link; }
        }

        public ObjectEx LinkObject
        {
            get { return m_linkObject; }
        }
    }
}
