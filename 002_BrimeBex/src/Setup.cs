/*
 * Drives a device over one NetworkStream by writing fixed command byte frames and reading short
 * replies. It keeps the state those exchanges produce: the current mode, the device type taken
 * from the serial number prefix, and the packet size worked out from the firmware version text.
 * bInitialize stores the stream and resets the device through iResetDevice. doDeviceReset and
 * doDeviceValidation query the serial number and firmware first, and each runs only until its own
 * flag is set. iModeChange moves the device between peripherals, gated by the feature flags, and
 * records the mode that iGetCurrentMode and iVerifyDevice read back. Every exchange uses
 * GlobalStream, so a stream must be supplied before any other call; replies are awaited with fixed
 * sleeps and DataAvailable polling, and the static toWaitCommStopRecv flag ends those busy waits
 * when it becomes true.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace BrimeBex
{
	public class Setup
	{
		private static String SDK_VERSION = "2.0.0 ";
		/// <summary>
		/// SDK_VERSION ends with a space, so TAG reads as the SDK text, a space, then "Setup ".
		/// </summary>
		public static String SDK = "Jalnonor IBC SDK - " + SDK_VERSION;
		private static String TAG = SDK + "Setup ";
		
		//bluetooth stream
		private NetworkStream GlobalStream;	
		
		public static bool help = true;
		
		//features
		private bool P_PRI_MAG = false;
		/// <summary>
		/// Feature flags start false, and iModeChange refuses a peripheral whose flag is false with
		/// SM_INACTIVE_PERIPHERAL; P_CL_SC is the one with a setter, setCLSCRMode.
		/// </summary>
		private bool P_FPS = false;
		private bool P_PRI_SC = false;
		private bool P_SEC_SC = false;
		private bool P_S_PRT1 = false;
		private bool P_S_PRT2 = false;
		private bool P_SAM = false;
		private bool P_CL_SC = false;
		private bool P_GPS = false;
		
		/// <summary>
		/// Formatted once when the instance is built, so it holds construction time, not the time
		/// of any later call.
		/// </summary>
		private String sTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.ffffff tt") + " ";
	
		/// <summary>
		/// Starts invalid, so iGetCurrentMode returns INVALIDMODE until a reset, reinitialisation
		/// or mode change sets it.
		/// </summary>
		private Modes CurrentMode = Modes.INVALID_MODE;
	
		/// <summary>
		/// iModeChange switches on these mode constants, and iGetCurrentMode returns them for the
		/// matching Modes members.
		/// </summary>
		public const int PRINTER_MAGCARD = 1;			// Printer & Magstripe mode constant 
		internal const int FPS = 2;						// FPS mode constant 
		internal const int PRIMARYSMARTCARD = 3;		// Primary smartcard mode constant
		internal const int SECONDARYSMARTCARD = 4;		// Secondary smartcard mode constant
		internal const int SERIALPORT_1 = 5;			// serial port 1 mode constant
		internal const int SERIALPORT_2 = 6;			// serial port 2 mode constant
		internal const int CLSCR = 7;					// contactless mode constant
		internal const int SAM = 8;						// SAM mode constant 
		internal const int INVALIDMODE = -25;			// Invalid mode constant 
		/// <summary>
		/// Status codes returned by the public methods; several private helpers also store one in
		/// returnCode.
		/// </summary>
		public const int SUCCESS						=	0;		// Successful return value
		public const int FAILURE						=	-1;		// Failure return value
		public const int PARAM_ERROR					=	-3;		// Parameter error in function
		public const int SM_INACTIVE_PERIPHERAL			=	-52;
		public const int PR_NO_RESPONSE					=	-11;

		/// <summary>
		/// getCurrentPaketSize works out the controller in a local variable and does not store it
		/// here.
		/// </summary>
		internal CONTROLLER eCurrCntrlr;
		
		/// <summary>
		/// Command frames are written exactly as listed. PrnMode is sent before resets and
		/// reinitialisation, RESETBaudChange is the reset that expects a reply, and Fps and FWV_Ezy
		/// are the two probes of iIsDeviceConnected.
		/// </summary>
		private readonly Byte[] ScrMode={(Byte)0x8A,(Byte)0xC9,(Byte)0x93,(Byte)0x04,(Byte)0x5E};
		private readonly Byte[] PrnMode={(Byte)0x8A,(Byte)0xC9,(Byte)0x92,(Byte)0x04,(Byte)0x5F};
		private readonly Byte[] RESETBaudChange={(Byte)0x8A,(Byte)0xC8,(Byte)0x04};
		private readonly Byte[] Fps={(Byte)0x8A,(Byte)0xC9,(Byte)0x91,(Byte)0x04,(Byte)0x5c};
		private readonly Byte[] FWV_Ezy={(Byte)0x8A,(Byte)0x92,(Byte)0x10,(Byte)0x00,(Byte)0x00,(Byte)0x04};

		
		private long timeOut=3000;
		private bool priNadPcb=false;
		private bool secNadPcb=false;
		/// <summary>
		/// iModeChange sets priMode and secMode as a pair, so at most one is true after a smartcard
		/// mode switch.
		/// </summary>
		internal bool priMode=false;
		internal bool secMode=false;

		/// <summary>
		/// Guard for doDeviceReset: once it is true, that method returns at once. iResetDevice sets
		/// it without checking it. It is volatile, so a value written on one thread is seen by
		/// others.
		/// </summary>
		internal volatile bool bDeviceReset=false;

		internal bool isDeviceReset(){
			return bDeviceReset;
		}

		internal void setDeviceReset(bool bDeviceReset){
			this.bDeviceReset=bDeviceReset;
		}

		// Device type
		internal enum ESYSDEVICE{
			Impress=0,Leopard=1,Falcon=2,Lily=3,Identi5=4,Leopard_Mini=5,Pride=6,Legend=7,Impress_IBC=8,Unknown=9
		};

		/// <summary>
		/// Stays Impress until doDeviceReset or doDeviceValidation identifies the device.
		/// </summary>
		internal ESYSDEVICE eCurrentDevice=ESYSDEVICE.Impress;

		// Current device controller
		internal enum CONTROLLER{
			Freescale=0,Renasys=1
		};

		//Current device packet size
		internal enum PACKET{
			CMP_256=0,CMP_2200=1,UN_CMP = 2
		};

		/// <summary>
		/// Defaults to CMP_256 until a reset or validation recomputes it from the firmware version.
		/// </summary>
		internal PACKET pCurrentPacket= PACKET.CMP_256;

		internal NetworkStream getGlobalStream(){
			return GlobalStream;
		}

		/// <summary>
		/// Reports its outcome only through returnCode; any exception from writing or flushing is
		/// absorbed and recorded as FAILURE.
		/// </summary>
		private void Write(Byte[] buffer)
		{
			try
			{
				GlobalStream.Write(buffer, 0, buffer.Length);
				GlobalStream.Flush();
				returnCode = SUCCESS;
			}
			catch(System.Exception e)
			{
				returnCode = FAILURE;
			}
		}

		/// <summary>
		/// Discards every byte already waiting, so the next read does not pick up leftovers. A null
		/// stream is skipped and read errors are ignored.
		/// </summary>
		private void vFlushJunkData()
		{
			try
			{
				if (GlobalStream != null) {
					while(GlobalStream.DataAvailable){
						GlobalStream.ReadByte();
					}
				}
			}
			catch(System.Exception e)
			{
			}
		}
	
		internal CONTROLLER getCurrentCtrl(){
			return eCurrCntrlr;
		}

		internal ESYSDEVICE getCurrentDevice(){
			return eCurrentDevice;		
		}
		/// <summary>
		/// Impress, or text without "V", gives CMP_256. Otherwise a version containing "R" takes
		/// the Renasys rules and any other version takes the Freescale rules, and each path that
		/// misses its threshold ends at CMP_256.
		/// </summary>
		internal PACKET getCurrentPaketSize(ESYSDEVICE edev,String firmware)
		{
			if(edev==ESYSDEVICE.Impress)
			{
				return PACKET.CMP_256;
			}
				
			/*Firmware version of device*/
			
			if(!firmware.Contains("V")){
				return PACKET.CMP_256;
			}

			
			String[] splittag = new String[]{"V"};
			// With firmware "AB V1.9" the split gives {"AB ", "1.9"}, so fwVersion is "1.9".
			String[] strarr = firmware.Split(splittag,StringSplitOptions.None);
			String fwVersion = strarr[strarr.Length-1];
			
			CONTROLLER eCurCtrlr = CONTROLLER.Freescale;
					
			/*Check for controller made*/
				if(fwVersion.Contains("R")){
					eCurCtrlr = CONTROLLER.Renasys; 
				}else{
					eCurCtrlr = CONTROLLER.Freescale; 
				}			


			// Each Renasys case strips "R" and ".", keeps the leading digits through the regex
			// split, and compares that number with a per-device threshold. A case below its
			// threshold breaks out and reaches the else branch further down, which returns
			// CMP_256.
			if(eCurCtrlr == CONTROLLER.Renasys){
				switch(edev)
				{
					case ESYSDEVICE.Falcon:
						if(fwVersion.Contains("R")){
							String fw1= fwVersion.Replace("R","");
							if(fwVersion.Contains("V")){
								fw1= fwVersion.Replace("V","").Trim();
								fw1 = System.Text.RegularExpressions.Regex.Split(fw1, @"(?<=\d)(?=\D)")[0].Trim();
								
								short t= Int16.Parse(fw1);
								if(t>=5){
									
									return PACKET.CMP_2200;
								}	
							}
							
							// In the Falcon branch fw1 still holds fwVersion with "R" removed when fwVersion
							// has no "V". For example "0.8R" gives "0.8", then "08", then 8, which
							// is at least 8, so the result is CMP_2200.
							fw1= fw1.Replace(".","").Trim();
							// The split falls between a digit and a following non-digit, so
							// element 0 runs up to the first such boundary: "12b3" splits into
							// "12" and "b3", and 12 is parsed.
							fw1 = System.Text.RegularExpressions.Regex.Split(fw1, @"(?<=\d)(?=\D)")[0].Trim();
								
								short temp= Int16.Parse(fw1);
								if(temp>=8){
									return PACKET.CMP_2200;
								}
						}
						break;
					case ESYSDEVICE.Leopard:
						if(fwVersion.Contains("R")){
							String fw1= fwVersion.Replace("R","");
							
							fw1= fw1.Replace(".","").Trim();
							fw1 = System.Text.RegularExpressions.Regex.Split(fw1, @"(?<=\d)(?=\D)")[0].Trim();
							
							// For example "0.5R" becomes "05", parses to 5 and gives CMP_2200,
							// while "0.4R" gives 4 and falls through to CMP_256.
							short t= Int16.Parse(fw1);
							if(t>=5){
								return PACKET.CMP_2200;
							}
						}
						break;
					case ESYSDEVICE.Leopard_Mini:
						if(fwVersion.Contains("R")){
							String fw1= fwVersion.Replace("R","");
							fw1= fw1.Replace(".","").Trim();
							
							fw1 = System.Text.RegularExpressions.Regex.Split(fw1, @"(?<=\d)(?=\D)")[0].Trim();
							
							short t= Int16.Parse(fw1);
							// Leopard_Mini needs 8: "0.7R" gives 7 and ends at CMP_256, while
							// "0.8R" gives CMP_2200.
							if(t>=8){
								return PACKET.CMP_2200;
							}		
						}
						break;
						
					// Renasys firmware on any other device type gets CMP_256.
					default:
							return PACKET.CMP_256;
				}
			
			}
			if(eCurCtrlr == CONTROLLER.Freescale){
				switch(edev)
				{
					// Breaking here leads to the final return of CMP_256.
					case ESYSDEVICE.Leopard_Mini:
						// No freescale controller in leopard mini
						break;
						
					case ESYSDEVICE.Falcon:
					
						String fw1= fwVersion.Replace(".","");
						fw1 = System.Text.RegularExpressions.Regex.Split(fw1, @"(?<=\d)(?=\D)")[0].Trim();
						
						// "1.9" becomes "19" and 19 gives CMP_2200; "1.8" gives 18 and ends at
						// CMP_256.
						short t= Int16.Parse(fw1);
						if(t>=19){
							return PACKET.CMP_2200;
						}	
							
						break;
					case ESYSDEVICE.Leopard:
						fw1= fwVersion.Replace(".","").Trim();
                       
						String[] splitVal = System.Text.RegularExpressions.Regex.Split(fw1, @"(?<=\d)(?=\D)");
						bool alpFlag = false;
						bool numFlag = false;
						if(splitVal.Length>1){
							// A suffix after the digits counts only when its first character has a
							// code of 70 or more. A number of exactly 18 needs such a suffix to
							// reach CMP_2200, while any number above 18 qualifies without one. So
							// "1.8" with such a suffix passes, plain "1.8" does not, and "1.9"
							// does.
							if(((byte)splitVal[1].Trim()[0]&0xFF)>=70){
								alpFlag= true;
							}
						}
						
						t= Int16.Parse(splitVal[0].Trim());
						if(t>=18){
							numFlag=true;
						}
						
						if(t>18)
						{
							return PACKET.CMP_2200;
						}
						if(numFlag && alpFlag)
						{
							return PACKET.CMP_2200;
						}
						
						break;
					default:
						return PACKET.CMP_256;
				}
			}else{
				return PACKET.CMP_256;
			}
			return PACKET.CMP_256;
		}
		
		internal PACKET getCurrentPaketSize()
		{
			return pCurrentPacket;
		}

		internal ESYSDEVICE getCurrentDevice(String sDevName){
			// Prefixes are tested in this order with ordinal comparison, so a name starting "LEP"
			// is classed as Leopard before the shorter "LE" test for Legend is reached. A name
			// that matches no prefix is Unknown.
			if(sDevName.StartsWith("SLNO",StringComparison.Ordinal)){
				return ESYSDEVICE.Impress;
			}else if(sDevName.StartsWith("LEP",StringComparison.Ordinal)){
				return ESYSDEVICE.Leopard;	
			}else if(sDevName.StartsWith("LMP",StringComparison.Ordinal)){
				return ESYSDEVICE.Leopard_Mini;
			}else if(sDevName.StartsWith("FIMP",StringComparison.Ordinal)){
				return ESYSDEVICE.Falcon;
			}else if(sDevName.StartsWith("IIMP",StringComparison.Ordinal)){
				return ESYSDEVICE.Identi5;
			}else if(sDevName.StartsWith("LIMP",StringComparison.Ordinal)){
				return ESYSDEVICE.Lily;
			}else if(sDevName.StartsWith("PG", StringComparison.Ordinal)||sDevName.StartsWith("PE", StringComparison.Ordinal)){
				return ESYSDEVICE.Pride;
			}else if(sDevName.StartsWith("LG", StringComparison.Ordinal)||sDevName.StartsWith("LE", StringComparison.Ordinal)){
				return ESYSDEVICE.Legend;
			}else{
				return ESYSDEVICE.Unknown;
			}
		}

		//Device Reset After Device Selection The Device need to be reset and current mode need to be changed to printer mode (default mode), that funtion is performed here.
		public int doDeviceReset(){
			// A prior success makes it return 0 without contacting the device. The printer-mode
			// frame goes out with no read, then the serial number decides the device type. A null
			// serial stops with PR_NO_RESPONSE and leaves the flag unset, so a later call tries
			// again.
			if(isDeviceReset()){
			
				return 0;
			}
		
			if(sendrecv(PrnMode,false)!=null)
			{
			
			}
			

			String sSerialNumber = sGetSerialNumber();
			
			if(sSerialNumber == null)
			{
				return PR_NO_RESPONSE;
			}
			
			eCurrentDevice = getCurrentDevice(sSerialNumber);
						
			String fwvs = "";
			long iDelayTime = 1500;
			/*Get Firmware version*/
			if(eCurrentDevice != ESYSDEVICE.Impress){
              // A failed query becomes "" rather than null, because getCurrentPaketSize calls
              // Contains on it; "" then yields CMP_256. Impress skips the query, and
              // getCurrentPaketSize gives it CMP_256 anyway.
              fwvs = sGetFirmwareVersion() ?? "";
      		  iDelayTime = 1500;			
			}else{
			  // Impress waits 3000 ms after the reset command, other devices 1500 ms.
			  iDelayTime = 3000;  
			}
			/*Check the firmware is created by renasys or freescale controller*/
			pCurrentPacket = getCurrentPaketSize(eCurrentDevice,fwvs);
						
			//Reset the device here						
			System.Threading.Thread.Sleep(300);
			// The reset expects a reply, which sendrecv reads through GetdataBaud; the reply bytes
			// are not examined here.
			if(sendrecv(RESETBaudChange,true)!=null)
			{
			}
			
			//change the baudrate here
			System.Threading.Thread.Sleep(Convert.ToInt16(iDelayTime)); 
					
      		// The device is marked reset and put in printer mode only after the full sequence, so
      		// an early return above leaves both unchanged.
      		setDeviceReset(true);
			CurrentMode = Modes.PRINTER_MAG_MODE;
			return SUCCESS;
		}

		/// <summary>
		/// Set by iVerifyDevice on a serial number match; once it is true, later calls return
		/// SUCCESS at once.
		/// </summary>
		private volatile bool bDeviceVerified=false;

		internal bool isDeviceVerified(){
			return bDeviceVerified;
		}

		internal void setDeviceVerified(bool bDeviceVerified){
			this.bDeviceVerified=bDeviceVerified;
		}

		private volatile bool blAlreadyActivated=false;
		private int iDeviceListFileId;
		
		
		private bool checkVal(String firmware){
			return false;
		}
		
        //Get Device Firmware Version
		private String sGetFirmwareVersion() 
		{ 
			// Sends the firmware query, then spins until the stream reports data or
			// toWaitCommStopRecv turns true, which gives null with returnCode PR_NO_RESPONSE. A
			// single read of at most 25 bytes follows.
			int returnval=0;
	    	int maxbyte=25;
	    	Byte[] data=  new Byte[maxbyte];
	    	
	    
			Byte[] GFW={(Byte)0x8A,(Byte)0xCA,(Byte)0x04};
			
			try
			{
			    //Critical Section of code start**************//
		   		
		   		toWaitCommStopRecv = false;
			    System.Threading.Thread.Sleep(100);
			    GlobalStream.Write(GFW, 0, GFW.Length);
				
			    System.Threading.Thread.Sleep(100);
			  
				//* Critical Section of code End **************//   
			   			  					
			 do 
			 {
				if (toWaitCommStopRecv){
					returnCode = FAILURE;
					returnCode = PR_NO_RESPONSE;
					return null;
				}          
			 }while(!GlobalStream.DataAvailable);
			

			  
			  returnval=GlobalStream.Read(data,0,data.Length);
			  
			  if(returnval>0) 
			  {		
			  	 	// Drops the first 2 bytes and the last byte, so a 10-byte reply yields the
			  	 	// characters in bytes 2 to 8. With fewer than 3 bytes the count is negative,
			  	 	// GetString throws and the catch returns null.
			  	 	String fw=System.Text.Encoding.ASCII.GetString(data,2,returnval-3).Trim(); 
			   	   	returnCode = SUCCESS;
					return fw;
			  }
			  else
			  {
			  	returnCode = FAILURE;
			   	return null;
			  }
      	}
      	catch(System.Exception e)
      	{
      		returnCode = FAILURE;
      		return null;
      	}
    }
      //Get Device Serial Number
    private String sGetSerialNumber() 
    {
    	// Same exchange as sGetFirmwareVersion, except that it drains leftover input first and
    	// waits 500 ms after writing.
    	int returnval=0;
    	int maxbyte=25;
    	Byte[] data=  new Byte[maxbyte];
    	
    	Byte[] GSN={(Byte)0x8A,(Byte)0xCD,(Byte)0x99,(Byte)0x04};
    	 
	    
		try
		{
		   vFlushJunkData();
		   //Critical Section of code start**************//
		   toWaitCommStopRecv = false;
		   System.Threading.Thread.Sleep(100);
		   GlobalStream.Write(GSN,0,GSN.Length);
		   System.Threading.Thread.Sleep(500);
		   //* Critical Section of code End **************//   
			  
		 do 
		 {
			if(toWaitCommStopRecv){
				returnCode = FAILURE;
				returnCode = PR_NO_RESPONSE;
				return null;	
			}          
		 }while(!GlobalStream.DataAvailable);
		
		
		  returnval=GlobalStream.Read(data,0,data.Length);
		
		  if(returnval>0)
		  {
		   	// Skips 3 leading bytes and the last byte, so a 12-byte reply gives the 8 characters
		   	// in bytes 3 to 10. Fewer than 4 bytes throws and ends in the catch with null.
		   	String sn=System.Text.Encoding.ASCII.GetString(data,3,returnval-4).Trim(); 
		   returnCode = SUCCESS;
		   return sn;
		  
		  }
		  else
		  {
		   returnCode = FAILURE;
		   return null;
		  }
    	}
    	catch(System.Exception e)
    	{
    		returnCode = FAILURE;
    		return null;
    	}
    }
    
    /// <summary>
    /// Last status recorded by Write and the query helpers; each of them overwrites it, so it
    /// reflects only the most recent one.
    /// </summary>
    private int returnCode = SUCCESS;
    
		public int iResetDevice()
		{
			// Unlike doDeviceReset, this ignores the reset flag and always runs. It does not query
			// serial number, firmware or packet size, so eCurrentDevice and pCurrentPacket keep
			// their values. A missing stream gives PARAM_ERROR before anything is sent.
			try
			{
				try
				{
					if (GlobalStream == null) {
						return PARAM_ERROR;
					}
				}
				catch(System.Exception e)
				{
					return PARAM_ERROR;
				}

				// Raises the global flag, which also sets every per-peripheral changed flag.
				setIOstGlbChanged(true);
				
      			vFlushJunkData();
      		 
      			//To perform sync of Device and App, it helps to Read 93 or clear 93 or junk value from the device  
        		if(sendrecv(PrnMode,false)!=null)
				{
					
				}
				System.Threading.Thread.Sleep(500);
			
      	  		//Device Reset       
      	  		if(sendrecv(RESETBaudChange,true)!=null)
				{
				}
			
				//Delay of more time needed because of new Identi5 device
				System.Threading.Thread.Sleep(1500); 
			
				setDeviceReset(true);
		  			
      			CurrentMode = Modes.PRINTER_MAG_MODE;
      			return SUCCESS;
			}
			catch(System.Exception e)
			{
				return FAILURE;
			}
		}

		
		/// <summary>
		/// Guard for doDeviceValidation; once it is true, that method returns SUCCESS without
		/// contacting the device.
		/// </summary>
		private volatile bool bDeviceValidation=false;

		internal bool isDeviceValidation(){
			return bDeviceValidation;
		}

		/// <summary>
		/// Sets bDeviceValidation; the parameter name does not refer to the reset flag.
		/// </summary>
		internal void setDeviceValidated(bool bDeviceReset){
			bDeviceValidation=bDeviceReset;
		}
		

		// Start of doDeviceValidation

		internal int doDeviceValidation()
		{
			// Like doDeviceReset, it sends the printer-mode frame and requires a serial number,
			// with null giving PR_NO_RESPONSE. It differs in three ways: it treats the device as
			// Identi5 whatever the serial says, sends no reset, and sizes packets with
			// getCurrentPaketSizeIdenti5.
			if(isDeviceValidation()){
			
				return SUCCESS;
			}
		
			if(sendrecv(PrnMode,false)!=null)
			{
			
			}
		    
		    String sSerialNumber = sGetSerialNumber();
		    if(sSerialNumber == null)
		    {
		    	return PR_NO_RESPONSE;
		    }
      		eCurrentDevice = ESYSDEVICE.Identi5;
			/*Get Firmware version*/
			String fwvs = "";
			// Identi5 is never Impress, so the firmware is always queried here.
			if(eCurrentDevice != ESYSDEVICE.Impress){
				fwvs = sGetFirmwareVersion() ?? "";
			}
			pCurrentPacket = PACKET.CMP_2200;
			pCurrentPacket = getCurrentPaketSizeIdenti5(ESYSDEVICE.Identi5,fwvs);
      		setDeviceValidated(true);
			return SUCCESS;
		}
		
		/// <summary>
		/// Identi5 variant: the last whitespace-separated token of the firmware is parsed. With or
		/// without "R", a leading number of 4 or more gives CMP_2200. For example "V1.4" has "V" and
		/// "." removed to give "14".
		/// </summary>
		internal PACKET getCurrentPaketSizeIdenti5(ESYSDEVICE edev,String firmware)
		{
			/*Firmware version of device*/
			
			if(!firmware.Contains("V")){
				// Without "V" the result is CMP_256. Otherwise splitting with an empty separator
				// array splits on whitespace and drops empty entries, so "FW  V3.9R" gives the
				// last token "V3.9R".
				return PACKET.CMP_256;
			}
			
			String[] fwArr = firmware.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
			
			String tfirm = fwArr[(fwArr.Length-1)];
			
			if(tfirm.Contains("R")){
				// This branch keeps the ".", so only the digits before it count: "V3.9R" becomes
				// "3.9", splits to "3" and ends at CMP_256, while "V4.1R" gives 4 and CMP_2200.
				String fw =tfirm.Replace("R","").Replace("V","");
				fw = System.Text.RegularExpressions.Regex.Split(fw, @"(?<=\d)(?=\D)")[0].Trim();
				int t= Int16.Parse(fw);
				if(t>=4){
					return PACKET.CMP_2200;
				}
			}else{
				String fw =tfirm.Replace(".","").Replace("V","").Trim();
				fw = System.Text.RegularExpressions.Regex.Split(fw, @"(?<=\d)(?=\D)")[0].Trim();
				int t= Int16.Parse(fw);
				if(t>=4){
					return PACKET.CMP_2200;
				}	
			}
			return PACKET.CMP_256;
			
		}
		
		public int iReInitializeStreams()
		{
			// Lighter than iResetDevice. It marks all changed flags, drains input, sends the
			// printer-mode frame without reading a reply and waits 1 s, then records printer mode.
			// No reset frame is sent and the reset flag is untouched.
			try
			{
				try
				{
					if (GlobalStream == null) {
						return PARAM_ERROR;
					}
				}
				catch(System.Exception e)
				{
					return FAILURE;
				}

				setIOstGlbChanged(true);
			
				vFlushJunkData();
      			if(sendrecv(PrnMode,false)!=null)
				{
				}
				System.Threading.Thread.Sleep(1000);
				CurrentMode = Modes.PRINTER_MAG_MODE;
				return SUCCESS;
			}
			catch(System.Exception e)
			{
				return FAILURE;
			}
		}
		
		public int iIsDeviceConnected() {
			// Checks only whether any reply arrives, not what it contains. The Fps probe is tried
			// first, and a reply to it also records FPS mode. Otherwise FWV_Ezy is tried, and a
			// reply gives SUCCESS with the mode unchanged. Each reply is drained so that it does
			// not reach a later read.
			try {
					if (GlobalStream == null) {
						return FAILURE;
					}
					System.Threading.Thread.Sleep(500);
					GlobalStream.Write(Fps,0,Fps.Length);
					System.Threading.Thread.Sleep(500);
					if (!GlobalStream.DataAvailable) {
						vFlushJunkData();
						GlobalStream.Write(FWV_Ezy,0,FWV_Ezy.Length);
						System.Threading.Thread.Sleep(500);
						if (GlobalStream.DataAvailable) {
							vFlushJunkData();
							return SUCCESS;
						} else {
							return FAILURE;
						}
					} else {
						vFlushJunkData();
						iSetCurrentMode(Modes.FPS_MODE);
						return SUCCESS;
					}
				}
				catch (System.Exception e) {
					return FAILURE;
				}
		}
		
		/// <summary>
		/// Polls up to 26 times before giving up with null. The reply (at most 25 bytes) is then read
		/// and the buffer cut to the bytes read; the len argument is not used.
		/// </summary>
		private Byte[] GetdataBaud(UInt32 len)
		{
			// Each poll waits 500 ms, so giving up takes about 13 s. Once data appears, a further
			// 300 ms lets more of the reply arrive before the single read.
			int i=0;
			byte[] data=new byte[25];
			try
			{
				if (GlobalStream == null)
				{
					returnCode = FAILURE;
				}
				
				i=0;
				while(true)
				{
					TaskDelay(500d).Wait();
					if (GlobalStream.DataAvailable)
					{
						break;
					}
					if(i==25)
					{
						returnCode = FAILURE;
						return null;
					}
					i++;
				}
				TaskDelay(300d).Wait();
				// Resize trims the 25-byte buffer to the count Read returns; 6 bytes read gives a
				// 6-byte array.
				Array.Resize(ref data, GlobalStream.Read(data, 0, data.Length));
				if(data!=null)
				{
					return data; 
				}
				else
				{
					return null;	
				}
			}
			catch (System.Exception e)
			{
				return null;
			}
		}
	
		/// <summary>
		/// Synchronized locks on this instance, so sendrecv and iVerifyDevice never overlap on one
		/// Setup. The frame is written between a 300 ms and a 500 ms pause. With Resp false nothing
		/// is read and null is returned; with Resp true the result is the GetdataBaud reply, or
		/// null when none came.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private  Byte[] sendrecv(Byte[] cmd,bool Resp)
		{
			try
			{
				TaskDelay(300d).Wait();
				Write(cmd);
				TaskDelay(500d).Wait();
				
				if(Resp)
				{
					
					byte[] temp=GetdataBaud(30);
					return temp;
				}
				return null;
			}
			catch (System.IO.IOException e)
			{
				return null;
			}
		}

		/// <summary>
		/// Succeeds once the serial number read from the device equals one entry of DevListGlb
		/// after that entry is trimmed. The comparison is exact and case-sensitive, an empty list
		/// always fails, and a success is cached in bDeviceVerified.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		internal int iVerifyDevice(String stDevSerialNo)
		{
			if(isDeviceVerified()){
			
				return SUCCESS;
			}
			
			if (GlobalStream == null) {
				return FAILURE;
			}
			
			String DevSerNo = "";

			// The device is switched to printer mode before the serial query; if that switch
			// fails, the result is SM_INACTIVE_PERIPHERAL.
			if (iGetCurrentMode() != PRINTER_MAGCARD) {
				if(iModeChange(PRINTER_MAGCARD)!=SUCCESS){
					return SM_INACTIVE_PERIPHERAL;
				}
      		}
						
						
			try
			{
	    		DevSerNo = sGetSerialNumber();
	    		
	    	}
			catch(System.Exception e)
			{
      			return FAILURE;
      		} 
			
			String[] DevList = DevListGlb;
			
      		bool bFound = false;
      		
      		for(int i = 0; i < DevList.Length;i++)
      		{
      			if(DevSerNo.Equals(DevList[i].Trim()))
      			{
      				bFound = true;
      				setDeviceVerified(true);
      				break;
      			}
      		}

      		if(bFound)
      		{	
      			setDeviceVerified(true);
   				return SUCCESS;			
      		}
      		else{
      			return FAILURE;
      		}
      		
		}
		
		
		/// <summary>
		/// Static, so every Setup instance shares it. Each wait loop clears it before writing and
		/// stops waiting when it becomes true.
		/// </summary>
		private static volatile bool toWaitCommStopRecv=false;
		private static String DevGlobal="";
		
		internal bool blScrResetCmdOccoured = false;

		internal bool isScrResetCmdOccoured(){
			return blScrResetCmdOccoured;
		}

		internal void setScrResetCmdOccoured(bool resetCmdOccoured){
			this.blScrResetCmdOccoured=resetCmdOccoured;
		}
		
		internal bool blScrToggleRequired = false;

		internal bool isScrToggleRequired(){
			return blScrToggleRequired;
		}

		internal void setScrToggleRequired(bool ToggleRequirement){
			this.blScrToggleRequired=ToggleRequirement;
		}
		
		internal bool blSamResetCmdOccoured = false;

		internal bool isSamResetCmdOccoured(){
			return blSamResetCmdOccoured;
		}

		internal void setSamResetCmdOccoured(bool resetCmdOccoured){
			this.blSamResetCmdOccoured=resetCmdOccoured;
		}
		
		internal bool blSamToggleRequired = false;

		internal bool isSamToggleRequired(){
			return blSamToggleRequired;
		}

		internal void setSamToggleRequired(bool ToggleRequirement){
			this.blSamToggleRequired=ToggleRequirement;
		}
		
		internal bool IOstGlbChanged = false;

			internal bool isIOstGlbChanged(){
				return IOstGlbChanged;
			}

			/// <summary>
			/// Setting true also sets all nine per-peripheral flags. Setting false clears only the
			/// global flag and leaves the others as they are.
			/// </summary>
			internal void setIOstGlbChanged(bool iOstGlbChanged){
				IOstGlbChanged=iOstGlbChanged;
				
				if(iOstGlbChanged){
					IOstFPScnrChanged = true;
					IOstSmtCrdChanged = true;
					IOstPrintrChanged = true;
					IOstMagCrdChanged = true;
					IOstSerPrtChanged = true;
					IOstSerPrt2Changed = true;
					IOstBaudChChanged = true;
					IOstSamChanged = true;
					IOstClscrChanged = true;
				}
			}
			
			internal bool IOstSamChanged = false;
		
			internal bool isIOstSamChanged(){
				return IOstSamChanged;
			}
			
			internal void setIOstSamChanged(bool iOstSamChanged){
				IOstSamChanged=iOstSamChanged;	
			}
			
			internal bool IOstClscrChanged = false;

			internal bool isIOstClscrChanged(){
				return IOstClscrChanged;
			}

			internal void setIOstClscrChanged(bool iOstClscrChanged){
				IOstClscrChanged=iOstClscrChanged;	
			}
			
		internal bool IOstFPScnrChanged = false;

		internal bool isIOstFPScnrChanged(){
			return IOstFPScnrChanged;
		}

		internal void setIOstFPScnrChanged(bool iOstFPScnrChanged){
			IOstFPScnrChanged=iOstFPScnrChanged;	
		}
	
		
		internal bool IOstSmtCrdChanged = false;

		internal bool isIOstSmtCrdChanged(){
			return IOstSmtCrdChanged;
		}

		internal void setIOstSmtCrdChanged(bool iOstSmtCrdChanged){
			IOstSmtCrdChanged=iOstSmtCrdChanged;	
		}
		
		internal bool IOstPrintrChanged = false;

		internal bool isIOstPrintrChanged(){
			return IOstPrintrChanged;
		}

		internal void setIOstPrintrChanged(bool iOstPrinterChanged){
			IOstPrintrChanged=iOstPrinterChanged;	
		}
		
		internal bool IOstBaudChChanged = false;

		internal bool isIOstBaudChChanged(){
			return IOstBaudChChanged;
		}

		internal void setIOstBaudChChanged(bool iOstBaudChChanged){
			IOstBaudChChanged=iOstBaudChChanged;	
		}
		
		internal bool IOstMagCrdChanged = false;

		internal bool isIOstMagCrdChanged(){
			return IOstMagCrdChanged;
		}

		internal void setIOstMagCrdChanged(bool iOstMagCrdChanged){
			IOstMagCrdChanged=iOstMagCrdChanged;	
		}
		
		internal bool IOstSerPrtChanged = false;

		internal bool isIOstSerPrtChanged(){
			return IOstSerPrtChanged;
		}

		internal void setIOstSerPrtChanged(bool iOstSerPrtChanged){
			IOstSerPrtChanged=iOstSerPrtChanged;	
		}

		internal bool IOstSerPrt2Changed = false;

		internal bool isIOstSerPrt2Changed(){
			return IOstSerPrt2Changed;
		}

		internal void setIOstSerPrt2Changed(bool iOstSerPrt2Changed){
			IOstSerPrt2Changed=iOstSerPrt2Changed;	
		}
		
		
		/*Exposed access to private parameeters*/
		internal bool isPRI_MAG()
		{
			return P_PRI_MAG;
		}
		
		internal bool isFPS()
		{
			return P_FPS;
		}
		
		internal bool isPRI_SC()
		{
			return P_PRI_SC;
		}
		
		internal bool isSEC_SC()
		{
			return P_SEC_SC;
		}
		
		internal bool isSER_PORT1()
		{
			return P_S_PRT1;
		}
		
		internal bool isSER_PORT2()
		{
			return P_S_PRT2;
		}
		
		internal bool isSAM()
		{
			return P_SAM;
		}
		
		internal bool isCL_SC()
		{
			return P_CL_SC;
		}
		
		internal bool isGPS()
		{
			return P_GPS;
		}
