/*
 * Builds a settings overlay once and shows or hides it from the keyboard. Awake keeps the first
 * component as the shared instance, builds a screen-space canvas with a titled panel and three
 * tabs through UIFactory, then hides the canvas and keeps it across scene loads. Update polls the
 * current keyboard every frame: the configurable hotkey flips visibility, and Escape only closes
 * an open panel. Opening refreshes the localized title, frees and shows the cursor and calls
 * PauseMenu.Toggle when GameManager is not paused. Closing restores the cursor state saved on
 * open, so the block and unblock steps must run as a strict alternating pair.
 */
#nullable enable
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using Zafkiel.Utils;
using System;

namespace Zafkiel.Features
{
    public class CoreSetting : MonoBehaviour
    {
        /// <summary>
        /// Backing field for the shared instance; the first component to run Awake claims it, and
        /// any later copy removes itself.
        /// </summary>
        private static CoreSetting? _instance;

        /// <summary>
        /// The public setter lets other code replace or clear the shared reference directly,
        /// outside the duplicate check in Awake.
        /// </summary>
        public static CoreSetting? Instance
        {
            get => _instance;
            set => _instance = value;
        }
        
        #region UI组件
        private Canvas? _canvas;
        private RectTransform? _panel;
        private TextMeshProUGUI? _titleText;
        
        private Toggle? _exampleToggle;
        private Slider? _exampleSlider;
        private Button? _exampleButton;
        #endregion

        /// <summary>
        /// Mirrors whether the canvas is active; TogglePanel flips it, and Update reads it to
        /// decide whether Escape should close the panel.
        /// </summary>
        private bool panelVisible = false;
        /// <summary>
        /// Update reads this every frame, so a change made through SetToggleHotkey applies on the
        /// next frame without rebuilding anything.
        /// </summary>
        private Key toggleHotkey = Key.Slash;
        /// <summary>
        /// Cursor state captured by BlockCharacterInput when the panel opens and read back by
        /// UnblockCharacterInput when it closes.
        /// </summary>
        private bool wasCursorLocked = false;
        private CursorLockMode previousCursorLockMode;

