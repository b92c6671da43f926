/*
 * Resolves device and property definitions and localized texts from XML files located through the
 * file system helper. The constructor reads a registry file once and passes its struct element to
 * DevicesStructure and its text element to Texts, which only record the path fragments found
 * there. Neither loads its own file until the first lookup. SetLanguage empties their caches, so
 * the next lookup reads the files again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Devices.Internal
{
	/// <summary>
	/// Lookups here forward to the two loaders built in the constructor. Each field stays null
	/// unless the registry file contains the matching element.
	/// </summary>
	internal class Registry
	{
		private DevicesStructure _devicesStructures;
		private Texts _texts;

		internal Registry(FileSystemHelper fileSystemHelper)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreProcessingInstructions = true;
			settings.IgnoreWhitespace = true;
			using (System.IO.Stream stream = fileSystemHelper.FileServices.Get(fileSystemHelper.TranslatePath("%SYSTEM%/INTERNAL/devices_registry.xml")))
			{
				XmlReader reader = XmlReader.Create(stream, settings);
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name.Equals("struct"))
						{
							// Only the attributes are read at this point; if a struct or text
							// element appears twice, the later loader replaces the earlier one.
							_devicesStructures = new DevicesStructure(fileSystemHelper, reader);
							continue;
						}
						if (reader.Name.Equals("text"))
						{
							_texts = new Texts(fileSystemHelper, reader);
							continue;
						}
					}
				}
				stream.Flush();
				stream.Close();
			}
		}

		public string GetText(string resourceID)
		{
			return _texts.GetText(resourceID);
		}

		/// <summary>
		/// Yields null when no device of that name was loaded; the first call of any kind triggers
		/// the lazy load of the structure file.
		/// </summary>
		public Device GetDevice(string name)
		{
			Device device = _devicesStructures.GetDevice(name);
			if (device != null)
			{
				return device;
			}
			return null;
		}

		public Property GetProperty(string name)
		{
			Property property = _devicesStructures.GetProperty(name);
			if (property != null)
			{
				return property;
			}
			return null;
		}

		/// <summary>
		/// Nothing here builds a path from the language; clearing the caches is what makes the next
		/// lookup re-read the files.
		/// </summary>
		public void SetLanguage(Language language)
		{
			_devicesStructures.SetLanguage(language);
			_texts.SetLanguage(language);
		}
	}

	/// <summary>
	/// Holds one Device element's attributes; an attribute missing from the element leaves its
	/// property null, since XmlReader.GetAttribute returns null for absent names.
	/// </summary>
	internal class Device
	{
		private string m_Name;
		private string m_ParentDevice;
		private string m_ResourceID;
		private string m_DisplayAttribute;

		public string Name
		{
			get { return m_Name; }
		}

		public string ParentDevice
		{
			get { return m_ParentDevice; }
		}

		public string ResourceID
		{
			get { return m_ResourceID; }
		}

		public string DisplayAttribute
		{
			get { return m_DisplayAttribute; }
		}

		internal Device(XmlReader xmlReader)
		{
			m_Name = xmlReader.GetAttribute("name");
			m_ParentDevice = xmlReader.GetAttribute("parentDevice");
			m_ResourceID = xmlReader.GetAttribute("resourceID");
			m_DisplayAttribute = xmlReader.GetAttribute("displayAttribute");
		}
	}

	/// <summary>
	/// Lazy cache of the Device and Property entries in one structure file, whose path is prepath
	/// followed by postpath from the registry's struct element.
	/// </summary>
	internal class DevicesStructure
	{
		private string m_PrePath;
		private string m_PostPath;
		private FileSystemHelper FileSystemHelper;
		private Dictionary<string, Device> m_dicDevices;
		private Dictionary<string, Property> m_dicProperties;

		internal DevicesStructure(FileSystemHelper fileSystemHelper, XmlReader xmlReader)
		{
			m_dicDevices = new Dictionary<string, Device>();
			m_dicProperties = new Dictionary<string, Property>();
			FileSystemHelper = fileSystemHelper;
			m_PrePath = xmlReader.GetAttribute("prepath");
			m_PostPath = xmlReader.GetAttribute("postpath");
		}

		/// <summary>
		/// Fills both dictionaries in one pass, so a lookup of either kind loads devices and
		/// properties together. The early return under the lock stops a thread that passed the
		/// caller's count check from loading twice.
		/// </summary>
		private void LoadContent()
		{
			lock (m_dicDevices)
			{
				if (m_dicDevices.Count > 0 || m_dicProperties.Count > 0)
				{
					return;
				}
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreComments = true;
				settings.IgnoreProcessingInstructions = true;
				settings.IgnoreWhitespace = true;
				using (System.IO.Stream stream = FileSystemHelper.FileServices.Get(FileSystemHelper.TranslatePath(m_PrePath + m_PostPath)))
				{
					try
					{
						XmlReader reader = XmlReader.Create(stream, settings);
						while (reader.Read())
						{
							if (reader.NodeType == XmlNodeType.Element)
							{
								switch (reader.Name)
								{
									case "DevicesStructure":
										// A devicesVersion other than 2.0, compared
										// case-insensitively, only logs a warning and reading
										// continues. A missing attribute makes this call throw,
										// and the catch below logs it and ends the load.
										if (!reader.GetAttribute("devicesVersion").Equals("2.0", StringComparison.OrdinalIgnoreCase))
										{
											DRAVEVIO.Robotics.Paint.Logging.Log.Msg(DRAVEVIO.Robotics.Paint.Logging.Log.Severity.Warning,
																				"LoadContent failed!");
										}
										break;
									case "Device":
										Device device = new Device(reader);
										// Dictionary.Add throws on a duplicate name; the catch
										// then logs it and stops reading, keeping only the entries
										// added before it.
										m_dicDevices.Add(device.Name, device);
										break;
									case "Property":
										Property property = new Property(reader);
										m_dicProperties.Add(property.Name, property);
										break;
								}
							}
						}
					}
					catch (Exception exception)
					{
						DRAVEVIO.Robotics.Paint.Logging.Log.Exception(exception);
					}
					stream.Close();
				}
			}
		}

		public Device GetDevice(string name)
		{
			if (m_dicDevices.Count == 0)
			{
				LoadContent();
			}
			Device device = null;
			m_dicDevices.TryGetValue(name, out device);
			return device;
		}

		public Property GetProperty(string name)
		{
			if (m_dicProperties.Count == 0)
			{
				LoadContent();
			}
			Property property = null;
			m_dicProperties.TryGetValue(name, out property);
			return property;
		}

		internal void SetLanguage(Language language)
		{
			lock (m_dicDevices)
			{
				m_dicDevices.Clear();
			}
			lock (m_dicProperties)
			{
				m_dicProperties.Clear();
			}
		}
	}
	/// <summary>
	/// Lazy cache mapping resource IDs to strings, read from the path made of prepath, a %LANGUAGE%
	/// token and postpath.
	/// </summary>
	internal class Texts
	{
		private string m_PrePath;
		private string m_PostPath;
		private FileSystemHelper FileSystemHelper;
		private Dictionary<string, string> m_dicTexts;

		internal Texts(FileSystemHelper fileSystemHelper, XmlReader xmlReader)
		{
			m_dicTexts = new Dictionary<string, string>();
			FileSystemHelper = fileSystemHelper;
			m_PrePath = xmlReader.GetAttribute("prepath");
			m_PostPath = xmlReader.GetAttribute("postpath");
		}

		private void LoadContent()
		{
			lock (m_dicTexts)
			{
				if (m_dicTexts.Count > 0)
				{
					return;
				}
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreComments = true;
				settings.IgnoreProcessingInstructions = true;
				settings.IgnoreWhitespace = true;
				using (System.IO.Stream stream = FileSystemHelper.FileServices.Get(FileSystemHelper.TranslatePath(m_PrePath + "%LANGUAGE%" + m_PostPath)))
				{
					try
					{
						XmlReader reader = XmlReader.Create(stream, settings);
						while (reader.Read())
						{
							if (reader.NodeType == XmlNodeType.Element)
							{
								switch (reader.Name)
								{
									case "Text":
										// ReadString takes the element's text content. A duplicate
										// or missing resourceID makes Add throw, which ends the
										// load with only the earlier entries kept.
										m_dicTexts.Add(reader.GetAttribute("resourceID"), reader.ReadString());
										break;
								}
							}
						}
					}
					catch (Exception exception)
					{
						DRAVEVIO.Robotics.Paint.Logging.Log.Exception(exception);
					}
					stream.Close();
				}
			}
		}

		public string GetText(string resourceID)
		{
			// The load runs while this lock is held; LoadContent takes the same lock again, which
			// Monitor allows for the owning thread. An unknown ID yields string.Empty, not null.
			lock (m_dicTexts)
			{
				if (m_dicTexts.Count == 0)
				{
					LoadContent();
				}
				string text;
				if (!m_dicTexts.TryGetValue(resourceID, out text))
				{
					text = string.Empty;
				}
				return text;
			}
		}

		internal void SetLanguage(Language language)
		{
			lock (m_dicTexts)
			{
				m_dicTexts.Clear();
			}
		}
	}
}
