/*
 * Loads the LiteNetLib.dll library that sits beside this mod's own assembly whenever the behaviour
 * is enabled, and lets F3 toggle a camera mode. Each F3 press flips the "CameraModeControl" child
 * of the "CameraMode" object and sets a global shader float to match, with cameraModeOn holding
 * the current state.
 */
using UnityEngine;
using System;
using System.IO;
using System.Reflection;
namespace LiteNetLibLoader
{
    public class ModBehaviour : Duckov.Modding.ModBehaviour
    {
        /// <summary>
        /// Starts false, so the first F3 press switches camera mode on.
        /// </summary>
        public bool cameraModeOn = false;
        void Awake()
        {
           Debug.Log("LiteNetLibLoader Loaded!!!");
        }

        void OnDestroy(){
            
        }

        void OnEnable()
        {
            // Runs on every enable, and the returned assembly is not kept here.
            LoadLiteNet();
        }

        void OnDisable()
        {
        }

        void Update()
        {
            if(Input.GetKeyDown(KeyCode.F3))
            {
                GameObject go=GameObject.Find("CameraMode");
                if(go==null)
                {
                    Debug.LogError("null CameraMode GameObject！");
                    return;
                }
                go.transform.Find("CameraModeControl").gameObject.SetActive(!cameraModeOn);

                // The shader value reflects the state after the toggle: 1 when switching on, 0
                // when switching off.
                if(!cameraModeOn)
                {
                    Shader.SetGlobalFloat("CameraModeOn",1f);
                }else
                {
                    Shader.SetGlobalFloat("CameraModeOn",0f);
                }
                cameraModeOn=!cameraModeOn;
            }
        }

           public Assembly LoadLiteNet()
    {
        // The directory comes from this mod's own assembly location, so the library must be
        // shipped alongside it.
        string myDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string dllPath = Path.Combine(myDir, "LiteNetLib.dll");
        Debug.Log(dllPath);
        if (!File.Exists(dllPath))
            throw new FileNotFoundException("找不到 LiteNetLib.dll 联机模块无法加载！", dllPath);


        Assembly asm = Assembly.LoadFrom(dllPath);
        Console.WriteLine("已加载: " + asm.FullName);
        return asm;
    }
    }

}
