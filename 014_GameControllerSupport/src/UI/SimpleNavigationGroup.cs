/*
 * Provides a general navigation group holding one flat list of focusables, which by default is
 * filled in Awake from components on its direct children. While enabled it registers itself with
 * FocusManager. Directional searches are handed to FocusManager.FindNearestFocusable, scoped to
 * this group.
 */
using System.Collections.Generic;
using System.Linq;
using GameControllerSupport;
using UnityEngine;

namespace GameControllerSupport.UI
{
    /// <summary>
    /// 简单导航组实现
    /// 用于大部分简单场景，提供基础的平面导航
    /// </summary>
    public class SimpleNavigationGroup : MonoBehaviour, INavigationGroup
    {
        // 导航组设置
        [Header("导航组设置")]
        [Tooltip("组名")]
        public string groupName = "NavigationGroup";

        /// <summary>
        /// An index in range is returned even if that element cannot be focused; an out-of-range
        /// index falls back to the first element that can be focused.
        /// </summary>
        [Tooltip("默认聚焦元素的索引")]
        public int defaultFocusableIndex = 0;

        [Tooltip("是否自动收集子对象中的IFocusable")]
        public bool autoCollectFocusables = true;

        [Tooltip("是否激活")]
        public bool isActive = true;

        // 可聚焦元素列表
        private List<IFocusable> focusables = new List<IFocusable>();

        // INavigationGroup 实现
        public string GroupName => groupName;
        public List<IFocusable> Focusables => focusables;
        public IFocusable DefaultFocusable
        {
            get
            {
                // Null for an empty group.
                if (focusables.Count == 0)
                    return null;

                if (defaultFocusableIndex >= 0 && defaultFocusableIndex < focusables.Count)
                    return focusables[defaultFocusableIndex];

                return focusables.FirstOrDefault(f => f.CanBeFocused);
            }
        }

        public bool IsActive
        {
            get => isActive;
            set => isActive = value;
        }

        /// <summary>
        /// 注册可聚焦元素
        /// </summary>
        public void RegisterFocusable(IFocusable focusable)
        {
            // Null and duplicates are ignored, and a duplicate does not have its back-link set
            // again.
            if (focusable == null || focusables.Contains(focusable))
                return;

            focusables.Add(focusable);
            focusable.NavigationGroup = this;
            Debug.Log($"[SimpleNavigationGroup] {GroupName}: Registered {focusable}");
        }

        /// <summary>
        /// 取消注册可聚焦元素
        /// </summary>
        public void UnregisterFocusable(IFocusable focusable)
        {
            if (focusable == null)
                return;

            // The element's NavigationGroup link is left pointing at this group.
            focusables.Remove(focusable);
            Debug.Log($"[SimpleNavigationGroup] {GroupName}: Unregistered {focusable}");
        }

        /// <summary>
        /// 查找下一个可聚焦元素
        /// </summary>
        public IFocusable FindNextFocusable(IFocusable current, Vector2 direction)
        {
            // Returns null rather than a default when nothing is focused or the group is empty.
            if (current == null || focusables.Count == 0)
                return null;

            // 使用FocusManager的方向搜索算法
            Vector2 currentPos = current.RectTransform.position;
            IFocusable nextFocus = FocusManager.FindNearestFocusable(currentPos, direction, this);

            return nextFocus;
        }

        /// <summary>
        /// Awake runs before OnEnable, so the group is already filled when it registers and logs
        /// its count.
        /// </summary>
        private void Awake()
        {
            if (autoCollectFocusables)
            {
                CollectFocusables();
            }
        }

        private void OnEnable()
        {
            FocusManager.RegisterNavigationGroup(this);
            Debug.Log($"[SimpleNavigationGroup] {GroupName}: Enabled with {focusables.Count} focusables");
        }

        private void OnDisable()
        {
            FocusManager.UnregisterNavigationGroup(this);
            Debug.Log($"[SimpleNavigationGroup] {GroupName}: Disabled");
        }

        /// <summary>
        /// 收集子对象中的所有IFocusable
        /// </summary>
        public void CollectFocusables()
        {
            // Clearing first means elements registered by hand are lost on every refresh, and
            // elements that are no longer children keep their NavigationGroup link.
            focusables.Clear();

            // 获取所有子对象中的IFocusable组件
            foreach (Transform child in transform)
            {
                // Only direct children are scanned, and only the first IFocusable component on
                // each one is taken; grandchildren are not included.
                IFocusable focusable = child.GetComponent<IFocusable>();
                if (focusable != null)
                {
                    RegisterFocusable(focusable);
                }
            }

            Debug.Log($"[SimpleNavigationGroup] {GroupName}: Collected {focusables.Count} focusables");
        }

        /// <summary>
        /// 刷新可聚焦元素列表
        /// </summary>
        public void RefreshFocusables()
        {
            CollectFocusables();
        }

        /// <summary>
        /// 创建导航组并立即激活
        /// </summary>
        public void ActivateAndFocus()
        {
            FocusManager.SetNavigationGroup(this);
        }
    }
}
