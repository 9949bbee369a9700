/*
 * Declares numeric result codes for device and module operations, and codes for failed native file
 * calls.
 */
namespace Quarerio.Public
{
    public enum ErrorCode
    {
        OK,
        InnerError,
        PasswordFail,
        MaxDelayChannelFail,
        ProtocolError,
        MaxDeltaFail,
        SetDateTimeError,
        SetTimeZoneError,
        SaveDatabaseError,
        MinDeltaFail,
        SetRTCDateTimeError,

        /// <summary>
        /// The count jumps from 10 to 20, leaving 11 to 19 unnamed; later members follow on, so
        /// ModuleUnknownCommand is 25.
        /// </summary>
        WriteSessionError=20,
        WriteParamsError,
        WriteConnectParamsError,
        ModuleNotExist,
        ModuleCommandDecodeError,
        ModuleUnknownCommand,
        Fail = 100

    };

    public enum ExceptCodeWinAPI
    {
        /// <summary>
        /// Numbering starts at 1, so 0 has no name and FailedSetFileAttributes is 12.
        /// </summary>
        FailedCreateFile = 0x01,
        FailedGetFileSize,
        FailedCloseHandle,
        FailedSetFilePointer,
        FailedFlushFileBuffers,
        FailedSetEndOfFile,
        FailedReadFile,
        FailedWriteFile,
        DataNotWriten,
        IncorrectHandle,
        FailedGetFileAttributes,
        FailedSetFileAttributes
    }
}
