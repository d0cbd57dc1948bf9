/*
 * Adds ten storage items and ten crafting formulas when the mod is set up. For each ItemConfig,
 * CreateCustomItem clones an existing item prefab and rewrites its type ID, weight, value and
 * display-name key through reflection. It then registers override texts for the name and
 * description, replaces the slots with new ones that accept one Tag, swaps in an icon loaded from
 * an embedded image, and adds the clone to the item collection as a dynamic entry. Clones and icon
 * holders are marked DontDestroyOnLoad so they outlive scene changes. After all items are created,
 * OnAfterSetup adds one formula per new item through TelnelorDuckovTools.
 */
using Duckov.Modding;
using UnityEngine;
using ItemStatsSystem;
using ItemStatsSystem.Items;
using System.IO;
using System;
using Duckov.Utilities;
using System.Reflection;
using SodaCraft.Localizations;
using System.Linq;
using Duckov.Economy;
using vanillaStorageExtend;

namespace VanillaStorageExtend
{
    /// <summary>
    /// Holds no fields of its own. All state it creates lives in the game's collections and in
    /// persistent GameObjects.
    /// </summary>
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        /// <summary>
        /// Attached to a DontDestroyOnLoad GameObject so the loaded Texture2D and Sprite stay
        /// referenced by a live object for the rest of the session. Its fields are only ever
        /// written, in LoadEmbeddedSprite.
        /// </summary>
        private class ResourceHolder : MonoBehaviour
        {
            public Texture2D iconTexture;
            public Sprite iconSprite;
        }

        // 自定义物品配置类
        public struct ItemConfig
        {
            public int OriginalItemId;        // 原始物品ID (背包1256/平板60/MilitaryBag1258/箱子1255)
            /// <summary>
            /// Becomes the clone's typeID and is the ID passed to AddDynamicEntry. The values 90001
            /// to 90010 used below are distinct, and each one is also the resultItemId of one
            /// formula.
            /// </summary>
            public int NewItemId;             // 新物品ID
            public string DisplayName;             // 物品名称
            /// <summary>
            /// Written into the item's displayName field and used as the override-text key that
            /// SetLocalizationTexts maps to DisplayName, e.g. key WeaponBox01 to the name of item
            /// 90001.
            /// </summary>
            public string LocalizationKey;       // 本地化名称KEY
            public string LocalizationDesc;        // 本地化描述KEY
            public string LocalizationDescValue;   // 本地化描述文本
            public float Weight;            // 物品重量
            public int Value;               // 物品价格
            /// <summary>
            /// Compared with Tag object names in GetTargetTag, exact and case-sensitive.
            /// </summary>
            public string RequireTagName;        // 标签名
            /// <summary>
            /// ConfigureSlots creates this many slots, replacing all of the prototype's slots; each
            /// one accepts only the RequireTagName tag.
            /// </summary>
            public int SlotCount;           // 插槽数量
            /// <summary>
            /// Passed to GetManifestResourceStream, so it must be this assembly's manifest resource
            /// name, e.g. vanillaStorageExtend.Weapen01.png.
            /// </summary>
            public string EmbeddedSpritePath;       // 图片路径（相对于根目录）
        }

