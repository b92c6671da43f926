using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using VirtualController;
using RapidTask = DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task;

namespace Robotics.Tests
{
    [Collection("VirtualController")]
    public class RapidExecutionTests
    {
        private const uint S_OK = 0x00048000;

        // main (lines 11-17) and fill (lines 19-22) replace main of MainModule; reg1 and reg2 are data of user.sys
        private const string Program =
            "PROC main()\n" +
            "        reg1 := 1;\n" +
            "        fill;\n" +
            "        reg1 := reg2 + 1;\n" +
            "        MoveJ p10, v100, z10, tool0;\n" +
            "        reg2 := 0;\n" +
            "    ENDPROC\n" +
            "\n" +
            "    PROC fill()\n" +
            "        reg2 := 5;\n" +
            "        reg2 := reg2 + reg1;\n" +
            "    ENDPROC";

        private readonly VirtualControllerFixture _vc;

        public RapidExecutionTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        private bool Running
        {
            get { return _vc.Device.Part<RapidExecution>().Running("T_ROB1"); }
        }

        private bool Logged(int number)
        {
            return _vc.Device.Part<ElogPart>().Entries.Any(e => e.Domain == ElogPart.Program && e.Number == number && e.Params.SequenceEqual(new[] { "T_ROB1" }));
        }

        /// <summary>
        /// Puts the test program in place of main, takes RAPID mastership and runs the test; then stops the program,
        /// puts the cycle back, releases mastership, turns the motors off and restores the module's text and data.
        /// </summary>
        private void WithProgram(Action<Controller, RapidTask> test)
        {
            Controller controller = _vc.Connect();
            RapidTask task = controller.Rapid.GetTask("T_ROB1");
            Module module = task.GetModule("MainModule");
            string original = module.Text;
            module.Text = Regex.Replace(original, @"PROC main\(\).*?ENDPROC", Program, RegexOptions.Singleline);
            Assert.True(controller.Rapid.RequestMaster());
            try
            {
                test(controller, task);
            }
            finally
            {
                controller.Rapid.Stop();
                controller.Rapid.CycleMode = ExecutionCycle.Forever;
                controller.Rapid.ReleaseMaster();
                string result;
                controller.RCP.Set(controller.Url, "StateUsingKeyLess", "STAND_BY", out result);
                module.Text = original;
                controller.Rapid.SetValue("RAPID/T_ROB1/user/reg1", "0");
                controller.Rapid.SetValue("RAPID/T_ROB1/user/reg2", "0");
            }
            Assert.False(Running);
            Assert.Equal(original, module.Text);
        }

        [Fact]
        public void StartRunsMainOnceOrForeverAndStopHalts()
        {
            WithProgram((controller, task) =>
            {
                Rapid rapid = controller.Rapid;
                ConcurrentQueue<ExecutionCycle> cycles = new ConcurrentQueue<ExecutionCycle>();
                rapid.ExecutionCycleChanged += (r, c) => cycles.Enqueue(c);
                Assert.True(VirtualControllerFixture.WaitFor(() => cycles.Contains(ExecutionCycle.Forever)));
                rapid.CycleMode = ExecutionCycle.Once;
                Assert.Equal(ExecutionCycle.Once, rapid.CycleMode);
                Assert.True(VirtualControllerFixture.WaitFor(() => cycles.Contains(ExecutionCycle.Once)));

                Assert.Equal(S_OK, rapid.Start());
                Assert.True(VirtualControllerFixture.WaitFor(() => !Running));
                Assert.Equal("7", rapid.GetValue("RAPID/T_ROB1/user/reg1"));
                Assert.Equal("0", rapid.GetValue("RAPID/T_ROB1/user/reg2"));
                Assert.Equal("main", task.ProgramPointer.Routine);
                Assert.Equal(12, task.ProgramPointer.Range.Start.Line);
                Assert.True(Logged(100) && Logged(101));

                ConcurrentQueue<int> lines = new ConcurrentQueue<int>();
                task.ProgramPointer.Changed += p => lines.Enqueue(p.Range.Start.Line);
                rapid.CycleMode = ExecutionCycle.Forever;
                Assert.Equal(S_OK, rapid.Start());
                Assert.NotEqual(S_OK, rapid.Start());
                Assert.True(VirtualControllerFixture.WaitFor(() => lines.Count(l => l == 17) >= 2));
                Assert.True(Running);
                Assert.Equal(S_OK, rapid.Stop());
                Assert.False(Running);
            });
        }

