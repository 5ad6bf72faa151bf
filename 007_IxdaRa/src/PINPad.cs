/*
 * Drives a PIN pad over a serial port. Outgoing payloads are framed with STX/ETX or SI/SO plus an
 * XOR LRC, and the pad's ACK or NAK is awaited with resends. The reply frame is then read,
 * checked, acknowledged and optionally followed by a wait for EOT. Every Command overload converts
 * its arguments and funnels into Command(byte[], byte[], bool), which calls Send, ReadAck, Read,
 * SendAck and ReadEot in that order. The steps share the SerialPort (locked around each read and
 * write), the timeout settings, bufferlen (which bounds frames and port buffers) and the framing
 * choice. Each byte sent or received is reported through TraceEvent as a hex/ASCII dump.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Text;
using System.Diagnostics;
using System.Reflection;

/*
 * Implements PINPad Command Class
 */
namespace Ixdara
{
  public class PINPad
  {
    /*
     * Define ASCII control codes
     */
    public enum ASCII : byte
    {
      NULL = 0x00,
      SOH  = 0x01,
      STX  = 0x02,
      ETX  = 0x03,
      EOT  = 0x04,
      ENQ  = 0x05,
      ACK  = 0x06,
      BELL = 0x07,
      BS   = 0x08,
      HT   = 0x09,
      LF   = 0x0A,
      VT   = 0x0B,
      FF   = 0x0C,
      CR   = 0x0D,
      SO   = 0x0E,
      SI   = 0x0F,
      DC1  = 0x11,
      DC2  = 0x12,
      DC3  = 0x13,
      DC4  = 0x14,
      NAK  = 0x15,
      SYN  = 0x16,
      ETB  = 0x17,
      CAN  = 0x18,
      EM   = 0x19,
      SUB  = 0x1A,
      ESC  = 0x1B,
      FS   = 0x1C,
      GS   = 0x1D,
      RS   = 0x1E,
      US   = 0x1F,
      SP   = 0x20,
      DEL  = 0x7F
    };

    public enum Parity
    {
      none,
      odd,
      even,
      mark,
      space
    } ;

    public enum StopBits
    {
      none = 0,
      one = 1,
      onePointFive = 3,
      two = 2
    };

    public enum Handshake
    {
      none,
      XonXoff,
      CtsRts
    }

    public enum PacketFrameTypes
    {
      STX_ETX,
      SI_S0
    }

    /*
     * Properties
     */
    SerialPort comms;
    /// <summary>
    /// Not initialised, so it starts as STX_ETX, the first enum value. It only selects the framing
    /// bytes for sending; Read accepts either framing.
    /// </summary>
    PacketFrameTypes packetFrameTypes;
    /// <summary>
    /// Milliseconds allowed for a reply frame or an EOT byte; Read and ReadEot set it as the port's
    /// ReadTimeout before each byte.
    /// </summary>
    int timeout = 2500;
    bool useAck = true;
    /// <summary>
    /// Milliseconds allowed for each ACK/NAK byte; ReadAck sets this as the port's ReadTimeout,
    /// replacing timeout for that read.
    /// </summary>
    int timeoutAck = 500;
    /// <summary>
    /// Largest payload Send will frame and largest receive buffer Read accepts; the string Command
    /// overloads also size their receive buffer to it.
    /// </summary>
    int bufferlen = 1024;
    /// <summary>
    /// Collects the text of one trace entry, which is passed to TraceEvent and then emptied.
    /// </summary>
    string traceLog = "";

    /// <summary>
    /// Static, so every new PINPad overwrites it with the file version of the executing assembly.
    /// </summary>
    public static string version = "";
    public static string ComPortNumber = "";

    //Constructor
    public PINPad(string PortName)
    {
      comms = new SerialPort();
      //Configure port
      comms.PortName = PortName;
      // Defaults are 2400 baud, 8 data bits, no parity, one stop bit and no handshake;
      // SetSerialSettings can replace them.
      comms.BaudRate = 2400;
      comms.DataBits = 8;
      comms.Parity = System.IO.Ports.Parity.None;
      comms.StopBits = System.IO.Ports.StopBits.One;
      comms.Handshake = System.IO.Ports.Handshake.None;
      comms.ReadBufferSize = 1024;
      comms.WriteBufferSize = 1024;
      comms.ReadTimeout = 2500;
      comms.WriteTimeout = 1000 ;

      //get Assembly information..
       version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
    }

