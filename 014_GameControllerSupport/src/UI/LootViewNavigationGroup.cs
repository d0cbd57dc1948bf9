/*
 * Drives gamepad focus across a loot screen divided into four containers: equipment slots,
 * character inventory, pet inventory and loot target. Each container keeps its own list of
 * focusables, and a flat list of every registered element is kept alongside for FocusManager.
 * Setup must run first to build the containers. After that, RegisterToContainer places elements
 * and SetContainerActive turns containers on or off. A directional move first searches the current
 * element's container by position and angle, then falls back to the best match across all active
 * containers. Tab input steps through active containers that have a focusable element, starting
 * from the container that focus last moved into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Duckov.UI;
using GameControllerSupport;
using UnityEngine;
using UnityEngine.UI;

namespace GameControllerSupport.UI
{
    /// <summary>
    /// LootView专用导航组
    /// 管理装备栏、背包、宠物背包等多个容器
    /// 支持Tab键(导航组按钮)快速切换容器
    /// </summary>
    public class LootViewNavigationGroup : MonoBehaviour, INavigationGroup
    {
        // 容器类型枚举
        public enum ContainerType
        {
            EquipmentSlots,      // 装备栏
            CharacterInventory,  // 角色背包
            PetInventory,        // 宠物背包
            LootTarget          // 掉落目标物品
        }

        // 容器定义
        private class Container
        {
            public ContainerType Type;
            public string Name;
            /// <summary>
            /// Elements navigated within this container; every element added through
            /// RegisterToContainer also ends up in allFocusables.
            /// </summary>
            public List<IFocusable> Focusables = new List<IFocusable>();
            /// <summary>
            /// DefaultFocusable, tab switching and the cross-container search all skip inactive
            /// containers, but FindNextFocusable still searches the current element's own container
            /// even when it is inactive.
            /// </summary>
            public bool IsActive;
        }

        // 容器列表
        private List<Container> containers = new List<Container>();
        /// <summary>
        /// Set by Setup, by FindNextFocusable and by SwitchContainer, so a tab switch always steps
        /// on from the container that directional navigation last reached.
        /// </summary>
        private Container currentContainer;
        private int currentContainerIndex = 0;

        // LootView引用
        private LootView lootView;

        // 所有可聚焦元素
        private List<IFocusable> allFocusables = new List<IFocusable>();

        // INavigationGroup 实现
        public string GroupName => "LootView";
        /// <summary>
        /// Returns the live list rather than a copy, so callers see later registrations and
        /// removals.
        /// </summary>
        public List<IFocusable> Focusables => allFocusables;
        public IFocusable DefaultFocusable
        {
            // Containers are tried in list order (equipment, character inventory, pet, loot
            // target), and inactive ones are skipped; null if nothing can be focused, including
            // before Setup.
            get
            {
                // 返回第一个有可聚焦元素的激活容器中的第一个可聚焦元素
                return containers.Where(c => c.IsActive).SelectMany(c => c.Focusables).FirstOrDefault(f => f.CanBeFocused);
            }
        }

        public bool IsActive { get; set; } = true;

        /// <summary>
        /// 注册可聚焦元素
        /// </summary>
        public void RegisterFocusable(IFocusable focusable)
        {
            // A duplicate returns before the back-link is set, so registering the same element
            // twice changes nothing.
            if (focusable == null || allFocusables.Contains(focusable))
                return;

            allFocusables.Add(focusable);
            focusable.NavigationGroup = this;

            Debug.Log($"[LootViewNavigationGroup] Registered focusable: {focusable}");
        }

        /// <summary>
        /// 取消注册
        /// </summary>
        public void UnregisterFocusable(IFocusable focusable)
        {
            if (focusable == null)
                return;

            // The element is removed from the flat list and from every container, but its
            // NavigationGroup link is left as it was.
            allFocusables.Remove(focusable);

            // 从容器中移除
            foreach (var container in containers)
            {
                container.Focusables.Remove(focusable);
            }

            Debug.Log($"[LootViewNavigationGroup] Unregistered focusable: {focusable}");
        }

        /// <summary>
        /// 查找下一个可聚焦元素（二维网格算法）
        /// </summary>
        public IFocusable FindNextFocusable(IFocusable current, Vector2 direction)
        {
            // With nothing focused, navigation starts at the default element, which may itself be
            // null.
            if (current == null)
                return DefaultFocusable;

            // 1. 确定当前元素所在的容器（记下它，Tab切换从这里继续）
            currentContainer = FindContainerForFocusable(current);
            if (currentContainer != null)
            {
                currentContainerIndex = containers.IndexOf(currentContainer);
                // 2. 在当前容器内查找最近元素
                Vector2 fromPos = current.RectTransform.position;
                IFocusable nextInContainer = FindNearestInContainer(currentContainer, fromPos, direction);

                if (nextInContainer != null && nextInContainer != current)
                {
                    return nextInContainer;
                }
            }

            // 3. 跨容器导航（当前容器没有找到，或已经在容器边缘）
            // 搜索其他容器
            IFocusable nextCross = FindNearestCrossContainer(current, direction);
            if (nextCross != null)
            {
                // 焦点进入另一个容器，Tab切换从那个容器继续
                currentContainer = FindContainerForFocusable(nextCross);
                // Keeps the tab index following focus into the newly entered container.
                currentContainerIndex = containers.IndexOf(currentContainer);
            }
            return nextCross;
        }

        /// <summary>
        /// 设置LootView引用
        /// </summary>
        public void Setup(LootView view)
        {
            lootView = view;
            // Calling Setup again rebuilds the containers and drops all container membership,
            // while allFocusables keeps its entries.
            InitializeContainers();

            Debug.Log($"[LootViewNavigationGroup] Setup complete with {containers.Count} containers");
        }

        /// <summary>
        /// 初始化容器
        /// </summary>
        private void InitializeContainers()
        {
            // The order of the additions below fixes both the tab cycle order and the priority
            // used by DefaultFocusable.
            containers.Clear();

            // 装备栏容器
            containers.Add(new Container
            {
                Type = ContainerType.EquipmentSlots,
                Name = "EquipmentSlots",
                IsActive = true
            });

            // 角色背包容器
            containers.Add(new Container
            {
                Type = ContainerType.CharacterInventory,
                Name = "CharacterInventory",
                IsActive = true
            });

            // 宠物背包容器（初始不激活）
            containers.Add(new Container
            {
                Type = ContainerType.PetInventory,
                Name = "PetInventory",
                IsActive = false
            });

            // 掉落目标容器（初始不激活）
            containers.Add(new Container
            {
                Type = ContainerType.LootTarget,
                Name = "LootTarget",
                IsActive = false
            });

            currentContainer = containers[0];
            currentContainerIndex = 0;
        }

        /// <summary>
        /// 注册元素到指定容器
        /// </summary>
        public void RegisterToContainer(IFocusable focusable, ContainerType containerType)
        {
            Container container = containers.FirstOrDefault(c => c.Type == containerType);
            // For an unknown type, or before Setup, nothing is registered, not even to the flat
            // list; an element already in the flat list is still added to the container.
            if (container != null && !container.Focusables.Contains(focusable))
            {
                container.Focusables.Add(focusable);
                RegisterFocusable(focusable);  // 同时注册到总列表
            }
        }

        /// <summary>
        /// 激活/停用容器
        /// </summary>
        public void SetContainerActive(ContainerType containerType, bool active)
        {
            Container container = containers.FirstOrDefault(c => c.Type == containerType);
            if (container != null)
            {
                // Only the flag changes; focus already inside a container being turned off stays
                // where it is.
                container.IsActive = active;
                Debug.Log($"[LootViewNavigationGroup] Container {containerType} set to {(active ? "active" : "inactive")}");
            }
        }

        /// <summary>
        /// 清空容器
        /// </summary>
        public void ClearContainer(ContainerType containerType)
        {
            Container container = containers.FirstOrDefault(c => c.Type == containerType);
            if (container != null)
            {
                // 从总列表移除
                foreach (var focusable in container.Focusables)
                {
                    // Cleared elements also leave the flat list, and their NavigationGroup link is
                    // left untouched.
                    allFocusables.Remove(focusable);
                }

                container.Focusables.Clear();
                Debug.Log($"[LootViewNavigationGroup] Container {containerType} cleared");
            }
        }

        /// <summary>
        /// Tab键切换到下一个容器 (L1/R1 导航组切换按钮)
        /// </summary>
        public void SwitchToNextContainer()
        {
            SwitchContainer(1);
        }

        /// <summary>
        /// Shift+Tab 或特定按键切换到上一个容器
        /// </summary>
        public void SwitchToPreviousContainer()
        {
            SwitchContainer(-1);
        }

        /// <summary>
        /// 执行容器切换
        /// </summary>
        private void SwitchContainer(int direction)
        {
            // 循环查找下一个激活的容器
            int attempts = 0;
            // Each container is visited at most once, and the current one is visited last; with 4
            // containers at index 1 and direction +1 the order is 2, 3, 0, 1, so if none qualify
            // the index ends where it began.
            int maxAttempts = containers.Count;

            while (attempts < maxAttempts)
            {
                // Adding the count keeps the left side non-negative, because C# remainder keeps
                // the sign: from index 0 going back, (0 - 1 + 4) % 4 = 3.
                currentContainerIndex = (currentContainerIndex + direction + containers.Count) % containers.Count;
                currentContainer = containers[currentContainerIndex];

                // 检查容器是否激活且有可聚焦元素
                if (currentContainer.IsActive && currentContainer.Focusables.Count > 0)
                {
                    // A container whose elements all refuse focus is passed over like an empty
                    // one.
                    IFocusable firstFocusable = currentContainer.Focusables.FirstOrDefault(f => f.CanBeFocused);
                    if (firstFocusable != null)
                    {
                        FocusManager.SetFocus(firstFocusable);
                        Debug.Log($"[LootViewNavigationGroup] Switched to container: {currentContainer.Name}");
                        return;
                    }
                }

                attempts++;
            }

            Debug.LogWarning("[LootViewNavigationGroup] No active container with focusable elements found");
        }

        /// <summary>
        /// 查找元素所属容器
        /// </summary>
        private Container FindContainerForFocusable(IFocusable focusable)
        {
            // Null when the element is in no container.
            return containers.FirstOrDefault(c => c.Focusables.Contains(focusable));
        }

        /// <summary>
        /// 在容器内查找最近元素
        /// </summary>
        private IFocusable FindNearestInContainer(Container container, Vector2 fromPos, Vector2 direction)
        {
            if (container == null || container.Focusables.Count == 0)
                return null;

            // A zero direction stays zero, which makes every alignment 0, so no element qualifies
            // and the result is null.
            direction = direction.normalized;

            // 筛选在方向上的元素
            List<(IFocusable focusable, float score)> candidates = new List<(IFocusable, float)>();

            foreach (var focusable in container.Focusables)
            {
                if (!focusable.CanBeFocused)
                    continue;

                Vector2 toPos = focusable.RectTransform.position;
                Vector2 delta = toPos - fromPos;
                float distance = delta.magnitude;

                // 计算方向匹配度
                float alignment = Vector2.Dot(delta.normalized, direction);

                // 只考虑大致在方向上的元素
                if (alignment > 0.3f)
                {
                    // 综合考虑距离和方向匹配度
                    float score = distance * (1.0f - alignment * 0.5f);
                    candidates.Add((focusable, score));
                }
            }

            // 按分数排序，返回最优者
            if (candidates.Count == 0)
                return null;

            // Lowest score wins; List.Sort is unstable, so the choice between equal scores is not
            // fixed.
            candidates.Sort((a, b) => a.score.CompareTo(b.score));
            return candidates[0].focusable;
        }

        /// <summary>
        /// 跨容器查找最近元素
        /// </summary>
        private IFocusable FindNearestCrossContainer(IFocusable current, Vector2 direction)
        {
            Vector2 fromPos = current.RectTransform.position;
            direction = direction.normalized;
            IFocusable bestCandidate = null;
            float bestScore = float.MaxValue;

            // 遍历所有激活的容器
            foreach (var container in containers)
            {
                if (!container.IsActive || container.Focusables.Count == 0)
                    continue;

                // Each active container contributes its own best candidate, which may be in the
                // current element's own container; the winner is then chosen by the same score.
                IFocusable candidate = FindNearestInContainer(container, fromPos, direction);
                if (candidate != null)
                {
                    Vector2 toPos = candidate.RectTransform.position;
                    Vector2 delta = toPos - fromPos;
                    float distance = delta.magnitude;
                    float alignment = Vector2.Dot(delta.normalized, direction);

                    // Always true here, because FindNearestInContainer already applied the same
                    // threshold.
                    if (alignment > 0.3f)
                    {
                        float score = distance * (1.0f - alignment * 0.5f);
                        // A strict comparison keeps the earlier container when scores tie.
                        if (score < bestScore)
                        {
                            bestScore = score;
                            bestCandidate = candidate;
                        }
                    }
                }
            }

            return bestCandidate;
        }

        private void OnEnable()
        {
            FocusManager.RegisterNavigationGroup(this);
            // The tab event is static, so it must be unsubscribed in OnDisable, or it would keep
            // calling a disabled or destroyed group.
            UIGamepadInputManager.OnTabSwitch += OnTabSwitch;
            Debug.Log("[LootViewNavigationGroup] Enabled");
        }

        private void OnDisable()
        {
            FocusManager.UnregisterNavigationGroup(this);
            UIGamepadInputManager.OnTabSwitch -= OnTabSwitch;
            Debug.Log("[LootViewNavigationGroup] Disabled");
        }

        private void OnTabSwitch(int direction)
        {
            // Only the sign matters: 2 still steps one container, and 0 does nothing.
            if (direction > 0)
            {
                SwitchToNextContainer();
            }
            else if (direction < 0)
            {
                SwitchToPreviousContainer();
            }
        }
    }
}
