/*
 * Tests the Zafkiel mod: a quest tracker overlay toggled with Period and a settings panel toggled
 * with Slash, both localised through I18nManager. The constructor sets a 1920x1080 screen, a
 * locked hidden cursor, a raid level, empty UI and quest managers, and the scene "Raid", and it
 * captures log messages. Tests add quests, call Start, then drive frames with Press and
 * EngineLoop.Step. The tracker's text, font size and panel size are checked against the quest
 * state and the screen size. Further tests check the settings panel's pausing, tabs, reset and
 * hotkey, and how the mod waits for and follows the game's localization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Duckov.Modding;
using Duckov.Quests;
using Duckov.Scenes;
using Duckov.UI;
using SodaCraft.Localizations;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Zafkiel.Features;
using Zafkiel.Utils;

public class ZafkielTests
{
	private readonly List<string> _log = new List<string>();
	private readonly LevelManager _level;
	private readonly GameplayUIManager _ui;
	private readonly QuestManager _quests;

	public ZafkielTests()
	{
		EngineLoop.Reset();
		Screen.width = 1920;
		Screen.height = 1080;
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		// Only the message text is kept, so settings log lines can be matched by prefix.
		Application.logMessageReceived += (m, _, _) => _log.Add(m);
		_level = new GameObject("level").AddComponent<LevelManager>();
		_level.IsRaidMap = true;
		_ui = new GameObject("ui").AddComponent<GameplayUIManager>();
		_quests = new GameObject("quests").AddComponent<QuestManager>();
		// The current scene is Raid, so a quest that requires the Farm scene counts as elsewhere.
		new GameObject("scene").AddComponent<MultiSceneCore>().SceneInfo = new SceneInfoEntry { ID = "Raid" };
	}

	/// <summary>
	/// Localization must be initialized before the step, since the mod waits for it. The one step
	/// lets the mod build its objects, and the ModBehaviour is returned for Deactivate.
	/// </summary>
	private static ModBehaviour Start()
	{
		LocalizationManager.Initialized = true;
		ModBehaviour mod = ModTest.Activate("Zafkiel");
		LocalizationManager.SetLanguage(SystemLanguage.English);
		EngineLoop.Step();
		return mod;
	}

	/// <summary>
	/// One frame after the press lets the mod's per-frame code see the key.
	/// </summary>
	private static void Press(KeyCode key)
	{
		Input.PressKey(key);
		EngineLoop.Step();
	}

	/// <summary>
	/// Task ids start at 1 and each task links back to its quest. Quests join ActiveQuests in the
	/// order they are added.
	/// </summary>
	private Quest AddQuest(int id, string name, params string[] tasks)
	{
		var quest = new Quest { ID = id, DisplayName = name };
		for (int i = 0; i < tasks.Length; i++)
		{
			quest.Tasks.Add(new Task { ID = i + 1, Description = tasks[i], Master = quest });
		}
		_quests.ActiveQuests.Add(quest);
		return quest;
	}

	/// <summary>
	/// GameObject.Find returns null when nothing matches, so Settings being null means the panel is
	/// closed. The properties built on TrackerCanvas need the canvas to exist.
	/// </summary>
	private static GameObject TrackerCanvas => GameObject.Find("Fenroza.QuestTrack.Canvas");
	private static TextMeshProUGUI TrackerText => TrackerCanvas.GetComponentInChildren<TextMeshProUGUI>();
	private static float PanelWidth => ((RectTransform)TrackerCanvas.transform.Find("Fenroza.QuestTrack.Panel")).sizeDelta.x;
	private static float PanelHeight => ((RectTransform)TrackerCanvas.transform.Find("Fenroza.QuestTrack.Panel")).sizeDelta.y;
	private static GameObject Settings => GameObject.Find("Kurumi.CoreSetting");
	private static string Title => Settings.GetComponentInChildren<TextMeshProUGUI>().text;

	[Fact]
	public void PeriodTogglesTheTrackerWhichShowsOnlyInARaidOrTheBaseWithNoViewOpen()
	{
		Start();
		// The tracker stays hidden until the first Period press.
		Assert.False(QuestTracker.Instance.Visible);
		Press(KeyCode.Period);
		Assert.True(QuestTracker.Instance.Visible);

		// An open view hides the tracker even in a raid.
		_ui.ActiveView = new GameObject("inventory").AddComponent<View>();
		EngineLoop.Step();
		Assert.False(QuestTracker.Instance.Visible);
		_ui.ActiveView = null;
		// The tracker stays hidden on a map that is neither raid nor base, and shows again in the
		// base.
		_level.IsRaidMap = false;
		EngineLoop.Step();
		Assert.False(QuestTracker.Instance.Visible);
		_level.IsBaseLevel = true;
		EngineLoop.Step();
		Assert.True(QuestTracker.Instance.Visible);

		Press(KeyCode.Period);
		Assert.False(QuestTracker.Instance.Visible);
	}

	[Fact]
	public void TrackerListsOpenQuestsWithTheirUnfinishedTasks()
	{
		// Quest 1 keeps only its unfinished task. Quest 2 is completed yet still active, so it is
		// left out. Quest 3's only task is interactable, so nothing of it shows. Quest 4 is listed
		// whole.
		AddQuest(1, "Find the cat", "Look in the box", "Check the roof").Tasks[0].Finish();
		Quest done = AddQuest(2, "Done", "Anything");
		done.CompleteQuest();
		_quests.ActiveQuests.Add(done);
		Task interactable = AddQuest(3, "Talk", "Talk to the trader").Tasks[0];
		interactable.Interactable = interactable.PossibleValidInteraction = true;
		AddQuest(4, "Fix the radio", "Find a battery");
		Start();
		Press(KeyCode.Period);
		Assert.Equal("Find the cat\n - Check the roof\nFix the radio\n - Find a battery", TrackerText.text);
	}

	[Fact]
	public void QuestOrderStaysFirstSeenOtherScenesShowOnlyInTheBaseAndNoneShowsAPlaceholder()
	{
		AddQuest(1, "A", "a");
		AddQuest(2, "Farm", "Water the crops").RequireSceneInfo = new SceneInfoEntry { ID = "Farm" };
		AddQuest(3, "B", "b");
		Start();
		Press(KeyCode.Period);
		Assert.Equal("A\n - a\nB\n - b", TrackerText.text);

		// Reversing the list does not reorder A and B. Farm, first seen once the base allows it,
		// is added after them.
		_quests.ActiveQuests.Reverse();
		_level.IsBaseLevel = true;
		EngineLoop.Step(1.6f);
		Assert.Equal("A\n - a\nB\n - b\nFarm\n - Water the crops", TrackerText.text);

		// An empty quest list shows a fixed placeholder line instead of nothing.
		_quests.ActiveQuests.Clear();
		EngineLoop.Step(0.6f);
		Assert.Equal("（无任务）", TrackerText.text);
	}

	[Fact]
	public void ListStopsAt65PercentOfTheScreenAndTextFollowsTheScreenWidth()
	{
		AddQuest(1, "Q1", new string('x', 100));
		AddQuest(2, "Q2", "b");
		AddQuest(3, "Q3", "c");
		AddQuest(4, "Q4", "d");
		// At a height of 200 only Q1 with its 100-character task fits. The other three are summed
		// up in one trailing line.
		Screen.height = 200;
		Start();
		Press(KeyCode.Period);
		Assert.Equal($"Q1\n - {new string('x', 100)}\n... 3 more quests", TrackerText.text);
		Assert.Equal(20f, TrackerText.fontSize);
		// Expected panel widths are 370 here, 513 at 2560x1440 and 238 at 1280 wide. Font sizes
		// are 20, 22 and 18.
		Assert.Equal(15 * 22 + 40, PanelWidth);

		Screen.width = 2560;
		Screen.height = 1440;
		EngineLoop.Step(1.6f);
		// At 1440 tall all four quests fit, so the list ends with Q4.
		Assert.EndsWith("Q4\n - d", TrackerText.text);
		Assert.Equal(22f, TrackerText.fontSize);
		Assert.Equal(43 * 11 + 40, PanelWidth);

		Screen.width = 1280;
		EngineLoop.Step(1.6f);
		Assert.Equal(18f, TrackerText.fontSize);
		Assert.Equal(22 * 9 + 40, PanelWidth);
	}

	[Fact]
	public void AfterAResolutionChangeThePanelIsSizedForTheNewFontSize()
	{
		for (int i = 1; i <= 7; i++) AddQuest(i, "Q" + i, "t");
		Screen.width = 2000;
		Start();
		Press(KeyCode.Period);
		Screen.width = 3000;
		EngineLoop.Step(1.6f);
		Assert.Equal(22f, TrackerText.fontSize);
		// After widening to 3000 the text's preferred height must fit within the panel height less
		// 40, so the panel was resized for the 22pt font.
		Assert.InRange(TrackerText.preferredHeight, 1f, PanelHeight - 40);
	}

	[Fact]
	public void TrackerRefreshesEveryHalfSecondAndAtOnceOnQuestEventsOrAScreenChange()
	{
		Quest first = AddQuest(1, "A", "a", "b", "c");
		Quest second = AddQuest(2, "B", "d");
		Start();
		Press(KeyCode.Period);
		first.Tasks[1].Interactable = first.Tasks[1].PossibleValidInteraction = true;
		// A tenth of a second is too soon for the timed refresh, so task b still shows. By 0.6 s
		// it has gone.
		EngineLoop.Step(0.1f);
		Assert.Equal("A\n - a\n - b\n - c\nB\n - d", TrackerText.text);
		EngineLoop.Step(0.5f);
		Assert.Equal("A\n - a\n - c\nB\n - d", TrackerText.text);

		// Finishing a task or completing a quest updates the text within one frame, without
		// waiting for the timer.
		first.Tasks[0].Finish();
		EngineLoop.Step();
		Assert.Equal("A\n - c\nB\n - d", TrackerText.text);
		second.CompleteQuest();
		EngineLoop.Step();
		Assert.Equal("A\n - c", TrackerText.text);
		// A screen change alone resizes the font at once.
		Screen.width = 2560;
		EngineLoop.Step();
		Assert.Equal(22f, TrackerText.fontSize);
	}

	[Fact]
	public void SlashOpensTheSettingsPausedWithAFreeCursorAndEscapeClosesThem()
	{
		// The pause menu must stay inactive, so the settings panel pauses the game without opening
		// it.
		var pauseMenu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
		pauseMenu.gameObject.SetActive(false);
		Start();
		Assert.Null(Settings);

		Press(KeyCode.Slash);
		Assert.NotNull(Settings);
		Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
		Assert.True(GameManager.Paused);
		Assert.False(pauseMenu.gameObject.activeSelf);

		Press(KeyCode.Escape);
		Assert.Null(Settings);
		Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
		Assert.False(GameManager.Paused);
		// Two presses open and then close the panel again.
		Press(KeyCode.Slash);
		Press(KeyCode.Slash);
		Assert.Null(Settings);
	}

	[Fact]
	public void SettingsTabsSwitchPagesControlsLogResetRestoresAndTheHotkeyCanChange()
	{
		Start();
		Press(KeyCode.Slash);
		// Tab buttons are found by their GameObject names. Showing one tab's content removes the
		// other tab's content.
		GameObject.Find("高级设置").GetComponent<Button>().onClick.Invoke();
		Assert.Null(GameObject.Find("FirstTabContent"));
		Assert.NotNull(GameObject.Find("SecondTabContent"));
		GameObject.Find("主要设置").GetComponent<Button>().onClick.Invoke();
		GameObject first = GameObject.Find("FirstTabContent");
		Assert.Null(GameObject.Find("SecondTabContent"));

		Toggle feature = first.GetComponentInChildren<Toggle>();
		Slider volume = first.GetComponentInChildren<Slider>();
		feature.isOn = false;
		volume.value = 30f;
		// The first tab's button is the reset. It restores the slider to 50 and the toggle to on.
		first.GetComponentInChildren<Button>().onClick.Invoke();
		Assert.Equal((50f, true), (volume.value, feature.isOn));
		// Substring(12) strips the "[KurumiMod] " prefix. Reset logs the click first, then the
		// slider's change, then the toggle's.
		Assert.Equal(new[] { "Toggle changed: False", "Slider changed: 30", "Reset button clicked", "Slider changed: 50", "Toggle changed: True" },
			_log.Where(l => l.StartsWith("[KurumiMod] ")).Select(l => l.Substring(12)).TakeLast(5));

		// After rebinding to F1, Slash no longer opens the panel but F1 does.
		CoreSetting.Instance.SetToggleHotkey(Key.F1);
		Press(KeyCode.Escape);
		Press(KeyCode.Slash);
		Assert.Null(Settings);
		Press(KeyCode.F1);
		Assert.NotNull(Settings);
	}

	[Fact]
	public void ModStartsOnceLocalisationIsUpAndFollowsTheGameLanguage()
	{
		// The tracker appears only on a step after Initialized turns true.
		LocalizationManager.Initialized = false;
		ModBehaviour mod = ModTest.Activate("Zafkiel");
		EngineLoop.Step();
		Assert.Null(Object.FindObjectOfType<QuestTracker>());
		LocalizationManager.Initialized = true;
		EngineLoop.Step();
		Assert.NotNull(Object.FindObjectOfType<QuestTracker>());

		LocalizationManager.SetLanguage(SystemLanguage.Chinese);
		Assert.Equal("zh-cn", I18nManager.Instance.CurrentLanguage);
		Press(KeyCode.Slash);
		Assert.Equal("模组设置", Title);
		// GetText returns the raw template with its {0} slot for the count.
		Assert.Equal("……还有 {0} 个任务", I18nManager.Instance.GetText("QuestTracker.MoreQuest"));

		LocalizationManager.SetLanguage(SystemLanguage.English);
		// Two presses close the panel and reopen it, so the title is rebuilt in English.
		Press(KeyCode.Slash);
		Press(KeyCode.Slash);
		Assert.Equal("Mod Settings", Title);
		LocalizationManager.SetLanguage(SystemLanguage.Chinese);
		// Dutch falls back to en even right after Chinese, and an unknown key returns the key
		// itself.
		LocalizationManager.SetLanguage(SystemLanguage.Dutch);
		Assert.Equal("en", I18nManager.Instance.CurrentLanguage);
		Assert.Equal("no.such.key", I18nManager.Instance.GetText("no.such.key"));

		// Deactivation removes the settings panel.
		ModLoader.Deactivate(mod);
		Assert.Null(Object.FindObjectOfType<CoreSetting>());
	}

	[Fact]
	public void ModStartsInTheLanguageTheGameAlreadyUses()
	{
		// Clearing the private static _instance makes the next I18nManager.Instance a fresh
		// manager.
		typeof(I18nManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		LocalizationManager.Initialized = true;
		LocalizationManager.SetLanguage(SystemLanguage.English);
		ModTest.Activate("Zafkiel");
		EngineLoop.Step();
		Press(KeyCode.Slash);
		Assert.Equal("Mod Settings", Title);
		LocalizationManager.SetLanguage(SystemLanguage.Chinese);
		Assert.Equal("zh-cn", I18nManager.Instance.CurrentLanguage);
	}

	[Fact]
	public void LanguageManagerMadeBeforeLocalisationFollowsTheLanguageTheGameSetsLater()
	{
		typeof(I18nManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		LocalizationManager.Initialized = false;
		// A manager made before initialization reports en, then follows the language the game sets
		// later.
		Assert.Equal("en", I18nManager.Instance.CurrentLanguage);
		LocalizationManager.Initialized = true;
		LocalizationManager.SetLanguage(SystemLanguage.Chinese);
		Assert.Equal("zh-cn", I18nManager.Instance.CurrentLanguage);
	}
}