/// <summary>
/// getPriNadPcb
/// </summary>
/// <returns>bool</returns>	

		internal bool isPriNadPcb() {
			return priNadPcb;
		}

/// <summary>
/// setPriNadPcb
/// </summary>
/// <param name="priNadPcb"></param>
/// <returns>void</returns>	

		internal void setPriNadPcb(bool priNadPcb) {
			this.priNadPcb = priNadPcb;
		}

/// <summary>
/// getSecNadPcb
/// </summary>
/// <returns>bool</returns>	

		internal bool isSecNadPcb() {
			return secNadPcb;
		}

/// <summary>
/// setSecNadPcb
/// </summary>
/// <param name="secNadPcb"></param>
/// <returns>void</returns>	

		internal void setSecNadPcb(bool secNadPcb) {
			this.secNadPcb = secNadPcb;
		}

/// <summary>
/// isPriMode
/// </summary>
/// <returns>bool</returns>	

		internal bool isPriMode() {
			return priMode;
		}

/// <summary>
/// setPriMode
/// </summary>
/// <param name="priMode"></param>
/// <returns>void</returns>	

		internal void setPriMode(bool priMode) {
			this.priMode = priMode;
		}

/// <summary>
/// isSecMode
/// </summary>
/// <returns>bool</returns>	

		internal bool isSecMode() {
			return secMode;
		}

