/*
 * Tests the VanillaStorageExtend mod, which clones item prefab 1255 into ten storage boxes and
 * adds a crafting formula for each. The constructor resets the engine, the localization overrides,
 * the formula collection and the tags. It then registers a one-slot prefab 1255 and records every
 * Unity log entry. The tests cover the clones' ids, names, slots and tags, their embedded icons,
 * the workbench formulas and the unload message. They also cover an id that is already taken and a
 * missing source prefab.
 */
using System.Collections.Generic;
using System.Linq;
using Duckov.Economy;
using Duckov.Modding;
using Duckov.Utilities;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using SodaCraft.Localizations;
using UnityEngine;
using Xunit;

public class StorageItemTests
{
	/// <summary>
	/// Source prefab 1255. The first test checks that cloning left its single Slot0 untouched.
	/// </summary>
	private readonly Item _box;
	private readonly List<(LogType type, string message)> _log = new List<(LogType, string)>();

	public StorageItemTests()
	{
		EngineLoop.Reset();
		LocalizationManager.overrideTexts.Clear();
		// Destroying the singleton makes the formula test see an Instance with no entries before
		// activation.
		Object.Destroy(CraftingFormulaCollection.Instance);
		foreach (Tag tag in Resources.FindObjectsOfTypeAll<Tag>())
		{
			Object.Destroy(tag);
		}
		// Recreates the seven tag names that the expected slots require, after every earlier Tag
		// object is destroyed.
		foreach (string name in new[] { "Weapon", "Bullet", "Food", "Medic", "Explosive", "Formula", "Daily" })
		{
			Tag.Make(name);
		}
		var go = new GameObject("Box");
		_box = go.AddComponent<Item>();
		_box.TypeID = 1255;
		// A sprite of its own lets the icon test prove that no clone kept the source's icon.
		_box.Icon = new Sprite();
		_box.Slots = go.AddComponent<SlotCollection>();
		_box.Slots.Add(new Slot("Slot0"));
		ItemAssetsCollection.AddDynamicEntry(_box);
		// The handler appends to _log, so asserts can look for exact (type, message) pairs.
		Application.logMessageReceived += (message, trace, type) => _log.Add((type, message));
	}

	[Fact]
	public void SetUpRegistersTenBoxesClonedFromPrefab1255()
	{
		// Each row is id, display key, required tag and slot count. For example, 90003 is
		// WeaponBox03 with eight slots, each of which requires Weapon.
		var expected = new (int id, string key, string tag, int slots)[]
		{
			(90001, "WeaponBox01", "Weapon", 2), (90002, "WeaponBox02", "Weapon", 4), (90003, "WeaponBox03", "Weapon", 8),
			(90004, "AmmoBox01", "Bullet", 5), (90005, "AmmoBox02", "Bullet", 12), (90006, "FanBox01", "Food", 6),
			(90007, "MedBox01", "Medic", 5), (90008, "Boom01", "Explosive", 8), (90009, "BluePrintBook01", "Formula", 10),
			(90010, "Basket01", "Daily", 12),
		};
		ModTest.Activate("VanillaStorageExtend");

		foreach (var e in expected)
		{
			Item item = ItemAssetsCollection.GetPrefab(e.id);
			Assert.Equal(e.id, item.TypeID);
			Assert.Equal(e.key, item.DisplayName);
			Assert.Contains(e.key + "_Desc", LocalizationManager.overrideTexts.Keys);
			// Slot keys run Key0 to Key(n-1), so a five-slot box has Key0 through Key4 in that
			// order.
			Assert.Equal(Enumerable.Range(0, e.slots).Select(i => "Key" + i), item.Slots.Select(s => s.Key));
			Assert.All(item.Slots, s => Assert.Equal(e.tag, Assert.Single(s.requireTags).name));
			// Every slot's Master must be the clone itself, not prefab 1255.
			Assert.All(item.Slots, s => Assert.Same(item, s.Master));
		}
		Item big = ItemAssetsCollection.GetPrefab(90003);
		Assert.Equal((50f, 30000), (big.UnitSelfWeight, big.Value));
		Assert.Equal("大武器箱", LocalizationManager.overrideTexts["WeaponBox03"]);
		Assert.StartsWith("一个用大扩容箱改进的武器箱", LocalizationManager.overrideTexts["WeaponBox03_Desc"]);
		// Clones are renamed ClonedItem_ plus their id, which lets the conflict test find or miss
		// them by name.
		Assert.Equal("ClonedItem_90003", big.gameObject.name);
		Assert.Equal("Slot0", Assert.Single(_box.Slots).Key);
	}

