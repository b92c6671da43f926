/*
 * Builds an instruction template from a name and an argument description string. The header's
 * version and argument count decide how many " #"-separated parts become
 * InstructionTemplateArgument objects. ToString writes the instruction text back out from those
 * arguments. Lookups, SetArgument and RemoveOptionalArgument match arguments by name, ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    public class InstructionTemplate : Template
    {
        private List<InstructionTemplateArgument> m_lstArguments;

        /// <summary>
        /// The header is parsed first, and only its version and argument count are used here. Part
        /// 0 of the " #" split is the header text, and argument i comes from part i+1, so the
        /// string needs at least numargs+1 parts. If the header does not match, numargs stays 0 and
        /// the template has no arguments.
        /// </summary>
        internal InstructionTemplate(string instruction, string arguments)
            : base()
        {
            _name = instruction;
            m_lstArguments = new List<InstructionTemplateArgument>();

            int nVersion = 0;
            int nNumArgs = 0;
            int nMark = 0;
            bool bLast = false;
            int nSelpar = 0;
            UnpackRulesArgsHeader(arguments, ref nVersion, ref nNumArgs, ref nMark, ref bLast, ref nSelpar);

            string[] parts = Regex.Split(arguments, " #");
            if (parts.Length < 1)
            {
                Log.Msg(Log.Severity.Error, GetType().ToString() + "InstructionTemplate(instruction='" + instruction + "', arguments='" + arguments + "'");
                return;
            }

            for (int i = 0; i < nNumArgs; i++)
            {
                m_lstArguments.Add(new InstructionTemplateArgument(this, nVersion, parts[i + 1]));
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<InstructionTemplateArgument> Arguments
        {
            get
            {
                return m_lstArguments.AsReadOnly();
            }
        }

        /// <summary>
        /// Version, argument count and selpar are reset to 0 before matching, but mark and last
        /// keep the caller's values when there is no match. For example, "[2] 0 {3} {0} {1} #"
        /// gives version 2, selpar 0, 3 arguments, mark 0 and last true. The match may start
        /// anywhere in the string.
        /// </summary>
        private void UnpackRulesArgsHeader(string str, ref int version, ref int numargs, ref int mark, ref bool last, ref int selpar)
        {
            numargs = 0;
            selpar = 0;
            version = 0;
            Match match = Regex.Match(str, @"\[(?<version>\d+)] (?<selpar>\d+) {(?<numargs>\d+)} {(?<mark>\d+)} {(?<last>\d+)} #");
            if (match.Success)
            {
                version = Int32.Parse(match.Groups["version"].Value);
                selpar = Int32.Parse(match.Groups["selpar"].Value);
                numargs = Int32.Parse(match.Groups["numargs"].Value);
                mark = Int32.Parse(match.Groups["mark"].Value);
                last = Int32.Parse(match.Groups["last"].Value) == 1 ? true : false;
            }
        }

        /// <summary>
        /// A comma goes before every argument after the first unless that argument is optional.
        /// Optional text starts with a backslash and is appended directly. For example, required A,
        /// optional B with value x, then required C give "Name A\B:=x,C".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Name);
            sb.Append(" ");

            bool first = true;
            foreach (InstructionTemplateArgument arg in m_lstArguments)
            {
                if (!first)
                    if (!arg.Optional)
                        sb.Append(",");
                first = false;
                sb.Append(arg.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the first name match is updated, and only its symbol name changes. Returns false
        /// when no argument has that name.
        /// </summary>
        public bool SetArgument(string argument, string value)
        {
            foreach (InstructionTemplateArgument arg in m_lstArguments)
            {
                if (arg.ArgumentName.Equals(argument, StringComparison.OrdinalIgnoreCase))
                {
                    arg.ArgumentSymbolName = value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A missing argument and an argument with an empty symbol name both return String.Empty.
        /// </summary>
        public string GetArgument(string argument)
        {
            foreach (InstructionTemplateArgument arg in m_lstArguments)
            {
                if (arg.ArgumentName.Equals(argument, StringComparison.OrdinalIgnoreCase))
                {
                    return arg.ArgumentSymbolName;
                }
            }
            return String.Empty;
        }

        public InstructionTemplateArgument GetInstructionTemplateArgument(string argument)
        {
            foreach (InstructionTemplateArgument arg in m_lstArguments)
            {
                if (arg.ArgumentName.Equals(argument, StringComparison.OrdinalIgnoreCase))
                {
                    return arg;
                }
            }
            return null;
        }

        /// <summary>
        /// Returning right after Remove keeps the foreach from continuing over a list it has just
        /// changed. An argument with the name that is required is skipped, so the method returns
        /// false for it.
        /// </summary>
        public bool RemoveOptionalArgument(string argumentName)
        {
            foreach (InstructionTemplateArgument arg in m_lstArguments)
            {
                if (arg.ArgumentName.Equals(argumentName, StringComparison.OrdinalIgnoreCase) && arg.Optional)
                {
                    m_lstArguments.Remove(arg);
                    return true;
                }
            }
            return false;
        }
    }
}
