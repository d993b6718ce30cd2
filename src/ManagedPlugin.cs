/*
 * Wraps a plugin class found in a .NET assembly. LoadPlugin loads the file, creates the type named
 * after the file and then forwards the IPlugin calls to that instance. Before a successful load,
 * or after FreePlugin, each call returns false or does nothing.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;

namespace TaldeRio
{
    public class ManagedPlugin : IPlugin
    {
        //  插件ID：由外部设置
        private int mnPluginID;

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public int PluginID
        {
            get { return mnPluginID; }
            set { mnPluginID = value; }
        }

        //  实现
        private Assembly m_asmPlugin = null;
        private IPlugin m_Plugin = null;       

        //  构造函数
        public ManagedPlugin()
        {
        }

        //  析构函数
        ~ManagedPlugin()
        {
            FreePlugin();
        }

        //  加载Assembly动态链接库
        public bool LoadPlugin(String sPluginFile)
        {
            // The type name comes from the file name: loading "Alpha.dll" looks for the type
            // "Alpha.Plugin" (namespace Alpha, class Plugin), matched case-sensitively.
            string sClassName = Path.GetFileNameWithoutExtension(sPluginFile) + ".Plugin";

            // 加载插件
            try
            {
                //  加载Assembly
                m_asmPlugin = Assembly.LoadFrom(sPluginFile);
                if (m_asmPlugin == null) return false;

                // 查找插件类型
                Type typePlugin = m_asmPlugin.GetType(sClassName);
                if (typePlugin == null)
                {
                    FreePlugin();
                    return false;
                }

                //  生成插件类
                // A type not implementing IPlugin throws InvalidCastException here, which the
                // catch below turns into false.
                m_Plugin = (IPlugin)Activator.CreateInstance(typePlugin);
                if (m_Plugin == null)
                {
                    FreePlugin();
                    return false;
                }
            }
            catch (Exception)
            {
                FreePlugin();
                return false;
            }

            return true;
        }

        //  释放插件
        public void FreePlugin()
        {
            // Only drops the references; clearing them does not unload the assembly.
            m_asmPlugin = null;
            m_Plugin = null;
        }

        //  获取插件信息
        public bool GetPluginInfo(string sType, StringBuilder sbInfo)
        {
            if (m_Plugin == null) return false;
            return m_Plugin.GetPluginInfo(sType, sbInfo);
        }

        //  数据处理
        public bool ProcessData(IntPtr hInPack, IntPtr hOutPack)
        {
            // Forwards straight to the created instance and returns its result.
            if (m_Plugin == null) return false;
            return m_Plugin.ProcessData(hInPack, hOutPack);
        }

        //  注册回调函数
        public void RegisterCallback(IntPtr hWnd, PluginCallback funCallback)
        {
            if (m_Plugin == null) return;
            m_Plugin.RegisterCallback(hWnd, funCallback);
        }
    }
}