        // 模组启动时调用一次
        protected override void OnAfterSetup()
        {

            // 2. 武器箱小
            ItemConfig config = new ItemConfig
            {
                OriginalItemId = 1255,
                NewItemId = 90001,
                DisplayName = "便携式武器箱",
                LocalizationKey = "WeaponBox01",
                LocalizationDesc = "WeaponBox01_Desc",
                LocalizationDescValue = "一个用小扩容箱改进的便携式武器箱，经过轻量化设计，容量降低但易于携带，可以收纳2把武器。[VanillaStorageExtend]",
                Weight = 3.5f,
                Value = 5000,
                RequireTagName = "Weapon",
                SlotCount = 2,
                EmbeddedSpritePath = "vanillaStorageExtend.Weapen01.png"
            };
            // Each call stands alone. A failure inside CreateCustomItem is caught and logged
            // there, so a bad config skips only its own item, and the later items and formulas are
            // still added.
            CreateCustomItem(config);

            // 3. 武器箱中
            config = new ItemConfig
            {
                OriginalItemId = 1255,
                NewItemId = 90002,
                DisplayName = "便携式武器箱",
                LocalizationKey = "WeaponBox02",
                LocalizationDesc = "WeaponBox02_Desc",
                LocalizationDescValue = "一个用中扩容箱改进的便携式武器箱。经过轻量化设计，容量降低但易于携带，可以收纳4把武器。[VanillaStorageExtend]",
                Weight = 10f,
                Value = 10000,
                RequireTagName = "Weapon",
                SlotCount = 4,
                EmbeddedSpritePath = "vanillaStorageExtend.Weapen02.png"
            };
            CreateCustomItem(config);

            // 4. 武器箱大
            config = new ItemConfig
            {
                OriginalItemId = 1255,
                NewItemId = 90003,
                DisplayName = "大武器箱",
                LocalizationKey = "WeaponBox03",
                LocalizationDesc = "WeaponBox03_Desc",
                LocalizationDescValue = "一个用大扩容箱改进的武器箱，可以容纳8把武器。为了优化空间效率导致过重所以不适合携带。（狗子:干嘛····）[VanillaStorageExtend]",
                Weight = 50f,
                Value = 30000,
                RequireTagName = "Weapon",
                SlotCount = 8,
                EmbeddedSpritePath = "vanillaStorageExtend.Weapen03.png"
            };
            CreateCustomItem(config);

            // 5. 弹药箱小
            config = new ItemConfig
            {
                OriginalItemId = 1255,
                NewItemId = 90004,
                DisplayName = "便携式弹药箱",
                LocalizationKey = "AmmoBox01",
                LocalizationDesc = "AmmoBox01_Desc",
                LocalizationDescValue = "一个用小扩容箱改进的弹药箱，经过轻量化设计，容量降低但易于携带，可以收纳5组弹药。用之前需要手动将弹药卸下。[VanillaStorageExtend]",
                Weight = 6.5f,
                Value = 4500,
                RequireTagName = "Bullet",
                SlotCount = 5,
                EmbeddedSpritePath = "vanillaStorageExtend.Ammo01.png"
            };
            CreateCustomItem(config);

            // 6. 弹药箱大
            config = new ItemConfig
            {
                OriginalItemId = 1255,
                NewItemId = 90005,
                DisplayName = "大弹药箱",
                LocalizationKey = "AmmoBox02",
                LocalizationDesc = "AmmoBox02_Desc",
                LocalizationDescValue = "一个用大扩容箱改进的弹药箱，可以容纳12组弹药。为了优化空间效率导致过重所以不适合携带。用之前需要手动将弹药卸下。（狗子:干嘛····）[VanillaStorageExtend]",
                Weight = 50f,
                Value = 28000,
                RequireTagName = "Bullet",
                SlotCount = 12,
                EmbeddedSpritePath = "vanillaStorageExtend.Ammo02.png"
            };
            CreateCustomItem(config);

            // 7. 饭盒
            config = new ItemConfig
            {
                OriginalItemId = 1255,
                NewItemId = 90006,
                DisplayName = "饭盒",
                LocalizationKey = "FanBox01",
                LocalizationDesc = "FanBox01_Desc",
                LocalizationDescValue = "一个用纸盒改造的饭盒，出门在外也要好好吃饭。差不多就回来。[VanillaStorageExtend]",
                Weight = 3f,
                Value = 2000,
                RequireTagName = "Food",
                SlotCount = 6,
                EmbeddedSpritePath = "vanillaStorageExtend.FanBox01.png"
            };
            CreateCustomItem(config);

            // 8. 医疗箱
            config = new ItemConfig
            {
                OriginalItemId = 1255, 
                NewItemId = 90007,
                DisplayName = "便携式医疗箱",
                LocalizationKey = "MedBox01",
                LocalizationDesc = "MedBox01_Desc",
                LocalizationDescValue = "一个用中扩容箱改进的医疗箱，经过轻量化设计，容量降低但易于携带，可以收纳5种不同的医疗用品。用之前需要手动将药品卸下。[VanillaStorageExtend]",
                Weight = 8.5f,
                Value = 28000,
                RequireTagName = "Medic",
                SlotCount = 5,
                EmbeddedSpritePath = "vanillaStorageExtend.MedBox01.png"
            };
            CreateCustomItem(config);

            // 9. 投掷物
            config = new ItemConfig
            {
                OriginalItemId = 1255, 
                NewItemId = 90008,
                DisplayName = "便携式投掷物背包",
                LocalizationKey = "Boom01",
                LocalizationDesc = "Boom01_Desc",
                LocalizationDescValue = "一个用中扩容箱改进的旅行包。不知道橘子是如何吧箱子塞到包里的，但总之可以收纳8种不同的投掷物。用之前需要手动将东西拿出来。[VanillaStorageExtend]",
                Weight = 4.5f,
                Value = 5000,
                RequireTagName = "Explosive",
                SlotCount = 8,
                EmbeddedSpritePath = "vanillaStorageExtend.Boom.png"
            };
            CreateCustomItem(config);

            // 10. 图纸
            config = new ItemConfig
            {
                OriginalItemId = 1255,
                NewItemId = 90009,
                DisplayName = "技术手册",
                LocalizationKey = "BluePrintBook01",
                LocalizationDesc = "BluePrintBook01_Desc",
                LocalizationDescValue = "把图纸夹在书里面不就好了？[VanillaStorageExtend]",
                Weight = 8.5f,
                Value = 8000,
                RequireTagName = "Formula",
                SlotCount = 10,
                EmbeddedSpritePath = "vanillaStorageExtend.BluePrint.png",

                
            };
            CreateCustomItem(config);

            // 11. 日常
            config = new ItemConfig
            {
                OriginalItemId = 1255,
                NewItemId = 90010,
                DisplayName = "菜篮子",
                LocalizationKey = "Basket01",
                LocalizationDesc = "Basket01_Desc",
                LocalizationDescValue = "可以储存12个杂物。不要看东西不值钱就不拿了？缺的时候去哪买啊。[VanillaStorageExtend]",
                Weight = 9.9f,
                Value = 8000,
                RequireTagName = "Daily",
                SlotCount = 12,
                EmbeddedSpritePath = "vanillaStorageExtend.Basket.png"
            };
            CreateCustomItem(config);

            // 12. 加载公式
            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780001", // 公式ID
                money: 500,  // 消耗500阿星币
                costItems: new (int, long)[] // 消耗的物品（ID, 数量）
                {
                    (50,1),
                    (94,1),
                    (367,10),
                    (332,5),
                    (335,5),
                    (833,1),
                    (834,1)
                },
                resultItemId: 90001,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );

