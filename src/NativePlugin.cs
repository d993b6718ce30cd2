/*
 * Adapts a native library that exports GetPluginInfo, ProcessData and RegisterCallback to IPlugin.
 * LoadPlugin loads the library through kernel32 and turns each export into a delegate; if an
 * export is missing, the library is unloaded and the load fails. RegisterCallback gives the
 * library a managed callback that forwards to the registered PluginCallback with this object as
 * the caller, because the native side passes only an IntPtr owner.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TaldeRio
{
    public class NativePlugin : IPlugin
    {
        //  C++接口函数类型-------------------------------------------------
        // 获取插件信息
        delegate bool IGetPluginInfo(String sType, StringBuilder lpInfo);

        // 数据处理接口定义
        delegate bool IProcessData(IntPtr hInPack, IntPtr hOutPack);

        // 输出回调注册接口定义
        private delegate bool PluginCallbackCPP(IntPtr hOwner, IntPtr hInPack, IntPtr hOutPack);
        delegate void IRegisterCallback(IntPtr hWnd, PluginCallbackCPP funCallback);

        // 载入动态连接库函数
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(String path);

        // 取动态连接库函数地址
        [DllImport("kernel32.dll")]
        static extern IntPtr GetProcAddress(IntPtr lib, String funcName);

        // 释放动态连接库
        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr lib);

        //  实现-----------------------------------------------------------
        private IntPtr m_hLib = IntPtr.Zero;
        private PluginCallback m_funCallback = null;
        /// <summary>
        /// Holding the delegate that is handed to native code keeps it referenced, so the garbage
        /// collector does not collect it while the library may still call it.
        /// </summary>
        private PluginCallbackCPP m_funCallbackAgent = null;
        private IGetPluginInfo m_funGetPluginInfo = null;
        private IProcessData m_funProcessData = null;
        private IRegisterCallback m_funRegisterCallback = null;

        //  构造函数
        public NativePlugin()
        {
        }

        //  析构函数
        ~NativePlugin()
        {
            FreePlugin();
        }

        //  加载插件
        public bool LoadPlugin(String sPluginFile)
        {
            try
            {
                // 加载库
                m_hLib = IntPtr.Zero;
                m_hLib = LoadLibrary(sPluginFile);
                // LoadLibrary returns zero when the file cannot be loaded, for example because of
                // a wrong architecture or a missing dependency.
                if (m_hLib == IntPtr.Zero) return false;

                // 获取"GetPluginInfo"函数
                IntPtr ptrFunc = GetProcAddress(m_hLib, "GetPluginInfo");
                // All three exports are required; the first missing one frees the library and
                // fails the load.
                if (ptrFunc == IntPtr.Zero)
                {
                    FreePlugin();
                    return false;
                }
                // The delegate calls straight into library code, so it must not be used once the
                // library is unloaded; FreePlugin clears it for that reason.
                m_funGetPluginInfo = (IGetPluginInfo)Marshal.GetDelegateForFunctionPointer(ptrFunc, typeof(IGetPluginInfo));

                // 获取"ProcessData"函数
                ptrFunc = GetProcAddress(m_hLib, "ProcessData");
                if (ptrFunc == IntPtr.Zero)
                {
                    FreePlugin();
                    return false;
                }
                m_funProcessData = (IProcessData)Marshal.GetDelegateForFunctionPointer(ptrFunc, typeof(IProcessData));

                // 获取"RegisterCallback"函数
                ptrFunc = GetProcAddress(m_hLib, "RegisterCallback");
                if (ptrFunc == IntPtr.Zero)
                {
                    FreePlugin();
                    return false;
                }
                m_funRegisterCallback = (IRegisterCallback)Marshal.GetDelegateForFunctionPointer(ptrFunc, typeof(IRegisterCallback));
            }
            catch
            {
                FreePlugin();
                return false;
            }

            return true;
        }

        //  释放插件
        public void FreePlugin()
        {
            // Releases only the library handle and the three export delegates; m_funCallback and
            // the agent stay set.
            if (m_hLib != IntPtr.Zero) FreeLibrary(m_hLib);
            m_hLib = IntPtr.Zero;
            m_funGetPluginInfo = null;
            m_funProcessData = null;
            m_funRegisterCallback = null;
        }

        //  获取插件信息
        public bool GetPluginInfo(string sType, StringBuilder sbInfo)
        {
            if (m_funGetPluginInfo == null) return false;
            return m_funGetPluginInfo(sType, sbInfo);
        }

        //  数据处理
        public bool ProcessData(IntPtr hInPack, IntPtr hOutPack)
        {
            if (m_funProcessData == null) return false;
            return m_funProcessData(hInPack, hOutPack);
        }

        //  回调函数代理
        public bool PluginCallbackAgent(IntPtr hOwner, IntPtr hInPack, IntPtr hOutPack)
        {
            // The native hOwner is discarded and this object is passed instead; PluginLoader's
            // agent then replaces it with the loader itself. m_funCallback is set only by
            // RegisterCallback, so that must have run first.
            return m_funCallback(this, hInPack, hOutPack);
        }

        //  注册回调函数
        public void RegisterCallback(IntPtr hWnd, PluginCallback funCallback)
        {
            // Does nothing until a LoadPlugin call has succeeded.
            if (m_funRegisterCallback == null) return;
            m_funCallback = funCallback;
            m_funCallbackAgent = new PluginCallbackCPP(PluginCallbackAgent);
            m_funRegisterCallback(hWnd, m_funCallbackAgent);
        }

    }
}
