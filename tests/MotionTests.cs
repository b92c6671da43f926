using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Motion;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using VirtualController;
using Transformation = DRAVEVIO.Robotics.Paint.Math.Transformation;

namespace Robotics.Tests
{
    [Collection("VirtualController")]
    public class MotionTests
    {
        /// <summary>
        /// Controller calls return this status on success. Tests compare against it instead of
        /// expecting exceptions.
        /// </summary>
        private const uint S_OK = 0x00048000;
        private readonly VirtualControllerFixture _vc;

        public MotionTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        /// <summary>
        /// This is the device's own motion model, which gives reference joints and positions
        /// without going through the client.
        /// </summary>
        private MotionUnit StandIn(string name)
        {
            return _vc.Device.Part<MotionPart>().Unit(name);
        }

        /// <summary>
        /// This puts the motors into STAND_BY through RCP and ignores the result, because it only
        /// runs in cleanup.
        /// </summary>
        private static void MotorsOff(Controller controller)
        {
            string result;
            controller.RCP.Set(controller.Url, "StateUsingKeyLess", "STAND_BY", out result);
        }

        [Fact]
        public void MechanicalUnitsComeFromTheMocConfiguration()
        {
            Motion motion = _vc.Connect().Motion;
            Assert.Equal(new[] { "ROB_1", "INTERCH" }, motion.MechanicalUnits.Select(u => u.Name));
            // Lookup ignores case, and an unknown name gives null rather than throwing.
            MechanicalUnit rob = motion.GetMechanicalUnit("rob_1");
            MechanicalUnit interch = motion.GetMechanicalUnit("INTERCH");
            Assert.Equal(UnitType.Robot, rob.Type);
            Assert.Equal(UnitType.Single, interch.Type);
            Assert.Equal(RobMechUnitStatus.Synchronized, rob.Status);
            Assert.True(rob.Activated);
            Assert.False(interch.Activated);
            Assert.Equal("T_ROB1", rob.Task);
            Assert.Null(motion.GetMechanicalUnit("ROB_9"));
        }

        [Fact]
        public void MechanicalUnitModelIsTheManipulatorOfItsDriveModule()
        {
            Assert.Contains("5500", _vc.Connect().Motion.GetMechanicalUnit("ROB_1").Model);
        }

        [Fact]
        public void ToolWorkobjectJogModeAndCoordinateSystemAreSetWithTheirEvents()
        {
            Controller controller = _vc.Connect();
            MechanicalUnit rob = controller.Motion.GetMechanicalUnit("ROB_1");
            List<string> tools = new List<string>(), wobjs = new List<string>();
            List<CoordinateSystem> coords = new List<CoordinateSystem>();
            List<JoggingMode> modes = new List<JoggingMode>();
            rob.ToolChanged += (u, t) => tools.Add(t);
            rob.WorkobjectChanged += (u, w) => wobjs.Add(w);
            rob.CoordinateSystemChanged += (u, c) => coords.Add(c);
            rob.JoggingModeChanged += (u, m) => modes.Add(m);
            Module module = controller.Rapid.GetTask("T_ROB1").GetModule("MainModule");
            string original = module.Text;
            // wobjCar is declared before the first LOCAL VAR so that naming it selects existing
            // data. Its user frame is raised 500 in z, which the check of the Workobject position
            // subtracts. The module text is restored in finally.
            module.Text = original.Replace("LOCAL VAR", "PERS wobjdata wobjCar := [FALSE,TRUE,\"\",[[0,0,500],[1,0,0,0]],[[0,0,0],[1,0,0,0]]];\n    LOCAL VAR");
            try
            {
                rob.Tool = "tBell";
                rob.Tool = "gun";
                rob.Workobject = "wobjCar";
                rob.CoordinateSystem = CoordinateSystem.Tool;
                rob.JoggingMode = JoggingMode.Cartesian;
                // ROB_9 is not configured, so setting its jogging mode raises no event and modes
                // holds only Cartesian.
                MechanicalUnit unknown = new MechanicalUnit(controller.Motion, "ROB_9", controller.RCP);
                unknown.JoggingModeChanged += (u, m) => modes.Add(m);
                unknown.JoggingMode = JoggingMode.Alignment;

                // tBell never appears. tool0, wobj0 and World are the values this test starts from
                // and puts back in finally.
                Assert.Equal(new[] { "tool0", "gun" }, tools);
                Assert.Equal(new[] { "wobj0", "wobjCar" }, wobjs);
                Assert.Equal(new[] { CoordinateSystem.World, CoordinateSystem.Tool }, coords);
                Assert.Equal(new[] { JoggingMode.Cartesian }, modes);
                // A new connection reads the values, so they were stored on the controller.
                MechanicalUnit fresh = _vc.Connect().Motion.GetMechanicalUnit("ROB_1");
                Assert.Equal("gun", fresh.Tool);
                Assert.Equal("wobjCar", fresh.Workobject);
                Assert.Equal(CoordinateSystem.Tool, fresh.CoordinateSystem);
                Assert.Equal(JoggingMode.Cartesian, fresh.JoggingMode);

                MotionUnit unit = StandIn("ROB_1");
                // The reference for gun offsets the flange 250 along z with an identity
                // quaternion.
                double[] gun = unit.Position(unit.Joints, new double[] { 0, 0, 250, 1, 0, 0, 0 });
                Assert.Equal(gun[2], fresh.CartesianPosition.Translation.Z, 6);
                Assert.Equal(gun[0], rob.GetPosition(CoordinateSystem.Base, "wobj0", "gun").Translation.X, 6);
                // In wobjCar, whose frame is 500 up in z, the TCP height is 500 less than in the
                // base frame: a z of 1200 in base reads as 700.
                Assert.Equal(gun[2] - 500, rob.GetPosition(CoordinateSystem.Workobject, "wobjCar", "gun").Translation.Z, 6);
                Assert.Null(rob.GetPosition(CoordinateSystem.Base, "wobj0", "tBell"));
            }
            finally
            {
                rob.Tool = "tool0";
                rob.Workobject = "wobj0";
                rob.CoordinateSystem = CoordinateSystem.World;
                rob.JoggingMode = JoggingMode.AxisGroup1;
                module.Text = original;
            }
        }

