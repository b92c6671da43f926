/*
 * Sync states with explicit values; Undefined is -1, so the zero default means Required.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public enum RobSorcSyncStatus
    {
        RobSorcSyncStatusUndefined = -1,
        RobSorcSyncStatusRequired = 0,
        RobSorcSyncStatusPrewarn = 1,
        RobSorcSyncStatusOk = 2
    }
}
