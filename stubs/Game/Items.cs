// Stand-in for the game's item model (ItemStatsSystem, Duckov.Utilities): items, inventories, slots, tags and custom data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Duckov.Utilities;
using ItemStatsSystem.Items;
using UnityEngine;

namespace ItemStatsSystem
{
	public partial class Item : MonoBehaviour
	{
		private int typeID;
		private string displayName;
		private int value;
		private float weight;
		private int quality;

		public int TypeID
		{
			get => typeID;
			set => typeID = value;
		}

		public string DisplayName
		{
			get => displayName ?? name;
			set => displayName = value;
		}

		public int Value
		{
			get => value;
			set => this.value = value;
		}

		public float UnitSelfWeight
		{
			get => weight;
			set => weight = value;
		}

		public int Quality
		{
			get => quality;
			set => quality = value;
		}

		public TagCollection Tags { get; set; } = new TagCollection();

		/// <summary>Values fixed for the item type, such as "Caliber".</summary>
		public CustomDataCollection Constants { get; set; } = new CustomDataCollection();

		/// <summary>Values that change during play, such as durability loss.</summary>
		public CustomDataCollection Variables { get; set; } = new CustomDataCollection();

		/// <summary>The item's own contents: the bag of the character item, a gun's magazine, a container's contents.</summary>
		public Inventory Inventory { get; set; }

		/// <summary>The inventory that holds this item.</summary>
		public Inventory InInventory { get; internal set; }

		public SlotCollection Slots { get; set; }

		/// <summary>The slot this item is plugged into.</summary>
		public Slot PluggedIntoSlot { get; internal set; }

		public int MaxStackCount { get; set; } = 1;

		private int stackCount = 1;

		/// <summary>The units in this stack; a stack set to none goes away.</summary>
		public int StackCount
		{
			get => stackCount;
			set
			{
				stackCount = value;
				if (value <= 0)
				{
					Detach();
					Destroy(gameObject);
				}
			}
		}

		public bool Stackable => MaxStackCount > 1;

		public int GetTotalRawValue() => Value * StackCount;

		/// <summary>Moves as much of the other stack into this one as fits; an emptied stack goes away.</summary>
		public void Combine(Item other)
		{
			if (other == null || other == this || other.TypeID != TypeID)
			{
				return;
			}
			int moved = Math.Min(other.StackCount, MaxStackCount - StackCount);
			if (moved <= 0)
			{
				return;
			}
			StackCount += moved;
			other.StackCount -= moved;
		}

		/// <summary>Takes the item out of the inventory or slot that holds it.</summary>
		public void Detach()
		{
			InInventory?.RemoveItem(this);
			PluggedIntoSlot?.Unplug();
		}

		protected override void OnCloned()
		{
			Tags = new TagCollection(Tags);
			Constants = new CustomDataCollection(Constants);
			Variables = new CustomDataCollection(Variables);
			InInventory = null;
			PluggedIntoSlot = null;
			Inventory = Inventory == null ? null : GetComponentInChildren<Inventory>(true);
			Slots = Slots == null ? null : GetComponentInChildren<SlotCollection>(true);
		}
	}

	public partial class Inventory : MonoBehaviour, IEnumerable<Item>
	{
		public string DisplayName { get; set; } = "Inventory";

		public int Capacity { get; set; } = 32;

		public List<Item> Content { get; private set; } = new List<Item>();

		public int GetItemCount() => Content.Count(i => i != null);

		public bool IsEmpty() => GetItemCount() == 0;

		public Item GetItemAt(int index) => index >= 0 && index < Content.Count ? Content[index] : null;

		public Item Find(int typeID) => Content.FirstOrDefault(i => i != null && i.TypeID == typeID);

		/// <summary>Adds the item, taking it out of where it was; false when the inventory is full.</summary>
		public bool AddItem(Item item)
		{
			if (item == null || Content.Contains(item))
			{
				return false;
			}
			if (GetItemCount() >= Capacity)
			{
				return false;
			}
			item.Detach();
			int free = Content.IndexOf(null);
			if (free >= 0)
			{
				Content[free] = item;
			}
			else
			{
				Content.Add(item);
			}
			item.InInventory = this;
			return true;
		}

		public bool RemoveItem(Item item)
		{
			int index = Content.IndexOf(item);
			if (index < 0)
			{
				return false;
			}
			Content.RemoveAt(index);
			item.InInventory = null;
			return true;
		}

		public IEnumerator<Item> GetEnumerator() => Content.Where(i => i != null).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		protected override void OnCloned()
		{
			Content = new List<Item>();
		}
	}

	/// <summary>Named values of an item, by key.</summary>
	public partial class CustomDataCollection : IEnumerable<KeyValuePair<string, object>>
	{
		private readonly Dictionary<string, object> m_Values;

		public CustomDataCollection()
		{
			m_Values = new Dictionary<string, object>();
		}

		public CustomDataCollection(CustomDataCollection other)
		{
			m_Values = new Dictionary<string, object>(other?.m_Values ?? new Dictionary<string, object>());
		}

