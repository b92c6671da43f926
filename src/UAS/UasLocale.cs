namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS
{
    /// <summary>
    /// Enumeration for the different user groups.
    /// </summary>
    public enum UasLocale
    {

        /// <summary>
        /// No user group has been specified
        /// </summary>
        NONE = -1,

        /// <summary>
        /// The INTERNAL locale is used for internal
        /// communication on the Controller side.
        /// (RAPI users and services)
        /// </summary>
        INTERNAL = 0,

        /// <summary>
        /// LOCAL locale is used for user
        /// that are accessing the PC-Interface
        /// without any security at all.
        /// (RAPI socket internal access)
        /// </summary>
        LOCAL = 1,

        /// <summary>
        /// REMOTE locale is used for users
        /// that are connecting with less security through
        /// TaskPanel.
        /// </summary>
        REMOTE = 2,

        /// <summary>
        /// REMOTE_LOCAL_MODIFY locale is used for users
        /// that are connecting with high security.
        /// This locale will grant the user modify priviledges,
        /// ie, it will implicitly imply that if the user belongs
        /// to this Group, the user will be allowed to both execute
        /// and modify (granting both exec and modify grants).
        /// </summary>
        REMOTE_LOCAL_MODIFY = 3,

        /// <summary>
        /// REMOTE_LOCAL_EXEC locale is used for users
        /// that are connecting with high security.
        /// This locale will not grant the user modify privilegies,
        /// ie, it will implicitly imply that if the user belongs
        /// to this Group, the user will be only allowed to execute
        /// (granting exec grants)
        /// </summary>

        REMOTE_LOCAL_EXEC = 4,

        /// <summary>
        /// Do not use.
        /// </summary>
        N_GROUPS = 5
    }
}
