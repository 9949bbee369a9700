/*
 * Holds the Russian message texts that PrvWinAPIException puts in front of the system error
 * description. Each text is paired with the ExceptCodeWinAPI code passed beside it at the throw
 * site.
 */
using Quarerio.Public.Exceptions;


namespace Quarerio.Public
{
    public class ExceptMessWinAPI
    {
        /// <summary>
        /// These fields are public, static and writable. Assigning one changes the text of every
        /// later exception of that kind in the process.
        /// </summary>
        public static string FailedCreateFile       = "Ошибка создания файла";
        public static string FailedGetFileSize      = "Ошибка получения размера файла";
        public static string FailedCloseHandle      = "Ошибка закрытия дискриптора файла";
        public static string FailedSetFilePointer   = "Ошибка установки позиции файла";
        public static string FailedFlushFileBuffers = "Ошибка очистки буффера файла";
        public static string FailedSetEndOfFile     = "Ошибка установки конца файла";
        public static string FailedReadFile         = "Ошибка чтения файла";
        public static string FailedWriteFile        = "Ошибка записи файла";
        public static string DataNotWriten          = "Данные не записаны в файл";
        public static string IncorrectHandle        = "Некорректный дескриптор файла";
        public static string FailedGetFileAttributes= "Ошибка получение атрибутов файла";
        public static string FailedSetFileAttributes= "Ошибка установки атрибутов файла";
    }
}
