/*
 * Tests BrilaRoManager and PluginLoader with two test plug-ins: the managed Plugin class in this
 * assembly and a native library copied beside it. Each manager test builds a fresh temporary
 * folder that holds both plug-ins and a PluginsConfig.ini listing "file,type" entries. It then
 * starts the service with its own Plugin as plug-in 0 and checks which entries load and which
 * packs each side receives, in what order.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace TaldeRio.Tests
{
    public class PluginTests
    {
        static string s_sCsFile = typeof(Plugin).Assembly.Location;
        static string s_sNativeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NativeTestPlugin.so");

        //  a new plug-in folder holding both test plug-ins and a PluginsConfig.ini listing aEntry
        public static string MakePluginFolder(params string[] aEntry)
        {
            string sPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(sPath);
            // The copy keeps this name because the type looked up is the file name without
            // extension plus ".Plugin", here TaldeRio.Tests.Plugin.
            File.Copy(s_sCsFile, Path.Combine(sPath, "TaldeRio.Tests.dll"));
            File.Copy(s_sNativeFile, Path.Combine(sPath, "NativeTestPlugin.so"));
            // Section and key are matched without regard to case, values are trimmed.
            StringBuilder sbIni = new StringBuilder("[setup]\n COUNT = " + aEntry.Length + "\n");
            // Entries are numbered from 1 and end with a space and "\r\n" to test trimming;
            // ("a,CS", "b") writes "COUNT = 2", "1=a,CS " and "2=b ".
            for (int i = 0; i < aEntry.Length; ++i) sbIni.Append((i + 1) + "=" + aEntry[i] + " \r\n");
            File.WriteAllText(Path.Combine(sPath, "PluginsConfig.ini"), sbIni.ToString());
            return sPath;
        }

        [Fact]
        public void Manager_LoadsListedCsPlugin_RelaysPacksAndFrees()
        {
            string sPath = MakePluginFolder("TaldeRio.Tests.dll,CS", "Missing.dll,CS", "TaldeRio.Tests.dll",
                "TaldeRio.Tests.dll,VB", "TaldeRio.Tests.dll,Python", "PluginsConfig.ini,CS");
            Plugin main = new Plugin();
            BrilaRoManager manager = new BrilaRoManager();

            // main goes in as plug-in 0, with a zero window handle.
            Assert.True(manager.StartService(main, IntPtr.Zero, sPath));
            // The newest Plugin comes from loading the folder's assembly, not from main.
            Plugin cs = Plugin.s_Last;
            Assert.NotSame(main, cs);
            // The list holds file names, not full paths.
            Assert.Equal(new[] { "TaldeRio.Tests.dll" }, manager.GetPluginList());
            Assert.Equal(new[] { "PLUGIN_INIT" }, main.m_lsPack);
            Assert.Equal(new[] { "PLUGIN_INIT" }, cs.m_lsPack);

            string sLog = ModelTests.CaptureDebug(() => cs.Send("HELLO"));
            Assert.Equal("HELLO", main.m_lsPack[1]);
            // The pack reached main but was not echoed back to its sender.
            Assert.DoesNotContain("HELLO", cs.m_lsPack);
            Assert.Contains("数据包:HELLO", sLog);

            // Stopping sends PLUGIN_FREE to every loaded plug-in and to plug-in 0.
            manager.StopService();
            Assert.Equal(new[] { "PLUGIN_INIT", "HELLO", "PLUGIN_FREE" }, main.m_lsPack);
            Assert.Equal(new[] { "PLUGIN_INIT", "PLUGIN_FREE" }, cs.m_lsPack);
        }

        [Fact]
        public void Manager_RelaysNativePluginPackToOthers()
        {
            string sPath = MakePluginFolder("TaldeRio.Tests.dll,CS", "NativeTestPlugin.so,CPP");
            Plugin main = new Plugin();
            BrilaRoManager manager = new BrilaRoManager();

            manager.StartService(main, IntPtr.Zero, sPath);
            Assert.Equal(new[] { "TaldeRio.Tests.dll", "NativeTestPlugin.so" }, manager.GetPluginList());
            // The native plug-in sends its PLUGIN_INIT back: the others get it twice, it gets it once.
            Assert.Equal(new[] { "PLUGIN_INIT", "PLUGIN_INIT" }, main.m_lsPack);
            Assert.Equal(new[] { "PLUGIN_INIT", "PLUGIN_INIT" }, Plugin.s_Last.m_lsPack);
            // A separate loader on the same copied file, outside the manager; its reply is
            // compared word for word.
            PluginLoader native = new PluginLoader();
            Assert.True(native.LoadPlugin(Path.Combine(sPath, "NativeTestPlugin.so"), "CPP"));
            StringBuilder sbInfo = new StringBuilder(64);
            native.GetPluginInfo("Count", sbInfo);
            Assert.Equal("native Count 1", sbInfo.ToString());
        }

        [Fact]
        public void Loader_NativePluginAnswersOrNotALibraryFails()
        {
            PluginLoader loader = new PluginLoader();
            Assert.True(loader.LoadPlugin(s_sNativeFile, "CPP"));
            StringBuilder sbInfo = new StringBuilder(64);
            Assert.True(loader.GetPluginInfo("Name", sbInfo));
            Assert.Equal("native Name 0", sbInfo.ToString());

            Assert.False(loader.LoadPlugin(s_sCsFile, "CPP"));
            Assert.False(loader.GetPluginInfo("Name", new StringBuilder(64)));
        }

        [Fact]
        public void Loader_CsPluginAnswersUntilFreed()
        {
            PluginLoader loader = new PluginLoader();
            Assert.True(loader.LoadPlugin(s_sCsFile, "CS"));
            StringBuilder sbInfo = new StringBuilder();
            Assert.True(loader.GetPluginInfo("Name", sbInfo));
            Assert.Equal("test Name", sbInfo.ToString());

            loader.FreePlugin();
            // Once freed, the loader answers false instead of reaching the old plug-in.
            Assert.False(loader.GetPluginInfo("Name", new StringBuilder()));
        }

        [Theory]
        [InlineData("Missing.dll")]
        [InlineData("xunit.core.dll")]     // an assembly with no "xunit.core.Plugin"
        public void Loader_FailedLoadLeavesItEmpty(string sFile)
        {
            PluginLoader loader = new PluginLoader();
            // A good load first, so the next assert shows that a failed load clears it.
            Assert.True(loader.LoadPlugin(s_sCsFile, "CS"));

            Assert.False(loader.LoadPlugin(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sFile), "CS"));
            Assert.False(loader.GetPluginInfo("Name", new StringBuilder()));
            // With nothing loaded, ProcessData also answers false.
            Assert.False(loader.ProcessData(IntPtr.Zero, IntPtr.Zero));
        }
    }
}