        [Fact]
        public void PositionsAndJointValuesAreTheUnits()
        {
            MechanicalUnit rob = _vc.Connect().Motion.GetMechanicalUnit("ROB_1");
            MotionUnit unit = StandIn("ROB_1");
            // Position returns x, y, z and then the quaternion q1 to q4, so p[5] is qy. With the
            // identity frame [0,0,0,1,0,0,0] it is the tool0 pose.
            double[] p = unit.Position(unit.Joints, new double[] { 0, 0, 0, 1, 0, 0, 0 });

            Transformation tcp = rob.CartesianPosition;
            Assert.Equal(p[0], tcp.Translation.X, 6);
            Assert.Equal(p[2], tcp.Translation.Z, 6);
            Assert.Equal(p[5], tcp.Rotation.qy, 6);
            Assert.Equal(p[1], rob.GetPosition(CoordinateSystem.World, "wobj0", "tool0").Translation.Y, 6);
            Assert.Equal(p[0], rob.GetPosition(CoordinateSystem.Tool, "wobj0", "tool0").Translation.X, 6);

            // The joints are cloned so that adding 90 degrees to joint 1 does not move the
            // device's own joints.
            double[] joints = (double[])unit.Joints.Clone();
            joints[0] += 90;
            Transformation turned = rob.GetPosition(joints, new Transformation(
                new DRAVEVIO.Robotics.Paint.Math.Vector(0, 0, 100), new DRAVEVIO.Robotics.Paint.Math.Rotation(1, 0, 0, 0)));
            double[] q = unit.Position(joints, new double[] { 0, 0, 100, 1, 0, 0, 0 });
            Assert.Equal(q[1], turned.Translation.Y, 6);
            Assert.Equal(q[2], turned.Translation.Z, 6);

            RobTypeJoint[] values;
            Assert.Equal(S_OK, rob.GetJointValues(out values));
            Assert.Equal(unit.Joints, values.Select(v => v.Value));
            Assert.All(values, v => Assert.Equal(JointState.Revolution, v.JointState));
        }

        [Fact]
        public void ClearedSmbBoardDataLosesTheRevolutionCounters()
        {
            MechanicalUnit interch = _vc.Connect().Motion.GetMechanicalUnit("INTERCH");
            Axis axis = interch.Axes.Single();

            // Clearing the SMB board data drops synchronization, and the revolution counter cannot
            // be synced until the data is written back. This order also leaves INTERCH
            // synchronized for later tests.
            Assert.Equal(S_OK, interch.ClearSMBData(RobSMBControllerData.SMBboard));
            Assert.Equal(RobMechUnitStatus.NotAMSSynchronized, interch.Status);
            Assert.ThrowsAny<Exception>(() => axis.SyncRevCounter(0));
            Assert.Equal(S_OK, interch.SetSMBData(RobSMBControllerData.SMBboard));
            Assert.Equal(S_OK, axis.SyncRevCounter(0));
            Assert.Equal(RobMechUnitStatus.Synchronized, interch.Status);
        }

