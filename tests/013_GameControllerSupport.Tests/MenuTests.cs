/*
 * Drives the gamepad mouse emulator and UI hooks against a real EventSystem and an overlay canvas.
 * Boxes are 20 px images placed in screen pixels. Rec components log every pointer event in order
 * into a static list, which is cleared for each test. Each Frame sets the right stick and steps
 * 0.016 s. The tests cover pointer motion and clamping, trigger clicks, drags onto a target and
 * stick scrolling. They also cover B closing views and the pause menu under a cooldown, the close
 * and pause helpers, the main menu and title, and the scene loader patch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Duckov.Modding;
using Duckov.UI;
using GameControllerSupport.Config;
using GameControllerSupport.Core;
using GameControllerSupport.Patches;
using GameControllerSupport.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>The pad in menus: 013 starts the core, a screen-sized canvas takes the pointer, the pointer starts at (100,100).</summary>
public sealed class MenuTests : IDisposable
{
	/// <summary>Records, in order, every pointer event its object gets.</summary>
	public class Rec : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler,
		IEndDragHandler, IDropHandler, IScrollHandler
	{
		/// <summary>
		/// Static, so events from every Rec land in one ordered list; the constructor clears it.
		/// </summary>
		public static readonly List<string> Events = new List<string>();

		private void Add(string what) => Events.Add(name + "." + what);

		public void OnPointerDown(PointerEventData e) => Add("Down " + e.button);
		public void OnPointerUp(PointerEventData e) => Add("Up " + e.button);
		public void OnPointerClick(PointerEventData e) => Add("Click " + e.button);
		public void OnBeginDrag(PointerEventData e) => Add("BeginDrag " + e.pointerDrag.name);
		public void OnDrag(PointerEventData e) => Add("Drag");
		public void OnEndDrag(PointerEventData e) => Add("EndDrag");
		public void OnDrop(PointerEventData e) => Add("Drop " + e.pointerDrag.name);
		public void OnScroll(PointerEventData e) => Add("Scroll " + e.scrollDelta.y.ToString("0.###", CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Marks a Rec as an item drag source, so holding the trigger and moving starts a drag from it.
	/// </summary>
	public class ItemSlot : Rec, IItemDragSource
	{
	}

	/// <summary>
	/// A minimal IFocusable, used to see when FocusManager clears its focus.
	/// </summary>
	private sealed class Focus : IFocusable
	{
		public RectTransform RectTransform => null;
		public bool CanBeFocused => true;
		public INavigationGroup NavigationGroup { get; set; }
		public void OnGainFocus() { }
		public void OnLoseFocus() { }
		public void OnConfirm() { }
		public void OnCancel() { }
	}

	private readonly ModBehaviour _mod;
	private readonly Gamepad _pad;
	private readonly Mouse _mouse;
	private readonly Transform _canvas;
	private readonly List<string> _errors = new List<string>();

	public MenuTests()
	{
		EngineLoop.Reset();
		Rec.Events.Clear();
		Application.logMessageReceived += (text, _, type) =>
		{
			if (type == LogType.Error)
			{
				_errors.Add(text);
			}
		};
		_mod = ModTest.Activate("GameControllerSupport");
		// Loads settings before any frame, so the pointer speed is a known value.
		GamepadSettingsManager.Instance.LoadAll();
		// Starts from gameplay mode, whatever an earlier test left in the static.
		GamepadInputManager.CurrentMode = InputMode.Gameplay;
		_pad = InputSystem.AddDevice<Gamepad>();
		_mouse = InputSystem.AddDevice<Mouse>();
		// Each test starts with the pointer at (100, 100), the centre of any Box placed there.
		_mouse.WarpCursorPosition(new Vector2(100f, 100f));
		new GameObject("EventSystem").AddComponent<EventSystem>();
		Canvas canvas = new GameObject("Canvas").AddComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		// The raycaster lets the EventSystem find the Boxes under the pointer.
		canvas.gameObject.AddComponent<GraphicRaycaster>();
		_canvas = canvas.transform;
	}

	public void Dispose() => ModLoader.Deactivate(_mod);

	private Vector2 Pointer => _mouse.position.ReadValue();

	/// <summary>A 20 px square image centred on (x,y).</summary>
	private GameObject Box(string name, float x, float y, Transform parent = null)
	{
		RectTransform rt = new GameObject(name).AddComponent<RectTransform>();
		rt.SetParent(parent ?? _canvas, false);
		rt.sizeDelta = new Vector2(20f, 20f);
		rt.position = new Vector3(x, y, 0f);
		// The Image is the raycast target that makes the box hittable.
		rt.gameObject.AddComponent<Image>();
		return rt.gameObject;
	}

	private static View OpenView(string name)
	{
		View view = new GameObject(name).AddComponent<View>();
		view.Open();
		return view;
	}

	/// <summary>A level with the player's input (the core's per-frame driver) and an open view, one idle frame on.</summary>
	private static View InLevelWithView()
	{
		new GameObject("Player").AddComponent<CharacterInputControl>();
		View view = OpenView("Inventory");
		// One idle frame lets the view's switch to UI mode settle before any input.
		EngineLoop.Step(0.016f);
		return view;
	}

	private void Frame(Vector2 rightStick)
	{
		_pad.rightStick.SetValue(rightStick);
		EngineLoop.Step(0.016f);
	}

	[Fact]
	public void InAViewTheRightStickMovesThePointerSmoothedAndKeptOnScreen()
	{
		InLevelWithView();

		Frame(new Vector2(1f, 0f));
		// At 800 px/s a full step is 800 × 0.016 = 12.8 px. The moves of 8.96 and then 11.648 px
		// are 70% and 91% of that, which fits a speed easing 70% of the way toward the target each
		// frame.
		Assert.Equal(108.96f, Pointer.x, 3);
		Frame(new Vector2(1f, 0f));
		Assert.Equal(120.608f, Pointer.x, 3);
		Assert.Equal(100f, Pointer.y);

		_mouse.WarpCursorPosition(new Vector2(1915f, 1078f));
		Frame(new Vector2(1f, 1f));
		// Moving past the corner clamps the pointer to 1920 × 1080.
		Assert.Equal(new Vector2(1920f, 1080f), Pointer);
	}

	[Fact]
	public void RightTriggerClicksLeftAndLeftTriggerRightOnWhatIsUnderThePointerAndASmallWobbleStaysAClick()
	{
		Box("Button", 100f, 100f).AddComponent<Rec>();
		InLevelWithView();

		_pad.rightTrigger.SetValue(0.5f);
		Frame(Vector2.zero);
		// 0.5 on the trigger is below the click threshold, and 0.6 then presses.
		Assert.Empty(Rec.Events);
		_pad.rightTrigger.SetValue(0.6f);
		Frame(Vector2.zero);
		Frame(new Vector2(0.5f, 0f));
		// The 3.98 px move stays inside the 20 px box, so the release still ends as a click.
		Assert.Equal(103.98f, Pointer.x, 2);
		_pad.rightTrigger.SetValue(0f);
		Frame(Vector2.zero);
		_pad.leftTrigger.SetValue(1f);
		// The left trigger gives the same Down, Up and Click sequence with the right button.
		Frame(Vector2.zero);
		_pad.leftTrigger.SetValue(0f);
		Frame(Vector2.zero);

		Assert.Equal(new[]
		{
			"Button.Down Left", "Button.Up Left", "Button.Click Left", "Button.Down Right", "Button.Up Right", "Button.Click Right",
		}, Rec.Events);
	}

	[Fact]
	public void WithTheEmulatorOffOrNoPadThePointerStaysAndTheTriggerClicksNothing()
	{
		Box("Button", 100f, 100f).AddComponent<Rec>();
		InLevelWithView();

		GamepadMouseEmulator.IsEnabled = false;
		_pad.rightTrigger.SetValue(1f);
		// With the emulator off, neither the stick nor the trigger has any effect.
		Frame(new Vector2(1f, 0f));
		GamepadMouseEmulator.IsEnabled = true;
		InputSystem.RemoveDevice(_pad);
		// With no pad, the emulator has no input to act on.
		Frame(new Vector2(1f, 0f));

		Assert.Equal(new Vector2(100f, 100f), Pointer);
		Assert.Empty(Rec.Events);
	}

	[Fact]
	public void HoldingRightTriggerWhileThePointerMovesDragsFromTheItemSourceAndDropsOnTheTargetUnderThePointer()
	{
		GameObject slot = Box("Slot", 100f, 100f);
		slot.AddComponent<ItemSlot>();
		// The icon child sits on top of the slot, so raycasts hit it, yet the events go to the
		// slot's handlers.
		Box("Icon", 100f, 100f, slot.transform);
		Box("Target", 140f, 100f).AddComponent<Rec>();
		InLevelWithView();

		_pad.rightTrigger.SetValue(1f);
		Frame(Vector2.zero);
		Frame(new Vector2(1f, 0f));
		// Moving with the trigger held begins the drag from the slot.
		Assert.Equal(new[] { "Slot.Down Left", "Slot.BeginDrag Slot" }, Rec.Events);
		Frame(new Vector2(1f, 0f));
		Frame(new Vector2(1f, 0f));
		_pad.rightTrigger.SetValue(0f);
		Frame(Vector2.zero);

		// The third eased step is 11.648 + 0.7 × 1.152 = 12.454 px, giving 133.06, inside the
		// target box that spans 130 to 150.
		Assert.Equal(133.06f, Pointer.x, 2);
		// Release ends the drag, drops on the target under the pointer, then releases the button.
		Assert.Equal(new[]
		{
			"Slot.Down Left", "Slot.BeginDrag Slot", "Slot.Drag", "Slot.Drag", "Slot.EndDrag",
			"Target.Drop Slot", "Slot.Up Left",
		}, Rec.Events);
	}

	[Fact]
	public void TheLeftStickScrollsWhatIsUnderThePointerOnlyPastTheScrollDeadZone()
	{
		Box("List", 100f, 100f).AddComponent<Rec>();
		InLevelWithView();

		foreach (float y in new[] { 0.3f, 1f, -1f })
		{
			_pad.leftStick.SetValue(new Vector2(0f, y));
			EngineLoop.Step(0.016f);
		}

		// 0.3 is inside the scroll dead zone, and full up and full down give scrolls of equal size
		// and opposite sign.
		Assert.Equal(new[] { "List.Scroll 3.84", "List.Scroll -3.84" }, Rec.Events);
	}

	[Fact]
	public void BClosesTheTopViewThenThePauseMenuAndASecondBWithinTheCooldownIsIgnored()
	{
		new GameObject("Player").AddComponent<CharacterInputControl>();
		View bag = OpenView("Bag");
		View map = OpenView("Map");
		EngineLoop.Run(11);

		_pad.buttonEast.Press();
		EngineLoop.Step();
		// B closes only the top view.
		Assert.Same(bag, View.ActiveView);
		Assert.False(map.gameObject.activeSelf);
		_pad.buttonEast.Press();
		EngineLoop.Step();
		// A second B on the next frame falls inside the cooldown and is ignored.
		Assert.Same(bag, View.ActiveView);

		EngineLoop.Run(10);
		_pad.buttonEast.Press();
		EngineLoop.Step();
		// Ten frames later B is accepted and closes the last view.
		Assert.Null(View.ActiveView);

		PauseMenu pause = new GameObject("PauseMenu").AddComponent<PauseMenu>();
		pause.Open();
		EngineLoop.Run(10);
		_pad.buttonEast.Press();
		EngineLoop.Step();
		// B hides the pause menu and goes back to gameplay mode.
		Assert.False(pause.Shown);
		Assert.Equal(InputMode.Gameplay, GamepadInputManager.CurrentMode);
	}

	[Fact]
	public void WhilePausedBClosesTheViewAndABTheCooldownLaterInRealTimeHidesThePauseMenu()
	{
		new GameObject("Player").AddComponent<CharacterInputControl>();
		PauseMenu pause = new GameObject("PauseMenu").AddComponent<PauseMenu>();
		EngineLoop.Run(11);
		PauseMenu.Toggle();
		OpenView("Map");

		_pad.buttonEast.Press();
		EngineLoop.Step();
		// While paused, B closes the view that is on top.
		Assert.Null(View.ActiveView);
		EngineLoop.Run(30);
		_pad.buttonEast.Press();
		EngineLoop.Step();
		// After 30 frames the next B hides the pause menu, so the cooldown runs on time that
		// advances during the pause.
		Assert.False(pause.Shown);
	}

	[Fact]
	public void OpeningAViewTurnsTheEmulatorOnWithOneCloseHelperAndClosingTheLastViewClearsTheFocus()
	{
		GamepadMouseEmulator.IsEnabled = false;
		View bag = OpenView("Bag");
		Assert.True(GamepadMouseEmulator.IsEnabled);
		// Turning the emulator on is also saved to PlayerPrefs.
		Assert.Equal(1, PlayerPrefs.GetInt("GamepadMouse_Enabled"));
		View map = OpenView("Map");
		// Two open views still leave a single close helper.
		Assert.Equal("GamepadUICloseHelper", Assert.Single(UnityEngine.Object.FindObjectsOfType<GamepadUICloseHelper>()).name);

		Focus focus = new Focus();
		FocusManager.SetFocus(focus);
		bag.Close();
		// Closing one of two views keeps the focus, and closing the last one clears it.
		Assert.Same(focus, FocusManager.CurrentFocus);
		map.Close();
		Assert.Null(FocusManager.CurrentFocus);
	}

	[Fact]
	public void ThePauseMenuSetsUiModeWithAHelperThatDrivesThePointerAndClosingGoesBackToGameplayWhenNoViewIsOpen()
	{
		GamepadMouseEmulator.IsEnabled = false;
		PauseMenu pause = new GameObject("PauseMenu").AddComponent<PauseMenu>();
		UIPanel other = new GameObject("Panel").AddComponent<UIPanel>();
		other.Open();
		// A plain UIPanel changes neither the mode nor the emulator, and adds no helper.
		Assert.Equal(InputMode.Gameplay, GamepadInputManager.CurrentMode);
		Assert.False(GamepadMouseEmulator.IsEnabled);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<PauseMenuGamepadHelper>());

		pause.Open();
		Assert.Equal(InputMode.UI, GamepadInputManager.CurrentMode);
		Assert.True(GamepadMouseEmulator.IsEnabled);
		PauseMenuGamepadHelper helper = Assert.Single(UnityEngine.Object.FindObjectsOfType<PauseMenuGamepadHelper>());
		Frame(Vector2.zero);
		Frame(new Vector2(1f, 0f));
		// From rest, the pause helper moves the pointer as the level driver does: 108.96 after one
		// full-stick frame.
		Assert.Equal(108.96f, Pointer.x, 3);

		other.Close();
		// Closing the other panel leaves the pause helper running.
		Assert.True(helper.gameObject.activeSelf);
		View view = OpenView("Map");
		pause.Close();
		// With a view still open, closing the pause menu deactivates the helper but keeps UI mode.
		Assert.False(helper.gameObject.activeSelf);
		Assert.Equal(InputMode.UI, GamepadInputManager.CurrentMode);
		view.Close();
		pause.Open();
		// Reopening the menu reactivates the same helper.
		Assert.True(helper.gameObject.activeSelf);
		pause.Close();
		Assert.Equal(InputMode.Gameplay, GamepadInputManager.CurrentMode);
		Frame(new Vector2(1f, 0f));
		// Back in gameplay with nothing driving it, the pointer stays where it was.
		Assert.Equal(108.96f, Pointer.x, 3);
	}

	[Fact]
	public void TheMainMenuDrivesThePointerInUiModeUntilItGoesAndThePadGoesOnFromTheShownTitle()
	{
		GamepadMouseEmulator.IsEnabled = false;
		MainMenu menu = new GameObject("MainMenu").AddComponent<MainMenu>();
		Frame(Vector2.zero);
		// The main menu on its own switches to UI mode and enables the emulator.
		Assert.Equal(InputMode.UI, GamepadInputManager.CurrentMode);
		Assert.True(GamepadMouseEmulator.IsEnabled);
		Frame(new Vector2(1f, 0f));
		Assert.Equal(108.96f, Pointer.x, 3);
		UnityEngine.Object.Destroy(menu.gameObject);
		// The mode returns to Gameplay as soon as the menu is destroyed, and the pointer then
		// stays put.
		Assert.Equal(InputMode.Gameplay, GamepadInputManager.CurrentMode);
		Frame(new Vector2(1f, 0f));
		Assert.Equal(108.96f, Pointer.x, 3);

		Title title = new GameObject("Title").AddComponent<Title>();
		EngineLoop.Step();
		title.StartTask();
		_pad.buttonSouth.Press();
		EngineLoop.Step();
		// A on the shown title continues once and keeps UI mode.
		Assert.Equal(InputMode.UI, GamepadInputManager.CurrentMode);
		Assert.Equal(1, title.ContinueCount);
		EngineLoop.Step();
		title.FadeGroup.Hide();
		_pad.buttonNorth.Press();
		EngineLoop.Step();
		// After the fade group is hidden, a press does not continue again.
		Assert.Equal(1, title.ContinueCount);
	}

	[Fact]
	public void LoadingASceneNeverWaitsForAClickToContinue()
	{
		SceneLoader loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
		loader.LoadScene("Base", true);

		Assert.Equal("Base", loader.LastSceneID);
		// The patch turns click-to-continue off and logs its notice at error level, which is why
		// the notice appears in _errors.
		Assert.False(loader.LastClickToContinue);
		Assert.Contains("[Patch_SceneLoader] Forcing clickToConinue to false - skipping click to continue", _errors);
	}
}
