/*
 * Python plugin wrapper that PluginLoader can create. Here loading, info and data processing all
 * return false, and callback registration does nothing.
 */
using System;
using System.Text;
using System.Security.Permissions;

namespace TaldeRio
{
    //*********************************************************************
    public class BrilaRoPython : IPlugin
    {
        public BrilaRoPython()
        {
        }

        ~BrilaRoPython()
        {
            FreePlugin();
        }

        //  加载py动态链接库
        public bool LoadPlugin(String sPluginFile)
        {
            // Because this always returns false, PluginLoader treats every Python entry as a
            // failed load.
            return false;
        }

        //  释放插件
        public void FreePlugin()
        {
        }

        //  获取插件信息
        public bool GetPluginInfo(string sType, StringBuilder sbInfo)
        {
            return false;
        }

        //  数据处理
        public bool ProcessData(IntPtr hInPack, IntPtr hOutPack)
        {
            return false;
        }

        //  注册回调函数
        public void RegisterCallback(IntPtr hWnd, PluginCallback funCallback)
        {
        }
    }
}
