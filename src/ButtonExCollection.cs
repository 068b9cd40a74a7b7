/*
 * Keeps an ordered list of ButtonEx items on top of CollectionBase, where Add refuses an item
 * already present while Remove, Insert, Contains, IndexOf and the indexer pass straight to the
 * inner list.
 */
using System;
using System.Collections;

namespace EvteTo.CustomControls
{
	/// <summary>
	/// Summary description for ButtonExCollection.
	/// </summary>
	public class ButtonExCollection : CollectionBase
	{
		public int Add(ButtonEx buttonEx)
		{
			// i tracks the position of the item being compared, so a match breaks out with i
			// holding its index; adding the item already at position 2 returns 2 and leaves Count
			// unchanged.
			int i = -1;
			bool found = false;
			foreach ( ButtonEx value in List ) 
			{
				i++;
				if (buttonEx == value)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				return List.Add(buttonEx);
			}
			else
			{
				return i;
			}
		}

		public void Remove(ButtonEx buttonEx)
		{
			List.Remove (buttonEx);
		}

		public void Insert(int index, ButtonEx buttonEx)
		{
			List.Insert (index, buttonEx);
		}

		public bool Contains(ButtonEx buttonEx)
		{
			return List.Contains (buttonEx);
		}

		public int IndexOf(ButtonEx buttonEx)
		{
			return List.IndexOf (buttonEx);
		}

		public ButtonEx this[int index]
		{
			get
			{
				return (List[index] as ButtonEx);
			}
			set
			{
				List[index] = value;
			}
		}
	}

}
