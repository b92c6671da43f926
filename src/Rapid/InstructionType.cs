/*
 * Describes a RAPID instruction or function signature as a name, a return type and an ordered
 * array of InstructionArgumentType entries. An instance is filled either eagerly from an XML node
 * or lazily from a RobSymbolBase. In the XML case, each child element is an argument and each
 * nested element is one of its alternatives. In the symbol case, the first read of Arguments
 * fetches the parameters through the Rapid object and caches them. GetArgument, SetXmlDefinition
 * and GetDefinition all read through Arguments, so on a symbol-based instance whichever of them
 * runs first triggers the fetch.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Logging;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// One argument of an instruction. Alternative is 0 for a plain argument and 1 or more for
    /// members of a group of alternatives.
    /// </summary>
    public class InstructionArgumentType
    {
        public int Alternative;
        public string Name;
        public string Type;
        public bool Optional;
        /// <summary>
        /// Set only from symbol parameters; arguments built from XML leave it null.
        /// </summary>
        internal string Url;
        public ArgumentReferenceType ReferenceType;
        /// <summary>
        /// Argument number, taken from the XML number attribute or from the parameter's ParNum.
        /// </summary>
        internal int Argument;

        /// <summary>
        /// Starts as a plain, non-alternative argument numbered 0.
        /// </summary>
        internal InstructionArgumentType()
        {
            this.Argument = 0;
            this.Alternative = 0;
        }
    }

    #region InstructionType

    /// <summary>
    /// Descriptes an instruction.
    /// </summary>
    public class InstructionType
    {
        /// <summary>
        /// Creates an InstructionType instance for a routine.
        /// </summary>
        /// <param name="rapid">RAPID domain object.</param>
        /// <param name="rsd">Node containing the instruction.</param>
        internal InstructionType(Rapid rapid, RobSymbolBase rsd)
            : this(null)
        {
            // The chained XML constructor has already set an empty name and return type. These
            // lines replace them with the symbol's values, and m_Arguments stays null so that
            // Arguments loads lazily.
            m_Arguments = null;
            m_Rapid = rapid;
            m_RSD = rsd;
            m_strName = rsd.Name;
            if (rsd.Type == RobSymbolType.Function)
            {
                // Only function symbols carry a return type. For any other symbol the empty string
                // remains, which GetDefinition treats as not a function.
                m_strReturnType = ((Function)rsd).DataType;
            }
        }

        /// <summary>
        /// Creates an InstructionType instance for a routine.
        /// </summary>
        /// <param name="xmlNode">Node containing the instruction, including arguments.</param>
        public InstructionType(XmlNode xmlNode)
        {
            // Initialize members
            m_strReturnType = "";
            // These defaults mean GetDefinition and SetXmlDefinition never see a null name or
            // return type when no node is given.
            m_strName = "";
            // With no node, m_Arguments and m_Rapid both stay null, so Arguments returns null.
            m_Arguments = null;

            // Populate the item array if a top node was specified
            if (xmlNode != null)
            {
                // Add instruction name
                m_strName = xmlNode.Attributes["name"].Value;
                // Add return type of a function
                if (xmlNode.Attributes["return"] != null)
                    m_strReturnType = xmlNode.Attributes["return"].Value;

                // Add mandatory items
                try
                {
                    XmlElement xmlElement;
                    InstructionArgumentType argument, alternative;
                    List<InstructionArgumentType> instructionArgumentArrayList;

                    instructionArgumentArrayList = new List<InstructionArgumentType>();

                    foreach (XmlNode currentnode in xmlNode.ChildNodes)
                    {
                        xmlElement = currentnode as XmlElement;
                        if (xmlElement != null)
                        {
                            argument = new InstructionArgumentType();
                            argument.Name = xmlElement.GetAttribute("name");
                            // An argument is optional only when the attribute is exactly "true";
                            // any other value, or no attribute, means required.
                            argument.Optional = xmlElement.HasAttribute("optional") && xmlElement.GetAttribute("optional") == "true";
                            argument.Type = xmlElement.GetAttribute("type");
                            // A missing or non-numeric number attribute makes Int32.Parse throw,
                            // and the catch below wraps that in a FormatException.
                            argument.Argument = Int32.Parse(xmlElement.GetAttribute("number"));
                            instructionArgumentArrayList.Add(argument);
                            // Nested elements are alternatives of this argument and are added
                            // right after it in the list.
                            foreach (XmlNode nestedarg in currentnode.ChildNodes)
                            {
                                xmlElement = nestedarg as XmlElement;
                                if (xmlElement != null)
                                {
                                    alternative = new InstructionArgumentType();
                                    // Unlike the outer argument, a nested element without a name
                                    // or type attribute throws here, and the catch turns that into
                                    // a FormatException.
                                    alternative.Name = xmlElement.Attributes["name"].Value;
                                    alternative.Optional = xmlElement.HasAttribute("optional") && xmlElement.Attributes["optional"].Value == "true";
                                    alternative.Type = xmlElement.Attributes["type"].Value;
                                    alternative.Argument = Int32.Parse(xmlElement.GetAttribute("number"));
                                    // Nested arguments are alternatives of the argument, numbered after it
                                    argument.Alternative = 1;
                                    // The last list entry is either the parent or the previous
                                    // alternative, so numbering counts up. A parent with nested A
                                    // and B gets 1, A gets 2 and B gets 3.
                                    alternative.Alternative = instructionArgumentArrayList[instructionArgumentArrayList.Count - 1].Alternative + 1;
                                    instructionArgumentArrayList.Add(alternative);
                                }


                            }
                        }
                    }

                    // Transfer it to instance variable
                    m_Arguments = new InstructionArgumentType[instructionArgumentArrayList.Count];
                    {
                        // Copies the list into the array field in the same order.
                        int i = 0;
                        foreach (InstructionArgumentType arg in instructionArgumentArrayList)
                        {
                            m_Arguments[i++] = arg;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any parsing failure aborts construction and wraps the original exception
                    // together with the instruction name.
                    throw new FormatException(GetType().ToString() + "(xmlNode): invalid argument in '" + m_strName + "'", e);
                }
            }
        }

        /// <summary>
        /// Return list of instruction arguments
        /// </summary>
        public virtual InstructionArgumentType[] Arguments
        {
            get
            {
                // A cached array is returned as is, including one built by the XML constructor.
                if (m_Arguments != null)
                {
                    return m_Arguments;
                }
                // Instances built from XML have no Rapid object, so there is nothing to fetch.
                if (m_Rapid == null)
                {
                    return null;
                }
                List<Parameter> arguments;
                InstructionArgumentType[] args = null;

                try
                {
                    // Parameters are fetched by the symbol's Url through the Rapid object.
                    arguments = m_Rapid.GetParameters(m_RSD.Url);

                    args = new InstructionArgumentType[arguments.Count];

                    int argsIndex = 1;
                    int invertedIndex;
                    foreach (Parameter p in arguments)
                    {
                        // Parameters are stored in reverse: with 3 parameters, the first goes to
                        // index 2, the second to 1 and the third to 0.
                        invertedIndex = arguments.Count - argsIndex;
                        args[invertedIndex] = new InstructionArgumentType();
                        args[invertedIndex].Argument = p.ParNum;
                        args[invertedIndex].Name = p.Name;
                        args[invertedIndex].Type = p.DatType;
                        args[invertedIndex].Url = p.Url;
                        // Only a Required value of exactly 1 makes an argument mandatory.
                        args[invertedIndex].Optional = !(p.Required == 1);
                        // The parameter's Mode number is cast straight to ArgumentReferenceType.
                        args[invertedIndex].ReferenceType = (ArgumentReferenceType)p.Mode;
                        if (p.AltNum > 0)
                        {
                            // Alternative stays 0 unless the parameter has a positive AltNum.
                            args[invertedIndex].Alternative = p.AltNum;
                        }

                        argsIndex++;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and the result becomes null.
                    Log.Exception(ex);
                    args = null;
                }

                // Null is also the not-loaded marker, so after a failed fetch the next read of
                // Arguments tries again.
                m_Arguments = args;
                return args;
            }
        }

        /// <summary>
        /// Return instruction name
        /// </summary>
        public virtual string Name
        {
            get
            {
                return m_strName;
            }
        }

        /// <summary>
        /// Returns an InstructionArgumentType given its name. Null if no such argument exists.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public InstructionArgumentType GetArgument(string name)
        {
            foreach (InstructionArgumentType arg in Arguments ?? new InstructionArgumentType[0])
            {
                // Names match case-insensitively, and the first match in Arguments order is
                // returned.
                if (arg.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return arg;
            }

            return null;
        }


        /// <summary>
        /// Fills the given XmlElement with instruction information
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="xmlElement"></param>
        /// <returns></returns>
        public virtual bool SetXmlDefinition(XmlDocument xmlDocument, ref XmlElement xmlElement)
        {
            XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("name");
            xmlAttribute.Value = m_strName;
            xmlElement.Attributes.Append(xmlAttribute);

            // The return attribute is written even when empty, unlike the optional attribute
            // below.
            xmlAttribute = xmlDocument.CreateAttribute("return");
            xmlAttribute.Value = m_strReturnType;
            xmlElement.Attributes.Append(xmlAttribute);

            // Returns false with the name and return attributes already appended.
            if (Arguments == null)
            {
                return false;
            }
            foreach (InstructionArgumentType argument in Arguments)
            {
                try
                {
                    XmlElement xmlChildElement = xmlDocument.CreateElement("Argument");
                    xmlAttribute = xmlDocument.CreateAttribute("name");
                    xmlAttribute.Value = argument.Name;
                    xmlChildElement.Attributes.Append(xmlAttribute);
                    xmlAttribute = xmlDocument.CreateAttribute("type");
                    xmlAttribute.Value = argument.Type;
                    xmlChildElement.Attributes.Append(xmlAttribute);
                    xmlAttribute = xmlDocument.CreateAttribute("number");
                    xmlAttribute.Value = argument.Argument.ToString();
                    xmlChildElement.Attributes.Append(xmlAttribute);
                    if (argument.Optional)
                    {
                        xmlAttribute = xmlDocument.CreateAttribute("optional");
                        xmlAttribute.Value = "true";
                        xmlChildElement.Attributes.Append(xmlAttribute);
                    }

                    xmlElement.AppendChild(xmlChildElement);
                }
                catch (Exception e)
                {
                    // A failure on one argument is logged and that argument is skipped; the method
                    // still returns true.
                    Log.Exception(e);
                }
            }
            return true;
        }


        /// <summary>
        /// Get the argument list in the form: 'Name [Arg1] [\Opt] [\OptArg2] [\OptArg3]'
        /// </summary>
        /// <returns></returns>
        public string GetDefinition()
        {
            string strDefinition = m_strName;
            InstructionArgumentType[] arguments = Arguments ?? new InstructionArgumentType[0];

            // A non-empty return type marks a function, whose arguments go inside parentheses
            // followed by " : " and the type.
            if (m_strReturnType.Length > 0)
            {
                strDefinition += " (";
            }
            else if (arguments.Length > 0)
            {
                strDefinition += " ";
            }

            bool isFirst = true;
            foreach (InstructionArgumentType argument in arguments)
            {
                // An optional argument gets a leading " \" and no comma, while a required argument
                // after the first gets ", ". For "Run" with required A and B, optional C and no
                // return type, the result is "Run A, B \C".
                if (argument.Optional)
                { // Optional arguments are printed with leading \ and no ","
                    strDefinition += " \\";
                }
                else if (!isFirst)
                {
                    strDefinition += ", ";
                }

                isFirst = false;

                strDefinition += argument.Name;
            }

            if (m_strReturnType.Length > 0)
            {
                strDefinition = strDefinition + ") : " + m_strReturnType;
            }
            return strDefinition;
        }

        // Access names
        protected string m_strReturnType;

        /// <summary>
        /// Symbol this instruction was built from; null for instances built from XML.
        /// </summary>
        private RobSymbolBase m_RSD;
        protected string m_strName;
        /// <summary>
        /// Null for instances built from XML, which limits Arguments to the parsed array.
        /// </summary>
        protected Rapid m_Rapid;
        /// <summary>
        /// Volatile, so a thread sees the array most recently cached by another thread; null means
        /// the arguments are not loaded yet.
        /// </summary>
        private volatile InstructionArgumentType[] m_Arguments;
    }

    #endregion
}
