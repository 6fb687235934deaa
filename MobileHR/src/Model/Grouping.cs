/*
 * An observable collection tagged with a key and filled once from the given items when it is
 * constructed.
 */
namespace MobileHR.Model
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections.ObjectModel;

	public class Grouping<K, T> : ObservableCollection<T>
	{
		public K Key { get; private set; }

		public string ShortKey
		{
			get
			{
				// The first character of the key's text, upper-cased, so the key "apple" gives
				// "A".
				return Key.ToString().Substring(0, 1).ToUpper();
			}
		}

		public int ItemCount
		{
			get
			{
				return this.Items.Count();
			}
		}

		public Grouping(K key, IEnumerable<T> items)
		{
			Key = key;
			foreach (var item in items)
				this.Items.Add(item);
		}
	}
}
