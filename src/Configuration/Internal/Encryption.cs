/*
 * Turns a raw configuration file into text. A first byte of 255, 254 or 253, or a null buffer,
 * marks the file as not encrypted. Otherwise cfg_encrypted compares the leading bytes against a
 * fixed signature, and on a match it reads a 4-byte seed. Decrypt then XORs each byte except CR
 * and LF with masks taken from a key that is updated per byte. Input that does not match is
 * decoded as code page 1252.
 */
using DRAVEVIO.Robotics.Paint.Logging;
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Configuration.Internal
{
  internal class Encryption
  {
    private static int crypt_getencoding(byte[] buffer)
    {
      if (buffer == null)
        return 3;
      switch (buffer[0])
      {
        case 255:
          return 2;
        case 254:
          return 0;
        case 253:
          return 1;
        default:
          return 3;
      }
    }

    private static bool cfg_encrypted(byte[] buffer, out uint seed, out bool crypted, out uint read)
    {
      crypted = false;
      seed = 0;
      read = 0;
      int encoding = crypt_getencoding(buffer);
      // Any recognised encoding marker returns early with crypted still false.
      if (encoding != 3 && encoding != -1) return true; // if not encrypted
      uint[] inverted_expected_signature = new uint[] {
        172, 203, 223, 156, 153, 152, 223, 153, 150, 147, 154, 223, 229
      };
      if (buffer == null)
        return false;
      crypted = true;
      for (int i = 0; (i < (inverted_expected_signature.Length-1)); i++)
      {
        byte b = buffer[read++];
        if (b != (~inverted_expected_signature[i] & 0xFF))
          crypted = false;
      }
      ++read;
      if (crypted)
      {
        // The seed is read big-endian, so the bytes 00 00 01 02 give 258.
        for (int i = 0; (i <= 3); i++)
        {
          seed = seed << 8;
          seed += buffer[read++];
        }
      }
      return true;
    }

    public static string Decrypt(byte[] buffer)
    {
      bool crypted;
      uint seed;
      uint iter;
      uint read;
      StringBuilder sb = new StringBuilder();
      if (buffer == null)
        return string.Empty;
      cfg_encrypted(buffer, out seed, out crypted, out read);
      if (!crypted)
        return Encoding.GetEncoding(1252).GetString(buffer, 0, buffer.Length);
      ulong key = seed;
      byte b;
      // The loop stops before the buffer's final byte.
      for (iter = read; (iter < buffer.Length - 1); iter++)
      {
        b = buffer[iter];
        // CR and LF are copied unchanged and do not advance the key, so line breaks survive as
        // they are.
        if ((b == 13) || (b == 10))
        {
          sb.Append((char)b);
        }
        else
        {
          // The value 255 escapes the next byte: codes 1 to 5 map to 255, 0, 10, 13 and 26, and
          // any other code is used as it is.
          if (b == 255)
          {
            iter++;
            b = buffer[iter];
            switch (b)
            {
              case 1:
                b = 255;
                break;
              case 2:
                b = 0;
                break;
              case 3:
                b = 10;
                break;
              case 4:
                b = 13;
                break;
              case 5:
                b = 26;
                break;
            }
          }
          // The key wraps modulo 2^64. With seed 0 it becomes 147, so mask1 is 18, mask2 is 0, and
          // the first byte is XORed with 18.
          key *= 147;
          key += 147;
          byte mask1 = (byte)((byte)(key >> 3) & 255);
          byte mask2 = (byte)((byte)(key >> 17) & 255);
          b = (byte)(b ^ mask1 ^ mask2);
          sb.Append((char)b);
        }
      }
      return sb.ToString();
    }
  }
}
