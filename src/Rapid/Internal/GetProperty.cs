namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
    /// <summary>
    /// RCP properties read from a RAPID module; each name is sent as it stands.
    /// </summary>
    internal enum GetProperty
    {
        /// <summary>
        /// Values are implicit by position, so inserting a member shifts every later value.
        /// </summary>
        ChangeCount,
        ModInfo,
        Modpossible,
        ObjListExt,
        Object,
        ObjectChilds,
        PrefDataTypes,
        Routine,
        RoutineArguments,
        RulesInstr,
        SearchText,
        StatementsRange,
        Symbol,
        SymbolDecl,
        SyncPersStatus,
        Text,
        TextRange,
        ValidateData
    }
}
