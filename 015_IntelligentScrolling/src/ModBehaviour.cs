/*
 * Loads a Harmony library embedded in the mod's resources, then patches BulletTypeHUD's
 * OnSwitchInput so that the same switch direction also switches weapons when the ammo list is
 * closed and no interactable is around. OnEnable loads the library before Start creates the
 * Harmony instance and applies the patches.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
namespace IntelligentScrolling
{
    //如需添加HarmonyLoad类到命名空间，请自行添加
    internal class HarmonyLoad
    {
        //生成harmony环境
        public static Assembly Load0Harmony()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string nameSpace = typeof(HarmonyLoad).Namespace;

            // The resource name is the namespace plus the file name, here
            // IntelligentScrolling.0Harmony.dll.
            using (Stream resourceStream = assembly.GetManifestResourceStream($"{nameSpace}.0Harmony.dll"))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    resourceStream?.CopyTo(memoryStream);

                    return Assembly.Load(memoryStream.ToArray());
                }
            }
        }
    }
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        void OnEnable()
        {
            // Unity calls OnEnable before Start, so the library is loaded before Start uses
            // Harmony types.
            HarmonyLoad.Load0Harmony();
        }
        void Start()
        {
            Harmony harmony = new Harmony("IntelligentScrolling");
            // This applies every [HarmonyPatch] class in this assembly, including the nested
            // BulletTypeHUD_OnSwitchInput_Patch.
            harmony.PatchAll();
        }
        void Awake()
        {
            Debug.Log("[智能鼠标滚动行为] MOD加载成功");
        }
        //弹药类型HUD的OnSwitchInput方法
        [HarmonyPatch(typeof(BulletTypeHUD), "OnSwitchInput")]
        public class BulletTypeHUD_OnSwitchInput_Patch
        {
            //在其DLL中，listOpen字段是private的，因此通过Harmony的反射机制获取该字段来调用后面的逻辑
            // 预先获取listOpen字段的访问权限
            private static FieldInfo listOpenField = AccessTools.Field(typeof(BulletTypeHUD), "listOpen");
            /// <summary>
            /// Runs after the original OnSwitchInput and gets the same dir argument by matching its
            /// name.
            /// </summary>
            [HarmonyPostfix]
            static void Postfix(BulletTypeHUD __instance, int dir)
            {
                bool listOpen = (bool)listOpenField.GetValue(__instance);
                var inputManager = LevelManager.Instance.InputManager;
                var interactableBase = inputManager.characterMainControl.interactAction.MasterInteractableAround;
                // The direction goes to weapon switching only when the ammo list is closed and
                // nothing interactable is around.
                if (!listOpen && interactableBase == null)
                {
                    inputManager.SetSwitchWeaponInput(dir);
                }
            }
        }
    }
}
