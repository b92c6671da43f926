/*
 * Bit masks for the EPS status word, held as a 32-bit unsigned value. Each member is a single bit
 * in the low sixteen bits, so a status is tested per bit with (status & (uint)Status.X) != 0.
 */
using System.Linq;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.EPS
{
	/// <summary>
	/// Status bits returned from EPS
	/// </summary>
	public enum Status : uint
	{
		IOMaskUnitRunning = 0x00000001, //Powerlink Connected
        IOMaskPremium = 0x00000002, //Premium Enabled
		IOMaskUunitSynchronizedError = 0x00000004,
		IOMaskInitOK = 0x00000008,
		IOMaskPinError = 0x00000010,
		IOMaskNewUsrParamFileSetup = 0x00000020,
        IOMaskChksumError = 0x00000040,
        IOMaskCalibError = 0x00000080,
        IOMaskStopActive = 0x0000100,
        IOMaskSoftStopAcvtive = 0x00000200,
        IOMaskRobotNew = 0x00000400,
        IOMaskRobotError = 0x00000800,
        /// <summary>
        /// Bits 12 to 15 carry no assigned meaning here.
        /// </summary>
        IOMaskUnused1 = 0x00001000,
        IOMaskUnused2 = 0x00002000,
        IOMaskUnused3 = 0x00004000,
        IOMaskUnused4 = 0x00008000
	}
	}
