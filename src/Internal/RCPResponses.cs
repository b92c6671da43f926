namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal
{
    /// <summary>
    /// Return codes of the operator-window (TP and UI instruction) requests.
    /// </summary>
    internal enum RCPResponses : uint
    {
        /// <summary>
        /// The underlying type is uint because the failure values have the top bit set and would
        /// not fit in int.
        /// </summary>
        Succeeded_272 = 0x00048000,
        PROTOCOL_ACCESS_DENIED = 0xC0048420,
        PROTOCOL_FIELD_VERSION_MISMATCH = 0xC0048421,
        PROTOCOL_INVALID_STATE_CHANGE = 0xC0048422,
        PROTOCOL_PARENT_TOPIC_NOTIFICATION_ENABLED = 0xC0048423,
        PROTOCOL_VALUE_FIELD_INVALID_V_TYPE = 0xC0048424,
        PROTOCOL_VALUE_FIELD_NOT_IN_ENUM_STRING_CONTAINER = 0xC0048425
    }
}
