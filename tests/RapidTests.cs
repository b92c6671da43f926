using DRAVEVIO.Robotics.Paint.Controller.IRC5;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Transport;
using VirtualController;

namespace Robotics.Tests
{
    [Collection("VirtualController")]
    public class RapidTests
    {
        private readonly VirtualControllerFixture _vc;

        public RapidTests(VirtualControllerFixture vc)
        {
            _vc = vc;
        }

        private Module MainModule(Controller controller)
        {
            return controller.Rapid.GetTask("T_ROB1").GetModule("MainModule");
        }

        [Fact]
        public void TasksAndTheirModulesAreListed()
        {
            Rapid rapid = _vc.Connect().Rapid;
            Assert.Equal(new[] { "T_ROB1" }, rapid.Tasks.Select(t => t.Name));
            Assert.Equal("T_ROB1", rapid.DefaultTask.Name);
            DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Task task = rapid.GetTask("t_rob1");
            Assert.Same(rapid.DefaultTask, task);
            Assert.Equal(new[] { "MainModule", "user" }, task.Modules.Select(m => m.Name));
            Assert.Equal(ModuleType.Program, task.GetModule("MainModule").Type);
            Assert.Equal(ModuleType.System, task.GetModule("USER").Type);
            Assert.Null(task.GetModule("NoSuchModule"));
        }

        [Fact]
        public void DataTypesHaveTheirComponentsAndAliasesTheirBase()
        {
            Rapid rapid = _vc.Connect().Rapid;
            DataType pos = rapid.DataTypes["pos"];
            Assert.Equal(new[] { "x", "y", "z" }, Enumerable.Range(0, pos.Count).Select(i => pos[i]));
            Assert.Equal("num", pos.GetTypeName(0));
            Assert.Equal("pose : [trans:pos : [x:num, y:num, z:num], rot:orient : [q1:num, q2:num, q3:num, q4:num]]", rapid.DataTypes["pose"].GetDefinition(true));
            Assert.Equal("dionum : num", rapid.DataTypes["dionum"].GetDefinition(true));
            DataType robtarget = rapid.GetDataType("RAPID/robtarget");
            Assert.Equal("robtarget", robtarget.Name);
            Assert.Equal("confdata", robtarget.GetTypeName(2));
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            System.Xml.XmlElement element = xml.CreateElement("DataType");
            Assert.True(rapid.GetDataType("RAPID/nosuchtype").SetXmlDefinition(xml, ref element));
        }

        [Fact]
        public void InstructionTypesHaveTheirArguments()
        {
            Rapid rapid = _vc.Connect().Rapid;
            InstructionType moveJ = rapid.InstructionTypes["movej"];
            Assert.Equal(new[] { "ToPoint", "Speed", "Zone", "Tool", "WObj" }, moveJ.Arguments.Select(a => a.Name));
            Assert.Equal("robtarget", moveJ.GetArgument("ToPoint").Type);
            Assert.True(moveJ.GetArgument("WObj").Optional);
            Assert.False(moveJ.GetArgument("Speed").Optional);
            Assert.Equal(new[] { "String", "Num", "Bool", "Pos" }, rapid.InstructionTypes["tpwrite"].Arguments.Select(a => a.Name));

            InstructionType[] own = rapid.DefaultTask.GetInstructionTypes();
            Assert.Equal(new[] { "main", "paint", "double", "onAlarm" }, own.Select(i => i.Name));
            InstructionType paint = own[1];
            Assert.Equal(new[] { "layers", "fast" }, paint.Arguments.Select(a => a.Name));
            Assert.True(paint.Arguments[1].Optional);

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement element = doc.CreateElement("Instruction");
            Assert.True(own[2].SetXmlDefinition(doc, ref element));
            Assert.Equal("double (x) : num", new InstructionType(element).GetDefinition());
            doc.LoadXml("<I name=\"Gun\"><A name=\"On\" type=\"switch\" number=\"1\"><A name=\"Off\" type=\"switch\" number=\"1\"/></A></I>");
            Assert.Equal(new[] { 1, 2 }, new InstructionType(doc.DocumentElement).Arguments.Select(a => a.Alternative));
            doc.LoadXml("<I name=\"Gun\"><A name=\"On\" type=\"switch\"/></I>");
            Assert.Throws<FormatException>(() => new InstructionType(doc.DocumentElement));
            Assert.Null(new InstructionType((System.Xml.XmlNode)null).GetArgument("x"));
        }

