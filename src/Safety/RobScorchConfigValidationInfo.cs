/*
 * Records a validated flag, the validation date and who validated, as public fields.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public struct RobScorchConfigValidationInfo
    {
        public bool isValidated;
        public DateTime validationDate;
        public string validatedBy;
    }
}
