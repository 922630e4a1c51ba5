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
			totalWeight += Mathf.Max(0f, item.weight);
		}

		public T Get()
		{
			if (items.Count == 0) {
				return default(T);
			}
			// With no positive weight every item is equally likely.
			if (totalWeight <= 0f) {
				return items[Random.Range(0, items.Count)].data;
			}

			float pick = Random.Range(0f, totalWeight);
			Item last = null;
			foreach (Item item in items) {
				if (item.weight <= 0f) {
					continue;
				}
				if (pick < item.weight) {
					return item.data;
				}
				pick -= item.weight;
				last = item;
			}
			// pick can equal the total (Random.Range is inclusive).
			return last.data;
		}
	}
}