		public bool Contains(string key) => m_Values.ContainsKey(key);

		public string GetString(string key, string defaultResult = null) => m_Values.TryGetValue(key, out object v) ? Convert.ToString(v) : defaultResult;

		public float GetFloat(string key, float defaultResult = 0f) => m_Values.TryGetValue(key, out object v) ? Convert.ToSingle(v) : defaultResult;

		public int GetInt(string key, int defaultResult = 0) => m_Values.TryGetValue(key, out object v) ? Convert.ToInt32(v) : defaultResult;

		public bool GetBool(string key, bool defaultResult = false) => m_Values.TryGetValue(key, out object v) ? Convert.ToBoolean(v) : defaultResult;

		public void SetString(string key, string value) => m_Values[key] = value;

		public void SetFloat(string key, float value) => m_Values[key] = value;

		public void SetInt(string key, int value) => m_Values[key] = value;

		public void SetBool(string key, bool value) => m_Values[key] = value;

		public bool Remove(string key) => m_Values.Remove(key);

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => m_Values.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

namespace ItemStatsSystem.Items
{
	public partial class Slot
	{
		private string key;
		private string displayName;

		public Slot()
		{
		}

		public Slot(string key)
		{
			this.key = key;
		}

		public string Key => key;

		public string DisplayName
		{
			get => displayName ?? key;
			set => displayName = value;
		}

		public Sprite SlotIcon { get; set; }

		public List<Tag> requireTags = new List<Tag>();

		public List<Tag> excludeTags = new List<Tag>();

		public SlotCollection Collection { get; private set; }

		public Item Master => Collection?.Master;

		public Item Content { get; private set; }

		public event Action<Slot> onSlotContentChanged;

		public void Initialize(SlotCollection collection)
		{
			Collection = collection;
		}

		/// <summary>An empty slot takes an item that carries every required tag and no excluded one.</summary>
		public bool CanPlug(Item item) =>
			item != null && item.Tags != null
			&& requireTags.All(t => t == null || item.Tags.Contains(t))
			&& !excludeTags.Any(t => t != null && item.Tags.Contains(t));

		public bool Plug(Item item, out Item unpluggedItem)
		{
			unpluggedItem = null;
			if (!CanPlug(item))
			{
				return false;
			}
			item.Detach();
			if (Content != null)
			{
				unpluggedItem = Unplug();
			}
			Content = item;
			item.PluggedIntoSlot = this;
			ForceInvokeSlotContentChangedEvent();
			return true;
		}

		public Item Unplug()
		{
			Item old = Content;
			if (old == null)
			{
				return null;
			}
			Content = null;
			old.PluggedIntoSlot = null;
			ForceInvokeSlotContentChangedEvent();
			return old;
		}

		public void ForceInvokeSlotContentChangedEvent()
		{
			onSlotContentChanged?.Invoke(this);
			Collection?.OnSlotContentChanged?.Invoke(this);
		}
	}

	public partial class SlotCollection : MonoBehaviour, IEnumerable<Slot>
	{
		public List<Slot> list = new List<Slot>();

		public Action<Slot> OnSlotContentChanged;

		public Item Master => GetComponentInParent<Item>(true);

		public int Count => list.Count;

		public Slot this[int index] => list[index];

		public Slot GetSlot(string key) => list.FirstOrDefault(s => s != null && s.Key == key);

		public void Add(Slot slot)
		{
			list.Add(slot);
			slot.Initialize(this);
		}

		public bool Remove(Slot slot) => list.Remove(slot);

		public IEnumerator<Slot> GetEnumerator() => list.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		protected override void OnCloned()
		{
			list = list.Select(s => new Slot(s.Key) { DisplayName = s.DisplayName, SlotIcon = s.SlotIcon, requireTags = new List<Tag>(s.requireTags), excludeTags = new List<Tag>(s.excludeTags) }).ToList();
			list.ForEach(s => s.Initialize(this));
		}
	}
}

namespace Duckov.Utilities
{
	public partial class Tag : ScriptableObject
	{
		/// <summary>Stand-in convenience: a tag with that name.</summary>
		public static Tag Make(string tagName)
		{
			var tag = CreateInstance<Tag>();
			tag.name = tagName;
			return tag;
		}
	}

	public partial class TagCollection : IEnumerable<Tag>
	{
		public List<Tag> list = new List<Tag>();

		public TagCollection()
		{
		}

		public TagCollection(IEnumerable<Tag> tags)
		{
			if (tags != null)
			{
				list.AddRange(tags);
			}
		}

		public int Count => list.Count;

		public bool Contains(Tag tag) => tag != null && list.Any(t => t == tag || (t != null && t.name == tag.name));

		public bool Contains(string tagName) => list.Any(t => t != null && t.name == tagName);

		public void Add(Tag tag)
		{
			if (!list.Contains(tag))
			{
				list.Add(tag);
			}
		}

		public bool Remove(Tag tag) => list.Remove(tag);

		public IEnumerator<Tag> GetEnumerator() => list.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