   //Set serial port settings...
    public void SetSerialSettings(string port,int baud,int databits, Ixdara.PINPad.Parity parity,
      Ixdara.PINPad.StopBits stopbits,Ixdara.PINPad.Handshake handshake)
    {
      // Records the requested port in the Windows event log under this source before the settings
      // are applied.
      EventLog eventLog = new EventLog();
      eventLog.Source = "Ixdara Pinpad";
      eventLog.WriteEntry("VF Port Settings.");
      eventLog.WriteEntry("Comport passed:" + port);
                  
      comms.PortName = port;
      comms.BaudRate = baud;
      comms.DataBits = databits;
      // These casts rely on the local enums having the same numeric values as the System.IO.Ports
      // ones: none..space are 0..4 as Parity expects, StopBits one=1, two=2, onePointFive=3, and
      // CtsRts=2 maps to Handshake.RequestToSend.
      comms.Parity = (System.IO.Ports.Parity)parity;
      comms.StopBits = (System.IO.Ports.StopBits)stopbits;
      comms.Handshake = (System.IO.Ports.Handshake)handshake;
    }

    public int TimeoutPeriod
    {
      get
      {
        return timeout;
      }
      set
      {
        // Accepted range is 1 to 255000 ms; anything outside throws and keeps the old value.
        if(value <= 0)
          throw new Exception("Timeout period must be a positive value");
        if(value > 255000)
          throw new Exception("Timeout period cannot be too long (< 255 seconds)");
        timeout = value;
      }
    }

    public bool UseAckNack
    {
      get
      {
        return useAck;
      }
      set
      {
        useAck = value;
      }
    }

    public int AckTimeoutPeriod
    {
      get
      {
        return timeoutAck;
      }
      set
      {
        // Accepted range is 1 to 5000 ms.
        if(value <= 0)
          throw new Exception("Ack Timeout period must be a positive value");
        if(value > 5000)
          throw new Exception("Ack Timeout period cannot be too long (< 5 seconds)");
        timeoutAck = value;
      }
    }

    public PacketFrameTypes PacketFrameType
    {
      get
      {
        return packetFrameTypes;
      }
      set
      {
        packetFrameTypes = value;
      }
    }
    public int BufferLength
    {
      get
      {
        return bufferlen;
      }
      set
      {
        // Accepted range is 1 to 10240 bytes. The value is also pushed to the port's buffer sizes,
        // which SerialPort refuses to change while the port is open, so set it before Open.
        if(value <= 0)
          throw new Exception("Buffer Length must be a positive value");
        if(value > 10 *1024)
          throw new Exception("Buffer Length cannot be too long (< 10K)");
        bufferlen = value;
        comms.ReadBufferSize = bufferlen;
        comms.WriteBufferSize = bufferlen;
      }
    }

    public bool Online
    {
      get
      {
        return comms.IsOpen;
      }
    }

    /*
     * Public interface for communication
     */
    public void Open()
    {
      // Stale bytes on both sides are discarded right after opening. Any failure is rethrown as a
      // plain Exception whose message has a prefix added.
      try
      {
        comms.Open();
        comms.DiscardInBuffer();
        comms.DiscardOutBuffer();
      }
      catch(Exception e)
      {
        throw new Exception("Failed to establish connection: " + e.Message);
      }
    }

    //Add OpenConnect Method.....
    public bool OpenConnect()
    {
      // Same steps as Open, but failure is reported as false instead of an exception.
      try
      {
        comms.Open();
        comms.DiscardInBuffer();
        comms.DiscardOutBuffer();
        return(true);
      }
      catch(Exception)
      {
        return( false);
      }
    }


    public void Close()
    {
      //Discard data remaining in buffers..
      comms.DiscardInBuffer();
      comms.DiscardOutBuffer();
      comms.Close();
    }

    public void Command(byte[] tosend,byte[] toreceive)
    {
      Command(tosend, toreceive, false);
    }

