/*
 * Enumerations for device property kinds, display side and value kinds; each starts at zero, so
 * default values are DevId, Internal and INT.
 */
using System;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Devices
{
    public enum DevType
    { 
        DevId = 0,
        DevPropIdInt = 1,
        DevPropIdStr = 2,
        DevPropIdTId = 3
    }

    public enum DisplayAttribute
    { 
        Internal = 0,
        External = 1
    }

    public enum ValueType
    { 
        INT = 0,
        STRING = 1,
        TEXT_ID = 2
    }
}
