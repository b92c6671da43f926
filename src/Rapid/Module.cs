using DRAVEVIO.Robotics.Paint.Compare;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    /// <summary>
    /// Support member. Do not use!!! 
    /// The Rapid.Module class is a representation of a robot module in RAPID.
    /// </summary>
    /// <remarks>The namespace DRAVEVIO.Robotics.Controllers.RapidDomain contains classes and enumerations
    /// for monitoring and manipulating the RAPID data and program execution of a controller. 
    /// The Rapid.Module class is a representation of a robot module in RAPID.</remarks>
    /// <example>
    /// <para>Get text lines 2 to 5 from "ROBX". </para>
    /// <code>
    /// using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
    /// 
    /// Module mod;
    /// mod = robx.Rapid.GetTask("T_ROB1").GetModule("ROBX");
    /// TextRange r = new TextRange();
    /// RobRetrievalStatus status;
    /// 
    /// //First line is line 1. Use column 1 to start with whole line.
    /// r.Start.Line = 2;
    /// r.Start.Column = 1;
    /// //Use a value greater than the number of characters on the line to get the entire line. 
    /// r.End.Line = 5;
    /// r.End.Column = 200;
    /// 
    /// string text;
    /// text = mod.GetText(ref r, ref status);
    /// 
    /// //If the buffer was full while retrieving the text data,
    /// //increase the buffersize.
    /// if(status == RobRetrievalStatus.BufferFull)
    /// {
    ///   Config cfg = robx.FileSystem.GetFile(rcfg.FileSystem.TemporaryDirectory +
    ///   "system15.cfg");
    ///   Type cfgt = cfg.Document.GetDomain("COMM").GetType("COMM_MO");
    ///   Attribute cfga = cfgt.GetAttribute("Automatic", "BufferSize");
    ///   int size = int.Parse(cfga.Value);
    ///   cfga.Value = ((size * 2).ToString());
    ///   cfg.Save();
    ///   robx.RestartBoot();
    /// }
    /// 
    /// //Print the retrieved text.
    /// Console.WriteLine(text);
    /// </code> 
    /// </example>
    public class Module : RobotClient, IComparable
    {
        /// <summary>
        /// Name and type of one preferred data symbol from a PrefDataTypes reply. Both are set only
        /// by the constructor.
        /// </summary>
        public class DataTypeObject
        {
            public string Name { get; private set; }
            public string Type { get; private set; }

            public DataTypeObject(string name, string type) 
            {
                this.Name = name;
                this.Type = type;
            }

            public override string ToString()
            {
                return String.Format("name {0}, type {1}", this.Name, this.Type);
            }
        }

        /// <summary>
        /// Configuration file paths use the HOME:/ form and are rewritten to the %HOME%/ form
        /// before TranslatePath.
        /// </summary>
        private const string _homePath = "HOME:/";
        private const string _relativeHomePath = "%HOME%/";
        /// <summary>
        /// Non-system modules are saved in this folder under HOME.
        /// </summary>
        private const string _programFolder = "programs";

        /// <summary>
        /// Last change count seen in a reply, set only by UnpackText and SetTextRange.
        /// </summary>
        private ulong m_ChangeCount;

        private Task m_Task;
        internal string m_strName;
        private ModuleType m_Type;
        private FileSystemHelper m_FileSystemHelper;

        private Internal.RobSymbolBase m_RSD;

        /// <summary>
        /// The module URL is the task URL plus "/" and the module name. The file system helper is
        /// the task's own.
        /// </summary>
        internal Module(string module, ModuleType type, Task task, RobotCommunicationProtocol rcp)
            : base(task.Url + "/" + module, rcp)
        {
            m_Type = type;
            m_ChangeCount = 0;
            m_Task = task;
            m_strName = module;
            m_FileSystemHelper = task.FileSystem;
        }

        /// <summary>
        /// Gets the change count.
        /// </summary>
        /// <value>The change count.</value>
        public ulong ChangeCount
        {
            // Queries the controller on every read. "-CC 42" gives 42, while a failed call or any
            // other reply gives 0. The stored m_ChangeCount is neither read nor updated here.
            get
            {
                ulong toRet = 0;
                string responds = string.Empty;

                try
                {
                    this.RCP.Get(this.Url, GetProperty.ChangeCount.ToString(), "", out responds);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }

                if (responds.StartsWith("-CC "))
                    toRet = ulong.Parse(responds.Substring("-CC ".Length));

                return toRet;
            }
        }

        /// <summary>
        /// Gets the Task that the module belongs to.
        /// </summary>
        /// <value>The Task the Module belongs to.</value>
        public Task Task
        {
            get { return m_Task; }
        }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public string Name
        {
            get { return m_strName; }
        }

        internal FileSystemHelper FileSystem
        {
            get { return m_FileSystemHelper; }
        }

        /// <summary>
        /// Gets the attributes of the module.
        /// </summary>
        /// <value>The attributes of the module.</value>
        public ModuleAttributes Attributes
        {
            // Every read is a controller round trip. IsSysMod, IsReadOnly, ToString, Save and
            // GetFullPath all go through it.
            get
            {
                string responds = string.Empty;

                try
                {
                    this.RCP.Get(this.Url, GetProperty.ModInfo.ToString(), "", out responds);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
                    
                // The result should be 6 '0' and '1'
                if (responds.Length != 6)
                    throw new Exception("Controller.IRC5.Rapid.Module::Attributes");

                // Character i sets bit i, so "100001" becomes 1 | 32 = 33. A failed call leaves
                // responds empty, which also throws above.
                int attributes = 0;
                for (int i = 0; i < 6; i++)
                    if (responds[i] == '1')
                        attributes = attributes | 1 << i;

                return (ModuleAttributes)attributes;
            }
        }

        /// <summary>
        /// Returns true if the Module is a system module.
        /// </summary>
        /// <returns><code>true</code> if the module is a system module <code>false</code> is not.</returns>
        public bool IsSysMod()
        {
            return (this.Attributes & ModuleAttributes.SysModule) == ModuleAttributes.SysModule;
        }
 
        /// <summary>
        /// Returns true is the Module is encoded.
        /// </summary>
        /// <returns><code>true</code> if the module is encoded <code>false</code> if it is not.</returns>
        public bool IsEncoded()
        {
            return (this.Attributes & ModuleAttributes.Encoded) == ModuleAttributes.Encoded;
        }

        /// <summary>
        /// Returns true is the module has the "no view" attribute.
        /// </summary>
        /// <returns><code>true</code> if the module has the "no view" attribute <code>false</code> if it is not.</returns>
        public bool IsNoView()
        {
            return (this.Attributes & ModuleAttributes.NoView) == ModuleAttributes.NoView;
        }

        /// <summary>
        /// Returns ture is "no step in" is enabled.
        /// </summary>
        /// <returns><code>true</code> if the "no step in" is enabled <code>false</code> if it is not.</returns>
        public bool IsNoStepIn()
        {
            return (this.Attributes & ModuleAttributes.NoStepIn) == ModuleAttributes.NoStepIn;
        }

        /// <summary>
        /// Returns true if the module has the "view only" flag.
        /// </summary>
        /// <returns><code>true</code> if the module has the "view only" flag <code>false</code> if it is not.</returns>
        public bool IsViewOnly()
        {
            return (this.Attributes & ModuleAttributes.ViewOnly) == ModuleAttributes.ViewOnly;
        }
 
        /// <summary>
        /// Returns true of the module is read only.
        /// </summary>
        /// <returns><code>true</code> if the module is read error <code>false</code> if it is not.</returns>
        public bool IsReadOnly()
        {
            // True when any of Encoded, ViewOnly or ReadOnly is set, not only ReadOnly.
            return ((this.Attributes & (ModuleAttributes.Encoded | ModuleAttributes.ViewOnly | ModuleAttributes.ReadOnly)) != 0);
        }

        /// <summary>
        /// Gets the type of the module.
        /// </summary>
        /// <value>The type of the module.</value>
        public ModuleType Type
        {
            get
            {
                return m_Type;
            }
        }

        /// <summary>
        /// Returns true if the module has been edited and unsaved.
        /// </summary>
        /// <returns><code>true</code> if the module has been edited and unsaved <code>false</code> if it has not.</returns>
        public bool IsChanged
        {
            get 
            {
                // Fetches fresh symbol properties on every read instead of using the cached
                // RobSymbol, so later edits are seen.
                Internal.Module module = Internal.RobSymbolHelper.GetSymbolProperties(this.RCP, this.Url, this.Url) as Internal.Module;
                // A failed lookup reads as unchanged.
                return ((module != null) && (module.Changed > 0));
            }
        }

        private event Handler<Module, ulong> m_TextChanged;

        public event Handler<Module, ulong> TextChanged
        {
            add
            {
                // The module subscribes to its task's TaskChanged only when the first handler is
                // added, and unsubscribes when the last is removed. A module nobody listens to
                // adds no handler to the task.
                if ((m_TextChanged == null) || (m_TextChanged.GetInvocationList().Length < 1))
                {
                    m_TextChanged = (Handler<Module, ulong>)Delegate.Combine(m_TextChanged, value);
                    m_Task.TaskChanged += new Handler<Task, RobotEventData>(m_Task_TaskChanged);
                }
                else
                    m_TextChanged = (Handler<Module, ulong>)Delegate.Combine(m_TextChanged, value);
            }
            remove
            {
                m_TextChanged = (Handler<Module, ulong>)Delegate.Remove(m_TextChanged, value);
                if ((m_TextChanged == null) || (m_TextChanged.GetInvocationList().Length < 1))
                {
                    // A new delegate with the same target and method removes the one added
                    // earlier, because delegates compare by target and method.
                    m_Task.TaskChanged -= new Handler<Task, RobotEventData>(m_Task_TaskChanged);
                }
            }
        }

        void m_Task_TaskChanged(Task sender, RobotEventData data)
        {
            // Only events for this module are raised. "-Type module -Task T_ROB1 -CC 12 -Module
            // MainModule" raises TextChanged with 12 when Name is MainModule, in any letter case.
            if (!data.Data.StartsWith("-Type module"))
                return;

            string pattern = @"-Type (?<Type>\w+) -Task (?<Task>\w+) -CC (?<CC>\d+) -Module (?<Module>\w+)";
            Match m = Regex.Match(data.Data, pattern);
            if (!m.Success)
                return;

            if (!m.Groups["Type"].Value.Equals("module", StringComparison.OrdinalIgnoreCase))
                return;

            if (!m.Groups["Module"].Value.Equals(this.Name, StringComparison.OrdinalIgnoreCase))
                return;

            ulong cc = ulong.Parse(m.Groups["CC"].Value);

            if (m_TextChanged != null)
                m_TextChanged(this, cc);
        }

        /// <summary>
        /// Gets or sets the whole or parts of the data in a module.
        /// The Text is set by setting the property Text to any string.
        /// The set of tet is not by a set of range as it is with GetText.
        /// Only the data within PROC, FUNC, and TRAP are affected. Data and
        /// declaration outside of thos are not affected by the change.
        /// </summary>
        /// <value>The text that the <code>Module</code> contains.</value>
        public string Text
        {
            get
            {
                string responds = string.Empty;

                try
                {
                    this.RCP.Get(this.Url, GetProperty.Text.ToString(), "", out responds);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }

                return UnpackText(responds);
            }
            set
            {
                try
                {
                    // The new text is handed over as a temporary file, and its path is quoted in
                    // the -FilePath argument.
                    DRAVEVIO.Robotics.Paint.IO.FileServices.File tempfile = this.FileSystem.CreateTempFile();                    
                    string fileName = "-FilePath \"" + tempfile.Path + "\"";

                    using (var s = tempfile.GetWriteStream())
                    {
                        System.Diagnostics.Debug.WriteLineIf(s == null, "s is null");

                        if (s == null)
                            return;

                        // Written in code page 1252, so characters outside that code page cannot
                        // be stored as they are.
                        using (var sw = new StreamWriter(s, Encoding.GetEncoding(1252)))
                        {
                            System.Diagnostics.Debug.WriteLineIf(sw == null, "sw is null");

                            if (sw == null)
                                return;

                            sw.Write(value);

                            sw.Flush();
                            s.Flush();
                            sw.Close();
                        }
                        s.Close();
                    }
                    // A fixed 600 ms pause sits between closing the file and asking the controller
                    // to read it.
                    Thread.Sleep(600);

                    string responds = String.Empty;
                    try
                    {
                        // Any status other than RERR_OK throws with the controller's reply and the
                        // module name.
                        if (this.RCP.Set(this.Url, SetProperty.Text.ToString(), fileName, out responds) != (uint)RAPIDErrors.RERR_OK)
                            throw new Exception(this.GetType().ToString() + "::Text{set}: '" + responds + "' in module '" + this.Name + "'");

                        string pattern = @"-CC (?<CC>\d+)";
                        Match m = Regex.Match(responds, pattern);
                        if (m.Success)
                        {
                            ulong cc = ulong.Parse(m.Groups["CC"].Value);
                        }

                    }
                    catch (Exception e)
                    {
                        Log.Exception(e);
                        throw;
                    }
                }
                catch (Exception exc)
                {
                    Log.Exception(exc);
                    throw;
                }
            }
        }                
        
        private string UnpackText(string value)
        {
            string pattern;

            // Every reply must carry "-CC n". The count is stored before the text is taken out,
            // and a reply without it throws FormatException.
            pattern = @"-CC (?<ChangeCount>[\d]+)";
            RegexOptions options = RegexOptions.IgnoreCase;
            Match m = Regex.Match(value, pattern, options);
            if (!m.Success)
            {
                Log.Msg(Log.Severity.Error, this.GetType().ToString() + "::UnpackText(...): Error in regex");
                throw new FormatException(this.GetType().ToString() + "::UnpackText(value='" + value + "') in module '" + this.Name + "'");
            }

            ulong changecount = ulong.Parse(m.Groups["ChangeCount"].Value);
            m_ChangeCount = changecount;

            int index;
            // The text arrives either inline after "-Text;" or as a controller file named in
            // -FilePath "...".
            index = value.IndexOf("-Text;");
            if (index > 0)
            {
                return value.Substring(index + "-Text;".Length);
            }

            index = value.IndexOf("-FilePath \"");
            if (index > 0)
            {
                string filename;
                filename = value.Substring(index + "-FilePath \"".Length);
                // The path ends at the last double quote in the reply.
                filename = filename.Substring(0, filename.LastIndexOf('"'));

                string retText = string.Empty;
                using (Stream fileStream = this.FileSystem.FileServices.Get(filename))
                {
                    using (StreamReader sr = new StreamReader(fileStream))
                    {
                        retText = sr.ReadToEnd();
                        sr.Close();
                    }

                    fileStream.Close();
                }

                // The file is deleted after it is read. A failed delete is only logged, and the
                // text is still returned.
                try
                {
                    this.FileSystem.FileServices.DeleteFile(filename);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }

                // Trailing CR and LF are trimmed only in the file form.
                return retText.TrimEnd('\r', '\n');
            }
            else
            {
                throw new Exception(this.GetType().ToString() + "::UnpackText(value='" + value + "'): Unknown format");
            }
        }

        /// <summary>
        /// Gets the text from text position Start to text position End specified with text range.
        /// </summary>
        /// <param name="range">Specified the text range with position Start and End.</param>
        /// <returns>The text that the <code>Module</code> within the specified range start end end text position contains.</returns>
        public string GetText(ref TextRange range)
        {
            // Throws instead of returning partial text when the controller reports BufferFull. Use
            // the overload that takes a status to accept partial text.
            RobRetrievalStatus status = RobRetrievalStatus.Failed;
            string ret = this.GetText(ref range, ref status);
            if (status == RobRetrievalStatus.BufferFull)
                throw new Exception("RobRetrievalStatus, BufferFull. Not all text will be returned, use RobRetrievalStatus to get all text.");

            return ret;
        }

        /// <summary>
        /// Gets the text from text position Start to text position End specified with text range.
        /// </summary>
        /// <param name="range">Specified the text range with position Start and End.</param>
        /// <param name="status">The status of the retrieval, used to see if not all
        /// text was retrieved due to buffer overflow.</param>
        /// <returns>The text that the <code>Module</code> within the specified range start end end text position contains.</returns>
        public virtual string GetText(ref TextRange range, ref RobRetrievalStatus status)
        {
            // The range is sent as given. On success UnpackGetTextRange overwrites it with the
            // range the controller returned, so the caller sees where retrieval stopped.
            StringBuilder args = new StringBuilder();
            args.Append(" -BegPos ");
            args.Append(range.Start.ToString());
            args.Append(" -EndPos ");
            args.Append(range.End.ToString());

            string responds = string.Empty;

            try
            {
                uint res = this.RCP.Get(this.Url, GetProperty.TextRange.ToString(), args.ToString(), out responds);
                // With a status other than RERR_OK, the raw reply comes back as the text and
                // status is set to Failed.
                if (res != (uint)RAPIDErrors.RERR_OK)
                {
                    status = RobRetrievalStatus.Failed;
                    return responds;
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        
            // If the call threw, responds is still empty and UnpackGetTextRange throws.
            return this.UnpackGetTextRange(responds, ref range, ref status);
        }
        
        private string UnpackGetTextRange(string value, ref TextRange range, ref RobRetrievalStatus status)
        {
            string pattern;

            // A header such as "-Head 2,1;5,200;0;40;" means start 2,1, end 5,200, status 0 and
            // length 40. The text is cut at m.Length, so the header must open the reply. The
            // length field is not compared with the text.
            pattern = @"-Head[ ]+(?<StartLine>\d+),[ ]*(?<StartColumn>\d+);[ ]*(?<EndLine>\d+),[ ]*(?<EndColumn>\d+);[ ]*(?<Status>\d+);[ ]*(?<TextLength>\d+);";
            Match m = Regex.Match(value, pattern);
            if (!m.Success)
            {
                throw new Exception(this.GetType().ToString() + "::UnpackGetTextRange(value='" + value + "')");
            }

            string text = value.Substring(m.Length); 

            range.Start.Line = int.Parse(m.Groups["StartLine"].Value);
            range.Start.Column = int.Parse(m.Groups["StartColumn"].Value);
            range.End.Line = int.Parse(m.Groups["EndLine"].Value);
            range.End.Column = int.Parse(m.Groups["EndColumn"].Value);
            status = (RobRetrievalStatus)int.Parse(m.Groups["Status"].Value);

            return text;
        }

        /// <summary>
        /// Generates a instruction template.
        /// </summary>
        /// <param name="instruction">The instruction, for example "Movej".</param>
        /// <param name="position">Text position.</param>
        /// <returns>If the instruction is known a InstructionTemplate with the instruction
        /// template, for example "movej *, <EXP/Signaldo>, <EXP/Speeddata>, <VAR/Zonedata>, <VAR/Tooldata>\[<EXP/Wobjdata>\];".
        /// </returns>
        public InstructionTemplate GenerateInstructionTemplate(string instruction, TextPosition position)
        {
            StringBuilder args = new StringBuilder();
            args.Append("-Name ");
            args.Append(instruction);
            args.Append(" -Line ");
            args.Append(position.Line.ToString());
            args.Append(" -Col ");
            args.Append(position.Column.ToString());

            string template = string.Empty;
            try
            {
                uint res = this.RCP.Get(this.Url, GetProperty.RulesInstr.ToString(), args.ToString(), out template);
                // A non-OK status, an empty template or a thrown call all give null.
                if (res != (uint)RAPIDErrors.RERR_OK || template.Length < 1)
                    return null;
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return null;
            }

            return new InstructionTemplate(instruction, template);
        }

        /// <summary>
        /// Sends the same request as GenerateInstructionTemplate with -ParNum and -AltNum added,
        /// and gives null on the same conditions.
        /// </summary>
        public InstructionTemplate GetInstructionRules(string instruction, TextPosition position, int parNum, int altNum)
        {
            StringBuilder args = new StringBuilder();
            args.Append("-Name ");
            args.Append(instruction);
            args.Append(" -Line ");
            args.Append(position.Line.ToString());
            args.Append(" -Col ");
            args.Append(position.Column.ToString());
            
            args.Append(" -ParNum ");
            args.Append(parNum.ToString());
            args.Append(" -AltNum ");
            args.Append(altNum.ToString());

            string template = string.Empty;
            try
            {
                uint res = this.RCP.Get(this.Url, GetProperty.RulesInstr.ToString(), args.ToString(), out template);
                if (res != (uint)RAPIDErrors.RERR_OK || template.Length < 1)
                    return null;
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return null;
            }

            return new InstructionTemplate(instruction, template);
        }

        /// <summary>
        /// Generates a keyword template.
        /// </summary>
        /// <param name="keyword">The keyword, for example "TRYNEXT".</param>
        /// <param name="textPosition">Text position.</param>
        /// <returns>A KeywordTemplate.</returns>
        public KeywordTemplate GenerateKeywordTemplate(string keyword, TextPosition textPosition)
        {
            string template = string.Empty;
            // Keywords are matched case-sensitively, and any other keyword gives "<SMT>".
            switch (keyword)
            {
                case "Comment":
                    template = "!";
                    break;
                case "CONNECT":
                    template = "CONNECT <VAR> WITH <ID>;";
                    break;
                case "EXIT":
                    template = "EXIT;";
                    break;
                case "FOR":
                    template = "FOR <ID> FROM <EXP> TO <EXP> DO\n<INDENT>  <SMT>\n<INDENT>ENDFOR";
                    break;
                case "GOTO":
                    template = "GOTO <ID>;";
                    break;
                case "IF":
                    template = "IF <EXP> THEN\n<INDENT>  <SMT>\n<INDENT>ENDIF";
                    break;
                case "Label":
                    template = "<ID>:";
                    break;
                case "RAISE":
                    template = "RAISE;";
                    break;
                case "RETRY":
                    template = "RETRY;";
                    break;
                case "RETURN":
                    template = "RETURN;";
                    break;
                case "TEST":
                    template = "TEST <EXP>\n<INDENT>CASE <EXP>:\n<INDENT>  <SMT>\n<INDENT>ENDTEST";
                    break;
                case "TRYNEXT":
                    template = "TRYNEXT;";
                    break;
                case "WHILE":
                    template = "WHILE <EXP> DO\n<INDENT>  <SMT>\n<INDENT>ENDWHILE";
                    break;
                case ":=":
                    template = "<VAR> := <EXP>;";
                    break;
                case "Compact IF":
                    template = "IF <EXP> <SMT>";
                    break;
                default:
                    template = "<SMT>";
                    break;
            }

            // <INDENT> becomes Column - 1 spaces so that continuation lines line up with the
            // keyword; column 5 gives four spaces. A column of 0 or less makes PadLeft throw.
            return new KeywordTemplate(keyword, template.Replace("<INDENT>", Indent(textPosition.Column - 1)));
        }

        /// <summary>
        /// Insert spaces on a new line
        /// </summary>
        /// <param name="count">number of spaces</param>
        /// <returns></returns>
        private static string Indent(int count)
        {
            // count must not be negative.
            return string.Empty.PadLeft(count);
        }

        /// <summary>
        /// Generates a data template.
        /// </summary>
        /// <param name="dataType">Data type, for example "num".</param>
        /// <param name="position">Text position.</param>
        /// <returns>A DataTemplate.</returns>
        public DataTemplate GenerateDataTemplate(string dataType, TextPosition position)
        {
            StringBuilder args = new StringBuilder();
            args.Append("-Name ");
            args.Append(dataType);
            args.Append(" -Line ");
            args.Append(position.Line.ToString());
            args.Append(" -Col ");
            args.Append(position.Column.ToString());
            args.Append(" -DataType");

            string template = string.Empty;
            try
            {
                this.RCP.Get(this.Url, GetProperty.RulesInstr.ToString(), args.ToString(), out template);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            // Null only when the reply is empty. The status code is not consulted.
            if (template.Length < 1)
                return null;
            else
                return new DataTemplate(dataType, template);
        }

        /// <summary>
        /// Identifies text ranges that can be modified by program pointer motion 
        /// instructions, for example ModPos.
        /// </summary>
        /// <param name="range">Text range that describes the instructions 
        /// or data expressions. Range must be 
        /// within a single routine.</param>        
        /// <returns>The text ranges that are accepted by ModPos parameter Arg1. 
        /// If Range describes a pure data expression the returned array is null.
        /// If Range describes an instruction, but not a motion
        /// instruction, the array contains only Range.
        /// If Range describes a nested motion instruction the array contains 
        /// one or more data expression ranges.
        /// The returned text ranges may also indicate WireDistance expressions.
        /// These expressions may be modified but not by ModPos and requires
        /// special handling.</returns>
        public TextRange[] GetModifyPositionRanges(TextRange range)
        {
            StringBuilder args = new StringBuilder();
            args.Append("-BegPos ");
            args.Append(range.Start.ToString());
            args.Append(" -EndPos ");
            args.Append(range.End.ToString());

            string responds = string.Empty;

            try
            {
                uint res = this.RCP.Get(this.Url, GetProperty.Modpossible.ToString(), args.ToString(), out responds);
                if (res != (uint)RAPIDErrors.RERR_OK)
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            // After a thrown call responds is empty, which unpacks to null.
            return UnpackGetModifyPositionRanges(responds);
        }
        private TextRange[] UnpackGetModifyPositionRanges(string value)
        {
            // Every integer in the reply is taken in order. The first is the count, followed by
            // four per range. "2 10 5 10 20 11 5 11 20" gives 10,5 to 10,20 and 11,5 to 11,20.
            MatchCollection mc = Regex.Matches(value, @"\d+");

            int noelts = -1;
            if (mc.Count > 0)
                noelts = int.Parse(mc[0].Value);

            // A count of 0, or a reply with no numbers, gives null.
            if (noelts <= 0)
                return null;

            TextRange[] ranges = new TextRange[noelts];

            int index = 0;
            for (int i = 1; i < mc.Count; i += 4)
            {
                ranges[index] = new TextRange(
                    new TextPosition(int.Parse(mc[i].Value), int.Parse(mc[i + 1].Value)),
                    new TextPosition(int.Parse(mc[i + 2].Value), int.Parse(mc[i + 3].Value)));
                index++;
            }

            return ranges;
        }

        /// <summary>
        /// Modifies position of target instruction using the current active TCP.
        /// </summary>
        /// <param name="range">Text range that describes the instructions 
        ///or data expressions. Range must be 
        ///within a single routine.</param>
        /// <returns>The status.</returns>
        public uint ModifyPosition(TextRange range)
        {
            // The options are fixed here: -LimitCheck is always sent and -CheckDeActAxes never is.
            bool limitCheckOpt = true;            
            bool deAxesOpt     = false;
            
            StringBuilder args = new StringBuilder();

            args.Append("-BegPos ");
            args.Append(range.Start.ToString());
            args.Append(" -EndPos ");
            args.Append(range.End.ToString());

            if (limitCheckOpt)
            {
            	args.Append(" -LimitCheck");            
            }                                      
            if (deAxesOpt)
            {
            	args.Append(" -CheckDeActAxes");
            }

            string responds;
            // Returns the raw RCP status. The reply text is discarded.
            return this.RCP.Set(this.Url, SetProperty.Modpos.ToString(), args.ToString(), out responds);
        }

        /// <summary>
        /// Gets the module variables
        /// </summary>
        /// <returns></returns>
        public IList<Variable> GetModuleVariables()
        {
            List<Variable> toRetVariables;

            toRetVariables = new List<Variable>();

            StringBuilder args = new StringBuilder();
            // Asks for data symbols in the module body. Only those with Local 0 are returned as
            // Variable.
            args.Append("-Output 15");
            args.Append(" -SymTyp ");
            args.Append((int)SymbolType.Data);

            List<Internal.RobSymbolBase> symbols = Internal.RobSymbolHelper.SearchSymbolsBody(this.RCP, this.Url, args.ToString());
            int local = 0;
            foreach (var item in symbols)
            {
                switch (item.Type)
                {
                    case Internal.RobSymbolType.Constant:
                        local = ((Internal.Constant)item).Local;
                        break;
                    case Internal.RobSymbolType.Variable:
                        local = ((Internal.Variable)item).Local;
                        break;
                    case Internal.RobSymbolType.Persistent:
                        local = ((Internal.Persistent)item).Local;
                        break;
                }

                if (local == 0)
                    toRetVariables.Add(new Variable(this.Task, item));
            }

            return toRetVariables;
        }

        public List<Variable> GetVariables(RobSymbolBase symbol, TextPosition textPos, SymbolType symType, bool recursive)
        {
            List<RobSymbolBase> symbols = new List<RobSymbolBase>();
            List<Variable> variables = new List<Variable>();

            StringBuilder args = new StringBuilder();
            args.Append("-View ");
            args.Append("2");
            args.Append(" -Pos ");
            args.Append(textPos.ToString());
            args.Append(" -URL ");
            // Reading RobSymbol here triggers a controller query on first use.
            args.Append(this.RobSymbol.Url);
            if (recursive)
                args.Append(" -Recursive ");

            args.Append(" -Output ");
            args.Append("15");
            args.Append(" -EqRef ");
            args.Append(" -VarTyp 3");
            args.Append(" -RegExp \"\"");
            args.Append(" -SymTyp ");
            args.Append(((int)symType).ToString());
            args.Append(" -TypURL ");
            args.Append(symbol.GetDataTypeUrl());

            symbols = Internal.RobSymbolHelper.SearchSymbolsBody(this.RCP, this.Url, args.ToString());
            // Keeps symbols whose URL has at most four '/'-separated parts. "a/b/c/d" is kept and
            // "a/b/c/d/e" is not.
            foreach (RobSymbolBase item in symbols)
                if (item.Url.Split('/').Length < 5)
                    variables.Add(new Variable(this.Task, item));

            variables.Sort();

            return variables;
        }
        /// <summary>
        /// Gets the variable with name stored in variableTextRange, including any array index. a="a[1]";
        /// </summary>
        /// <param name="variableTextRange"></param>
        /// <returns></returns>
        public Variable GetVariable(TextRange variableTextRange)
        {
            RobRetrievalStatus status = RobRetrievalStatus.Failed;
            string sVariable = this.GetText(ref variableTextRange, ref status);
            return this.GetVariable(sVariable);
        }

        public Variable GetVariable(string name)
        {
            try
            {
                // The name is appended to the module URL, so an indexed name such as "a[1]" is
                // sent as part of the URL. A thrown call gives null.
                RobSymbolBase sym = RobSymbolHelper.GetSymbolProperties(this.RCP, this.Url, this.Url + "/" + name); 
                if (sym == null)
                    return null;

                return new Variable(this.Task, sym);
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return null;
            }
        }

        /// <summary>
        /// Determines whether the specified System.Module is equal to the current Rapid.Module.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Rapid.Module.</param>
        /// <returns>true if the specified Object is equal to the current Rapid.Module; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Modules are equal by name alone, ignoring case; the task is not compared. Anything
            // that is not a Module is left to the base class.
            Module mod = obj as Module;

            if (mod == null)
                return base.Equals(obj);

            return Name.Equals(mod.Name, StringComparison.OrdinalIgnoreCase);           
        }

        /// <summary>
        /// Returns the ID of the current Module instance, to suit to it when
        /// override Equal.
        /// </summary>
        /// <returns>A hash code for the current Object.</returns>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        #region Text editing

        /// <summary>
        /// Inserts a text. 
        /// </summary>
        /// <param name="replaceMode">if <code>Before</code> the text is inserted before <code>textPosition</code>.
        /// If <code>After</code> the text is inserted after <code>textPosition</code>.</param>
        /// <param name="position">The start position for insertion.</param>
        /// <param name="text">The text that will be inserted.</param>
        /// <param name="queryMode">The mode of the response.</param>
        /// <param name="changeCount">Change Count (CC) attribute of the module after edit.</param>
        /// <returns>The status of response.</returns>
        public uint Insert(RobReplaceMode replaceMode, TextPosition position, string text, RobQueryMode queryMode, out ulong changeCount)
        {
            TextRange range, outer;

            // A position at the very start of a statement targets the whole statement range. Any
            // other position, or a position with no statement, targets an empty range at the
            // position itself.
            RobObject obj = this.GetObject(position, Destination.Statement);
            if (obj == null)
            {
                range = new TextRange(position, position);
            }
            else
            {
                outer = obj.TextRange;
                if (position.Equals(outer.Start))
                {
                    range = outer;
                }
                else
                {
                    range = new TextRange(position, position);
                }
            }

            return SetTextRange(replaceMode, range, text, queryMode, out changeCount);
        }
        
        /// <summary>
        /// Inserts a text.
        /// </summary>
        /// <param name="replaceMode">if <code>Before</code> the text is inserted before <code>textPosition</code>.
        /// If <code>After</code> the text is inserted after <code>textPosition</code>.</param>
        /// <param name="range">The text range for insertion.</param>
        /// <param name="text">The text that will be inserted.</param>
        /// <param name="queryMode">The mode of the response.</param>
        /// <param name="changeCount">Change Count (CC) attribute of the module after edit.</param>
        /// <returns></returns>
        public uint Insert(RobReplaceMode replaceMode, TextRange range, string text, RobQueryMode queryMode, out ulong changeCount)
        {
            return SetTextRange(replaceMode, range, text, queryMode, out changeCount);
        }

        /// <summary>
        /// Deletes a text in the module. The specified text is within the TextRange.
        /// </summary>
        /// <param name="range">The text range for deletion.</param>
        /// <param name="mode">The mode of the response.</param>
        /// <param name="changeCount">Change Count (CC) attribute of the module after edit.</param>
        /// <returns>The status of response.</returns>
        public uint Delete(TextRange range, RobQueryMode mode, out ulong changeCount)
        {
            // Deletion is a Replace with empty text.
            return SetTextRange(RobReplaceMode.ReplaceText, range, "", mode, out changeCount);
        }

        /// <summary>
        /// Replace a text from text position Start to text position End specified with text range.
        /// </summary>
        /// <param name="range">The text range for replacement.</param>
        /// <param name="text">The replacement text.</param>
        /// <param name="mode">The mode of the response.</param>
        /// <param name="changeCount">Change Count (CC) attribute of the module after edit.</param>
        /// <returns>The status of the response.</returns>
        public uint Replace(TextRange range, string text, RobQueryMode mode, out ulong changeCount)
        {
            return SetTextRange( RobReplaceMode.ReplaceText, range, text, mode, out changeCount );
        }

        /// <summary>
        /// Inserts a text within the TextRange. 
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="range">The text range within which the text will be inserted.</param>
        /// <param name="text">The text that will be inserted.</param>
        /// <param name="query_mode">The mode of the response.</param>
        /// <param name="changecount">Change count.</param>
        /// <returns></returns>
        private uint SetTextRange(RobReplaceMode mode, TextRange range, string text, RobQueryMode query_mode, out ulong changecount)
        {
            string responds;

            // Carriage returns are removed before the length is taken, so the length sent matches
            // the text sent. "A;\r\nB;" becomes "A;\nB;", and the arguments end with "-Text 5
            // A;\nB;".
            string unixText = text.Replace("\r", "");

            StringBuilder args = new StringBuilder();
            args.Append("-InsMode ");
            switch (mode)
            {
                case RobReplaceMode.InsertAfter:
                    args.Append("After");
                    break;
                case RobReplaceMode.InsertBefore:
                    args.Append("Before");
                    break;
                case RobReplaceMode.ReplaceText:
                    args.Append("Replace");
                    break;
                // An unknown mode throws before anything is sent to the controller.
                default:
                    throw new ArgumentException(this.GetType().ToString() + "::SetTextRange(..): Unknown InserMode");
            }
            args.Append(" -BegPos ");
            args.Append(range.Start.ToString());
            args.Append(" -EndPos ");
            args.Append(range.End.ToString());

            args.Append(" -QMode ");
            args.Append(query_mode.ToString());

            args.Append(" -Text ");
            args.Append(unixText.Length);
            args.Append(" ");
            args.Append(unixText);

            // changecount stays 0 unless the call returns RERR_OK and the reply starts with "-CC
            // ". Only in that case is m_ChangeCount updated.
            changecount = 0;
            uint ret = this.RCP.Set(this.Url, SetProperty.TextRange.ToString(), args.ToString(), out responds);

            if (ret == (uint)RAPIDErrors.RERR_OK && responds.StartsWith("-CC ") )
            {
                changecount = ulong.Parse( responds.Substring( "-CC ".Length-1) );
                m_ChangeCount = changecount;
            }

            return ret;
        }

        /// <summary>
        /// Synchronizes persistent data in the module(s) of the current Task to a saved programs cleared for NVRAM variables.
        /// Avoids any danger of losing the value of persistents due to loosing connection to the robot flash disk.
        /// </summary>
        public void SynchronizePersistent()
        {            
            string responds;
            // The status and the reply are both discarded.
            this.RCP.Set(this.Url, SetProperty.SyncPers.ToString(), "", out responds);
        }

        /// <summary>
        /// Get synchronisation status of persistent data in the module.
        /// </summary>
        /// <returns><code>true</code> if the persistent synchronisation is done
        /// or the module is encoded in C++ in which case persistent synchronisation
        /// isn't a must anyway</returns>
        public bool GetSyncPersStatus()
        {
            //if it's an encoded module return as if OK
            if ((this.Attributes & ModuleAttributes.Encoded) != 0)
                return true;

            string responds = string.Empty;

            try
            {
                this.RCP.Get(this.Url, GetProperty.SyncPersStatus.ToString(), "", out responds);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
                
            // Only a reply containing "-Status 1" counts as done. No match, or a failed call,
            // gives 0 and so false.
            return this.UnpackGetSyncPersStatus(responds) == 1;
        }        

        private int UnpackGetSyncPersStatus(string value)
        {
            string pattern;

            pattern = @"-Status[ ]+(?<status>\d+)";            
            Match m = Regex.Match(value, pattern);
            if (m.Success)
            {
                return int.Parse(m.Groups["status"].Value);
            }

            return 0;
        }
        #endregion Text editing

        #region validate data
        public uint ValidateData(string url, string dataType, string value, out string result)
        {
            result = string.Empty;
            // Returned unchanged when the call throws.
            uint res = RobReturnCodes.SYS_CTRL_E_UNEXPECTED;
            try
            {
                // The data type and the value go as one argument, separated by a single space.
                res = this.RCP.Get(url, GetProperty.ValidateData.ToString(), dataType + " " + value, out result);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return res;
        }
        #endregion validate data

        public uint Save()
        {
            // Reads the attributes from the controller twice, once in GetFullPath and once in
            // Save(string), before saving.
            return Save(GetFullPath());
        }

        public string GetFullPath()
        {
            Domain sysDomain;
            Configuration.Type taskModType;
            string attrModName, filePath, path;

            // A system module takes its folder from the SYS domain's CAB_TASK_MODULES entry whose
            // ModName matches Name, ignoring case. Only a File value under HOME:/ is used.
            if ((this.Attributes & ModuleAttributes.SysModule) == ModuleAttributes.SysModule)
            {
                sysDomain = this.Task.Rapid.Controller.Configuration.GetDomain("SYS");
                if (sysDomain != null)
                {
                    taskModType = sysDomain.GetType("CAB_TASK_MODULES");
                    if (taskModType != null)
                    {
                        foreach (Configuration.Attribute modAttr in taskModType.Attributes)
                        {
                            attrModName = modAttr.GetValue("ModName");
                            if (!string.IsNullOrEmpty(attrModName) && attrModName.Equals(this.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                filePath = modAttr.GetValue("File");
                                if (!string.IsNullOrEmpty(filePath) && filePath.StartsWith(_homePath))
                                {
                                    // "HOME:/lib/Base.sys" becomes "%HOME%/lib/Base.sys", is
                                    // translated, and is cut at the last '/' to leave the folder.
                                    path = Task.Rapid.Controller.TranslatePath(filePath.Replace( _homePath, _relativeHomePath));

                                    path = path.Substring(0, path.LastIndexOf('/'));
                                    Log.Msg(Log.Severity.Info, this.GetType().ToString() + "::GetFullPath(" + path + ")");
                                    return path;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Other modules use the programs folder under HOME, created if it is missing. The
                // second check lets the method reach the throw below if creation did not take
                // effect.
                string dir = this.Task.Rapid.Controller.TranslatePath(_relativeHomePath + _programFolder);

                if (!this.FileSystem.FileServices.DirectoryExists(dir))
                {
                    this.FileSystem.FileServices.CreateDirectory(dir);
                }

                if (this.FileSystem.FileServices.DirectoryExists(dir))
                {
                    Log.Msg(Log.Severity.Info, this.GetType().ToString() + "::GetFullPath(" + dir + ")");
                    return dir;
                }
            }
            
            // Reached when no matching entry exists, or when the folder cannot be found or
            // created.
            throw new Exception("Path not found!");
        }

        public uint Save(string directory)
        {
            // For directory "D" and Name "Mod1" this sends -File "D/Mod1.mod" -Name Mod1, and a
            // system module gets .sys instead. A trailing '/' on the directory is not doubled.
            StringBuilder args = new StringBuilder();
            args.Append("-File \"");
            args.Append(directory);
            if (!directory.EndsWith("/"))
                args.Append('/');
            args.Append(this.Name);

            if ((this.Attributes & ModuleAttributes.SysModule) != 0)
                args.Append(".sys");
            else
                args.Append(".mod");

            args.Append("\"");

            args.Append(" -Name ");
            args.Append(this.Name);

            string responds;

            // The save is set on the task's URL, not the module's.
            return this.RCP.Set(this.Task.Url, SetProperty.SaveModule.ToString(), args.ToString(), out responds);
        }        

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            // Null and objects that are not modules return -1, so this module sorts first. Modules
            // are ordered by lower-cased name.
            Module mod = obj as Module; 
            if (mod == null)
                return -1;
            return Comparer.Compare(this.Name.ToLower(), mod.Name.ToLower());
        }
        #endregion IComparable Members

        /// <summary>
        /// Gets the object of the specified text position and destination of the object.
        /// </summary>        
        /// <param name="position">The first text position from where the object is get.</param>        
        /// <param name="destination">The destination from the text position start.</param>
        /// <returns>The get object.</returns>
        internal RobObject GetObject(TextPosition position, Destination destination)
        {
            string responds = string.Empty;

            StringBuilder args = new StringBuilder();
            args.Append("-Pos ");
            args.Append(position.ToString());
            args.Append(" -Dest ");
            switch (destination)
            {
                case Destination.Inner:
                    args.Append("Inner");
                    break;
                case Destination.Outer:
                    args.Append("Outer");
                    break;
                case Destination.Outer2:
                    args.Append("Outer2");
                    break;
                case Destination.Before:
                    args.Append("Before");
                    break;
                case Destination.After:
                    args.Append("After");
                    break;
                case Destination.Statement:
                    args.Append("Statement");
                    break;
                // An unknown destination sends "-Dest" with no value after it.
                default:
                    break;
            }
            uint ret;
            try
            {
                ret = this.RCP.Get(this.Url, GetProperty.Object.ToString(), args.ToString(), out responds);
                // The reply is split on single spaces for RobObject. Any failure gives null,
                // including a thrown call.
                if (ret == (uint)RAPIDErrors.RERR_OK)
                    return new RobObject(responds.Split(' '));
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            return null;
        }

        internal DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal.Procedure GetRoutine(TextPosition position)
        {
            string responds = string.Empty;

            StringBuilder args = new StringBuilder();
            args.Append("-Pos ");
            args.Append(position.ToString());

            try
            {
                var resp = this.RCP.Get(this.Url, GetProperty.Routine.ToString(), args.ToString(), out responds);
                // A reply starting with "ERROR" counts as failure even when the status is RERR_OK.
                if ((resp != (uint)RAPIDErrors.RERR_OK) || (responds.StartsWith("ERROR")))
                    return null;
            }
            catch( Exception e)
            {
                Log.Exception(e);
            }

            // If the call threw, responds is empty and UnpackGetSymbol returns null. A symbol of
            // another kind also gives null through the cast.
            return UnpackGetSymbol(responds) as DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal.Procedure;
        }

        /// <summary>
        /// The statements range of the specified text range.
        /// </summary>
        /// <param name="range">The specified text range.</param>
        /// <returns>The range of the statement in text range.</returns>
        public TextRange GetStatementsRange(TextRange range)
        {
            StringBuilder args = new StringBuilder();
            args.Append("-Pos1 ");
            args.Append(range.Start.ToString());
            args.Append(" -Pos2 ");
            args.Append(range.End.ToString());

            string responds = string.Empty;
            try
            {
                uint ret = this.RCP.Get(this.Url, GetProperty.StatementsRange.ToString(), args.ToString(), out responds);
                if (ret != (uint)RAPIDErrors.RERR_OK)
                    return new TextRange();
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            // Failure gives a default TextRange rather than null. A good reply is split on single
            // spaces.
            if (responds.StartsWith("ERROR"))
                return new TextRange();
            return new TextRange(responds.Split(' '));
        }

        /// <summary>
        /// Gets the object children of the specified text range.
        /// </summary>
        /// <param name="textRange">The specified text range.</param>
        /// <returns>The children object.</returns>
        public RobObjectChildren.ObjectChildBase GetObjectChildren(TextRange textRange)
        {
            string responds = string.Empty;

            StringBuilder args = new StringBuilder();
            // The range is sent wrapped in braces.
            args.Append("{");
            args.Append(textRange.ToString());
            args.Append("}");
            try
            {
                this.RCP.Get(this.Url, GetProperty.ObjectChilds.ToString(), args.ToString(), out responds);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return UnpackGetObjectChildren(responds);
        }

        private RobObjectChildren.ObjectChildBase UnpackGetObjectChildren(string value)
        {
            string pattern;
            // Expects a header such as "[1] 12" at the very start, because the rest is taken from
            // offset m.Length. The second number is cast to RobObjectType.
            pattern = @"\[(?<version>\d)\] (?<robObjectType>\d+)";            
            Match m = Regex.Match(value, pattern);
            if (m.Success)
            {
                int version = int.Parse(m.Groups["version"].Value);

                // Only version 1 is understood. Other versions, unknown object types and replies
                // without a header all give RobObjectChildren.None.
                if (version == 1)
                {
                    ObjectChilds children = new ObjectChilds((RobObjectType)int.Parse(m.Groups["robObjectType"].Value));
                    value = value.Substring(m.Length);
                    switch (children.RobObjectType)
                    {
                        case RobObjectType.Module:
                            return new RobObjectChildren.Module(value);
                        case RobObjectType.ConstantDeclaration:
                            return new RobObjectChildren.ConstantDeclaration(value);
                        case RobObjectType.VariableDeclaration:
                            return new RobObjectChildren.VariableDeclaration(value);
                        case RobObjectType.PersistentDeclaration:
                            return new RobObjectChildren.PersistentDeclaration(value);
                        case RobObjectType.FunctionDeclaration:
                            return new RobObjectChildren.FunctionDeclaration(value);
                        case RobObjectType.ProcedureDeclaration:
                            return new RobObjectChildren.ProcedureDeclaration(value);
                        case RobObjectType.TrapDeclaration:
                            return new RobObjectChildren.TrapDeclaration(value);
                        case RobObjectType.RequiredParameter:
                            return new RobObjectChildren.RequiredParameter(value);
                        case RobObjectType.OptionalParameter:
                            return new RobObjectChildren.OptionalParameter(value);
                        case RobObjectType.AlternativeParameter:
                            return new RobObjectChildren.AlternativeParameter(value);
                        case RobObjectType.LabelStatement:
                            return new RobObjectChildren.LabelStatement(value);
                        case RobObjectType.ReturnStatement:
                            return new RobObjectChildren.ReturnStatement(value);
                        case RobObjectType.RaiseStatement:
                            return new RobObjectChildren.RaiseStatement(value);
                        case RobObjectType.ConnectStatement:
                            return new RobObjectChildren.ConnectStatement(value);
                        case RobObjectType.GotoStatement:
                            return new RobObjectChildren.GotoStatement(value);
                        case RobObjectType.AssignmentStatement:
                            return new RobObjectChildren.AssignmentStatement(value);
                        case RobObjectType.IfStatement:
                            return new RobObjectChildren.IfStatement(value);
                        case RobObjectType.CompactIfStatement:
                            return new RobObjectChildren.CompactIfStatement(value);
                        case RobObjectType.WhileStatement:
                            return new RobObjectChildren.WhileStatement(value);
                        case RobObjectType.ForStatement:
                            return new RobObjectChildren.ForStatement(value);
                        case RobObjectType.TestStatement:
                            return new RobObjectChildren.TestStatement(value);
                        case RobObjectType.ProcedureCallStatement:
                            return new RobObjectChildren.ProcedureCallStatement(value);
                        case RobObjectType.ElseifStatementPart:
                            return new RobObjectChildren.ElseifStatementPart(value);
                        case RobObjectType.CaseStatementPart:
                            return new RobObjectChildren.CaseStatementPart(value);
                        case RobObjectType.RequiredArgument:
                            return new RobObjectChildren.RequiredArgument(value);
                        case RobObjectType.OptionalArgument:
                            return new RobObjectChildren.OptionalArgument(value);
                        case RobObjectType.ProcedureEvaluateAndCall:
                            return new RobObjectChildren.ProcedureEvaluateAndCall(value);
                        case RobObjectType.AliasTypeDeclaration:
                            return new RobObjectChildren.AliasTypeDeclaration(value);
                        case RobObjectType.RecordDeclaration:
                            return new RobObjectChildren.RecordDeclaration(value);
                        case RobObjectType.RecordComponentDeclaration:
                            return new RobObjectChildren.RecordComponentDeclaration(value);
                        default:
                            break;
                    }
                }
            }

            // None gets the text without the header only when a version 1 header was found.
            // Otherwise it gets the whole reply.
            return new RobObjectChildren.None(value);
        }

        /// <summary>
        /// Converts a string to a text range.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private TextRange UnpackTextRange(string value)
        {
            string pattern;
            pattern = @"(?<range>\{(?<startLine>\d+),(?<startColumn>\d+),(?<endLine>\d+),(?<endColumn>\d+)\})";
            Match m = Regex.Match(value, pattern);
            if (m.Success)
            {
                return new TextRange(int.Parse(m.Groups["startLine"].Value), int.Parse(m.Groups["startColumn"].Value), int.Parse(m.Groups["endLine"].Value), int.Parse(m.Groups["endColumn"].Value));
            }

            throw new Exception("UnpackTextRange failed due to bad data. value ='" + value + "'");
        }

        /// <summary>
        /// Gets the RapidObject of the module. Used for communication with the modules RCP.
        /// </summary>
        public Internal.Module RobSymbol
        {
            get
            {
                // The symbol is fetched once and cached. If the lookup returns null, it is tried
                // again on the next read.
                if (m_RSD == null)
                    m_RSD = Internal.RobSymbolHelper.GetSymbolProperties(this.RCP, this.Url, this.Url);

                // Null when the cached symbol is not an Internal.Module.
                return m_RSD as Internal.Module; 
            }
        }

        /// <summary>
        /// Gets a list of begin position and end position of every entered statement.
        /// </summary>
        /// <param name="symbolURL"></param>
        /// <param name="type"></param>
        /// <returns>The list of begin position and end positon is a list of text position pair.
        /// The begin position is located before the first character of the statement.
        /// The end position is located after the last character of the statement.
        /// </returns>
        public TextRange[] GetRapidObjectListExt(string symbolURL, ObjectListType type)
        {
            StringBuilder args = new StringBuilder();
            args.Append("-SymUrl ");
            args.Append(symbolURL);
            args.Append(" -Type ");
            switch (type)
            {
                case ObjectListType.Statements:
                    args.Append("Statements");
                    break;
                case ObjectListType.BackwardStatements:
                    args.Append("BackwardStmts");
                    break;
                case ObjectListType.ErrorStatements:
                    args.Append("ErrorStmts");
                    break;
                case ObjectListType.UndoStatements:
                    args.Append("UndoStmts");
                    break;
                case ObjectListType.TypeDecls:
                    args.Append("TypeDecls");
                    break;
                case ObjectListType.DataDecls:
                    args.Append("DataDecls");
                    break;
                case ObjectListType.ParameterDecls:
                    args.Append("ParDecls");
                    break;
                case ObjectListType.RoutineDecls:
                    args.Append("RtnDecls");
                    break;
                case ObjectListType.Attributes:
                    args.Append("Attribs");
                    break;
                default:
                    break;
            }

            string responds = string.Empty;

            try
            {
                this.RCP.Get(this.Url, GetProperty.ObjListExt.ToString(), args.ToString(), out responds);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        
            return UnpackObjectListExt(responds);
        }

        private TextRange[] UnpackObjectListExt(string value)
        {
            string pattern;
            pattern = @"\[(?<version>\d)\]";                
            Match m = Regex.Match(value, pattern);
            if (m.Success)
            {
                int version = int.Parse(m.Groups["version"].Value);

                if (version == 2)
                {
                    // Only version 2 replies are read, with ranges written as
                    // {{startLine,startColumn},{endLine,endColumn}}; {{3,1},{9,7}} gives 3,1 to
                    // 9,7.
                    pattern = @"(?<range>{{(?<startLine>\d+),(?<startColumn>\d+)},{(?<endLine>\d+),(?<endColumn>\d+)}})";
                    MatchCollection ranges = Regex.Matches(value, pattern);
                    if (ranges.Count > 0)
                    {
                        TextRange[] res = new TextRange[ranges.Count];
                        for (int i = 0; i < ranges.Count; i++)
                        {
                            res[i] = new TextRange(int.Parse(ranges[i].Groups["startLine"].Value), int.Parse(ranges[i].Groups["startColumn"].Value), int.Parse(ranges[i].Groups["endLine"].Value), int.Parse(ranges[i].Groups["endColumn"].Value));
                        }
                        return res;
                    }
                }
            }

            // Any other reply gives three empty ranges instead of null, including an empty one
            // after a failed call.
            TextRange[] def = new TextRange[3];
            def[0] = new TextRange();
            def[1] = new TextRange();
            def[2] = new TextRange();
            return def;
        }

        /// <summary>
        /// Gets the routine arguments of a module
        /// </summary>
        /// <param name="position">text position</param>
        /// <param name="number">Number formal parameters</param>
        /// <param name="mark">Search mark for symbols returned in a 'next' call</param>
        /// <returns>
        /// </returns>
        public List<RoutineArgument> GetRoutineArguments(TextPosition position, int number, int mark)
        {
            string responds = string.Empty;

            StringBuilder args = new StringBuilder();
            // Sent as -pos {position} -number n -count mark.
            args.Append("-pos {");
            args.Append(position.ToString());
            args.Append("} -number ");
            args.Append(number);
            args.Append(" -count ");
            args.Append(mark);

            try
            {
                this.RCP.Get( this.Url, GetProperty.RoutineArguments.ToString(), args.ToString(), out responds);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            return UnpackRoutineArguments(responds);
        }

        private List<RoutineArgument> UnpackRoutineArguments(string value)
        {
            List<RoutineArgument> ret = new List<RoutineArgument>();
            //-noelts,all,mark,cc e2[ 1] Val1 num [ 13:11 - 13:13]  0 0 (rest=Val1 num [ 13:11 - 13:13]  0 0 ) 
            string pattern;
            // The header must match exactly, including the spaces around the last two numbers. If
            // it does not, an empty list is returned.
            pattern = @"-noelts,all,mark,cc\s*(?<noelts>\d+),(?<range>\d+),\s*(?<mark>\d+), \s*(?<cc>\d+)\s*\[(?<version>\d+)\]";
            Match m = Regex.Match(value, pattern);
            if (m.Success)
            {
                // Argument tokens start two characters past the first ']', which skips the "] "
                // that closes the version field. Each RoutineArgument reads from index and moves
                // it forward, so the constructors must run in order, one per element.
                string[] parameters = value.Substring(value.IndexOf(']') + 2).Split(' ');
                int index = 0;
                int noelts = int.Parse(m.Groups["noelts"].Value);
                int range = int.Parse(m.Groups["range"].Value);
                int mark = int.Parse(m.Groups["mark"].Value);
                int cc = int.Parse(m.Groups["cc"].Value);
                int version = int.Parse(m.Groups["version"].Value);
                for (int i = 0; i < noelts; i++)
                {
                    ret.Add(new RoutineArgument(version, parameters, ref index));
                }               
            }
            return ret;
        }

        /// <summary>
        /// Search for the specified text from position 1,1 to the end of module.
        /// </summary>
        /// <param name="text"></param>
        /// <returns>The text position where the specified text is first found.
        /// If the text isn't found Line and Column are 0.</returns>
        public TextPosition SearchText(string text)
        {
            return this.SearchText(new TextPosition(1, 1), text);
        }

        /// <summary>
        /// Search for the specified text from the specified position in the module.
        /// </summary>
        /// <param name="range">The specified position where the searching starts from.</param>
        /// <param name="text">The specified text to be searched in the module.</param>
        /// <returns>The text position where the specified text is first found. 
        /// If the text isn't found Line and Column are 0.</returns>
        public TextPosition SearchText(TextPosition range, string text)
        {
            StringBuilder args = new StringBuilder();
            args.Append("-BegPos ");
            args.Append(range.ToString());
            // The search text is sent inside double quotes.
            args.Append(" -Text \"");
            args.Append(text);
            args.Append("\"");

            string responds = string.Empty;

            try
            {
                uint ret = this.RCP.Get(this.Url, GetProperty.SearchText.ToString(), args.ToString(), out responds);
                // A non-OK status gives TextPosition.Empty. A thrown call instead leaves responds
                // empty, and UnpackSearchText throws.
                if (ret != (uint)RAPIDErrors.RERR_OK)
                    return TextPosition.Empty;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return UnpackSearchText(responds);
        }

        private TextPosition UnpackSearchText(string value)
        {
            string pattern;
            pattern = @"(?<line>\d+),(?<column>\d+) -CC (?<cc>\d+)";                
            Match m = Regex.Match(value, pattern);
            if (!m.Success)
            {
                throw new Exception(this.GetType().ToString() + "::UnpackSearchText(value='" + value + "')");
            }

            TextPosition position = new TextPosition();            
            position.Line = int.Parse(m.Groups["line"].Value);
            position.Column = int.Parse(m.Groups["column"].Value);
            int changeCount = int.Parse(m.Groups["cc"].Value);
            
            return position;
        }

        /// <summary>
        /// Support for edit data. Gets the symbol in module.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public RobSymbolBase GetSymbol(TextPosition range)
        {
            string responds = string.Empty;

            StringBuilder args = new StringBuilder();
            args.Append("-Pos ");
            args.Append(range.ToString());

            try
            {
                uint res = this.RCP.Get(this.Url, GetProperty.Symbol.ToString(),  args.ToString(), out responds);
                if (res != (uint)RAPIDErrors.RERR_OK)
                    return null;
            }
            catch (Exception e)
            {
                Log.Exception(e);
                return null;
            }

            return UnpackGetSymbol(responds);
        }

        /// <summary>
        /// Converts a string to a symbol.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private RobSymbolBase UnpackGetSymbol(string value)
        {
            string pattern;

            // Only version 2 payloads, marked "#2;", are parsed. Any other reply gives null, and
            // so does an empty one after a failed call.
            pattern = @"\#(?<version>\d)\;";                
            Match m = Regex.Match(value, pattern);
            if (m.Success)
            {
                int version = int.Parse(m.Groups["version"].Value);

                if (version == 2)
                {
                    string[] symbol_data;
                    int index = 0;
                    // The fields start after the first ';', which closes the version marker. Each
                    // field is consumed in order through the shared index.
                    symbol_data = value.Substring(value.IndexOf(';') + 1).Split(';');
                    //#2;e2[-1][3];e2[ 3] Sym2 num [ 13:5 - 13:11]  0 0 num ;2;1;e6[ 1] RETRY * Statement construct outside of an errorhandler. [ 15:13 - 15:18] 0;
                    RobSymbolBase ret = Internal.RobSymbolFactory.Create(symbol_data, version, ref index);
                    // The payload ends with ';', so splitting leaves an empty last element. "a;b;"
                    // gives three elements, and the factory must stop at index 2; stopping
                    // anywhere else throws.
                    if ((symbol_data.Length - 1) != index)
                        throw new Exception(typeof(Internal.RobSymbolFactory) + "::RobSymbolBase(...): Not all data has been processed!");
                    return ret;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets Subsymbols position
        /// </summary>
        /// <param name="symbolUrl">Symbol url</param>
        /// <returns>Symbol positions</returns>
        public TextRange[] GetSymbolDecl(string symbolUrl)
        {
            string responds = string.Empty;

            // A leading '/' is removed before the URL is sent.
            if (symbolUrl.StartsWith("/"))
                symbolUrl = symbolUrl.Substring(1);

            try
            {
                this.RCP.Get(this.Url, GetProperty.SymbolDecl.ToString(), symbolUrl, out responds);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return UnpackSymbolDecl(responds);
        }

        private TextRange[] UnpackSymbolDecl(string value)
        {
            // Each range is four space-separated numbers, so "4 1 12 7" gives 4,1 to 12,7.
            MatchCollection ranges = Regex.Matches(value, @"(?<startLine>\d+) (?<startCol>\d+) (?<endLine>\d+) (?<endCol>\d+)");
            if (ranges.Count > 0)
            {
                TextRange[] res = new TextRange[ranges.Count];
                for (int i = 0; i < ranges.Count; i++)
                {
                    res[i] = new TextRange(int.Parse(ranges[i].Groups["startLine"].Value), int.Parse(ranges[i].Groups["startCol"].Value), int.Parse(ranges[i].Groups["endLine"].Value), int.Parse(ranges[i].Groups["endCol"].Value));
                }
                return res;
            }
            else
            {
                // When nothing matches, two empty ranges are returned, so index 0 can still be
                // read, as the TextRange property does.
                TextRange[] res = new TextRange[2];
                res[0] = new TextRange();
                res[1] = new TextRange();
                return res;
            }
        }

        /// <summary>
        /// Copies text within the given range and saves it in the paste buffer. The copied text
        /// should then be pasted using the function RobCmpPasteFromBufferA (typically
        /// nested for debugging reasons).
        /// Warning! DONT USE UNLESS YOU ARE SURE OF WHAT U'RE DOING!!
        /// </summary>
        /// <param name="range">Description of text to copy. The range must satisfy the 
        /// rules of RobCmpModifyPosRangesA.</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public uint CopyToBuffer(TextRange range)
        {
            StringBuilder args = new StringBuilder();                        
            args.Append(" -BegPos ");
            args.Append(range.Start.ToString());
            args.Append(" -EndPos ");
            args.Append(range.End.ToString());
            
            string responds;
            return this.RCP.Set(this.Url, SetProperty.CopyToBuffer.ToString(), args.ToString(), out responds);
        }

        /// <summary>
        /// Pastes the pasted buffer at the specified position(s). If the buffer holds text several locations may be specified, otherwise not.
        /// Pasting text with line numbers should fail, i.e. all range.end.line should be equal to range.start.line.
        /// If replaceMode is Before then range.end.line must be equal to range.start.line - 1 and 
        /// range.end.column must be equal to range.start.column - 1.
        /// Warning! DONT USE UNLESS YOU ARE SURE OF WHAT U'RE DOING!!
        /// </summary>
        /// <param name="range">Description of the insert position(s). The range must satisfy the rules of RobCmpPasteRangesA.</param>
        /// <param name="robReplaceMode">InsertBefore means that the text is inserted at nPos directly before “nPos”. 
        ///     InsertAfter means that the text is inserted at nPos directly after “nPos”.
        ///     ReplaceText means that the text in the range [nPos, last position] is replaced by the buffer</param>
        /// <param name="robQueryMode">
        /// RobCmpLimitPromptQueryNoticeA	    
        /// 0x0100               256	
        /// Prompted a limit violationn break notice 	 		    	 
        /// RobCmpAreYourSureYouWantToProceedQueryNoticeA
        /// 0x0200    512						
        /// Prompted an “Areyou sure to proceed” notice
        /// </param>         
        /// <param name="pNewModuleName">new module name</param>
        /// <param name="pCC">change count</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public uint PasteFromBuffer(TextRange range, RobReplaceMode robReplaceMode, RobQueryMode robQueryMode, out string pNewModuleName, out ulong pCC)
        {

            // InsertBefore is sent as a Replace of an empty range that ends one column before
            // Start on the same line. A start of 10,5 gives an end of 10,4.
            if (robReplaceMode == RobReplaceMode.InsertBefore)
            {
                range.End.Line = range.Start.Line;                
                range.End.Column = range.Start.Column - 1;                
                robReplaceMode = RobReplaceMode.ReplaceText;
            }

            StringBuilder args = new StringBuilder();            

            args.Append("-InsMode ");
            switch (robReplaceMode)
            {
                case RobReplaceMode.InsertAfter:
                    args.Append("After");
                    break;
                case RobReplaceMode.InsertBefore:
                    args.Append("Before");                                        
                    break;
                case RobReplaceMode.ReplaceText:
                    args.Append("Replace");
                    break;
                default:
                    throw new ArgumentException(this.GetType().ToString() + "::PasteFromBuffer(..): Unknown InserMode");
            }

            args.Append(" -BegPos ");
            args.Append(range.Start.ToString());
            args.Append(" -EndPos ");
            args.Append(range.End.ToString());
            
            args.Append(" -QMode ");
            args.Append(robQueryMode.ToString());

            string responds;
            uint ret = this.RCP.Set(this.Url, SetProperty.PasteFromBuffer.ToString(), args.ToString(), out responds);

            // The outputs keep 0 and an empty name unless the paste returns RERR_OK.
            pCC = 0;
            pNewModuleName = string.Empty;
                        
            if (ret == (uint)RAPIDErrors.RERR_OK)
            {
                this.UnpackSetText(responds, out pNewModuleName, out pCC);
            }

            return ret;
        }

        /// <summary>
        /// "-CC 5 -NewModuleName MainModule" gives cc 5 and module "MainModule". A field that is
        /// missing keeps its default of 0 or an empty string.
        /// </summary>
        private void UnpackSetText(string value, out string module, out ulong cc)
        {
            string pattern;
            cc = 0;
            module = string.Empty;
            //-CC 5 -NewModuleName MainModule             

            RegexOptions options = RegexOptions.IgnoreCase;

            pattern = @"-CC (?<cc>\d+)";                
            Match m = Regex.Match(value, pattern, options);
            if (m.Success)
            {
                cc = ulong.Parse(m.Groups["cc"].Value);
            }

            pattern = @"-NewModuleName (?<module>\w+)";
            m = Regex.Match(value, pattern, options);
            if (m.Success)
            {
                module = m.Groups["module"].Value;
            }

        }

        ///<summary>
        /// Validates a value against a data type.
        ///</summary>
        /// <param name="dataType">Name of data type</param>        
        /// <param name="value">Value that will be validated against the data type.</param>        
        /// <returns>The status of response.</returns>
        public uint ValidateData(string dataType, string value)
        {
            string responds = string.Empty;
            try
            {
                return this.RCP.Get(this.Url, GetProperty.ValidateData.ToString(), dataType + " " + value, out responds);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            // Reached only when the call throws.
            return RobReturnCodes.SYS_CTRL_E_FAIL;
        }

        /// <summary>
        /// Gets the main procedure name. The this string is not guaranted to follow the procedures or indeed exist.
        /// </summary>
        /// <returns>the mainroutinename</returns>
        public string GetMainProcName()
        {
            // Name "Paint" gives "mainPaint".
            return "main" + this.Name;
        }

        /// <summary>
        /// Gets the routines of the module.
        /// </summary>
        /// <param name="symbolType">routine , *, RapidDomain.SymbolType.Proc, RapidDomain.SymbolType.Func, RapidDomain.SymbolType.Trap</param>        
        /// <returns>The routines in a list of RobSymbolBase</returns>
        public List<RobSymbolBase> GetRoutines(SymbolType symbolType)
        {
            // Uses the task's RCP with the module URL, and sorts the result before returning it.
            List<Internal.RobSymbolBase> routines = Internal.RobSymbolHelper.SearchSymbolsByRegularExpression(this.m_Task.RCP, this.Url, true, Internal.RobSymbolSearchOutput.All, "", Internal.RobSymbolSearchMethod.Scope, string.Empty, symbolType);
            routines.Sort();
            return routines;
        }

        /// <summary>
        /// Gets a system generated unique name for variables 
        /// </summary>
        /// <param name="symbolType"></param>
        /// <returns></returns>
        public string GetDefaultName(SymbolType symbolType)
        {
            string name = symbolType.ToString();

            // Every symbol whose name starts with the enum name is listed, including names without
            // a number.
            List<Internal.RobSymbolBase> symbols = this.SearchSymbolsBodyByRegExp("^" + name + ".*");

            List<string> names = new List<string>();

            foreach (Internal.RobSymbolBase symbol in symbols)
                names.Add(symbol.Name);

            // Picks the smallest i from 1 whose name is free. With n matching names, 1 to n+1
            // always holds a free one: existing X1 and X3 give X2, and X1 and X2 give X3.
            int i = 1;
            for (; i < names.Count + 1; i++)
            {
                if (names.IndexOf(name + i.ToString()) == -1)
                    break;
            }

            return name + i.ToString();
        }

        private List<Internal.RobSymbolBase> SearchSymbolsBodyByRegExp(string regExp)
        {
            List<Internal.RobSymbolBase> symbols = new List<Internal.RobSymbolBase>();

            StringBuilder args = new StringBuilder();
            args.Append(" -Recursive ");
            args.Append(" -Output ");
            args.Append("15");
            args.Append(" -EqRef ");
            args.Append(" -VarTyp 3");
            args.Append(" -RegExp \"" + regExp + "\"");

            symbols = Internal.RobSymbolHelper.SearchSymbolsBody(this.RCP, this.Url, args.ToString());
            symbols.Sort();

            return symbols;
        }

        /// <summary>
        /// Gets the text range for the entire module.
        /// </summary>
        public TextRange TextRange
        {
            get 
            { 
                // The first read costs two controller round trips, one for RobSymbol and one for
                // the declaration.
                TextRange[] decl = this.GetSymbolDecl(this.RobSymbol.Url);
                return decl[0];
            }
        }

        internal List<DataTypeObject> GetPrefDataTypes(string instr, string param)
        {
            List<DataTypeObject> ret = new List<DataTypeObject>();
            StringBuilder sb;
            string responds = string.Empty;
            int mark = 0;
            uint status = 0;
            bool all;

            // Pages through the controller's list. Each request starts at mark, and mark grows by
            // the count just received, so 49 entries on the first page make the next request start
            // at 49. Paging stops when the all flag is 1, when the reply cannot be parsed, or when
            // the status is not RERR_OK. Entries already gathered are kept.
            do
            {
                sb = new StringBuilder();
                //-noelts,all,mark,cc 49,0, 49, 27    2[ 1] Sym1 tooldata [ 10:7 - 10:10]  1 0 [1,[[0,0,0],[1,0,0,0]],[[0,0,0],[1,0,0,0]],0,[0,0,0,0]] ;1[ 1] Sym1 tooldata [ 11:5 - 11:8]  1 0 [1,[[0,0,0],[1,0,0,0]],[[0,0,0],[1,0,0,0]],0,[0,0,0,0]]
                sb.Append(String.Format("-mark {0} -noelts -1", mark));
                sb.Append(" -instr ");
                sb.Append( instr );
                sb.Append(" -param ");
                sb.Append( param );

                status = this.RCP.Get(this.Url, GetProperty.PrefDataTypes.ToString(), sb.ToString(), out responds);
                if( status != (uint)RAPIDErrors.RERR_OK )
                    break;

                string noelts;
                string allText, markText;
                List<DataTypeObject> dtList = UnpackPreferableDataTypes(responds, out noelts, out allText, out markText);

                if (dtList != null)
                {
                    mark += int.Parse(noelts);
                    all = int.Parse(allText) == 1;
                    ret.AddRange( dtList );
                }
                else
                    all = true;

            }
            while (!all);

            return ret;
        }

        private List<DataTypeObject> UnpackPreferableDataTypes(string value, out string noelts, out string all, out string mark)
        {
            List<DataTypeObject> ret = new List<DataTypeObject>();
            noelts = "0";
            all = "0";
            mark = "0";

            // A null return tells GetPrefDataTypes to stop paging.
            if (value == null || !value.StartsWith("-noelts,all,mark,cc"))
                return null;

            // The paging header and the entries are split at the first tab.
            int index = value.IndexOf('\t');
            string flags = value.Substring(0, index);
            string body = value.Substring(index + 1);

            // The counts come after the first space, as in "-noelts,all,mark,cc 49,0, 49, 27".
            // Splitting " 49,0, 49, 27" on commas and trimming gives noelts 49, all 0 and mark 49.
            index = flags.IndexOf(' ');
            flags = flags.Substring(index, flags.Length - index);
            string[] param = flags.Split(',');
            noelts = param[0].Trim();
            all = param[1].Trim();
            mark = param[2].Trim();
            string cc = param[3].Trim();

            //-name Sym1 -type tooldata
            index = 0;
            int end = 0;
            string name = string.Empty;
            string type = string.Empty;
            string nameStr = "-name";
            string typeStr = "-type";
            // Each entry has the form "-name X -type Y". Each length subtracts the other tag's
            // length, which works only because "-name" and "-type" are both five characters. For
            // the body "-name Sym1 -type tooldata": end is 10 and the name is Substring(5, 5) = "
            // Sym1", trimmed to "Sym1". Then end becomes -2 and is set to 25, and the type is
            // Substring(16, 9), trimmed to "tooldata".
            for (int i = 0; i < int.Parse(noelts); i++)
            {
                index = body.IndexOf( nameStr, index);
                end = body.IndexOf( typeStr, index) - 1;
                name = body.Substring(index + nameStr.Length, end - typeStr.Length - index).Trim();

                index = end;
                index = body.IndexOf(typeStr, index);
                end = body.IndexOf(nameStr, index) - 1;
                // IndexOf gives -1 when no "-name" follows, so end is -2 only on the last entry,
                // which then runs to the end of the body.
                if(end == -2)
                    end = body.Length;
                type = body.Substring(index + typeStr.Length, end - nameStr.Length - index).Trim();
                ret.Add(new DataTypeObject(name, type));
                index = end; 
            }                                    

            return ret;
        }


        /// <summary>
        /// Gets the name of this module. 
        /// </summary>
        /// <returns>The name of this module.</returns>
        public override string ToString()
        {
            // Asks the controller for the attributes, and throws when the reply is not six
            // characters long.
            return Name + " attr: " + Attributes.ToString();
        }
    }
}
