/*
 * Opens a native Windows console window beside the game and mirrors Unity log messages into it,
 * colored by severity. The constructor and OnEnable both run EnsureUtf8Console, which creates a
 * console if the process has none, switches it to UTF-8, rebinds Console output to new writers and
 * shows the window. OnEnable also calls Initialize, which subscribes the threaded log handler.
 * Static flags such as consoleInitialized and isShow are shared across instances, and Show, Hide
 * and Toggle keep isShow in step with the window.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Console = System.Console;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;

namespace 控制台Mod
{
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        public bool isinit;
        public static bool consoleInitialized = false;

        [DllImport("Kernel32.dll")]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleOutputCP(uint wCodePageID);

        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleCP(uint wCodePageID);

        [DllImport("msvcrt.dll")]
        public static extern int system(string cmd);

        void Awake()
        {
            Debug.Log("DisplayItemValue Loaded!!!");
        }

        public static ModBehaviour instance = null;

        void OnEnable()
        {
            // The constructor has already set instance, so in practice this block is gated by
            // consoleInitialized: it runs on each enable until setup has succeeded once.
            if (!consoleInitialized || instance == null)
            {
                try
                {
                    // Initialize returns false only after logging its own exception; the flag then
                    // stays false, so the next OnEnable tries again.
                    if (Initialize(true))
                    {
                        EnsureUtf8Console();
                        consoleInitialized = true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR: " + ex.Message);
                }
            }
            // The banner leaves the foreground color DarkRed. Each log message sets its own color
            // before printing.
            Console.ForegroundColor = ConsoleColor.DarkCyan;
            Console.WriteLine("Dev by:SampleAuthor");
            Console.ForegroundColor = ConsoleColor.DarkRed;
        }

        void OnDisable()
        {
        }

        public ModBehaviour()
        {
            instance = this;
            try
            {
                EnsureUtf8Console();
            }
            catch (Exception ex)
            {
                Debug.LogError("ERROR Allocating/Configuring Console: " + ex.Message);
            }
        }

        private static void EnsureUtf8Console()
        {
            // A zero handle means the process has no console yet. AllocConsole creates one, and
            // the handle is read again so ShowWindow below targets the new window.
            IntPtr handle = GetConsoleWindow();
            if (handle == IntPtr.Zero)
            {
                AllocConsole();
                handle = GetConsoleWindow();
            }
            Console.Title = "Dev CmdMod";
            var utf8NoBom = new UTF8Encoding(false);
            Console.InputEncoding = utf8NoBom;
            Console.OutputEncoding = utf8NoBom;
            // Code page 65001 is UTF-8. This sets the native console's own code pages to match the
            // .NET encodings set above.
            SetConsoleCP(65001);
            SetConsoleOutputCP(65001);
            // The writers wrap the standard handles with the same BOM-less encoding. AutoFlush
            // makes each line appear immediately, without an explicit flush.
            var stdOut = new StreamWriter(Console.OpenStandardOutput(), utf8NoBom) { AutoFlush = true };
            var stdErr = new StreamWriter(Console.OpenStandardError(), utf8NoBom) { AutoFlush = true };
            Console.SetOut(stdOut);
            Console.SetError(stdErr);
            ShowWindow(handle, SW_SHOW);
            isShow = true;
        }

        public static bool Initialize(bool showUnityMessages = false)
        {
            try
            {
                if (showUnityMessages)
                {
                    // Removing the handler before adding it keeps it from being attached twice
                    // when Initialize runs repeatedly. Removing a handler that was never added
                    // does nothing.
                    Application.logMessageReceivedThreaded -= Application_logMessageReceivedThreaded;
                    Application.logMessageReceivedThreaded += Application_logMessageReceivedThreaded;
                }
                initialized = true;
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError("ERROR Initializing Console: " + ex.Message);
                return false;
            }
        }

        public static Application.LogCallback logCallback;

        public static void ClearAllocConsole()
        {
            system("CLS");
        }

        public static bool initialized = false;
        public static bool isShow = true;

        public static void Show()
        {
            ShowWindow(GetConsoleWindow(), SW_SHOW);
            isShow = true;
        }

        public static void Hide()
        {
            ShowWindow(GetConsoleWindow(), SW_HIDE);
            isShow = false;
        }

        public static void Toggle()
        {
            // isShow only tracks changes made through Show, Hide and EnsureUtf8Console. If the
            // window is hidden some other way, the first toggle can do nothing visible.
            if (isShow)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        private static void Application_logMessageReceivedThreaded(string condition, string stackTrace, LogType type)
        {
            try
            {
                // Error and Exception print red and Warning prints yellow. Every other type, such
                // as Log or Assert, prints white.
                switch (type)
                {
                    case LogType.Error:
                    case LogType.Exception:
                        Console.ForegroundColor = ConsoleColor.Red;
                        break;
                    case LogType.Warning:
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        break;
                    default:
                        Console.ForegroundColor = ConsoleColor.White;
                        break;
                }
                // Both branches print the condition. The stack trace follows on its own line only
                // when it is not empty.
                if (!string.IsNullOrEmpty(stackTrace))
                {
                    Console.WriteLine(condition);
                    Console.WriteLine(stackTrace);
                }
                else
                {
                    Console.WriteLine(condition);
                }
                // Resets the color to white after each message. The empty catch swallows console
                // failures, so no exception is thrown back into Unity's log dispatch.
                Console.ForegroundColor = ConsoleColor.White;
            }
            catch { }
        }
    }
}