    public void Command(byte[] tosend, byte[] toreceive, bool eot)
    {
      // The port is opened on demand, and leftover input is always discarded, so bytes that
      // arrived before this command are not read as its reply.
      lock(comms)
      {
      //If port is closed, open it and discard any data in the input buffer
      if(!comms.IsOpen)
      {
        comms.Open();
      }
      comms.DiscardInBuffer();
      comms.DiscardOutBuffer(); //Should not be necessary - but empty it anyway
     }

      //Send the command
      Send(tosend);

      //Wait for Ack
      int retry = 2;
      bool acked = false;
      // With acknowledgements on, the frame is sent once and resent up to twice. Starting from
      // retry = 2, a NAK or timeout resends at retry 2 and 1, and the third failure exits when
      // retry reaches 0. That makes three waits in all, then the exception below.
      while(useAck && retry >= 0)
      {
        try
        {
          acked = ReadAck();
          if(acked)
            break;
        }
        catch(TimeoutException)
        {
        }
        if(retry <= 0)
          break;
        retry--;
        Send(tosend);
      }

      if(useAck && !acked)
        throw new Exception("No acknowledgement from PINPad");

      //If no receiving buffer provided, return - assume caller will access
      //device directly
      if(toreceive == null)
        return;

      // Read blocks until one whole frame with a good LRC arrives. A bad LRC makes Read send NAK
      // and read again, so only a timeout ends it here.
      try
      {
        Read(toreceive);
      }
      catch(TimeoutException)
      {
        throw new Exception("No response from PINPad");
      }
      //Send Ack
      if(useAck)
        SendAck();

      //Wait for EOT
      if(eot)
      {
        try
        {
          ReadEot();
        }
        catch(TimeoutException)
        {
          throw new Exception("No end of transaction from PINPad");
        }
      }

    }

    public void Command(byte[] tosend,ref string toreceive)
    {
      Command(tosend, ref toreceive, false);
    }
    public void Command(byte[] tosend, ref string toreceive, bool eot)
    {
      // Sized to bufferlen so that Read's size check passes. The new array is zero-filled, which
      // the scan below uses to find where the reply ends.
      byte[] rawreceive = new byte[bufferlen];
      Command(tosend, rawreceive, eot);

      //Find end of return buffer
      int slen = 0;
      // Stops one past the first zero byte, and TrimEnd removes that zero. For example, a reply
      // "OK" gives bytes 4F 4B 00, so slen is 3 and the result is "OK". A zero byte inside a reply
      // cuts the string there.
      do
      {
      }
      while(rawreceive[slen++] != 0);
      toreceive = Encoding.ASCII.GetString(rawreceive,0,slen).TrimEnd('\0');
    }

    public void Command(string tosend,ref string toreceive)
    {
      Command(tosend, ref toreceive, false);
    }

    public void Command(string tosend, ref string toreceive, bool eot)
    {
      //Convert string into ByteArray
      int count = Encoding.ASCII.GetByteCount(tosend);
      byte[] bytesSend = new byte[count];
      byte[] bytes = Encoding.ASCII.GetBytes(tosend);
      for(uint i=0; i<count; i++)
      {
        bytesSend[i] = bytes[i];
      }

      byte[] rawreceive = new byte[bufferlen];
      Command(bytesSend, rawreceive, eot);

      //Find end of return buffer
      int slen = 0;
      do
      {
      }
      while(rawreceive[slen++] != 0);
      toreceive = Encoding.ASCII.GetString(rawreceive,0,slen).TrimEnd('\0');
    }

    public void Command(byte[] tosend)
    {
      Command(tosend, false);
    }
    public void Command(byte[] tosend, bool eot)
    {
      // A null receive buffer makes Command return after the ACK, so eot has no effect through
      // this overload.
      Command(tosend,null,eot);
    }

    public void Command(string tosend)
    {
      Command(tosend, false);
    }
    public void Command(string tosend, bool eot)
    {
      //Convert string into ByteArray
      int count = Encoding.ASCII.GetByteCount(tosend);
      byte[] bytesSend = new byte[count];
      byte[] bytes = Encoding.ASCII.GetBytes(tosend);
      for(uint i=0; i<count; i++)
      {
        bytesSend[i] = bytes[i];
      }
      Command(bytesSend,null,eot);
    }