	[Fact]
	public void EachIconIsASpriteOfItsEmbeddedPngKeptByAHolder()
	{
		ModTest.Activate("VanillaStorageExtend");

		// No error log during activation means every embedded PNG was loaded.
		Assert.DoesNotContain(_log, l => l.type == LogType.Error);
		List<Sprite> icons = Enumerable.Range(90001, 10).Select(id => ItemAssetsCollection.GetPrefab(id).Icon).ToList();
		// Each icon is a 16x16 texture whose sprite rect spans the full width.
		Assert.All(icons, s => Assert.Equal((16, 16, 16f), (s.texture.width, s.texture.height, s.rect.width)));
		Assert.Equal(10, icons.Distinct().Count());
		Assert.DoesNotContain(_box.Icon, icons);
		// A GameObject named IconHolder_<id> carries exactly one MonoBehaviour. Its public fields
		// iconSprite and iconTexture reference the prefab's icon; icons[2] belongs to 90003.
		MonoBehaviour holder = GameObject.Find("IconHolder_90003").GetComponents<MonoBehaviour>().Single();
		Assert.Same(icons[2], holder.GetType().GetField("iconSprite").GetValue(holder));
		Assert.Same(icons[2].texture, holder.GetType().GetField("iconTexture").GetValue(holder));
	}

	[Fact]
	public void TenFormulasJoinTheAdvancedWorkbenchAndTheCachedListIsRebuilt()
	{
		CraftingFormulaCollection collection = CraftingFormulaCollection.Instance;
		Assert.Empty(collection.Entries);

		ModTest.Activate("VanillaStorageExtend");

		IList<CraftingFormula> formulas = collection.Entries;
		// Formula ids are the strings 780001 to 780010, in the same order as their results 90001
		// to 90010.
		Assert.Equal(Enumerable.Range(780001, 10).Select(i => i.ToString()), formulas.Select(f => f.id));
		Assert.Equal(Enumerable.Range(90001, 10), formulas.Select(f => f.result.id));
		// Every formula yields one item, has the single tag WorkBenchAdvanced, is unlocked by
		// default, needs no perk, shows in the index and is not demo-locked.
		Assert.All(formulas, f => Assert.Equal((1, "WorkBenchAdvanced", true, "", false, false),
			(f.result.amount, Assert.Single(f.tags), f.unlockByDefault, f.requirePerk, f.hideInIndex, f.lockInDemo)));
		// Formula 780003 (for 90003) costs 20000 money plus eight item stacks listed as (id,
		// amount).
		Assert.Equal(20000L, formulas[2].cost.money);
		Assert.Equal(new (int, long)[] { (48, 2), (93, 2), (663, 10), (332, 10), (335, 10), (833, 5), (834, 5), (328, 2) },
			formulas[2].cost.items.Select(i => (i.id, i.amount)));
	}

	[Fact]
	public void UnloadLogs()
	{
		// The ModBehaviour returned by activation is what Deactivate takes.
		ModLoader.Deactivate(ModTest.Activate("VanillaStorageExtend"));

		Assert.Contains((LogType.Log, "[VanillaStorageExtend] MOD 即将卸载"), _log);
	}

	[Fact]
	public void ACloneWhoseIdIsTakenIsDestroyedAndLogged()
	{
		// Registering 90005 first makes that clone's id clash.
		Item taken = new GameObject("Taken").AddComponent<Item>();
		taken.TypeID = 90005;
		ItemAssetsCollection.AddDynamicEntry(taken);

		ModTest.Activate("VanillaStorageExtend");

		// The earlier entry keeps the id, the clashing clone object is gone, 90006 is still made,
		// and exactly one failure error is logged.
		Assert.Same(taken, ItemAssetsCollection.GetPrefab(90005));
		Assert.Null(GameObject.Find("ClonedItem_90005"));
		Assert.NotNull(GameObject.Find("ClonedItem_90006"));
		Assert.Single(_log, (LogType.Error, "[VanillaStorageExtend] 注册失败！"));
	}

	[Fact]
	public void WithoutPrefab1255NoItemIsMadeButTheFormulasStillJoin()
	{
		// Without prefab 1255 each of the ten boxes logs one error and none is registered, yet all
		// ten formulas are still added.
		Object.Destroy(_box.gameObject);

		ModTest.Activate("VanillaStorageExtend");

		Assert.Equal(10, _log.Count(l => l == (LogType.Error, "[VanillaStorageExtend] 原始物品 ID 1255 不存在！")));
		Assert.Null(ItemAssetsCollection.GetPrefab(90001));
		Assert.Equal(10, CraftingFormulaCollection.Instance.Entries.Count);
	}
}
