/*
 * Keeps an ordered list of ViewEx items where Add, comparing with ==, returns the index of an item
 * already present instead of adding it again; Remove, Insert, Contains and the indexer pass
 * straight to the inner list.
 */
using System;
using System.Collections;

namespace EvteTo.CustomControls
{
	/// <summary>
	/// Summary description for ViewExCollection.
	/// </summary>
	public class ViewExCollection : CollectionBase
	{
		public int Add(ViewEx viewEx)
		{
			int i = -1;
			bool found = false;
			foreach ( ViewEx value in List ) 
			{
				i++;
				if (viewEx == value)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				return List.Add(viewEx);
			}
			else
			{
				return i;
			}

		}

		public void Remove(ViewEx viewEx)
		{
			List.Remove (viewEx);
		}

		public void Insert(int index, ViewEx viewEx)
		{
			List.Insert (index, viewEx);
		}

		public bool Contains(ViewEx viewEx)
		{
			return List.Contains (viewEx);
		}

		public ViewEx this[int index]
		{
			get
			{
				return (List[index] as ViewEx);
			}
			set
			{
				List[index] = value;
			}
		}

	}
}