    /*
     * Internal functions for communication
     */
    protected void Send(string tosend)
    {
      Send(Encoding.ASCII.GetBytes(tosend));
    }
    /// <summary>
    /// The frame is opener, payload, closer, LRC. For payload 31 32 with STX_ETX it is 02 31 32 03
    /// 00, since 31^32^03 = 00.
    /// </summary>
    protected void Send(byte[] tosend)
    {
      //Create framse STX n ETX/SO n 1 1
      int baselen = tosend.Length;
      if(baselen > bufferlen)
        throw new Exception("Data to send exceeds buffer maximum length - increase maximum buffer length");
      int len = baselen + 3;
      byte[] wrapped = new byte[len];
      wrapped[0] = (packetFrameTypes == PacketFrameTypes.STX_ETX) ? (byte)ASCII.STX : (byte)ASCII.SI;
      for(int i=0; i<baselen; i++)
        wrapped[i+1] = tosend[i];
      wrapped[baselen+1] = (packetFrameTypes == PacketFrameTypes.STX_ETX) ? (byte)ASCII.ETX : (byte)ASCII.SO;
      // The last byte is still 0 when this is called, so the length rule in CalcLRC holds. A
      // payload byte equal to ETX or SO ends the XOR early.
      wrapped[baselen+2] = CalcLRC(wrapped);

      //Send it
      lock (comms) //Protect from concurrent access by multiple threads
      {
        comms.Write(wrapped,0,len);
        // The 50 ms pause happens while the lock is held, so no other write can start until it
        // ends.
        Thread.Sleep(50); //Allow transmission to complete
      }
      //Trace
      TraceDump("Send----->",wrapped,len);
    }

    protected void SendAck()
    {
      byte[] data = new byte[1]; data[0] = (byte)ASCII.ACK;
      lock (comms) //Protect from concurrent access by multiple threads
      {
        comms.Write(data,0,1);
      }
      // Trace
      TraceDump("Ack------>",data,1);
    }

    protected void SendNack()
    {
      byte[] data = new byte[1]; data[0] = (byte)ASCII.NAK;
      lock (comms) //Protect from concurrent access by multiple threads
      {
        comms.Write(data,0,1);
      }
      // Trace
      TraceDump("Nack----->",data,1);
    }

    protected void Read(byte[] toreceive)
    {
      //Check against buffer length property
      if(toreceive.Length > bufferlen)
        throw new Exception("Buffer to receive data exceeds buffer maximum length - increase maximum buffer length");

      //Read response - STX n ETX/SO n 1 1
      bool found = false;
      bool finish = false;
      byte rxbyte;
      // The three extra bytes hold the opener, the closer and the LRC around the payload.
      byte[] wrapped = new byte[toreceive.Length + 3];
      int wraplen = 0;
      // Bytes before an STX or SI are discarded. After one arrives, bytes are stored up to and
      // including the first ETX or SO. The next byte read ends the loop and is taken as the LRC.
      while(true)
      {
        lock (comms)
        {
          comms.ReadTimeout = timeout;
          rxbyte = (byte)comms.ReadByte();
        }
        if(found)
        {
          if(finish)
            break;

          if(rxbyte == (byte)ASCII.ETX || rxbyte == (byte)ASCII.SO)
          {
            finish = true;
          }
          if(wraplen >= bufferlen)
            throw new Exception("Receive buffer maximum length exceeded - increase maximum buffer length");
          wrapped[wraplen++] = rxbyte;
        }
        else //!found
        {
          if(rxbyte == (byte)ASCII.STX || rxbyte == (byte)ASCII.SI)
          {
            wrapped[wraplen++] = rxbyte;
            found = true;
          }
          else
          {
            TraceDump("<--Discard",rxbyte);
          }
        }
      }
      wrapped[wraplen++] = rxbyte;  //The LRC

      //Check LRC
      if(CalcLRC(wrapped,wraplen) != rxbyte)
      {
        TraceDump("<--Discard",wrapped,wraplen);
        //Send a Nack and read the frame the PINPad sends again
        if(!useAck)
          throw new Exception("Bad LRC in response from PINPad");
        SendNack();
        Read(toreceive);
      }
      else
      {
        TraceDump("<--Receive",wrapped,wraplen);

        //Copy to caller's buffer
        Array.Copy(wrapped,1,toreceive,0,wraplen-3);
      }
    }

    /// <summary>
    /// Skips any byte that is not ACK or NAK, and returns true for ACK and false for NAK. ReadByte
    /// throws TimeoutException when timeoutAck passes with no byte, which Command catches as a
    /// failed attempt.
    /// </summary>
    protected bool ReadAck()
    {
      byte rxbyte;
      while(true)
      {
        lock (comms)
        {
          comms.ReadTimeout = timeoutAck;
          rxbyte = (byte)comms.ReadByte();
        }
        if(rxbyte == (byte)ASCII.ACK || rxbyte == (byte)ASCII.NAK)
        {
          TraceDump(rxbyte == (byte)ASCII.ACK ? "<------Ack" : "<-----Nack",rxbyte);
          return rxbyte == (byte)ASCII.ACK;
        }
        else
        {
          TraceDump("<--Discard",rxbyte);
        }
      }
    }

