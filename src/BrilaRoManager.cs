/*
 * Loads a main plugin plus the plugins listed in PluginsConfig.ini, then relays packs among them.
 * StartService gives each plugin the same callback, so when any plugin calls back,
 * PluginsCallbackFun passes the same in and out packs to every other plugin in list order. Each
 * plugin gets an init pack as it is loaded. StopService sends a free pack to every plugin that the
 * last StartService put in the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace TaldeRio
{
    public interface IFrame
    {
        // 注册插件
        bool Register(IPlugin plg);

        // 接收插件的调用
        bool Callback(IPlugin hOwner, IntPtr hInPack, IntPtr hOutPack);
    }

    //*********************************************************************
    public class BrilaRoManager
    {
        private List<IPlugin> m_lsPlugin = new List<IPlugin>();     //  插件列表
        private List<string> m_lsPluginFile = new List<string>();   //  插件文件列表
        /// <summary>
        /// Incremented once for the main plugin and once for each plugin that loads; StartService
        /// does not reset it.
        /// </summary>
        private Int32 m_iPluginCount = 0;   //  插件计数器，主框架的ID是0

        // 构造函数
        public BrilaRoManager()
        {
        }

        //  析构函数
        ~BrilaRoManager()
        {
        }

        // 对外接口函数实现----------------------------------------------
        //  启动服务
        public bool StartService(IPlugin pluginMain, IntPtr hWnd, string sPluginPath)
        {
            // Adds a trailing backslash so file names can be appended directly, e.g. "Plugins"
            // becomes "Plugins\".
            if (!sPluginPath.EndsWith("\\")) sPluginPath += "\\";
            m_lsPlugin.Clear();
            m_lsPluginFile.Clear();

            //  创建初始化通讯包
            IntPtr hInitPack = PluginPack.CreateCyretixPack("PLUGIN_INIT");

            //  加载主插件
            m_iPluginCount++;
            // The main plugin is registered and initialised before the config is read, so its init
            // pack does not yet hold the AppPath and PluginPath entries that are set later.
            pluginMain.RegisterCallback(hWnd, new PluginCallback(PluginsCallbackFun));
            m_lsPlugin.Add(pluginMain);
            pluginMain.ProcessData(hInitPack, IntPtr.Zero);

            //  获取插件配置文件
            List<string> lsPath = new List<string>();
            List<string> lsType = new List<string>();
            CyretixIniFile iniFile = new CyretixIniFile();
            iniFile.CreateFile(sPluginPath + "PluginsConfig.ini");
            // Entries are read from the keys "1" to Count in section Setup; if Count is missing it
            // is 0 and only the main plugin is loaded.
            int iCount = iniFile.GetInt("Setup", "Count", 0);
            for (int i = 1; i <= iCount; ++i)
            {
                string[] sParam = iniFile.GetString("Setup", i.ToString(), "").Split(',');
                // Each entry must have the form "file,type", with type CS, CPP or Python. For
                // example "a.dll,CS" passes, while "a.dll" and "a.dll,cs" are skipped: the split
                // must give exactly two parts and the type comparison is case-sensitive.
                if (sParam.Length != 2 || sParam[1] != "CS" && sParam[1] != "CPP" && sParam[1] != "Python")
                {
                    continue;
                }

                // A listed file that is not in the plugin folder is dropped without notice.
                if (File.Exists(sPluginPath + sParam[0]))
                {
                    lsPath.Add(sParam[0]);
                    lsType.Add(sParam[1]);
                }
            }

            //  设置初始化通讯包内容
            PluginPack.SetString(hInitPack, "AppPath", System.Windows.Forms.Application.StartupPath + "\\");
            PluginPack.SetString(hInitPack, "PluginPath", sPluginPath);

            //  加载插件
            for (int i = 0; i < lsPath.Count; ++i)
            {
                PluginLoader plugin = new PluginLoader();
                // A plugin that fails to load is not counted or listed, and it is not sent the
                // init pack.
                if (plugin.LoadPlugin(sPluginPath + lsPath[i], lsType[i]))
                {
                    m_iPluginCount++;
                    plugin.RegisterCallback(hWnd, new PluginCallback(PluginsCallbackFun));

                    // m_lsPluginFile holds only config-loaded plugins, so its index i matches
                    // index i+1 of m_lsPlugin, where the main plugin takes slot 0.
                    m_lsPlugin.Add(plugin);
                    m_lsPluginFile.Add(lsPath[i]);
                    // 发送初始化通讯包
                    plugin.ProcessData(hInitPack, IntPtr.Zero);
                }
            }
            // The pack is destroyed only after every loaded plugin has processed it.
            PluginPack.DestroyCyretixPack(hInitPack);

            return true;
        }

        //  停止服务
        public void StopService()
        {
            //  创建释放消息
            IntPtr hFreePack = PluginPack.CreateCyretixPack("PLUGIN_FREE");

            //  发送释放消息通知插件释放
            foreach (IPlugin plugin in m_lsPlugin)
            {
                // The free pack goes out in load order, main plugin first; the list is left as it
                // is afterwards.
                plugin.ProcessData(hFreePack, IntPtr.Zero);
            }

            //  释放消息  
            PluginPack.DestroyCyretixPack(hFreePack);
        }

        //  所有插件的回调通知处理
        public bool PluginsCallbackFun(IPlugin hCaller, IntPtr hInPack, IntPtr hOutPack)
        {
            //  调用其它插件
            foreach (IPlugin objPlug in m_lsPlugin)
            {
                // The caller is skipped so it does not get its own pack back. The other plugins'
                // results are ignored and true is always returned.
                if (objPlug.Equals(hCaller)) continue;
                objPlug.ProcessData(hInPack, hOutPack);
            }
            return true;
        }

        public List<string> GetPluginList()
        {
            // Returns the manager's own list rather than a copy, so changes made by the caller
            // change the manager's list.
            return m_lsPluginFile;
        }
    }
}
