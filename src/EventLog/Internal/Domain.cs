/*
 * Reads the event log domains, each a number with a display name, from a language-dependent XML
 * file, and keeps them cached until SetLanguage clears the list.
 */
using System;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EventLog.Internal
{
	internal class Domain
	{
		private int m_Number;
		private string m_Name;

		public int Number
		{
			get { return m_Number; }
		}

		public string Name
		{
			get { return m_Name; }
		}

		/// <summary>
		/// Int32.Parse throws if domain_no is missing or not numeric, and GetDomains then caches
		/// nothing. ReadString takes the element text as the name.
		/// </summary>
		internal Domain(XmlReader xmlReader)
		{
			m_Number = Int32.Parse(xmlReader.GetAttribute("domain_no"));
			m_Name = xmlReader.ReadString();
		}
	}

	internal class Domains
	{
		private FileSystemHelper FileSystemHelper;
		private System.Collections.Generic.List<Domain> m_lstDomains;
		string m_PrePath;
		string m_PostPath;

		internal Domains(FileSystemHelper fileSystemHelper, XmlReader xmlReader)
		{
			FileSystemHelper = fileSystemHelper;

			m_PrePath = xmlReader.GetAttribute("prepath");
			m_PostPath = xmlReader.GetAttribute("postpath");
			m_lstDomains = new System.Collections.Generic.List<Domain>();
		}

		public System.Collections.Generic.List<Domain> GetDomains()
		{
			lock (m_lstDomains)
			{
				if (m_lstDomains.Count > 0)
				{
					// A copy is returned so callers cannot alter the cached list.
					return new System.Collections.Generic.List<Domain>(m_lstDomains);
				}

				System.Collections.Generic.List<Domain> list = new System.Collections.Generic.List<Domain>();
				// The path puts a %LANGUAGE% token between the prepath and postpath attributes
				// taken from the registry element.
				System.IO.Stream stream = FileSystemHelper.FileServices.Get(FileSystemHelper.TranslatePath(m_PrePath + "%LANGUAGE%" + m_PostPath));
				System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
				settings.IgnoreComments = true;
				settings.IgnoreProcessingInstructions = true;
				settings.IgnoreWhitespace = true;
				using (stream)
				{
					System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings);
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("domain"))
						{
							Domain domain = new Domain(reader);
							list.Add(domain);
						}
					}
					stream.Close();
				}
				// Domains are collected in a local list and added only after the whole file is
				// read. A failed read therefore leaves the cache empty, and the next call tries
				// again.
				m_lstDomains.AddRange(list);
				return new System.Collections.Generic.List<Domain>(m_lstDomains);
			}
		}

		internal void SetLanguage(Language language)
		{
			lock (m_lstDomains)
			{
				m_lstDomains.Clear();
			}
		}

	}
}
