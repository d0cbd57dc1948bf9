// Stand-in for the game's quests, scenes, gameplay views, pause state and level kind, as 021 reads them.
using System;
using System.Collections.Generic;
using Duckov.Quests;
using Duckov.Scenes;
using UnityEngine;

public partial class LevelManager
{
	public struct LevelInfo
	{
		public string sceneName;
	}

	public bool IsBaseLevel { get; set; }

	/// <summary>The scene the level was loaded from.</summary>
	public string SceneName { get; set; }

	public static LevelInfo GetCurrentLevelInfo() => new LevelInfo { sceneName = Instance == null ? null : Instance.SceneName };
}

public partial class GameManager : MonoBehaviour
{
	static GameManager()
	{
		EngineLoop.OnReset += () => Paused = false;
	}

	public static bool Paused { get; internal set; }
}

namespace Duckov.Scenes
{
	public partial class SceneInfoEntry
	{
		public string ID { get; set; }
	}

	public partial class MultiSceneCore : MonoBehaviour
	{
		public static MultiSceneCore Instance { get; private set; }

		public SceneInfoEntry SceneInfo { get; set; }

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
	}
}

namespace Duckov.UI
{
	public partial class View
	{
	}

	public partial class GameplayUIManager : MonoBehaviour
	{
		public static GameplayUIManager Instance { get; private set; }

		/// <summary>The gameplay view open now (inventory, map...), or null.</summary>
		public View ActiveView { get; set; }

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
	}
}

namespace Duckov.Quests
{
	public partial class QuestManager : MonoBehaviour
	{
		public static QuestManager Instance { get; private set; }

		public List<Quest> ActiveQuests { get; } = new List<Quest>();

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
	}

	public partial class Quest
	{
		public static event Action<Quest> onQuestStatusChanged;
		public static event Action<Quest> onQuestCompleted;

		public int ID { get; set; }
		public string DisplayName { get; set; }
		public bool Complete { get; private set; }
		public SceneInfoEntry RequireSceneInfo { get; set; }
		public List<Task> Tasks { get; } = new List<Task>();

		/// <summary>The game's status change (a task finished...): listeners hear it.</summary>
		public void NotifyStatusChanged() => onQuestStatusChanged?.Invoke(this);

		/// <summary>The game completes the quest: it leaves the active quests, then listeners hear it.</summary>
		public void CompleteQuest()
		{
			Complete = true;
			if (QuestManager.Instance != null)
			{
				QuestManager.Instance.ActiveQuests.Remove(this);
			}
			onQuestCompleted?.Invoke(this);
		}
	}

	public partial class Task
	{
		private bool finished;

		public int ID { get; set; }
		public string Description { get; set; }
		public bool Interactable { get; set; }
		public bool PossibleValidInteraction { get; set; }
		public bool NeedInspection { get; set; }
		public Quest Master { get; set; }

		public bool IsFinished() => finished;

		/// <summary>The task is done: its quest's status changes.</summary>
		public void Finish()
		{
			finished = true;
			Master?.NotifyStatusChanged();
		}
	}
}
