/*
 * Draws a toggleable overlay in the top-right area that lists the unfinished, displayable tasks of
 * the active quests, grouped under each quest's name. Awake builds or reuses a persistent canvas
 * holding a panel, a background, the shown text and a hidden measuring text, and subscribes to the
 * static quest events. Each frame Update reads the hotkey, activates the canvas only when the
 * player toggled it on, a raid or base level is loaded and no gameplay view is open, and, while
 * visible, rebuilds on a 0.5 s cooldown. A rebuild keeps a first-seen quest order, cuts the list
 * by an estimated height and sizes the panel from the measured text. The per-task signatures, the
 * stored order, the last quest count and the two timestamps are shared state that decide whether a
 * rebuild changes anything.
 */
using Duckov.Quests;
using Duckov.Scenes;
using Duckov.UI;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zafkiel.Utils;
using TMPro;

namespace Zafkiel.Features
{
    public class QuestTracker : MonoBehaviour
    {
        private static QuestTracker _instance;
        /// <summary>
        /// Assigned in Awake, so it points at whichever tracker ran Awake last.
        /// </summary>
        public static QuestTracker Instance
        {
            get => _instance;
            private set => _instance = value;
        }

        /// <summary>
        /// False both when no canvas exists and when RefreshQuestPanel has deactivated it, so
        /// Update skips rebuilding while the panel is hidden.
        /// </summary>
        public bool Visible => _questCanvas != null && _questCanvas.gameObject.activeInHierarchy;

        private Key _hotKey = Key.Period;
        private I18nManager i18NManager = I18nManager.Instance;
        /// <summary>
        /// The player's toggle only; the canvas also needs a level and no open view before it
        /// shows.
        /// </summary>
        private bool _panelDisplay = false;
        private Canvas _questCanvas;
        private RectTransform _questPanel;
        private TextMeshProUGUI _questText;
        private TextMeshProUGUI _measurerText; // 专门用于测量文本尺寸的组件
        /// <summary>
        /// These three are overwritten by AdjustTextSettingsForResolution; the usable text width is
        /// _maxCharsPerLine * _charWidth, for example 15 * 22 = 330 at 1920 wide.
        /// </summary>
        private float _charWidth = 22f; // 调整字符宽度
        private int _maxCharsPerLine = 20; // 调整最大字符数
        private float _lineHeightMultiplier = 1.2f; // 调整行高乘数
        private Vector2 _lastScreenSize;
        private string _lastQuestText = "";
        private int _lastQuestCount = 0;
        /// <summary>
        /// Keyed by GetTaskUniqueId, valued by GetTaskStateSignature; rebuilt whole by
        /// UpdateTaskStates.
        /// </summary>
        private Dictionary<int, string> _lastTaskStates = new(); // 存储任务状态签名，而非ID
        /// <summary>
        /// Time of the last UpdateQuestDisplay call; setting it to 0 makes the next visible frame
        /// pass the 0.5 s cooldown.
        /// </summary>
        private float _lastUpdateTime = 0f;
        private const float UPDATE_COOLDOWN = 0.5f; // 更新冷却时间
        /// <summary>
        /// Quest IDs in the order they were first displayed, so the list does not reshuffle when
        /// the game reorders its active quests.
        /// </summary>
        private List<int> _stableQuestOrder = new(); // 稳定的任务排序

        // 固定间距设置
        private const float PANEL_PADDING_H = 20f;    // 水平边距
        private const float PANEL_PADDING_V = 20f;    // 垂直边距
        private const float TOP_MARGIN_RATIO = 0.15f; // 面板顶部边距：距离屏幕顶部的比例
        /// <summary>
        /// With a 1080 px screen this caps the panel at 702 px, leaving 662 px for text after the
        /// two vertical paddings.
        /// </summary>
        private const float MAX_HEIGHT_RATIO = 0.65f; // 面板最大高度：最高任务面板高度占比
        private const float MIN_PANEL_WIDTH = 200f;    // 最小面板宽度
        private const float MIN_PANEL_HEIGHT = 100f;   // 最小面板高度，适应空内容
        private float _lastStableUpdateTime = 0f;
        /// <summary>
        /// Even when nothing is detected as changed, the text is rebuilt once this much time has
        /// passed, checked at most every UPDATE_COOLDOWN.
        /// </summary>
        private const float STABLE_UPDATE_COOLDOWN = 1.5f; // 稳定更新的冷却时间

