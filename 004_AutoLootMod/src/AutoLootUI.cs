/*
 * Runs an in-game IMGUI settings window for the auto-loot mod, and its controls write directly
 * into the shared config object. Initialize creates the localizer, seeds the numeric text buffers
 * and scans the game's item catalogue into ItemInfo rows. Toggle opens the window and serialises
 * the config to JSON as a snapshot; closing compares a fresh serialisation with it and asks
 * through a dialog before saving through the mod. OnGUI captures hotkey rebinds, scales every
 * drawn element by a GUI matrix and draws one of three tabs. The item tab filters, sorts and pages
 * the rows and moves type IDs between the whitelist and blacklist. Import, clipboard import and
 * reset make the window re-adopt the mod's config, take a new snapshot and reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Duckov.Utilities;
using ItemStatsSystem;
using UnityEngine;
using Newtonsoft.Json;

namespace AutoLootMod
{
    /// <summary>
    /// Initialize must run before Toggle, because Toggle and every drawing method read config, loc
    /// and modBehaviour, and only Initialize sets them.
    /// </summary>
    public class AutoLootUI : MonoBehaviour
    {
        /// <summary>
        /// Used to save, export, import and reset, and to read the config back after those calls
        /// replace it.
        /// </summary>
        private ModBehaviour modBehaviour;
        /// <summary>
        /// Holds the reference handed to Initialize or UseModConfig. Every toggle, slider and list
        /// button writes into this object immediately, and saving is a separate step.
        /// </summary>
        private AutoLootConfig config;
        /// <summary>
        /// Base folder for the localizer and for export and import file names. It falls back to the
        /// game's data folder plus Mods/AutoLootMod when the mod info has no path.
        /// </summary>
        private string modPath;

        /// <summary>
        /// Gates OnGUI completely. Only Toggle sets it to true, and the close paths (direct close,
        /// dialog save, dialog discard) set it to false.
        /// </summary>
        private bool isVisible = false;
        /// <summary>
        /// Stored in unscaled GUI units, because OnGUI draws the window under a scaling matrix.
        /// GUI.Window returns the dragged rectangle each call, so assigning it back keeps the
        /// window where the user moved it.
        /// </summary>
        private Rect windowRect = new Rect(100, 100, 700, 750);
        /// <summary>
        /// One scroll offset is shared by all three tabs' scroll views, so switching tabs carries
        /// over the offset of the tab that was showing.
        /// </summary>
        private Vector2 scrollPosition = Vector2.zero;

        // 多语言支持
        private UILocalizer loc;

        /// <summary>
        /// Index into tabNames. The switch in DrawWindow maps 0, 1 and 2 to the basic, item filter
        /// and advanced tabs.
        /// </summary>
        private int selectedTab = 0;
        /// <summary>
        /// Rebuilt by RefreshUILanguage on every language change, so its order must match the
        /// switch in DrawWindow.
        /// </summary>
        private string[] tabNames;

        // 配置快照 - 用于检测是否有未保存的更改
        private string configSnapshot = "";

        // 确认对话框
        private bool showConfirmDialog = false;
        /// <summary>
        /// Text shown in the confirmation dialog, set together with confirmAction and
        /// showConfirmDialog by whichever button raised the dialog.
        /// </summary>
        private string confirmMessage = "";
        /// <summary>
        /// Invoked by the dialog's first button. TryCloseUI, clipboard import and reset each
        /// overwrite it, so only the action stored last can run.
        /// </summary>
        private Action confirmAction;

        // 物品显示相关
        private string searchText = "";
        /// <summary>
        /// One row per catalogue entry that has a prefab, sorted by name. LoadAllItems rebuilds it
        /// whenever the window opens, items are reloaded, or a config is imported or reset.
        /// </summary>
        private List<ItemInfo> allItems = new List<ItemInfo>();
        /// <summary>
        /// Subset of allItems after the search, type and list-status filters, in the current sort
        /// order. Paging and the bulk page buttons index into this list.
        /// </summary>
        private List<ItemInfo> filteredItems = new List<ItemInfo>();
        /// <summary>
        /// Zero-based. The page label adds one for display.
        /// </summary>
        private int currentPage = 0;
        /// <summary>
        /// No control changes this, so pages always hold twenty rows.
        /// </summary>
        private int itemsPerPage = 20;
        /// <summary>
        /// Recomputed from filteredItems every time the item tab is drawn.
        /// </summary>
        private int totalPages = 1;
        /// <summary>
        /// 0 all, 1 whitelist only, 2 blacklist only, 3 neither, in the order of filterTypes and
        /// the switch in FilterItems.
        /// </summary>
        private int filterTypeIndex = 0;
        /// <summary>
        /// Labels for filterTypeIndex, rebuilt by RefreshUILanguage.
        /// </summary>
        private string[] filterTypes;
        /// <summary>
        /// 0 name, 1 quality, 2 value, 3 type ID, matching sortTypes and the cases in SortItems.
        /// </summary>
        private int sortTypeIndex = 0;
        /// <summary>
        /// Labels for sortTypeIndex, rebuilt by RefreshUILanguage.
        /// </summary>
        private string[] sortTypes;

        // 物品类型过滤
        private int itemTypeFilterIndex = 0;
        /// <summary>
        /// Eleven labels. Index 0 means no type filter, and indexes 1 to 10 are the categories
        /// tested by MatchesItemType.
        /// </summary>
        private string[] itemTypeFilters;

        // 配置管理相关
        private string exportFileName = "AutoLootConfig_Export.json";
        /// <summary>
        /// Combined with modPath when importing. By Path.Combine's rules, an absolute path typed
        /// here replaces modPath entirely.
        /// </summary>
        private string importFilePath = "";
        /// <summary>
        /// Result text from the caliber, tag, import, export and reset actions, shown near the
        /// bottom of the advanced tab until another action overwrites it.
        /// </summary>
        private string statusMessage = "";

        // 简化模式设置 - 文本输入缓存
        private string simplifiedMinValueInput = "";
        /// <summary>
        /// The numeric text buffers are kept apart from the config so that half-typed or unparsable
        /// text survives between GUI calls. The config keeps the last value that parsed.
        /// </summary>
        private string simplifiedMaxValueInput = "";

        // 自定义标签管理 - 添加新标签的输入框
        private string newCustomTagInput = "";

        // 口径黑名单管理 - 记录游戏中所有子弹的口径，添加新口径的输入框
        private HashSet<string> allAmmoCalibers = new HashSet<string>();
        /// <summary>
        /// Cleared after a successful add, and kept as typed when the caliber is already listed.
        /// </summary>
        private string newCaliberInput = "";

        // 数值输入框相关
        private string minWeaponValueInput = "";
        /// <summary>
        /// Mirrors MinArmorValue. The slider handler rewrites it when the slider moves.
        /// </summary>
        private string minArmorValueInput = "";
        /// <summary>
        /// Mirrors MinValuableItemValue, under the same text and slider handling.
        /// </summary>
        private string minValuableItemValueInput = "";
        /// <summary>
        /// Mirrors MinAmmoQuality, whose parsed value is clamped to 0 to 6.
        /// </summary>
        private string minAmmoQualityInput = "";
        /// <summary>
        /// Mirrors MaxItemValue. Only floored at zero when typed.
        /// </summary>
        private string maxItemValueInput = "";

        // 快捷键设置状态
        private bool isSettingToggleKey = false;
        /// <summary>
        /// At most one of the two rebind flags is set at a time, because each Change button clears
        /// the other flag.
        /// </summary>
        private bool isSettingUIKey = false;

        /// <summary>
        /// Order matters here: loc must exist before RefreshUILanguage, which returns early without
        /// it, and the label arrays it builds must exist before any tab is drawn.
        /// </summary>
        public void Initialize(ModBehaviour mod, AutoLootConfig cfg)
        {
            modBehaviour = mod;
            config = cfg;
            // For example, an empty info path gives <dataPath>/Mods/AutoLootMod.
            modPath = string.IsNullOrEmpty(modBehaviour.info.path)
                ? Path.Combine(Application.dataPath, "Mods", "AutoLootMod")
                : modBehaviour.info.path;

            // 初始化多语言支持
            loc = new UILocalizer(modPath);
            // A language switch rebuilds the tab, filter, sort and type label arrays in place.
            // OnDestroy releases this subscription.
            loc.OnLanguageChanged += RefreshUILanguage;

            // 初始化标签页名称
            RefreshUILanguage();

            // Seeds every numeric text buffer from the config, so the fields open showing the
            // stored values.
            UseModConfig(config);

            // 应用UI缩放
            ApplyUIScale();

            // 加载所有物品
            LoadAllItems();
        }

        /// <summary>
        /// Takes up the config and seeds the text inputs from it. Import and reset replace the mod's
        /// config object, so the window calls this again with the one in force.
        /// </summary>
        private void UseModConfig(AutoLootConfig cfg)
        {
            config = cfg;

            // 初始化数值输入框
            minWeaponValueInput = config.MinWeaponValue.ToString();
            minArmorValueInput = config.MinArmorValue.ToString();
            minValuableItemValueInput = config.MinValuableItemValue.ToString();
            minAmmoQualityInput = config.MinAmmoQuality.ToString();
            maxItemValueInput = config.MaxItemValue.ToString();

            // 初始化简化模式输入框
            simplifiedMinValueInput = config.SimplifiedMinValue.ToString();
            simplifiedMaxValueInput = config.SimplifiedMaxValue.ToString();
        }

        /// <summary>
        /// Makes two passes over the game's item catalogue. The first builds name-sorted rows with
        /// tags and list flags; the second collects every ammunition caliber. Everything runs
        /// inside one try block, so an exception part-way is only logged, and allItems may then
        /// hold a partial list.
        /// </summary>
        private void LoadAllItems()
        {
            try
            {
                allItems.Clear();

                // If the catalogue instance is missing, no rows are built and the lists end up
                // empty.
                if (ItemAssetsCollection.Instance != null)
                {
                    foreach (var entry in ItemAssetsCollection.Instance.entries)
                    {
                        // Entries that are null or have no prefab never become rows.
                        if (entry != null && entry.prefab != null)
                        {
                            // The list flags are read from the config at load time. FilterItems
                            // refreshes them later for the rows it keeps.
                            var itemInfo = new ItemInfo
                            {
                                TypeID = entry.typeID,
                                Name = entry.prefab.DisplayName,
                                Quality = entry.prefab.Quality,
                                Value = entry.prefab.Value,
                                IsWhitelisted = config.WhitelistedItemTypeIDs.Contains(entry.typeID),
                                IsBlacklisted = config.BlacklistedItemTypeIDs.Contains(entry.typeID)
                            };

                            // 获取标签（使用 TagCollection 的枚举器）
                            if (entry.prefab.Tags != null)
                            {
                                // Tags are stored by name only, and null tags are skipped.
                                // MatchesItemType and the search both compare against these names.
                                foreach (var tag in entry.prefab.Tags)
                                {
                                    if (tag != null)
                                    {
                                        itemInfo.Tags.Add(tag.name);
                                    }
                                }
                            }

                            allItems.Add(itemInfo);
                        }
                    }
                }

                // 默认按名称排序
                allItems = allItems.OrderBy(i => i.Name).ToList();
                // The filtered list starts as a copy of all rows. Toggle and the reload button
                // follow this call with FilterItems to reapply the active search and filters.
                filteredItems = new List<ItemInfo>(allItems);

                // 收集游戏中所有子弹的口径
                allAmmoCalibers.Clear();
                foreach (var entry in ItemAssetsCollection.Instance.entries)
                {
                    if (entry != null && entry.prefab != null)
                    {
                        // 检查是否是子弹
                        var tags = entry.prefab.Tags;
                        // An entry counts as ammunition when any of its tag names is exactly
                        // Bullet or Ammo.
                        if (tags != null && tags.Any(tag => tag != null && (tag.name == "Bullet" || tag.name == "Ammo")))
                        {
                            // 获取口径
                            string caliber = entry.prefab.Constants.GetString("Caliber", "");
                            // An empty Caliber constant is skipped, and the HashSet keeps each
                            // caliber once however many bullets share it.
                            if (!string.IsNullOrEmpty(caliber))
                            {
                                allAmmoCalibers.Add(caliber);
                            }
                        }
                    }
                }

                if (config.EnableDebugLog)
                {
                    Debug.Log($"[AutoLootMod] 已加载 {allItems.Count} 个物品，发现 {allAmmoCalibers.Count} 种子弹口径");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without the stack trace.
                Debug.LogError($"[AutoLootMod] 加载物品列表时出错: {ex.Message}");
            }
        }

        /// <summary>
        /// The same call opens and closes the window. Opening takes the snapshot before anything
        /// can change the config, so later edits are measured against the state the user saw on
        /// opening.
        /// </summary>
        public void Toggle()
        {
            if (!isVisible)
            {
                // UI打开时
                isVisible = true;
                // 保存配置快照，用于检测更改
                SaveConfigSnapshot();
                // 刷新物品列表
                LoadAllItems();
                // Reapplies the current search, type, status and sort to the fresh rows, and
                // returns to page 0.
                FilterItems();
            }
            else
            {
                // UI关闭时，检查是否有未保存的更改
                TryCloseUI();
            }
        }

        private void SaveConfigSnapshot()
        {
            // Uses Json.NET's default settings. Any serialised field of the config counts towards
            // the comparison.
            configSnapshot = Newtonsoft.Json.JsonConvert.SerializeObject(config);
        }

        private bool HasUnsavedChanges()
        {
            string currentSnapshot = Newtonsoft.Json.JsonConvert.SerializeObject(config);
            // Compares serialised values only. Switching a toggle off and back on gives identical
            // JSON, so the window then closes without asking.
            return currentSnapshot != configSnapshot;
        }

        /// <summary>
        /// With pending changes the window stays open and the dialog takes over. Without them it
        /// hides at once.
        /// </summary>
        private void TryCloseUI()
        {
            if (HasUnsavedChanges())
            {
                // 有未保存的更改，显示确认对话框
                showConfirmDialog = true;
                confirmMessage = loc.Get("UnsavedChanges");
                // Runs only if the user picks the dialog's first button. It saves through the mod,
                // re-snapshots and hides the window.
                confirmAction = () =>
                {
                    // 用户选择保存
                    modBehaviour.SaveConfig();
                    // The new snapshot makes the saved state the baseline, so reopening or closing
                    // again does not prompt.
                    SaveConfigSnapshot();
                    isVisible = false;
                    if (config.EnableDebugLog)
                    {
                        Debug.Log("[AutoLootMod] UI已关闭，配置已保存");
                    }
                };
            }
            else
            {
                // 无未保存的更改，直接关闭
                isVisible = false;
            }
        }

        /// <summary>
        /// The game's static language event keeps the localizer alive, so its finalizer never runs;
        /// the subscription is released when the window is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            loc?.UnsubscribeFromLanguageChanges();
        }

        /// <summary>
        /// Unity calls this once per GUI event, several times a frame. Key capture comes before
        /// drawing so that a captured key is consumed before any text field can receive it.
        /// </summary>
        private void OnGUI()
        {
            if (!isVisible) return;

            // 捕获快捷键设置
            if (Event.current.type == EventType.KeyDown)
            {
                // Keys are captured only while a rebind is pending. Otherwise key events pass
                // through to the controls.
                if (isSettingToggleKey || isSettingUIKey)
                {
                    // 使用 Unity 的键盘快捷键系统 - 支持所有按键组合
                    var keyCode = Event.current.keyCode;

                    // 忽略空键、ESC键和鼠标左右键
                    if (keyCode != KeyCode.None &&
                        keyCode != KeyCode.Escape &&
                        keyCode != KeyCode.Mouse0 &&
                        keyCode != KeyCode.Mouse1)
                    {
                        // A key equal to the other hotkey is refused with an optional warning. The
                        // flag stays set so the next key press is tried instead, and the event is
                        // still consumed. Escape cancels both rebinds, while None and the two main
                        // mouse buttons are ignored without consuming the event.
                        if (isSettingToggleKey)
                        {
                            // 检查是否是UI快捷键
                            if (keyCode == config.UIKey)
                            {
                                if (config.EnableDebugLog)
                                {
                                    Debug.LogWarning($"[AutoLootMod] 该快捷键已被UI快捷键使用");
                                }
                            }
                            else
                            {
                                // Takes effect in the config immediately, and is persisted only by
                                // a later save.
                                config.ToggleKey = keyCode;
                                isSettingToggleKey = false;
                                if (config.EnableDebugLog)
                                {
                                    Debug.Log($"[AutoLootMod] 切换开关快捷键已设置为: {keyCode}");
                                }
                            }
                        }
                        else if (isSettingUIKey)
                        {
                            // 检查是否是切换开关快捷键
                            if (keyCode == config.ToggleKey)
                            {
                                if (config.EnableDebugLog)
                                {
                                    Debug.LogWarning($"[AutoLootMod] 该快捷键已被切换开关快捷键使用");
                                }
                            }
                            else
                            {
                                config.UIKey = keyCode;
                                isSettingUIKey = false;
                                if (config.EnableDebugLog)
                                {
                                    Debug.Log($"[AutoLootMod] 打开UI快捷键已设置为: {keyCode}");
                                }
                            }
                        }
                        // Consuming the event stops the window's controls from also reacting to
                        // the key in this GUI pass.
                        Event.current.Use();
                    }
                    else if (keyCode == KeyCode.Escape)
                    {
                        isSettingToggleKey = false;
                        isSettingUIKey = false;
                        // Escape clears both flags, so it works whichever rebind was pending.
                        Event.current.Use();
                    }
                }
            }

            // 设置GUI样式
            GUI.skin.window.fontSize = 16;
            // These font sizes are written into the active skin's styles and, unlike the colours
            // and the matrix, are not restored afterwards.
            GUI.skin.button.fontSize = 14;
            GUI.skin.label.fontSize = 14;
            GUI.skin.toggle.fontSize = 14;

            // 保存原始GUI状态
            var originalColor = GUI.color;
            var originalBackgroundColor = GUI.backgroundColor;
            // Colours and the matrix are saved so they can be put back after the window is drawn,
            // leaving other IMGUI code unaffected.
            var originalMatrix = GUI.matrix;

            // 设置 UI 样式
            GUI.color = new Color(1, 1, 1, 1);
            // Background tint for the window and its controls until the original colour is
            // restored below.
            GUI.backgroundColor = new Color(0.2f, 0.2f, 0.2f, 1f);

            // 应用UI缩放 - 使用矩阵变换确保所有文字和元素都被缩放
            float scale = Mathf.Clamp(config.UIScale, 0.5f, 2.0f);
            // The scale is clamped to 0.5 to 2 and applied from the screen origin, so position and
            // size both grow. At 1.5 the window stored at (100, 100) with size 700 by 750 appears
            // at (150, 150) and measures 1050 by 1125 pixels.
            GUI.matrix = Matrix4x4.TRS(
                Vector3.zero,
                Quaternion.identity,
                new Vector3(scale, scale, 1)
            );

            // 绘制窗口
            windowRect = GUI.Window(12345, windowRect, DrawWindow, loc.Get("WindowTitle"));

            // 恢复矩阵
            GUI.matrix = originalMatrix;

            // 恢复原始颜色
            GUI.color = originalColor;
            // Restored before the dialog so it draws with the default tint.
            GUI.backgroundColor = originalBackgroundColor;

            // 绘制确认对话框（也应用缩放）
            if (showConfirmDialog)
            {
                // The dialog is drawn after the main window under the same scale, so it appears in
                // front, and its sizes stay in the same units as the window.
                GUI.matrix = Matrix4x4.TRS(
                    Vector3.zero,
                    Quaternion.identity,
                    new Vector3(scale, scale, 1)
                );
                // The scale is passed in so the dialog can convert the screen size into scaled
                // units.
                DrawConfirmDialog(scale);
                // The matrix is reset again so nothing drawn after this component inherits the
                // scale.
                GUI.matrix = originalMatrix;
            }
        }

        /// <summary>
        /// A full-screen box dims the background, and the dialog is centred at 400 by 150. The
        /// matrix is scaled while they are drawn, so the screen size is divided by the scale to
        /// keep the box on the screen and the dialog at its centre.
        /// </summary>
        private void DrawConfirmDialog(float scale)
        {
            // For example, a 1920 by 1080 screen at scale 2 becomes 960 by 540 units, which puts
            // the dialog's corner at (280, 195).
            float screenWidth = Screen.width / scale, screenHeight = Screen.height / scale;

            // 遮罩背景
            GUI.Box(new Rect(0, 0, screenWidth, screenHeight), "", GUI.skin.box);

            // 确认对话框窗口
            Rect dialogRect = new Rect(screenWidth / 2 - 200, screenHeight / 2 - 75, 400, 150);
            // Uses a different window ID from the main window, 12346 against 12345, so IMGUI keeps
            // the two windows apart.
            GUI.Window(12346, dialogRect, (id) =>
            {
                GUILayout.BeginVertical();
                GUILayout.Space(10);
                GUILayout.Label(confirmMessage, GUILayout.Height(60));
                GUILayout.Space(10);
                GUILayout.BeginHorizontal();

                // Runs whatever action was stored, then hides the dialog. The main window hides
                // only if that action does so, as the close action does; import and reset leave it
                // open.
                if (GUILayout.Button(loc.Get("BtnSaveAndClose"), GUILayout.Height(35)))
                {
                    confirmAction?.Invoke();
                    showConfirmDialog = false;
                }
                // Hides the window without saving. The edited values stay in the config object,
                // because nothing here reverts them.
                if (GUILayout.Button(loc.Get("BtnCloseWithoutSave"), GUILayout.Height(35)))
                {
                    // 用户选择不保存，直接关闭
                    isVisible = false;
                    showConfirmDialog = false;
                    if (config.EnableDebugLog)
                    {
                        Debug.Log("[AutoLootMod] UI已关闭，未保存配置");
                    }
                }
                // Only dismisses the dialog, leaving the window and any pending action untouched.
                if (GUILayout.Button(loc.Get("BtnCancel"), GUILayout.Height(35)))
                {
                    // 用户取消，回到UI
                    showConfirmDialog = false;
                }

                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
            }, loc.Get("ConfirmTitle"));
        }

        /// <summary>
        /// The window ID is not used. The layout is a tab bar, the chosen tab's content, then the
        /// save, reload and close buttons.
        /// </summary>
        private void DrawWindow(int windowID)
        {
            GUILayout.BeginVertical();

            // 标签页
            GUILayout.BeginHorizontal();
            // Clicking a tab only changes the index. The content switches on the next GUI pass.
            for (int i = 0; i < tabNames.Length; i++)
            {
                if (GUILayout.Button(tabNames[i], GUILayout.Height(30)))
                {
                    selectedTab = i;
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            // 根据选中的标签页绘制内容
            switch (selectedTab)
            {
                // An index outside 0 to 2 draws no content, but the bottom buttons still appear.
                case 0:
                    DrawBasicSettings();
                    break;
                case 1:
                    DrawItemFilter();
                    break;
                case 2:
                    DrawAdvancedSettings();
                    break;
            }

            GUILayout.Space(10);

            // 底部按钮
            GUILayout.BeginHorizontal();
            // Saving through the mod and then re-snapshotting makes the current state the baseline
            // for the close check.
            if (GUILayout.Button(loc.Get("BtnSaveConfig"), GUILayout.Height(30)))
            {
                modBehaviour.SaveConfig();
                SaveConfigSnapshot(); // 保存成功后更新快照
                if (config.EnableDebugLog)
                {
                    Debug.Log("[AutoLootMod] 配置已保存");
                }
            }
            // Rebuilds the rows from the catalogue and reapplies filters. This also refreshes the
            // list flags from the config.
            if (GUILayout.Button(loc.Get("BtnReloadItems"), GUILayout.Height(30)))
            {
                LoadAllItems();
                FilterItems();
            }
            if (GUILayout.Button(loc.Get("BtnClose"), GUILayout.Height(30)))
            {
                // Goes through the unsaved-change check, like the hotkey close in Toggle.
                TryCloseUI(); // 使用检测方法
            }
            GUILayout.EndHorizontal();

            GUILayout.EndVertical();
            // Without a rectangle, any part of the window not taken by a control can be used to
            // drag it.
            GUI.DragWindow();
        }

        /// <summary>
        /// Each numeric setting pairs a text field with a slider. Changed text is parsed, bounded
        /// and written to the config. The slider is then drawn from the config, and if it yields a
        /// different integer, both the config and the text buffer take that value. Unparsable text
        /// leaves the config unchanged.
        /// </summary>
        private void DrawBasicSettings()
        {
            // A fixed 550-unit scroll area, so the long list of settings scrolls inside the
            // window.
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Height(550));

            GUILayout.Label(loc.Get("SectionBasicSettings"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            config.Enabled = GUILayout.Toggle(config.Enabled, loc.Get("EnableAutoLoot"));

            GUILayout.Space(5);
            config.SimplifiedMode = GUILayout.Toggle(config.SimplifiedMode, loc.Get("SimplifiedMode"));

            // The two range fields appear only in simplified mode. Their values stay in the config
            // when the mode is off.
            if (config.SimplifiedMode)
            {
                // 简化模式：只显示单一价值区间
                GUILayout.Space(5);

                GUILayout.BeginHorizontal();
                GUILayout.Label(loc.Get("SimplifiedMinValue", config.SimplifiedMinValue), GUILayout.Width(200));
                GUILayout.Label(loc.Get("InputLabel"), GUILayout.Width(40));
                string newSimplifiedMinInput = GUILayout.TextField(simplifiedMinValueInput, GUILayout.Width(80));
                if (newSimplifiedMinInput != simplifiedMinValueInput)
                {
                    simplifiedMinValueInput = newSimplifiedMinInput;
                    // Text such as "12a" fails to parse, so the buffer keeps it while the config
                    // keeps its previous value.
                    if (int.TryParse(simplifiedMinValueInput, out int value))
                    {
                        // Typed values are floored at zero but not capped, so text can go above
                        // the slider's 50000 end.
                        config.SimplifiedMinValue = Mathf.Max(value, 0);
                    }
                }
                GUILayout.EndHorizontal();
                // The float slider is truncated to an int. Comparing with the config means a
                // slider left alone does not overwrite text still being typed.
                int newSimplifiedMinSlider = (int)GUILayout.HorizontalSlider(config.SimplifiedMinValue, 0, 50000);
                if (newSimplifiedMinSlider != config.SimplifiedMinValue)
                {
                    config.SimplifiedMinValue = newSimplifiedMinSlider;
                    simplifiedMinValueInput = newSimplifiedMinSlider.ToString();
                }

                GUILayout.Space(5);

                GUILayout.BeginHorizontal();
                GUILayout.Label(loc.Get("SimplifiedMaxValue", config.SimplifiedMaxValue), GUILayout.Width(200));
                GUILayout.Label(loc.Get("InputLabel"), GUILayout.Width(40));
                string newSimplifiedMaxInput = GUILayout.TextField(simplifiedMaxValueInput, GUILayout.Width(80));
                if (newSimplifiedMaxInput != simplifiedMaxValueInput)
                {
                    simplifiedMaxValueInput = newSimplifiedMaxInput;
                    if (int.TryParse(simplifiedMaxValueInput, out int value))
                    {
                        config.SimplifiedMaxValue = Mathf.Max(value, 0);
                    }
                }
                GUILayout.EndHorizontal();
                int newSimplifiedMaxSlider = (int)GUILayout.HorizontalSlider(config.SimplifiedMaxValue, 0, 50000);
                if (newSimplifiedMaxSlider != config.SimplifiedMaxValue)
                {
                    config.SimplifiedMaxValue = newSimplifiedMaxSlider;
                    simplifiedMaxValueInput = newSimplifiedMaxSlider.ToString();
                }

                GUILayout.Space(5);
                GUILayout.Label(loc.Get("SimplifiedModeNote"), GUI.skin.label);
            }

            GUILayout.Space(5);
            GUILayout.Label(loc.Get("LootMode"), GUI.skin.label);

            // UI 缩放设置
            GUILayout.Space(10);
            GUILayout.BeginHorizontal();
            // Shown with two decimals, for example 1.25.
            GUILayout.Label(loc.Get("UIScale", config.UIScale.ToString("F2")), GUILayout.Width(200));
            GUILayout.FlexibleSpace();
            float newScale = GUILayout.HorizontalSlider(config.UIScale, 0.5f, 2.0f, GUILayout.Width(200));
            // Small float drift below 0.01 is ignored. A real change takes effect on the next
            // OnGUI, which reads UIScale directly, so the Apply button is not needed for the scale
            // to change.
            if (Mathf.Abs(newScale - config.UIScale) > 0.01f)
            {
                config.UIScale = newScale;
            }
            if (GUILayout.Button(loc.Get("BtnApplyUIScale"), GUILayout.Width(120)))
            {
                // ApplyUIScale only logs the clamped value.
                ApplyUIScale();
            }
            GUILayout.EndHorizontal();
            GUILayout.Label(loc.Get("UIScaleNote"), GUI.skin.label);

            GUILayout.Space(10);
            GUILayout.Label(loc.Get("ItemTypes"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            config.AutoPickupWeapons = GUILayout.Toggle(config.AutoPickupWeapons, loc.Get("AutoPickupWeapons"));
            config.AutoPickupAmmo = GUILayout.Toggle(config.AutoPickupAmmo, loc.Get("AutoPickupAmmo"));
            // The unload option is shown only while ammo pickup is on. Its stored value is kept
            // when the option is hidden.
            if (config.AutoPickupAmmo)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Space(20);
                config.UnloadGunsWithTargetAmmo = GUILayout.Toggle(config.UnloadGunsWithTargetAmmo, loc.Get("UnloadTargetAmmo"));
                GUILayout.EndHorizontal();
            }

            config.AutoPickupMedical = GUILayout.Toggle(config.AutoPickupMedical, loc.Get("AutoPickupMedical"));
            config.AutoPickupArmor = GUILayout.Toggle(config.AutoPickupArmor, loc.Get("AutoPickupArmor"));
            config.AutoPickupConsumables = GUILayout.Toggle(config.AutoPickupConsumables, loc.Get("AutoPickupConsumables"));
            config.AutoPickupValuableItems = GUILayout.Toggle(config.AutoPickupValuableItems, loc.Get("AutoPickupValuableItems"));

            GUILayout.Space(10);
            GUILayout.Label(loc.Get("SpecialItems"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            config.AutoPickupUnregisteredKeys = GUILayout.Toggle(config.AutoPickupUnregisteredKeys, loc.Get("AutoPickupUnregisteredKeys"));
            config.AutoPickupConsumableKeys = GUILayout.Toggle(config.AutoPickupConsumableKeys, loc.Get("AutoPickupConsumableKeys"));
            config.AutoPickupBlueprints = GUILayout.Toggle(config.AutoPickupBlueprints, loc.Get("AutoPickupBlueprints"));
            config.AutoPickupMoney = GUILayout.Toggle(config.AutoPickupMoney, loc.Get("AutoPickupMoney"));
            config.AutoPickupQuestItems = GUILayout.Toggle(config.AutoPickupQuestItems, loc.Get("AutoPickupQuestItems"));

            GUILayout.Space(10);
            GUILayout.Label(loc.Get("ItemFiltering"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("MinWeaponValue", config.MinWeaponValue), GUILayout.Width(200));
            GUILayout.FlexibleSpace();
            GUILayout.Label(loc.Get("InputLabel"), GUILayout.Width(40));
            string newMinWeaponInput = GUILayout.TextField(minWeaponValueInput, GUILayout.Width(80));
            if (newMinWeaponInput != minWeaponValueInput)
            {
                minWeaponValueInput = newMinWeaponInput;
                if (int.TryParse(minWeaponValueInput, out int value))
                {
                    // Clamped to 0 to 50000. Typing 70000 stores 50000, while the text buffer
                    // still shows the typed 70000.
                    config.MinWeaponValue = Mathf.Clamp(value, 0, 50000);
                }
            }
            GUILayout.EndHorizontal();
            // The slider shares the 0 to 50000 range with the clamp above.
            int newMinWeaponSlider = (int)GUILayout.HorizontalSlider(config.MinWeaponValue, 0, 50000);
            if (newMinWeaponSlider != config.MinWeaponValue)
            {
                config.MinWeaponValue = newMinWeaponSlider;
                minWeaponValueInput = newMinWeaponSlider.ToString();
            }

            GUILayout.Space(5);

            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("MinArmorValue", config.MinArmorValue), GUILayout.Width(200));
            GUILayout.FlexibleSpace();
            GUILayout.Label(loc.Get("InputLabel"), GUILayout.Width(40));
            string newMinArmorInput = GUILayout.TextField(minArmorValueInput, GUILayout.Width(80));
            if (newMinArmorInput != minArmorValueInput)
            {
                minArmorValueInput = newMinArmorInput;
                if (int.TryParse(minArmorValueInput, out int value))
                {
                    config.MinArmorValue = Mathf.Clamp(value, 0, 50000);
                }
            }
            GUILayout.EndHorizontal();
            int newMinArmorSlider = (int)GUILayout.HorizontalSlider(config.MinArmorValue, 0, 50000);
            if (newMinArmorSlider != config.MinArmorValue)
            {
                config.MinArmorValue = newMinArmorSlider;
                minArmorValueInput = newMinArmorSlider.ToString();
            }

            GUILayout.Space(5);

            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("MinValuableItemValue", config.MinValuableItemValue), GUILayout.Width(250));
            GUILayout.FlexibleSpace();
            GUILayout.Label(loc.Get("InputLabel"), GUILayout.Width(40));
            string newMinValuableInput = GUILayout.TextField(minValuableItemValueInput, GUILayout.Width(80));
            if (newMinValuableInput != minValuableItemValueInput)
            {
                minValuableItemValueInput = newMinValuableInput;
                if (int.TryParse(minValuableItemValueInput, out int value))
                {
                    config.MinValuableItemValue = Mathf.Clamp(value, 0, 50000);
                }
            }
            GUILayout.EndHorizontal();
            int newMinValuableSlider = (int)GUILayout.HorizontalSlider(config.MinValuableItemValue, 0, 50000);
            if (newMinValuableSlider != config.MinValuableItemValue)
            {
                config.MinValuableItemValue = newMinValuableSlider;
                minValuableItemValueInput = newMinValuableSlider.ToString();
            }

            GUILayout.Space(5);

            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("MinAmmoQuality", config.MinAmmoQuality), GUILayout.Width(350));
            GUILayout.FlexibleSpace();
            GUILayout.Label(loc.Get("InputLabel"), GUILayout.Width(40));
            string newMinAmmoInput = GUILayout.TextField(minAmmoQualityInput, GUILayout.Width(80));
            if (newMinAmmoInput != minAmmoQualityInput)
            {
                minAmmoQualityInput = newMinAmmoInput;
                if (int.TryParse(minAmmoQualityInput, out int value))
                {
                    // Ammo quality is limited to 0 to 6, so typing 9 stores 6.
                    config.MinAmmoQuality = Mathf.Clamp(value, 0, 6);
                }
            }
            GUILayout.EndHorizontal();
            // Truncation gives whole quality steps from 0 to 6.
            int newMinAmmoSlider = (int)GUILayout.HorizontalSlider(config.MinAmmoQuality, 0, 6);
            if (newMinAmmoSlider != config.MinAmmoQuality)
            {
                config.MinAmmoQuality = newMinAmmoSlider;
                minAmmoQualityInput = newMinAmmoSlider.ToString();
            }

            GUILayout.Space(5);
            GUILayout.Label(loc.Get("ValueExemptionNote"), GUI.skin.label);
            GUILayout.Label(loc.Get("PriceNote"), GUI.skin.label);

            GUILayout.Space(10);
            config.EnableMaxValueLimit = GUILayout.Toggle(config.EnableMaxValueLimit, loc.Get("EnableMaxValueLimit"));

            // The maximum value field appears only when the limit is enabled, and its value stays
            // in the config otherwise.
            if (config.EnableMaxValueLimit)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(loc.Get("MaxItemValue", config.MaxItemValue), GUILayout.Width(200));
                GUILayout.Label(loc.Get("InputLabel"), GUILayout.Width(40));
                string newMaxItemInput = GUILayout.TextField(maxItemValueInput, GUILayout.Width(100));
                if (newMaxItemInput != maxItemValueInput)
                {
                    maxItemValueInput = newMaxItemInput;
                    if (int.TryParse(maxItemValueInput, out int value))
                    {
                        // Like the simplified range, it is floored at zero only, unlike the three
                        // minimum filters above.
                        config.MaxItemValue = Mathf.Max(value, 0);
                    }
                }
                GUILayout.EndHorizontal();
                int newMaxItemSlider = (int)GUILayout.HorizontalSlider(config.MaxItemValue, 0, 50000);
                if (newMaxItemSlider != config.MaxItemValue)
                {
                    config.MaxItemValue = newMaxItemSlider;
                    maxItemValueInput = newMaxItemSlider.ToString();
                }

                GUILayout.Space(5);
                GUILayout.Label(loc.Get("MaxValueLimitNote"), GUI.skin.label);
            }

            GUILayout.Space(10);
            GUILayout.Label(loc.Get("DebugOptions"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            config.EnableDebugLog = GUILayout.Toggle(config.EnableDebugLog, loc.Get("EnableDebugLog"));
            GUILayout.Label(loc.Get("DebugLogNote"), GUI.skin.label);

            GUILayout.Space(10);
            GUILayout.Label(loc.Get("Hotkeys"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            GUILayout.BeginHorizontal();
            // Shows the key currently stored in the config.
            GUILayout.Label(loc.Get("ToggleHotkey", config.ToggleKey), GUILayout.Width(200));
            // While this is pending, OnGUI's key capture sets the key. Cancel here only clears the
            // flag.
            if (isSettingToggleKey)
            {
                GUI.backgroundColor = Color.yellow;
                GUILayout.Label(loc.Get("PressAnyKey"), GUILayout.Width(150));
                GUI.backgroundColor = Color.white;
                if (GUILayout.Button(loc.Get("BtnCancel"), GUILayout.Width(100)))
                {
                    isSettingToggleKey = false;
                }
            }
            else
            {
                if (GUILayout.Button(loc.Get("BtnChange"), GUILayout.Width(100)))
                {
                    // Starting this rebind cancels a pending UI-key rebind, so a key press is
                    // never taken for both.
                    isSettingToggleKey = true;
                    isSettingUIKey = false;
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("UIHotkey", config.UIKey), GUILayout.Width(200));
            if (isSettingUIKey)
            {
                GUI.backgroundColor = Color.yellow;
                GUILayout.Label(loc.Get("PressAnyKey"), GUILayout.Width(150));
                GUI.backgroundColor = Color.white;
                if (GUILayout.Button(loc.Get("BtnCancel"), GUILayout.Width(100)))
                {
                    isSettingUIKey = false;
                }
            }
            else
            {
                if (GUILayout.Button(loc.Get("BtnChange"), GUILayout.Width(100)))
                {
                    // Mirrors the toggle-key button, cancelling the other rebind.
                    isSettingUIKey = true;
                    isSettingToggleKey = false;
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(5);
            GUILayout.Label(loc.Get("HotkeyHint1"), GUI.skin.label);
            GUILayout.Label(loc.Get("HotkeyHint2"), GUI.skin.label);

            // Must pair with the BeginScrollView at the top of the method, or IMGUI reports a
            // layout mismatch.
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Every filter control resets to page 0 and reruns FilterItems, except the sort control,
        /// which only reorders the current filtered list and keeps the page. Row buttons change the
        /// lists and flags but do not refilter, so a row stays visible under a status filter until
        /// the next FilterItems.
        /// </summary>
        private void DrawItemFilter()
        {
            GUILayout.Label(loc.Get("SectionItemFilter"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            // 搜索框
            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("Search"), GUILayout.Width(50));
            // The search reruns on every keystroke, because any change in the field differs from
            // the stored text.
            string newSearchText = GUILayout.TextField(searchText, GUILayout.Width(350));
            if (newSearchText != searchText)
            {
                searchText = newSearchText;
                currentPage = 0;
                FilterItems();
            }
            if (GUILayout.Button(loc.Get("BtnClear"), GUILayout.Width(60)))
            {
                searchText = "";
                currentPage = 0;
                FilterItems();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(3);

            // 过滤类型
            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("FilterDisplay"), GUILayout.Width(50));
            // Four labels per row, one for each display filter.
            int newIndex = GUILayout.SelectionGrid(filterTypeIndex, filterTypes, 4);
            if (newIndex != filterTypeIndex)
            {
                filterTypeIndex = newIndex;
                currentPage = 0;
                FilterItems();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(3);

            // 排序方式
            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("SortBy"), GUILayout.Width(50));
            int newSortIndex = GUILayout.SelectionGrid(sortTypeIndex, sortTypes, 4);
            if (newSortIndex != sortTypeIndex)
            {
                // Sorting keeps currentPage, so the same page number then shows different rows.
                sortTypeIndex = newSortIndex;
                SortItems();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(3);

            // 物品类型过滤
            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("ItemType"), GUILayout.Width(50));
            // Five per row, so the eleven type labels make three rows.
            int newTypeIndex = GUILayout.SelectionGrid(itemTypeFilterIndex, itemTypeFilters, 5);
            if (newTypeIndex != itemTypeFilterIndex)
            {
                itemTypeFilterIndex = newTypeIndex;
                currentPage = 0;
                FilterItems();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            // 统计信息
            GUILayout.BeginHorizontal();
            // The total counts every catalogue row. The list counts come from the config, so they
            // include IDs that no longer match any row.
            GUILayout.Label(loc.Get("StatsTotal", allItems.Count), GUI.skin.box, GUILayout.Width(130));
            GUILayout.Label(loc.Get("StatsFiltered", filteredItems.Count), GUI.skin.box, GUILayout.Width(130));
            GUILayout.Label(loc.Get("StatsWhitelist", config.WhitelistedItemTypeIDs.Count), GUI.skin.box, GUILayout.Width(110));
            GUILayout.Label(loc.Get("StatsBlacklist", config.BlacklistedItemTypeIDs.Count), GUI.skin.box, GUILayout.Width(110));
            GUILayout.EndHorizontal();

            GUILayout.Space(3);

            // 快捷操作按钮
            GUILayout.BeginHorizontal();
            // Acts only on the rows of the current page, using the same index range the list below
            // draws.
            if (GUILayout.Button(loc.Get("BtnAddPageToWhitelist"), GUILayout.Height(25)))
            {
                AddCurrentPageToWhitelist();
            }
            if (GUILayout.Button(loc.Get("BtnAddPageToBlacklist"), GUILayout.Height(25)))
            {
                AddCurrentPageToBlacklist();
            }
            if (GUILayout.Button(loc.Get("BtnClearAllLists"), GUILayout.Height(25)))
            {
                // Clears both lists in the config. FilterItems then refreshes the flags of the
                // rows it keeps.
                config.WhitelistedItemTypeIDs.Clear();
                config.BlacklistedItemTypeIDs.Clear();
                FilterItems();
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            // 翻页控制
            totalPages = Mathf.Max(1, (filteredItems.Count + itemsPerPage - 1) / itemsPerPage);
            // The page count above uses ceiling division with a minimum of one: 45 rows give (45 +
            // 19) / 20 = 3 pages, and 0 rows still give 1.
            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("PageInfo", currentPage + 1, totalPages), GUILayout.Width(100));
            // Back buttons are disabled on the first page and forward buttons on the last, which
            // keeps the page index within range while clicking.
            GUI.enabled = currentPage > 0;
            if (GUILayout.Button("<<", GUILayout.Width(40))) { currentPage = 0; }
            if (GUILayout.Button("<", GUILayout.Width(40))) { currentPage--; }
            GUI.enabled = true;
            GUILayout.FlexibleSpace();
            GUILayout.Label(loc.Get("ItemsPerPage", itemsPerPage), GUILayout.Width(100));
            GUILayout.FlexibleSpace();
            GUI.enabled = currentPage < totalPages - 1;
            if (GUILayout.Button(">", GUILayout.Width(40))) { currentPage++; }
            if (GUILayout.Button(">>", GUILayout.Width(40))) { currentPage = totalPages - 1; }
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            // 物品列表
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Height(400));

            // For example, the third page (index 2) of 45 rows starts at 40 and ends at min(60,
            // 45) = 45, showing 5 rows.
            int startIndex = currentPage * itemsPerPage;
            int endIndex = Mathf.Min(startIndex + itemsPerPage, filteredItems.Count);

            for (int i = startIndex; i < endIndex; i++)
            {
                var item = filteredItems[i];

                // Each row is a boxed horizontal group. Its tag line, if any, follows underneath
                // the box.
                GUILayout.BeginHorizontal(GUI.skin.box);

                // 状态指示
                if (item.IsWhitelisted)
                {
                    // Green filled dot for whitelisted, red for blacklisted, and a hollow circle
                    // for neither. The whitelist is checked first.
                    GUI.color = Color.green;
                    GUILayout.Label("●", GUILayout.Width(20));
                    GUI.color = Color.white;
                }
                else if (item.IsBlacklisted)
                {
                    GUI.color = Color.red;
                    GUILayout.Label("●", GUILayout.Width(20));
                    GUI.color = Color.white;
                }
                else
                {
                    GUILayout.Label("○", GUILayout.Width(20));
                }

                // 物品信息
                GUILayout.Label(item.Name ?? "", GUILayout.Width(280));
                // Q is the prefab's quality and V its value, as read at load time.
                GUILayout.Label($"Q:{item.Quality}", GUILayout.Width(40));
                GUILayout.Label($"V:{item.Value}", GUILayout.Width(70));

                GUILayout.FlexibleSpace();

                // 白名单按钮
                GUI.backgroundColor = item.IsWhitelisted ? Color.green : Color.gray;
                // The button tint shows the current state. Clicking flips membership immediately
                // without refiltering the list.
                if (GUILayout.Button(loc.Get("BtnWhitelist"), GUILayout.Width(35), GUILayout.Height(25)))
                {
                    ToggleWhitelist(item);
                }

                // 黑名单按钮
                GUI.backgroundColor = item.IsBlacklisted ? Color.red : Color.gray;
                if (GUILayout.Button(loc.Get("BtnBlacklist"), GUILayout.Width(35), GUILayout.Height(25)))
                {
                    ToggleBlacklist(item);
                }

                // Reset so later buttons are not tinted by the last row's state.
                GUI.backgroundColor = Color.white;

                GUILayout.EndHorizontal();

                // 标签信息（V1.5: 补全更多标签识别）
                if (item.Tags.Count > 0)
                {
                    // Shows at most the first five tags, with an ellipsis appended when there are
                    // more.
                    string tagInfo = loc.Get("TagsLabel", string.Join(", ", item.Tags.Take(5)));
                    if (item.Tags.Count > 5)
                        tagInfo += "...";
                    GUILayout.Label(tagInfo, GUI.skin.label);
                }
            }

            // This note appears in place of rows when nothing passes the filters.
            if (filteredItems.Count == 0)
            {
                GUILayout.Label(loc.Get("NoItemsFound"), GUI.skin.label);
            }

            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Rows already whitelisted are left alone. Each other row on the page is added to the
        /// whitelist, removed from the blacklist, and has its flags updated to match.
        /// </summary>
        private void AddCurrentPageToWhitelist()
        {
            int startIndex = currentPage * itemsPerPage;
            int endIndex = Mathf.Min(startIndex + itemsPerPage, filteredItems.Count);

            for (int i = startIndex; i < endIndex; i++)
            {
                var item = filteredItems[i];
                if (!config.WhitelistedItemTypeIDs.Contains(item.TypeID))
                {
                    config.WhitelistedItemTypeIDs.Add(item.TypeID);
                    config.BlacklistedItemTypeIDs.Remove(item.TypeID);
                    item.IsWhitelisted = true;
                    item.IsBlacklisted = false;
                }
            }
        }

        /// <summary>
        /// Mirrors the whitelist version: each row on the page not yet blacklisted moves to the
        /// blacklist and loses its whitelist entry.
        /// </summary>
        private void AddCurrentPageToBlacklist()
        {
            int startIndex = currentPage * itemsPerPage;
            int endIndex = Mathf.Min(startIndex + itemsPerPage, filteredItems.Count);

            for (int i = startIndex; i < endIndex; i++)
            {
                var item = filteredItems[i];
                if (!config.BlacklistedItemTypeIDs.Contains(item.TypeID))
                {
                    config.BlacklistedItemTypeIDs.Add(item.TypeID);
                    config.WhitelistedItemTypeIDs.Remove(item.TypeID);
                    item.IsBlacklisted = true;
                    item.IsWhitelisted = false;
                }
            }
        }

        /// <summary>
        /// Reorders only filteredItems, replacing the list. Quality and value sort high to low with
        /// names breaking ties, while name and ID sort ascending. An index outside 0 to 3 leaves
        /// the order unchanged.
        /// </summary>
        private void SortItems()
        {
            switch (sortTypeIndex)
            {
                case 0: // 按名称
                    filteredItems = filteredItems.OrderBy(i => i.Name).ToList();
                    break;
                case 1: // 按品质
                    // LINQ ordering is stable, and ThenBy gives equal-quality rows a fixed
                    // alphabetical order between refreshes.
                    filteredItems = filteredItems.OrderByDescending(i => i.Quality).ThenBy(i => i.Name).ToList();
                    break;
                case 2: // 按价值
                    filteredItems = filteredItems.OrderByDescending(i => i.Value).ThenBy(i => i.Name).ToList();
                    break;
                case 3: // 按ID
                    filteredItems = filteredItems.OrderBy(i => i.TypeID).ToList();
                    break;
            }
        }

        private void DrawAdvancedSettings()
        {
            // Uses the same shared scroll offset as the other tabs.
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Height(550));

            GUILayout.Label(loc.Get("SectionFilterMode"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            GUILayout.Label(loc.Get("FilterModeLabel"));
            // Plain casts convert between the grid index and the enum, so these three names must
            // stay in the order of FilterMode values 0, 1 and 2.
            string[] filterModeNames = new string[] { loc.Get("FilterModeStrict"), loc.Get("FilterModeLoose"), loc.Get("FilterModeHybrid") };
            int currentModeIndex = (int)config.FilterMode;
            // The grid writes its index back on every GUI pass. Clicking a label changes the mode
            // on the config at once.
            config.FilterMode = (FilterMode)GUILayout.SelectionGrid(currentModeIndex, filterModeNames, 3);

            GUILayout.Space(5);
            GUILayout.Label(loc.Get("FilterModeHint"), GUI.skin.label);

            GUILayout.Space(5);
            // Only stored here. Whatever effect it has on pickup lies outside this window.
            config.WhitelistIgnoresOtherFilters = GUILayout.Toggle(config.WhitelistIgnoresOtherFilters, loc.Get("WhitelistIgnoresFilters"));

            GUILayout.Space(5);
            GUILayout.Label(loc.Get("BlacklistPriorityNote"), GUI.skin.label);
            GUILayout.Label(loc.Get("WhitelistEmptyNote"), GUI.skin.label);

            GUILayout.Space(10);
            GUILayout.Label(loc.Get("SectionKeyOptions"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            config.AutoStoreKeysInKeyring = GUILayout.Toggle(config.AutoStoreKeysInKeyring, loc.Get("AutoStoreKeysInKeyring"));

            GUILayout.Space(10);
            GUILayout.Label(loc.Get("SectionAmmoBlacklist"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            // 添加新口径的输入框
            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("AddCaliberLabel"), GUILayout.Width(100));
            newCaliberInput = GUILayout.TextField(newCaliberInput, GUILayout.Width(150));
            // The button is evaluated first, so it is always drawn. Blank or whitespace input is
            // then ignored without a message. Input is not trimmed, so a leading space makes a
            // separate entry.
            if (GUILayout.Button(loc.Get("BtnAddToBlacklist"), GUILayout.Width(120)) && !string.IsNullOrWhiteSpace(newCaliberInput))
            {
                // The list is created on first use, in case the loaded config has none.
                if (config.AmmoCaliberBlacklist == null)
                    config.AmmoCaliberBlacklist = new List<string>();

                // The duplicate check is an exact string comparison.
                if (!config.AmmoCaliberBlacklist.Contains(newCaliberInput))
                {
                    config.AmmoCaliberBlacklist.Add(newCaliberInput);
                    statusMessage = "已添加口径黑名单: " + newCaliberInput;
                    newCaliberInput = ""; // 清空输入框
                }
                else
                {
                    statusMessage = "该口径已在黑名单中";
                }
            }
            GUILayout.EndHorizontal();

            // 显示所有可选的口径（从游戏中扫描得出）
            GUILayout.Space(5);
            // The calibers found by LoadAllItems are offered as quick-add buttons. The section is
            // hidden when none were found.
            if (allAmmoCalibers.Count > 0)
            {
                GUILayout.Label(loc.Get("CalibersFoundLabel", allAmmoCalibers.Count), GUI.skin.label);
                GUILayout.BeginHorizontal();
                int columnCount = 0;
                // Sorted each pass. After every seventh button the row is closed and a new one
                // opened, so 15 calibers lay out as rows of 7, 7 and 1.
                foreach (var caliber in allAmmoCalibers.OrderBy(c => c))
                {
                    // Adds the caliber if missing. Clicking one already listed does nothing and
                    // shows no message.
                    if (GUILayout.Button(caliber, GUILayout.Width(80), GUILayout.Height(25)))
                    {
                        if (config.AmmoCaliberBlacklist == null)
                            config.AmmoCaliberBlacklist = new List<string>();
                        if (!config.AmmoCaliberBlacklist.Contains(caliber))
                        {
                            config.AmmoCaliberBlacklist.Add(caliber);
                            statusMessage = "已添加口径黑名单: " + caliber;
                        }
                    }
                    columnCount++;
                    if (columnCount % 7 == 0)
                    {
                        GUILayout.EndHorizontal();
                        GUILayout.BeginHorizontal();
                    }
                }
                GUILayout.EndHorizontal();
            }

            // 显示当前黑名单并允许删除
            GUILayout.Space(5);
            // Removals are gathered and applied after the loop, because removing from a List while
            // a foreach enumerates it throws InvalidOperationException.
            List<string> calibersToRemove = new List<string>();
            if (config.AmmoCaliberBlacklist != null && config.AmmoCaliberBlacklist.Count > 0)
            {
                GUILayout.Label(loc.Get("CurrentBlacklistLabel"));
                foreach (var caliber in config.AmmoCaliberBlacklist)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("  • " + caliber, GUILayout.Width(200));
                    if (GUILayout.Button(loc.Get("BtnRemove"), GUILayout.Width(60)))
                    {
                        calibersToRemove.Add(caliber);
                    }
                    GUILayout.EndHorizontal();
                }
                // Runs in the same GUI pass as the click, so the removed entry disappears on the
                // next pass.
                foreach (var caliber in calibersToRemove)
                {
                    config.AmmoCaliberBlacklist.Remove(caliber);
                    statusMessage = "已删除口径黑名单: " + caliber;
                }
            }
            else
            {
                GUILayout.Label(loc.Get("EmptyBlacklistNote"));
            }

            GUILayout.Space(5);
            GUILayout.Label(loc.Get("CaliberClickHint"), GUI.skin.label);

            GUILayout.Space(10);
            GUILayout.Label(loc.Get("SectionCustomTags"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            // 添加新标签的输入框
            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("AddCustomTagLabel"), GUILayout.Width(110));
            newCustomTagInput = GUILayout.TextField(newCustomTagInput, GUILayout.Width(150));
            // Follows the caliber input rules: whitespace-only text is ignored, and duplicates are
            // refused by exact match with a status message.
            if (GUILayout.Button(loc.Get("BtnAdd"), GUILayout.Width(100)) && !string.IsNullOrWhiteSpace(newCustomTagInput))
            {
                if (config.CustomPickupTags == null)
                    config.CustomPickupTags = new List<string>();
                if (!config.CustomPickupTags.Contains(newCustomTagInput))
                {
                    config.CustomPickupTags.Add(newCustomTagInput);
                    statusMessage = "已添加自定义标签: " + newCustomTagInput;
                    newCustomTagInput = ""; // 清空输入框
                }
                else
                {
                    statusMessage = "该标签已存在";
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.Space(5);

            GUILayout.Label(loc.Get("CustomTagsHint"), GUI.skin.label);

            // 显示当前自定义标签
            GUILayout.Space(5);
            // Removal is deferred for the same enumeration reason as the caliber list.
            List<string> tagsToRemove = new List<string>();
            if (config.CustomPickupTags != null && config.CustomPickupTags.Count > 0)
            {
                foreach (var tag in config.CustomPickupTags)
                {
                    GUILayout.BeginHorizontal();
                    GUILayout.Label("  • " + tag, GUILayout.Width(200));
                    if (GUILayout.Button(loc.Get("BtnRemove"), GUILayout.Width(60)))
                    {
                        tagsToRemove.Add(tag);
                    }
                    GUILayout.EndHorizontal();
                }
                foreach (var tag in tagsToRemove)
                {
                    config.CustomPickupTags.Remove(tag);
                    statusMessage = "已删除自定义标签: " + tag;
                }
            }
            else
            {
                GUILayout.Label(loc.Get("NoCustomTags"));
            }

            GUILayout.Space(20);
            GUILayout.Label(loc.Get("SectionStatistics"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            GUILayout.Label(loc.Get("TotalItems", allItems.Count));
            GUILayout.Label(loc.Get("WhitelistCount", config.WhitelistedItemTypeIDs.Count));
            GUILayout.Label(loc.Get("BlacklistCount", config.BlacklistedItemTypeIDs.Count));

            // A rough count that considers only the two lists. An item counts if it is
            // whitelisted, or if the whitelist is empty and the item is not blacklisted. Type
            // toggles, value limits and FilterMode are ignored. With an empty whitelist and 3 of
            // 500 rows blacklisted it shows 497.
            int willPickupCount = 0;
            foreach (var item in allItems)
            {
                bool isInWhitelist = config.WhitelistedItemTypeIDs.Contains(item.TypeID);
                bool isWhitelistEmpty = config.WhitelistedItemTypeIDs.Count == 0;
                bool isInBlacklist = config.BlacklistedItemTypeIDs.Contains(item.TypeID);

                // Once any ID is whitelisted, only whitelisted rows count, whatever the blacklist
                // holds.
                if (isInWhitelist || (isWhitelistEmpty && !isInBlacklist))
                    willPickupCount++;
            }
            GUILayout.Label(loc.Get("WillPickupCount", willPickupCount));

            GUILayout.Space(20);
            GUILayout.Label(loc.Get("SectionConfigManagement"), GUI.skin.box, GUILayout.Height(30));
            GUILayout.Space(5);

            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("ExportFilename"), GUILayout.Width(100));
            // The file name is edited in place and kept between exports.
            exportFileName = GUILayout.TextField(exportFileName, GUILayout.Width(300));
            if (GUILayout.Button(loc.Get("BtnExportConfig"), GUILayout.Width(120)))
            {
                // A relative name is placed in the mod folder. An absolute one replaces it, by
                // Path.Combine's rules.
                string exportPath = Path.Combine(modPath, exportFileName);
                if (modBehaviour.ExportConfig(exportPath))
                {
                    statusMessage = "配置已导出到: " + exportFileName;
                }
                else
                {
                    statusMessage = "导出失败，请查看日志";
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            GUILayout.BeginHorizontal();
            GUILayout.Label(loc.Get("ImportFilename"), GUILayout.Width(100));
            importFilePath = GUILayout.TextField(importFilePath, GUILayout.Width(300));
            if (GUILayout.Button(loc.Get("BtnImportConfig"), GUILayout.Width(120)))
            {
                string importPath = Path.Combine(modPath, importFilePath);
                // After a successful import the window takes up the mod's config object again,
                // re-seeds the text fields and re-snapshots, so the close check sees the imported
                // state as unchanged. It then reloads rows so the list flags follow the new lists.
                if (modBehaviour.ImportConfig(importPath))
                {
                    statusMessage = "配置已从 " + importFilePath + " 导入";
                    // Needed because this window's config field would otherwise keep pointing at
                    // the object in use before the import.
                    UseModConfig(modBehaviour.Config);
                    SaveConfigSnapshot();
                    LoadAllItems();
                    FilterItems();
                }
                else
                {
                    statusMessage = "导入失败，请检查文件是否存在";
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            // 剪切板操作
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(loc.Get("BtnCopyToClipboard"), GUILayout.Height(30)))
            {
                if (modBehaviour.ExportConfigToClipboard())
                {
                    statusMessage = "配置已复制到剪切板，可以分享给其他玩家了！";
                }
                else
                {
                    statusMessage = "复制到剪切板失败";
                }
            }
            // Importing from the clipboard goes through the confirmation dialog. The import runs
            // only when the dialog's first button is pressed, and the window stays open
            // afterwards.
            if (GUILayout.Button(loc.Get("BtnImportFromClipboard"), GUILayout.Height(30)))
            {
                // 显示确认对话框
                showConfirmDialog = true;
                confirmMessage = loc.Get("ConfirmImportFromClipboard");
                // Replaces any earlier pending action, including an unsaved-changes close.
                confirmAction = () =>
                {
                    if (modBehaviour.ImportConfigFromClipboard())
                    {
                        statusMessage = "配置已从剪切板导入";
                        UseModConfig(modBehaviour.Config);
                        SaveConfigSnapshot();
                        LoadAllItems();
                        FilterItems();
                    }
                    else
                    {
                        statusMessage = "从剪切板导入失败，请检查剪切板内容";
                    }
                };
            }
            if (GUILayout.Button(loc.Get("BtnExportToDesktop"), GUILayout.Height(30)))
            {
                // A timestamp such as AutoLootConfig_yyyyMMdd_HHmmss.json keeps repeated exports
                // from overwriting each other, unless two are made within the same second.
                string desktopPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop),
                    $"AutoLootConfig_{System.DateTime.Now:yyyyMMdd_HHmmss}.json");
                if (modBehaviour.ExportConfig(desktopPath))
                {
                    statusMessage = "配置已导出到桌面: " + Path.GetFileName(desktopPath);
                }
                else
                {
                    statusMessage = "导出到桌面失败";
                }
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(5);

            // 重置为默认值按钮
            GUILayout.BeginHorizontal();
            // Reset is confirmed through the same dialog, with the same re-adopt, snapshot and
            // reload sequence as import.
            if (GUILayout.Button(loc.Get("BtnResetToDefault"), GUILayout.Height(30)))
            {
                // 显示确认对话框
                showConfirmDialog = true;
                confirmMessage = loc.Get("ConfirmResetToDefault");
                confirmAction = () =>
                {
                    // Takes effect only on confirmation. Cancelling the dialog leaves the config
                    // as it was.
                    modBehaviour.ResetToDefaultConfig();
                    statusMessage = "配置已重置为默认值";
                    UseModConfig(modBehaviour.Config);
                    SaveConfigSnapshot();
                    LoadAllItems();
                    FilterItems();
                };
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(5);
            if (!string.IsNullOrEmpty(statusMessage))
            {
                GUILayout.Label(statusMessage, GUI.skin.box, GUILayout.Height(25));
            }

            GUILayout.Space(5);
            // Shows the resolved mod folder, the base for the export and import file names above.
            GUILayout.Label(loc.Get("ConfigPathHint", modPath), GUI.skin.label);
            GUILayout.Label(loc.Get("ClipboardShareHint"), GUI.skin.label);

            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Runs in stages: a text search over name, type ID and tags, then the optional type
        /// category, a refresh of list flags from the config, the list-status filter, then the
        /// current sort. It ends on page 0.
        /// </summary>
        private void FilterItems()
        {
            // 首先应用搜索过滤
            List<ItemInfo> searchFiltered;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                searchFiltered = new List<ItemInfo>(allItems);
            }
            else
            {
                // Names and tags are matched case-insensitively through ToLower. The type ID is
                // matched against the raw text, so "12" matches ID 1203.
                string searchLower = searchText.ToLower();
                searchFiltered = allItems.Where(item =>
                    item.Name.ToLower().Contains(searchLower) ||
                    item.TypeID.ToString().Contains(searchText) ||
                    item.Tags.Any(tag => tag.ToLower().Contains(searchLower))
                ).ToList();
            }

            // 应用物品类型过滤
            if (itemTypeFilterIndex > 0)
            {
                // Index 0 skips this stage entirely.
                searchFiltered = searchFiltered.Where(item => MatchesItemType(item, itemTypeFilterIndex)).ToList();
            }

            // 更新每个物品的列表状态（确保数据是最新的）
            foreach (var item in searchFiltered)
            {
                // Flags are rebuilt from the config, so bulk page actions and list clearing show
                // correctly. Rows outside the search keep their old flags until they pass again.
                item.IsWhitelisted = config.WhitelistedItemTypeIDs.Contains(item.TypeID);
                item.IsBlacklisted = config.BlacklistedItemTypeIDs.Contains(item.TypeID);
            }

            // 然后应用显示类型过滤
            switch (filterTypeIndex)
            {
                // Both the all case and the default reuse the search result list directly, since
                // it is already a fresh list built above.
                case 0: // 全部
                    filteredItems = searchFiltered;
                    break;
                case 1: // 仅白名单
                    filteredItems = searchFiltered.Where(i => i.IsWhitelisted).ToList();
                    break;
                case 2: // 仅黑名单
                    filteredItems = searchFiltered.Where(i => i.IsBlacklisted).ToList();
                    break;
                // Matches rows in neither list.
                case 3: // 未设置
                    filteredItems = searchFiltered.Where(i => !i.IsWhitelisted && !i.IsBlacklisted).ToList();
                    break;
                default:
                    filteredItems = searchFiltered;
                    break;
            }

            // 应用当前排序方式
            SortItems();
            // The page is reset here too, so callers that skip their own reset still start at the
            // first page.
            currentPage = 0;
        }

        /// <summary>
        /// Flips membership according to the row's flag rather than the config. Adding also removes
        /// the ID from the blacklist, so these buttons never leave an ID in both lists.
        /// </summary>
        private void ToggleWhitelist(ItemInfo item)
        {
            // 直接根据item当前状态切换（不依赖config，确保UI立即响应）
            if (item.IsWhitelisted)
            {
                // 从白名单移除
                config.WhitelistedItemTypeIDs.Remove(item.TypeID);
                item.IsWhitelisted = false;
            }
            else
            {
                // 添加到白名单并从黑名单移除
                config.WhitelistedItemTypeIDs.Add(item.TypeID);
                // Keeps the two lists exclusive when a blacklisted row is whitelisted.
                config.BlacklistedItemTypeIDs.Remove(item.TypeID);
                item.IsWhitelisted = true;
                item.IsBlacklisted = false;
            }
        }

        /// <summary>
        /// Tag names are compared exactly and case-sensitively, and one item can match several
        /// categories. Category 10 takes whatever matches none of 1 to 9, and any other index,
        /// including 0, matches everything.
        /// </summary>
        private bool MatchesItemType(ItemInfo item, int typeIndex)
        {
            switch (typeIndex)
            {
                case 1: // 武器
                    return item.Tags.Any(tag => tag == "Weapon" || tag == "Gun" || tag == "MeleeWeapon");
                case 2: // 弹药
                    return item.Tags.Any(tag => tag == "Bullet" || tag == "Ammo" || tag == "Magazine");
                case 3: // 医疗
                    return item.Tags.Any(tag => tag == "Medical" || tag == "Medicine" || tag == "Heal");
                case 4: // 护甲
                    return item.Tags.Any(tag => tag == "Armor" || tag == "Vest" || tag == "Helmet");
                case 5: // 消耗品
                    return item.Tags.Any(tag => tag == "Consumable" || tag == "Food" || tag == "Drink");
                case 6: // 钥匙
                    return item.Tags.Any(tag => tag == "Key");
                case 7: // 货币
                    return item.Tags.Any(tag => tag == "Money" || tag == "Currency" || tag == "Ruble");
                case 8: // 文档
                    return item.Tags.Any(tag => tag == "Document" || tag == "Intel" || tag == "Note");
                case 9: // 贵重物品
                    return item.Tags.Any(tag => tag == "Valuable");
                case 10: // 其他
                    // Calls this method once for each of the nine named categories, so a row
                    // counts as other only when all nine fail.
                    return !MatchesItemType(item, 1) && !MatchesItemType(item, 2) && !MatchesItemType(item, 3) &&
                           !MatchesItemType(item, 4) && !MatchesItemType(item, 5) && !MatchesItemType(item, 6) &&
                           !MatchesItemType(item, 7) && !MatchesItemType(item, 8) && !MatchesItemType(item, 9);
                default: // 全部
                    return true;
            }
        }

        /// <summary>
        /// Mirror of ToggleWhitelist: adding to the blacklist also drops the ID from the whitelist.
        /// </summary>
        private void ToggleBlacklist(ItemInfo item)
        {
            // 直接根据item当前状态切换（不依赖config，确保UI立即响应）
            if (item.IsBlacklisted)
            {
                // 从黑名单移除
                config.BlacklistedItemTypeIDs.Remove(item.TypeID);
                item.IsBlacklisted = false;
            }
            else
            {
                // 添加到黑名单并从白名单移除
                config.BlacklistedItemTypeIDs.Add(item.TypeID);
                config.WhitelistedItemTypeIDs.Remove(item.TypeID);
                item.IsBlacklisted = true;
                item.IsWhitelisted = false;
            }
        }

        /// <summary>
        /// A copy of a catalogue entry's display data taken when items load, plus two flags that
        /// cache the entry's list membership in the config.
        /// </summary>
        private class ItemInfo
        {
            /// <summary>
            /// The key stored in the whitelist and blacklist, and the value matched by the numeric
            /// search.
            /// </summary>
            public int TypeID;
            public string Name;
            public int Quality;
            public int Value;
            /// <summary>
            /// Tag names collected from the prefab. They are used for search, type categories and
            /// the row's tag line.
            /// </summary>
            public List<string> Tags = new List<string>();
            /// <summary>
            /// Kept in step with the config by FilterItems and the toggle methods. The row colours
            /// and the status filters read it rather than the config.
            /// </summary>
            public bool IsWhitelisted;
            public bool IsBlacklisted;
        }

        /// <summary>
        /// Only logs the clamped scale. The scaling itself is rebuilt from config.UIScale on every
        /// OnGUI call.
        /// </summary>
        private void ApplyUIScale()
        {
            // 实际缩放在 OnGUI 中通过 GUI.matrix 完成，这里只记录当前缩放值
            float scale = Mathf.Clamp(config.UIScale, 0.5f, 2.0f);

            Debug.Log($"[AutoLootMod] UI缩放已应用: {scale}x (使用GUI.matrix实现，自动缩放所有UI元素包括文字)");
        }

        /// <summary>
        /// Rebuilds every label array from the localizer. The order of each array must stay fixed,
        /// because the selected indexes persist across language changes and are interpreted by
        /// DrawWindow, FilterItems, SortItems and MatchesItemType.
        /// </summary>
        private void RefreshUILanguage()
        {
            // Guards calls before Initialize has created the localizer.
            if (loc == null) return;

            Debug.Log("[AutoLootMod] 正在刷新UI语言...");

            // 刷新标签页名称
            tabNames = new string[] {
                loc.Get("TabBasicSettings"),
                loc.Get("TabItemFilter"),
                loc.Get("TabAdvancedSettings")
            };

            // 刷新数组类型标签
            filterTypes = new string[] {
                loc.Get("FilterAll"),
                loc.Get("FilterWhitelistOnly"),
                loc.Get("FilterBlacklistOnly"),
                loc.Get("FilterUnset")
            };

            // Sort labels in the order of SortItems' cases.
            sortTypes = new string[] {
                loc.Get("SortByName"),
                loc.Get("SortByQuality"),
                loc.Get("SortByValue"),
                loc.Get("SortByID")
            };

            // V1.5: 补全更多物品类型过滤选项
            itemTypeFilters = new string[] {
                loc.Get("TypeAll"),
                loc.Get("TypeWeapons"),
                loc.Get("TypeAmmo"),
                loc.Get("TypeMedical"),
                loc.Get("TypeArmor"),
                loc.Get("TypeConsumables"),
                loc.Get("TypeKeys"),
                loc.Get("TypeMoney"),
                loc.Get("TypeDocuments"),
                loc.Get("TypeValuables"),
                loc.Get("TypeOthers")
            };

            // Rebuilt arrays replace the old ones whole, so the next GUI pass draws the new
            // language without further steps.
            Debug.Log("[AutoLootMod] UI语言刷新完成");
        }

    }
}
