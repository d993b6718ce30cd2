using System;
using System.Collections.Generic;
using System.Text;

namespace TaldeRio.Tests
{
    //  Test plug-in: ManagedPlugin finds it as "<FileName>.Plugin" in TaldeRio.Tests.dll; it keeps
    //  the name of every pack that reaches it.
    public class Plugin : IPlugin
    {
        public static Plugin s_Last = null;     //  the last one created
        public List<string> m_lsPack = new List<string>();
        private PluginCallback m_funCallback = null;

        public Plugin()
        {
            s_Last = this;
        }

        public bool GetPluginInfo(string sType, StringBuilder sbInfo)
        {
            sbInfo.Append("test " + sType);
            return true;
        }

        public bool ProcessData(IntPtr hInPack, IntPtr hOutPack)
        {
            m_lsPack.Add(PluginPack.GetNameEx(hInPack));
            return true;
        }

        public void RegisterCallback(IntPtr hWnd, PluginCallback funCallback)
        {
            m_funCallback = funCallback;
        }

        //  sends a new pack through the callback
        public void Send(string sName)
        {
            IntPtr hPack = PluginPack.CreateCyretixPack(sName);
            m_funCallback(this, hPack, IntPtr.Zero);
            PluginPack.DestroyCyretixPack(hPack);
        }
    }
}
