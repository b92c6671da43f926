/*
 * Describes a RAPID data type as a name, an optional data type string and an ordered list of named
 * record items, each holding a type name and a DataType that is resolved on demand. Items are read
 * either eagerly from the child elements of an XML node or lazily from a RobSymbolBase. In the
 * lazy case, the first read of Items fetches the record components through the Rapid object and
 * caches them in m_Items. The indexers, Count, GetTypeName and GetDefinition all read through
 * Items. The string indexer and the recursive GetDefinition resolve item types through the Rapid
 * object's DataTypes and store the result on the item for later reuse.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Descriptes the datatype of a rapid data item.
    /// </summary>
    public class DataType
    {
        /// <summary>
        /// The ItemInstance class is a class for internal use
        /// </summary>
        public class ItemInstance
        {
            public string Name;
            public string TypeName;
            /// <summary>
            /// Stays null until the string indexer or a recursive GetDefinition looks up TypeName,
            /// then holds the result so later calls reuse it.
            /// </summary>
            public DataType Type;

            /// <summary>
            /// Leaves Type null so that it is resolved on first use.
            /// </summary>
            public ItemInstance(string name, string typeName)
                : this(name, typeName, null)
            {
            }

            public ItemInstance(string name, string typeName, DataType type)
            {
                Name = name;
                TypeName = typeName;
                Type = type;
            }
        }

        /// <summary>
        /// Null means the items are not loaded yet; Items then tries to fetch them through m_rsd.
        /// An array, even an empty one, stops any further fetching.
        /// </summary>
        private DataType.ItemInstance[] m_Items = null;
        /// <summary>
        /// Symbol this type was built from; when set, Items fetches record components by its Url,
        /// and TypeUrl reads that Url.
        /// </summary>
        internal RobSymbolBase m_rsd = null;
        private Rapid m_Rapid;
        private string m_strName;
        /// <summary>
        /// Optional data type string; GetDefinition appends it only when non-null, and
        /// SetXmlDefinition only when also non-empty.
        /// </summary>
        protected string m_strDataType;

        /// <summary>
        /// Creates a DataType instance for a data component.
        /// </summary>
        /// <param name="rapid">RAPID domain object.</param>
        /// <param name="xmlNode">Xml node containing a part of the RAPID symbol table.</param>
        public DataType(Rapid rapid, XmlNode xmlNode)
        {
            m_Rapid = rapid;
            m_Items = null;

            List<ItemInstance> itemArrayList = new List<ItemInstance>();

            // Populate the item array if a top node was specified
            if (xmlNode != null)
            {
                // This read sits outside the try block, so a node without a name attribute throws
                // to the caller.
                m_strName = xmlNode.Attributes["name"].Value;
                // Add mandatory items
                try
                {
                    // Only element children become items; text and comment nodes are skipped, and
                    // items keep document order.
                    foreach (XmlNode child in xmlNode.ChildNodes)
                    {
                        if (child is XmlElement)
                        {
                            XmlElement childElement = (XmlElement)child;
                            // An element without a type attribute gets an empty type name, which
                            // SetXmlDefinition then leaves out.
                            if (childElement.HasAttribute("type"))
                            {
                                itemArrayList.Add(new DataType.ItemInstance(childElement.Attributes["name"].Value, childElement.Attributes["type"].Value));
                            }
                            else
                            {
                                itemArrayList.Add(new DataType.ItemInstance(childElement.Attributes["name"].Value, ""));
                            }
                        }
                    }
                }
                catch
                {
                }
                // If a child element lacks a name attribute, the exception is swallowed and
                // m_Items holds only the items read before it. A node with no element children
                // gives an empty array, so Items never queries a symbol for this instance.
                m_Items = itemArrayList.ToArray();
            }
        }

        /// <summary>
        /// Creates a named type with no items and no symbol, so Items returns null and Count
        /// returns 0.
        /// </summary>
        internal DataType(Rapid rapid, string name)
        {
            m_Rapid = rapid;
            m_Items = null;
            m_strName = name;
        }

        /// <summary>
        /// Chaining with a null node leaves m_Items null and no name set; the body then stores the
        /// symbol so that Items loads lazily.
        /// </summary>
        internal DataType(Rapid rapid, RobSymbolBase rsd)
            : this(rapid, (XmlNode)null)
        {
            m_Rapid = rapid;
            m_Items = null;
            m_rsd = rsd;
            if (rsd != null)
            {
                SetName(rsd.Name);
                // The symbol's data type is kept only when it is neither missing nor the literal
                // "N/A"; otherwise m_strDataType stays null and GetDefinition omits it.
                if (rsd.GetValue(RobSymbolBase.NAME_OF_DATATYPE) != "N/A")
                {
                    m_strDataType = rsd.GetValue(RobSymbolBase.NAME_OF_DATATYPE);
                }
            }
        }

        /// <summary>
        /// Return data type name
        /// </summary>
        public virtual string Name
        {
            get
            {
                return m_strName;
            }
        }

        internal virtual DataType.ItemInstance[] Items
        {
            get
            {
                // A cached array wins over the symbol, including an empty array built from XML.
                if (m_Items != null)
                {
                    return m_Items;
                }
                if (this.m_rsd == null)
                {
                    return null;
                }
                List<ItemInstance> itemArrayList = new List<ItemInstance>();

                // Record components are fetched by the symbol's Url through the Rapid object.
                List<RobSymbolBase> items = m_Rapid.GetRecordComponents(m_rsd.Url);
                foreach (RobSymbolBase rsd in items)
                {
                    // Inserting at index 0 reverses the fetched order: components A, B, C become
                    // items C, B, A.
                    itemArrayList.Insert(0, new DataType.ItemInstance(rsd.Name, rsd.GetValue(RobSymbolBase.NAME_OF_DATATYPE)));
                }
                // After caching, later reads made by the indexers, Count and GetDefinition do not
                // call GetRecordComponents again.
                m_Items = itemArrayList.ToArray();
                return m_Items;
            }
        }

        /// <summary>
        /// Fills the given XmlElement with parameter information
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public virtual bool SetXmlDefinition(XmlDocument xmlDocument, ref XmlElement xmlElement)
        {
            XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("name");
            xmlAttribute.Value = m_strName;
            xmlElement.Attributes.Append(xmlAttribute);

            if (m_strDataType != null && m_strDataType != "")
            {
                xmlAttribute = xmlDocument.CreateAttribute("type");
                xmlAttribute.Value = m_strDataType;
                xmlElement.Attributes.Append(xmlAttribute);
            }

            // A null Items (no node and no symbol) writes no RecordItem children, and the method
            // still returns true.
            foreach (DataType.ItemInstance item in Items ?? new DataType.ItemInstance[0])
            {
                try
                {
                    XmlElement xmlChildElement = xmlDocument.CreateElement("RecordItem");
                    xmlAttribute = xmlDocument.CreateAttribute("name");
                    xmlAttribute.Value = item.Name;
                    xmlChildElement.Attributes.Append(xmlAttribute);
                    if (item.TypeName != null && item.TypeName != "")
                    {
                        xmlAttribute = xmlDocument.CreateAttribute("type");
                        xmlAttribute.Value = item.TypeName;
                        xmlChildElement.Attributes.Append(xmlAttribute);
                    }
                    xmlElement.AppendChild(xmlChildElement);
                }
                catch (Exception e)
                {
                    // A failure on one item is logged and the loop continues, so the element can
                    // end up without some items.
                    Log.Exception(e);
                }
            }
            return true;
        }

        /// <summary>
        /// Indexer by key
        /// </summary>
        public virtual DataType this[string key]
        {
            get
            {
                try
                {
                    // The name match is exact and case-sensitive; if names repeat, the first match
                    // wins.
                    foreach (DataType.ItemInstance item in Items)
                    {
                        if (item.Name == key)
                        {
                            if (item.Type != null)
                            {
                                return item.Type;
                            }
                            // Resolves the type through the Rapid object by type name and caches
                            // it on the item. Any exception, including one from a null Items,
                            // makes the indexer return null.
                            item.Type = m_Rapid.DataTypes[item.TypeName];
                            return item.Type;
                        }
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Indexer by index
        /// </summary>
        public virtual string this[int index]
        {
            get
            {
                // Throws when Items is null or the index is outside 0..Count-1.
                return Items[index].Name;
            }
        }

        internal void SetName(string name)
        {
            m_strName = name;
        }

        /// <summary>
        /// Returns data type name
        /// </summary>
        public string GetTypeName(int index)
        {
            return Items[index].TypeName;
        }

        /// <summary>
        /// Returns number of data items in a data type
        /// </summary>
        public virtual int Count
        {
            get
            {
                // The second read of Items reuses the array cached by the first, so it does not
                // fetch again.
                if (Items == null)
                    return 0;
                else
                    return Items.Length;
            }
        }

        /// <summary>
        /// Returns a String containing the data item definition
        /// </summary>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public string GetDefinition(bool recursive)
        {
            string strDefinition = m_strName;

            if (m_strDataType != null)
            {
                strDefinition = strDefinition + " : " + m_strDataType;
            }

            // With no items the result is only the name plus the optional data type, for example
            // "speed : num".
            if (Count == 0)
            {
                return strDefinition;
            }

            bool first = true; // skip ","
            // Items are joined as name:type inside brackets. A type "pos" with items x, y, z of
            // type num gives "pos : [x:num, y:num, z:num]" when not recursive.
            strDefinition += " : [";
            foreach (DataType.ItemInstance item in Items)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    strDefinition += ", ";
                }
                strDefinition += item.Name;

                if (recursive)
                {
                    if (item.Type == null)
                    {
                        // A failed lookup is ignored, and the item is then printed with no type
                        // suffix.
                        try { item.Type = m_Rapid.DataTypes[item.TypeName]; }
                        catch { }
                    }
                    if (item.Type != null)
                    {
                        // The nested definition is built by calling GetDefinition on the item's
                        // own DataType with the same flag.
                        strDefinition = strDefinition + ":" + item.Type.GetDefinition(recursive); // recursion
                    }
                }
                else
                {
                    strDefinition = strDefinition + ":" + item.TypeName;
                }
            }
            strDefinition += "]";

            return strDefinition;
        }

        /// <summary>
        /// Returns the URL in the RAPID symbol table
        /// </summary>
        public string TypeUrl
        {
            get
            {
                // Needs an instance built from a RobSymbolBase; otherwise m_rsd is null and
                // reading this property throws.
                return this.m_rsd.Url;
            }
        }
    }
}
