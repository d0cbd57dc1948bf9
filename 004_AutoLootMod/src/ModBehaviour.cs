/*
 * Watches for loot containers being opened and, half a second later, moves the items that pass the
 * configured filters into the player's main bag. The loot runs in three passes: non-gun items
 * first, with keys tried in a keyring slot before the bag; then, if enabled, guns loaded with
 * wanted ammo are unloaded and loose rounds collected; then the remaining guns. ShouldPickupItem
 * decides for each item, using a blacklist, a value range or tag-based rules. All methods share
 * the config object, the cached player and the lazily created UI, and LoadConfig must run in Start
 * before anything reads config or saves it. The settings window and the clipboard call the public
 * methods to save, export, import or reset the JSON config.
 */
using System;
using Duckov.Modding;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AutoLootMod
{
    /// <summary>
    /// Mod entry component, driven by Unity messages (Start, Update, OnDestroy) and the loader's
    /// OnBeforeDeactivate hook; the loot logic runs only through the static lootbox event
    /// subscribed in Start.
    /// </summary>
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        /// <summary>
        /// Replaced as a whole by LoadConfig, ImportConfig, ImportConfigFromClipboard and
        /// ResetToDefaultConfig, so other code should read it through Config rather than keep an
        /// older instance.
        /// </summary>
        private AutoLootConfig config;
        /// <summary>
        /// Assigned only in LoadConfig; SaveConfig writes to this path, so saving before LoadConfig
        /// has run has no target.
        /// </summary>
        private string configPath;
        /// <summary>
        /// Cached main character; Update looks it up again each frame while it is null, and the
        /// loot, key and ownership checks all treat a null player as "nothing to do".
        /// </summary>
        private CharacterMainControl player;
        /// <summary>
        /// Created on the first UI toggle, not at startup, and destroyed in OnBeforeDeactivate.
        /// </summary>
        private AutoLootUI ui;
        /// <summary>
        /// Instance IDs of every lootbox opened while the mod was enabled; the HashSet keeps one
        /// entry per container however many times it is opened.
        /// </summary>
        private HashSet<int> processedContainers = new HashSet<int>();

        // 当前生效的配置（导入和重置会替换该对象）
        public AutoLootConfig Config => config;

        /// <summary>
        /// LoadConfig has to come first: every later step, and every Update frame, reads config,
        /// which is null until it is loaded.
        /// </summary>
        void Start()
        {
            // 加载配置
            LoadConfig();

            // Each log line in this class is gated by EnableDebugLog, except error logs, which are
            // always written.
            if (config.EnableDebugLog)
                UnityEngine.Debug.Log("[AutoLootMod] Mod 已加载！");

            // 注册容器打开事件
            RegisterLootEvents();

            if (config.EnableDebugLog)
                UnityEngine.Debug.Log("[AutoLootMod] 被动模式已启用");
        }

        /// <summary>
        /// Handles hotkeys each frame in a fixed order: UI shortcuts first, then the early exit
        /// while disabled, then the player lookup, then the enable toggle.
        /// </summary>
        void Update()
        {
            // 检查UI打开快捷键
            // 支持两种方式：
            // 1. Alt + Ctrl + L（组合键）
            // 2. 配置中的快捷键
            if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) &&
                (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) &&
                Input.GetKeyDown(KeyCode.L))
            {
                // Fixed Alt+Ctrl+L combination, which works whatever UIKey is set to, so the
                // window can still be opened if the configured key is lost.
                ToggleUI();
                // Ends the frame after the combo; if UIKey is also L, the same press would
                // otherwise toggle the window twice and leave it as it was.
                return;
            }

            // 配置中的快捷键
            if (Input.GetKeyDown(config.UIKey))
            {
                // Configured key alone, with no modifier check, so pressing it together with
                // Alt+Ctrl is already handled above.
                ToggleUI();
            }

            // 未启用时不继续处理（开关键除外）
            if (!config.Enabled && !Input.GetKeyDown(config.ToggleKey))
                return;

            // 查找玩家
            if (player == null)
            {
                // Retried every frame until LevelManager provides a main character; this runs only
                // while the mod is enabled or the toggle key is pressed, because of the early
                // return above.
                FindPlayer();
            }

            // 检查开关键
            if (Input.GetKeyDown(config.ToggleKey))
            {
                // Flips the flag and writes it to disk at once, so the on/off state survives a
                // restart.
                config.Enabled = !config.Enabled;
                SaveConfig();
                
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 自动拾取已" + (config.Enabled ? "启用" : "禁用"));

                if (player != null)
                {
                    // Shows the new state as floating text on the character; the text is only
                    // shown once a player has been found.
                    player.PopText("[自动拾取] " + (config.Enabled ? "启用" : "禁用"), -1f);
                }
            }
        }

        /// <summary>
        /// Creates the UI on demand and then toggles it; if creation throws, ui stays null and the
        /// next press tries again.
        /// </summary>
        private void ToggleUI()
        {
            try
            {
                // Null only before the first successful CreateUI or if it failed.
                if (ui == null)
                {
                    CreateUI();
                }
                
                // Checked again because CreateUI catches its own errors and may leave ui
                // unassigned.
                if (ui != null)
                {
                    ui.Toggle();
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, not the stack trace.
                UnityEngine.Debug.LogError("[AutoLootMod] 打开UI时出错: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the settings window as a separate GameObject and hands it this mod and the
        /// current config instance.
        /// </summary>
        private void CreateUI()
        {
            try
            {
                var uiObject = new UnityEngine.GameObject("AutoLootUI");
                // Keeps the window alive across scene loads; OnBeforeDeactivate destroys it
                // explicitly.
                UnityEngine.Object.DontDestroyOnLoad(uiObject);
                // ui is assigned before Initialize runs, so if Initialize throws the field still
                // holds a component that has not been initialized.
                ui = uiObject.AddComponent<AutoLootUI>();
                // Passes the config object current at creation time; the UI receives a reference
                // to that instance.
                ui.Initialize(this, config);
                
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] UI已创建");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[AutoLootMod] 创建UI时出错: " + e.Message);
            }
        }

        /// <summary>
        /// Reads the main character from the LevelManager singleton; when the level is not loaded
        /// yet, player stays null and Update calls this again.
        /// </summary>
        private void FindPlayer()
        {
            try
            {
                // LevelManager is absent outside a level, for example in menus.
                if (LevelManager.Instance != null)
                {
                    // May still be null while the level is spawning, which is why the result is
                    // tested before logging.
                    player = LevelManager.Instance.MainCharacter;
                    if (player != null)
                    {
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.Log("[AutoLootMod] 已找到玩家对象");
                    }
                }
            }
            catch (Exception e)
            {
                // Errors here are always logged, even with debug logging off.
                UnityEngine.Debug.LogError("[AutoLootMod] 查找玩家时出错: " + e.Message);
            }
        }

        // 注册容器打开事件
        private void RegisterLootEvents()
        {
            try
            {
                // Static event: the handler keeps this instance referenced until it is removed,
                // which both OnDestroy and OnBeforeDeactivate do.
                InteractableLootbox.OnStartLoot += OnLootBoxOpened;
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 已注册容器事件");
            }
            catch (Exception e)
            {
                // If subscribing fails the mod still runs hotkeys and UI but never auto-loots.
                UnityEngine.Debug.LogError("[AutoLootMod] 注册容器事件时出错: " + e.Message);
            }
        }

        // 注销容器打开事件
        private void UnregisterLootEvents()
        {
            try
            {
                // Removing a handler that is not subscribed does nothing for a C# event, so being
                // called from both teardown paths is harmless.
                InteractableLootbox.OnStartLoot -= OnLootBoxOpened;
            }
            catch (Exception e)
            {
                // Logged unconditionally like the other error paths.
                UnityEngine.Debug.LogError("[AutoLootMod] 注销容器事件时出错: " + e.Message);
            }
        }

        // 容器打开事件处理
        private void OnLootBoxOpened(InteractableLootbox lootbox)
        {
            // Runs when the game raises OnStartLoot; it only records the container and schedules
            // the loot.
            try
            {
                // Checked at open time; a container opened while disabled is never looted, even if
                // the mod is enabled before the delay ends.
                if (!config.Enabled)
                    return;

                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 检测到容器打开，开始自动拾取...");

                // The Inventory reference is captured now and passed to the coroutine, so the
                // later pass works on this container even if the lootbox object changes meanwhile.
                if (lootbox != null && lootbox.Inventory != null)
                {
                    // 记录已处理过的容器
                    int containerID = lootbox.GetInstanceID();
                    // Add on a HashSet ignores an ID that is already present, so opening the same
                    // box again changes nothing here and does not stop it from being looted again.
                    processedContainers.Add(containerID);

                    // 延迟拾取，确保UI已经打开
                    StartCoroutine(LootContainerDelayed(lootbox.Inventory, 0.5f));
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[AutoLootMod] 处理容器打开事件时出错: " + e.Message);
            }
        }

        // 延迟拾取协程
        private System.Collections.IEnumerator LootContainerDelayed(Inventory inventory, float delay)
        {
            // Runs on this component; if the component is destroyed or disabled before the 0.5 s
            // elapse, the coroutine stops and nothing is looted.
            yield return new WaitForSeconds(delay);
            // Any exception is handled inside LootContainer, so the coroutine always finishes
            // quietly.
            LootContainer(inventory);
        }

        /// <summary>
        /// Empties a container into the player's bag in three ordered passes: non-gun items,
        /// optional unloading of guns plus loose ammo pickup, then guns. Each pass walks indices
        /// from last to first, so detaching an item from the container does not shift the items
        /// still to be visited.
        /// </summary>
        private void LootContainer(Inventory container)
        {
            try
            {
                // Also protects against a container that was destroyed during the coroutine delay.
                if (container == null)
                    return;

                // 检查是否是玩家的仓库或库存，如果是则跳过
                if (IsPlayerInventory(container))
                    return;

                // DisplayName is read only for this log line.
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 开始拾取容器: " + container.DisplayName);

                // 直接使用玩家身上的背包
                if (player == null || player.CharacterItem == null || player.CharacterItem.Inventory == null)
                {
                    // Happens when Update has not found the player yet; the container is left
                    // untouched.
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 无法获取玩家背包");
                    // Nothing has been detached yet, so returning here leaves the container as it
                    // was.
                    return;
                }

                // Only the character's own inventory is filled; equipped containers are checked by
                // IsPlayerInventory but never used as targets.
                Inventory playerBag = player.CharacterItem.Inventory;

                // 遍历容器中的所有物品
                int lootedCount = 0;
                
                // 第一轮：拾取所有非枪械物品
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 第一轮：拾取非枪械物品");
                
                // Content.Count is read once at the start; the loop counts down, so removals
                // affect only indices already visited.
                for (int i = container.Content.Count - 1; i >= 0; i--)
                {
                    // Empty slots come back as null and are skipped.
                    Item item = container.GetItemAt(i);
                    // Null entries are normal in a slotted inventory, not an error.
                    if (item == null)
                        continue;

                    // 检查是否是枪械
                    bool isGun = item.Tags != null && (item.Tags.Contains("Gun") || item.Tags.Contains("Weapon"));
                    
                    // 如果是枪械，先不拾取
                    if (isGun)
                        continue;

                    // 检查是否符合拾取条件
                    bool shouldPickup = ShouldPickupItem(item);
                    
                    // Logs every filter decision, including items rejected later for lack of room.
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log(string.Format("[AutoLootMod] ShouldPickupItem结果: {0} (ID:{1}) = {2}", item.DisplayName, item.TypeID, shouldPickup));
                    
                    // Rejected items stay in the container untouched, and the loop goes on to the
                    // next index.
                    if (!shouldPickup)
                    {
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.Log(string.Format("[AutoLootMod] 物品 {0} (ID:{1}) 不符合拾取条件，跳过", item.DisplayName, item.TypeID));
                        continue;
                    }

                    // 检查是否是钥匙
                    bool isKey = item.Tags != null && item.Tags.Contains("Key");

                    // 拾取物品
                    item.Detach();
                    
                    // The item has already been detached at this point, so every branch below must
                    // end with it in the keyring, in the bag or back in the container.
                    if (isKey && config.AutoStoreKeysInKeyring)
                    {
                        // 尝试将钥匙存入钥匙包
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.Log(string.Format("[AutoLootMod] 尝试将钥匙 {0} (ID:{1}) 存入钥匙包", item.DisplayName, item.TypeID));
                        
                        // Tries the player's keyring, then the pet's; on failure the key falls
                        // through to the normal bag add below.
                        if (TryStoreKeyInKeyring(item))
                        {
                            // A key stored in a keyring counts as looted even though it never
                            // enters playerBag.
                            lootedCount++;
                            // Skips the bag add so the key is not placed twice.
                            continue;
                        }
                        else
                        {
                            if (config.EnableDebugLog)
                                UnityEngine.Debug.Log("[AutoLootMod] 钥匙 " + item.DisplayName + " 存入钥匙包失败，将尝试放入普通背包");
                        }
                    }

                    // 将物品添加到玩家背包
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log(string.Format("[AutoLootMod] 将物品添加到普通背包: {0} (ID:{1})", item.DisplayName, item.TypeID));
                    
                    // TryAddItemToInventory first merges stackable items into partial stacks, then
                    // adds any remainder as a new entry.
                    if (TryAddItemToInventory(playerBag, item))
                    {
                        // Counts picked-up entries, not stack sizes: a stack of 30 rounds counts
                        // as 1.
                        lootedCount++;
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.Log("[AutoLootMod] 已拾取到背包: " + item.DisplayName);
                    }
                    else
                    {
                        // 背包满了，停止拾取
                        container.AddItem(item);
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.Log("[AutoLootMod] 玩家背包已满，停止拾取");
                        // The break only ends this first pass; the ammo and gun passes below still
                        // run and try their own adds, each stopping at its own first failure.
                        break;
                    }
                }

                // 第二轮：为装填了目标子弹的枪械退弹
                if (config.UnloadGunsWithTargetAmmo)
                {
                    // Runs only when UnloadGunsWithTargetAmmo is set; the unload step also
                    // requires AutoPickupAmmo, because HasTargetAmmo returns false without it.
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 第二轮：为装填了目标子弹的枪械退弹");
                    
                    // Guns were skipped in the first pass, so they are all still in the container
                    // here.
                    for (int i = container.Content.Count - 1; i >= 0; i--)
                    {
                        Item item = container.GetItemAt(i);
                        if (item == null)
                            continue;

                        // A gun is any item tagged Gun or Weapon, the same test as in the first
                        // and third passes.
                        if (item.Tags != null && (item.Tags.Contains("Gun") || item.Tags.Contains("Weapon")))
                        {
                            // 检查这把枪是否装填了目标子弹
                            if (HasTargetAmmo(item))
                            {
                                if (config.EnableDebugLog)
                                    UnityEngine.Debug.Log("[AutoLootMod] 枪械装填了目标子弹，开始退弹: " + item.DisplayName);
                                // Empties the whole magazine, not only the qualifying rounds, as
                                // long as at least one round qualifies.
                                UnloadSingleGun(item);
                            }
                            else
                            {
                                // Guns not unloaded here keep their ammo and may still be taken
                                // whole in the third pass.
                                if (config.EnableDebugLog)
                                    UnityEngine.Debug.Log("[AutoLootMod] 枪械未装填目标子弹，跳过: " + item.DisplayName);
                            }
                        }
                    }

                    // 第二轮补充：拾取退出的子弹
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 第二轮补充：拾取退出的子弹");
                    
                    // Collects every Bullet or Ammo item in the container, not only the rounds
                    // just ejected; ammo already loose was normally taken in the first pass.
                    for (int i = container.Content.Count - 1; i >= 0; i--)
                    {
                        Item item = container.GetItemAt(i);
                        if (item == null)
                            continue;

                        // 只拾取子弹类型
                        if (item.Tags != null && (item.Tags.Contains("Bullet") || item.Tags.Contains("Ammo")))
                        {
                            // Ammo still has to pass ShouldPickupItem, so blacklisted calibers and
                            // low quality stay in the container even after unloading.
                            if (ShouldPickupItem(item))
                            {
                                // Detach before add, and on failure the item goes back to the
                                // container, following the same pattern as the first pass.
                                item.Detach();
                                if (TryAddItemToInventory(playerBag, item))
                                {
                                    // Shares the counter with the other passes, so the final log
                                    // gives one total for the container.
                                    lootedCount++;
                                    if (config.EnableDebugLog)
                                        UnityEngine.Debug.Log("[AutoLootMod] 已拾取退出的子弹: " + item.DisplayName);
                                }
                                else
                                {
                                    // Putting the round back keeps it in the container; the loop
                                    // then stops, leaving any remaining ammo there too.
                                    container.AddItem(item);
                                    if (config.EnableDebugLog)
                                        UnityEngine.Debug.Log("[AutoLootMod] 背包已满，停止拾取子弹");
                                    // Ends only the ammo pickup; the gun pass still runs.
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With unloading off, guns keep their magazines and the third pass can still
                    // take them whole.
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 退弹功能未启用，跳过第二轮");
                }
                
                // 最后：拾取其余枪械
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 第三轮：拾取枪械");
                
                // Picks up guns last, so the bag is filled with other items first and a gun that
                // no longer fits stays behind.
                for (int i = container.Content.Count - 1; i >= 0; i--)
                {
                    Item item = container.GetItemAt(i);
                    if (item == null)
                        continue;

                    // 只处理枪械
                    if (item.Tags != null && (item.Tags.Contains("Gun") || item.Tags.Contains("Weapon")))
                    {
                        // Guns pass mostly through the AutoPickupWeapons value threshold, or a
                        // whitelist, or a matching custom tag.
                        if (ShouldPickupItem(item))
                        {
                            item.Detach();
                            if (TryAddItemToInventory(playerBag, item))
                            {
                                // An unloaded gun is now empty, so its ammo has either been
                                // collected already or is still in the container.
                                lootedCount++;
                                if (config.EnableDebugLog)
                                    UnityEngine.Debug.Log("[AutoLootMod] 已拾取: " + item.DisplayName);
                            }
                            else
                            {
                                // Same rollback as the earlier passes: back into the container,
                                // and no more guns are tried.
                                container.AddItem(item);
                                if (config.EnableDebugLog)
                                    UnityEngine.Debug.Log("[AutoLootMod] 玩家背包已满，停止拾取");
                                break;
                            }
                        }
                    }
                }

                // lootedCount covers keyring stores, bag adds and picked-up ammo across all three
                // passes.
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log($"[AutoLootMod] 完成拾取，共拾取 {lootedCount} 件物品");
            }
            catch (Exception e)
            {
                // One exception ends the remaining passes; an item already detached at that moment
                // is not put back by this handler.
                UnityEngine.Debug.LogError("[AutoLootMod] 拾取容器物品时出错: " + e.Message);
            }
        }

        /// <summary>
        /// 检查枪械是否装填了目标子弹
        /// </summary>
        private bool HasTargetAmmo(Item gunItem)
        {
            // Returns true at the first round in the gun's inventory whose caliber is not
            // blacklisted and whose Quality is at least MinAmmoQuality. Example: with
            // MinAmmoQuality 3 and rounds of quality 2 then 4, the first is skipped and the second
            // returns true.
            try
            {
                // A gun with no inventory has nothing to unload.
                if (gunItem == null || gunItem.Inventory == null)
                    return false;

                // Ties unloading to the ammo pickup switch: with AutoPickupAmmo off no gun
                // qualifies.
                if (!config.AutoPickupAmmo)
                    return false;
                
                // 遍历枪械弹夹中的所有子弹
                for (int i = 0; i < gunItem.Inventory.Content.Count; i++)
                {
                    // Scans forward and stops at the first match, since the result only has to
                    // show that one qualifying round exists.
                    Item item = gunItem.Inventory.GetItemAt(i);
                    if (item == null)
                        continue;
                    
                    // 检查是否是子弹
                    if (item.Tags != null && (item.Tags.Contains("Bullet") || item.Tags.Contains("Ammo")))
                    {
                        // Falls back to an empty caliber when the constant is missing, and an
                        // empty caliber never matches the blacklist.
                        string caliber = item.Constants.GetString("Caliber", "");
                        
                        // 检查口径是否在黑名单中
                        if (!string.IsNullOrEmpty(caliber) && config.AmmoCaliberBlacklist != null && config.AmmoCaliberBlacklist.Contains(caliber))
                            continue;
                        
                        // 检查品质是否达到最低要求
                        if (item.Quality < config.MinAmmoQuality)
                            continue;
                        
                        // 找到了符合条件的子弹
                        return true;
                    }
                }
                
                // Reached when the gun holds no rounds, or only rounds that are blacklisted or
                // below the quality floor.
                return false;
            }
            catch (Exception e)
            {
                if (config.EnableDebugLog)
                    UnityEngine.Debug.LogWarning("[AutoLootMod] 检查枪械子弹时出错: " + e.Message);
                // Errors count as "no target ammo", so the gun is left loaded.
                return false;
            }
        }

        /// <summary>
        /// 为单把枪退弹
        /// </summary>
        private void UnloadSingleGun(Item gunItem)
        {
            // Unloads a gun by reflecting on the game's gun settings component and calling its
            // TakeOutAllBullets method, after checking that the gun's container has room for the
            // rounds.
            try
            {
                if (gunItem == null)
                    return;

                // 检查枪械是否有弹药
                if (gunItem.Inventory == null || gunItem.Inventory.IsEmpty())
                {
                    // Empty or magazine-less guns are skipped before any reflection work.
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 枪械无子弹，跳过: " + gunItem.DisplayName);
                    return;
                }

                // 预检查所在容器空间是否充足
                int bulletCount = gunItem.Inventory.Content.Count(item => item != null);
                // The container the gun sits in, where the ejected rounds are expected to land and
                // where the next loop collects them.
                Inventory gunContainer = gunItem.InInventory;
                // Without a containing inventory the space check is skipped and unloading goes
                // ahead.
                if (gunContainer != null)
                {
                    // Free cells = Capacity minus non-null entries. Example: capacity 20 with 18
                    // items gives 2 free; a gun holding 3 rounds is then skipped.
                    int availableSpace = gunContainer.Capacity - gunContainer.Content.Count(item => item != null);
                    if (availableSpace < bulletCount)
                    {
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.LogWarning($"[AutoLootMod] 容器空间不足，跳过退弹: {gunItem.DisplayName} (需要{bulletCount}格，可用{availableSpace}格)");
                        return;
                    }
                }

                // 尝试多种方式查找 ItemSetting_Gun 类型
                System.Type gunSettingType = null;
                
                // 方式1：直接通过类型名获取（如果不在命名空间中）
                gunSettingType = System.Type.GetType("ItemSetting_Gun");
                
                // 方式2：尝试指定完整的程序集名称
                if (gunSettingType == null)
                {
                    // Second attempt names the game assembly explicitly, which Type.GetType needs
                    // for a type that is not in the calling assembly or mscorlib.
                    gunSettingType = System.Type.GetType("ItemSetting_Gun, Assembly-CSharp");
                }
                
                // 方式3：遍历所有已加载的类型
                if (gunSettingType == null)
                {
                    // Last resort: asks every loaded assembly for the bare type name and keeps the
                    // first hit.
                    foreach (var assembly in System.AppDomain.CurrentDomain.GetAssemblies())
                    {
                        gunSettingType = assembly.GetType("ItemSetting_Gun");
                        if (gunSettingType != null)
                        {
                            if (config.EnableDebugLog)
                                UnityEngine.Debug.Log("[AutoLootMod] 在程序集 " + assembly.FullName + " 中找到 ItemSetting_Gun");
                            break;
                        }
                    }
                }

                // Without the type nothing can be invoked, so the gun stays loaded.
                if (gunSettingType == null)
                {
                    if (config.EnableDebugLog)
                    {
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 找不到 ItemSetting_Gun 类型");
                        // Lists the gun's component type names so the right type can be found from
                        // the log.
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 枪械组件: " + string.Join(", ", gunItem.GetComponents<UnityEngine.Component>().Select(c => c.GetType().Name)));
                    }
                    return;
                }

                // 获取枪械的 ItemSetting_Gun 组件
                UnityEngine.Component gunSetting = gunItem.GetComponent(gunSettingType);
                // GetComponent(Type) returns null when the gun object does not have that
                // component.
                if (gunSetting == null)
                {
                    if (config.EnableDebugLog)
                    {
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 枪械没有 ItemSetting_Gun 组件: " + gunItem.DisplayName);
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 枪械所有组件: " + string.Join(", ", gunItem.GetComponents<UnityEngine.Component>().Select(c => c.GetType().Name)));
                    }
                    return;
                }

                // 获取 TakeOutAllBullets 方法
                System.Reflection.MethodInfo takeOutMethod = gunSettingType.GetMethod("TakeOutAllBullets", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                
                // Looks up only public instance methods; a non-public or static variant is
                // reported as missing.
                if (takeOutMethod != null)
                {
                    // Called with no arguments; any exception it throws surfaces wrapped and is
                    // caught below.
                    takeOutMethod.Invoke(gunSetting, null);
                    
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 已为枪械退弹: " + gunItem.DisplayName);
                }
                else
                {
                    if (config.EnableDebugLog)
                    {
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 找不到 TakeOutAllBullets 方法");
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 类型的所有方法: " + string.Join(", ", gunSettingType.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Select(m => m.Name)));
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                // Failures are logged only in debug mode, so the caller cannot tell an unloaded
                // gun from a skipped one.
                if (config.EnableDebugLog)
                {
                    UnityEngine.Debug.LogWarning("[AutoLootMod] 为枪械退弹时出错: " + e.Message);
                    UnityEngine.Debug.LogWarning("[AutoLootMod] 详细错误: " + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// 尝试将钥匙存入钥匙包
        /// </summary>
        private bool TryStoreKeyInKeyring(Item keyItem)
        {
            // Tries the player's keyring first, then the pet's; false means the caller should put
            // the key into the bag instead. The pet step has its own try so a pet error does not
            // skip the final false.
            try
            {
                if (keyItem == null || player == null)
                    return false;

                // 第1步：在玩家背包中查找钥匙包
                if (TryStoreKeyInSpecificKeyring(keyItem, "玩家", GetPlayerInventory()))
                    return true;

                // 第2步：如果玩家钥匙包满了，尝试宠物背包
                try
                {
                    // Null-conditionals give null when LevelManager or the pet proxy is missing,
                    // which counts as "no pet bag".
                    var petInventory = LevelManager.Instance?.PetProxy?.Inventory;
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 宠物背包" + (petInventory != null ? "存在" : "不存在") + "，尝试存入宠物钥匙包");
                    
                    if (petInventory != null && TryStoreKeyInSpecificKeyring(keyItem, "宠物", petInventory))
                        return true;
                }
                catch (Exception e)
                {
                    // A pet lookup failure is logged and treated like a full keyring.
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 访问宠物背包时出错: " + e.Message);
                }

                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] ✗ 所有钥匙包都已满或不存在，无法存入钥匙 " + keyItem.DisplayName);
                // The key is still detached at this point; the caller takes care of putting it
                // somewhere.
                return false;
            }
            catch (Exception e)
            {
                if (config.EnableDebugLog)
                    UnityEngine.Debug.LogWarning("[AutoLootMod] 存入钥匙包时出错: " + e.Message + "\n" + e.StackTrace);
                // An unexpected error also returns false, so the caller falls back to the bag.
                return false;
            }
        }

        /// <summary>
        /// 获取玩家背包
        /// </summary>
        private Inventory GetPlayerInventory()
        {
            // Returns the same inventory LootContainer uses as playerBag, or null when the player
            // is not resolved.
            if (player == null || player.CharacterItem == null)
                return null;
            return player.CharacterItem.Inventory;
        }

        /// <summary>
        /// 在指定背包中查找钥匙包并存入钥匙
        /// </summary>
        private bool TryStoreKeyInSpecificKeyring(Item keyItem, string ownerName, Inventory inventory)
        {
            // Finds the keyring in the given inventory by its type ID, then plugs the key into the
            // first empty slot that accepts it. ownerName appears only in log text.
            try
            {
                if (inventory == null)
                    return false;

                // 在背包中查找钥匙包 (TypeID 836)
                Item keyring = inventory.Find(836);
                
                // No keyring in this inventory, so the caller moves on to the next owner.
                if (keyring == null)
                {
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] " + ownerName + "背包中没有钥匙包");
                    return false;
                }
                
                // 钥匙包是一个带Slots的物品，需要获取其Slots
                var slots = keyring.Slots;
                // A keyring without slots cannot hold anything, so it is treated the same as a
                // missing one.
                if (slots == null || slots.Count == 0)
                {
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] " + ownerName + "钥匙包没有Slots");
                    return false;
                }
                
                // The occupied count is computed only for the log message and has no effect on
                // placement.
                if (config.EnableDebugLog)
                {
                    int usedCount = 0;
                    foreach (var s in slots)
                    {
                        if (s?.Content != null)
                            usedCount++;
                    }
                    UnityEngine.Debug.Log(string.Format("[AutoLootMod] 找到{0}钥匙包，槽位容量: {1}/{2}", ownerName, usedCount, slots.Count));
                }
                
                // 遍历钥匙包的所有槽位，找到空槽位
                foreach (var slot in slots)
                {
                    // Only empty slots are tried; occupied slots are never swapped.
                    if (slot != null && slot.Content == null)
                    {
                        // 检查这个槽位是否能放入这个钥匙
                        if (!slot.CanPlug(keyItem))
                            continue;
                        
                        // 尝试插入钥匙
                        if (slot.Plug(keyItem, out Item unplugged))
                        {
                            // Returns at the first successful plug, so one key fills exactly one
                            // slot.
                            if (config.EnableDebugLog)
                                UnityEngine.Debug.Log("[AutoLootMod] ✓ 成功将钥匙 " + keyItem.DisplayName + " 插入" + ownerName + "钥匙包空槽位");
                            return true;
                        }
                    }
                }
                
                // Reached when every slot is full or none accepts this key type.
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] " + ownerName + "钥匙包所有槽位已满或不兼容");
                return false;
            }
            catch (Exception e)
            {
                if (config.EnableDebugLog)
                    UnityEngine.Debug.LogWarning("[AutoLootMod] 存入" + ownerName + "钥匙包时出错: " + e.Message);
                // Errors count as a failed store, so the key falls back to the bag.
                return false;
            }
        }

        /// <summary>
        /// 检查是否是玩家的仓库或库存
        /// </summary>
        private bool IsPlayerInventory(Inventory inventory)
        {
            // Returns true for inventories that belong to the player: hideout storage, the pet's
            // inventory, the character's own inventory, or the inventory of any item in the
            // character's slots. LootContainer uses it so the mod never moves the player's own
            // items.
            try
            {
                if (inventory == null)
                    return false;
                
                // 检查是否是玩家的藏身处仓库
                if (PlayerStorage.Inventory != null && inventory == PlayerStorage.Inventory)
                {
                    // Storage is checked first because it is reachable even when the player has
                    // not been found.
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 检测到玩家藏身处仓库，跳过");
                    return true;
                }
                
                // 检查是否是宠物库存
                try
                {
                    // Reflection lookup; if the type or its static PetInventory property is
                    // missing, this check is skipped and the later tests still run.
                    System.Type petProxyType = System.Type.GetType("PetProxy, Assembly-CSharp");
                    if (petProxyType != null)
                    {
                        var petInventoryProperty = petProxyType.GetProperty("PetInventory", 
                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                        
                        if (petInventoryProperty != null)
                        {
                            // A value of another type turns into null through "as" and simply
                            // fails the comparison.
                            Inventory petInventory = petInventoryProperty.GetValue(null) as Inventory;
                            if (petInventory != null && inventory == petInventory)
                            {
                                if (config.EnableDebugLog)
                                    UnityEngine.Debug.Log("[AutoLootMod] 检测到宠物库存，跳过");
                                return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A reflection failure only skips the pet check; it does not change the
                    // result.
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 检查宠物库存时出错: " + e.Message);
                }
                
                // Without a player, only the storage and pet checks above can mark an inventory as
                // the player's.
                if (player == null || player.CharacterItem == null)
                    return false;

                // 检查是否是玩家的主背包库存
                if (inventory == player.CharacterItem.Inventory)
                    return true;

                // 检查是否是玩家装备物品的库存（如背包、战术背心等）
                if (player.CharacterItem.Slots != null)
                {
                    // Covers containers worn in equipment slots, so opening your own backpack or
                    // vest does not loot it into the main bag.
                    foreach (var slot in player.CharacterItem.Slots)
                    {
                        if (slot != null && slot.Content != null && 
                            slot.Content.Inventory == inventory)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                // On error this returns false, which means the container is treated as foreign and
                // looted.
                UnityEngine.Debug.LogError("[AutoLootMod] 判断玩家仓库时出错: " + e.Message);
                return false;
            }
        }

        // 判断物品是否符合拾取条件
        private bool ShouldPickupItem(Item item)
        {
            // Decides one item in a fixed order: blacklist, missing tags, simplified value range,
            // whitelist and value cap, strict whitelist, key rules, then tag conditions. Any
            // exception rejects the item.
            try
            {
                if (item == null)
                    return false;

                // 检查是否在黑名单中（最高优先级）
                if (config.BlacklistedItemTypeIDs.Contains(item.TypeID))
                    return false;

                // An item with no tags is rejected, even if it is whitelisted.
                var tags = item.Tags;
                if (tags == null)
                    return false;

                // 获取物品价值
                float itemValue = item.GetTotalRawValue() * 0.5f;

                // 简化模式：价值区间判断
                if (config.SimplifiedMode)
                {
                    // Value is half of GetTotalRawValue and both bounds are inclusive. Example:
                    // raw 1000 gives 500; with the range [100, 600] the item is taken, and with
                    // [600, 2000] it is not.
                    bool shouldPickup = itemValue >= config.SimplifiedMinValue && itemValue <= config.SimplifiedMaxValue;
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log($"[AutoLootMod] [简化模式] 物品 {item.DisplayName} 价值 {itemValue}，区间 [{config.SimplifiedMinValue}, {config.SimplifiedMaxValue}]，结果: {shouldPickup}");
                    return shouldPickup;
                }

                // 检查是否在白名单中
                bool isWhitelisted = config.WhitelistedItemTypeIDs.Contains(item.TypeID);

                // 如果启用了价值上限，且物品价值超过上限，且不在白名单中，则不拾取
                if (config.EnableMaxValueLimit && !isWhitelisted && itemValue > config.MaxItemValue)
                {
                    // The cap applies only to items that are not whitelisted. Example:
                    // MaxItemValue 5000 and raw value 12000 give 6000, so the item is skipped.
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log($"[AutoLootMod] 物品 {item.DisplayName} 价值 {itemValue} 超过上限 {config.MaxItemValue}，跳过拾取");
                    return false;
                }

                // 如果在白名单中且设置为忽略其他过滤器，则直接拾取
                if (isWhitelisted && config.WhitelistIgnoresOtherFilters)
                    return true;

                // 如果有白名单但物品不在白名单中，且不是宽松模式，则不拾取
                if (config.WhitelistedItemTypeIDs.Count > 0 && !isWhitelisted && 
                    (config.FilterMode == FilterMode.Strict || config.FilterMode == FilterMode.Hybrid))
                    return false;

                // Holds one entry for each matching category; only true is ever added, so what
                // matters is whether the list ends up empty.
                List<bool> conditions = new List<bool>();

                // 钥匙 - 根据钥匙种类进行不同的判断
                if (tags.Contains("Key"))
                {
                    // 检查是否是消耗品钥匙
                    if (tags.Contains("SpecialKey"))
                    {
                        // 消耗品钥匙 - 使用消耗品钥匙的拾取设置
                        if (config.AutoPickupConsumableKeys)
                        {
                            // Consumable keys (SpecialKey tag) are decided only by this switch,
                            // with no ownership check.
                            if (config.EnableDebugLog)
                                UnityEngine.Debug.Log($"[AutoLootMod] 消耗品钥匙 {item.DisplayName} (ID:{item.TypeID}) 将被拾取");
                            // Returning here bypasses the value-based conditions below, so key
                            // value never matters.
                            return true;
                        }
                        else
                        {
                            if (config.EnableDebugLog)
                                UnityEngine.Debug.Log($"[AutoLootMod] 消耗品钥匙 {item.DisplayName} - 自动拾取消耗品钥匙功能已禁用");
                            return false;
                        }
                    }
                    else
                    {
                        // 普通钥匙 - 使用普通钥匙的拾取设置
                        if (config.AutoPickupUnregisteredKeys)
                        {
                            // 检查钥匙录入情况
                            bool isRegistered = IsKeyRegistered(item.TypeID);
                            
                            // 检查背包和仓库中是否有这个钥匙
                            bool hasKeyInInventory = PlayerHasItem(item.TypeID);
                            
                            // Taken only when the key is neither registered nor already held in
                            // the bag, keyring, pet bag or storage.
                            if (config.EnableDebugLog)
                                UnityEngine.Debug.Log($"[AutoLootMod] 钥匙 {item.DisplayName} (ID:{item.TypeID}) - 已录入:{isRegistered}, 背包/仓库有:{hasKeyInInventory}");
                            
                            // 只拾取未录入且未拥有的钥匙
                            if (!isRegistered && !hasKeyInInventory)
                            {
                                if (config.EnableDebugLog)
                                    UnityEngine.Debug.Log($"[AutoLootMod] 未录入钥匙 {item.DisplayName} 将被拾取");
                                // Example: a key that is not registered and not held anywhere is
                                // taken; the same key with a copy in storage is skipped.
                                return true;
                            }
                            else
                            {
                                if (config.EnableDebugLog)
                                    UnityEngine.Debug.Log($"[AutoLootMod] 钥匙 {item.DisplayName} 跳过拾取（已录入或已拥有）");
                                // Holding even one copy, or having it registered, blocks pickup.
                                return false;
                            }
                        }
                        else
                        {
                            if (config.EnableDebugLog)
                                UnityEngine.Debug.Log($"[AutoLootMod] 钥匙 {item.DisplayName} - 自动拾取未录入钥匙功能已禁用");
                            // With the switch off, every regular key is rejected, whatever its
                            // value.
                            return false;
                        }
                    }
                }

                // 图纸和配方
                if (config.AutoPickupBlueprints)
                {
                    // Blueprints already held anywhere PlayerHasItem searches are left behind, so
                    // duplicates are not collected.
                    if ((tags.Contains("Blueprint") || tags.Contains("Recipe") || tags.Contains("Schematic")) 
                        && !PlayerHasItem(item.TypeID))
                    {
                        // Any single true entry is enough to make the item eligible later.
                        conditions.Add(true);
                    }
                }

                // 钱
                if (config.AutoPickupMoney && tags.Contains("Cash"))
                    conditions.Add(true);

                // 任务物品
                if (config.AutoPickupQuestItems)
                {
                    // Quest items match on either tag spelling.
                    if (tags.Contains("Quest") || tags.Contains("QuestItem"))
                        conditions.Add(true);
                }

                // 自定义标签
                foreach (string customTag in config.CustomPickupTags)
                {
                    // Only the first matching custom tag is recorded; more matches would not
                    // change the result.
                    if (tags.Contains(customTag))
                    {
                        conditions.Add(true);
                        break;
                    }
                }

                // 弹药 - 新增品质判断
                if (config.AutoPickupAmmo)
                {
                    // The Magazine tag is included here, so magazines fall under the ammo caliber
                    // and quality rules.
                    if (tags.Contains("Bullet") || tags.Contains("Ammo") || tags.Contains("Magazine"))
                    {
                        // 检查口径是否在黑名单中
                        string caliber = item.Constants.GetString("Caliber", "");
                        // An empty caliber never counts as blacklisted, the same rule
                        // HasTargetAmmo uses.
                        bool caliberBlacklisted = !string.IsNullOrEmpty(caliber) && config.AmmoCaliberBlacklist != null && config.AmmoCaliberBlacklist.Contains(caliber);
                        
                        // 口径不在黑名单中时检查品质
                        if (!caliberBlacklisted && item.Quality >= config.MinAmmoQuality)
                            conditions.Add(true);
                    }
                }

                // 医疗物品
                if (config.AutoPickupMedical)
                {
                    // Medical items match on any of three tags, with no value check.
                    if (tags.Contains("Medical") || tags.Contains("Medicine") || tags.Contains("Heal"))
                        conditions.Add(true);
                }

                // 武器 - 根据价值判断
                if (config.AutoPickupWeapons)
                {
                    // MeleeWeapon is included here, though the loot passes treat only Gun and
                    // Weapon tags as guns.
                    if (tags.Contains("Weapon") || tags.Contains("Gun") || tags.Contains("MeleeWeapon"))
                    {
                        // 检查武器价值是否符合设置
                        if (itemValue >= config.MinWeaponValue)
                        {
                            // Example: MinWeaponValue 300 and raw value 800 give 400, so the
                            // weapon qualifies.
                            conditions.Add(true);
                        }
                    }
                }

                // 护甲 - 根据价值判断
                if (config.AutoPickupArmor)
                {
                    // Armor qualifies on any of three tags, subject to its own value floor.
                    if (tags.Contains("Armor") || tags.Contains("Vest") || tags.Contains("Helmet"))
                    {
                        // 检查护甲价值是否符合设置
                        if (itemValue >= config.MinArmorValue)
                        {
                            // Uses the same halved value as the weapon rule.
                            conditions.Add(true);
                        }
                    }
                }

                // 消耗品
                if (config.AutoPickupConsumables)
                {
                    // Consumables match on a tag only, with no value check.
                    if (tags.Contains("Consumable") || tags.Contains("Food") || tags.Contains("Drink"))
                        conditions.Add(true);
                }

                // 判断是否是武器或装备（需要根据价值判断，不受高价值物品设置影响）
                bool isWeaponOrArmor = tags.Contains("Weapon") || tags.Contains("Gun") || tags.Contains("MeleeWeapon") || 
                                       tags.Contains("Armor") || tags.Contains("Vest") || tags.Contains("Helmet");

                // 高价值物品 - 武器和装备不适用此设置，完全由武器/装备自己的判断决定
                if (config.AutoPickupValuableItems && !isWeaponOrArmor)
                {
                    // The inner test still demands itemValue >= MinValuableItemValue, so the
                    // Valuable tag alone is not enough. Example: minimum 1000 and a Valuable item
                    // worth 800 adds nothing.
                    if (tags.Contains("Valuable") || itemValue >= config.MinValuableItemValue)
                    {
                        if (itemValue >= config.MinValuableItemValue)
                            conditions.Add(true);
                    }
                }

                // 没有满足任何条件则不拾取
                if (conditions.Count == 0)
                    return false;

                // 各过滤模式下满足任一条件即可拾取
                switch (config.FilterMode)
                {
                    // Every mode returns whether any condition holds; with a non-empty list of
                    // true entries that is always true, so modes differ only in the whitelist
                    // check earlier.
                    case FilterMode.Strict:
                        return conditions.Any(c => c);

                    // Same result as Strict at this point.
                    case FilterMode.Loose:
                        return conditions.Any(c => c);

                    // Same result as Strict at this point.
                    case FilterMode.Hybrid:
                        return conditions.Any(c => c);

                    // Covers any FilterMode value that is not named above.
                    default:
                        return conditions.Any(c => c);
                }
            }
            catch (Exception e)
            {
                // Any exception while reading tags, constants or config rejects the item.
                UnityEngine.Debug.LogError("[AutoLootMod] 判断物品时出错: " + e.Message);
                return false;
            }
        }

        // 在所有已加载程序集中查找类型
        private Type FindTypeInLoadedAssemblies(string typeName)
        {
            // Returns the first assembly's match in load order, or null when no loaded assembly
            // defines the name.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }
            return null;
        }

        // 检查钥匙是否已录入
        private bool IsKeyRegistered(int itemTypeID)
        {
            // Looks up the master keys type in three ways and calls its static IsActive(int); any
            // failure is treated as "not registered", so the caller may pick the key up.
            try
            {
                // 尝试多种方式获取MasterKeysManager
                Type masterKeysType = System.Type.GetType("Duckov.MasterKeys.MasterKeysManager, Assembly-CSharp")
                    ?? System.Type.GetType("Duckov.MasterKeys.MasterKeysManager")
                    ?? FindTypeInLoadedAssemblies("Duckov.MasterKeys.MasterKeysManager");
                    
                if (masterKeysType != null)
                {
                    // 使用静态方法 IsActive
                    System.Reflection.MethodInfo isActiveMethod = masterKeysType.GetMethod("IsActive", 
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (isActiveMethod != null)
                    {
                        // Unboxes the reflected result; a method with a different signature throws
                        // and ends in the catch, which gives false.
                        bool result = (bool)isActiveMethod.Invoke(null, new object[] { itemTypeID });
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.Log($"[AutoLootMod] 钥匙 {itemTypeID} 录入状态检查成功: {result}");
                        // Only this path can report a key as registered.
                        return result;
                    }
                    else
                    {
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.LogWarning("[AutoLootMod] 找不到 MasterKeysManager.IsActive 方法，假设未录入");
                    }
                }
                else
                {
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 找不到 MasterKeysManager 类型，假设未录入");
                }
            }
            catch (Exception e)
            {
                if (config.EnableDebugLog)
                    UnityEngine.Debug.LogWarning("[AutoLootMod] 检查钥匙录入状态时出错，假设未录入: " + e.Message + "\n" + e.StackTrace);
            }

            // 如果无法检查，假设未录入（允许拾取）
            if (config.EnableDebugLog)
                UnityEngine.Debug.LogWarning($"[AutoLootMod] 无法检查钥匙 {itemTypeID} 的录入状态，假设未录入（允许拾取）");
            // Reached after any lookup failure; false means the key counts as unregistered.
            return false;
        }

        // 检查玩家是否拥有物品（通过TypeID）
        private bool PlayerHasItem(int itemTypeID)
        {
            // Searches for a type ID in the character's inventory, the keyring slots in it, the
            // pet inventory, then hideout storage, and returns true at the first hit. Items in
            // equipped containers are not searched.
            try
            {
                if (player == null)
                {
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.LogWarning("[AutoLootMod] PlayerHasItem: player为null");
                    // With no player, even storage is not checked, and the item counts as not
                    // owned.
                    return false;
                }

                // 获取玩家的Inventory
                Item characterItem = player.CharacterItem;
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] PlayerHasItem: CharacterItem=" + (characterItem != null ? "存在" : "null"));
                
                if (characterItem != null)
                {
                    var inventory = characterItem.Inventory;
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] PlayerHasItem: 检查背包，Inventory=" + (inventory != null ? "存在" : "null"));
                    
                    if (inventory != null)
                    {
                        // 使用 Find 方法查找物品
                        var existingItem = inventory.Find(itemTypeID);
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.Log($"[AutoLootMod] PlayerHasItem: 在背包中查找TypeID {itemTypeID}，结果={((existingItem != null) ? "找到: " + existingItem.DisplayName : "未找到")}");
                        
                        // A direct hit in the character's inventory ends the search.
                        if (existingItem != null)
                        {
                            return true;
                        }
                        
                        // 检查钥匙包中的钥匙
                        // 钥匙包是一个有Slots的物品 (TypeID 836)
                        var keyring = inventory.Find(836);
                        // Keys stored in keyring slots are not found by inventory.Find, so the
                        // slots are scanned one by one.
                        if (keyring != null && keyring.Slots != null)
                        {
                            foreach (var slot in keyring.Slots)
                            {
                                // Compares by TypeID, so any copy of the same key type counts.
                                if (slot != null && slot.Content != null && slot.Content.TypeID == itemTypeID)
                                {
                                    if (config.EnableDebugLog)
                                        UnityEngine.Debug.Log($"[AutoLootMod] PlayerHasItem: 在钥匙包槽位中找到TypeID {itemTypeID}: {slot.Content.DisplayName}");
                                    return true;
                                }
                            }
                            if (config.EnableDebugLog)
                                UnityEngine.Debug.Log($"[AutoLootMod] PlayerHasItem: 在钥匙包的{keyring.Slots.Count}个槽位中未找到TypeID {itemTypeID}");
                        }
                        else
                        {
                            if (config.EnableDebugLog)
                                UnityEngine.Debug.Log("[AutoLootMod] PlayerHasItem: 钥匙包" + (keyring == null ? "不存在" : "无Slots"));
                        }
                    }
                }

                // 检查宠物背包中的物品
                try
                {
                    // The pet lookup is wrapped separately so its failure does not skip the
                    // storage check.
                    var petInventory = LevelManager.Instance?.PetProxy?.Inventory;
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] PlayerHasItem: 检查宠物背包，Inventory=" + (petInventory != null ? "存在" : "null"));
                    
                    if (petInventory != null)
                    {
                        var petItem = petInventory.Find(itemTypeID);
                        if (config.EnableDebugLog)
                            UnityEngine.Debug.Log($"[AutoLootMod] PlayerHasItem: 在宠物背包中查找TypeID {itemTypeID}，结果={((petItem != null) ? "找到: " + petItem.DisplayName : "未找到")}");
                        if (petItem != null)
                        {
                            // Found in the pet bag; storage is not consulted.
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 检查宠物背包时出错: " + e.Message);
                }

                // 检查仓库中的物品
                var storageInventory = PlayerStorage.Inventory;
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] PlayerHasItem: 检查仓库，Inventory=" + (storageInventory != null ? "存在" : "null"));
                
                // Storage may be null outside the hideout context, in which case it is just
                // skipped.
                if (storageInventory != null)
                {
                    var storageItem = storageInventory.Find(itemTypeID);
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log($"[AutoLootMod] PlayerHasItem: 在仓库中查找TypeID {itemTypeID}，结果={((storageItem != null) ? "找到: " + storageItem.DisplayName : "未找到")}");
                    if (storageItem != null)
                    {
                        return true;
                    }
                }

                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log($"[AutoLootMod] PlayerHasItem: TypeID {itemTypeID} 在背包、钥匙包、宠物背包和仓库中都未找到");
                // False here means the item was found in none of the places searched.
                return false;
            }
            catch (Exception e)
            {
                if (config.EnableDebugLog)
                    UnityEngine.Debug.LogWarning("[AutoLootMod] 检查玩家物品时出错: " + e.Message);
                // Errors count as "not owned", which lets blueprints and keys be picked up.
                return false;
            }
        }

        // 智能添加物品到库存（处理可叠加物品）
        private bool TryAddItemToInventory(Inventory playerInventory, Item item)
        {
            // Merges a stackable item into matching partial stacks in the bag, then adds what is
            // left as a new entry; false tells the caller the item did not fit and must go back to
            // the container.
            try
            {
                if (playerInventory == null || item == null)
                    return false;

                // 如果物品可以叠加，尝试与背包中的同类物品合并
                if (item.Stackable && item.StackCount > 0)
                {
                    // 查找背包中的同类物品进行合并
                    for (int i = 0; i < playerInventory.Content.Count; i++)
                    {
                        var bagItem = playerInventory.Content[i];
                        // Only stacks with room are used: same TypeID, stackable, and StackCount
                        // below MaxStackCount.
                        if (bagItem != null && bagItem.TypeID == item.TypeID && 
                            bagItem.Stackable && bagItem.StackCount < bagItem.MaxStackCount)
                        {
                            // 使用Combine方法合并物品
                            bagItem.Combine(item);
                            // The item counts as fully merged when it compares to null or its
                            // StackCount reaches zero; otherwise the scan goes on to the next
                            // stack.
                            if (item == null || item.StackCount <= 0)
                            {
                                // 物品已完全合并
                                return true;
                            }
                        }
                    }
                    
                    // 如果合并后仍有剩余，尝试作为新物品添加
                    if (item != null && item.StackCount > 0)
                    {
                        // AddItem's result is passed straight up; when it fails after a partial
                        // merge, what remains goes back to the container while the merged part
                        // stays in the bag.
                        return playerInventory.AddItem(item);
                    }
                    return true;
                }
                else
                {
                    // 普通物品直接添加
                    return playerInventory.AddItem(item);
                }
            }
            catch (Exception e)
            {
                if (config.EnableDebugLog)
                    UnityEngine.Debug.LogWarning("[AutoLootMod] 智能添加物品时出错: " + e.Message);
                // An exception reports failure, so the caller puts the item back.
                return false;
            }
        }

        // 加载配置
        private void LoadConfig()
        {
            // Resolves the config path, makes sure its folder exists, then reads the JSON or
            // writes a fresh default file; on any error an in-memory default is used and nothing
            // is saved.
            try
            {
                // 优先使用 info.path 提供的路径
                string modPath;
                // info is provided by the mod loader; when its path is empty the fallback folder
                // is used.
                if (!string.IsNullOrEmpty(this.info.path))
                {
                    modPath = this.info.path;
                }
                else
                {
                    // 备用方案：游戏数据目录下的 Mods 子文件夹
                    modPath = System.IO.Path.Combine(UnityEngine.Application.dataPath, "Mods", "AutoLootMod");
                }

                // configPath must be set before SaveConfig is called below in the default branch.
                configPath = System.IO.Path.Combine(modPath, "AutoLootModConfig.json");
                
                // 确保目录存在
                string directory = System.IO.Path.GetDirectoryName(configPath);
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                    // config is still null on the first load from Start, so this message is never
                    // logged then.
                    if (config != null && config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 已创建配置目录: " + directory);
                }
                
                if (System.IO.File.Exists(configPath))
                {
                    string json = System.IO.File.ReadAllText(configPath);
                    // A file containing only the JSON literal null yields a null config; the next
                    // line then throws and the catch installs defaults.
                    config = Newtonsoft.Json.JsonConvert.DeserializeObject<AutoLootConfig>(json);
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 配置文件已加载: " + configPath);
                }
                else
                {
                    // No file yet: the defaults are written at once so the file exists to edit.
                    config = new AutoLootConfig();
                    SaveConfig();
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.Log("[AutoLootMod] 已创建默认配置文件: " + configPath);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[AutoLootMod] 加载配置时出错: " + e.Message);
                // The fallback is not saved, so an unreadable file stays on disk unchanged.
                config = new AutoLootConfig();
            }
        }

        // 保存配置
        public void SaveConfig()
        {
            // Writes the current config as indented JSON over configPath; called after the toggle
            // key, imports and resets. Errors are logged and leave the file unchanged.
            try
            {
                // 确保目录存在
                string directory = System.IO.Path.GetDirectoryName(configPath);
                if (!System.IO.Directory.Exists(directory))
                {
                    // Recreated in case the folder was removed while the game was running.
                    System.IO.Directory.CreateDirectory(directory);
                }
                
                // Serializes the whole object, so every setting, including list fields, is written
                // each time.
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(configPath, json);
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 配置文件已保存: " + configPath);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[AutoLootMod] 保存配置时出错: " + e.Message);
            }
        }

        // 导出配置到指定路径
        public bool ExportConfig(string exportPath)
        {
            // Writes a copy of the config to any path; the target folder is not created, so a
            // missing folder returns false.
            try
            {
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(exportPath, json);
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 配置已导出到: " + exportPath);
                // The mod's own config file is not touched by an export.
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[AutoLootMod] 导出配置时出错: " + e.Message);
                return false;
            }
        }

        // 从指定路径导入配置
        public bool ImportConfig(string importPath)
        {
            // Replaces the config with the file's contents and saves it as the mod's own file; a
            // missing file returns false without changing anything.
            try
            {
                if (!System.IO.File.Exists(importPath))
                {
                    UnityEngine.Debug.LogError("[AutoLootMod] 配置文件不存在: " + importPath);
                    return false;
                }
                
                string json = System.IO.File.ReadAllText(importPath);
                // The old config object is dropped; code holding the previous instance will not
                // see the new values.
                config = Newtonsoft.Json.JsonConvert.DeserializeObject<AutoLootConfig>(json);
                // Persisting right away means the imported settings also load on the next start.
                SaveConfig();
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 配置已从 " + importPath + " 导入");
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[AutoLootMod] 导入配置时出错: " + e.Message);
                return false;
            }
        }

        // 重置为默认配置
        public void ResetToDefaultConfig()
        {
            // A fresh default instance replaces the old one, which is then saved over the config
            // file.
            config = new AutoLootConfig();
            SaveConfig();
            if (config.EnableDebugLog)
                UnityEngine.Debug.Log("[AutoLootMod] 配置已重置为默认值");
        }

        // 导出配置到剪切板
        public bool ExportConfigToClipboard()
        {
            try
            {
                // Produces the same JSON as ExportConfig.
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                // Unity's system clipboard; the text replaces whatever was copied before.
                UnityEngine.GUIUtility.systemCopyBuffer = json;
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 配置已复制到剪切板");
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[AutoLootMod] 复制配置到剪切板时出错: " + e.Message);
                return false;
            }
        }

        // 从剪切板导入配置
        public bool ImportConfigFromClipboard()
        {
            try
            {
                // Reads the clipboard as plain text.
                string json = UnityEngine.GUIUtility.systemCopyBuffer;
                // Empty or whitespace-only text is rejected before parsing, so the current config
                // stays in place.
                if (string.IsNullOrWhiteSpace(json))
                {
                    if (config.EnableDebugLog)
                        UnityEngine.Debug.LogWarning("[AutoLootMod] 剪切板为空");
                    return false;
                }
                
                // Malformed JSON throws and ends in the catch, which keeps the previous config.
                config = Newtonsoft.Json.JsonConvert.DeserializeObject<AutoLootConfig>(json);
                // Saved immediately, like a file import.
                SaveConfig();
                if (config.EnableDebugLog)
                    UnityEngine.Debug.Log("[AutoLootMod] 配置已从剪切板导入");
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[AutoLootMod] 从剪切板导入配置时出错: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Unsubscribes so the static lootbox event no longer calls into this destroyed component.
        /// </summary>
        void OnDestroy()
        {
            // 注销事件
            UnregisterLootEvents();

            // config can be null if the object is destroyed before Start has run.
            if (config != null && config.EnableDebugLog)
                UnityEngine.Debug.Log("[AutoLootMod] Mod 已卸载");
        }

        /// <summary>
        /// Called by the mod loader before the mod is turned off; both steps are needed because the
        /// event is static and the UI object was marked DontDestroyOnLoad.
        /// </summary>
        protected override void OnBeforeDeactivate()
        {
            // 注销事件
            UnregisterLootEvents();

            // 销毁 UI 对象
            if (ui != null)
            {
                // Destroying the GameObject removes the window along with its component.
                UnityEngine.Object.Destroy(ui.gameObject);
            }
        }
    }
}
