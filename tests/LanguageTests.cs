using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using VirtualController;

namespace Robotics.Tests
{
    [Collection("VirtualController")]
    public class LanguageTests
    {
        private readonly VirtualControllerFixture _vc;

        public LanguageTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        [Fact]
        public void LanguagesAreListedAndTheSetOneIsRead()
        {
            Controller controller = _vc.Connect();
            SystemPart system = _vc.Device.Part<SystemPart>();
            // The list is ordered before the comparison because the controller's order is not
            // asserted.
            Assert.Equal(new[] { "de", "en" }, controller.Languages.Select(l => l.Name).OrderBy(n => n));
            string before = system.Language;
            Assert.Equal(before, controller.GetLanguage().Name);
            // Whichever language is not current is chosen, so the test works whatever language it
            // starts with.
            Language other = controller.Languages.First(l => l.Name != before);
            try
            {
                // The same status MotionTests names S_OK.
                Assert.Equal(0x00048000u, controller.SetLanguage(other));
                Assert.Equal(other.Name, system.Language);
                Assert.Equal(other.Name, controller.GetLanguage().Name);
                // A new connection reads the new language, so it is stored on the controller.
                Assert.Equal(other.Name, _vc.Connect().GetLanguage().Name);
            }
            finally
            {
                controller.SetLanguage(controller.Languages.Single(l => l.Name == before));
            }
            Assert.Equal(before, controller.GetLanguage().Name);
        }

        [Fact]
        public void DeviceTextsFollowTheLanguage()
        {
            Controller controller = _vc.Connect();
            // English is set first so the first text checks do not depend on the language left in
            // place.
            controller.SetLanguage(controller.Languages.Single(l => l.Name == "en"));
            var registry = controller.Devices.Registry;
            Assert.Equal("DEV_DRIVE_MODULE", registry.GetDevice("DRIVE_MODULE_1").ResourceID);
            Assert.Equal("Drive module", registry.GetText("DEV_DRIVE_MODULE"));
            // An unknown resource ID gives an empty string rather than an exception.
            Assert.Equal(string.Empty, registry.GetText("DEV_NO_SUCH_TEXT"));
            try
            {
                controller.SetLanguage(controller.Languages.Single(l => l.Name == "de"));
                Assert.Equal("Antriebsmodul", registry.GetText("DEV_DRIVE_MODULE"));
                Assert.Equal("Seriennummer", registry.GetText("PROP_SERIAL_NUMBER"));
            }
            finally
            {
                controller.SetLanguage(controller.Languages.Single(l => l.Name == "en"));
            }
        }
    }
}
