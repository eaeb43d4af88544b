/*
 * Hides ObservableCollection's Clear, Add, Remove and RemoveAt with new versions that dispose
 * items leaving the list and apply the current visibility flag to items entering it. Because these
 * use new rather than override, calls made through a base-type reference skip them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace TurboVUiForms
{
	/// <summary>
	/// Represents a collection of connection items for display in a list.
	/// </summary>
	public class ConnectionCollection : ObservableCollection<ConnectionItemModel>
	{
		/// <summary>
		/// Last value given to SetVisibility; false until then.
		/// </summary>
		bool isVisible = false;

		public ConnectionCollection() : base () {}

		public new void Clear()
		{
			foreach (ConnectionItemModel item in this)
			{
				item.Dispose();
			}
			base.Clear();
		}

		public new void Add(ConnectionItemModel item)
		{
			item.SetVisibility(isVisible);
			base.Add(item);
		}

		public new void Remove(ConnectionItemModel item)
		{
			item.Dispose();
			base.Remove(item);
		}

		public new void RemoveAt(int idx)
		{
			this[idx].Dispose();
			base.RemoveAt(idx);
		}

		/// <summary>
		/// Stores the flag for later Add calls and applies it to current items.
		/// </summary>
		public void SetVisibility(bool isVisible)
		{
			this.isVisible = isVisible;
			foreach (ConnectionItemModel item in this)
			{
				item.SetVisibility(isVisible);
			}
		}
	}
}