        [Fact]
        public void StepForwardFollowsTheExecutionModeAndStepBackwardGoesBack()
        {
            WithProgram((controller, task) =>
            {
                Rapid rapid = controller.Rapid;
                ProgramPointer pp = task.ProgramPointer;
                ConcurrentQueue<ExecutionMode> modes = new ConcurrentQueue<ExecutionMode>();
                rapid.ExecutionModeChanged += (r, m) => modes.Enqueue(m);
                Assert.Equal(S_OK, pp.Set("main"));

                Func<ExecutionMode, int> step = mode =>
                {
                    rapid.ExecutionMode = mode;
                    Assert.Equal(S_OK, rapid.StepForward());
                    Assert.True(VirtualControllerFixture.WaitFor(() => !Running));
                    return pp.Range.Start.Line;
                };
                Assert.Equal(13, step(ExecutionMode.StepIn));
                Assert.Equal(20, step(ExecutionMode.StepIn));
                Assert.Equal("fill", pp.Routine);
                Assert.Equal(14, step(ExecutionMode.StepOut));
                Assert.Equal("6", rapid.GetValue("RAPID/T_ROB1/user/reg2"));
                Assert.Equal(S_OK, rapid.StepBackward());
                Assert.Equal(13, pp.Range.Start.Line);
                Assert.Equal(14, step(ExecutionMode.StepOver));
                Assert.Equal(16, step(ExecutionMode.StepMotion));
                Assert.Equal(15, task.MotionPointer.Range.Start.Line);
                Assert.Equal("7", rapid.GetValue("RAPID/T_ROB1/user/reg1"));
                Assert.Equal(new[] { ExecutionMode.StepOut, ExecutionMode.StepOver, ExecutionMode.StepMotion }, modes.ToArray());

                Assert.Equal(S_OK, pp.Set("main"));
                Assert.NotEqual(S_OK, rapid.StepBackward());
            });
        }

        [Fact]
        public void InManualFullSpeedTheProgramRunsWhileHoldToRunIsHeld()
        {
            WithProgram((controller, task) =>
            {
                Rapid rapid = controller.Rapid;
                try
                {
                    Assert.Equal(S_OK, controller.Safety.SetOPMode("ManualFullSpeed"));
                    Assert.Equal(S_OK, controller.AcknowledgeModeChange());
                    Assert.Equal(S_OK, task.ProgramPointer.Set("main"));
                    Assert.Equal(S_OK, rapid.Start());
                    Thread.Sleep(300);
                    Assert.True(Running);
                    Assert.Equal(12, task.ProgramPointer.Range.Start.Line);
                    rapid.HoldToRun = HoldToRunCommand.Pressed;
                    rapid.HoldToRun = HoldToRunCommand.Held;
                    Assert.True(VirtualControllerFixture.WaitFor(() => task.ProgramPointer.Range.Start.Line != 12));
                    rapid.HoldToRun = HoldToRunCommand.Released;
                    Assert.True(VirtualControllerFixture.WaitFor(() => !Running));
                }
                finally
                {
                    controller.Safety.SetOPMode("Manual");
                }
            });
        }

        [Fact]
        public void StartWithoutMastershipOrWithMotorsOffInAutoIsRefused()
        {
            WithProgram((controller, task) =>
            {
                Rapid rapid = controller.Rapid;
                Assert.Equal(S_OK, rapid.ReleaseMaster());
                Assert.NotEqual(S_OK, rapid.Start());
                Assert.False(Running);

                Assert.True(rapid.RequestMaster());
                try
                {
                    Assert.Equal(S_OK, controller.Safety.SetOPMode("Automatic"));
                    Assert.Equal(S_OK, controller.AcknowledgeModeChange());
                    Assert.NotEqual(S_OK, rapid.Start());
                    Assert.False(Running);
                    Assert.Equal(S_OK, controller.Safety.SetMotorsOnStateUsingKeyLess());
                    rapid.CycleMode = ExecutionCycle.Once;
                    Assert.Equal(S_OK, rapid.Start());
                    Assert.True(VirtualControllerFixture.WaitFor(() => !Running));
                }
                finally
                {
                    controller.Safety.SetOPMode("Manual");
                }
            });
        }

