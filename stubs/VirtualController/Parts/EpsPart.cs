// Stand-in for an IRC5 paint robot controller: the EPS (electronic position switches) safety units.
namespace VirtualController
{
    /// <summary>
    /// One EPS unit: its id, its status bits (see EnumEPS.cs of the library) and its configuration code.
    /// </summary>
    public class EpsUnit
    {
        public const uint UnitRunning = 0x01;
        public const uint InitOK = 0x08;
        public const uint PinError = 0x10;
        public const uint NewUsrParamFileSetup = 0x20;

        public uint Id;
        public uint Status;
        public int Code;

        /// <summary>The result of the last activation (0: none yet).</summary>
        public uint CallStatus;
    }

    /// <summary>
    /// The EPS units. A unit with a new parameter file waits to be activated with its configuration code;
    /// a wrong code is refused and flags a pin error.
    /// </summary>
    public class EpsPart : Part
    {
        /// <summary>
        /// The two units and their configuration codes are fixed in this stub, while a real
        /// controller reports the units that its safety configuration defines.
        /// </summary>
        public readonly List<EpsUnit> Units = new List<EpsUnit>
        {
            new EpsUnit { Id = 1, Status = EpsUnit.InitOK | EpsUnit.NewUsrParamFileSetup, Code = 4711 },
            new EpsUnit { Id = 2, Status = EpsUnit.InitOK | EpsUnit.UnitRunning, Code = 815 }
        };

        public EpsPart(Device device) : base(device)
        {
        }

        public override Reply Handle(Request r)
        {
            if (r.Url != "" || r.Property != "PSC_Units")
                return null;
            if (r.Op == "GET")
            {
                List<string> items = new List<string>();
                foreach (EpsUnit unit in Units)
                    items.Add(unit.Id + ";" + unit.Status + ";" + unit.CallStatus);
                return Reply.Ok("-noelts " + items.Count + "\t" + string.Join("\t", items));
            }
            if (r.Op != "SET")
                return null;
            EpsUnit u = Units.Find(x => x.Id.ToString() == r.Arg("UnitID"));
            if (u == null)
                return Reply.Error();
            if (r.Arg("ConfigCode") != u.Code.ToString())
            {
                u.Status |= EpsUnit.PinError;
                u.CallStatus = Reply.E_REJECT;
                return Reply.Error(Reply.E_REJECT);
            }
            u.Status = (u.Status | EpsUnit.UnitRunning) & ~(EpsUnit.PinError | EpsUnit.NewUsrParamFileSetup);
            u.CallStatus = Reply.S_OK;
            return Reply.Ok();
        }
    }
}
