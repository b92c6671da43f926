using System;
using System.Text;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.UAS
{
    /// <summary>
    /// A class written to handle the options when getting information from the controller using the UASConfig parameter.
    /// </summary>
    public class Configuration
    {
        #region members
        private Controller _controller;

        // encryption options
        private uint CRYPT_OPTIONS = 0xBBEFAA01;
        private uint UAS_ENCRYPT_KEY_SIZE = 27;
        #endregion

        /// <summary>
        /// UAS Configuration constructor
        /// </summary>
        /// <param name="controller"></param>
        public Configuration(Controller controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// The configuration file options that can be read with the UASConfig file
        /// </summary>
        /// <param name="robUASConfigPart"></param>
        /// <returns></returns>
        public string ReadUASConfig(RobUASConfigPart robUASConfigPart)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UASConfig ");
            switch (robUASConfigPart)
            {
                case RobUASConfigPart.Users:
                    sb.Append("-Part Users");
                    break;
                case RobUASConfigPart.Groups:
                    sb.Append("-Part Groups");
                    break;
                case RobUASConfigPart.Grants:
                    sb.Append("-Part Grants");
                    break;
                case RobUASConfigPart.Groups_Template:
                    sb.Append("-Part GroupsTemplate");
                    break;
                case RobUASConfigPart.ApplicationGrants:
                    sb.Append("-Part AppGrants");
                    break;
            }
            string result = string.Empty;
            _controller.RCP.Get(_controller.Url, sb.ToString(), "", out result);

            // the xml data starts just after the encryption prefix.
            Match m = Regex.Match(result, @"-l (?<datalen>\w+) -k (?<encrypt_key_len>\w+)\s*-x ");
            Int32 dataLen = 0;
            if (m.Success)
            {
                dataLen = int.Parse(m.Groups["datalen"].Value);
                System.Int32 encrypt_key_len = int.Parse(m.Groups["encrypt_key_len"].Value);
            }

            return decode_stream(result.Substring(m.Length, dataLen));
        }

        #region private methods
        private string decode_stream(string data)
        {
            byte[] raw_decode_buff = System.Text.Encoding.GetEncoding(1252).GetBytes(data); // Converts string to Byte array
            long header_size = 4;
            byte[] rd_key = new byte[UAS_ENCRYPT_KEY_SIZE];
            long i = 0;
            long j = 0;
            UInt32 crypt_options = BitConverter.ToUInt32(raw_decode_buff, 0); //unmarshall CryptOptions parameter

            if (crypt_options != CRYPT_OPTIONS)
                return string.Empty;

            i = header_size;

            for (int k = 0; k < UAS_ENCRYPT_KEY_SIZE; k++)
                rd_key[k] = raw_decode_buff[k + i];

            i += UAS_ENCRYPT_KEY_SIZE;
            char[] xml_buffer = new char[raw_decode_buff.Length - header_size - UAS_ENCRYPT_KEY_SIZE]; // buffer that will hold the decrypted data
            while (i < raw_decode_buff.Length)  //count
            {
                for (int t = 0; t < UAS_ENCRYPT_KEY_SIZE; t++)
                {
                    xml_buffer[j++] = (char)(rd_key[t] ^ raw_decode_buff[i++]);

                    if (i >= raw_decode_buff.Length)
                        break;
                    if (j >= raw_decode_buff.Length)
                        return string.Empty;
                }
            }

            return new string(xml_buffer);
        }

        #endregion
    }

}