        [Fact]
        public void AxesAreCommutatedCalibratedAndSynchronized()
        {
            MechanicalUnit rob = _vc.Connect().Motion.GetMechanicalUnit("ROB_1");
            Assert.Equal(6, rob.Axes.Count);
            // Axes are numbered from 1, so index 1 is axis 2, which reports an offset of 2.
            Axis axis = rob.Axes[1];
            Assert.Equal(2, axis.Offset);

            // Commutating one axis makes the unit report NotCalibrated while axis 1 stays
            // synchronized. The test goes through fine calibration and then synchronization so the
            // axis ends synchronized.
            Assert.Equal(S_OK, axis.Commutate());
            Assert.Equal(RobMechUnitStatus.NotCalibrated, axis.Status);
            Assert.Equal(RobMechUnitStatus.NotCalibrated, rob.Status);
            Assert.Equal(RobMechUnitStatus.Synchronized, rob.Axes[0].Status);
            Assert.Equal(S_OK, axis.FineCalibrate());
            Assert.Equal(RobMechUnitStatus.NotAMSSynchronized, axis.Status);
            Assert.Equal(S_OK, axis.Syncronize());
            Assert.Equal(RobMechUnitStatus.Synchronized, axis.Status);
        }

        [Fact]
        public void AxisNumberOutOfRangeIsRefused()
        {
            MechanicalUnit rob = _vc.Connect().Motion.GetMechanicalUnit("ROB_1");
            // Axis 7 of a six-axis robot: commands return an error status, but reading Status
            // throws.
            Axis seventh = new Axis(rob, 7, "rob1_7");
            Assert.NotEqual(S_OK, seventh.Commutate());
            Assert.ThrowsAny<Exception>(() => seventh.Status);
        }

        [Fact]
        public void JoggingAxisOneMovesItsJointAndThePosition()
        {
            Controller controller = _vc.Connect();
            Motion motion = controller.Motion;
            Jogging jogging = motion.Jogging;
            MechanicalUnit rob = motion.GetMechanicalUnit("ROB_1");
            List<string> selected = new List<string>();
            // Closing this client's session on the device forces a disconnect. A subscription made
            // while disconnected throws and must leave no handler behind, which is checked by the
            // absence of "lost".
            _vc.Device.Sessions.Single(s => s.Uid == controller.RCP.CID).Close();
            Assert.True(VirtualControllerFixture.WaitFor(() => !controller.Connected));
            Assert.ThrowsAny<Exception>(() => jogging.MechanicalUnitChanged += (j, name) => selected.Add("lost"));
            Assert.True(controller.Connect() && controller.LoginDefaultUserAsLocal() == S_OK);
            jogging.MechanicalUnitChanged += (j, name) => selected.Add(name);
            Assert.True(motion.RequestMaster());
            Assert.Equal(S_OK, controller.Safety.SetMotorsOnStateUsingKeyLess());
            try
            {
                jogging.MechanicalUnit = "ROB_1";
                Assert.Equal("ROB_1", jogging.MechanicalUnit);
                Assert.True(VirtualControllerFixture.WaitFor(() => selected.Count >= 2));
                Assert.DoesNotContain("lost", selected);
                // The client polls at half the device rate, so a device rate of 200 gives 100.
                Assert.Equal(_vc.Device.Part<MotionPart>().PollRate >> 1, jogging.PollRate);
                double before = StandIn("ROB_1").Joints[0];
                Transformation from = rob.CartesianPosition;

                jogging.IncrementalSize = IncrementalSize.Large;
                // There is one entry per axis. +1 on axis 1 in axis mode moves joint 1 by the
                // first value of the Large increment.
                Assert.Equal(S_OK, jogging.SendJogCommand(new[] { 1, 0, 0, 0, 0, 0 }, jogging.ChangeCount));
                RobTypeJoint[] values;
                rob.GetJointValues(out values);
                Assert.Equal(before + MotionPart.Increments["Large"][0], values[0].Value, 6);
                Assert.NotEqual(from.Translation.Y, rob.CartesianPosition.Translation.Y, 3);

                // The opposite jog moves the joint back to its start, so later tests see the same
                // pose.
                Assert.Equal(S_OK, jogging.SendJogCommand(new[] { -1, 0, 0, 0, 0, 0 }, jogging.ChangeCount));
                Assert.Equal(before, StandIn("ROB_1").Joints[0], 6);
            }
            finally
            {
                // Motors off and releasing mastership let other clients, and later tests, request
                // mastership again.
                MotorsOff(controller);
                motion.ReleaseMaster();
            }
        }