/// <summary>
/// setSecMode
/// </summary>
/// <param name="secMode"></param>
/// <returns>void</returns>	

		internal void setSecMode(bool secMode) {
			this.secMode = secMode;
		}

/// <summary>
/// isCLSCRMode
/// </summary>
/// <returns>bool</returns>	

		internal bool isCLSCRMode() {
			return P_CL_SC;
		}

/// <summary>
/// setCLSCRMode
/// </summary>
/// <param name="clscrMode"></param>
/// <returns>void</returns>	

		internal void setCLSCRMode(bool clscrMode) {
			P_CL_SC = clscrMode;
		}

/// <summary>
/// iGetCurrentMode
/// </summary>
/// <returns>int</returns>	

		public int iGetCurrentMode()
		{
			// Writes a log line on every call, then translates CurrentMode into the matching int
			// constant. Any value without a case, INVALID_MODE included, returns INVALIDMODE.
			AppLogs log=new AppLogs();
			log.WriteLog(" INSIDE_bSCPowerUp");
			switch(CurrentMode)
			{
				case Modes.PRINTER_MAG_MODE:
					return PRINTER_MAGCARD;

				case Modes.FPS_MODE:
					return FPS;

				case Modes.PRIMARY_SMARTCARD_MODE:
					return PRIMARYSMARTCARD;

				case Modes.SECONDARY_SMARTCARD_MODE:
					return SECONDARYSMARTCARD;

				case Modes.SERIAL_PORT_1_MODE:
					return SERIALPORT_1;

				case Modes.SERIAL_PORT_2_MODE:
					return SERIALPORT_2;

				case Modes.CLSCR_MODE:
					return CLSCR;
					
				case Modes.SAM_MODE:
					return SAM;

				default:
					return INVALIDMODE;
			}
		}

