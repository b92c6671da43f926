/*
 * Messaging client bound to the controller's URL and RCP connection. The constructor sends a
 * "SlotInfo" query and discards the reply. GetQueue asks the controller for a named slot id and
 * wraps it in a Queue, returning null when no usable id comes back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;


namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Messaging
{
    public class IPC : RobotClient
    {
        #region · Creators ·
        internal IPC(Controller controller) : base(controller.Url, controller.RCP)
        {
            string response;
            RCP.QSend(Url, "SlotInfo", string.Empty, out response);

        }
        #endregion

        #region · Methods ·
        #region « GetQueue »
        public Queue GetQueue(string name)
        {
            StringBuilder sbMessage = new StringBuilder();
            sbMessage.Append("-Name ");
            sbMessage.Append(name);

            string response;
            RCP.QSend(Url, "SlotId", sbMessage.ToString(), out response);
            // A reply containing "-SlotId 17" yields slot 17 and a new Queue. If there is no match
            // or the id is 0, the method returns null. A digit string beyond the uint range makes
            // uint.Parse throw an OverflowException.
            Regex regEx = new Regex(@"-SlotId (?<SlotId>[\d]+)");
            Match oMatch = regEx.Match(response);

            if (oMatch.Success)
            {
                uint slotId = uint.Parse(oMatch.Groups["SlotId"].Value);
                if (slotId != 0)
                {
                    return new Queue(this, name, slotId);
                }
            }
            return null;
        }
        #endregion
        #endregion
        internal const int IPC_MAXMSGSIZE = 444;
    }
}
