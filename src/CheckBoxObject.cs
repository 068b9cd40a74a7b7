/*
 * Models a checkbox drawn as an image whose image index equals its CheckBoxState value. Every
 * state change goes through the CheckBoxState setter, which raises a cancellable change event and
 * then syncs the image and the Disabled flag. A click reads the new state from the image index and
 * takes the same path, raising CheckBoxClicked only if the change stuck.
 */
using System;

namespace EvteTo.CustomControls
{
	public class CheckBoxObject : ImageObject
	{
		CheckBoxState m_checkBoxState = CheckBoxState.UnChecked;

		public event CheckBoxClickedEventHandler CheckBoxClicked;
		public event CheckBoxStateChangedEventHandler CheckBoxStateChanged;

		/// <summary>
		/// One args object is reused for every change, so Cancel is reset before each raise.
		/// </summary>
		CheckBoxStateChangedEventArgs m_eventArgs = null;

		public CheckBoxObject()
		{
			CanToggle = true;
			// A new box shows the image of its state.
			ImageIndex = (int)m_checkBoxState;
			AddNoneToggleImageIndexList((int)CheckBoxState.Disabled);
			AddNoneToggleImageIndexList((int)CheckBoxState.CheckedDisabled);
			AddNoneToggleImageIndexList((int)CheckBoxState.TriState);
		}

		public CheckBoxState CheckBoxState
		{
			get
			{
				return m_checkBoxState;
			}
			set
			{
				if (CheckBoxStateChanged != null)
				{
					if (m_eventArgs == null)
					{
						m_eventArgs = new CheckBoxStateChangedEventArgs();
						m_eventArgs.Object = this;
					}
					m_eventArgs.State = value;
					m_eventArgs.Cancel = false;
					CheckBoxStateChanged(this, m_eventArgs);
					// A vetoed change keeps the state, and puts back the image a click moved.
					if (m_eventArgs.Cancel)
					{
						ImageIndex = (int)m_checkBoxState;
						return;
					}
				}

				m_checkBoxState = value;
				ImageIndex = (int)value;
				// Disabled follows the state: only Disabled and CheckedDisabled set it.
				if (value == CheckBoxState.Disabled || value == CheckBoxState.CheckedDisabled)
				{
					Disabled = true;
				}
				else
				{
					Disabled = false;
				}
			}
		}

		public void SetCheckBoxState(CheckBoxState state,
            bool redraw,
            bool forceUpdate)
		{
			CheckBoxState = state;
			// Redrawing needs an owner, and forceUpdate matters only when redraw is set.
			if (redraw && Owner != null)
			{
				Owner.Invalidate(m_rc);
				if (forceUpdate)
				{
					Owner.Update();
				}
			}
		}

		public override bool CanToggle
		{
			set
			{
				// Toggling is always on; any assigned value is ignored.
				base.CanToggle = true;
			}
		}

		protected override void DoImageClicked()
		{
			CheckBoxState state = (CheckBoxState)ImageIndex;
			CheckBoxState = state;
			// A vetoed change leaves the old state, so the click event is skipped.
			if (m_checkBoxState == state && CheckBoxClicked != null)
			{
				CheckBoxClicked(this);
			}
		}

		public override object Clone()
		{
			CheckBoxObject obj = base.Clone() as CheckBoxObject;
			obj.m_checkBoxState = m_checkBoxState;
			return obj;
		}

		public override ObjectHitTest OnLButtonDown(int x,
            int y)
		{
			// A disabled box, or a point outside its rectangle, is left to the base hit test.
			if (!Disabled && m_rc.Contains(x, y))
			{
				return ObjectHitTest.OnCheckBoxEx;
			}
			else
			{
				return base.OnLButtonDown(x, y);
			}
		}
	}
}
