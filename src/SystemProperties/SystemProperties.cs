using System;
using System.Collections.Generic;
using System.Xml;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.SystemProperties
{
    public class Media
    {
        /// <summary> Die in Use Media mit ihrere path</summary>
        private string m_path;
        /// <summary> Die in Use Media name</summary>
        private string m_name;
        /// <summary> Die in Use Media version</summary>
        private string m_version;

        /// <summary> liefert path der Media</summary>
        public string Path
        {
            get
            {
                return m_path;
            }
        }

        /// <summary> liefert name der Media</summary>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary> liefert version der Media</summary>
        public string Version
        {
            get
            {
                return m_version;
            }
        }

        internal Media(XmlNode xmlNode)
        {
            XmlNode xNode;
            // Every child is scanned. A later child with the same attribute overwrites the earlier
            // value, and an attribute found nowhere leaves that property null.
            foreach (XmlNode node in xmlNode)
            {
                xNode = node.Attributes.GetNamedItem("path");
                if (xNode != null)
                    m_path = xNode.InnerText;
                xNode = node.Attributes.GetNamedItem("name");
                if (xNode != null)
                    m_name = xNode.InnerText;
                xNode = node.Attributes.GetNamedItem("version");
                if (xNode != null)
                    m_version = xNode.InnerText;
            }
        }
    }

    /// <summary>
    /// Snapshot of the controller's system properties, parsed once in the constructor. Values whose
    /// element is absent stay null.
    /// </summary>
    public class SystemProperties
    {

        #region Field
        /// <summary> Der Name des controller </summary>
        private string m_SystemName;

        /// <summary> die  Serial-nummer des controller </summary>
        private string m_SerialNo;

        /// <summary> Eine Liste für die in use Media </summary>
        private List<Media> m_lstMedia;

        /// <summary> Der ControlModule-Object </summary>
        private ControlModule m_ControlModule;

        /// <summary> Liste der Drive-Module </summary>
        private List<DriveModule> m_lstDriveModules;
        #endregion

        #region Properties
        /// <summary> liefert den Name des controller </summary>
        public string SystemName
        {
            get
            {
                return this.m_SystemName;
            }
        }

        /// <summary> liefert die Serial-nummer des controller </summary>
        public string SerialNo
        {
            get
            {
                return m_SerialNo;
            }
        }

        /// <summary> liefert die  gelstete in use Media  </summary>
        public Media[] UsedMedia
        {
            get
            {
                // ToArray hands callers a copy, so changing it does not alter the stored list.
                return m_lstMedia.ToArray();
            }
        }

        /// <summary> liefert die ControlModule-Object </summary>
        public ControlModule ControlModule
        {
            get
            {
                return m_ControlModule;
            }
        }

        /// <summary> liefert die  gelstete DriveModuls  </summary>
        public DriveModule[] DriveModules
        {
            get
            {
                return this.m_lstDriveModules.ToArray();
            }
        }
        #endregion

        internal SystemProperties(System.Xml.XmlNodeList xmlNodeList)
        {
            // The lists exist before any parsing, so UsedMedia and DriveModules return an empty
            // array when no matching element is present.
            m_lstMedia = new List<Media>();
            m_lstDriveModules = new List<DriveModule>();
            foreach (XmlNode node in xmlNodeList)
            {
                // The outer name is matched ignoring case, and nodes without children are skipped.
                // Several such nodes add their media and drive modules together, while later
                // scalar values replace earlier ones.
                if ( (node.Name.Equals("SystemProperties", StringComparison.OrdinalIgnoreCase)) && (node.HasChildNodes) )
                {
                    foreach (XmlNode node2 in node.ChildNodes)
                    {
                        // Skips whitespace, comment and text nodes so only elements reach the
                        // switch.
                        if (node2.NodeType == XmlNodeType.Element)
                        {
                            // Child names are matched case-sensitively, unlike the outer node, and
                            // unknown elements are ignored.
                            switch (node2.Name)
                            {
                                case "SystemName":
                                    m_SystemName = node2.InnerText;
                                    break;

                                case "SerialNo":
                                    m_SerialNo = node2.InnerText;
                                    break;

                                // Each UsedMedia element becomes one Media entry, in document
                                // order.
                                case "UsedMedia":
                                    lock (m_lstMedia)
                                        m_lstMedia.Add(new Media(node2));
                                    break;

                                case "ControlModule":
                                    // A second ControlModule element replaces the first.
                                    m_ControlModule = new ControlModule(node2);
                                    break;

                                case "DriveModule":
                                    lock (m_lstDriveModules)
                                        m_lstDriveModules.Add(new DriveModule(node2));
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
