/*
 * Provides a debug hotkey that exports the game's food items to text and JSON files. A single
 * persistent component watches the keyboard each frame, and on Ctrl+Shift+F it starts an
 * asynchronous scan through ItemDatabaseAnalyzer. It writes both formats with SaveToFile, echoes
 * the text to the log and shows a pop-up on the main character. The isAnalyzing flag stops a
 * second press from starting an overlapping scan.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameControllerSupportCore.Tools
{
    /// <summary>
    /// 调试命令 - 用于导出游戏数据库
    /// </summary>
    public class DebugCommands : MonoBehaviour
    {
        private static DebugCommands instance;
        public static DebugCommands Instance => instance;

        private bool isAnalyzing = false;

        private void Awake()
        {
            // The first instance becomes the singleton and survives scene loads, while any later
            // copy destroys its own GameObject.
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
                Debug.Log("[DebugCommands] 调试命令已初始化");
                Debug.Log("[DebugCommands] 按 Ctrl+Shift+F 导出食物数据库");
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            // Ctrl+Shift+F 导出食物数据库
            if (Keyboard.current != null &&
                Keyboard.current.leftCtrlKey.isPressed &&
                Keyboard.current.leftShiftKey.isPressed &&
                Keyboard.current.fKey.wasPressedThisFrame)
            {
                // Only the left Ctrl and Shift keys count, and wasPressedThisFrame fires once per
                // F press, not on every frame while F is held.
                ExportFoodDatabase();
            }
        }

        /// <summary>
        /// 导出食物数据库
        /// </summary>
        public void ExportFoodDatabase()
        {
            if (isAnalyzing)
            {
                Debug.LogWarning("[DebugCommands] 正在分析中，请稍候...");
                return;
            }

            Debug.Log("[DebugCommands] 开始导出食物数据库...");
            // Forget runs the task fire-and-forget. The async method sets isAnalyzing before its
            // first await, so the flag is already true when this call returns.
            ExportFoodDatabaseAsync().Forget();
        }

        private async UniTaskVoid ExportFoodDatabaseAsync()
        {
            isAnalyzing = true;
            try
            {
                var analyzer = new ItemDatabaseAnalyzer();
                var export = await analyzer.AnalyzeAllItems();

                // 文本格式输出
                string textExport = ItemDatabaseAnalyzer.ExportToText(export);
                // SaveToFile rethrows on failure, so a write error skips the remaining steps and
                // lands in the catch below. If the text file fails, no JSON is written.
                ItemDatabaseAnalyzer.SaveToFile(textExport, "food_database.txt");

                // JSON格式输出
                string jsonExport = ItemDatabaseAnalyzer.ExportToJson(export);
                ItemDatabaseAnalyzer.SaveToFile(jsonExport, "food_database.json");

                // 控制台输出详细信息
                Debug.Log("[DebugCommands] ========== 食物数据库 ==========");
                Debug.Log(textExport);
                Debug.Log("[DebugCommands] ================================");

                if (CharacterMainControl.Main != null)
                {
                    CharacterMainControl.Main.PopText($"食物数据库已导出! 共 {export.foodCount} 个食物", 5);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[DebugCommands] 导出失败: {ex.Message}\n{ex.StackTrace}");
                
                if (CharacterMainControl.Main != null)
                {
                    CharacterMainControl.Main.PopText("导出失败，查看日志", 5);
                }
            }
            finally
            {
                // The flag is reset in finally so a failed export does not block later presses.
                isAnalyzing = false;
            }
        }
    }
}