        [Fact]
        public void RapidMastershipIsHeldByOneClientAtATime()
        {
            Controller first = _vc.Connect();
            Controller second = _vc.Connect();
            Mastership seen = Mastership.Local;
            second.Rapid.MasterChanged += (r, m) => seen = m;
            Assert.True(VirtualControllerFixture.WaitFor(() => seen == Mastership.None));

            Assert.True(first.Rapid.RequestMaster());
            Assert.True(first.Rapid.IsMaster);
            bool remote;
            string application, location, alias;
            second.Rapid.GetCurrentMaster(out remote, out application, out location, out alias);
            Assert.True(VirtualControllerFixture.WaitFor(() => seen == Mastership.Remote));
            uint result;
            Assert.False(second.Rapid.RequestMaster(out result));
            Assert.NotEqual(S_OK, result);
            Assert.False(second.Rapid.IsMaster);

            Assert.Equal(S_OK, first.Rapid.ReleaseMaster());
            Assert.False(first.Rapid.IsMaster);
            Assert.True(VirtualControllerFixture.WaitFor(() => seen == Mastership.None));
        }

        [Fact]
        public void ProgramPointerIsSetByRoutinePositionOrUrlAndRead()
        {
            WithProgram((controller, task) =>
            {
                ProgramPointer pp = task.ProgramPointer;
                Assert.Equal(S_OK, pp.Set("main"));
                Assert.Equal("MainModule", pp.Module);
                Assert.Equal("main", pp.Routine);
                Assert.Equal(new TextRange(12, 9, 12, 18), pp.Range);
                Assert.Equal(RobExecutionType.Normal, pp.Type);

                Assert.Equal(S_OK, pp.Set("MainModule", new TextPosition(21, 1)));
                Assert.Equal("fill", pp.Routine);
                Assert.Equal(21, pp.Range.Start.Line);
                Assert.Equal(S_OK, pp.Set("main", RobExecutionLevel.Trap));
                Assert.Equal(RobExecutionType.Interrupt, pp.Type);
                Assert.Equal(S_OK, pp.SetUrl("RAPID/T_ROB1/MainModule/fill"));
                Assert.Equal(20, pp.Range.Start.Line);
                Assert.Equal(RobExecutionType.Normal, pp.Type);
                Assert.Equal(S_OK, pp.SetUrl("RAPID/T_ROB1/MainModule/fill", RobExecutionLevel.User));
                Assert.Equal(RobExecutionType.UserRoutine, pp.Type);

                Assert.NotEqual(S_OK, pp.Set("noSuchRoutine"));
                Assert.Equal("fill", pp.Routine);
            });
        }

        [Fact]
        public void PointersArePushedAsTheProgramRuns()
        {
            WithProgram((controller, task) =>
            {
                ConcurrentQueue<int> pp = new ConcurrentQueue<int>();
                ConcurrentQueue<string> mp = new ConcurrentQueue<string>();
                task.ProgramPointer.Changed += p => pp.Enqueue(p.Range.Start.Line);
                task.MotionPointer.Changed += p => mp.Enqueue(p.Routine + p.Range.Start.Line);
                Assert.Equal(S_OK, task.ProgramPointer.Set("main"));
                controller.Rapid.CycleMode = ExecutionCycle.Once;
                Assert.Equal(S_OK, controller.Rapid.Start());
                Assert.True(VirtualControllerFixture.WaitFor(() => !Running && pp.SkipWhile(l => l != 17).Count() == 2));
                Assert.Equal(new[] { 12, 13, 20, 21, 22, 14, 15, 16, 17, 12 }, pp.SkipWhile(l => l != 12).ToArray());
                Assert.True(VirtualControllerFixture.WaitFor(() => mp.Contains("main17")));
                Assert.Contains("fill21", mp);
            });
        }
    }
}
