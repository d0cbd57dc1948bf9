/*
 * Drives the GameControllerSupport mod with a simulated gamepad and checks the results: focus,
 * confirm and cancel calls, the static input events, and pointer events. Each test builds
 * FocusCell objects that write to one shared log, opens a LootView so the pad works in UI mode,
 * then feeds stick and button input one engine frame at a time. Navigation groups choose the next
 * focus target from cell positions. VirtualCursor raycasts the canvases under it and sends pointer
 * events. The last test exports the catalogue's foods to files under a temporary data path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Duckov.Buffs;
using Duckov.ItemUsage;
using Duckov.Modding;
using Duckov.UI;
using GameControllerSupport.UI;
using ItemStatsSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>A UI element the pad can focus: it logs "+name" on gaining focus and "-name" on losing it.</summary>
public sealed class FocusCell : MonoBehaviour, IFocusable
{
	/// <summary>
	/// Cell() points this at the test's single _log, so entries from every cell land in one list in
	/// the order focus changed.
	/// </summary>
	public List<string> Log;
	public RectTransform RectTransform => transform as RectTransform;
	public bool CanBeFocused => true;
	public INavigationGroup NavigationGroup { get; set; }
	public void OnGainFocus() => Log.Add("+" + name);
	public void OnLoseFocus() => Log.Add("-" + name);
	public void OnConfirm() => Log.Add("confirm " + name);
	public void OnCancel() => Log.Add("cancel " + name);
}

/// <summary>A UI element that logs the pointer events it receives.</summary>
public sealed class PointerProbe : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerClickHandler, IPointerUpHandler
{
	public readonly List<string> Log = new List<string>();
	public void OnPointerEnter(PointerEventData e) => Log.Add("enter");
	public void OnPointerExit(PointerEventData e) => Log.Add("exit");
	public void OnPointerDown(PointerEventData e) => Log.Add("down");
	public void OnPointerClick(PointerEventData e) => Log.Add("click");
	public void OnPointerUp(PointerEventData e) => Log.Add("up");
}

/// <summary>013's start brings up the core; a player object's input update drives the pad each frame (1/16 s).</summary>
public sealed class NavigationTests : IDisposable
{
	/// <summary>
	/// At 1/16 s per frame, the four idle frames in Push and in the constructor add up to 0.25 s.
	/// </summary>
	private const float Dt = 0.0625f;
	private readonly ModBehaviour _mod;
	private readonly Gamepad _pad;
	private readonly List<string> _log = new List<string>();

	public NavigationTests()
	{
		// Reset comes first so engine state from an earlier test cannot carry over; the four
		// warm-up frames run before any input is fed.
		EngineLoop.Reset();
		_mod = ModTest.Activate("GameControllerSupport");
		_pad = InputSystem.AddDevice<Gamepad>();
		new GameObject("Player").AddComponent<CharacterInputControl>();
		EngineLoop.Run(4, Dt);
	}

	/// <summary>
	/// Deactivating after each test means the next test starts from a fresh activation.
	/// </summary>
	public void Dispose() => ModLoader.Deactivate(_mod);

	/// <summary>An open view puts the input in UI mode.</summary>
	private static LootView OpenView()
	{
		LootView view = new GameObject("LootView").AddComponent<LootView>();
		view.Open();
		return view;
	}

	/// <summary>
	/// Places a focusable at a world position under parent; the positions decide the direction and
	/// distance picks the tests check.
	/// </summary>
	private FocusCell Cell(string name, Transform parent, float x, float y)
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>();
		go.transform.SetParent(parent, false);
		go.transform.position = new Vector3(x, y, 0f);
		FocusCell cell = go.AddComponent<FocusCell>();
		cell.Log = _log;
		return cell;
	}

	/// <summary>Pushes the stick for one frame, then lets it rest past the navigation cooldown.</summary>
	private void Push(float x, float y)
	{
		_pad.leftStick.SetValue(new Vector2(x, y));
		EngineLoop.Step(Dt);
		// Returning the stick to rest before idling means each Push gives at most one focus move,
		// as every log below shows.
		_pad.leftStick.SetValue(Vector2.zero);
		EngineLoop.Run(4, Dt);
	}

	private void Press(UnityEngine.InputSystem.Controls.ButtonControl button)
	{
		button.Press();
		EngineLoop.Step(Dt);
	}

	[Fact]
	public void InUiModeThePadRaisesTheUiEventsAndTheStickMovesTheFocusOncePerCooldown()
	{
		// These static events are hooked here and unhooked in finally, so a failed assertion
		// leaves no handler recording into later tests.
		var events = new List<string>();
		Action<Vector2> move = v => events.Add($"move {v.x:0.##}");
		Action confirm = () => events.Add("confirm"), cancel = () => events.Add("cancel");
		Action click = () => events.Add("click"), right = () => events.Add("right");
		Action<int> tab = d => events.Add($"tab {d}");
		UIGamepadInputManager.OnCursorMove += move;
		UIGamepadInputManager.OnConfirm += confirm;
		UIGamepadInputManager.OnCancel += cancel;
		UIGamepadInputManager.OnCursorClick += click;
		UIGamepadInputManager.OnCursorRightClick += right;
		UIGamepadInputManager.OnTabSwitch += tab;
		try
		{
			var row = new GameObject("Row");
			for (int i = 0; i < 4; i++)
			{
				Cell("c" + i, row.transform, i * 100f, 0f);
			}
			// Four cells 100 apart in one row; ActivateAndFocus focuses c0.
			row.AddComponent<SimpleNavigationGroup>().ActivateAndFocus();

			// No view is open yet, so the pad is not in UI mode and this press raises none of the
			// events.
			_pad.buttonSouth.Press();
			EngineLoop.Step(Dt);
			Assert.Empty(events);

			// With the view open, these four presses raise the five events asserted below in that
			// order, and the confirm also reaches the focused cell c0.
			OpenView();
			Press(_pad.buttonSouth);
			Press(_pad.buttonWest);
			Press(_pad.leftShoulder);
			Press(_pad.rightShoulder);
			Assert.Equal(new[] { "confirm", "click", "right", "tab -1", "tab 1" }, events);

			events.Clear();
			// At 0.6 tilt each of three frames raises a move carrying 0.53, not the raw 0.6, yet
			// the focus never leaves c0.
			_pad.leftStick.SetValue(new Vector2(0.6f, 0f));
			EngineLoop.Run(3, Dt);
			Assert.Equal(new[] { "move 0.53", "move 0.53", "move 0.53" }, events);
			Assert.Equal(new[] { "+c0", "confirm c0" }, _log);

			events.Clear();
			// Eight frames (0.5 s) at full tilt raise eight moves but shift the focus only twice,
			// c0 to c1 to c2, once per cooldown.
			_pad.leftStick.SetValue(new Vector2(1f, 0f));
			EngineLoop.Run(8, Dt);
			_pad.leftStick.SetValue(Vector2.zero);
			// The stick rests during this frame and raises no move, so the ninth event is the
			// cancel; it reaches c2 and then takes its focus away.
			Press(_pad.buttonEast);
			Assert.Equal(9, events.Count);
			Assert.Equal(new[] { "move 1", "cancel" }, new[] { events[0], events[8] });
			Assert.Equal(new[] { "+c0", "confirm c0", "-c0", "+c1", "-c1", "+c2", "cancel c2", "-c2" }, _log);
		}
		finally
		{
			UIGamepadInputManager.OnCursorMove -= move;
			UIGamepadInputManager.OnConfirm -= confirm;
			UIGamepadInputManager.OnCancel -= cancel;
			UIGamepadInputManager.OnCursorClick -= click;
			UIGamepadInputManager.OnCursorRightClick -= right;
			UIGamepadInputManager.OnTabSwitch -= tab;
		}
	}

	[Fact]
	public void ASimpleGroupCollectsItsChildrenFocusesItsDefaultAndTheStickGoesToTheNearestThatWay()
	{
		// Layout: a(0,0), b(100,0), c(0,100), far(300,10); nested is a child of a rather than of
		// the panel.
		var panel = new GameObject("Panel");
		Cell("a", panel.transform, 0f, 0f);
		Cell("b", panel.transform, 100f, 0f);
		Cell("c", panel.transform, 0f, 100f);
		Cell("far", panel.transform, 300f, 10f);
		Cell("nested", panel.transform.GetChild(0), 50f, 0f);
		SimpleNavigationGroup group = panel.AddComponent<SimpleNavigationGroup>();
		// nested is left out, the rest come in child order, and each collected cell gets this
		// group as its NavigationGroup.
		Assert.Equal(new[] { "a", "b", "c", "far" }, group.Focusables.ConvertAll(f => ((FocusCell)f).name));
		Assert.All(group.Focusables, f => Assert.Same(group, f.NavigationGroup));

		OpenView();
		group.ActivateAndFocus();
		// Trace: right from a picks b over the farther far; up from b picks c; down from c returns
		// to a; left from a finds no cell with x below 0 and adds nothing.
		Push(1f, 0f);
		Push(0f, 1f);
		Push(0f, -1f);
		Push(-1f, 0f);
		Assert.Equal(new[] { "+a", "-a", "+b", "-b", "+c", "-c", "+a" }, _log);

		// Disabling the group clears the focus and a logs its loss; the next push finds no group
		// and the log stays at eight entries.
		group.enabled = false;
		Assert.Null(FocusManager.CurrentFocus);
		Assert.Equal("-a", _log[^1]);
		Push(1f, 0f);
		Assert.Equal(8, _log.Count);
	}

	[Fact]
	public void TheLootViewGroupMovesInsideAContainerElseToTheNextOneThatWayAndTheBumpersCycleTheContainers()
	{
		LootView view = OpenView();
		var root = new GameObject("Containers");
		LootViewNavigationGroup group = root.AddComponent<LootViewNavigationGroup>();
		group.Setup(view);
		// Cells: e1(0,100), e2(0,0) equipment; c1(200,100), c2(300,100) inventory; l1(600,100)
		// loot. PetInventory is active but has no cells.
		group.RegisterToContainer(Cell("e1", root.transform, 0f, 100f), LootViewNavigationGroup.ContainerType.EquipmentSlots);
		group.RegisterToContainer(Cell("e2", root.transform, 0f, 0f), LootViewNavigationGroup.ContainerType.EquipmentSlots);
		group.RegisterToContainer(Cell("c1", root.transform, 200f, 100f), LootViewNavigationGroup.ContainerType.CharacterInventory);
		group.RegisterToContainer(Cell("c2", root.transform, 300f, 100f), LootViewNavigationGroup.ContainerType.CharacterInventory);
		group.RegisterToContainer(Cell("l1", root.transform, 600f, 100f), LootViewNavigationGroup.ContainerType.LootTarget);
		group.SetContainerActive(LootViewNavigationGroup.ContainerType.PetInventory, true);
		group.SetContainerActive(LootViewNavigationGroup.ContainerType.LootTarget, true);
		Assert.Equal(5, group.Focusables.Count);

		// From no focus the right bumper lands on c1, then l1, then wraps to e1; the left bumper
		// wraps back to l1. The empty PetInventory is never landed on.
		Press(_pad.rightShoulder);
		Press(_pad.rightShoulder);
		Press(_pad.rightShoulder);
		Press(_pad.leftShoulder);
		Assert.Equal(new[] { "+c1", "-c1", "+l1", "-l1", "+e1", "-e1", "+l1" }, _log);

		_log.Clear();
		// Trace: left from l1 crosses to the nearest cell that way, c2 rather than c1; left stays
		// inside, to c1; left crosses to e1, in c1's row, not e2; down goes to e2; right crosses
		// to c1; the bumper then jumps to l1.
		Push(-1f, 0f);
		Push(-1f, 0f);
		Push(-1f, 0f);
		Push(0f, -1f);
		Push(1f, 0f);
		Press(_pad.rightShoulder);
		Assert.Equal(new[] { "-l1", "+c2", "-c2", "+c1", "-c1", "+e1", "-e1", "+e2", "-e2", "+c1", "-c1", "+l1" }, _log);
	}

	[Fact]
	public void TheLootViewGroupReachesTheNextContainerAtPartialTiltAsAtFullTilt()
	{
		LootView view = OpenView();
		var root = new GameObject("Containers");
		LootViewNavigationGroup group = root.AddComponent<LootViewNavigationGroup>();
		group.Setup(view);
		FocusCell e1 = Cell("e1", root.transform, 0f, 0f);
		group.RegisterToContainer(e1, LootViewNavigationGroup.ContainerType.EquipmentSlots);
		// p1 is below e1 but further across than down, in the active PetInventory container.
		group.RegisterToContainer(Cell("p1", root.transform, 200f, -100f), LootViewNavigationGroup.ContainerType.PetInventory);
		group.SetContainerActive(LootViewNavigationGroup.ContainerType.PetInventory, true);

		foreach (float tilt in new[] { 1f, 0.7f })
		{
			// Refocusing e1 each pass makes both tilts start from the same cell; 0.7 must reach p1
			// just as 1.0 does.
			FocusManager.SetFocus(e1);
			Push(0f, -tilt);
		}
		Assert.Equal(new[] { "+e1", "-e1", "+p1", "-p1", "+e1", "-e1", "+p1" }, _log);
	}

	[Fact]
	public void TheVirtualCursorMovesOnTheCanvasHoversClicksAndRightClicksWhatLiesUnderIt()
	{
		// Here the EventSystem exists before the cursor is fetched; the next test covers the
		// reverse order.
		new GameObject("EventSystem").AddComponent<EventSystem>();
		VirtualCursor cursor = VirtualCursor.Instance;
		Canvas canvas = cursor.GetComponentInParent<Canvas>();
		Assert.Equal("GamepadUI_Canvas", canvas.name);
		Assert.Equal(10000, canvas.sortingOrder);
		// The cursor's image stays hidden until Show is called.
		Assert.False(cursor.GetComponent<Image>().enabled);

		var button = new GameObject("Button");
		button.AddComponent<Image>();
		button.transform.SetParent(canvas.transform, false);
		((RectTransform)button.transform).anchoredPosition = new Vector2(100f, 0f);
		// The Image makes the button a raycast target, placed right of where the cursor starts.
		PointerProbe probe = button.AddComponent<PointerProbe>();
		var rightClicks = new List<GameObject>();
		cursor.OnRightClick += rightClicks.Add;

		OpenView();
		cursor.Show();
		// Full right tilt moves the cursor 25 in the first frame and 37.5 in the second (400, then
		// 600 units per second), so its speed rises while the stick is held.
		_pad.leftStick.SetValue(new Vector2(1f, 0f));
		EngineLoop.Step(Dt);
		Assert.Equal(new Vector2(25f, 0f), cursor.CursorPosition);
		EngineLoop.Step(Dt);
		Assert.Equal(new Vector2(62.5f, 0f), cursor.CursorPosition);
		_pad.leftStick.SetValue(Vector2.zero);
		// With the stick at rest this frame, the button at x 62.5 counts as hovered and the cursor
		// turns yellow.
		EngineLoop.Step(Dt);
		Assert.Same(button, cursor.GetHoveredObject());
		Assert.Equal(Color.yellow, cursor.GetComponent<Image>().color);

		// The south press sends down, click and up to the button in that order and turns the
		// cursor red; two frames later it is yellow again.
		Press(_pad.buttonSouth);
		Assert.Equal(Color.red, cursor.GetComponent<Image>().color);
		EngineLoop.Run(2, Dt);
		Assert.Equal(Color.yellow, cursor.GetComponent<Image>().color);
		// The west press hands the hovered object to OnRightClick and adds nothing to the probe's
		// log.
		Press(_pad.buttonWest);
		Assert.Equal(new[] { button }, rightClicks);

		_pad.leftStick.SetValue(new Vector2(-1f, 0f));
		// After forty frames of full left tilt the cursor sits at -960, off the button, which then
		// receives exit.
		EngineLoop.Run(40, Dt);
		Assert.Equal(new Vector2(-960f, 0f), cursor.CursorPosition);
		Assert.Null(cursor.GetHoveredObject());
		Assert.Equal(new[] { "enter", "down", "click", "up", "exit" }, probe.Log);
	}

	[Fact]
	public void TheVirtualCursorUsesAnEventSystemThatComesLaterAndClicksAButtonOnAnotherCanvasThroughItsLabel()
	{
		// The cursor is created before any EventSystem exists and must still use the one added
		// afterwards.
		VirtualCursor cursor = VirtualCursor.Instance;
		new GameObject("EventSystem").AddComponent<EventSystem>();
		Canvas menu = new GameObject("Menu").AddComponent<Canvas>();
		// This is a second overlay canvas with its own raycaster; the button and its child label
		// share the same spot.
		menu.renderMode = RenderMode.ScreenSpaceOverlay;
		menu.gameObject.AddComponent<GraphicRaycaster>();
		var button = new GameObject("Button");
		button.AddComponent<Image>();
		button.transform.SetParent(menu.transform, false);
		PointerProbe probe = button.AddComponent<PointerProbe>();
		var label = new GameObject("Label");
		label.AddComponent<Image>();
		label.transform.SetParent(button.transform, false);

		OpenView();
		cursor.Show();
		// With no stick input the hovered object is the label, yet the south press is recorded by
		// the probe on its parent button.
		EngineLoop.Step(Dt);
		Assert.Same(label, cursor.GetHoveredObject());
		Press(_pad.buttonSouth);
		Assert.Equal(new[] { "enter", "down", "click", "up" }, probe.Log);
	}

	[Fact]
	public void LeftCtrlShiftFExportsTheCatalogueFoodsToTextAndJsonAndPopsTheCount()
	{
		// Application.dataPath is pointed at a new temp folder so the export writes there; finally
		// restores the path and deletes the folder.
		string data = Path.Combine(Path.GetTempPath(), "gcs-" + Guid.NewGuid().ToString("N"));
		string oldDataPath = Application.dataPath;
		Application.dataPath = data;
		try
		{
			CharacterMainControl main = new GameObject("Main").AddComponent<CharacterMainControl>();
			CharacterMainControl.Main = main;
			Item apple = new GameObject("Apple").AddComponent<Item>();
			apple.TypeID = 7;
			FoodDrink food = apple.gameObject.AddComponent<FoodDrink>();
			food.energyValue = 10f;
			food.waterValue = 5f;
			AddBuff poison = apple.gameObject.AddComponent<AddBuff>();
			poison.chance = 0.25f;
			poison.buffPrefab = new GameObject("Buff").AddComponent<Buff>();
			poison.buffPrefab.ExclusiveTag = Buff.BuffExclusiveTags.Poison;
			poison.buffPrefab.DisplayName = "Poison";
			Item rock = new GameObject("Rock").AddComponent<Item>();
			// Rock has no FoodDrink, so the catalogue counts 2 items but only 1 food.
			rock.TypeID = 8;
			ItemAssetsCollection.AddDynamicEntry(apple);
			ItemAssetsCollection.AddDynamicEntry(rock);
			Keyboard keys = InputSystem.AddDevice<Keyboard>();
			string dir = Path.Combine(data, "Mods", "GameControllerSupport");

			// Ctrl+F without Shift must not export: the mod folder is never created.
			keys[Key.LeftCtrl].SetPressed(true);
			keys.fKey.Press();
			EngineLoop.Step();
			Assert.False(Directory.Exists(dir));

			// Shift is held through the legacy Input while Ctrl stays down on the Input System
			// keyboard; the second F press triggers the export.
			Input.SetKey(KeyCode.LeftShift, true);
			keys.fKey.Press();
			EngineLoop.Step();

			string text = File.ReadAllText(Path.Combine(dir, "food_database.txt"));
			Assert.Contains("总物品数: 2\n食物数量: 1\n", text);
			// The chance is formatted with P0 in the current culture, so the expected line matches
			// however that culture writes 25%.
			Assert.Contains($"[7] Apple\n  能量: 10, 水分: 5\n  ⚠️ 中毒风险: {0.25f:P0} (Poison)\n", text);
			string json = File.ReadAllText(Path.Combine(dir, "food_database.json"));
			Assert.Contains("\"foodCount\": 1,", json);
			Assert.Contains("\"hasPoisonBuff\": true,", json);
			Assert.Equal(new[] { "食物数据库已导出! 共 1 个食物" }, main.PoppedTexts);
			// One FoodDrink, the apple's, is all that exists afterwards.
			Assert.Single(UnityEngine.Object.FindObjectsOfType<FoodDrink>());
		}
		finally
		{
			Application.dataPath = oldDataPath;
			if (Directory.Exists(data))
			{
				Directory.Delete(data, true);
			}
		}
	}
}
