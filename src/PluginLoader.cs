/*
 * Defines the plugin contract and a loader that chooses the NativePlugin, ManagedPlugin or
 * BrilaRoPython wrapper by a type string and forwards the IPlugin calls to it. The loader also
 * wraps the callback. The plugin is given PluginCallbackAgent, which writes the pack name, file
 * and process memory to the debug output. It then calls the registered callback with the loader
 * itself as caller, which lets BrilaRoManager skip the sender by comparing against the loader it
 * keeps in its list.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace TaldeRio
{
	// 插件调用函数
	// 返回值：回调是否完成，完成返回true,否则返回false
	public delegate bool PluginCallback(IPlugin hPlugin, IntPtr hInPack, IntPtr hOutPack);
	
	//	插件接口----------------------------------------------------------
	public interface IPlugin
	{
		bool GetPluginInfo(string sType, StringBuilder sbInfo);	   // 获取插件
		bool ProcessData(IntPtr hInPack, IntPtr hOutPack);			   // 处理数据
		void RegisterCallback(IntPtr hWnd, PluginCallback funCallback);	// 注册回调
	};

	// 插件类型
	enum PluginType
	{
		None = 0,		//	无插件
		CPP,			//	C/C++插件
		CS,				//	C#插件
		Python,			//	Python插件
	};

	//	插件管理器-------------------------------------------------------
	public class PluginLoader : IPlugin
	{
		private PluginType m_PluginType = PluginType.None;
		private string m_sPluginFile = "";
		private IPlugin m_Plugin = null;
		private PluginCallback m_funCallback = null;
		private PluginCallback m_funCallbackAgent = null;

		// 构造函数
		public PluginLoader()
		{
		}

		// 析构函数
		~PluginLoader()
		{
            FreePlugin();
		}

		// 加载插件
        public bool LoadPlugin(string sPluginFile, string sType = "CS")
		{
            // A plugin loaded before is released first, whether or not the new load succeeds.
            FreePlugin();

            /*  判断文件是否存在 */
            if (!File.Exists(sPluginFile))
            {
                m_Plugin = null;
                m_sPluginFile = "";
                m_PluginType = PluginType.None;
                return false;
            }

			/* 加载C++调用接口插件 */
			if (sType == "CPP")
			{
				NativePlugin cppPlugin = new NativePlugin();
				if (cppPlugin.LoadPlugin(sPluginFile))
				{
					m_Plugin = cppPlugin;
					m_sPluginFile = sPluginFile;
					m_PluginType = PluginType.CPP;
					return true;
				}				
			}

			/* 加载C#调用接口插件 */
			if (sType == "CS")
			{
				ManagedPlugin csPlugin = new ManagedPlugin();
				if (csPlugin.LoadPlugin(sPluginFile))
				{
					m_Plugin = csPlugin;
					m_sPluginFile = sPluginFile;
					m_PluginType = PluginType.CS;
					return true;
				}				
			}

			/* 加载Python调用接口插件 */
			if (sType == "Python")
			{
				BrilaRoPython pyPlugin = new BrilaRoPython();
				if (pyPlugin.LoadPlugin(sPluginFile))
				{
					m_Plugin = pyPlugin;
					m_sPluginFile = sPluginFile;
					m_PluginType = PluginType.Python;
					return true;
				}				
			}

            /* 加载失败 */
            m_Plugin = null;
            m_sPluginFile = "";
            m_PluginType = PluginType.None;
            return false;
		}

		/* 释放插件 */
		public void FreePlugin()
		{
            // With nothing loaded there is nothing to release; m_funCallback is kept in either
            // case.
            if (m_Plugin == null) return;

            /* 释放插件 */
			if (m_PluginType == PluginType.CPP) ((NativePlugin)m_Plugin).FreePlugin();
			else if (m_PluginType == PluginType.CS) ((ManagedPlugin)m_Plugin).FreePlugin();
			else if (m_PluginType == PluginType.Python) ((BrilaRoPython)m_Plugin).FreePlugin();

            m_Plugin = null;
            m_sPluginFile = "";
			m_PluginType = PluginType.None;
		}

		/* 获取信息 */
		public bool GetPluginInfo(string sType, StringBuilder sbInfo)
		{
			if (m_Plugin == null) return false;
			return m_Plugin.GetPluginInfo(sType, sbInfo);
		}

		/* 处理数据 */
		public bool ProcessData(IntPtr hInPack, IntPtr hOutPack)
		{
			if (m_Plugin == null) return false;
			return m_Plugin.ProcessData(hInPack, hOutPack);
		}

		/* 设置回调函数 */
		public void RegisterCallback(IntPtr hWnd, PluginCallback funCallback)
		{
			if (m_Plugin == null) return;

			/* 记录回调函数并设置代理调用函数 */
			m_funCallback = funCallback;
			// The agent is kept in a field, so the loader holds a reference to it for as long as
			// the wrapped plugin may call it.
			m_funCallbackAgent = new PluginCallback(PluginCallbackAgent);
			m_Plugin.RegisterCallback(hWnd, m_funCallbackAgent);
		}

		// 回调函数的代理函数
		public bool PluginCallbackAgent(IPlugin hPlugin, IntPtr hInPack, IntPtr hOutPack)
		{
            PluginLog(hInPack, hOutPack);
            // Passing this rather than hPlugin makes the caller the PluginLoader that
            // BrilaRoManager holds, so the manager's skip-the-sender test matches.
            return m_funCallback(this, hInPack, hOutPack);
		}

        // 输出Plugin统计信息
        private void PluginLog(IntPtr hInPack, IntPtr hOutPack)
        {
            // PrivateMemorySize64 is in bytes; dividing by 1073741824 (1024^3) gives GiB, so
            // 536870912 bytes is logged as 0.50G.
            Int64 iSize = Process.GetCurrentProcess().PrivateMemorySize64;     //since .NET 4.0

            string sPackName = PluginPack.GetNameEx(hInPack);
            string sInfo = String.Format(">>>>>>数据包:{0},插件:{1},内存:{2:F2}G",
                sPackName, m_sPluginFile, iSize / 1073741824.0);
            Debug.WriteLine(sInfo);
        }
	}
}
