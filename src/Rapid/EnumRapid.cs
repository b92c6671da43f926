/*
 * Public enumerations for RAPID handling: argument passing, insert destinations, execution cycles,
 * modes, states and levels, hold-to-run signals, load modes, module attributes and types, object
 * and pick-list kinds, query and replace modes, symbol kinds and TCP calibration modes.
 * ArgumentReferenceType, ModuleAttributes, ModuleType and SymbolType carry FlagsAttribute and can
 * combine; the others hold one value at a time.
 */
using System;
using System.Collections.Generic;

using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
    [FlagsAttribute]
    public enum ArgumentReferenceType
    {
        None = 0,
        In = 1,
        Var = 2,
        Pers = 4,
        InOut = 8,
        /// <summary>
        /// 22 is 16 + 4 + 2, so a Ref value also tests true for Var and Pers under HasFlag.
        /// </summary>
        Ref = 22
    }

    public enum Destination
    {
        Inner = 0,
        Outer = 1,
        Outer2 = 2,
        Before = 3,
        After = 4,
        Statement = 5
    }

    public enum ExecutionCycle
    {
        /// <summary>
        /// Negative members mark special cycles rather than counts: Forever is -1, Undefined -2 and
        /// AsIs -3, alongside None 0 and Once 1.
        /// </summary>
        None = 0,
        Once = 1,
        Forever = -1,
        Undefined = -2,
        AsIs = -3
    }
    
    public enum ExecutionMode
    {
        StepIn = 0,
        StepOver = 1,
        StepOut = 2,
        StepMotion = 3
    }

    /// <summary>
    /// Stored in a byte; default(ExecutionState) is Unknown.
    /// </summary>
    public enum ExecutionState : byte
    {
        Unknown = 0,
        UnInitiated = 1,
        Ready = 2,
        Stopped = 3,
        Running = 4
    }

    public enum HoldToRunCommand
    { 
        Pressed = 0,
        Held = 1,
        Released = 2
    }

    public enum HoldToRunEvent
    {
        WaitEntered = 0,
        WaitLeft = 1
    }

    public enum HoldToRunState
    { 
        Waiting = 0,
        NotWaiting = 1
    }

    public enum LoadMode
    {
        Add = 0,
        Replace = 1
    }

    /// <summary>
    /// Each attribute is its own bit, so SysModule | ReadOnly is 1 + 32 = 33.
    /// </summary>
    [FlagsAttribute]
    public enum ModuleAttributes
    {
        None = 0,
        SysModule = 1,
        Encoded = 2,
        NoView = 4,
        NoStepIn = 8,
        ViewOnly = 16,
        ReadOnly = 32
    }

    [FlagsAttribute]
    public enum ModuleType : uint
    {
        None = 0,
        Program = 1,
        System = 2,
        Dynamic = 4
    }

    public enum ObjectListType
    {
        Statements = 0,
        BackwardStatements = 1,
        ErrorStatements = 2,
        UndoStatements = 3,
        TypeDecls = 4,
        DataDecls = 5,
        ParameterDecls = 6,
        RoutineDecls = 7,
        Attributes = 8
    }

    /// <summary>
    /// None is -1, so default(RobExecutionLevel) is Normal, not None.
    /// </summary>
    public enum RobExecutionLevel
    {
        None = -1,
        Normal = 0,
        Trap = 1,
        User = 2
    }

    /// <summary>
    /// Numbering starts at 1, so default(RobExecutionMode) is 0, which has no name.
    /// </summary>
    public enum RobExecutionMode
    {
        Continous = 1,
        StepIn = 2,
        StepOver = 3,
        StepOut = 4,
        StepBack = 5,
        StepLast = 6,
        StepMotion = 7,
        Undefined = 8
    }

    public enum RobExecutionState
    {
        Ready = 0,
        Stopped = 1,
        Started = 2,
        UnInitiated = 3
    }

    public enum RobExecutionType
    {
        None = 0,
        Normal = 1,
        Interrupt = 2,
        ExternalInterrupt = 3,
        UserRoutine = 4,
        EventRoutine = 5
    }

    public enum RobExpType
    {
        None = 0,
        Lit = 1,
        LitAgg = 2,
        Agg = 3,
        Ent = 4,
        Cpt = 5,
        Elt = 6,
        Fnc = 7,
        Exp = 8
    }

    /// <summary>
    /// Type of a RAPID instruction
    /// </summary>
    public enum RobObjectType
    {
        /// <summary>
        /// Values run without gaps from 0 to 45, so each integer in that range maps to exactly one
        /// member.
        /// </summary>
        NoObject = 0,
        PlaceHolder = 1,
        End = 2,
        Module = 3,
        ConstantDeclaration = 4,
        VariableDeclaration = 5,
        PersistentDeclaration = 6,
        FunctionDeclaration = 7,
        ProcedureDeclaration = 8,
        TrapDeclaration = 9,
        RequiredParameter = 10,
        OptionalParameter = 11,
        AlternativeParameter = 12,
        LabelStatement = 13,
        ReturnStatement = 14,
        RaiseStatement = 15,
        RetryStatement = 16,
        TrynextStatement = 17,
        ConnectStatement = 18,
        ExitStatement = 19,
        GotoStatement = 20,
        AssignmentStatement = 21,
        IfStatement = 22,
        CompactIfStatement = 23,
        WhileStatement = 24,
        ForStatement = 25,
        TestStatement = 26,
        ProcedureCallStatement = 27,
        ElseifStatementPart = 28,
        CaseStatementPart = 29,
        RequiredArgument = 30,
        OptionalArgument = 31,
        ConstantExpression = 32,
        Expression = 33,
        LiteralExpression = 34,
        DataObjectReference = 35,
        ObjectName = 36,
        ObjectNameReference = 37,
        ValueType = 38,
        DataType = 39,
        ArrayDimmensions = 40,
        Comment = 41,
        ProcedureEvaluateAndCall = 42,
        AliasTypeDeclaration = 43,
        RecordDeclaration = 44,
        RecordComponentDeclaration = 45
    }

    /// <summary>
    /// Type of Pick List on an FlexPendant
    /// </summary>
    public enum RobPickListType
    {
        /// <summary>
        /// Values run without gaps from 0 to 20.
        /// </summary>
        Undefined = 0,
        Common = 1,
        ProgFlow = 2,
        Various = 3,
        Settings = 4,
        Motion = 5,
        Io = 6,
        Communicate = 7,
        Interrupt = 8,
        Error = 9,
        System = 10,
        Math = 11,
        Mc1 = 12,
        Mc2 = 13,
        Mc3 = 14,
        MotionSetAdvance = 15,
        MotionAdvance = 16,
        ExtComp = 17,
        Multitasking = 18,
        RapidSupport = 19,
        CalibAndService = 20
    }

    public enum RobQueryMode
    {
        Try = 0,
        Force = 1
    }

    public enum RobReplaceMode
    {
        ReplaceText = 0,
        InsertBefore = 1,
        InsertAfter = 2
    }

    /// <summary>
    /// Each basic kind is one bit from 0x1 to 0x4000, so (value &amp; SymbolType.Routine) != 0
    /// matches a function, procedure or trap.
    /// </summary>
    [FlagsAttribute]
    public enum SymbolType
    {
        NoSymbol = 0x00000,
        Atomic = 0x00001,
        Record = 0x00002,
        Alias = 0x00004,
        RecordComponent = 0x00008,
        Constant = 0x00010,
        Variable = 0x00020,
        Persistent = 0x00040,
        Parameter = 0x00080,
        Label = 0x00100,
        For = 0x00200,
        Function = 0x00400,
        Procedure = 0x00800,
        Trap = 0x01000,
        Module = 0x02000,
        Task = 0x04000,
        Routine = Function | Procedure | Trap, //0x1C00
        Data = Constant | Variable | Persistent //0x0070
    }

    public enum TcpCalibrationMode
    {
        Translation = 0,
        OrientationY = 1,
        OrientationYZ = 2
    }
}
