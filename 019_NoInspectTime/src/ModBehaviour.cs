/*
 * Keeps the private inspectTimer field of the lootbox being looted at 9999 each frame: Start hooks
 * the static loot events and finds the field by reflection, the start event stores the box, Update
 * writes the value, and the stop event clears the box.
 */
using UnityEngine;
using Duckov.Modding;
using System.Reflection;

namespace NoInspectTime
{
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        private InteractableBase lootBoxRef;
        /// <summary>
        /// Null if no such field exists, and then Update writes nothing.
        /// </summary>
        private FieldInfo inspectTimerField;

        // 启动搜刮时获取引用
        public void OnLootStart(InteractableLootbox lootBox)
        {
            lootBoxRef = lootBox;
        }

        // 搜刮结束时清除引用
        public void OnLootStop(InteractableLootbox lootBox)
        {
            lootBoxRef = null;
        }

        // 每帧更新：如果箱子存在，就把 inspectTimer 拉满
        void Update()
        {
            if (lootBoxRef != null && inspectTimerField != null)
            {
                // Because this runs every frame while looting, any change the box makes to the
                // timer lasts at most one frame.
                inspectTimerField.SetValue(lootBoxRef, 9999f);
            }
        }

        public void Start()
        {
            InteractableLootbox.OnStartLoot += OnLootStart;
            InteractableLootbox.OnStopLoot += OnLootStop;

            // 'inspectTimer' field is private
            inspectTimerField = typeof(InteractableLootbox).GetField("inspectTimer", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        public void OnDestroy()
        {
            // The events are static, so they would otherwise keep calling this destroyed
            // behaviour.
            InteractableLootbox.OnStartLoot -= OnLootStart;
            InteractableLootbox.OnStopLoot -= OnLootStop;
        }
    }
}