        [Fact]
        public void ModuleSymbolsAreReadFromTheText()
        {
            Module module = MainModule(_vc.Connect());
            IList<Variable> variables = module.GetModuleVariables();
            Assert.Equal(new[] { "counter", "ready", "message", "maxCount", "speeds", "home", "gun" }, variables.Select(v => v.Name));
            Variable speeds = module.GetVariable("speeds");
            Assert.Equal("num", speeds.Type);
            Assert.True(speeds.IsArray);
            Assert.Equal(new[] { 3 }, speeds.Dimensions);
            Assert.Equal("Persistent", module.GetVariable("message").DefinitionType.ToString());
            Assert.Equal("Variable", module.GetVariable("message").RobSymbol.GetType("VAR").ToString());
            Assert.Contains(module.GetVariable("COUNTER"), new HashSet<Variable>(variables));

            List<Variable> nums = module.GetVariables(variables[0].RobSymbol, new TextPosition(12, 9), SymbolType.Data, false);
            Assert.Equal(new[] { "answer", "counter", "hidden", "layerCount", "maxCount", "reg1", "reg2", "speeds" }, nums.Select(v => v.Name));
            Assert.Equal(new[] { "double", "main", "onAlarm", "paint" }, module.GetRoutines(SymbolType.Routine).Select(r => r.Name));
            Assert.Equal("Variable1", module.GetDefaultName(SymbolType.Variable));

            Assert.EndsWith("/MainModule.mod", module.RobSymbol.FileName);
            Assert.Equal(new TextRange(1, 1, 30, 9).ToString(), module.TextRange.ToString());
            Assert.Equal(ModuleAttributes.None, module.Attributes);
            Assert.Equal(ModuleAttributes.SysModule, module.Task.GetModule("user").Attributes);
            Assert.False(module.Task.GetModule("user").IsChanged);
        }

        [Fact]
        public void AtomicValuesAreReadAndWritten()
        {
            Controller controller = _vc.Connect();
            Module module = MainModule(controller);
            Variable counter = module.GetVariable("counter");
            Variable message = controller.Rapid.GetVariable("message");
            Variable ready = module.GetModuleVariables().Single(v => v.Name == "ready");
            Assert.Equal("0", counter.Value);
            Assert.Equal("\"Hello\"", message.Value);
            Assert.Equal("FALSE", ready.Value);

            counter.Value = "7";
            message.Value = "\"Good bye\"";
            ready.Value = "TRUE";
            Assert.Equal("7", counter.Value);
            Assert.Equal("\"Good bye\"", message.Value);
            Assert.Equal("TRUE", ready.Value);
            Assert.Equal("7", controller.Rapid.GetValue("RAPID/T_ROB1/MainModule/counter"));
            Assert.Equal(0x00048000u, controller.Rapid.SetValue("RAPID/T_ROB1/MainModule/counter", "0"));
            Assert.Equal("0", counter.Value);
            message.Value = "\"Hello\"";
            ready.Value = "FALSE";
        }

        [Fact]
        public void ArrayItemsAreReadAndWritten()
        {
            Variable speeds = MainModule(_vc.Connect()).GetVariable("speeds");
            Assert.Equal("[100,200,300]", speeds.Value);
            Assert.Equal("200", speeds[1].Value);
            int[] second = { 1 };
            Assert.Equal("200", speeds[second].Value);
            Assert.Equal("200", speeds[second].Value);
            speeds[1].Value = "250";
            Assert.Equal("250", speeds[1].Value);
            Assert.Equal("[100,250,300]", speeds.Value);
            speeds[1].Value = "200";
        }

        [Fact]
        public void RecordsAreReadAndWrittenByComponent()
        {
            Controller controller = _vc.Connect();
            Variable home = MainModule(controller).GetVariable("home");
            RecordVariable record = Variable.AsRecord(controller.Rapid, home);
            Assert.Equal(3, record.Elements);
            Assert.Equal("800", record["z"].Value);
            record["z"].Value = "750";
            Assert.Equal("[500,0,750]", home.Value);
            record.Value = record.Value;
            Assert.Equal("[500, 0, 750]", record.Value);
            record.Value = "[500,0]";
            Assert.Equal("[500,0,750]", home.Value);

            RecordVariable gun = Variable.AsRecord(controller.Rapid, controller.Rapid.GetVariable("gun"));
            Assert.Equal("250", gun["tframe"]["trans"]["z"].Value);
            Assert.Equal("[0, 0, 100]", gun["tload"]["cog"].Value);
            record["z"].Value = "800";
        }

        [Fact]
        public void ValueChangesAreRaised()
        {
            Controller controller = _vc.Connect();
            Variable counter = MainModule(controller).GetVariable("counter");
            List<string> seen = new List<string>();
            Handler<Variable, string> handler = (v, value) => { lock (seen) seen.Add(value); };
            counter.ValueChanged += handler;
            MainModule(_vc.Connect()).GetVariable("counter").Value = "3";
            Assert.True(VirtualControllerFixture.WaitFor(() => { lock (seen) return seen.Contains("3"); }));
            counter.ValueChanged -= handler;
            counter.Value = "0";
        }