            // 13. 加载其他公式
            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780002", // 公式ID
                money: 7500,
                costItems: new (int, long)[] // 消耗的物品（ID, 数量）
                {
                    (49,1),
                    (93,1),
                    (662,10),
                    (332,5),
                    (335,5),
                    (833,3),
                    (834,3),
                    (328,1)
                },
                resultItemId: 90002,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );

            // Every formula follows the same pattern: formula 7800NN yields one unit of item 900NN
            // (e.g. 780003 gives 90003) for the listed money and (itemId, amount) costs.
            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780003", // 公式ID
                money: 20000,
                costItems: new(int, long)[] // 消耗的物品（ID, 数量）
                {
                    (48,2),
                    (93,2),
                    (663,10),
                    (332,10),
                    (335,10),
                    (833,5),
                    (834,5),
                    (328,2)
                },
                resultItemId: 90003,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );

            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780004", // 公式ID
                money: 1000,
                costItems: new (int, long)[] // 消耗的物品（ID, 数量）
                {
                    (50,2),
                    (94,1),
                    (864,100),
                    (833,5),
                    (834,5)
                },
                resultItemId: 90004,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );

            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780005", // 公式ID
                money: 20000,
                costItems: new (int, long)[] // 消耗的物品（ID, 数量）
                {
                    (48,2),
                    (93,2),
                    (864,500),
                    (332,10),
                    (335,10),
                    (833,5),
                    (834,5),
                    (1241,4)
                },
                resultItemId: 90005,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );

            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780006", // 公式ID
                money: 888,
                costItems: new (int, long)[] // 消耗的物品（ID, 数量）
                {
                    (59,2),
                    (881,2),
                    (60,2),
                    (765,2)
                },
                resultItemId: 90006,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );

            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780007", // 公式ID
                money: 5000,
                costItems: new (int, long)[] // 消耗的物品（ID, 数量）
                {
                    (49,1),
                    (15,2),
                    (88,20),
                    (136,20),
                    (331,1)
                },
                resultItemId: 90007,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );

            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780008", // 公式ID
                money: 5500,
                costItems: new (int, long)[] // 消耗的物品（ID, 数量）
                {
                    (38,1),
                    (49,1),
                    (110,3),
                    (785,3),
                    (362,201)

                },
                resultItemId: 90008,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );

            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780009", // 公式ID
                money: 3500,
                costItems: new (int, long)[] // 消耗的物品（ID, 数量）
                {
                    (72,1),
                    (50,2),
                    (116,3),
                    (87,3),
                    (424,2)

                },
                resultItemId: 90009,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );

            TelnelorDuckovTools.AddCraftingFormula(
                formulaId: "780010", // 公式ID
                money: 5000,
                costItems: new (int, long)[] // 消耗的物品（ID, 数量）
                {
                    (130,2),
                    (49,1),
                    (743,20),
                    (30,1),
                    (8,5)

                },
                resultItemId: 90010,    // 目标物品ID
                resultItemAmount: 1,    // 获得数量
                tags: new[] { "WorkBenchAdvanced" } // 放在轻型工作台
            );
        }

        /// <summary>
        /// Only logs. The items, text overrides, formulas and persistent GameObjects added in
        /// OnAfterSetup are left in place.
        /// </summary>
        protected override void OnBeforeDeactivate()
        {
            Debug.Log("[VanillaStorageExtend] MOD 即将卸载");
        }

        /// <summary>
        /// Decodes an image embedded in this assembly into a Texture2D and a full-size Sprite with
        /// a centred pivot, keeps both alive through a ResourceHolder, and returns the Sprite. A
        /// missing resource, undecodable bytes or any exception yields null, which SetItemIcon
        /// replaces with the prototype's icon.
        /// </summary>
        Sprite LoadEmbeddedSprite(string resourceName, int itemId)
        {
            try
            {
                // GetExecutingAssembly is this mod's own assembly, so resourceName must be the
                // manifest name given to the embedded file, not a file-system path.
                var assembly = Assembly.GetExecutingAssembly();
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        Debug.LogError($"[VanillaStorageExtend] 嵌入资源未找到: {resourceName}");
                        // On a miss, every manifest resource name is logged so the configured
                        // EmbeddedSpritePath can be compared with the real names.
                        var resourceNames = assembly.GetManifestResourceNames();
                        foreach (var manifestName in resourceNames)
                        {
                            Debug.Log(manifestName);
                        }
                        return null;
                    }

                    byte[] imageData = new byte[stream.Length];
                    stream.Read(imageData, 0, imageData.Length);
                    stream.Close();

                    // 2. 新建 Texture2D（支持自动缩放）
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    // LoadImage resizes the 2x2 placeholder to the image's own dimensions. A false
                    // result means the bytes did not decode, and the method gives up with null.
                    if (!ImageConversion.LoadImage(texture, imageData))
                    {
                        Debug.LogError("[VanillaStorageExtend] 图片加载失败（非 PNG/JPG？）");
                        return null;
                    }

                    // 3. 优化纹理（Unity 推荐）
                    texture.filterMode = FilterMode.Bilinear; // 抗锯齿
                    texture.Apply(); // 上传 GPU

                    // 4. 创建 Sprite
                    Sprite sprite = Sprite.Create(
                        texture,
                        new Rect(0, 0, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f), // 中心点
                        100f // PPU：100 像素 = 1 Unity 单位
                    );

                    // 创建持有 Object，防止资源被销毁
                    var iconHolder = new GameObject($"IconHolder_{itemId}");
                    // One holder is made per item, named from its ID (e.g. IconHolder_90003).
                    // DontDestroyOnLoad keeps it, and with it the texture and sprite references,
                    // across scene loads.
                    UnityEngine.Object.DontDestroyOnLoad(iconHolder);

                    var holder = iconHolder.AddComponent<ResourceHolder>(); // 挂载脚本
                    holder.iconTexture = texture;
                    holder.iconSprite = sprite; // 背包中使用的图像
                    return sprite;
                    
                }
            }
            catch (Exception e)
            {
                // Exceptions from reading the stream or building the sprite stop here and become
                // null, so icon loading never aborts item creation.
                Debug.LogError($"[VanillaStorageExtend] 加载图标出错: {e}");
                return null;
            }
            
        }

        /// <summary>
        /// The steps run in a fixed order on the clone: properties, tag lookup, override texts,
        /// slots, icon, and registration last, so the registered entry already carries its final
        /// typeID, slots and icon. Everything sits in one try, and an exception at any step is
        /// logged and the clone destroyed.
        /// </summary>
        public void CreateCustomItem(ItemConfig config)
        {
            // Declared outside the try so the catch can destroy a clone made before the failure.
            // It stays null when the exception comes before Instantiate.
            GameObject clonedGO = null;
            try
            {
                // 1. 获取原始物品
                Item originalItem = ItemAssetsCollection.GetPrefab(config.OriginalItemId);
                // An unknown prototype ID returns before anything is cloned, so there is nothing
                // to clean up.
                if (originalItem == null)
                {
                    Debug.LogError($"[VanillaStorageExtend] 原始物品 ID {config.OriginalItemId} 不存在！");
                    return;
                }

                // 2. 克隆物品
                clonedGO = UnityEngine.Object.Instantiate(
                    originalItem.gameObject
                );
                // The name carries the new ID (e.g. ClonedItem_90001) so clones can be told apart
                // in the hierarchy.
                clonedGO.name = $"ClonedItem_{config.NewItemId}";
                UnityEngine.Object.DontDestroyOnLoad(clonedGO); // 防止场景切换销毁

                // The prototype was fetched as an Item, so its cloned GameObject carries a cloned
                // Item component as well.
                Item clonedItem = clonedGO.GetComponent<Item>();

                // 3. 设置基础属性
                SetItemProperties(clonedItem, config);

                // 4. 获取目标 Tag
                Tag targetTag = GetTargetTag(config.RequireTagName);

                // 5. 设置本地化文本
                SetLocalizationTexts(config);

                // 6. 配置 Slot
                ConfigureSlots(clonedItem, targetTag, config.SlotCount);

                // 7. 设置图标
                SetItemIcon(clonedItem, originalItem, config);

                // 8. 注册到游戏
                RegisterItem(clonedItem, config.NewItemId, clonedGO);
            }
            catch (Exception e)
            {
                Debug.LogError($"[VanillaStorageExtend] 初始化出错: {e}");
                // A failed item must not leave its persistent clone behind.
                if (clonedGO != null) UnityEngine.Object.Destroy(clonedGO);
            }
        }


        /// <summary>
        /// Fields are written by name through ItemExtensions. A missing name only logs a warning
        /// and returns false, which is ignored here, so the clone keeps the prototype's value for
        /// that field.
        /// </summary>
        private void SetItemProperties(Item item, ItemConfig config)
        {
            // 设置基础属性
            item.SetPrivateField("typeID", config.NewItemId);
            // Weight is boxed as a float and value as an int. FieldInfo.SetValue throws if a boxed
            // type cannot be assigned to the field, and the catch in CreateCustomItem then
            // destroys the clone.
            item.SetPrivateField("weight", config.Weight);
            item.SetPrivateField("value", config.Value);
            item.SetPrivateField("displayName", config.LocalizationKey);
        }

        /// <summary>
        /// Scans every loaded Tag object on each call, including ones outside any scene, and
        /// matches by exact object name (e.g. Weapon). FirstOrDefault returns null when no Tag has
        /// that name and the first match when several do.
        /// </summary>
        private Tag GetTargetTag(string tagName)
        {
            // 获取游戏中所有Tag资源并筛选目标Tag
            Tag[] tags = Resources.FindObjectsOfTypeAll<Tag>();
            Debug.Log($"共找到 {tags.Count()} Tags");
            return tags.FirstOrDefault(t => t.name == tagName);
        }

        /// <summary>
        /// Both entries go into the same override table, keyed by localization key: LocalizationKey
        /// maps to DisplayName, and LocalizationDesc maps to LocalizationDescValue.
        /// </summary>
        private void SetLocalizationTexts(ItemConfig config)
        {
            // 添加本地化文本覆盖
            LocalizationManager.overrideTexts.Add(
                config.LocalizationKey,
                config.DisplayName
            );
            LocalizationManager.overrideTexts.Add(
                config.LocalizationDesc,
                config.LocalizationDescValue
            );
        }

        /// <summary>
        /// Rebuilds the slot list with slotCount fresh slots that each accept targetTag; e.g. a
        /// slotCount of 4 gives keys Key0, Key1, Key2 and Key3. Reading Slots[0] requires the
        /// prototype to have at least one slot.
        /// </summary>
        private void ConfigureSlots(Item item, Tag targetTag, int slotCount)
        {
            // 获取原始Slot用于克隆
            Slot originalSlot = item.Slots[0];

            // 初始化现有Slot标签
            foreach (var slot in item.Slots)
            {
                slot.requireTags.Clear();
                slot.requireTags.Add(targetTag);
            }

            // 清空现有插槽并创建新插槽
            item.Slots.Clear();
            // originalSlot was captured before Clear, so its Key and SlotIcon can still be copied
            // into each new slot. A slotCount of 0 leaves the item with no slots.
            for (int i = 0; i < slotCount; i++)
            {
                Slot newSlot = new Slot(originalSlot.Key)
                {
                    SlotIcon = originalSlot.SlotIcon
                };

                // 动态设置插槽Key
                var keyField = typeof(Slot).GetField(
                    "key",
                    BindingFlags.NonPublic | BindingFlags.Instance
                );
                // Overwrites the key copied by the constructor so each slot gets its own. If the
                // private field is absent, the null-conditional skips the write and every slot
                // keeps the original key.
                keyField?.SetValue(newSlot, $"Key{i}");

                // 标签绑定
                newSlot.requireTags.Add(targetTag);

                item.Slots.Add(newSlot);
            }
        }

        /// <summary>
        /// The embedded sprite is loaded only when the private icon field exists. Otherwise the
        /// clone keeps the icon it copied from the prototype.
        /// </summary>
        private void SetItemIcon(Item newItem, Item original, ItemConfig config)
        {
            // 设置图标
            var iconField = typeof(Item).GetField("icon", BindingFlags.NonPublic | BindingFlags.Instance);
            if (iconField != null)
            {
                Sprite iconSprite = LoadEmbeddedSprite(config.EmbeddedSpritePath, config.NewItemId);
                // A null sprite from LoadEmbeddedSprite falls back to the prototype's Icon.
                iconField.SetValue(newItem, iconSprite ?? original.Icon);
            }
        }

        /// <summary>
        /// Adds the finished clone to the item collection. On a false result the clone is destroyed
        /// here; an exception instead propagates to the catch in CreateCustomItem, which also
        /// destroys it.
        /// </summary>
        static void RegisterItem(Item item, int itemId, GameObject clonedGO)
        {
            bool ok = ItemAssetsCollection.AddDynamicEntry(item);
            if (ok)
                Debug.Log($"[VanillaStorageExtend] 成功注册新物品！ID: {itemId}");
            else
            {
                Debug.LogError("[VanillaStorageExtend] 注册失败！");
                UnityEngine.Object.Destroy(clonedGO);
            }
        }
    }
}
