using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions;
using VirtualController;

namespace Robotics.Tests
{
    [Collection("VirtualController")]
    public class UIInstructionsTests
    {
        private const uint S_OK = 0x00048000;

        private readonly VirtualControllerFixture _vc;

        public UIInstructionsTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        private bool Running
        {
            get { return _vc.Device.Part<RapidExecution>().Running("T_ROB1"); }
        }

        /// <summary>
        /// Puts main's body (and module data before main) in place, subscribes to the operator instructions, starts one
        /// cycle and runs the test; then stops the program, puts the cycle back, releases mastership and restores the
        /// module and the data.
        /// </summary>
        private void Run(string main, Action<Controller, ConcurrentQueue<TpInstructionsEventArgs>> test, string data = "")
        {
            Controller controller = _vc.Connect();
            Module module = controller.Rapid.GetTask("T_ROB1").GetModule("MainModule");
            string original = module.Text;
            // Singleline lets the lazy .*? span lines and stop at main's first ENDPROC; data goes
            // in just before PROC main, and its trailing indent keeps that line indented. If no
            // main matches, the text is left unchanged.
            module.Text = Regex.Replace(original, @"PROC main\(\).*?ENDPROC", data + "PROC main()\n" + main + "    ENDPROC", RegexOptions.Singleline);
            ConcurrentQueue<TpInstructionsEventArgs> received = new ConcurrentQueue<TpInstructionsEventArgs>();
            // Subscribed before Start so events from the first instructions, which do not wait,
            // still reach the queue.
            controller.UIInstructions.OnTpInstructions += (ui, e) => received.Enqueue(e);
            Assert.True(controller.Rapid.RequestMaster());
            try
            {
                // Once makes main run a single time and stop, which is what the tests' WaitFor(()
                // => !Running) relies on.
                controller.Rapid.CycleMode = ExecutionCycle.Once;
                Assert.Equal(S_OK, controller.Rapid.Start());
                test(controller, received);
            }
            finally
            {
                // Runs even when an assertion fails, so the next test finds the program stopped,
                // in Forever mode, without mastership, and with reg1 and reg2 at 0.
                controller.Rapid.Stop();
                controller.Rapid.CycleMode = ExecutionCycle.Forever;
                controller.Rapid.ReleaseMaster();
                module.Text = original;
                controller.Rapid.SetValue("RAPID/T_ROB1/user/reg1", "0");
                controller.Rapid.SetValue("RAPID/T_ROB1/user/reg2", "0");
            }
            // Confirms the module text really went back.
            Assert.Equal(original, module.Text);
        }

        private static TpInstructionsEventArgs Next(ConcurrentQueue<TpInstructionsEventArgs> received, UIInstructionType type)
        {
            // Next does not dequeue: it returns the first event of that type, and the queue keeps
            // every event in arrival order for later checks.
            Assert.True(VirtualControllerFixture.WaitFor(() => received.Any(e => e.InstructionType == type)));
            return received.First(e => e.InstructionType == type);
        }