        private void Awake()
        {
            // A second copy destroys only this component and returns before CreateUI, so it never
            // builds a second canvas.
            if (_instance != null)
            {
                Destroy(this);
                return;
            }

            _instance = this;
            // CreateUI runs before any Update, so _canvas and _titleText are set by the time
            // TogglePanel dereferences them with the null-forgiving operator.
            CreateUI();
            panelVisible = false;

            // 初始化时禁用Canvas而不是Panel，确保状态检查正确
            _canvas?.gameObject.SetActive(false);

            // Keeps the host object across scene loads; the canvas is a separate root object, so
            // CreateUI marks it on its own.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Keyboard.current is null when no keyboard device exists, which is why both checks test
        /// it before indexing by key.
        /// </summary>
        private void Update()
        {
            // 检测热键
            if (Keyboard.current != null && Keyboard.current[toggleHotkey].wasPressedThisFrame)
            {
                TogglePanel();
            }

            // 检测ESC键关闭面板
            if (panelVisible && Keyboard.current != null && Keyboard.current[Key.Escape].wasPressedThisFrame)
            {
                // Escape is only checked while the panel is visible, so it can close the panel but
                // never open it.
                TogglePanel();
            }
        }

        /// <summary>
        /// 创建UI界面
        /// </summary>
        private void CreateUI()
        {
            // 创建Canvas
            GameObject canvasObj = new UnityEngine.GameObject("Kurumi.CoreSetting");
            // The canvas sits on a new root object, not under this component's object, so
            // destroying the host does not take the canvas with it.
            _canvas = canvasObj.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws this overlay above other overlay canvases that use lower
            // values.
            _canvas.sortingOrder = 999;

            // ScaleWithScreenSize resizes the UI with the screen resolution; no reference
            // resolution is set here.
            var scaler = canvasObj.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            
            // The raycaster lets the toggles, sliders and buttons on this canvas receive pointer
            // clicks.
            canvasObj.AddComponent<GraphicRaycaster>();
            DontDestroyOnLoad(canvasObj);

            // 创建主面板
            var panelConfig = new UIComponentConfig
            {
                anchorMin = new Vector2(0.2f, 0.15f),
                anchorMax = new Vector2(0.8f, 0.85f),
                anchoredPosition = Vector2.zero,
                sizeDelta = Vector2.zero,
                pivot = new Vector2(0.5f, 0.5f)
            };

            // Anchors 0.2–0.8 by 0.15–0.85 with a zero size delta stretch the panel over the
            // middle 60% of the width and 70% of the height, e.g. 1152 by 756 on a 1920 by 1080
            // canvas.
            var panelImage = UIFactory.CreatePanel(panelConfig, new Color(0.1f, 0.1f, 0.1f, 0.95f));
            _panel = panelImage.GetComponent<RectTransform>();
            // worldPositionStays false keeps the anchors from panelConfig instead of recomputing
            // offsets to preserve the object's current world position.
            _panel.SetParent(_canvas.transform, false);

            // 添加阴影效果
            var shadow = panelImage.gameObject.AddComponent<Shadow>();
            shadow.effectColor = new Color(0, 0, 0, 0.5f);
            // An effect distance of (-5, -5) shifts the shadow 5 units left and 5 units down from
            // the panel.
            shadow.effectDistance = new Vector2(-5, -5);

            // 创建标题栏
            var titleConfig = new UIComponentConfig
            {
                anchorMin = new Vector2(0f, 0.92f),
                anchorMax = new Vector2(1, 1f),
                anchoredPosition = Vector2.zero,
                sizeDelta = Vector2.zero,
                pivot = new Vector2(0.5f, 1f)
            };

            // The title bar takes the top 8% of the panel (anchors 0.92 to 1), and the tab page
            // below takes anchors 0 to 0.92, so the two meet at the same line without overlap.
            var titleBg = UIFactory.CreatePanel(titleConfig, new Color(0.2f, 0.2f, 0.3f, 0.8f));
            titleBg.transform.SetParent(_panel, false);

            // 标题文本
            var titleTextConfig = new UIComponentConfig
            {
                anchorMin = Vector2.zero,
                anchorMax = Vector2.one,
                anchoredPosition = Vector2.zero,
                sizeDelta = Vector2.zero,
                pivot = new Vector2(0.5f, 0.5f)
            };

            // The title is looked up here and again on every open in TogglePanel, so a translation
            // that becomes available later still shows.
            _titleText = UIFactory.CreateLabel(GetLocalizedString("modsettings.title"), titleTextConfig, 
                20, Color.white, TextAlignmentOptions.Center);
            _titleText.fontStyle = FontStyles.Bold;
            _titleText.transform.SetParent(titleBg.transform, false);

            // 调整标题文本的RectTransform以确保垂直居中
            var titleTextRect = _titleText.GetComponent<RectTransform>();
            // Insets the label 10 units from the left and right edges of the title bar and 5 units
            // from its top and bottom.
            titleTextRect.offsetMin = new Vector2(10, 5);
            titleTextRect.offsetMax = new Vector2(-10, -5);

            // 创建标签页容器
            var tabPageConfig = new UIComponentConfig
            {
                anchorMin = new Vector2(0, 0),
                anchorMax = new Vector2(1, 0.92f),
                anchoredPosition = Vector2.zero,
                sizeDelta = Vector2.zero,
                pivot = new Vector2(0.5f, 0.5f)
            };

            var tabPage = UIFactory.CreateTabPage(tabPageConfig, new Color(0.2f, 0.2f, 0.3f, 1f), 35f, UIFactory.TabWidthMode.Equal);
            tabPage.transform.SetParent(_panel, false);

            // 创建标签页并添加到TabPage
            CreateAndAddTabPages(tabPage);

            // panelVisible is still false at this point, so the canvas starts hidden; Awake hides
            // it again after this returns.
            _canvas.gameObject.SetActive(panelVisible);
        }

        /// <summary>
        /// 创建并添加标签页到TabPage
        /// </summary>
        /// <param name="tabPage">目标TabPage</param>
        private void CreateAndAddTabPages(GameObject tabPage)
        {
            // 创建第一个标签页
            var firstContent = CreateFirstTabContent();

            // 创建第二个标签页
            var secondContent = CreateSecondTabContent();

            // 创建第三个标签页
            var thirdContent = CreateThirdTabContent();

            // 使用新的简化接口添加标签页
            UIFactory.AddTabToPage(tabPage, "主要设置", firstContent, UIFactory.ButtonStyle.Info);
            UIFactory.AddTabToPage(tabPage, "高级设置", secondContent, UIFactory.ButtonStyle.Info);
            UIFactory.AddTabToPage(tabPage, "关于", thirdContent, UIFactory.ButtonStyle.Info);
        }

        /// <summary>
        /// 创建第一个标签页内容
        /// </summary>
        private GameObject CreateFirstTabContent()
        {
            // Built without a parent; this method never attaches the content to the tab page, and
            // CreateAndAddTabPages passes it on to UIFactory.AddTabToPage.
            var content = new GameObject("FirstTabContent");
            
            // A new GameObject has only a plain Transform; adding a RectTransform replaces it so
            // that anchors and offsets can be set.
            var rectTransform = content.AddComponent<RectTransform>();
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            // With anchors at zero and one, these offsets inset the content 10 units on every side
            // of whatever parent it ends up under.
            rectTransform.offsetMin = new Vector2(10, 10); // 减少边距
            rectTransform.offsetMax = new Vector2(-10, -10);

            // 添加面板背景
            var background = content.AddComponent<Image>();
            background.color = new Color(0.15f, 0.15f, 0.15f, 0.3f);

            // Width is driven and expanded for children, but height control is off, so each
            // child's height comes from its own components.
            var layout = content.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(15, 15, 15, 15);
            layout.spacing = 15f; // 减少间距
            layout.childControlWidth = true;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            layout.childAlignment = TextAnchor.UpperLeft;

            // 创建顶部内容区域（配置选项）
            var topContainer = new GameObject("TopContent");
            topContainer.transform.SetParent(content.transform, false);
            
            var topLayoutElement = topContainer.AddComponent<LayoutElement>();
            topLayoutElement.flexibleHeight = 1f; // 占用剩余空间
            
            var topLayout = topContainer.AddComponent<VerticalLayoutGroup>();
            topLayout.padding = new RectOffset(0, 0, 0, 0);
            topLayout.spacing = 12f; // 减少Toggle间距
            topLayout.childControlWidth = true;
            topLayout.childControlHeight = false;
            topLayout.childForceExpandWidth = true;
            topLayout.childForceExpandHeight = false;

            // 创建示例开关 - 紧凑布局
            _exampleToggle = UIFactory.CreateToggle(GetLocalizedString("Enable Feature"), true, (val) => 
            {
                Debug.Log($"[KurumiMod] Toggle changed: {val}");
            });
            
            // 确保Toggle有合适的LayoutElement
            var toggleLayoutElement = _exampleToggle.GetComponent<LayoutElement>();
            // The factory's toggle may already carry a LayoutElement, so one is added only when
            // missing, which avoids a duplicate component.
            if (toggleLayoutElement == null)
                toggleLayoutElement = _exampleToggle.gameObject.AddComponent<LayoutElement>();
            toggleLayoutElement.preferredHeight = 25f;
            toggleLayoutElement.flexibleHeight = 0f;
            
            _exampleToggle.transform.SetParent(topContainer.transform, false);

            // 添加更多Toggle选项
            for (int i = 1; i <= 3; i++)
            {
                // Copies the loop variable so each callback logs its own number (1, 2, 3). Lambdas
                // that captured i directly would all see the value left after the loop, 4.
                int index = i;
                var additionalToggle = UIFactory.CreateToggle($"额外选项 {index}", false, (val) => 
                {
                    Debug.Log($"[KurumiMod] 额外选项 {index}: {val}");
                });
                
                var additionalLayoutElement = additionalToggle.GetComponent<LayoutElement>();
                if (additionalLayoutElement == null)
                    additionalLayoutElement = additionalToggle.gameObject.AddComponent<LayoutElement>();
                additionalLayoutElement.preferredHeight = 25f;
                additionalLayoutElement.flexibleHeight = 0f;
                
                additionalToggle.transform.SetParent(topContainer.transform, false);
            }

            // 创建底部按钮容器 - 固定高度，确保紧凑布局
            var bottomContainer = new GameObject("BottomContainer");
            bottomContainer.transform.SetParent(content.transform, false);
            
            // 为底部容器添加LayoutElement确保高度控制
            var bottomLayoutElement = bottomContainer.AddComponent<LayoutElement>();
            // The parts add up to 45 + 8 + 35 = 88 units, which leaves 2 units of slack in the 90.
            bottomLayoutElement.preferredHeight = 90f; // 45(滑块) + 8(间距) + 35(按钮) + 缓冲
            bottomLayoutElement.flexibleHeight = 0f;
            
            var bottomLayout = bottomContainer.AddComponent<VerticalLayoutGroup>();
            bottomLayout.padding = new RectOffset(0, 0, 0, 0);
            bottomLayout.spacing = 8f; // 减少滑块和按钮间距
            bottomLayout.childControlWidth = true;
            bottomLayout.childControlHeight = false;
            bottomLayout.childForceExpandWidth = true;
            bottomLayout.childForceExpandHeight = false;

            // 创建滑块 - 紧凑高度
            _exampleSlider = UIFactory.CreateSlider(GetLocalizedString("Volume"), 0f, 100f, 50f, (val) => 
            {
                Debug.Log($"[KurumiMod] Slider changed: {val}");
            });
            
            // 确保滑块有合适的LayoutElement
            var sliderLayoutElement = _exampleSlider.GetComponent<LayoutElement>();
            if (sliderLayoutElement == null)
                sliderLayoutElement = _exampleSlider.gameObject.AddComponent<LayoutElement>();
            sliderLayoutElement.preferredHeight = 45f;
            sliderLayoutElement.flexibleHeight = 0f;
            
            _exampleSlider.transform.SetParent(bottomContainer.transform, false);

            // 创建重置按钮 - 给予足够空间
            _exampleButton = UIFactory.CreateStyledButton(GetLocalizedString("Reset Settings"), UIFactory.ButtonStyle.Danger, () => 
            {
                Debug.Log("[KurumiMod] Reset button clicked");
                // The null-forgiving operators hold because the slider and the toggle are assigned
                // earlier in this method, before the button exists. Reset sets them back to 50 and
                // on, the values they were created with.
                _exampleSlider!.value = 50f;
                _exampleToggle!.isOn = true;
            });
            
            // 确保按钮有足够的LayoutElement高度
            var buttonLayoutElement = _exampleButton.GetComponent<LayoutElement>();
            if (buttonLayoutElement == null)
                buttonLayoutElement = _exampleButton.gameObject.AddComponent<LayoutElement>();
            buttonLayoutElement.preferredHeight = 35f; // 固定按钮高度
            buttonLayoutElement.flexibleHeight = 0f;
            
            _exampleButton.transform.SetParent(bottomContainer.transform, false);

            // Returned unparented; the caller hands it to UIFactory.AddTabToPage together with the
            // tab label.
            return content;
        }

        /// <summary>
        /// 创建第二个标签页内容
        /// </summary>
        private GameObject CreateSecondTabContent()
        {
            // Unlike the first tab, this one puts its controls directly under the content, with no
            // sub-containers or LayoutElements, and every callback only logs.
            var content = new GameObject("SecondTabContent");
            
            var rectTransform = content.AddComponent<RectTransform>();
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = new Vector2(10, 10);
            rectTransform.offsetMax = new Vector2(-10, -10);

            // 添加面板背景
            var background = content.AddComponent<Image>();
            background.color = new Color(0.15f, 0.15f, 0.2f, 0.3f);

            var layout = content.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(15, 15, 15, 15);
            layout.spacing = 12f;
            layout.childControlWidth = true;
            layout.childControlHeight = false;

            // 添加高级配置选项
            var advancedToggle = UIFactory.CreateToggle("高级功能", false, (val) => 
            {
                Debug.Log($"[KurumiMod] Advanced toggle: {val}");
            });
            advancedToggle.transform.SetParent(content.transform, false);

            // Range 1 to 10, starting at 5; the handler logs the value and stores nothing.
            var sensitivitySlider = UIFactory.CreateSlider("灵敏度", 1f, 10f, 5f, (val) => 
            {
                Debug.Log($"[KurumiMod] Sensitivity: {val}");
            });
            sensitivitySlider.transform.SetParent(content.transform, false);

            var qualitySlider = UIFactory.CreateSlider("画质设置", 0f, 100f, 75f, (val) => 
            {
                Debug.Log($"[KurumiMod] Quality: {val}");
            });
            qualitySlider.transform.SetParent(content.transform, false);

            var applyButton = UIFactory.CreateStyledButton("应用设置", UIFactory.ButtonStyle.Success, () => 
            {
                Debug.Log("[KurumiMod] Settings applied");
            });
            applyButton.transform.SetParent(content.transform, false);

            return content;
        }

        /// <summary>
        /// 创建第三个标签页内容
        /// </summary>
        private GameObject CreateThirdTabContent()
        {
            // Static labels stacked and centred, with an empty spacer object before the
            // description; nothing on this tab is interactive.
            var content = new GameObject("ThirdTabContent");
            
            var rectTransform = content.AddComponent<RectTransform>();
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = new Vector2(10, 10);
            rectTransform.offsetMax = new Vector2(-10, -10);

            // 添加面板背景
            var background = content.AddComponent<Image>();
            background.color = new Color(0.15f, 0.2f, 0.15f, 0.3f);

            var layout = content.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(20, 20, 20, 20);
            layout.spacing = 15f;
            layout.childControlWidth = true;
            layout.childControlHeight = false;
            layout.childAlignment = TextAnchor.MiddleCenter;

            // 标题
            var titleText = UIFactory.CreateLabel("Kurumi Mod", null, 24, Color.white, TextAlignmentOptions.Center);
            titleText.fontStyle = FontStyles.Bold;
            titleText.transform.SetParent(content.transform, false);

            // 版本信息
            var versionText = UIFactory.CreateLabel("版本 1.0.0", null, 16, new Color(0.8f, 0.8f, 0.8f, 1f), TextAlignmentOptions.Center);
            versionText.transform.SetParent(content.transform, false);

            // 作者信息
            var authorText = UIFactory.CreateLabel("作者: Alrara", null, 14, new Color(0.7f, 0.7f, 0.7f, 1f), TextAlignmentOptions.Center);
            authorText.transform.SetParent(content.transform, false);

            // 添加一些空白
            var spaceObj = new GameObject("Space");
            spaceObj.transform.SetParent(content.transform, false);
            var spaceLayout = spaceObj.AddComponent<LayoutElement>();
            spaceLayout.preferredHeight = 20;
            spaceLayout.flexibleHeight = 0;

            // 描述文本
            var descText = UIFactory.CreateLabel("这是一个功能强大的MOD，提供了多种设置选项来增强游戏体验。", null, 12, new Color(0.6f, 0.6f, 0.6f, 1f), TextAlignmentOptions.Center);
            descText.transform.SetParent(content.transform, false);

            return content;
        }

        

        

        /// <summary>
        /// 切换面板显示
        /// </summary>
        private void TogglePanel()
        {
            // Visibility flips first, so the canvas state and the input handling below always
            // follow the same flag.
            panelVisible = !panelVisible;
            _canvas!.gameObject.SetActive(panelVisible);

            // Opens and closes alternate, so each close reads the cursor state that the previous
            // open saved.
            if (panelVisible)
            {
                // 更新标题文本
                _titleText!.text = GetLocalizedString("modsettings.title");
                
                // 屏蔽鼠标左右键的操作
                BlockCharacterInput();
            }
            else
            {
                // 恢复鼠标左右键的操作
                UnblockCharacterInput();
            }
        }

        /// <summary>
        /// 屏蔽角色输入
        /// </summary>
        private void BlockCharacterInput()
        {
            // 记录当前鼠标锁定状态
            wasCursorLocked = Cursor.lockState != CursorLockMode.None;
            // Both the flag and the exact mode are saved, so a Confined cursor comes back as
            // Confined rather than Locked.
            previousCursorLockMode = Cursor.lockState;
            
            // 解锁鼠标光标以允许UI操作
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            
            // 暂停游戏
            if (!GameManager.Paused)
            {
                // Toggles only when GameManager reports not paused, so opening the panel over an
                // existing pause does not flip it.
                PauseMenu.Toggle();
            }
            
            // 隐藏暂停菜单
            var pauseMenu = UnityEngine.Object.FindObjectOfType<PauseMenu>();
            // FindObjectOfType returns only active objects. The menu is hidden after pausing so
            // that it does not sit alongside this panel.
            if (pauseMenu != null && pauseMenu.gameObject.activeInHierarchy)
            {
                pauseMenu.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// 解除角色输入屏蔽
        /// </summary>
        private void UnblockCharacterInput()
        {
            // 恢复鼠标光标
            if (wasCursorLocked)
            {
                // After going back to a locked or confined mode, the cursor stays hidden; a cursor
                // that was free before opening stays free and visible.
                Cursor.lockState = previousCursorLockMode;
                Cursor.visible = false;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            
            // 恢复游戏暂停状态
            if (GameManager.Paused)
            {
                // Toggles whenever GameManager reports paused, including a pause that was already
                // in effect before the panel opened.
                PauseMenu.Toggle();
            }
        }

        /// <summary>
        /// 获取本地化文本
        /// </summary>
        private string GetLocalizedString(string key)
        {
            // Falls back to the key itself when the manager has no instance or returns null; for
            // example, "Volume" then shows as Volume.
            return I18nManager.Instance?.GetText(key) ?? key; // 如果本地化系统不可用，返回键名
        }

        /// <summary>
        /// 设置快捷键
        /// </summary>
        public void SetToggleHotkey(Key key)
        {
            // Update reads this field every frame, so the new key works from the next frame;
            // Escape still closes an open panel whatever key is chosen.
            toggleHotkey = key;
        }
    }
}
