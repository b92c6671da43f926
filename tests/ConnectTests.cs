using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport;
using VirtualController;

namespace Robotics.Tests
{
    [Collection("VirtualController")]
    public class ConnectTests
    {
        private readonly VirtualControllerFixture _vc;

        public ConnectTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        [Fact]
        public void ScanFindsTheControllerAndCreateConnectsAndLogsOn()
        {
            // Single requires that scanning the fixture's host finds exactly one controller.
            ControllerInfo info = NetScanner.Scan(_vc.Host).Single();
            SystemPart system = _vc.Device.Part<SystemPart>();
            Assert.Equal(_vc.Host, info.Host);
            Assert.Equal(system.ControllerName, info.ControllerName);
            Assert.Equal(system.ControllerId, info.ControllerID);
            Assert.Equal(system.SystemName, info.SystemName);
            Assert.Equal(system.Guid, info.GUID);
            Assert.Equal(system.Release, info.ReleaseFolder);
            Assert.Equal(6, info.Major);
            Assert.Equal(15, info.Minor);
            // The copy is built without the system name and release folder. Array.Sort is not
            // stable, so info lands at index 1 only if the comparison ranks the copy strictly
            // below it.
            ControllerInfo[] sorted = { new ControllerInfo(info.Host, info.GUID, info.ControllerName, info.ControllerID, 6, 15, info.Port), info };
            Array.Sort(sorted);
            Assert.Same(info, sorted[1]);

            Controller controller = Controller.Create(info);
            Assert.True(controller.Connected);
            Assert.True(controller.Initialized);
            // Create logs on locally as "Default User", and that session's Uid equals the client's
            // CID.
            Assert.Contains(_vc.Device.Sessions, s => s.Uid == controller.RCP.CID && s.User == "Default User" && s.Locale == "Local");

            // Connect on a controller that is already connected must open a new session and drop
            // the old one without raising ConnectionChanged(false).
            List<bool> changes = new List<bool>();
            controller.ConnectionChanged += (c, connected) => changes.Add(connected);
            List<Session> before = _vc.Device.Sessions.ToList();
            Session first = before.Single(s => s.Uid == controller.RCP.CID);
            Assert.True(controller.Connect());
            Assert.True(VirtualControllerFixture.WaitFor(() => !_vc.Device.Sessions.Contains(first)));
            Assert.Equal(system.ControllerName, controller.GetName());
            Assert.DoesNotContain(false, changes);
            // Except(before) leaves only the session that Connect opened. Closing it from the
            // device side must turn Connected false, and later calls must time out.
            _vc.Device.Sessions.Except(before).Single().Close();
            Assert.True(VirtualControllerFixture.WaitFor(() => !controller.Connected));
            Assert.Throws<CommunicationTimedOutException>(() => controller.GetName());
        }

        [Fact]
        public void IdentityIsTheControllers()
        {
            Controller controller = _vc.Connect();
            Assert.Equal("6.15.03.00", controller.GetVersionName());
            Assert.Equal("PaintSys", controller.SystemName);
            Assert.Equal("14-12345", controller.CtrlID);
            Assert.Equal("PaintCtrl", controller.GetName());
            Assert.Equal(ControllerState.MotorsOff, controller.State);
        }

        [Fact]
        public void FilesAreReadFromTheControllersDisk()
        {
            Controller controller = _vc.Connect();
            string path = controller.TranslatePath("%HOME%/readme.txt");
            // %HOME% and Home: expand to the same folder. A relative path is returned unchanged,
            // and a '%' that names no variable stays literal.
            Assert.Equal("/hd0a/PaintSys/HOME/readme.txt", path);
            Assert.Equal(path, controller.TranslatePath("Home:/readme.txt"));
            Assert.Equal("../readme.txt", controller.TranslatePath("../readme.txt"));
            Assert.Equal("/hd0a/PaintSys/HOME/50%.txt", controller.TranslatePath("%HOME%/50%.txt"));
            Assert.Equal(File.ReadAllBytes(_vc.Device.Disk(path)), controller.FileServices.GetBytes(path));
            Assert.Contains(controller.StorageDevices, d => d.Name == "hd0a" && d.Enabled && !d.ReadOnly);
        }

        [Fact]
        public void LogonWithWrongPasswordIsRefused()
        {
            Controller controller = _vc.Connect();
            uint cid = controller.RCP.CID;
            // 0x00048000 is S_OK. A failed logon keeps the current CID, and only a successful one
            // replaces it.
            Assert.NotEqual(0x00048000u, controller.UAS.LogonAsRemote("Operator", "wrong"));
            Assert.Equal(cid, controller.RCP.CID);
            Assert.Equal(0x00048000u, controller.UAS.LogonAsRemote("Operator", "paint42"));
            Assert.NotEqual(cid, controller.RCP.CID);
        }
    }
}
