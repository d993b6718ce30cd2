/*
 * Checks that CyretixModelManager sends INIT to a model when it is added, relays a message to
 * every registered model except the sender, and sends FREE on release. It also checks that
 * MainFrame runs the model service only while the window is open. CaptureDebug records debug
 * output during an action, and ExamLogCount uses it to count how many exam models logged a given
 * message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TaldeRio.Tests
{
    public class ModelTests
    {
        //  a model that keeps every message and answers false
        class RefusingModel : IModel
        {
            public event OnModelMsgDelegate OnModelMsg;
            public List<string> m_lsMsg = new List<string>();

            public bool ProcessMsg(string sMsgType, params object[] aMsgParam)
            {
                m_lsMsg.Add(sMsgType);
                return false;
            }

            public bool Send(string sMsgType)
            {
                // With no handler attached, this returns false instead of throwing.
                return OnModelMsg != null && OnModelMsg(this, sMsgType);
            }
        }

        //  what Debug.WriteLine wrote while doAction ran
        public static string CaptureDebug(Action doAction)
        {
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            // Debug output goes to the shared Trace.Listeners collection, so this listener sees
            // what the models log.
            Trace.Listeners.Add(listener);
            doAction();
            // Removing the listener keeps later tests from writing into this log.
            Trace.Listeners.Remove(listener);
            return log.ToString();
        }

        //  lines that CyretixModelExam logged for sMsgType while doAction ran
        static int ExamLogCount(string sMsgType, Action doAction)
        {
            // Trim drops the trailing '\r', so each line is compared to "TaldeRio.CyretixModelExam
            // : TWO"; two exams logging TWO count 2.
            return CaptureDebug(doAction).Split('\n').Count(s => s.Trim() == typeof(CyretixModelExam).FullName + " : " + sMsgType);
        }

        [Fact]
        public void Manager_RelaysToEveryOtherAndReportsAFalse()
        {
            CyretixModelExam examA = new CyretixModelExam();
            CyretixModelExam examB = new CyretixModelExam();
            RefusingModel refusing = new RefusingModel();
            CyretixModelManager manager = new CyretixModelManager();
            manager.AddService(examA);
            manager.AddService(refusing);
            manager.AddService(examB);
            // Adding examB afterwards sent refusing nothing more.
            Assert.Equal(new[] { "INIT" }, refusing.m_lsMsg);

            // From the refusing model: both others log it, the sender gets nothing.
            Assert.Equal(2, ExamLogCount("TWO", () => Assert.True(refusing.Send("TWO"))));
            // The sender is left out of its own relay.
            Assert.DoesNotContain("TWO", refusing.m_lsMsg);

            // From examA: the sender is skipped, the refusing model answers false, examB still gets it.
            Assert.Equal(1, ExamLogCount("ONE", () => Assert.False(manager.ModelMsgProcess(examA, "ONE"))));
            // Refusing got ONE even though its answer made the whole call false.
            Assert.Equal("ONE", refusing.m_lsMsg.Last());

            manager.FreeService();
            // FreeService sends FREE to each model before detaching it.
            Assert.Equal("FREE", refusing.m_lsMsg.Last());
            Assert.False(examA.SendMsg("ONE"));
            Assert.False(refusing.Send("TWO"));
        }

        [Fact]
        public void MainFrame_ShowsOwnInitAndServesModelsWhileOpen()
        {
            MainFrame frame = new MainFrame();
            frame.Show();
            // Show runs OnLoad, which starts the plug-in service; its PLUGIN_INIT reaches the
            // frame as plug-in 0, and the frame lists the pack's name.
            Assert.Contains("PLUGIN_INIT", frame.Controls.OfType<ListBox>().Single().Items.Cast<string>());
            Assert.True(CyretixModelExam.Instance.SendMsg("TEST"));

            frame.Close();
            // OnFormClosed freed the model service, so Instance's message goes nowhere.
            Assert.False(CyretixModelExam.Instance.SendMsg("TEST"));
        }
    }
}
