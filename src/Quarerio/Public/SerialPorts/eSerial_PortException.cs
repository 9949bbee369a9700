/*
 * Defines a port exception that fixes its class to ExceptionClass.Port and carries an int code
 * named in ErrorCodes.
 */
using System;
using Quarerio.Public.Exceptions;

namespace Quarerio.Public.SerialPorts {
  public class ESerial_PortException : TMy_Exception {
    public enum ErrorCodes { PortInternal = 0, CantConnect = 1, CantWriteToSocket = 2, CantReadSocket = 3, 
      NotIP=4, ErrClosePort=5,
      CantOpen = 10, CantSwitchSpeed = 11, CantRead = 12, CantWrite = 13, 
      CantClosePort = 14, GsmError = 15, GsmCantOpenComPort = 16, 
      GsmCantDial = 17, GsmCantConnect = 18, GsmNotConnected = 19, 
      GsmNoAnswer = 20
    }
    /// <summary>
    /// Callers cast an ErrorCodes member to int, and ErrorCode then yields Port's value times 1000
    /// plus that code.
    /// </summary>
    public ESerial_PortException(string str, int code, Exception inner_exc) :
      base(str, ExceptionClass.Port, code, inner_exc) { }
  }//end of class eSerialPortException
}
