/*
 * Pairs a Base64 string with a checksum string as two public fields.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Safety
{
    public struct RobScorchChecksum
    {
        public string base64String;
        public string csum;
    }
}
