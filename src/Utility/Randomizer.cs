using System.Collections.Generic;
using UnityEngine;

namespace Five.Utility
{
	/// <summary>
	/// Weighted random pick: an item is chosen in proportion to its weight.
	/// </summary>
	public class Randomizer<T>
	{
		public class Item
		{
			public T data;
			public float weight;
		}

		private readonly List<Item> items = new List<Item>();
		private float totalWeight;

		public void AddItem(Item item)
		{
			items.Add(item);
			totalWeight += item.weight;
		}

		public T Get()
		{
			float pick = Random.Range(0f, totalWeight);
			foreach (Item item in items) {
				if (pick < item.weight) {
					return item.data;
				}
				pick -= item.weight;
			}
			// pick can equal the total (Random.Range is inclusive).
			return items[items.Count - 1].data;
		}
	}
}