        private void Awake()
        {
            // The quest events are static, so the handlers stay registered until OnDestroy removes
            // them.
            Instance = this;
            Debug.Log("[FenrozaMod] QuestTracker Awake.");
            InitializeCanvas();

            // 订阅任务状态变化事件
            Quest.onQuestStatusChanged += OnQuestStatusChanged;
            Quest.onQuestCompleted += OnQuestCompleted;
        }

        private void OnDestroy()
        {
            Quest.onQuestStatusChanged -= OnQuestStatusChanged;
            Quest.onQuestCompleted -= OnQuestCompleted;
        }

        private void OnQuestStatusChanged(Quest quest)
        {
            // Only the timer is reset; whether the text really changes is still decided by
            // ShouldDoStableUpdate comparing task signatures.
            _lastUpdateTime = 0f; // 强制更新
        }

        private void OnQuestCompleted(Quest quest)
        {
            _lastUpdateTime = 0f; // 强制更新
        }

        private void InitializeCanvas()
        {
            // Returns early once a canvas is known, so the calls from Awake, OnEnable,
            // RefreshQuestPanel and UpdateQuestDisplay build the UI at most once per tracker.
            if (_questCanvas != null) return;

            // 创建主Canvas
            // Inactive canvases are included, since the canvas is hidden by default.
            var existingCanvas = FindObjectsOfType<Canvas>(true).FirstOrDefault(c => c.name == "Fenroza.QuestTrack.Canvas")?.gameObject;
            // The canvas survives scene loads, so a tracker created later finds it by name instead
            // of building a second overlay.
            if (existingCanvas != null)
            {
                _questCanvas = existingCanvas.GetComponent<Canvas>();
                _questPanel = _questCanvas.transform.Find("Fenroza.QuestTrack.Panel")?.GetComponent<RectTransform>();
                // The panel is the canvas's first child and the QuestTextMeasurer comes after it,
                // so the first text found, inactive ones included, is the shown text.
                _questText = _questCanvas.GetComponentInChildren<TextMeshProUGUI>(true);
                _measurerText = _questCanvas.transform.Find("QuestTextMeasurer")?.GetComponent<TextMeshProUGUI>();

                Debug.Log("[FenrozaMod] Reusing existing Quest UI");
            }
            else
            {
                CreateCanvas();
            }

            // Runs before CreateMeasurerText so the measurer copies the font size chosen for this
            // resolution.
            AdjustTextSettingsForResolution();
            CreateMeasurerText(); // 创建测量专用的文本组件

            _lastScreenSize = new Vector2(Screen.width, Screen.height);
            // Starts hidden because _panelDisplay begins false; RefreshQuestPanel takes over on
            // the next frame.
            _questCanvas.gameObject.SetActive(_panelDisplay);
        }

        private void AdjustTextSettingsForResolution()
        {
            float screenWidth = Screen.width;

            // Widths: 2560 and up give 20 * 24 = 480 px of text, 1920 and up give 15 * 22 = 330
            // px, anything smaller 10 * 20 = 200 px.
            if (screenWidth >= 2560)
            {
                _maxCharsPerLine = 20;
                _charWidth = 24f; // 调整宽分辨率字符宽度
                if (_questText != null) _questText.fontSize = 22;
            }
            else if (screenWidth >= 1920)
            {
                _maxCharsPerLine = 15;
                _charWidth = 22f; // 调整中等分辨率字符宽度
                if (_questText != null) _questText.fontSize = 20;
            }
            else
            {
                _maxCharsPerLine = 10;
                _charWidth = 20f; // 调整小分辨率字符宽度
                if (_questText != null) _questText.fontSize = 18;
            }
            // Keeps the measurer's font size equal to the shown text so measured heights match
            // what is drawn.
            if (_measurerText != null) _measurerText.fontSize = _questText.fontSize;
        }

