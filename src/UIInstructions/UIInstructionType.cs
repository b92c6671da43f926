/*
 * Instruction kinds for user-interface prompts, named as they stand; Undefined is last, so the
 * zero default is IAlphaEntry, not Undefined.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{
    public enum UIInstructionType
    {
        IAlphaEntry,
        IListView,
        IMessageBox,
        IMsgBox,
        INumEntry,
        IDnumEntry,
        INumTune,
        IDnumTune,
        IShow,
        TPErase,
        TPReadFK,
        TPReadNum,
        TPReadDnum,
        TPShow,
        TPWrite,
        TPPrint,
        Undefined
    }
}