        [Fact]
        public void WrongTypeOrConstantIsRefused()
        {
            Controller controller = _vc.Connect();
            Module module = MainModule(controller);
            Variable counter = module.GetVariable("counter");
            counter.Value = "\"text\"";
            Assert.Equal("0", counter.Value);
            Assert.NotEqual(0x00048000u, controller.Rapid.SetValue("RAPID/T_ROB1/MainModule/ready", "1"));
            Assert.NotEqual(0x00048000u, controller.Rapid.SetValue("RAPID/T_ROB1/MainModule/home", "[1,2]"));
            Assert.NotEqual(0x00048000u, controller.Rapid.SetValue("RAPID/T_ROB1/MainModule/maxCount", "11"));
            Assert.Equal("10", module.GetVariable("maxCount").Value);
            Assert.Null(controller.Rapid.GetVariable("noSuchData"));

            // a connection the controller dropped: no set is shown as done, each time-out is raised once
            Controller lost = _vc.Connect();
            int timeouts = 0;
            lost.CommunicationTimedOut += (c, e) => Interlocked.Increment(ref timeouts);
            _vc.Device.Sessions.Single(s => s.Uid == lost.RCP.CID).Close();
            Assert.Throws<CommunicationTimedOutException>(() => lost.Rapid.SetValue("RAPID/T_ROB1/MainModule/counter", "5"));
            Assert.Throws<CommunicationTimedOutException>(() => lost.Rapid.Tasks);
            Assert.Equal(2, timeouts);
        }

        [Fact]
        public void SymbolDeclarationIsTheDeclarationsRange()
        {
            SymbolDecl decl = MainModule(_vc.Connect()).GetVariable("ready").GetSymbolDecl();
            TextRange range = Assert.Single(decl.Ranges);
            Assert.Equal(new TextRange(3, 5, 3, 28).ToString(), range.ToString());
        }
        private static string Line(Module module, int line)
        {
            TextRange range = new TextRange(line, 1, line, 200);
            return module.GetText(ref range);
        }

        [Fact]
        public void TextIsSetThroughATemporaryFileAndReadBack()
        {
            Controller controller = _vc.Connect();
            Module module = MainModule(controller);
            string original = module.Text;
            ulong cc = module.ChangeCount;
            Assert.StartsWith("MODULE MainModule\n    VAR num counter := 0;", original);

            module.Text = original.Replace("    LOCAL VAR num hidden := 1;", "    VAR num added := 4;");
            Assert.Contains("VAR num added := 4;", module.Text);
            Assert.Equal(cc + 1, module.ChangeCount);
            Assert.Equal("4", module.GetVariable("added").Value);
            Assert.Empty(Directory.GetFiles(_vc.Device.Disk(controller.TranslatePath("%TEMP%")), "*.tmp"));

            module.Text = original;
            Assert.Equal(original, module.Text);
            Assert.Null(module.GetVariable("added"));
        }

        [Fact]
        public void TextRangeIsRead()
        {
            Module module = MainModule(_vc.Connect());
            TextRange range = new TextRange(3, 5, 3, 200);
            RobRetrievalStatus status = RobRetrievalStatus.Failed;
            Assert.Equal("VAR bool ready := FALSE;", module.GetText(ref range, ref status));
            Assert.Equal(RobRetrievalStatus.OK, status);
            Assert.Equal(28, range.End.Column);
            range = new TextRange(1, 1, 2, 7);
            Assert.Equal("MODULE MainModule\n    VAR", module.GetText(ref range));
            range = new TextRange(30, 1, 99, 1);
            module.GetText(ref range, ref status);
            Assert.Equal(RobRetrievalStatus.EndOfFile, status);
        }

        [Fact]
        public void TextIsInsertedReplacedAndDeleted()
        {
            Module module = MainModule(_vc.Connect());
            string original = module.Text;
            ulong cc;
            Assert.Equal(0x00048000u, module.Insert(RobReplaceMode.InsertAfter, new TextPosition(12, 9), "\n        reg1 := 1;", RobQueryMode.Try, out cc));
            Assert.Equal(module.ChangeCount, cc);
            Assert.Equal("        reg1 := 1;", Line(module, 13));
            Assert.Equal(0x00048000u, module.Replace(new TextRange(13, 9, 13, 18), "reg2 := 2;", RobQueryMode.Try, out cc));
            Assert.Equal("        reg2 := 2;", Line(module, 13));
            Assert.Equal(0x00048000u, module.Delete(new TextRange(12, 200, 13, 200), RobQueryMode.Try, out cc));
            Assert.Equal(original, module.Text);
        }