        private void CreateCanvas()
        {
            var canvasObj = new GameObject("Fenroza.QuestTrack.Canvas");
            _questCanvas = canvasObj.AddComponent<Canvas>();
            // Screen-space overlay with sorting order 999 draws above canvases with a lower order.
            _questCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            _questCanvas.sortingOrder = 999;

            var scaler = canvasObj.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Scales the UI against a 1920x1080 reference, weighing width and height equally.
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;

            CreatePanel();
            // Keeps the whole overlay alive across scene changes.
            DontDestroyOnLoad(canvasObj);
        }

        private void CreatePanel()
        {
            var panelObj = new GameObject("Fenroza.QuestTrack.Panel");
            panelObj.transform.SetParent(_questCanvas.transform);
            _questPanel = panelObj.AddComponent<RectTransform>();

            // 右对齐
            _questPanel.anchorMin = new Vector2(1, 0.85f);
            _questPanel.anchorMax = new Vector2(1, 0.85f);
            _questPanel.pivot = new Vector2(1, 1);
            _questPanel.anchoredPosition = new Vector2(-PANEL_PADDING_H, 0);

            // 设置初始面板大小
            float panelWidth = _maxCharsPerLine * _charWidth + (PANEL_PADDING_H * 2);
            // The height starts at MIN_PANEL_HEIGHT and is replaced the first time AdjustPanelSize
            // or SetEmptyQuestText runs.
            _questPanel.sizeDelta = new Vector2(panelWidth, MIN_PANEL_HEIGHT);

            // 创建背景
            CreateBackground(panelObj);
            // 创建文本容器
            CreateTextContainer(panelObj);
        }

        private void CreateBackground(GameObject panelObj)
        {
            var bgObj = new GameObject("Background");
            bgObj.transform.SetParent(panelObj.transform);
            var bgImage = bgObj.AddComponent<Image>();

            var bgRect = bgObj.GetComponent<RectTransform>();
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            bgRect.offsetMin = Vector2.zero;
            bgRect.offsetMax = Vector2.zero;

            var bgSprite = Resources.Load<Sprite>("UI/Background");
            // Without the sprite the image still draws as a plain tinted rectangle.
            if (bgSprite != null)
            {
                bgImage.sprite = bgSprite;
                bgImage.type = Image.Type.Sliced;
            }

            bgImage.color = new Color(0f, 0f, 0f, 0.35f); // 更透明，减少对准星视线干扰
        }

        private void CreateTextContainer(GameObject panelObj)
        {
            var textContainerObj = new GameObject("TextContainer");
            textContainerObj.transform.SetParent(panelObj.transform);
            var textRect = textContainerObj.AddComponent<RectTransform>();

            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            // Insets the text 20 px on every side, matching the paddings AdjustPanelSize adds
            // around the measured text.
            textRect.offsetMin = new Vector2(PANEL_PADDING_H, PANEL_PADDING_V);
            textRect.offsetMax = new Vector2(-PANEL_PADDING_H, -PANEL_PADDING_V);

            // 显示用的文本组件
            _questText = textContainerObj.AddComponent<TextMeshProUGUI>();
            _questText.alignment = TextAlignmentOptions.TopLeft;
            _questText.fontSize = 18;
            _questText.enableWordWrapping = true;
            // Text taller than the box is cut off rather than spilling outside the panel.
            _questText.overflowMode = TextOverflowModes.Truncate;
            _questText.text = "（任务追踪器初始化中...）";
        }

