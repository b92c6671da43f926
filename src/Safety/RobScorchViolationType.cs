/*
 * Violation kinds, with the short abbreviations kept as they stand; Undefined and None are
 * separate members.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public enum RobScorchViolationType
    {
        /// <summary>
        /// Zero default, so an unset value reads as Undefined rather than None, which comes next.
        /// </summary>
        RobScorchViolationTypeUndefined,
        RobScorchViolationTypeNone,
        RobScorchViolationTypeSTZ,
        RobScorchViolationTypeSAR,
        RobScorchViolationTypeSTS,
        RobScorchViolationTypeSAS,
        RobScorchViolationTypeTOM,
        RobScorchViolationTypeOSR,
        RobScorchViolationTypeSST,
        RobScorchViolationTypeReducedToolSpeed,
        RobScorchViolationTypeReducedAxisSpeed,
        RobScorchViolationTypeUnsynchSpeed,
        RobScorchViolationTypeEMSTOP,
        RobScorchViolationTypeOther
    }
}
