using System;
using System.Linq;
using System.Threading.Tasks;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5
{
    /// <summary>
    /// All codes are uint. Error values such as 0xC0040403 exceed int.MaxValue, so compare them as
    /// uint; cast to int they turn negative. Two success conventions exist: the generic codes use
    /// S_OK = 0, and the system controller codes use SYS_CTRL_S_OK = 0x00048000. SYS_CTRL_OK and
    /// SYS_CTRL_S_OK share that value, so a switch over these codes cannot list both as case
    /// labels.
    /// </summary>
    public class RobReturnCodes
    {/***************************************************/
     /* Generic Robot Service Return Codes              */
     /* Codes that are general for all components and   */
     /* are transfered directly to the caller by the    */
     /* RCP protocol.  Any component specific codes     */
     /* must not conflict with these codes.             */
     /***************************************************/
     /* Base return codes */

        /* Temporary return code, but callback can read intermediate data */
        public const uint BUSY = 0x00010000;  // uint32((uint32)(MessageControl::BUSY))
        /* Success */
        public const uint S_OK = 0x00000000;  // uint32((uint32)(MessageControl::HAS_DATA))
        /* Success, equals S_OK but invalidates the values */
        public const uint S_FALSE = 0x00000001;  // uint32((uint32)(MessageControl::HAS_NO_DATA))
        /* General abort message error */
        public const uint E_ABORT = 0x80004004;  // uint32(0x80000000 | (uint32)(MessageControl::ABORTED))

        /* Generic warning, subscription queue is half full */
        public const uint ROB_W_SUBSCR_LEVEL_USED_LOW = 0x80040401;
        /* Generic warning, subscription queue is almost full */
        public const uint ROB_W_SUBSCR_LEVEL_USED_MEDIUM = 0x80040402;
        /* Generic error, current action is not allowed in client server communication */
        public const uint ROB_E_NOTCONNECTED = 0xC0040401;
        /* Generic error, used by RobComm when connection is terminated */
        public const uint ROB_E_CONNECT = 0xC0040402;
        /// <summary>
        /// A separate value from SYS_CTRL_E_TIMEOUT (0xC0048413). Code that may receive either kind
        /// of return needs to test both.
        /// </summary>
        public const uint ROB_E_TIMEOUT = 0xC0040403;
        /* Generic error, message queue is full */
        public const uint ROB_E_QFULL = 0xC0040404;
        /* Generic error, component already client to someone else */
        public const uint ROB_E_BUSY = 0xC0040405;
        /* Generic error, message too long */
        public const uint ROB_E_MESSAGETOLARGE = 0xC0040406;
        /* Generic error, RCAP encoding problem */
        public const uint ROB_E_INVALIDENCODING = 0xC0040408;
        /* Generic error, component is in use */
        public const uint ROB_E_IN_USE = 0xC0040409;

        /* This is the error from the robtarget_to_pos method */
        /* when the target controller could not be found, i.e. */
        /* it doesn't exist in the system. */
        public const uint ROB_E_CONTROLLER_NOT_PRESENT = 0xC0040411;
        /* This is the error from where an id is used that */
        /* doesn't exist in the system anymore, but has been used */
        /* before. E.g. robtarget_to_pos(). */
        public const uint ROB_E_NETSCAN_ID_REMOVED = 0xC0040412;
        /* Error returned when an action needs the client */
        /* to be logged on, but the client is not logged on */
        public const uint ROB_E_NOT_LOGGED_ON = 0xC0040413;

        /* These errors tells the client that it is using the wrong */
        /* RobComm version and needs to be upgraded */
        public const uint ROB_E_LATER_RW_VERSION = 0xC0040414;
        /// <summary>
        /// Together with ROB_E_LATER_RW_VERSION these take the contiguous values 0xC0040414 to
        /// 0xC0040416.
        /// </summary>
        public const uint ROB_E_LATER_RW_REVISION = 0xC0040415;
        public const uint ROB_E_OBSOLETE_RW_VERSION = 0xC0040416;

        /* This error tells the client that RapidHelper is not supported */
        /* by the server or by the development system (side in RCAP note) */
        public const uint ROB_E_UNSUPPORTED_HELPER = 0xC0040417;

        /* Returned when an action isn't allowed depending on */
        /* e.g. product type, e.g. state is not allowed depining on following products */
        public const uint ROB_E_WRONGSYSTEM = 0xC0040418;

        /// <summary>
        /// Start of the 0xC00406xx block. ROB_E_FILE_NOT_FOUND (0xC0040602) and
        /// SYS_CTRL_E_FILE_NOT_FOUND (0xC004A00C) are different values, so a missing-file check
        /// must match the code its source returns.
        /// </summary>
        public const uint ROB_E_WRONG_CLIENT = 0xC0040601;

        /* File not found error */
        public const uint ROB_E_FILE_NOT_FOUND = 0xC0040602;

        /* Remote file not found error, specifikt for FileServices */
        public const uint ROB_E_REMOTE_FILE_NOT_FOUND = 0xC0040603;

        /* FileServices file error, can not open file handle, etc. */
        public const uint ROB_E_GENERAL_FILE_ERROR = 0xC0040604;

        /* FileServices remote file error, can not open file handle, etc. */
        public const uint ROB_E_GENERAL_REMOTE_FILE_ERROR = 0xC0040605;

        /* The supplied path names a super node, e.g. FIL or IO.*/
        public const uint ROB_E_INVALIDPATH = 0xC0040606;
        /* Error for use in file transfer mechanisme, something went wrong */
        /* while sending/receiving data. No specific error can be given to client */
        public const uint ROB_E_TRANSFER_ERROR = 0xC0040607;
        /* Station the client is running at is full */
        public const uint ROB_E_LOCAL_DEVICE_FULL = 0xC0040608;

        /* Already connected, use current client/server association */
        public const uint ROB_E_ALREADY_CONNECTED = 0xC0040609;

        /******************************************************************/
        /* Controller specifik exeption codes (Other Module error range)  */
        /******************************************************************/

        /* This error is returned by the Virtual Controller IpcObject */
        /* when the executable 'RobotWare' has not been correctly */
        /* released */
        public const uint ROB_E_VC_RELEASE_CORRUPT = 0xC0040701;
        /* This error is returned by the Virtual Controller IpcObject */
        /* when the system has not been correctly copied e.g. System.xml is missing */
        public const uint ROB_E_VC_SYSTEM_CORRUPT = 0xC0040702;
        /* This error is returned by the Virtual Controller IpcObject */
        /* when the executable 'RobotWare' is already running */
        public const uint ROB_E_VC_RUNNING = 0xC0040703;
        /* This error is returned by the Virtual Controller IpcObject */
        /* when the RAPID data is from a version where coldstart was necessary */
        public const uint ROB_E_VC_COLDSTART_REQUIRED = 0xC0040704;
        /* This error is returned by the Virtual Controller IpcObject */
        /* when trying to take ownership and someone else is already owner */
        public const uint ROB_E_VC_OWNERSHIP_NOT_HELD = 0xC0040705;

        /********** End exeption codes      ***********/


        /*************************************************/
        /* System controller Return Codes                */
        /* Error codes intended to be used as return     */
        /* code in the com_res_type                      */
        /*************************************************/

        /*  Success - the state is set */
        public const uint SYS_CTRL_OK = 0x00048000;  // uint32((uint32)(SystemController.Warning.RW_OK))
        /*  Success - operation is ok */
        public const uint SYS_CTRL_S_OK = 0x00048000;  // uint32((uint32)(SystemController.Warning.RW_OK))
        /*  Success - system is in the requiered state */
        public const uint SYS_CTRL_S_DONE = 0x00048001;  // uint32((uint32)(SystemController.Warning.RW_DONE))
        /*  Success - commands starts to execute but may not be applied */
        /*  when this request is delivered */
        public const uint SYS_CTRL_S_PENDING = 0x00048002;  // uint32((uint32)(SystemController.Warning.RW_PENDING))
        /*  Success - Permission to do something is granted */
        public const uint SYS_CTRL_S_GRANTED = 0x00048003;  // uint32((uint32)(SystemController.Warning.RW_GRANTED))
        /*  Success - No more data available in this system state event */
        public const uint SYS_CTRL_S_NODATA_IN_EVENT = 0x00048004;  // uint32((uint32)(SystemController.Warning.RW_NODATA_IN_EVENT))
        /*  Success - No change performed - e.g. no sync is done */
        public const uint SYS_CTRL_S_NO_CHANGE = 0x00048005;  // uint32((uint32)(SystemController.Warning.RW_NO_CHANGE))
        /* Success - Not a valid action performed */
        public const uint SYS_CTRL_S_NOT_VALID = 0x00048006;  // uint32((uint32)(SystemController.Warning.RW_NOT_VALID))

        /// <summary>
        /// Success-range values 0x00049000 and 0x00049001 differ from SYS_CTRL_E_RAPID_SYNTAX_ERROR
        /// (0xC004900D) and SYS_CTRL_E_RAPID_SEMANTIC_ERROR (0xC004900E). Masking off the upper 16
        /// bits would also make 0x00049000 match SYS_CTRL_E_NO_SUCH_SYMBOL (0xC0049000).
        /// </summary>
        public const uint SYS_CTRL_S_RAPID_SYNTAX_ERROR = 0x00049000;  // uint32((uint32)(SystemController.Warning.RW_RAPID_SYNTAX_ERROR))
        public const uint SYS_CTRL_S_RAPID_SEMANTIC_ERROR = 0x00049001;  // uint32((uint32)(SystemController.Warning.RW_RAPID_SEMANTIC_ERROR))
        /* Success - Mechanical unit not ready for specified operation */
        public const uint SYS_CTRL_S_MECSTA_NOT_READY = 0x00049002;  // uint32((uint32)(SystemController.Warning.RW_MECSTA_NOT_READY))

        /* Success - new file clears before current one.                */
        public const uint SYS_CTRL_S_CFG_NAME_EXIST = 0x0004A401;  // uint32((uint32)SystemController.Warning.RW_CFG_NAME_EXIST)

        /************** RW exception codes, All errors   ***********/

        /* System is out of memory, memory full */
        public const uint SYS_CTRL_E_OUTOFMEMORY = 0xC0048401;  // uint32((uint32)(SystemController.Error.RW_E_OUTOFMEMORY))
        /* Not implemented yet */
        public const uint SYS_CTRL_E_NOTIMPL = 0xC0048402;  // uint32((uint32)(SystemController.Error.RW_E_NOTIMPL))
        /* Function not supported by the installed product */
        public const uint SYS_CTRL_E_SERVICE_NOT_SUPPORTED = 0xC0048403;  // uint32((uint32)(SystemController.Error.RW_E_SERVICE_NOT_SUPPORTED))
        /* Active system can not be changed at this point */
        public const uint SYS_CTRL_E_ACTIVE_SYSTEM = 0xC0048404;  // uint32((uint32)(SystemController.Error.RW_E_ACTIVE_SYSTEM))
        /* Does not exist use different search criteria */
        public const uint SYS_CTRL_E_NO_DATA = 0xC0048405;  // uint32((uint32)(SystemController.Error.RW_E_NO_DATA))
        /* Given directory does not get to the system, it does not match a valid system */
        public const uint SYS_CTRL_E_DIR_NOT_COMPLETE = 0xC0048406;  // uint32((uint32)(SystemController.Error.RW_E_DIR_NOT_COMPLETE))
        /* Do not allow or do not reject */
        /* Not allowed according to instructions */
        public const uint SYS_CTRL_E_REJECT = 0xC0048407;  // uint32((uint32)(SystemController.Error.RW_E_REJECT))
        /* Resource not held at the time of call */
        public const uint SYS_CTRL_E_RESOURCE_NOT_HELD = 0xC0048408;  // uint32((uint32)(SystemController.Error.RW_E_RESOURCE_NOT_HELD))
        /* Invalid argument specified */
        public const uint SYS_CTRL_E_INVALIDARG = 0xC0048409;  // uint32((uint32)(SystemController.Error.RW_E_INVALIDARG))
        /* Controller id does not match for restore */
        public const uint SYS_CTRL_E_RESTORE_MISMATCH_CONTROLLER_ID = 0xC004840A;  // uint32((uint32)(SystemController.Error.RW_E_RESTORE_MISMATCH_CONTROLLER_ID))
        /* Product key does not match for restore */
        public const uint SYS_CTRL_E_RESTORE_MISMATCH_KEY_ID = 0xC004840B;  // uint32((uint32)(SystemController.Error.RW_E_RESTORE_MISMATCH_KEY_ID))
        /* Robot types does not match, trying to load a system with different robot for restore */
        public const uint SYS_CTRL_E_RESTORE_MISMATCH_ROBOT_TYPE = 0xC004840C;  // uint32((uint32)(SystemController.Error.RW_E_RESTORE_MISMATCH_ROBOT_TYPE))
        /* Not allowed from local client */
        public const uint SYS_CTRL_E_LOCAL_NOT_ALLOWED = 0xC004840D;  // uint32((uint32)(SystemController.Error.RW_E_LOCAL_NOT_ALLOWED))
        /* Client is no priviliged to do something, login failed or check it malformatted command */
        public const uint SYS_CTRL_E_NOT_LOGGED_ON = 0xC004840F;  // uint32((uint32)(SystemController.Error.RW_E_NOT_LOGGED_ON))
        /* Resource already held */
        public const uint SYS_CTRL_E_RESOURCE_ALREADY_HELD = 0xC0048410;  // uint32((uint32)(SystemController.Error.RW_E_RESOURCE_ALREADY_HELD))
        /* Maximum number from the component limit reached, client has to release the resource and take it up after some time */
        public const uint SYS_CTRL_E_MAX_LIMIT_REACHED = 0xC0048411;  // uint32((uint32)(SystemController.Error.RW_E_MAX_LIMIT_REACHED))
        /* There is no such request in que while trying to cancel it */
        public const uint SYS_CTRL_E_NO_SUCH_REQUEST = 0xC0048412;  // uint32((uint32)(SystemController.Error.RW_E_NO_SUCH_REQUEST))
        /* Time out error due to call on some other Rapid resources */
        public const uint SYS_CTRL_E_TIMEOUT = 0xC0048413;  // uint32((uint32)(SystemController.Error.RW_E_TIMEOUT))
        /* No active user, since local user is not found */
        public const uint SYS_CTRL_E_NO_LOCAL_USER = 0xC0048414;  // uint32((uint32)(SystemController.Error.RW_E_NO_LOCAL_USER))

        /* Action rejected due to user access violation */
        public const uint SYS_CTRL_E_UAS_REJECT = 0xC0048415;  // uint32((uint32)(SystemController.Error.RW_E_UAS_REJECT))

        /* The URL does not corresponde to any target path in this RAPID Object */
        public const uint SYS_CTRL_E_UNRESOLVED_URL = 0xC0048416;  // uint32((uint32)(SystemController.Error.RW_E_UNRESOLVED_URL))

        /* Insufficient buffer space for N elements in output system state event */
        public const uint SYS_CTRL_E_BUFFER_OVERFLOW = 0xC0048417;  // uint32((uint32)(SystemController.Error.RW_E_BUFFER_OVERFLOW))

        /* Rejected, component busy with other execution request */
        public const uint SYS_CTRL_E_BUSY = 0xC0048418;  // uint32((uint32)(SystemController.Error.RW_E_BUSY))

        /* Generic error, operation denied */
        public const uint SYS_CTRL_E_DENIED = 0xC0048419;  // uint32((uint32)(SystemController.Error.RW_E_DENIED))

        /* Resource already in use of other client */
        public const uint SYS_CTRL_E_RESOURCE_HELD = 0xC004841A;  // uint32((uint32)(SystemController.Error.RW_E_RESOURCE_HELD))

        /* Feature disabled */
        public const uint SYS_CTRL_E_FEATURE_DISABLED = 0xC004841B;  // uint32((uint32)(SystemController.Error.RW_E_FEATURE_DISABLED))

        /* Mode switch not allowed while in this mode */
        public const uint SYS_CTRL_E_MODE_REJECT = 0xC004841C;  // uint32((uint32)(SystemController.Error.RW_E_MODE_REJECT))

        /* The request is rejected in master controller, master take prescrience over local controller */
        public const uint SYS_CTRL_E_MASTER_REJECT = 0xC004841D;  // uint32((uint32)(SystemController.Error.RW_E_MASTER_REJECT))

        /* It is not allowed to restore while backup is in progress */
        public const uint SYS_CTRL_E_BACKUP_IN_PROGRESS = 0xC004841E;  // uint32((uint32)(SystemController.Error.RW_E_BACKUP_IN_PROGRESS))

        /* Synchronisation state prohibits operation */
        public const uint SYS_CTRL_E_SYNC_STATE_REJECT = 0xC004841F;  // uint32((uint32)(SystemController.Error.RW_E_SYNC_STATE_REJECT))

        /// <summary>
        /// Declared among the 0xC00484xx codes, but 0xC0049019 lies in the 0xC00490xx execution
        /// block. Declaration order here does not follow value order, so a range test cannot go by
        /// position in this file.
        /// </summary>
        public const uint SYS_CTRL_E_TOO_MANY_USER_LEVELS = 0xC0049019;  // uint32((uint32)(SystemController.Error.RW_E_TOO_MANY_USER_LEVELS))

        /* System not active for requested operation */
        public const uint SYS_CTRL_E_NOT_ACTIVE_REJECT = 0xC0048420;  // uint32((uint32)(SystemController.Error.RW_E_NOT_ACTIVE_REJECT))

        /* System id does not match for restore */
        public const uint SYS_CTRL_E_RESTORE_MISMATCH_SYSTEM_ID = 0xC0048421;  // uint32((uint32)(SystemController.Error.RW_E_RESTORE_MISMATCH_SYSTEM_ID))

        /* Template id does not match for restore */
        public const uint SYS_CTRL_E_RESTORE_MISMATCH_TEMPLATE_ID = 0xC0048422;  // uint32((uint32)(SystemController.Error.RW_E_RESTORE_MISMATCH_TEMPLATE_ID))

        /* Invalid client id specified */
        public const uint SYS_CTRL_E_INVALID_CID = 0xC0048423;  // uint32((uint32)(SystemController.Error.RW_E_INVALID_CID))

        /* Task panel not allowed to remain open between backup and restart */
        public const uint SYS_CTRL_E_TASK_SELECTION_PANEL_DISABLED = 0xC0048424;  // uint32((uint32)(SystemController.Error.RW_E_TASK_SELECTION_PANEL_DISABLED))

        /* Reject due to system failure */
        public const uint SYS_CTRL_E_SYSFAIL_REJECT = 0xC0048425;  // uint32((uint32)(SystemController.Error.RW_E_SYSFAIL_REJECT))

        /* IP configuration error - Subnet mask */
        public const uint SYS_CTRL_E_SUBNET_MASK = 0xC0048426;  // uint32((uint32)(SystemController.Error.RW_E_SUBNET_MASK))

        /* IP configuration error - IP address range */
        public const uint SYS_CTRL_E_IP_ADDRESS = 0xC0048427;  // uint32((uint32)(SystemController.Error.RW_E_IP_ADDRESS))

        /* IP configuration error - IP address duplicate */
        public const uint SYS_CTRL_E_IP_ADDRESS_DUPLICATE = 0xC0048428;  // uint32((uint32)(SystemController.Error.RW_E_IP_ADDRESS_DUPLICATE))

        /* No such condition when specified */
        public const uint SYS_CTRL_E_NO_SUCH_CONDITION = 0xC0048429;  // uint32((uint32)(SystemController.Error.RW_E_NO_SUCH_CONDITION))

        public const uint SYS_CTRL_E_PATH_STILL_ACTIVE = 0xC004842A;  // uint32((uint32)(SystemController.Error.RW_E_PATH_STILL_ACTIVE))
        /* General configuration attribute type errors */
        /* Data sent in config message does not match the data type of that attribute */
        public const uint SYS_CTRL_E_INVALIDSIZE = 0xC0048430;  // uint32((uint32)(SystemController.Error.RW_E_INVALIDSIZE))
        /* A device you are trying to create already exists. To be used for both file and config controller. */
        public const uint SYS_CTRL_E_NAMEEXIST = 0xC0048431;  // uint32((uint32)(SystemController.Error.RW_E_NAMEEXIST))
        /* Invalid message type sent */
        public const uint SYS_CTRL_E_INVALIDMSG = 0xC0048432;  // uint32((uint32)(SystemController.Error.RW_E_INVALIDMSG))

        /* No such symbol in the program. Name/index out of bounds */
        public const uint SYS_CTRL_E_NO_SUCH_SYMBOL = 0xC0049000;  // uint32((uint32)(SystemController.Error.RW_E_NO_SUCH_SYMBOL))
        /* Source position is wrong, syntax error */
        public const uint SYS_CTRL_E_SOURCEPOS = 0xC0049001;  // uint32((uint32)(SystemController.Error.RW_E_SOURCEPOS))
        /* Rapid program file is not saved correctly, if started without saving, source code is needed to run */
        public const uint SYS_CTRL_E_INVALID_PROGRAMFILE = 0xC0049002;  // uint32((uint32)(SystemController.Error.RW_E_INVALID_PROGRAMFILE))
        /* Module ambiguous name */
        public const uint SYS_CTRL_E_MOD_AMBNAME = 0xC0049003;  // uint32((uint32)(SystemController.Error.RW_E_MOD_AMBNAME))
        /* Program name is not given */
        public const uint SYS_CTRL_E_NO_PROGRAMNAME = 0xC0049004;  // uint32((uint32)(SystemController.Error.RW_E_NO_PROGRAMNAME))
        /* Module is program read protected, it means module is loaded as a protected module */
        public const uint SYS_CTRL_E_MOD_READ_PROTECTED = 0xC0049005;  // uint32((uint32)(SystemController.Error.RW_E_MOD_READ_PROTECTED))
        /* Module is program write protected, it means module is loaded as a protected module */
        public const uint SYS_CTRL_E_MOD_WRITE_PROTECTED = 0xC0049006;  // uint32((uint32)(SystemController.Error.RW_E_MOD_WRITE_PROTECTED))
        /* Operation not allowed during this execution state */
        public const uint SYS_CTRL_E_EXEC_STATE = 0xC0049007;  // uint32((uint32)(SystemController.Error.RW_E_EXEC_STATE))
        /* Operation not allowed during this execution state. Used when bg task is activated */
        public const uint SYS_CTRL_E_EXEC_STATE_BGTSK = 0xC004901F;  // uint32((uint32)(SystemController.Error.RW_E_EXEC_STATE_BGTSK))
        /* Operation not allowed during this task state, PP is running */
        public const uint SYS_CTRL_E_TASK_STATE = 0xC0049008;  // uint32((uint32)(SystemController.Error.RW_E_TASK_STATE))
        /* Current routine is not on a path, though to clear path */
        public const uint SYS_CTRL_E_NOT_ON_PATH = 0xC0049009;  // uint32((uint32)(SystemController.Error.RW_E_NOT_ON_PATH))
        /* System is not in motor on stop state wehn trying to run */
        public const uint SYS_CTRL_E_EXEC_LEVEL = 0xC004900A;  // uint32((uint32)(SystemController.Error.RW_E_EXEC_LEVEL))
        /* While trying to go backward/forward past the callchain stack */
        public const uint SYS_CTRL_E_LAST_IN_CALL_CHAIN = 0xC004901A;  // uint32((uint32)(SystemController.Error.RW_E_LAST_IN_CALL_CHAIN))
        /* Could not stop execution to upadte configuraion */
        public const uint SYS_CTRL_E_EXEC_CONTEXT_CONFLICT = 0xC004900B;  // uint32((uint32)(SystemController.Error.RW_E_EXEC_CONTEXT_CONFLICT))
        /* RAPID heap full when parsing a program */
        public const uint SYS_CTRL_E_RAPID_HEAP_FULL = 0xC004900C;  // uint32((uint32)(SystemController.Error.RW_E_RAPID_HEAP_FULL))
        /* RAPID program syntax error */
        public const uint SYS_CTRL_E_RAPID_SYNTAX_ERROR = 0xC004900D;  // uint32((uint32)(SystemController.Error.RW_E_RAPID_SYNTAX_ERROR))
        /* RAPID program semantic error */
        public const uint SYS_CTRL_E_RAPID_SEMANTIC_ERROR = 0xC004900E;  // uint32((uint32)(SystemController.Error.RW_E_RAPID_SEMANTIC_ERROR))
        /* Illegal entrypoint for StartMoveRetry iPath */
        public const uint SYS_CTRL_E_ILLEGAL_ENTRYPOINT = 0xC004900F;  // uint32((uint32)(SystemController.Error.RW_E_ILLEGAL_ENTRYPOINT))
        /* "-PCP should be the first positioner in the arm on the path */
        public const uint SYS_CTRL_E_ILLEGAL_PCP_MOVE = 0xC0049010;  // uint32((uint32)(SystemController.Error.RW_E_ILLEGAL_PCP_MOVE))
        /* Maximum number of robtargets exceeded, takes effect with load and save */
        public const uint SYS_CTRL_E_MAX_ROBTARGETS_EXCEEDED = 0xC0049011;  // uint32((uint32)(SystemController.Error.RW_E_MAX_ROBTARGETS_EXCEEDED))
        /* System modpos, ModPosed is not possible, since program does not exist */
        public const uint SYS_CTRL_E_NOT_MODPOSSIBLE = 0xC0049012;  // uint32((uint32)(SystemController.Error.RW_E_NOT_MODPOSSIBLE))
        /* Active displacement frame will not be automatically cleared. */
        public const uint SYS_CTRL_E_ACTIVE_DISPLACEMENT = 0xC0049013;  // uint32((uint32)(SystemController.Error.RW_E_ACTIVE_DISPLACEMENT))
        /* Active path is not on current routine, to clear path */
        public const uint SYS_CTRL_E_NOT_ON_PATH_CLEAR_DENIED = 0xC0049014;  // uint32((uint32)(SystemController.Error.RW_E_NOT_ON_PATH_CLEAR_DENIED))
        /* Request to start when a previous path remains, have to clear path request to run. */
        public const uint SYS_CTRL_E_PREVIOUS_PATH_REMAINS = 0xC0049015;  // uint32((uint32)(SystemController.Error.RW_E_PREVIOUSE_REMAINS))
        /* Active path is on current routime, have to do step back */
        public const uint SYS_CTRL_E_CHANGE_EXEC_MODE = 0xC0049016;  // uint32((uint32)(SystemController.Error.RW_E_CHANGE_EXEC_MODE))
        /* Unable to satisfy execution request as RAPID excution reached beginning/End of Rapid Program */
        public const uint SYS_CTRL_E_EXEC_PAST_BEGINNING = 0xC0049017;  // uint32((uint32)(SystemController.Error.RW_E_EXEC_PAST_BEGINNING))
        /// <summary>
        /// Distinct from SYS_CTRL_E_CHANGE_EXEC_MODE (0xC0049016). A check for either exec-mode
        /// rejection has to test both values.
        /// </summary>
        public const uint SYS_CTRL_E_CHANGE_EXEC_MODE_TASK_RUNNING = 0xC004901C;  // uint32((uint32)(SystemController.Error.SYS_CTRL_E_CHANGE_EXEC_MODE_TASK_RUNNING))
        /* General file error */
        public const uint SYS_CTRL_E_GENERAL_FILE_ERROR = 0xC004A000;  // uint32((uint32)(SystemController.Error.RW_E_GENERAL_FILE_ERROR))
        /* Device is full while trying to save a file to e.g.HDisk */
        public const uint SYS_CTRL_E_DEVICE_FULL = 0xC004A001;  // uint32((uint32)(SystemController.Error.RW_E_DEVICE_FULL))
        /* Trying to save a file to a wrong device that has WriteAllowed false, like CD, R/O on FTP */
        public const uint SYS_CTRL_E_WRONG_DISK = 0xC004A002;  // uint32((uint32)(SystemController.Error.RW_E_WRONG_DISK))
        /* Trying to save a file to a device which is not ready, like CD on LocalFileServices */
        public const uint SYS_CTRL_E_DEVICE_NOT_READY = 0xC004A003;  // uint32((uint32)(SystemController.Error.RW_E_DEVICE_NOT_READY))
        /* Directory path error or no access, like undefined device while saving a program, syntax error */
        public const uint SYS_CTRL_E_INVALID_PATH = 0xC004A004;  // uint32((uint32)(SystemController.Error.RW_E_INVALID_PATH))
        /* No such device while trying to save or load a program like no ftp device or wrong path */
        public const uint SYS_CTRL_E_NO_DEVICE = 0xC004A005;  // uint32((uint32)(SystemController.Error.RW_E_NO_DEVICE))
        /* Trying to create a directory that already exists or number of sub directories exceeds the */
        /* maximum values */
        public const uint SYS_CTRL_E_CREATE_DIRECTORY = 0xC004A006;  // uint32((uint32)(SystemController.Error.RW_E_CREATE_DIRECTORY))
        /* Trying to perform appth an operation throws this exception that directory doesn't exist */
        public const uint SYS_CTRL_E_DIR_NOT_EXIST = 0xC004A007;  // uint32((uint32)(SystemController.Error.RW_E_DIR_NOT_EXIST))
        /* Directory already exists */
        public const uint SYS_CTRL_E_DIR_EXIST = 0xC004A008;  // uint32((uint32)(SystemController.Error.RW_E_DIR_EXIST))
        /* Trying to perform an operation throws this exception that directory not empty */
        public const uint SYS_CTRL_E_DIR_NOT_EMPTY = 0xC004A009;  // uint32((uint32)(SystemController.Error.RW_E_DIR_NOT_EMPTY))
        /* Trying to create a new file, File is existed as same type, i.e. as file */
        public const uint SYS_CTRL_E_CREATE_FILE = 0xC004A00B;  // uint32((uint32)(SystemController.Error.RW_E_CREATE_FILE))
        /* Trying to perform an operation throws this exception that file doesn't exist */
        public const uint SYS_CTRL_E_FILE_NOT_FOUND = 0xC004A00C;  // uint32((uint32)(SystemController.Error.RW_E_FILE_NOT_FOUND))
        /* Disable I/O instruction CAN'T be executed in main task */
        public const uint SYS_CTRL_E_IO_UNIT_DISABLE_NOT_ALLOWED = 0xC004A200;  // uint32((uint32)(SystemController.Error.RW_E_IO_UNIT_DISABLE_NOT_ALLOWED))
        /* Target I/O unit isn't in Run state */
        public const uint SYS_CTRL_E_IO_UNIT_NOT_RUNNING = 0xC004A201;  // uint32((uint32)(SystemController.Error.RW_E_IO_UNIT_NOT_RUNNING))
        /* Found SW/RAPID signal not blocked in connection */
        public const uint SYS_CTRL_E_IO_UNBLOCKED_INSIGNAL = 0xC004A202;  // uint32((uint32)(SystemController.Error.RW_E_IO_UNBLOCKED_INSIGNAL))
        /* Cross connection's result is SW/RAPID signal */
        public const uint SYS_CTRL_E_IO_CROSS_RESULTANT = 0xC004A203;  // uint32((uint32)(SystemController.Error.RW_E_IO_CROSS_RESULTANT))
        /* Domain is invalid */
        public const uint SYS_CTRL_E_CFG_DOMAIN_INVALID = 0xC004A400;  // uint32((uint32)(SystemController.Error.RW_E_CFG_DOMAIN_INVALID))
        /* Definition does not exists */
        public const uint SYS_CTRL_E_CFG_TYPE_INVALID = 0xC004A401;  // uint32((uint32)(SystemController.Error.RW_E_CFG_TYPE_INVALID))
        /* Attribute does not exists */
        public const uint SYS_CTRL_E_CFG_ATTRIBUTE_INVALID = 0xC004A402;  // uint32((uint32)(SystemController.Error.RW_E_CFG_ATTRIBUTE_INVALID))
        /* Attribute is outside the range */
        public const uint SYS_CTRL_E_CFG_ATTRIBUTE_OUT_OF_RANGE = 0xC004A403;  // uint32((uint32)(SystemController.Error.RW_E_CFG_ATTRIBUTE_OUT_OF_RANGE))
        /* Instance does not exists */
        public const uint SYS_CTRL_E_CFG_INSTANCE_INVALID = 0xC004A405;  // uint32((uint32)(SystemController.Error.RW_E_CFG_INSTANCE_INVALID))
        /// <summary>
        /// Same name suffix as the success code SYS_CTRL_S_CFG_NAME_EXIST, but the low parts differ
        /// (0xA407 here, 0xA401 there). The two cannot be matched by stripping the upper bits.
        /// </summary>
        public const uint SYS_CTRL_E_CFG_NAME_EXIST = 0xC004A407;  // uint32((uint32)SystemController.Error.RW_E_CFG_NAME_EXIST)
        /* User, attribute or instance configuration is incorrect */
        public const uint SYS_CTRL_E_CFG_DATA_INCORRECT = 0xC004A408;  // uint32((uint32)SystemController.Error.RW_E_CFG_DATA_INCORRECT)
        /* Cfg-file contains version that is not suppotred */
        public const uint SYS_CTRL_E_CFG_VERSION = 0xC004A40A;  // uint32((uint32)SystemController.Error.RW_E_CFG_VERSION)
        /* "-Wobj" is corrupted in robotbase or not created */
        public const uint SYS_CTRL_E_WOBJ_ERROR = 0xC004A801;  // uint32((uint32)(SystemController.Error.RW_E_WOBJ_ERROR))
        /* Missing in "-Tooldata" or "-Activetool" data is corrupted in robotbase */
        public const uint SYS_CTRL_E_TOOL_ERROR = 0xC004A800;  // uint32((uint32)(SystemController.Error.RW_E_TOOL_ERROR))
        /* Missing in "-Mechunits" or robot is not activated */
        public const uint SYS_CTRL_E_MECHUNIT_DEACTIVATED = 0xC004A802;  // uint32((uint32)(SystemController.Error.RW_E_MECHUNIT_DEACTIVATED))
        /* Current mechanical units axiz position are not in limits of the range */
        public const uint SYS_CTRL_E_MECHPOS_NOT_IN_LIMIT = 0xC004A803;  // uint32((uint32)(SystemController.Error.RW_E_MECHPOS_NOT_IN_LIMIT))
        /* Missing definition in "-Mechunits" or misspelled names */
        public const uint SYS_CTRL_E_NO_SUCH_MECHUNIT = 0xC004A804;  // uint32((uint32)(SystemController.Error.RW_E_NO_SUCH_MECHUNIT))
        /* Request of active pose data is not allowed to Mechanical units those are not Single e.g. Sync group */
        public const uint SYS_CTRL_E_MECHUNIT_NOT_SINGLE = 0xC004A805;  // uint32((uint32)(SystemController.Error.RW_E_MECHUNIT_NOT_SINGLE))
        /* No active TCPRobot found */
        public const uint SYS_CTRL_E_NO_TCPROBOT_ACTIVE = 0xC004A806;  // uint32((uint32)(SystemController.Error.RW_E_NO_TCPROBOT_ACTIVE))

        /* Tool calibration specific error values */
        /* Points collected for uncalibrated tool are collinear. */
        public const uint SYS_CTRL_E_CALIB_NOT_FULL_RANK = 0xC004A807;  // uint32((uint32)(SystemController.Error.RW_E_CALIB_NOT_FULL_RANK))
        /* More then 10 points needed for calibration or 4 Points needed for new calibration or to many target points defined */
        public const uint SYS_CTRL_E_CALIB_TOO_FEW_OR_TOO_MANY_TARGETS = 0xC004A808;  // uint32((uint32)(SystemController.Error.RW_E_CALIB_TOO_FEW_OR_TOO_MANY_TARGETS))
        /* Could not find new tool displacement frame for calibration or estimated tool center point is not converging */
        public const uint SYS_CTRL_E_CALIB_BAD_DISPL_RESULT = 0xC004A809;  // uint32((uint32)(SystemController.Error.RW_E_CALIB_BAD_DISPL_RESULT))
        /* Points defining a tool plane for calibration are collinear */
        public const uint SYS_CTRL_E_CALIB_COLLAPSED_PLANE = 0xC004A80A;  // uint32((uint32)(SystemController.Error.RW_E_CALIB_COLLAPSED_PLANE))
        /* Normalization of a vector during calculation of tool displacement frame for calibration fails due to degeneracy in the defining data */
        public const uint SYS_CTRL_E_CALIB_COLLAPSED_NORMALIZATION = 0xC004A80B;  // uint32((uint32)(SystemController.Error.RW_E_CALIB_COLLAPSED_NORMALIZATION))
        /* Calibration of a Track Motion Object is not yet implemented */
        public const uint SYS_CTRL_E_CALIB_ROBOT_TRACK_NOT_IMPLEMENTED = 0xC004A80C;  // uint32((uint32)(SystemController.Error.RW_E_CALIB_ROBOT_TRACK_NOT_IMPLEMENTED))
        /* Tool calibration is only implemented for frame coordination type WORLD */
        public const uint SYS_CTRL_E_CALIB_UNDEFINED_FRAME_COORDINATION = 0xC004A80D;  // uint32((uint32)(SystemController.Error.RW_E_CALIB_UNDEFINED_FRAME_COORDINATION))

        /* Workobject specific error values */
        /* X-axis start-end points needed for workobject definition are too close - (very small distance or identically) */
        public const uint SYS_CTRL_E_POSE_X_AXIS_START_END_TOO_CLOSE = 0xC004A80E;  // uint32((uint32)(SystemController.Error.RW_E_POSE_X_AXIS_START_END_TOO_CLOSE))
        /* Points defining a workobject for calibration are collinear - they are on a line */
        public const uint SYS_CTRL_E_POSE_DEFINE_COLLAPSED = 0xC004A80F;  // uint32((uint32)(SystemController.Error.RW_E_POSE_DEFINE_COLLAPSED))

        /* Unknown origin coordinate switch value - Value can be identity 0..5 */
        public const uint SYS_CTRL_E_POSE_UNKNOWN_ORIGIN_SWITCH = 0xC004A810;  // uint32((uint32)(SystemController.Error.RW_E_POSE_UNKNOWN_ORIGIN_SWITCH))

        /* RobTargets for defining new workobject are too close to each other, increase the distance - Index 1 is two close to index 2 */
        public const uint SYS_CTRL_E_POSE_DEFINE_POINTS_TOO_CLOSE = 0xC004A811;  // uint32((uint32)(SystemController.Error.RW_E_POSE_DEFINE_POINTS_TOO_CLOSE))

        /* One of the points to define a new workobject are outside the robot reach envelope. */
        public const uint SYS_CTRL_E_POSE_OUTSIDE_REACH = 0xC004A812;  // uint32((uint32)(SystemController.Error.RW_E_POSE_OUTSIDE_REACH ))

        /* RobTarget(s) stored in module write-protected are incompatible (contain a different configuration) with current robot data - Q`ty of programs */
        public const uint SYS_CTRL_E_POSE_CONFIG_INCOMPATIBLE = 0xC004A813;  // uint32((uint32)(SystemController.Error.RW_E_POSE_CONFIG_INCOMPATIBLE))

        /* Number of changes made in HPJ not equal to the expected 2 calibrations required for Part LocalOrigin */
        public const uint SYS_CTRL_E_HPJ_CHANGE_COUNT_MISMATCH = 0xC004A814;  // uint32((uint32)(SystemController.Error.RW_E_HPJ_CHANGE_COUNT_MISMATCH))

        /** mechanical unit errors */
        /***  Mechanical unit is not connected  */
        public const uint SYS_CTRL_E_MECHUNIT_NOT_CONNECTED = 0xC004A815;   //uint32((uint32)SystemController.Error.RW_NOT_CONNECTED)
        /***  mechanical unit(s) can not be activated  */
        public const uint SYS_CTRL_E_NME_ACTIVATION_ERROR = 0xC004A817; // uint32((uint32)SystemController.Error.RW_NME_ACTIVATION_ERROR)
        /* Action can not use start order at activation */
        public const uint SYS_CTRL_E_START_ORDER_BREAK = 0xC004901B; // uint32((uint32)(SystemController.Error.RW_E_START_ORDER_BREAK))
        /// <summary>
        /// The success-range SYS_CTRL_S_MECSTA_NOT_READY is 0x00049002, in another block. A test
        /// for this state needs both values.
        /// </summary>
        public const uint SYS_CTRL_E_MECSTA_NOT_READY = 0xC004A816; // uint32((uint32)(SystemController.Error.RW_MECSTA_NOT_READY))
        /* General configuration attribute string data error */
        public const uint SYS_CTRL_E_CFG_STRING_ATTRIBUTE_LENGTH = 0xC004A409; // uint32((uint32)SystemController.Error.RW_E_CFG_STRING_ATTRIBUTE_LENGTH)

        /* Invalid slotid 0 specified */
        public const uint SYS_CTRL_E_INVALIDSLOTID = 0xC004AB00; // uint32((uint32)(SystemController.Error.RW_E_INVALIDSLOTID))
        /****** all errors has to be defined from here   *********/

        /* Not mapped error code from vc.dll (other module) */
        public const uint SYS_CTRL_E_FAIL = 0xC004FFFE; // This could never happen normally...
        /*  (Other Module) unexpected failure - this should be handled as vc.dll */
        public const uint SYS_CTRL_E_UNEXPECTED = 0xC004FFFF; // Actual code from vc.dll...
        /* No PP to main at begining of program */
        public const uint SYS_CTRL_E_NO_PP = 0xC0049021; // uint32((uint32)(SystemController.Error.RW_E_NO_PP))
        /* ResultCode Equal to Microsoft was .NET throws as result code instead of exceptions*/
        /* Because there is not Exception declared in method here and we still need to use the exceptions,       */
        /*	here is the reason for using this Resutl code, The core would throw InvalidOPerationEx     */
        /* This code is used when Operation throws InvalidOperationException, system can't do that operation, */
        /* e.g. setting VCObject.Ownership while the RapidObject's is true */
        public const uint COR_E_INVALIDOPERATION = 0x80131509;
    }
}
