using System;
using Quarerio.Common.Shared;
using Quarerio.Public.Exceptions;

namespace Quarerio.Public.TK_16L
{
    /// <summary>
    /// Module-level exception; it passes all its arguments straight to TMy_Exception.
    /// </summary>
    public class TK16L_Kernel_Module_Exception : TMy_Exception
    {
        public TK16L_Kernel_Module_Exception(string exc_message, ExceptionClass Exc_class, int Exc_code, Exception original_exc)
            : base(exc_message, Exc_class, Exc_code, original_exc)
        { }
    }

    /// <summary>
    /// Например: У "командоаппарата" могут быть следующие подключения:
    /// - к дата-каналу 1 приемопередатчика НПСС
    /// - к дата-каналу 2 приемопередатчика НПСС
    /// - к дата-каналу КДСМ
    /// 
    /// С источника "командоаппарат" могут приходить следующие команды для серверного подключения:
    /// - от "командоаппарата" к НПСС1 контроллера № 0 (для серверного дата-канала)
    /// - от "командоаппарата" к НПСС2 контроллера № 0 (для серверного дата-канала)
    /// - от "командоаппарата" к "КДСМ" контроллера №0 (для серверного дата-канала)
    /// 
    /// С приема для серверного подключения могут передаваться следующие команды для "командоаппарата":
    /// - от НПСС1 контроллера №0 к "командоаппарату" (для серверного дата-канала)
    /// - от НПСС2 контроллера №0 к "командоаппарату" (для серверного дата-канала)
    /// - от "КДСМ" контроллера №0 к "командоаппарату" (для серверного дата-канала)
    /// </summary>
    public class TK16_L_Kernel_Device_Support_Module
    {
        /// <summary>
        /// Интерфейс к ядру работы с последовательными портами
        /// </summary>
        public ITK16_L_Kernel_Serial_Ports_Functions _kernelInterface;

        /// <summary>
        /// Каталог для данных инициализации
        /// </summary>
        public string _initializationDataDirectory;

        /// <summary>
        /// Каталог для данных архивов
        /// </summary>
        public string _archiveDataDirectory;


        /// <summary>
        /// Слот обработки события подключения к серверному дата-каналу
        /// </summary>
        public ServerConnectDisconnect OnConnect;

        /// <summary>
        /// Слот обработки события отключения от серверного дата-канала
        /// </summary>
        public ServerConnectDisconnect OnDisconnect;

        /// <summary>
        /// Слот обработки команды на запуск отправки данных для указанного идентификатора подключения
        /// </summary>
        public ServerDataRequestReceived OnStartSendData;

        /// <summary>
        /// Слот обработки команды на останов отправки данных для указанного идентификатора подключения
        /// </summary>
        public ServerDataRequestReceived OnStopSendData;

        /// <summary>
        /// Ссылка на обратно ядро для приема сетевых команд
        /// </summary>
        public ITK16_L_KDSM_Server_Protocol_Callback _serverCallback;




        /// <summary>
        /// Base implementation only stores the arguments. networkCommandsInterface is set to null,
        /// meaning the module offers no network commands. The watchdog argument is ignored here;
        /// subclasses override this to use it.
        /// </summary>
        public virtual void Init(ITK16_L_Kernel_Serial_Ports_Functions kernelInterface, out ITK16_L_KDSM_Server_Protocol_Support networkCommandsInterface, ITK16_L_KDSM_Server_Protocol_Callback serverCallback,
            string initializationDataDirectory, string archiveDataDirectory, ITK16_L_WatchDog watchdog)
        {
            this._kernelInterface           = kernelInterface;
            // An out parameter must be assigned on every path; null is the "not supported" value.
            networkCommandsInterface        = null;
            this._serverCallback            = serverCallback;
            this._initializationDataDirectory = initializationDataDirectory;
            this._archiveDataDirectory      = archiveDataDirectory;
        }

        /// <summary>
        /// Empty by default; subclasses do their periodic work here and can use the watchdog passed
        /// in.
        /// </summary>
        public virtual void DoWork(ITK16_L_WatchDog watchdog)
        {}

        /// <summary>
        /// Drops only the kernel interface; the callback and directories stay set.
        /// </summary>
        public virtual void Close()
        {
            this._kernelInterface = null;
        }

        /// <summary>
        /// Zero is the base-class value; subclasses return their own type.
        /// </summary>
        public virtual ushort ModuleType()
        {
            return 0;
        }

        /// <summary>
        /// Empty string by default, for subclasses without a description.
        /// </summary>
        public virtual String FileDescription()
        {
            return String.Empty;
        }
    }
}
