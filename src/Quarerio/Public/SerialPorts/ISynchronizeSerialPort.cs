/*
 * Defines serial port access in three layers: a client contract that configures, clears, reads and
 * writes a port and watches its transmit register, a host contract that adds opening and closing,
 * and a synchronized contract that adds taking a lock with a timeout and releasing it.
 */
using System;
using System.IO.Ports;

namespace Quarerio.Public.SerialPorts
{
    public interface IClient_Serial_Port_Interface
    {
        bool IsOpen { get; }
        void ClearReadBuffer();
        void ClearWriteBuffer();
        void Write(byte[] buffer, int start_index, int length);        
        /// <summary>
        /// buffer is passed by ref, so an implementation may hand back a different array than the
        /// one it was given.
        /// </summary>
        int Read(ref byte[] buffer, int start_index, int length);
        /// <summary>
        /// Read and write sides carry separate line settings; the last flag asks for the other side
        /// to take the same values, and the bool result reports success.
        /// </summary>
        bool SetReadPortSettings(int baudrate,
                                        byte databits,
                                        StopBits stopbits,
                                        Parity parity,
                                        bool RTS_enable,
                                        bool DTR_enable,
                                        bool SetEqualToSend);
        bool GetReadPortSettings(out int baudrate,
                                        out byte databits,
                                        out StopBits stopbits,
                                        out Parity parity,
                                        out bool RTS_enable,
                                        out bool DTR_enable);
        bool SetWritePortSettings(int baudrate,
                                        byte databits,
                                        StopBits stopbits,
                                        Parity parity,
                                        bool RTS_enable,
                                        bool DTR_enable,
                                        bool SetEqualToReceive);        
        bool GetWritePortSettings(out int baudrate,
                                        out byte databits,
                                        out StopBits stopbits,
                                        out Parity parity,
                                        out bool RTS_enable,
                                        out bool DTR_enable);
        /// <summary>
        /// The parameter names match the Win32 COMMTIMEOUTS fields, where a total timeout in
        /// milliseconds is multiplier times byte count plus constant, e.g. 10 × 50 bytes + 100 =
        /// 600.
        /// </summary>
        bool SetPortTimeouts(UInt32 ReadIntervalTimeout,
                                    UInt32 ReadTotalTimeoutMultiplier,
                                    UInt32 ReadTotalTimeoutConstant,
                                    UInt32 WriteTotalTimeoutMultiplier,
                                    UInt32 WriteTotalTimeoutConstant);
        bool Init_THR_Monitoring();
        bool Wait_For_THR_Empty();
        bool IsRemote { get; }
    }
    public interface IHost_Serial_Port_Interface : IClient_Serial_Port_Interface
    {
        void Open();
        void Close();
    }
    /// <summary>
    /// Listing IClient_Serial_Port_Interface beside IHost_Serial_Port_Interface adds no members,
    /// since the host interface already inherits it.
    /// </summary>
    public interface ISynchronizeSerialPort : IHost_Serial_Port_Interface, IClient_Serial_Port_Interface
    {        
        bool Lock(int waitTimeout);
        void UnLock();
    }
}