    /// <summary>
    /// Discards bytes until EOT arrives; a TimeoutException from ReadByte ends the wait and reaches
    /// Command.
    /// </summary>
    protected void ReadEot()
    {
      byte rxbyte;
      while(true)
      {
        lock (comms)
        {
          comms.ReadTimeout = timeout;
          rxbyte = (byte)comms.ReadByte();
        }
        if(rxbyte == (byte)ASCII.EOT)
        {
          TraceDump("<------Eot",rxbyte);
          return;
        }
        else
        {
          TraceDump("<--Discard",rxbyte);
        }
      }
    }
    /*
     * LRC for the passed buffer from STX/SI to ETX/SO inclusive
     */
    protected byte CalcLRC(byte[] data)
    {
      // Used when sending: the XOR runs from index 1 up to and including the first ETX or SO. Not
      // finding one before the end of the array throws.
      int last = data.Length;  //Relies on length being LRC position = 1+ETX/SO
      byte lrc = 0;
      int i;
      for (i=1; i<last; i++)
      {
        if(data[i] == (byte)ASCII.ETX || data[i] == (byte)ASCII.SO)
          break;
        lrc ^= data[i];
      }
      if(i == last) //Was not found!
      {
        throw new Exception("Cannot calculate LRC as ETX/SO was not found before the end of the data provided");
      }
      lrc ^= data[i];
      return lrc;
    }

    /// <summary>
    /// Used when receiving: the bytes at indexes 1 to len-2 are XORed, skipping the opener at 0 and
    /// the LRC at len-1.
    /// </summary>
    protected byte CalcLRC(byte[] data, int len)
    {
      byte lrc = 0;

      //Checked for in calling function
      //Skip STX (i=0) and LRC (i=len-1)
      for (int i=1; i<len-1; i++)
        lrc ^= data[i];
      return lrc;
    }

    /*
     * Generate a trace dump...
     */
    protected void TraceDump(string lead,byte data)
    {
      // Builds one entry, raises TraceEvent only if there are subscribers, then empties the log.
      // Handlers run while the lock is held.
      lock(traceLog)
      {
        traceLog += lead + Environment.NewLine + GenerateTraceDump(data);
        if(TraceEvent != null)
        {
          TraceEvent(this,new TraceEventArgs(traceLog));
        }
        traceLog = ""; //Clear it
      }
    }

    protected void TraceDump(string lead,byte[] data,int length)
    {
      lock(traceLog)
      {
        traceLog += lead + Environment.NewLine + GenerateTraceDump(data,length);
        if(TraceEvent != null)
        {
          TraceEvent(this,new TraceEventArgs(traceLog));
        }
        traceLog = ""; //Clear it
      }
    }

    protected string GenerateTraceDump(byte data)
    {
      byte[] send = new byte[1]; send[0] = data;
      return GenerateTraceDump(send,1);
    }

    /// <summary>
    /// Prints 16 bytes per line: the hex column is "XX " per byte, so 48 characters, and control
    /// bytes appear as '.' in the ASCII column. A last partial line is padded to 48 and 16 columns;
    /// for example 02 41 becomes "02 41" padded, then "| .A".
    /// </summary>
    protected string GenerateTraceDump(byte[] data,int length)
    {
      string temp = "", hex = "", ascii = "";
      for (int i=0; i<length; i++)
      {
        hex += data[i].ToString("X2") + " ";
        ascii += Encoding.ASCII.GetString(data,i,1);
        // Strip control chars from string
        if(Char.IsControl(ascii,ascii.Length-1))
        {
          ascii = ascii.Remove(ascii.Length-1,1) + ".";
        }

        if((i+1) % 16 == 0)
        {
          temp += hex + " | " + ascii + " |" + Environment.NewLine;
          hex = ascii = "";
        }
      }
      if(hex.Length != 0)
        temp += String.Format("{0,-48}",hex) + " | " + String.Format("{0,-16}",ascii) + " |" + Environment.NewLine;
     return temp;
    }

    /*
     * Event Handling
     */
    public event TraceEventHandler TraceEvent;
  }

  public delegate void TraceEventHandler(object sender, TraceEventArgs e);

  /// <summary>
  /// Carries the text of one trace entry from TraceDump to TraceEvent handlers.
  /// </summary>
  public class TraceEventArgs : EventArgs
  {
    readonly string text;

    public TraceEventArgs(string text)
    {
      this.text = text;
    }
    public string Text
    {
      get
      {
        return text;
      }
    }
  }
}