        private void CreateMeasurerText()
        {
            // 创建专门用于测量的文本组件（不显示）
            if (_measurerText != null) return;

            var measurerObj = new GameObject("QuestTextMeasurer");
            // Kept inactive except during the brief measurements in GetSingleLineHeight and
            // MeasureTextSize.
            measurerObj.SetActive(false); // 保持隐藏
            measurerObj.transform.SetParent(_questCanvas.transform, false);

            _measurerText = measurerObj.AddComponent<TextMeshProUGUI>();
            CopyTextProperties(_questText, _measurerText);

            // 设置测量组件的属性
            var rect = _measurerText.rectTransform;
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);

            DontDestroyOnLoad(measurerObj);
        }

        /// <summary>
        /// Copies only font and layout settings, not size or text, so the measurer wraps like the
        /// shown text once its width is set.
        /// </summary>
        private void CopyTextProperties(TextMeshProUGUI source, TextMeshProUGUI target)
        {
            target.font = source.font;
            target.fontSize = source.fontSize;
            target.fontStyle = source.fontStyle;
            target.fontWeight = source.fontWeight;
            target.alignment = source.alignment;
            target.enableWordWrapping = source.enableWordWrapping;
            target.richText = source.richText;
            target.lineSpacing = source.lineSpacing;
            target.characterSpacing = source.characterSpacing;
        }

        private void Update()
        {
            // The key is read and the active state refreshed before the Visible check, so a toggle
            // shows or hides the panel in the same frame.
            HandleKeyPress();
            RefreshQuestPanel();

            if (Visible && ShouldUpdateQuestDisplay())
            {
                UpdateQuestDisplay();
            }
        }

        /// <summary>
        /// Only reached while visible because of the short-circuit in Update, so a resize that
        /// happened while hidden is picked up on the first visible frame.
        /// </summary>
        private bool ShouldUpdateQuestDisplay()
        {
            // 检查屏幕尺寸变化
            Vector2 currentSize = new Vector2(Screen.width, Screen.height);
            bool screenSizeChanged = currentSize != _lastScreenSize;

            if (screenSizeChanged)
            {
                _lastScreenSize = currentSize;
                // A resize bypasses the cooldown and recomputes character width and font size
                // before the rebuild.
                AdjustTextSettingsForResolution();
                return true;
            }

            // 检查时间冷却
            bool cooldownPassed = Time.unscaledTime - _lastUpdateTime >= UPDATE_COOLDOWN;
            return cooldownPassed;
        }

        private void HandleKeyPress()
        {
            // Keyboard.current is null when no keyboard is connected, and the key is then ignored.
            if (Keyboard.current != null && Keyboard.current[_hotKey].wasPressedThisFrame)
            {
                TogglePanel();
            }
        }

        private void TogglePanel()
        {
            _panelDisplay = !_panelDisplay;
            RefreshQuestPanel();

            // Rebuilds at once when switching on; because UpdateQuestDisplay stamps
            // _lastUpdateTime, the Update call later in the same frame fails the cooldown and does
            // not rebuild again.
            if (_panelDisplay)
            {
                _lastUpdateTime = 0f; // 强制更新
                UpdateQuestDisplay();
            }
        }

        private void RefreshQuestPanel()
        {
            if (_questCanvas == null)
            {
                // The canvas is built but left in the state InitializeCanvas chose; activation
                // waits for the next call.
                InitializeCanvas();
                return;
            }

            bool isLevel = LevelManager.Instance != null &&
                          (LevelManager.Instance.IsRaidMap || LevelManager.Instance.IsBaseLevel);

            bool isUIViewOpen = GameplayUIManager.Instance != null &&
                              GameplayUIManager.Instance.ActiveView != null;

            // Example: toggled on inside a raid map but with an inventory-like view active, the
            // overlay stays hidden until the view closes.
            bool shouldActive = _panelDisplay && isLevel && !isUIViewOpen;
            _questCanvas.gameObject.SetActive(shouldActive);
        }

