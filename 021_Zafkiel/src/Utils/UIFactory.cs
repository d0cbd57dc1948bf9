using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Zafkiel.Utils
{
    /// <summary>
    /// Builds uGUI elements. Each one is a root GameObject the caller parents where it belongs.
    /// </summary>
    public static class UIFactory
    {
        public enum TabWidthMode
        {
            Equal
        }

        public enum ButtonStyle
        {
            Info,
            Success,
            Danger
        }

        private const float CONTROL_FONT_SIZE = 16f;

        public static Image CreatePanel(UIComponentConfig config, Color color)
        {
            var panel = CreateRect("Panel", config).gameObject.AddComponent<Image>();
            panel.color = color;
            return panel;
        }

        public static TextMeshProUGUI CreateLabel(string text, UIComponentConfig config, float fontSize, Color color, TextAlignmentOptions alignment)
        {
            var label = CreateRect("Label", config).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = fontSize;
            label.color = color;
            label.alignment = alignment;
            return label;
        }

        /// <summary>
        /// A tab strip of the given height along the top and the page area below it. AddTabToPage
        /// fills both.
        /// </summary>
        public static GameObject CreateTabPage(UIComponentConfig config, Color tabBarColor, float tabHeight, TabWidthMode widthMode)
        {
            var tabPage = CreateRect("TabPage", config).gameObject;

            var tabBar = CreateRect("TabBar", new UIComponentConfig
            {
                anchorMin = new Vector2(0, 1),
                anchorMax = Vector2.one,
                sizeDelta = new Vector2(0, tabHeight),
                pivot = new Vector2(0.5f, 1)
            });
            tabBar.gameObject.AddComponent<Image>().color = tabBarColor;
            tabBar.SetParent(tabPage.transform, false);

            var pages = CreateRect("TabContent", new UIComponentConfig
            {
                anchorMin = Vector2.zero,
                anchorMax = Vector2.one,
                anchoredPosition = new Vector2(0, -tabHeight / 2),
                sizeDelta = new Vector2(0, -tabHeight),
                pivot = new Vector2(0.5f, 0.5f)
            });
            pages.SetParent(tabPage.transform, false);
            return tabPage;
        }

        /// <summary>
        /// Adds a tab button and its page. The first page added is shown; clicking a tab shows its
        /// page and hides the others. Tabs share the strip's width equally.
        /// </summary>
        public static void AddTabToPage(GameObject tabPage, string title, GameObject content, ButtonStyle style)
        {
            Transform tabBar = tabPage.transform.Find("TabBar");
            Transform pages = tabPage.transform.Find("TabContent");

            content.transform.SetParent(pages, false);
            content.SetActive(pages.childCount == 1);

            var tab = CreateStyledButton(title, style, () =>
            {
                foreach (Transform page in pages)
                    page.gameObject.SetActive(page == content.transform);
            });
            tab.transform.SetParent(tabBar, false);

            int count = tabBar.childCount;
            for (int i = 0; i < count; i++)
            {
                var tabRect = (RectTransform)tabBar.GetChild(i);
                tabRect.anchorMin = new Vector2((float)i / count, 0);
                tabRect.anchorMax = new Vector2((float)(i + 1) / count, 1);
                tabRect.offsetMin = Vector2.zero;
                tabRect.offsetMax = Vector2.zero;
            }
        }

        public static Toggle CreateToggle(string label, bool isOn, UnityAction<bool> onValueChanged)
        {
            var rect = CreateRect(label, null);
            var toggle = rect.gameObject.AddComponent<Toggle>();
            toggle.isOn = isOn;
            toggle.onValueChanged.AddListener(onValueChanged);
            AddControlLabel(rect, label);
            return toggle;
        }

        public static Slider CreateSlider(string label, float minValue, float maxValue, float value, UnityAction<float> onValueChanged)
        {
            var rect = CreateRect(label, null);
            var slider = rect.gameObject.AddComponent<Slider>();
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.value = value;
            slider.onValueChanged.AddListener(onValueChanged);
            AddControlLabel(rect, label);
            return slider;
        }

        public static Button CreateStyledButton(string text, ButtonStyle style, UnityAction onClick)
        {
            var rect = CreateRect(text, null);
            rect.gameObject.AddComponent<Image>().color = style switch
            {
                ButtonStyle.Success => new Color(0.2f, 0.6f, 0.3f, 1f),
                ButtonStyle.Danger => new Color(0.8f, 0.2f, 0.2f, 1f),
                _ => new Color(0.2f, 0.4f, 0.8f, 1f)
            };
            var button = rect.gameObject.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            AddControlLabel(rect, text);
            return button;
        }

        private static RectTransform CreateRect(string name, UIComponentConfig config)
        {
            var rect = new GameObject(name).AddComponent<RectTransform>();
            if (config != null)
            {
                rect.anchorMin = config.anchorMin;
                rect.anchorMax = config.anchorMax;
                rect.pivot = config.pivot;
                rect.anchoredPosition = config.anchoredPosition;
                rect.sizeDelta = config.sizeDelta;
            }
            return rect;
        }

        private static void AddControlLabel(RectTransform control, string text)
        {
            var fill = new UIComponentConfig { anchorMax = Vector2.one, pivot = new Vector2(0.5f, 0.5f) };
            CreateLabel(text, fill, CONTROL_FONT_SIZE, Color.white, TextAlignmentOptions.Center).transform.SetParent(control, false);
        }
    }
}
