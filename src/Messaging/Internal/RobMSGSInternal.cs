namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Messaging.Internal
{
    /// <summary>
    /// Enum to send to the controller
    /// </summary>
    internal enum IPCMessageType : ushort
    {
        send = 1,
        sendwait = 2,
        broadcast = 3,
        distribute = 4,
        package = 5
    }

    /// <summary>
    /// Enum to send to the controller
    /// </summary>
    internal enum IPCService : byte
    {
        Ctrl       = 1,
        Connect    = 2,
        Disconnect = 3,
        Send       = 4
    }

    internal enum IPCServiceCtrlCmd : byte
    {
        None        = 0,
        QueueFull   = 1,
        QueueNotFull = 2,
        QueueNoFound = 3
    }

    /// <summary>
    /// Structure for the each message send to the controller
    /// </summary>
    internal struct IPCHeader
    {
        /// <summary>
        /// Structs lay out fields in declaration order by default: two bytes, five shorts, then
        /// four uints, 28 bytes with no gaps. Reordering or resizing a field shifts the offset of
        /// every later field.
        /// </summary>
        public byte service;
        public byte dipc_cmd;
        public short msg_type;
        public short did;
        public short sid;
        public short ipc_cmd;
        public short user_def;
        public uint ipc_msg_len;
        public uint slotId;
        public uint uas_uid;
        public uint user_data;
    }
}
