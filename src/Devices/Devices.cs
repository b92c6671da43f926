using DRAVEVIO.Robotics.Paint.Controller.IRC5.Devices.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Devices
{
	/// <summary>
	/// The controller's devices structure and device texts.
	/// </summary>
	public class Devices
	{
		private Registry _registry;

		/// <summary>
		/// This reads the device registry file from the controller's file system immediately.
		/// </summary>
		internal Devices(Controller controller)
		{
			_registry = new Registry(controller.FileSystem);
		}

		internal Registry Registry
		{
			get { return _registry; }
		}

		public void SetLanguage(Language language)
		{
			_registry.SetLanguage(language);
		}
	}
}
