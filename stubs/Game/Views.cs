// Stand-in for the game's UI types the controller mods use: views, tooltips, panels, pause and main menus, title, scene loader, UI style.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ItemStatsSystem;
using TMPro;
using UnityEngine;

namespace Duckov.UI
{
	/// <summary>Open views form a stack; the active view is the one opened last and still open.</summary>
	public partial class View : ManagedUIElement
	{
		private static readonly List<View> s_Open = new List<View>();

		static View()
		{
			EngineLoop.OnReset += () => s_Open.Clear();
		}

		public static View ActiveView
		{
			get
			{
				s_Open.RemoveAll(v => v == null);
				return s_Open.Count > 0 ? s_Open[s_Open.Count - 1] : null;
			}
		}

		public override void Open()
		{
			s_Open.Remove(this);
			s_Open.Add(this);
			OnOpen();
			base.Open();
		}

		/// <summary>OnClose runs while the view is still the active one; it leaves the stack afterwards.</summary>
		public override void Close()
		{
			if (!s_Open.Contains(this))
			{
				return;
			}
			OnClose();
			s_Open.Remove(this);
			base.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void OnOpen()
		{
			gameObject.SetActive(true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void OnClose()
		{
			gameObject.SetActive(false);
		}
	}


	/// <summary>The item tooltip: the game calls SetupItem when the pointer rests on an item.</summary>
	public partial class ItemHoveringUI : MonoBehaviour
	{
		public static event Action<ItemHoveringUI, Item> onSetupItem;

		private RectTransform layoutParent;

		/// <summary>The tooltip's content column, where lines are laid out.</summary>
		public RectTransform LayoutParent => layoutParent;

		public Item Target { get; private set; }

		private void Awake()
		{
			layoutParent = new GameObject("Layout").AddComponent<RectTransform>();
			layoutParent.SetParent(transform, false);
		}

		public void SetupItem(Item item)
		{
			Target = item;
			onSetupItem?.Invoke(this, item);
		}
	}
}

namespace Duckov.MiniMaps.UI
{
	public partial class MiniMapView : Duckov.UI.View
	{
	}
}

namespace Duckov.UI.Animations
{
	public partial class FadeGroup : MonoBehaviour
	{
		public bool IsShown { get; private set; }

		public void Show() => IsShown = true;

		public void Hide() => IsShown = false;
	}
}

namespace Duckov.Utilities
{
	public static partial class GameplayDataSettings
	{
		public static UIStyleData UIStyle { get; } = new UIStyleData();

		public partial class UIStyleData
		{
			private TextMeshProUGUI templateTextUGUI;

			/// <summary>The text every UI line is cloned from; made on first use.</summary>
			public TextMeshProUGUI TemplateTextUGUI
			{
				get
				{
					if (templateTextUGUI == null)
					{
						templateTextUGUI = new GameObject("TemplateTextUGUI").AddComponent<TextMeshProUGUI>();
					}
					return templateTextUGUI;
				}
				set => templateTextUGUI = value;
			}
		}
	}
}

/// <summary>Marks the game's UI elements an item can be dragged from.</summary>
public interface IItemDragSource : UnityEngine.EventSystems.IEventSystemHandler
{
}

public partial class UIPanel : MonoBehaviour
{
	public bool IsOpen { get; private set; }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Open()
	{
		IsOpen = true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Close()
	{
		IsOpen = false;
	}
}

public partial class PauseMenu : UIPanel
{
	public static PauseMenu Instance { get; private set; }

	public bool Shown => IsOpen;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public static void Show()
	{
		if (Instance != null)
		{
			Instance.Open();
		}
	}

	/// <summary>Hides the menu; a paused game resumes, as with the toggle.</summary>
	public static void Hide()
	{
		if (GameManager.Paused)
		{
			Toggle();
		}
		else if (Instance != null)
		{
			Instance.Close();
		}
	}

	/// <summary>The game's pause toggle: pauses the game and shows the menu, or hides it and resumes; time stands still while paused.</summary>
	public static void Toggle()
	{
		GameManager.Paused = !GameManager.Paused;
		Time.timeScale = GameManager.Paused ? 0f : 1f;
		if (Instance == null)
		{
			return;
		}
		Instance.gameObject.SetActive(GameManager.Paused);
		if (GameManager.Paused)
		{
			Instance.Open();
		}
		else
		{
			Instance.Close();
		}
	}
}

public partial class MainMenu : MonoBehaviour
{
	public static MainMenu Instance { get; private set; }

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Awake()
	{
		Instance = this;
	}
}

/// <summary>The title screen: StartTask shows the "press to continue" group; ContinueTask goes on into the game.</summary>
public partial class Title : MonoBehaviour
{
	private Duckov.UI.Animations.FadeGroup fadeGroup;

	/// <summary>Stand-in: how many times the game went on from the title.</summary>
	public int ContinueCount { get; private set; }

	public Duckov.UI.Animations.FadeGroup FadeGroup => fadeGroup;

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Start()
	{
		if (fadeGroup == null)
		{
			fadeGroup = gameObject.AddComponent<Duckov.UI.Animations.FadeGroup>();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void StartTask()
	{
		if (fadeGroup != null)
		{
			fadeGroup.Show();
		}
	}

	private void ContinueTask()
	{
		ContinueCount++;
	}
}

public partial class SceneLoader : MonoBehaviour
{
	public static SceneLoader Instance { get; private set; }

	/// <summary>Stand-in: the arguments of the last load.</summary>
	public string LastSceneID { get; private set; }

	public bool LastClickToContinue { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void LoadScene(string sceneID, bool clickToConinue = false)
	{
		LastSceneID = sceneID;
		LastClickToContinue = clickToConinue;
	}
}
