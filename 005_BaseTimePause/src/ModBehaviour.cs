/*
 * Freezes the game clock while the active scene's name contains "Base_SceneV2", and lets it run
 * normally elsewhere. Awake registers the single instance and listens for scene loads, which keep
 * isInBase current. Start checks the already-active scene and then finds Harmony and the game's
 * core assembly by name through reflection, patching GameClock.Update with a static prefix. Each
 * frame the prefix reads isInBase through the static instance; while it is true, Update is skipped
 * and only realTimePlayed advances, by unscaled frame time.
 */
using System;
using System.Reflection;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BaseTimePause
{
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        /// <summary>
        /// The static prefix has no other path to this object's state, so exactly one live copy is
        /// kept here.
        /// </summary>
        private static ModBehaviour instance;
        private bool isInBase;
        private bool patchApplied;
        /// <summary>
        /// Stays null if the field is not found; the prefix then still blocks Update but nothing
        /// advances.
        /// </summary>
        private FieldInfo realTimeField;
        /// <summary>
        /// Held as object because Harmony is only reached through reflection, never referenced at
        /// compile time.
        /// </summary>
        private object harmonyInstance;

        private const string HarmonyAssemblyName = "0Harmony";
        private const string CoreAssemblyName = "TeamSoda.Duckov.Core";
        private const string HarmonyId = "base.time.pause";

        private void Awake()
        {
            if (instance != null)
            {
                // Removes only this duplicate component; the registered instance keeps running.
                Destroy(this);
                return;
            }

            instance = this;
            // Keeps the object alive across scene loads so the subscription and the patch state
            // persist.
            DontDestroyOnLoad(gameObject);
            Debug.Log("[基地时间暂停] Mod loaded");
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void Start()
        {
            // sceneLoaded does not fire for a scene loaded before subscribing, so the current one
            // is checked directly.
            CheckCurrentScene();
            SetupHarmonyPatch();
        }

        private void OnDestroy()
        {
            // A duplicate destroyed in Awake must not clear the registered instance.
            if (instance == this) instance = null;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            CheckBaseStatus(scene.name);
        }

        private void CheckCurrentScene()
        {
            CheckBaseStatus(SceneManager.GetActiveScene().name);
        }

        private void CheckBaseStatus(string sceneName)
        {
            // Case-insensitive substring match, so "base_scenev2_night" also counts as the base.
            bool inBase = sceneName.Contains("Base_SceneV2", StringComparison.OrdinalIgnoreCase);

            // Logs only on an actual change, not on every scene load.
            if (isInBase == inBase) return;

            isInBase = inBase;
            Debug.Log("[基地时间暂停] " + (isInBase ? "进入基地 - 时间暂停" : "离开基地 - 时间恢复"));
        }

        private void SetupHarmonyPatch()
        {
            if (patchApplied) return;

            try
            {
                // 通过字符串比较Assembly名称，避免直接引用
                var harmonyAssembly = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => a.GetName().Name == HarmonyAssemblyName)
                    ?? Assembly.Load(HarmonyAssemblyName);

                var harmonyType = harmonyAssembly.GetType("HarmonyLib.Harmony");
                var harmonyMethodType = harmonyAssembly.GetType("HarmonyLib.HarmonyMethod");

                harmonyInstance = Activator.CreateInstance(harmonyType, HarmonyId);

                // 反射找到需要Patch的方法
                var updateMethod = FindGameClockUpdateMethod();
                // Returns before patchApplied is set; Start calls this only once, so there is no
                // retry.
                if (updateMethod == null)
                {
                    Debug.LogWarning("[基地时间暂停] 未找到 GameClock.Update 方法");
                    return;
                }

                realTimeField = FindRealTimeField(updateMethod.DeclaringType);

                // 找到Prefix方法
                var prefixMethodInfo = typeof(ModBehaviour).GetMethod("GameClockUpdatePrefix", BindingFlags.NonPublic | BindingFlags.Static);
                var prefixHarmonyMethod = Activator.CreateInstance(harmonyMethodType, prefixMethodInfo);

                // 应用Patch
                harmonyType.GetMethod("Patch", BindingFlags.Public | BindingFlags.Instance)
                    .Invoke(harmonyInstance, new object[] { updateMethod, prefixHarmonyMethod, null, null, null });

                patchApplied = true;
                Debug.Log("[基地时间暂停] Harmony patch applied successfully");
            }
            catch (Exception ex)
            {
                // On any failure patchApplied stays false and the mod only tracks and logs scene
                // changes.
                Debug.LogError($"[基地时间暂停] Harmony初始化失败: {ex}");
            }
        }

        private static MethodInfo FindGameClockUpdateMethod()
        {
            // 直接通过字符串比较Assembly名称
            var coreAssembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == CoreAssemblyName);

            // Unlike Harmony, there is no Assembly.Load fallback, so the core assembly must
            // already be loaded.
            if (coreAssembly == null) return null;

            // 类名 GameClock 是游戏源码里的真实类名，必须硬编码
            var gameClockType = coreAssembly.GetType("GameClock");

            // Update 是 Unity MonoBehaviour 标准方法名，语言无关
            return gameClockType?.GetMethod("Update",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        }

        private static FieldInfo FindRealTimeField(Type gameClockType)
        {
            // realTimePlayed 是游戏源码里的真实字段名，必须硬编码
            return gameClockType?.GetField("realTimePlayed",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        }

        // Harmony Prefix方法必须为static
        private static bool GameClockUpdatePrefix(object __instance)
        {
            var mod = instance;
            if (mod == null) return true;
            if (!mod.isInBase) return true;

            // 在基地里：只更新realTimePlayed，阻止原来Update的全部逻辑
            UpdateRealTimeOnly(__instance, mod.realTimeField);
            return false;
        }

        private static void UpdateRealTimeOnly(object gameClock, FieldInfo realTimeField)
        {
            if (realTimeField == null || gameClock == null) return;

            try
            {
                var currentValue = realTimeField.GetValue(gameClock);
                var deltaTime = Time.unscaledDeltaTime;

                // The field's runtime type picks the update. A float 10.0 with delta 0.016 becomes
                // 10.016; a double gets the float delta promoted; an int gains 1 per frame
                // regardless of delta. Other values are parsed from their text, and any exception
                // is discarded.
                switch (currentValue)
                {
                    case float floatValue:
                        realTimeField.SetValue(gameClock, floatValue + deltaTime);
                        break;
                    case double doubleValue:
                        realTimeField.SetValue(gameClock, doubleValue + deltaTime);
                        break;
                    case int intValue:
                        realTimeField.SetValue(gameClock, intValue + 1);
                        break;
                    default:
                        if (float.TryParse(currentValue?.ToString(), out var parsed))
                            realTimeField.SetValue(gameClock, parsed + deltaTime);
                        break;
                }
            }
            catch { }
        }
    }
}
