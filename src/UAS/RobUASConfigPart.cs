/*
 * User access configuration parts, numbered from 1, so zero names no part.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS
{
    public enum RobUASConfigPart
    {
        Users = 1,
        Groups,
        Grants,
        Groups_Template,
        ApplicationGrants
    }
}