/// <summary>
/// iSetCurrentMode
/// </summary>
/// <param name="Mode">Modes</param>
/// <returns>void</returns>	

		internal void iSetCurrentMode(Modes Mode)
		{
			// Changes only the recorded mode and sends nothing, so it has to match the device's
			// actual state; iIsDeviceConnected uses it after an FPS reply.
			CurrentMode=Mode;
		}


/// <summary>
/// iModeChange
/// </summary>
/// <param name="iPeriphral">int</param>
/// <returns>int</returns>	

		public int iModeChange(int iPeriphral) 
  		{
			// Drains input and picks the frame for the requested peripheral. It writes the frame
			// and waits for a reply whose 0x80 marker confirms the switch before CurrentMode is
			// updated.
			byte[]  b= new Byte[10];

			vFlushJunkData();
			
			Byte[] mPrnMode={(Byte)0x8A,(Byte)0xC9,(Byte)0x92,(Byte)0x04,(Byte)0x5F};
			Byte[] mFpsMode={(Byte)0x8A,(Byte)0xC9,(Byte)0x91,(Byte)0x04,(Byte)0x5C};
			Byte[] mScrMode={(Byte)0x8A,(Byte)0xC9,(Byte)0x93,(Byte)0x04,(Byte)0x5E};
			Byte[] mCl1Mode={(Byte)0x8A,(Byte)0xC9,(Byte)0x94,(Byte)0x04,(Byte)0x59};
			Byte[] mSp1Mode={(Byte)0x8A,(Byte)0xC9,(Byte)0x96,(Byte)0x04,(Byte)0x5b};
			Byte[] mSp2Mode={(Byte)0x8A,(Byte)0xC9,(Byte)0x99,(Byte)0x04,(Byte)0x54};
			Byte[] mSScMode={(Byte)0x8A,(Byte)0xC9,(Byte)0x90,(Byte)0x04,(Byte)0x5d};
			Byte[] mCLSCRMode={(Byte)0x8A,(Byte)0xC9,(Byte)0x98,(Byte)0x04,(Byte)0x55};

			switch(iPeriphral)
			{
				
				// For the printer, the feature flag is checked before the current mode, so with
				// P_PRI_MAG false it fails even when already in printer mode. Every other case
				// returns SUCCESS for an already-current mode before looking at its flag.
				case Setup.PRINTER_MAGCARD :
					if(isPRI_MAG())
					{
               				if(CurrentMode == Modes.PRINTER_MAG_MODE)
               				{
               				    return SUCCESS;
               				}
               				b=mPrnMode;
               		}
               		else
               		{
               			return SM_INACTIVE_PERIPHERAL;
               		}
					break;

				case Setup.FPS :
          			if(CurrentMode == Modes.FPS_MODE)
               		{
               		    return SUCCESS;
					}
					if(!isFPS())
					{
               			return SM_INACTIVE_PERIPHERAL;
               		}
        			b=mFpsMode;
					break;

				case Setup.PRIMARYSMARTCARD :
       				if(CurrentMode == Modes.PRIMARY_SMARTCARD_MODE)
               		{
               		    return SUCCESS;
               		}
					if(!isPRI_SC())
					{
               			return SM_INACTIVE_PERIPHERAL;
               		}
               		b=mScrMode;
					break;

				case Setup.SECONDARYSMARTCARD :
         			if(CurrentMode == Modes.SECONDARY_SMARTCARD_MODE)
               		{
               			return SUCCESS;
               		}
					if(!isSEC_SC())
					{
               			return SM_INACTIVE_PERIPHERAL;
               		}
 					b=mCl1Mode;
					break;

				case Setup.SERIALPORT_1 :
        			if(CurrentMode == Modes.SERIAL_PORT_1_MODE)
               		{
               		    return SUCCESS;
               		}
					if(!isSER_PORT1())
					{
               			return SM_INACTIVE_PERIPHERAL;
               		}
               		b=mSp1Mode;
					break;

				case Setup.CLSCR :
               		if(CurrentMode == Modes.CLSCR_MODE)
               		{
               			return SUCCESS;
               		}
                    if(!isCL_SC())
                    {
                    	return SM_INACTIVE_PERIPHERAL;
                    }
               		b=mCLSCRMode;
				    break;
					
				case Setup.SERIALPORT_2 :
         			if(CurrentMode == Modes.SERIAL_PORT_2_MODE)
               		{
               		    return SUCCESS;
               		}
					if(!isSER_PORT2())
					{
               			return SM_INACTIVE_PERIPHERAL;
               		}
        			b=mSp2Mode;
					break;
					case Setup.SAM :
         			if(CurrentMode == Modes.SAM_MODE)
               		{
               		    return SUCCESS;
               		}
					if(!isSAM())
					{
               			return SM_INACTIVE_PERIPHERAL;
               		}
        			b=mSScMode;
					break;

				// An unknown peripheral number returns FAILURE before anything is sent.
				default:
                	return FAILURE;
            }
            
            int tCount=0;
			byte[] rec= new byte[8192];
		  
		  try
		  {      
	          //Critical Section of code start**************//
			   toWaitCommStopRecv = false;
		 
		   	   System.Threading.Thread.Sleep(20);
		   	   
		   	   Write(b);
		   	   // FPS gets 2500 ms before polling starts; every other peripheral gets 200 ms.
		   	   if(iPeriphral ==FPS){
		   	   		System.Threading.Thread.Sleep(2500);
		   	   }else{
		   	   		System.Threading.Thread.Sleep(200);
		   	   }
		  					
			   do{
			  	// When waiting is stopped, printer mode is still recorded as reached and reported
			  	// as SUCCESS. Any other peripheral reports FAILURE without changing CurrentMode.
			  	if(toWaitCommStopRecv){
			  		if(iPeriphral == PRINTER_MAGCARD){
				  		CurrentMode = Modes.PRINTER_MAG_MODE;
						return SUCCESS;
					}else{
						return FAILURE;
					}
			  	}
			   	if(GlobalStream.DataAvailable)
			   	{
			   		break;
			   	}
			   }while(true);
			   
			   // The reply is read into rec, and tCount is the number of bytes read.
			   tCount=GlobalStream.Read(rec,0,rec.Length);
			}
			catch(System.Exception e)
			{
				return FAILURE;
			}
			
			bool retVal = false; 
			// A serial port switch is confirmed by 0x80 as the first reply byte, and every other
			// peripheral by 0x80 as the last byte read. For example, a 3-byte reply ending in 0x80
			// confirms a smartcard switch.
			if(iPeriphral == SERIALPORT_1 || iPeriphral == SERIALPORT_2)
			{
				if(rec[0]==0x80)
				{
					retVal = true;
				}
				else
				{
					retVal = false;
				}
			}
			else
			{
				if(rec[tCount-1]==0x80)
				{
					retVal = true;
				}
				else
				{
					retVal = false;
				}
			}
			// The mode is recorded only after confirmation; a reply without the marker returns
			// FAILURE and leaves CurrentMode as it was.
			if(retVal)
			{
				switch(iPeriphral)
				{
					case Setup.PRINTER_MAGCARD :
					{
						CurrentMode =  Modes.PRINTER_MAG_MODE;
						break;
					}
					case Setup.FPS:
					{
						CurrentMode=Modes.FPS_MODE;
						break;
					}
					 
					case Setup.PRIMARYSMARTCARD :
					{
							CurrentMode = Modes.PRIMARY_SMARTCARD_MODE;
							priMode = true;
							secMode = false;
							break;
					}
					case Setup.SECONDARYSMARTCARD :
					{
						CurrentMode=Modes.SECONDARY_SMARTCARD_MODE;
						priMode = false;
						secMode = true;
						break;
					}
					case Setup.SERIALPORT_1 :
					{
						CurrentMode=Modes.SERIAL_PORT_1_MODE;
						break;
					}
					case Setup.CLSCR :
					{
						CurrentMode = Modes.CLSCR_MODE;
						break;
					}
					case Setup.SERIALPORT_2 :
					{
						CurrentMode=Modes.SERIAL_PORT_2_MODE;
						break;
					}
						case Setup.SAM :
					{
						CurrentMode = Modes.SAM_MODE;
						break;						
					}
				}
				return SUCCESS;
			}
			return FAILURE;
		}
		
		public Boolean bInitialize(NetworkStream BTStream)
		{
			// A null argument keeps any stream already stored. With no stream at all, iResetDevice
			// returns PARAM_ERROR and this returns false.
			try
			{
				if(BTStream != null) 
				{
					GlobalStream = BTStream;
				}
				if(iResetDevice()==SUCCESS) 
				{
					return true;
				}				
				else 
				{ 		
					return false; 
				}
			}
			catch(System.Exception e)
			{
				return false;
			}
		}


		internal Byte[] StringToByteArray(String hexString)
		{
			// Each pair of hex digits becomes one byte, so "0A1F" gives {0x0A, 0x1F}. An odd
			// length makes the last Substring throw, and a non-hex pair makes Convert.ToByte
			// throw.
			Byte[] arr = new Byte[hexString.Length/2];
			for(int i=0;i<hexString.Length;i+=2)
			{
				arr[i/2]=Convert.ToByte(hexString.Substring(i,2),16);
			}
			return arr;
		}

	
		public static Task TaskDelay(double milliseconds)
	    {
	        // The task completes when a one-shot timer (AutoReset false) elapses, so the delay
	        // runs on a timer thread and the callers here block on it with Wait.
	        var tcs = new TaskCompletionSource<bool>();
	        var timer = new System.Timers.Timer();
	        timer.Elapsed += (obj, args) =>
	        {
	            tcs.TrySetResult(true);
	        };
	        timer.Interval = milliseconds;
	        timer.AutoReset = false;
	        timer.Start();
	        return tcs.Task;
	    }

		private static int IV_LENGTH = 16;
		private static String linkit = "0000000000000000";
		private static System.Threading.Timer timer;
		
		/// <summary>
		/// Starts empty, so iVerifyDevice fails until entries are assigned to it.
		/// </summary>
		private String[] DevListGlb = new String[]{};
		
		/// <summary>
		/// Numeric values equal the int mode constants above, including -25 for INVALID_MODE.
		/// </summary>
		internal enum Modes{
		    INVALID_MODE=-25,
		    
		    PRINTER_MAG_MODE=1,
		    FPS_MODE=2,
		    PRIMARY_SMARTCARD_MODE=3,
		    SECONDARY_SMARTCARD_MODE=4,
		    SERIAL_PORT_1_MODE=5,
		    SERIAL_PORT_2_MODE=6,
		    CLSCR_MODE=7,
		    SAM_MODE=8
		}

	}
}
