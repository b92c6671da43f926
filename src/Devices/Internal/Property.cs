using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Devices.Internal
{
	internal class Property
	{
		private string m_Name;

		public string Name
		{
			get { return m_Name; }
		}

		/// <summary>
		/// The name attribute is later a dictionary key, so a missing name makes the add throw.
		/// </summary>
		internal Property(XmlReader xmlReader)
		{
			m_Name = xmlReader.GetAttribute("name");
		}
	}
}
