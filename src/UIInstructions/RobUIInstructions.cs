using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Internal;
using Logging = DRAVEVIO.Robotics.Paint.Logging;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UIInstructions
{
    /// <summary>
    /// Class that will manipulate the pendant instructions
    /// </summary>
    public class RobUIInstructions : RobotClient
    {
        /// <summary>
        /// Supplies the root URL for GetValue and SetValue and the default RAPID task name that
        /// decides when a path is written as a TPx value.
        /// </summary>
        private readonly Controller _controller;

        /// <summary>
        /// Counts added handlers so that all of them share one controller subscription, made on the
        /// first add and dropped on the last remove.
        /// </summary>
        private int _subscriptionCount;
        private event Handler<RobUIInstructions, TpInstructionsEventArgs> _onTpInstructions;
        private RobEventSubscription _subscription;

        /// <summary>
        /// This client's own Url is the controller Url plus "/DHROOT/TPInstruction", and it shares
        /// the controller's RCP connection.
        /// </summary>
        internal RobUIInstructions(Controller controller)
            : base(controller.Url + "/DHROOT/TPInstruction", controller.RCP)
        {
            _controller = controller;    
        }

        /// <summary>
        /// Decomposes the TP instruction for easier view on the UI side
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string UnpackUiInstructionEvent(string data)
        {
            // Parsing raises OnTpInstructions and can throw on a malformed message; the caller
            // only ever gets an empty string back.
            OnTpInstructionReceived(data);
            return string.Empty;
        }

        /// <summary>
        /// Register callback for any type of UIInstructions
        /// </summary>
        public event Handler<RobUIInstructions, TpInstructionsEventArgs> OnTpInstructions
        {
            add
            {
                _onTpInstructions += value;
                _subscriptionCount++;

                if (_subscriptionCount == 1)
                {
                    // Notifications on this client's "Value" attribute are routed through the
                    // RobotEventData overload, which drops empty payloads.
                    _subscription = new RobEventSubscription(Url, "Value", "", new RobotEventHandler(OnTpInstructionReceived));
                    _subscription.Filter = false;
                    RCP.Subscribe(_subscription);
                }
            }
            remove
            {
                _onTpInstructions -= value;
                _subscriptionCount--;

                // The subscription is released only when the count returns to exactly zero.
                if (_subscriptionCount == 0)
                {
                    RCP.Unsubscribe(_subscription);
                    _subscription = null;
                }
            }
        }
        /// <summary>
        /// "UIInstruction" defines RW access. This is an array of strings taking the values: "Value" "Index" "Decompose". 
        /// If the controller is in Auto mode the controller waits for the UIInstruction value to be set to the id of the button pressed 
        /// by the operator before returning the UIInstruction event data. If the controller is in Manual mode the  UIInstruction event data 
        /// is returned and the controller is not waiting for the Read of UIInstruction value.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public string GetUiInstructionEvent()
        {
            string receivedData;
            //R-W Read returns instruction in Manual mode
            uint response = RCP.Get(Url, "UIInstruction", "", out receivedData);
            if (response == (uint)RCPResponses.Succeeded_272)
            {
                // On success the instruction reaches callers through OnTpInstructions, not through
                // the return value.
                return UnpackUiInstructionEvent(receivedData);
            }
            throw new Exception(GetType().ToString() + "GetUiInstructionEvent failed.");
        }

        private void OnTpInstructionReceived(RobotEventData data)
        {
            // Null events and empty payloads are ignored without raising anything.
            if ((data != null) && (!string.IsNullOrEmpty(data.Data)))
            {
                OnTpInstructionReceived(data.Data);
            }
        }
        /// <summary>
        /// Makes the event args for Pendant instruction for Error.cpp to read 
        /// reads the input parameters printed in the console from TPSend instruction
        /// </summary>
        /// <param name="data"></param>
        private void OnTpInstructionReceived(string data)
        {
            //Example message received: "Show Flip Dialogue?" ,ME RAPID/T_ROB1/%%% RAPID/T_ROB1/TPReadFK IDLE HEADER: "Flip Position"
            string msg;
            string messages = data;

            // Takes the first double-quoted span in the message; msg is its text without the
            // quotes, e.g. "Flip Position" becomes Flip Position.
            Match m = Regex.Match(messages, "\"[^\"\\\r\n]*(?:\\.[^\"\\\r\n]*)*\"");
            if (m.Success)
            {
                msg = messages.Substring(m.Index + 1, m.Length - 2);
            }
            else
            {
                throw new Exception("Invalid message in TP Instruction: " + messages);
            }

            // The quoted text is cut out before splitting so that commas inside it cannot shift
            // the field positions.
            messages = messages.Remove(m.Index, m.Length);

            // Fields are not trimmed, so type must be exactly "SEND" to collect arguments.
            string[] list = messages.Split(',');
            if (list.Length < 4)
            {
                throw new Exception("Invalid message in TP Instruction: " + data);
            }
            string instruction = list[0];
            string type = list[1];
            string url = list[2];
            string execLevel = list[3];

            #region Collect Arguments

            var argsDict = new Dictionary<string, string>();

            // Non-SEND types carry an empty dictionary, while a SEND with an instruction
            // GetTpSendArgs does not list carries null.
            if (type == "SEND")
            {
                argsDict = GetTpSendArgs(instruction, url);
            }
            #endregion

            // Handlers run synchronously on the thread that delivered the data; with no handler
            // the message is still parsed and its arguments are still read.
            if (_onTpInstructions != null)
            {
                _onTpInstructions(this, new TpInstructionsEventArgs(instruction, type, execLevel, url, msg, argsDict));
            }
        }
       
        /// <summary>
        /// To ask the controller to forward event related values or to return values in response to metod calls
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetValue(string url)
        {
            string receivedData;
            // The path is relative to the controller root, not this client's Url. Any non-success
            // response gives null, which callers treat as the value being absent.
            uint response = RCP.Get(_controller.Url + "/" + url, "Value", "", out receivedData);
            if (response == (uint)RCPResponses.Succeeded_272)
            {
                return receivedData;
            }
            return null;
        }

        /// <summary>
        /// Sets value for a variabile
        /// DNUM = 2: R-W Retrieves the current number entered in integer format with decimals. 
        /// If no value entered in the dialog the return is None. This value can be written by the Master.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public uint SetValue(string url, string value)
        {
            string receivedData;
            string setValueString = "Value";
            // For task T_ROB1 the marker is "RAPID/T_ROB1/%$"; matching paths are written through
            // "ValueTPx" instead of "Value". Only the default task is checked.
            string markerForTpxValues = string.Format("RAPID/{0}/%$", _controller.Rapid.DefaultTask.Name);
            if (url.Contains(markerForTpxValues))
            {
                //If the url contains the data path /RAPID/{0}/%$, which is the indicator of a Tpx value
                setValueString = "ValueTPx";
            }
            uint response = RCP.Set(_controller.Url + "/" + url, setValueString, value, out receivedData);
            if (response == ((uint)RCPResponses.Succeeded_272))
            {
                return response;
            }
            throw new Exception(GetType().ToString() + "SetValue failed. " + receivedData);
        }

        /// <summary>
        /// Set the value of /TPCompleted to true
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        public string SendTpInstructionsCompleted(TPCompleteEventArgs eventArgs)
        {
            string receivedData = null;
            // For these responses the completion write returns null instead of throwing.
            uint[] allowedResponses = new uint[]
            {
                (uint)RCPResponses.PROTOCOL_INVALID_STATE_CHANGE,
                (uint)RCPResponses.PROTOCOL_VALUE_FIELD_NOT_IN_ENUM_STRING_CONTAINER,
                (uint)RCPResponses.PROTOCOL_VALUE_FIELD_INVALID_V_TYPE,
                (uint)RCPResponses.PROTOCOL_FIELD_VERSION_MISMATCH,
                (uint)RCPResponses.PROTOCOL_PARENT_TOPIC_NOTIFICATION_ENABLED,
                (uint)RCPResponses.PROTOCOL_ACCESS_DENIED
            };
            // For Url "RAPID/T_ROB1/TPReadFK" this writes TRUE to
            // ".../RAPID/T_ROB1/TPReadFK/TPCompleted".
            uint response = RCP.Set(_controller.Url + "/" + eventArgs.Url + "/TPCompleted", "ValueTPx", "TRUE", out receivedData);            
            if (response == ((uint)RCPResponses.Succeeded_272))
            {
                return receivedData;
            }
            if (allowedResponses.Contains(response))
            {
                return null;
            }
            throw new Exception(GetType().ToString() + "SendTpInstructionsCompleted failed! " + receivedData);
        }
        /// <summary>
        /// Write to controller the result of the pendant instructions and set /TPCompleted to true
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        public string SendTpInstructionsAnswer(TPCompleteEventArgs eventArgs)
        {
            string receivedData = string.Empty;
            // An empty ArgValues makes no write and leaves response at 0.
            uint response = 0;
            
            uint[] allowedResponses = new uint[]
            {
                (uint)RCPResponses.PROTOCOL_INVALID_STATE_CHANGE,
                (uint)RCPResponses.PROTOCOL_VALUE_FIELD_NOT_IN_ENUM_STRING_CONTAINER,
                (uint)RCPResponses.PROTOCOL_VALUE_FIELD_INVALID_V_TYPE,
                (uint)RCPResponses.PROTOCOL_FIELD_VERSION_MISMATCH,
                (uint)RCPResponses.PROTOCOL_PARENT_TOPIC_NOTIFICATION_ENABLED,
                (uint)RCPResponses.PROTOCOL_ACCESS_DENIED
            };

            // ArgValues holds flattened pairs: an even index names a sub-path under Url and the
            // next index holds its value. An odd length throws on the last name.
            for (int x = 0; x < eventArgs.ArgValues.Length; x += 2)
            {

                string argUrl = eventArgs.Url + "/" + eventArgs.ArgValues[x];
                string value = eventArgs.ArgValues[x + 1];
                string setValueString = "Value";
                string markerForTpxValues = string.Format("RAPID/{0}/%$", _controller.Rapid.DefaultTask.Name);

                if (argUrl.Contains(markerForTpxValues))
                {
                    //If the url contains the data path /RAPID/{0}/%$, which is the indicator of a Tpx value
                    setValueString = "ValueTPx";
                }

                response = RCP.Set(_controller.Url + "/" + argUrl, setValueString, value, out receivedData);
                // Writing stops at the first failed pair, and earlier writes stay applied. The
                // result is decided by that failing response.
                if (response != ((uint)RCPResponses.Succeeded_272))
                {
                    break;
                }
            }

            if (response == ((uint)RCPResponses.Succeeded_272))
            {
                return receivedData;
            }
            if (allowedResponses.Contains(response))
            {
                return null;
            }
            throw new Exception(GetType().ToString() + "SendTpInstructionsAnswer failed! " + receivedData);
        }

        /// <summary>
        /// The events sent from the controller. Parse notifications.
        /// </summary>
        /// <param name="data"></param>
        /// <example>
        ///  Example message received: "2" ,"IALPHAENTRY" { "RAPID/T_ROB1/TPReadFK" 1 { { "ALPHA" ,"HEADER" ,"EXNAME" ,"SX" ,"" }", {"RAPID/T_ROB1/TPReadFK","1",{ {"OFF","FK1","FK9","FK8","FK7"}""RAPID/T_ROB1/TPReadFK","1",{ {"ALPHA","HEADER","EXNAME","","SX"}}"}
        /// </example>
        public void ParseNotifications(string data)
        {
            // The message is not cut out before splitting here, so a comma inside it shifts later
            // fields. Fewer than five fields are ignored without an exception.
            string[] fields = data.Split(',');
            if (fields.Length < 5)
            {
                return;
            }

            string instruction = fields[0];
            string type = fields[1];
            string url = fields[2];
            string execLevel = fields[3];
            // Drops the first character and everything from the last double quote on. A field with
            // no double quote throws ArgumentOutOfRangeException.
            string msg = fields[4].Substring(1, fields[4].LastIndexOf('"') - 1);
            var argsList = new Dictionary<string, string>();

            #region Collect Arguments
            if (type == "SEND")
            {
                argsList = GetTpSendArgs(instruction, url);
            }
            #endregion

            if (_onTpInstructions != null)
            {
                _onTpInstructions(this, new TpInstructionsEventArgs(instruction, type, execLevel, url, msg, argsList));
            }
        }

        /// <summary>
        /// When the command is SEND the args are retrieved with this method
        /// </summary>
        /// <param name="instruction"></param>
        /// <param name="url"></param>
        /// <returns>A dictionary of key-value pairs</returns>
        private Dictionary<string, string> GetTpSendArgs(string instruction, string url)
        {
            Dictionary<string, string> argsDict = new Dictionary<string, string>();
            string[] argTypes;
            bool isMsgArrayRetrNeeded = false;

            // Each instruction has a fixed list of sub-values to read. An unlisted instruction
            // returns null, not an empty dictionary.
            switch (instruction)
            {
                case "IMessageBox":
                    argTypes = new[]
                        {
                            "HEADER",
                            "MESSAGE",
                            "MSGARRAY",
                            "WRAP",
                            "ICON",
                            "BUTTONS",
                            "BTNARRAY",
                            "DEFAULTBTN"
                        };
                    break;

                case "INumEntry":
                case "IDnumEntry":
                    argTypes = new[]
                        {
                            "HEADER",
                            "MESSAGE",
                            "MSGARRAY",
                            "WRAP",
                            "ICON",
                            "INITVALUE",
                            "MINVALUE",
                            "MAXVALUE",
                            "ASINTEGER"
                        };
                    break;

                case "INumTune":
                case "IDnumTune":
                    argTypes = new[]
                        {
                            "HEADER",
                            "MESSAGE",
                            "MSGARRAY",
                            "WRAP",
                            "ICON",
                            "INITVALUE",
                            "INCREMENT",
                            "MINVALUE",
                            "MAXVALUE"
                        };
                    break;

                case "IAlphaEntry":
                    argTypes = new[]
                        {
                            "HEADER",
                            "MESSAGE",
                            "MSGARRAY",
                            "WRAP",
                            "ICON",
                            "INITSTRING"
                        };
                    break;

                case "TPReadFK":
                    argTypes = new[]
                        {
                            "TPText",
                            "TPFK1",
                            "TPFK2",
                            "TPFK3",
                            "TPFK4",
                            "TPFK5"
                        };
                    break;

                case "TPReadNum":
                case "TPReadDnum":
                    argTypes = new[]
                        {
                            "TPText"
                        };
                    break;

                case "IListView":
                    argTypes = new[]
                        {
                            "HEADER",
                            "ICON",
                            "BUTTONS",
                            "BTNARRAY",
                            "DEFAULTINDEX",
                            "LISTITEMS"
                        };
                    break;
                default:
                    return null;
            }

            foreach (string item in argTypes)
            {
                try
                {
                    string receivedData = GetValue(url + "/" + item);
                    if (receivedData != null)
                    {
                        // Surrounding quotes are stripped. A value that reads as null leaves its
                        // key out of the dictionary.
                        argsDict[item] = receivedData.Trim('"');
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while reading an argument rebuilds MSGARRAY from its indexed
                    // elements. This overwrites whatever MSGARRAY was read before, and the flag is
                    // reset so the next item is read normally.
                    isMsgArrayRetrNeeded = true;
                    Logging.Log.Exception(ex);
                }

                if (isMsgArrayRetrNeeded)
                {
                    argsDict["MSGARRAY"] = this.GetMsgArray(url);
                    isMsgArrayRetrNeeded = false;
                }
            }
            if (instruction == "IListView")
            {
                // This instruction will allow the RAPID program to display a popup with 
                // a list of up to 100 items which the operator can select from the Flexpendant.
                for (int i = 1; ; )
                {
                    // Doubled braces are literal, so keys read "LISTITEMS{ 1 }", "LISTITEMS{ 2 }",
                    // and so on, with spaces inside the braces, unlike MSGARRAY{1}.
                    string key = string.Format("LISTITEMS{{ {0} }}", i++);
                    try
                    {
                        // The loop has no count limit of its own. It ends at the first null value
                        // or exception.
                        string listVal = GetValue(url + "/" + key);
                        if (listVal == null)
                        {
                            break;
                        }

                        argsDict[key] = listVal.Trim('"');

                    }
                    catch
                    {
                        break;
                    }
                }
            }

            return argsDict;
        }

        /// <summary>
        /// Obtains the msg from the MsgArray
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string GetMsgArray(string url)
        {
            StringBuilder msgB = new StringBuilder();
            List<string> msgs = new List<string>();
            bool wrap = false;

            try
            {
                string value = GetValue(url + "/WRAP");
                // bool.Parse accepts only "True" or "False" in any case. A missing or other value
                // throws into the catch, which yields an empty string because nothing has been
                // collected yet.
                wrap = bool.Parse(value);
                int t = 1;
                // A non-empty placeholder so the loop body runs at least once.
                value = "DUMMY";
                while (!value.Equals(string.Empty))
                {
                    string key = "MSGARRAY{" + t + "}";

                    value = GetValue(url + "/" + key);
                    switch (value)
                    {
                        case null:
                            value = string.Empty;
                            break;
                        default:
                            // Assumes each element is wrapped in quotes. A value shorter than two
                            // characters throws, keeping the elements collected so far. An element
                            // of exactly two quotes is added as empty and ends the loop.
                            value = value.Substring(1, value.Length - 2);
                            msgs.Add(value);
                            t++;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Exception(ex);
            }
            finally
            {
                // Runs even after an exception, so partial results are kept. Every element is
                // followed by a separator, e.g. "A" and "B" with WRAP false give "A\nB\n".
                foreach (String msg in msgs)
                {
                    msgB.Append(msg);
                    msgB.Append(wrap ? " " : "\n");
                }
            }
            return msgB.ToString();
        }
    }
}
