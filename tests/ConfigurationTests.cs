using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration;
using VirtualController;

namespace Robotics.Tests
{
    /// <summary>
    /// Tests in this xUnit collection share one fixture and its device and do not run in parallel,
    /// so any change a test makes to the device stays visible to later tests unless the test undoes
    /// it.
    /// </summary>
    [Collection("VirtualController")]
    public class ConfigurationTests
    {
        private const uint S_OK = 0x00048000;
        private readonly VirtualControllerFixture _vc;

        public ConfigurationTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        [Fact]
        public void DomainsAndTypesAreListed()
        {
            Configuration cfg = _vc.Connect().Configuration;
            // Assert.Equal on sequences compares order as well, so the library must list domains
            // in the same order as CfgPart.
            Assert.Equal(_vc.Device.Part<CfgPart>().Domains, cfg.Domains.Select(d => d.Name));
            Domain eio = cfg.GetDomain("EIO");
            Assert.Equal(new[] { "EIO_BUS", "EIO_UNIT", "EIO_SIGNAL" }, eio.Types.Select(t => t.Name));
            // An unknown domain gives null, not an exception.
            Assert.Null(cfg.GetDomain("NOSUCH"));
        }

        [Fact]
        public void InstanceAttributesAreReadThroughTheTemporaryFile()
        {
            Controller controller = _vc.Connect();
            DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Type signals = controller.Configuration.GetDomain("EIO").GetType("EIO_SIGNAL");
            // Expects one attribute per EIO_SIGNAL instance on the device.
            Assert.Equal(_vc.Device.Part<CfgPart>().Instances("EIO", "EIO_SIGNAL").Count, signals.Attributes.Length);
            DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Attribute pressure = signals.GetAttribute("aiPressure");
            Assert.Equal("10", pressure.GetCachedValue("MaxLog"));
            Assert.True(pressure.HasEntry("UnitMap"));
            Assert.Equal("d652", pressure.GetValue("Unit"));
            // Reading the attributes must leave no .tmp file behind in the controller's %TEMP%.
            Assert.Empty(Directory.GetFiles(_vc.Device.Disk(controller.TranslatePath("%TEMP%")), "*.tmp"));
        }

        [Fact]
        public void SetAttributeIsReadBackFromANewController()
        {
            DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Attribute lamp = _vc.Connect().Configuration.GetDomain("EIO").GetType("EIO_SIGNAL").GetAttribute("doLamp");
            // The old label is kept so that the finally block can put it back for the tests that
            // follow.
            string label = lamp.GetCachedValue("Label");
            Assert.Equal(S_OK, lamp.Set("Label", "Beacon"));
            try
            {
                // A fresh controller has its own cache, so "Beacon" here shows that the change
                // reached the device.
                DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Attribute again = _vc.Connect().Configuration.GetDomain("EIO").GetType("EIO_SIGNAL").GetAttribute("doLamp");
                Assert.Equal("Beacon", again.GetCachedValue("Label"));
                Assert.Equal("Beacon", again.GetValue("Label"));
            }
            finally
            {
                lamp.Set("Label", label);
            }
        }

        [Fact]
        public void SaveAsWritesTheDomainToAFileReadThroughFileServices()
        {
            Controller controller = _vc.Connect();
            string path = controller.TranslatePath("%HOME%/mmc_saved.cfg");
            controller.Configuration.GetDomain("MMC").SaveAs(path);
            try
            {
                // Latin1 maps every byte to one character, so any file content decodes without
                // failing.
                string text = System.Text.Encoding.Latin1.GetString(controller.FileServices.GetBytes(path));
                Assert.StartsWith("MMC:", text);
                Assert.Contains("IO_MOST_COMMON:", text);
                Assert.Contains("-signal_name \"doLamp\"", text);
            }
            finally
            {
                // The saved file is deleted even when an assertion fails, so it does not stay on
                // the shared disk.
                controller.FileServices.DeleteFile(path);
            }
        }

        [Fact]
        public void UnknownAttributeIsRefused()
        {
            DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Attribute bus = _vc.Connect().Configuration.GetDomain("EIO").GetType("EIO_BUS").GetAttribute("Virtual1");
            // Setting an attribute the type lacks gives a code other than S_OK, reading it gives
            // an empty string rather than null, and the device instance gains no entry for it.
            Assert.NotEqual(S_OK, bus.Set("NoSuchAttribute", "x"));
            Assert.Equal(string.Empty, bus.GetValue("NoSuchAttribute"));
            Assert.Null(_vc.Device.Part<CfgPart>().Instances("EIO", "EIO_BUS").Find(c => c.Name == "Virtual1")["NoSuchAttribute"]);
        }
    }
}