        [Fact]
        public void InstructionsOfTheRunningProgramAreReceivedWithTheirArguments()
        {
            // layerCount comes from MainModule; the final check expects it written as 3.
            Run("        TPErase;\n" +
                "        TPWrite \"Layers: \" \\Num:=layerCount;\n" +
                "        TPReadFK reg1, \"Paint now?\", \"Yes\", \"No\", \"\", \"\", \"\";\n" +
                "        TPReadNum reg2, \"How many coats?\";\n" +
                "        reg1 := UINumEntry(\\Header:=\"Coats\" \\Message:=\"Number of coats\" \\InitValue:=2 \\MinValue:=1 \\MaxValue:=5 \\AsInteger);\n" +
                "        reg2 := UIListView(\\Header:=\"Paint colour\", colours);\n",
                (controller, received) =>
                {
                    RobUIInstructions ui = controller.UIInstructions;
                    TpInstructionsEventArgs fk = Next(received, UIInstructionType.TPReadFK);
                    Assert.Equal(UIInstructionEventType.Send, fk.InstructionEventType);
                    Assert.Equal(RobExecutionLevel.Normal, fk.ExecutionLevel);
                    Assert.Equal("RAPID/T_ROB1/TPReadFK", fk.Url);
                    Assert.Equal("Paint now?", fk.Messages);
                    Assert.Equal(new Dictionary<string, string> { { "TPText", "Paint now?" }, { "TPFK1", "Yes" }, { "TPFK2", "No" }, { "TPFK3", "" }, { "TPFK4", "" }, { "TPFK5", "" } }, fk.Args);
                    // Completing without an answer returns an empty string and lets the program go
                    // on.
                    Assert.Equal("", ui.SendTpInstructionsCompleted(new TPCompleteEventArgs(fk.Url, fk.Messages)));

                    TpInstructionsEventArgs num = Next(received, UIInstructionType.TPReadNum);
                    Assert.Equal("How many coats?", num.Messages);
                    Assert.Equal(new Dictionary<string, string> { { "TPText", "How many coats?" } }, num.Args);
                    ui.SendTpInstructionsCompleted(new TPCompleteEventArgs(num.Url, num.Messages));

                    TpInstructionsEventArgs entry = Next(received, UIInstructionType.INumEntry);
                    Assert.Equal("RAPID/T_ROB1/UINumEntry", entry.Url);
                    Assert.Equal("Number of coats", entry.Messages);
                    // Keys arrive upper-case, numbers as text, and the \AsInteger switch as
                    // "TRUE".
                    Assert.Equal(new Dictionary<string, string>
                    {
                        { "HEADER", "Coats" }, { "MESSAGE", "Number of coats" }, { "INITVALUE", "2" }, { "MINVALUE", "1" }, { "MAXVALUE", "5" }, { "ASINTEGER", "TRUE" }
                    }, entry.Args);
                    ui.SendTpInstructionsCompleted(new TPCompleteEventArgs(entry.Url, entry.Messages));

                    TpInstructionsEventArgs list = Next(received, UIInstructionType.IListView);
                    // LISTITEMS holds the whole array, plus one key per element, 1-based and
                    // written with spaces inside the braces.
                    Assert.Equal(new Dictionary<string, string>
                    {
                        { "HEADER", "Paint colour" }, { "LISTITEMS", "[[\"\",\"Red\"],[\"\",\"Green\"]]" },
                        { "LISTITEMS{ 1 }", "[\"\",\"Red\"]" }, { "LISTITEMS{ 2 }", "[\"\",\"Green\"]" }
                    }, list.Args);
                    // The answer must be sent before completing; UIListView returns it, so reg2
                    // reads 2 at the end.
                    ui.SendTpInstructionsAnswer(new TPCompleteEventArgs(list.Url, list.Messages, "RESULT", "2"));
                    ui.SendTpInstructionsCompleted(new TPCompleteEventArgs(list.Url, list.Messages));
                    // The posted events and the register values are only checked after the single
                    // cycle ends.
                    Assert.True(VirtualControllerFixture.WaitFor(() => !Running));

                    // TPErase and TPWrite are posts that do not wait, so they arrive first, in
                    // program order.
                    Assert.Equal(new[] { UIInstructionType.TPErase, UIInstructionType.TPWrite },
                        received.Take(2).Select(e => e.InstructionType));
                    TpInstructionsEventArgs write = received.ElementAt(1);
                    Assert.Equal(UIInstructionEventType.Post, write.InstructionEventType);
                    Assert.Equal("Layers: 3", write.Messages);
                    // UINumEntry was completed without an answer, so reg1 reads 0.
                    Assert.Equal("0", controller.Rapid.GetValue("RAPID/T_ROB1/user/reg1"));
                    Assert.Equal("2", controller.Rapid.GetValue("RAPID/T_ROB1/user/reg2"));
                }, "VAR listitem colours{2} := [[\"\",\"Red\"],[\"\",\"Green\"]];\n    ");
        }

        [Fact]
        public void TheAnswerGoesToTheProgramsDataAndTheProgramGoesOn()
        {
            Run("        TPReadFK reg1, \"Paint now?\", \"Yes\", \"No\", \"\", \"\", \"\";\n" +
                "        reg2 := reg1;\n",
                (controller, received) =>
                {
                    RobUIInstructions ui = controller.UIInstructions;
                    TpInstructionsEventArgs fk = Next(received, UIInstructionType.TPReadFK);
                    // Text values come back in RAPID form, quotes included.
                    Assert.Equal("\"Paint now?\"", ui.GetValue(fk.Url + "/TPText"));
                    // Two pairs with the same key give null; a single pair gives an empty string.
                    Assert.Null(ui.SendTpInstructionsAnswer(new TPCompleteEventArgs(fk.Url, fk.Messages, "TPAnswer", "Yes", "TPAnswer", "2")));
                    Assert.Equal("", ui.SendTpInstructionsAnswer(new TPCompleteEventArgs(fk.Url, fk.Messages, "TPAnswer", "2")));
                    // A direct write replaces the answer sent before it.
                    Assert.Equal(S_OK, ui.SetValue(fk.Url + "/TPAnswer", "1"));
                    Assert.Equal("1", ui.GetValue(fk.Url + "/TPAnswer"));
                    // An answer alone does not let the program go on; only completion does.
                    Assert.True(Running);
                    Assert.Equal("", ui.SendTpInstructionsCompleted(new TPCompleteEventArgs(fk.Url, fk.Messages)));
                    Assert.True(VirtualControllerFixture.WaitFor(() => !Running));
                    Assert.Equal("1", controller.Rapid.GetValue("RAPID/T_ROB1/user/reg1"));
                    // reg2 := reg1 ran, so the program went on with the answer.
                    Assert.Equal("1", controller.Rapid.GetValue("RAPID/T_ROB1/user/reg2"));

                    // the instruction no longer waits
                    Assert.Null(ui.SendTpInstructionsAnswer(new TPCompleteEventArgs(fk.Url, fk.Messages, "TPAnswer", "2")));
                    Assert.Null(ui.SendTpInstructionsCompleted(new TPCompleteEventArgs(fk.Url, fk.Messages)));
                    Assert.Throws<Exception>(() => ui.SetValue(fk.Url + "/TPAnswer", "2"));
                    Assert.Null(ui.GetValue(fk.Url + "/TPText"));
                    Assert.Equal("1", controller.Rapid.GetValue("RAPID/T_ROB1/user/reg1"));
                });
        }
    }
}
