using System;
using System.Text;
using System.Windows.Forms;

namespace TaldeRio
{
    //  主框架: the main window, plug-in 0 of the plug-in service
    public class MainFrame : Form, IPlugin
    {
        private BrilaRoManager m_PluginManager = new BrilaRoManager();
        private CyretixModelManager m_ModelManager = new CyretixModelManager();
        private ListBox m_lbxInfo = new ListBox();     //  插件文件和收到的数据包

        //  构造函数
        public MainFrame()
        {
            Text = "TaldeRio";
            m_lbxInfo.Dock = DockStyle.Fill;
            Controls.Add(m_lbxInfo);
        }

        //  启动模型服务和插件服务
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_ModelManager.AddService(CyretixModelExam.Instance);
            m_PluginManager.StartService(this, Handle, Application.StartupPath + "\\Plugins\\");
            foreach (string sFile in m_PluginManager.GetPluginList())
            {
                m_lbxInfo.Items.Add(sFile);
            }
        }

        //  停止插件服务和模型服务
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_PluginManager.StopService();
            m_ModelManager.FreeService();
            base.OnFormClosed(e);
        }

        //  IPlugin接口实现------------------------------------------------
        //  获取插件信息
        public bool GetPluginInfo(string sType, StringBuilder sbInfo)
        {
            sbInfo.Append(Text);
            return true;
        }

        //  数据处理: shows the name of every pack that reaches the main window
        public bool ProcessData(IntPtr hInPack, IntPtr hOutPack)
        {
            m_lbxInfo.Items.Add(PluginPack.GetNameEx(hInPack));
            return true;
        }

        //  注册回调函数: the main window sends nothing, so it keeps nothing
        public void RegisterCallback(IntPtr hWnd, PluginCallback funCallback)
        {
        }
    }
}