        [Fact]
        public void CartesianJoggingMovesTheTcpLinearly()
        {
            Controller controller = _vc.Connect();
            Motion motion = controller.Motion;
            MechanicalUnit rob = motion.GetMechanicalUnit("ROB_1");
            Assert.True(motion.RequestMaster());
            controller.Safety.SetMotorsOnStateUsingKeyLess();
            try
            {
                motion.Jogging.MechanicalUnit = "ROB_1";
                rob.JoggingMode = JoggingMode.Cartesian;
                Transformation from = rob.CartesianPosition;
                motion.Jogging.IncrementalSize = IncrementalSize.Medium;

                // In Cartesian mode the third entry moves the TCP along z by the Medium
                // increment's second value, while x stays put.
                Assert.Equal(S_OK, motion.Jogging.SendJogCommand(new[] { 0, 0, -1, 0, 0, 0 }, motion.Jogging.ChangeCount));
                Assert.Equal(from.Translation.Z - MotionPart.Increments["Medium"][1], rob.CartesianPosition.Translation.Z, 6);
                Assert.Equal(from.Translation.X, rob.CartesianPosition.Translation.X, 6);
                // Jogging back returns the TCP to where it started.
                Assert.Equal(S_OK, motion.Jogging.SendJogCommand(new[] { 0, 0, 1, 0, 0, 0 }, motion.Jogging.ChangeCount));
            }
            finally
            {
                rob.JoggingMode = JoggingMode.AxisGroup1;
                MotorsOff(controller);
                motion.ReleaseMaster();
            }
        }

        [Fact]
        public void JogWithoutMastershipOrWithMotorsOffIsRefused()
        {
            Controller controller = _vc.Connect();
            Jogging jogging = controller.Motion.Jogging;
            jogging.MechanicalUnit = "ROB_1";
            double before = StandIn("ROB_1").Joints[0];
            controller.Safety.SetMotorsOnStateUsingKeyLess();
            try
            {
                // A jog is refused with motors on but no mastership, and again with mastership but
                // motors off. The joint never moves.
                Assert.NotEqual(S_OK, jogging.SendJogCommand(new[] { 1, 0, 0, 0, 0, 0 }, jogging.ChangeCount));
                MotorsOff(controller);
                Assert.True(controller.Motion.RequestMaster());
                Assert.NotEqual(S_OK, jogging.SendJogCommand(new[] { 1, 0, 0, 0, 0, 0 }, jogging.ChangeCount));
                Assert.Equal(before, StandIn("ROB_1").Joints[0]);
            }
            finally
            {
                MotorsOff(controller);
                controller.Motion.ReleaseMaster();
            }
        }

        [Fact]
        public void MotionMastershipIsRequestedAndReleased()
        {
            Motion motion = _vc.Connect().Motion;
            Motion other = _vc.Connect().Motion;
            List<Mastership> changes = new List<Mastership>();
            motion.MasterChanged += (m, s) => changes.Add(s);

            Assert.True(motion.RequestMaster());
            Assert.True(motion.IsMaster);
            Assert.False(other.IsMaster);
            // Only one client holds motion mastership at a time.
            Assert.False(other.RequestMaster());
            // MasterChanged arrives asynchronously, so the test waits instead of asserting at
            // once.
            Assert.True(VirtualControllerFixture.WaitFor(() => changes.Contains(Mastership.Local)));
            Assert.Equal(S_OK, motion.ReleaseMaster());
            Assert.False(motion.IsMaster);
            Assert.True(VirtualControllerFixture.WaitFor(() => changes.Last() == Mastership.None));
        }

        [Fact]
        public void NonMotionExecutionIsSwitchedByTheMotionMaster()
        {
            Motion motion = _vc.Connect().Motion;
            // Without mastership, the mode change is refused.
            Assert.NotEqual(S_OK, motion.SetNonMotionExecutionMode(RobNonMotionExecutionMode.On));
            Assert.True(motion.RequestMaster());
            try
            {
                Assert.Equal(S_OK, motion.SetNonMotionExecutionMode(RobNonMotionExecutionMode.On));
                Assert.Equal(RobNonMotionExecutionMode.On, motion.GetNonMotionExecutionMode());
                Assert.Equal(S_OK, motion.SetNonMotionExecutionMode(RobNonMotionExecutionMode.Off));
                Assert.Equal(RobNonMotionExecutionMode.Off, motion.GetNonMotionExecutionMode());
            }
            finally
            {
                motion.ReleaseMaster();
            }
        }

        [Fact]
        public void BrakeCheckStateIsThatOfTheDriveModule()
        {
            CBCState state = _vc.Connect().Motion.GetCBCState(1);
            Assert.Equal(0, state.NextCBC);
            Assert.Equal(CBCTestResult.Undefined, state.TestResult);
            Assert.Equal(CBCStatus.RequireCBC, state.Status);
        }
    }
}
