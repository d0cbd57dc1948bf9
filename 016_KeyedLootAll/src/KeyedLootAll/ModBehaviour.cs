/*
 * Binds a key (Space by default) to the loot view's pick-all action. Static UI open and close
 * events switch this component's enabled flag, so Unity runs Update only while a LootView is
 * shown. The opened view is saved in a static field, and Update checks it each frame for the key
 * press.
 */
using Duckov.UI;
using UnityEngine;

namespace KeyedLootAll
{
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        private static LootView view;
        private KeyCode lootAllKey = KeyCode.Space;

        protected override void OnAfterSetup()
        {
            ManagedUIElement.onOpen += OnLootViewOpened;
            ManagedUIElement.onClose += OnLootViewClosed;
            // Starts disabled so no key polling happens before a loot view opens.
            enabled = false;
        }

        protected override void OnBeforeDeactivate()
        {
            enabled = false;
            ManagedUIElement.onOpen -= OnLootViewOpened;
            ManagedUIElement.onClose -= OnLootViewClosed;
        }

        private void OnLootViewOpened(ManagedUIElement lootView)
        {
            if (lootView is LootView target)
            {
                enabled = true;
                view = target;
            }
        }

        private void OnLootViewClosed(ManagedUIElement lootView)
        {
            if (lootView is LootView)
            {
                enabled = false;
            }
        }

        private void Update()
        {
            if (view == null)
                return;

            if (Input.GetKeyDown(lootAllKey))
            {
                view.OnPickAllButtonClicked();
            }
        }
    }
}
