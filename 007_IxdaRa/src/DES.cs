using System;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace IxdaRa
{
  /// <summary>
  /// Static helpers for two-key triple DES. Every entry point requires a 16-byte key, and the class
  /// keeps no state between calls.
  /// </summary>
  public class DES {
    public DES() {
    }

    /// <summary>
    /// Encrypts data got after converting input string to char array
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the string to be encrypted</param>
    /// <returns>Encrypted data</returns>
    public static byte[] Encrypt(byte[] key, string input) {
      return Encrypt(key, input.ToCharArray());
    }

    /// <summary>
    /// Encrypts data got after converting input char array to bytes
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the char array to be encrypted</param>
    /// <returns>Encrypted data</returns>
    public static byte[] Encrypt(byte[] key, char[] input) {
      byte[] data = new byte[input.Length];
      for(int i = 0; i < input.Length; i++) {
        // Each char is cut to its low 8 bits, so characters above U+00FF lose their high byte. The
        // output always has one byte per char.
        data[i] = (byte)input[i];
      }
      return Encrypt(key, data);
    }

    /// <summary>
    /// Encrypted byte Array
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the byte array to be encrypted</param>
    /// <returns>Encrypted byte array</returns>
    public static byte[] Encrypt(byte[] key, byte[] input) {
      // With no IV given, a fresh 8-byte IV with every byte zero is used, and the mode defaults to
      // CBC through the next overload.
      return Encrypt(key, input, new byte[8]);
    }

    /// <summary>
    /// Encrypts data in CBC mode with the given IV
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the byte array to be encrypted</param>
    /// <param name="IV">specifies the IV</param>
    /// <returns>Encrypted byte array</returns>
    public static byte[] Encrypt(byte[] key, byte[] input, byte[] IV) {
      return Encrypt(key, input, IV, CipherMode.CBC);
    }

    /// <summary>
    /// Encrypted byte Array
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the byte array to be encrypted</param>
    /// <param name="IV">specifies the IV</param>
    /// <param name="mode">specifies the mode</param>
    /// <returns>Encrypted byte array</returns>
    public static byte[] Encrypt(byte[] key, byte[] input, byte[] IV, CipherMode mode) {
      // Only 16-byte keys pass this check. A 24-byte three-key value is rejected even though the
      // provider could accept it.
      if(key.Length != 16) {
        throw new Exception("3DES key must be 128 bits in length");
      }
      byte[] encrypted = null;
      try {
        TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider();
        tripleDES.KeySize = 128;
        tripleDES.BlockSize = 64;
        tripleDES.IV = IV;
        tripleDES.Mode = mode;
        // Pad input to a multiple of 64 bits
        int len = input.Length % 8 == 0 ? input.Length : (input.Length/8 + 1)*8;
        // Padding is plain zero fill. For example, 13 bytes become 16 with the last 3 zero, 16
        // stays 16, and an empty input gives 0. A length of 0 cannot be told apart from trailing
        // zero bytes after decryption.
        byte[] data = new byte[len];
        input.CopyTo(data,0);
        // Prepare result buffer
        encrypted = new byte[len];
        MemoryStream stream = new MemoryStream();
        CryptoStream encstream;
        
        // OFB is built by hand. ECB encrypts the running IV, and that output both becomes the next
        // IV and is XORed with one 8-byte data block.
        if(mode == CipherMode.OFB) {
          tripleDES.Mode = CipherMode.ECB;
          // We need to do this block by block
          encstream = new CryptoStream(stream,tripleDES.CreateEncryptor(),CryptoStreamMode.Write);
          for(int i=0;i<len;i+=8) {
            // A fresh MemoryStream each pass makes stream.ToArray return only this block's
            // keystream bytes.
            stream = new MemoryStream();
            // The Key setter rejects weak keys, so that case builds the transform through the
            // non-public _NewEncryptor method by reflection. If that member is absent, GetMethod
            // returns null and Invoke throws.
            if(!TripleDES.IsWeakKey(key)) {
              tripleDES.Key = key;
              encstream = new CryptoStream(stream,tripleDES.CreateEncryptor(),CryptoStreamMode.Write);
            }
            else {
              // We need to specifically allow weak key
              object[] args = new object[] {key,tripleDES.Mode,tripleDES.IV,tripleDES.FeedbackSize,0};
              ICryptoTransform crypto = tripleDES.GetType().GetMethod("_NewEncryptor",BindingFlags.Instance|BindingFlags.NonPublic).Invoke(tripleDES,args) as ICryptoTransform;
              encstream = new CryptoStream(stream,crypto,CryptoStreamMode.Write);
            }

            // Only the first 8 bytes of IV are used, so IV must hold at least 8. The caller's
            // array is never written; IV is rebound to the new keystream block.
            encstream.Write(IV,0,8);
            IV = stream.ToArray();
            for(int j=0;j<8;j++) {
              encrypted[j+i] = (byte)(IV[j] ^ data[j+i]);
            }
          }
        } else {
          // Non-OFB modes use the provider's own chaining on the whole padded buffer in one write.
          if(!TripleDES.IsWeakKey(key)) {
            tripleDES.Key = key;
            encstream = new CryptoStream(stream,tripleDES.CreateEncryptor(),CryptoStreamMode.Write);
          }
          else { // We need to specifically allow weak key
            object[] args = new object[] {key,tripleDES.Mode,tripleDES.IV,tripleDES.FeedbackSize,0};
            ICryptoTransform crypto = tripleDES.GetType().GetMethod("_NewEncryptor",BindingFlags.Instance|BindingFlags.NonPublic).Invoke(tripleDES,args) as ICryptoTransform;
            encstream = new CryptoStream(stream,crypto,CryptoStreamMode.Write);
          }
          encstream.Write(data,0,data.Length);
          // ToArray runs before encstream.Close, so bytes the transform emits only on close are
          // not part of the result.
          encrypted = stream.ToArray();
        }
        encstream.Close();
        stream.Close();
        tripleDES.Clear();
      } catch(Exception e) {
        // Two exceptions do not generate error.
        // These are: "Bad Data." and "Cannot access a closed Stream."
        string msg = e.Message.TrimEnd("\r\n".ToCharArray());
        // Exceptions whose message, minus trailing CR/LF, is exactly one of these two texts are
        // swallowed. The method then returns whatever encrypted held, which may be null. Matching
        // is on the message text, so other wording is rethrown.
        if(msg != "Bad Data." && msg != "Cannot access a closed Stream.") {
          throw;
        }
      }
      return encrypted;
    }

    /// <summary>
    /// Decrypts the data got after converting input string to char array
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the string to be decrypted</param>
    /// <returns>Decrypted data</returns>
    public static byte[] Decrypt(byte[] key, string input) {
      return Decrypt(key, input.ToCharArray());
    }

    /// <summary>
    /// Decrypts the data got after converting input char array to bytes
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the char array to be decrypted</param>
    /// <returns>Decrypted data</returns>
    public static byte[] Decrypt(byte[] key, char[] input) {
      byte[] data = new byte[input.Length];
      for(int i = 0; i < input.Length; i++) {
        data[i] = (byte)input[i];
      }
      return Decrypt(key, data);
    }

    /// <summary>
    /// Decrypted byte Array
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the byte array to be decrypted</param>
    /// <returns>Decrypted byte array</returns>
    public static byte[] Decrypt(byte[] key, byte[] input) {
      return Decrypt(key, input, new byte[8]);
    }

    /// <summary>
    /// Decrypts data in CBC mode with the given IV
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the byte array to be decrypted</param>
    /// <param name="IV">specifies the IV</param>
    /// <returns>Decrypted byte array</returns>
    public static byte[] Decrypt(byte[] key, byte[] input, byte[] IV) {
      return Decrypt(key, input, IV, CipherMode.CBC);
    }

    /// <summary>
    /// Decrypts the byte Array using the given IV and CipherMode
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the byte array to be decrypted</param>
    /// <param name="IV">specifies the IV</param>
    /// <param name="mode">specifies the mode</param>
    /// <returns>Decrypted byte array</returns>
    public static byte[] Decrypt(byte[] key, byte[] input, byte[] IV, CipherMode mode) {
      if(key.Length != 16) {
        throw new Exception("3DES key must be 128 bits in length");
      }
      // Input must be whole 8-byte blocks. An empty array passes this check.
      if(input.Length % 8 != 0) {
        // Data must be a multiple of 64 bits in length
        throw new Exception("Data to be decrypted must be a multiple of 64 bits in length");
      }
      byte[] result = null;
      try {
        TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider();
        tripleDES.KeySize = 128;
        tripleDES.BlockSize = 64;
        tripleDES.IV = IV;
        tripleDES.Mode = mode;
        // Prepare data, padding to allow feed forward mode if required
        byte[] data = new byte[input.Length + 8];
        input.CopyTo(data,0);
        // Prepare result buffer and stream
        MemoryStream stream = new MemoryStream();
        CryptoStream decstream;
        if(mode == CipherMode.OFB) {
          result = new byte[input.Length];
          tripleDES.Mode = CipherMode.ECB;
          // We need to do this block by block
          decstream = new CryptoStream(stream,tripleDES.CreateDecryptor(),CryptoStreamMode.Write);
          for(int i=0;i<input.Length;i+=8) {
            stream = new MemoryStream();
            if(!TripleDES.IsWeakKey(key)) {
              tripleDES.Key = key;
              // OFB decryption is the same keystream XOR as encryption, so the encrypt direction
              // is used here on purpose.
              decstream = new CryptoStream(stream,tripleDES.CreateEncryptor(),CryptoStreamMode.Write);
            }
            else {
              // We need to specially enable weak keys
              object[] args = new object[] {key,tripleDES.Mode,tripleDES.IV,tripleDES.FeedbackSize,0};
              ICryptoTransform crypto = tripleDES.GetType().GetMethod("_NewEncryptor",BindingFlags.Instance|BindingFlags.NonPublic).Invoke(tripleDES,args) as ICryptoTransform;
              decstream = new CryptoStream(stream,crypto,CryptoStreamMode.Write);
            }

            decstream.Write(IV,0,8);
            IV = stream.ToArray();
            for(int j=0;j<8;j++) {
              result[j+i] = (byte)(IV[j] ^ data[j+i]);
            }
          }
        } else {
          if(!TripleDES.IsWeakKey(key)) {
            tripleDES.Key = key;
            decstream = new CryptoStream(stream,tripleDES.CreateDecryptor(),CryptoStreamMode.Write);
          } else { // We need to specifically allow weak key
            // The last argument is 1 here and 0 in every encrypting call, so this one picks the
            // decrypting transform.
            object[] args = new object[] {key,tripleDES.Mode,tripleDES.IV,tripleDES.FeedbackSize,1};
            ICryptoTransform crypto = tripleDES.GetType().GetMethod("_NewEncryptor",BindingFlags.Instance|BindingFlags.NonPublic).Invoke(tripleDES,args) as ICryptoTransform;
            decstream = new CryptoStream(stream,crypto,CryptoStreamMode.Write);
          }
          decstream.Write(data,0,data.Length);
          // Taken before decstream.Close, as in Encrypt.
          result = stream.ToArray();
        }
        decstream.Close();
        stream.Close();
        tripleDES.Clear();
      } catch(Exception e) {
        // Two exceptions do not generate error.
        // These are: "Bad Data." and "Cannot access a closed Stream."
        string msg = e.Message.TrimEnd("\r\n".ToCharArray());
        if(msg != "Bad Data." && msg != "Cannot access a closed Stream.") {
          throw;
        }
      }
      // May be null when one of the two tolerated messages was caught before result was assigned.
      return result;
    }

    /// <summary>
    /// Generated 3DES key to protect the data
    /// </summary>
    /// <returns>3DES key</returns>
    public static byte[] Generate() {
      TripleDESCryptoServiceProvider tripleDES = new TripleDESCryptoServiceProvider();
      tripleDES.KeySize = 128;
      // KeySize 128 makes GenerateKey yield 16 bytes, the only length Encrypt and Decrypt accept.
      tripleDES.GenerateKey();
      return tripleDES.Key;
    }
  
    /// <summary>
    /// Returns OneWayFunction for the byte Array that is generated as a result of decryption and encryption
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the byte array that is going to be encrypted</param>
    /// <returns>OneWayFunction for the encrypted data</returns>
    public static byte[] OWF(byte[] key, byte[] input) {
      int len = input.Length % 8 != 0 ? (input.Length/8 + 1)*8 : input.Length;
      byte[] data = new byte[len];
      Array.Copy(input,data,input.Length);
      if(input.Length % 8 != 0) {
        // Marker only when input is not a multiple of 8. If the last input byte's low nibble is
        // zero, 0x08 is ORed into it; otherwise 0x80 fills the first pad byte. For example, 5
        // bytes ending 0x30 become ...0x38 00 00 00, and ending 0x31 become ...0x31 80 00 00.
        if((data[input.Length-1] & 0x0f) == 0) {
          data[input.Length-1] |= 0x08;
        } else {
          data[input.Length] = 0x80;
        }
      }
      byte[] intermediate,result;
      // More than 8 bytes are CBC-encrypted with the MAC of the padded data as IV. Eight bytes or
      // fewer go through a single CBC decrypt with a zero IV.
      if(input.Length > 8) {
        // Two or more blocks...
        byte[] IV = MAC(key,data);
        intermediate = Encrypt(key,data,IV);
      } else {
        // One block only...
        intermediate = Decrypt(key,data);
      }
      // Output has the input's length; pad bytes affect intermediate but are dropped here.
      result = new byte[input.Length];
      for(int i=0;i<input.Length;i++) {
        result[i] = (byte)(data[i] ^ intermediate[i]);
      }
      return result;
    }

    /// <summary>
    /// Generates message authentication code byte Array using the byte Array got as a result of encryption
    /// </summary>
    /// <param name="key">specifies the 3DES key</param>
    /// <param name="input">specifies the byte array that is going to be encrypted</param>
    /// <returns>message authentication code</returns>
    public static byte[] MAC(byte[] key, byte[] input) {
      // Pad input to a multiple of 64 bits
      int len = input.Length % 8 != 0 ? (input.Length/8 + 1)*8 : input.Length;
      // MAC pads with zeros only, with no marker, unlike OWF.
      byte[] data = new byte[len];
      Array.Copy(input,data,input.Length);
      byte[] result = new byte[8];
      // CBC-MAC: XOR each block into the running value, then encrypt it as a single 8-byte block.
      // An empty input skips the loop and returns 8 zero bytes.
      for(int i=0;i<len;i+=8) {
        // Perform basic CBC of all data to return MAC
        for(int j=0;j<8;j++) {
          result[j] = (byte)(data[i+j] ^ result[j]);
        }
        result = Encrypt(key,result);
      }
      return result;
    }

    /// <summary>
    /// Performs Odd parity
    /// </summary>
    /// <remarks>This function is a convenience function to allow a 2-key triple des key value to be
    /// represented as a 64 hex character string.  This is done by forcing odd parity on the two keys
    /// which actually doubles the key up to map from 112 bits to 128 bits. Or, looked at another way,
    /// it extends a 56 bit key to 64 bits. It also allows a generated key to conform to the key checking 
    /// specified in AS 2805 Part 5.</remarks>
    /// <param name="data">Odd parity performed over the given byte array</param>
    /// <returns>Odd parity</returns>
    public static byte[] OddParity(byte[] data) {
      // We need to do this for each byte
      byte[] result = new byte[data.Length];
      // Output has the same length; the input array is left unchanged.
      for(int i=0;i<data.Length;i++) {
        int count = 0;
        // Bit 0 is the parity bit and gets overwritten, so only bits 1 to 7 are counted. For
        // example, 0x06 counts 2 and becomes 0x07, while 0x03 counts 1 and becomes 0x02.
        for(int j=1;j<8;j++) {
          if(((data[i] >> j) & 0x01) == 0x01) {
            count++;
          }
        }
        result[i] = (byte)(data[i] & 0xfe);
        // If count is even, then 'and' operation will have
        // resulted in having even parity.
        // To force odd parity, set the lowest bit
        if(count % 2 == 0) {
          result[i]++;
        }
      }
      return result;
    }
  }
}