        private void UpdateQuestDisplay()
        {
            try
            {
                // Stamped first, so calls that return early or throw still count against the
                // cooldown.
                _lastUpdateTime = Time.unscaledTime;

                if (_questText == null || _questPanel == null)
                {
                    InitializeCanvas();
                    return;
                }

                var quests = QuestManager.Instance?.ActiveQuests;
                if (quests == null || quests.Count == 0)
                {
                    SetEmptyQuestText();
                    return;
                }

                // 检查是否需要做稳定的更新
                if (ShouldDoStableUpdate(quests))
                {
                    string newQuestText = BuildStableQuestText(quests);
                    AdjustPanelSize(newQuestText);
                    UpdateTaskStates(quests);
                    _lastQuestText = newQuestText;
                    _lastQuestCount = quests.Count;
                    _lastStableUpdateTime = Time.unscaledTime;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[QuestTracker] Update error: {ex}");
                SetEmptyQuestText();
            }
        }

        /// <summary>
        /// A removed task alone is not detected here, since only missing or changed keys are
        /// checked; it shows up through a count change or the 1.5 s timeout.
        /// </summary>
        private bool ShouldDoStableUpdate(List<Quest> quests)
        {
            // 任务数量发生变化，需要更新
            if (quests.Count != _lastQuestCount)
                return true;

            // 检查是否超过稳定更新的冷却时间
            if (Time.unscaledTime - _lastStableUpdateTime >= STABLE_UPDATE_COOLDOWN)
                return true;

            // 检查任务状态是否发生实质性变化
            foreach (var quest in quests)
            {
                if (quest.Tasks == null) continue;

                foreach (var task in quest.Tasks)
                {
                    if (task == null) continue;

                    string currentStateSignature = GetTaskStateSignature(task);
                    int taskUniqueId = GetTaskUniqueId(quest, task);

                    if (_lastTaskStates.TryGetValue(taskUniqueId, out string lastStateSignature))
                    {
                        if (currentStateSignature != lastStateSignature)
                            return true;
                    }
                    else
                    {
                        return true; // 新任务出现
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// bool.ToString gives "True"/"False", while a non-interactable task gives lowercase
        /// "false", so an unfinished, uninspected, non-interactable task reads "False_False_false"
        /// and turning interactable without a valid interaction changes it to "False_False_False".
        /// </summary>
        private string GetTaskStateSignature(Task task)
        {
            // 生成任务状态签名，而非依赖任务ID
            return $"{task.IsFinished()}_{task.NeedInspection}_{(task.Interactable ? task.PossibleValidInteraction.ToString() : "false")}";
        }

        private int GetTaskUniqueId(Quest quest, Task task)
        {
            // 使用组合ID作为唯一标识
            return quest.ID * 1000 + task.ID;
        }

        private void UpdateTaskStates(List<Quest> quests)
        {
            // Cleared first so tasks of quests that left the list do not linger as stale keys.
            _lastTaskStates.Clear();
            foreach (var quest in quests)
            {
                if (quest.Tasks == null) continue;

                foreach (var task in quest.Tasks)
                {
                    if (task == null) continue;

                    int taskUniqueId = GetTaskUniqueId(quest, task);
                    _lastTaskStates[taskUniqueId] = GetTaskStateSignature(task);
                }
            }
        }

        private string BuildStableQuestText(List<Quest> quests)
        {
            // 过滤出实际需要显示的任务
            var displayQuests = quests.Where(ShouldDisplayQuest).ToList();

            // 更新稳定排序
            UpdateStableQuestOrder(displayQuests);

            // 按照稳定排序重新排列任务
            var stableQuests = displayQuests
                .OrderBy(q => _stableQuestOrder.IndexOf(q.ID))
                .ToList();

            float maxHeight = Screen.height * MAX_HEIGHT_RATIO;
            float maxContentHeight = maxHeight - (PANEL_PADDING_V * 2); // 可用内容高度

            float maxWidth = _maxCharsPerLine * _charWidth;
            // Measured once per rebuild and reused for every line of the estimate.
            float singleLineHeight = GetSingleLineHeight(maxWidth); // 动态测量单行高度

            var questEntries = new List<string>();
            float currentHeight = 0f;
            int displayedQuests = 0;

            // Example: with a 24 px line and 1.2 multiplier, a quest with 2 tasks is estimated at
            // 3 * 28.8 = 86.4 px, so about seven such quests fit in 662 px; wrapped task lines
            // still count as one line, and AdjustPanelSize caps the real height.
            foreach (var quest in stableQuests)
            {
                List<string> questLines = new();

                // 构建任务描述
                foreach (var task in quest.Tasks)
                {
                    if (ShouldDisplayTask(task))
                    {
                        questLines.Add($" - {task.Description}");
                    }
                }

                // 如果没有可用任务，跳过
                if (questLines.Count == 0)
                    continue;

                // 估算此任务的高度（使用动态测量的单行高度）
                float questTitleHeight = singleLineHeight * _lineHeightMultiplier;
                float questTasksHeight = questLines.Count * singleLineHeight * _lineHeightMultiplier;
                float totalQuestHeight = questTitleHeight + questTasksHeight;

                // 检查是否会超过最大高度
                if (currentHeight + totalQuestHeight > maxContentHeight)
                {
                    // 如果第一个任务就超过高度限制，至少显示第一个
                    if (displayedQuests == 0)
                    {
                        questEntries.Add(quest.DisplayName);
                        questEntries.AddRange(questLines);
                        displayedQuests++;
                    }

                    // 添加"还有X个任务"提示
                    int remainingQuests = stableQuests.Count - displayedQuests;
                    if (remainingQuests > 0)
                    {
                        questEntries.Add(string.Format(i18NManager.GetText("QuestTracker.MoreQuest"), remainingQuests) ?? "");
                    }
                    break;
                }

                // 添加任务
                questEntries.Add(quest.DisplayName);
                questEntries.AddRange(questLines);
                currentHeight += totalQuestHeight;
                displayedQuests++;
            }

            // The placeholder appears when no quest passed the filters.
            return questEntries.Count == 0 ? "（无任务）" : string.Join("\n", questEntries);
        }

        // 测量单行文本高度
        private float GetSingleLineHeight(float maxWidth)
        {
            // The measurer is switched on and the canvases force-updated so preferredHeight
            // reflects the current font and width before it is read.
            _measurerText.gameObject.SetActive(true);
            _measurerText.rectTransform.sizeDelta = new Vector2(maxWidth, 0);
            _measurerText.text = "测试";

            Canvas.ForceUpdateCanvases();
            float height = _measurerText.preferredHeight;
            _measurerText.gameObject.SetActive(false);
            return height;
        }

        /// <summary>
        /// Appends unseen IDs in current order, with Contains preventing duplicates, then drops IDs
        /// no longer present.
        /// </summary>
        private void UpdateStableQuestOrder(List<Quest> currentQuests)
        {
            foreach (var quest in currentQuests)
            {
                // 如果这个任务是新任务，添加到排序列表
                if (!_stableQuestOrder.Contains(quest.ID))
                {
                    _stableQuestOrder.Add(quest.ID);
                }
            }

            // 清理已完成的任务ID（比较当前的任务列表）
            _stableQuestOrder.RemoveAll(id => !currentQuests.Any(q => q.ID == id));
        }

        private bool ShouldDisplayQuest(Quest quest)
        {
            // Completed quests are never listed.
            if (quest.Complete) return false;
            if (quest.RequireSceneInfo != null)
            {
                // The multi-scene ID is preferred; the level info scene name is used when it is
                // unavailable.
                string currentScene = MultiSceneCore.Instance?.SceneInfo?.ID ??
                                    LevelManager.GetCurrentLevelInfo().sceneName;
                // In the base level the scene requirement is ignored, so such quests still show
                // there.
                if (quest.RequireSceneInfo.ID != currentScene && !LevelManager.Instance.IsBaseLevel)
                {
                    return false;
                }
            }
            return quest.Tasks != null && quest.Tasks.Any(task => ShouldDisplayTask(task));
        }

        private bool ShouldDisplayTask(Task task)
        {
            if (task == null) return false;
            if (task.IsFinished()) return false;
            // An interactable task with a valid interaction available is left off the list, as are
            // finished and null tasks.
            if (task.Interactable && task.PossibleValidInteraction) return false;
            return true;
        }

        private void AdjustPanelSize(string text)
        {
            // BuildStableQuestText always returns text, so this branch only triggers on direct
            // calls with empty input.
            if (string.IsNullOrEmpty(text))
            {
                SetEmptyQuestText();
                return;
            }

            float maxWidth = _maxCharsPerLine * _charWidth;
            float maxHeight = Screen.height * MAX_HEIGHT_RATIO;
            float maxContentHeight = maxHeight - (PANEL_PADDING_V * 2); // 可用内容高度

            // 计算实际文本尺寸
            Vector2 textSize = MeasureTextSize(text, maxWidth);

            // 高度限制逻辑：如果文本高度超过可用内容区域，则截断显示
            float constrainedTextHeight = Mathf.Min(textSize.y, maxContentHeight);

            float panelHeight = constrainedTextHeight + (PANEL_PADDING_V * 2);
            // Width is held between 200 and the text width plus padding, for example at 1920 wide
            // a 150 px text gives 190, raised to 200, and a 400 px text caps at 330 + 40 = 370.
            float panelWidth = Mathf.Clamp(textSize.x + (PANEL_PADDING_H * 2),
                                          MIN_PANEL_WIDTH, maxWidth + (PANEL_PADDING_H * 2));

            // 确保面板总高度不超过限制
            panelHeight = Mathf.Min(panelHeight, maxHeight);

            // Text and size are set together so the panel never shows new text in an old box.
            _questText.text = text;
            _questPanel.sizeDelta = new Vector2(panelWidth, panelHeight);

            // 调试信息
            Debug.Log($"[QuestTracker] 屏幕高度: {Screen.height}, 最大面板高度: {maxHeight}, 实际面板高度: {panelHeight}, 内容高度: {constrainedTextHeight}");
        }

        private Vector2 MeasureTextSize(string text, float maxWidth)
        {
            // 使用专门的测量组件
            _measurerText.gameObject.SetActive(true);
            // A zero height with a fixed width lets preferredHeight report the wrapped height at
            // that width, and preferredWidth is capped to the same width.
            _measurerText.rectTransform.sizeDelta = new Vector2(maxWidth, 0);
            _measurerText.text = text;

            Canvas.ForceUpdateCanvases();

            var size = new Vector2(
                Mathf.Min(_measurerText.preferredWidth, maxWidth),
                _measurerText.preferredHeight
            );

            _measurerText.gameObject.SetActive(false);
            return size;
        }

        private void SetEmptyQuestText()
        {
            _questText.text = "（无任务）";

            // The wide 1000 px limit keeps the placeholder on one line, and its width sets the
            // panel, never below 200.
            var size = MeasureTextSize("（无任务）", 1000f);
            float panelWidth = Mathf.Max(size.x + (PANEL_PADDING_H * 2), MIN_PANEL_WIDTH);

            _questPanel.sizeDelta = new Vector2(panelWidth, MIN_PANEL_HEIGHT);
            _lastQuestText = _questText.text;
            // Resetting the count to 0 makes the next non-empty list fail the count check in
            // ShouldDoStableUpdate, and clearing the order restarts the first-seen ordering.
            _lastQuestCount = 0;
            _lastTaskStates.Clear();
            _stableQuestOrder.Clear();
        }

        private void OnEnable()
        {
            // OnEnable also runs right after Awake on the first enable; the guard in
            // InitializeCanvas makes that second call return early.
            InitializeCanvas();
        }
    }
}