        [Fact]
        public void TextThatIsNoModuleIsRefused()
        {
            Module module = MainModule(_vc.Connect());
            string original = module.Text;
            ulong cc;
            Assert.NotEqual(0x00048000u, module.Delete(new TextRange(17, 5, 17, 11), RobQueryMode.Try, out cc));
            Assert.ThrowsAny<Exception>(() => module.Text = original.Replace("ENDMODULE", ""));
            Assert.Equal(original, module.Text);
        }

        [Fact]
        public void TextIsSearched()
        {
            Module module = MainModule(_vc.Connect());
            Assert.Equal(new TextPosition(13, 9), module.SearchText("TPWrite"));
            Assert.Equal(new TextPosition(28, 9), module.SearchText(new TextPosition(14, 1), "tpwrite"));
            Assert.Equal(new TextPosition(0, 0), module.SearchText("MoveL"));
        }

        [Fact]
        public void TextChangesAreRaisedWithTheChangeCount()
        {
            Module module = MainModule(_vc.Connect());
            List<ulong> seen = new List<ulong>();
            Handler<Module, ulong> handler = (m, cc) => { lock (seen) seen.Add(cc); };
            module.TextChanged += handler;
            ulong changeCount;
            module.Replace(new TextRange(12, 9, 12, 21), "counter := 0;", RobQueryMode.Try, out changeCount);
            Assert.True(VirtualControllerFixture.WaitFor(() => { lock (seen) return seen.Contains(changeCount); }));
            Assert.Equal(changeCount, module.ChangeCount);
            module.TextChanged -= handler;
        }

        [Fact]
        public void TextIsCopiedAndPasted()
        {
            Module module = MainModule(_vc.Connect());
            string original = module.Text;
            Assert.Equal(0x00048000u, module.CopyToBuffer(new TextRange(11, 200, 12, 21)));
            string newName;
            ulong cc;
            Assert.Equal(0x00048000u, module.PasteFromBuffer(new TextRange(16, 200, 16, 200), RobReplaceMode.InsertAfter, RobQueryMode.Try, out newName, out cc));
            Assert.Equal(module.ChangeCount, cc);
            Assert.Equal("        counter := 0;", Line(module, 17));
            module.Delete(new TextRange(16, 200, 17, 200), RobQueryMode.Try, out cc);
            Assert.Equal(original, module.Text);
        }

        [Fact]
        public void PersistentsAreSynchronizedIntoTheText()
        {
            Controller controller = _vc.Connect();
            Module module = MainModule(controller);
            Variable message = module.GetVariable("message");
            message.Value = "\"Synced\"";
            Assert.False(module.GetSyncPersStatus());
            module.SynchronizePersistent();
            Assert.True(module.GetSyncPersStatus());
            Assert.Contains("PERS string message := \"Synced\";", module.Text);
            Assert.Equal("\"Synced\"", message.Value);
            message.Value = "\"Hello\"";
            module.SynchronizePersistent();
            Assert.Contains("PERS string message := \"Hello\";", module.Text);

            Variable gun = module.GetVariable("gun");
            string tool = gun.Value;
            gun.Value = tool.Replace("250", "9E+09");
            module.SynchronizePersistent();
            Assert.Contains("PERS tooldata gun := [TRUE,[[0,0,9E+09],", module.Text);
            gun.Value = tool;
            module.SynchronizePersistent();
            Assert.Contains("PERS tooldata gun := " + tool + ";", module.Text);
        }

        [Fact]
        public void DataIsValidatedAgainstItsType()
        {
            Module module = MainModule(_vc.Connect());
            Assert.Equal(0x00048000u, module.ValidateData("num", "42.5"));
            Assert.Equal(0x00048000u, module.ValidateData("robtarget", "[[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]"));
            Assert.NotEqual(0x00048000u, module.ValidateData("num", "abc"));
            Assert.NotEqual(0x00048000u, module.ValidateData("pos", "[1,2]"));
        }

        [Fact]
        public void ModuleIsSavedToTheControllersDisk()
        {
            Controller controller = _vc.Connect();
            Module module = MainModule(controller);
            ulong cc;
            module.Replace(new TextRange(12, 9, 12, 21), "counter := 0;", RobQueryMode.Try, out cc);
            Assert.True(module.IsChanged);
            Assert.Equal(0x00048000u, module.Save());
            string path = controller.TranslatePath("%HOME%/programs/MainModule.mod");
            Assert.Equal(module.Text, File.ReadAllText(_vc.Device.Disk(path)));
            Assert.False(module.IsChanged);
            Assert.Equal("HOME:/programs/MainModule.mod", module.RobSymbol.FileName);
        }
    }
}
