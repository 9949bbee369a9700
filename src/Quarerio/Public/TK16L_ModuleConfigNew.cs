/*
 * Declares the contracts between a kernel and TK16L modules. A module subscribes a handler with an
 * id to a local or remote serial line, the handler's Work receives a port, that id, a connected
 * flag and a watchdog, and unsubscribing takes the same handler and id pair. Server protocol calls
 * are keyed by server name, pass device ids as byte arrays, answer with ErrorCode and byte
 * payloads, and carry a watchdog.
 */
using System;
using System.IO.Ports;

using Quarerio.Public.SerialPorts;

namespace Quarerio.Public
{
    public enum Module_State2 { Stoped, Running }

	public enum SychronizeDescriptionOperation2 { Initialization, DeInitialization }	

	/// <summary>
	/// Serializable lets these values go through binary serialization; since fields are arrays,
	/// copying a struct copies only the array references, so copies share their contents.
	/// </summary>
	[Serializable] 
	public struct ModuleInitialized
	{
		public byte[] DeviceID;
		public uint InitCRC;
	}

	[Serializable] 
	public struct SynchronizeDescription
	{
		public byte[] DeviceID;
		public byte[] InitializeData;
	}

	[Serializable] 
	public struct SynchronizeDescriptionResult
	{
		public byte[] DeviceID;
		public SychronizeDescriptionOperation2 Operation;
		public ErrorCode Result;
		public byte[] AdditionalData;
	}
}

namespace Quarerio.Public.TK_16L
{	
    public interface ITK16_L_KDSM_Serial_Port_Thread_Support
    {
        /// <summary>
        /// id is the object given when subscribing, so one handler can serve several subscriptions;
        /// unSubscribe is an out value each implementation must assign before returning.
        /// </summary>
        void Work(IClient_Serial_Port_Interface port, object id, bool connected, ITK16_L_WatchDog watchDog, out bool unSubscribe);
    }
	public interface ITK16LScriptKernel
	{
		bool IsEnabled();
		bool IsConnected();

		void SynchronizeItems(Item[] items);
		void AddItems(Item[] items);
		void DeleteItems(string rootItemID);
		void OnDataChange(Item[] items);
		void OnCommand(string cmnd,Priority priority);
	}

	public interface ITK16LScriptModule
	{
		void Refresh(string[] itemIDs, ITK16_L_WatchDog watchdog);
		void Write(Item[] items, ITK16_L_WatchDog watchdog);
		void Command(string cmnd, Priority priority, ITK16_L_WatchDog watchdog);
	}

	public interface ITK16_L_Kernel_Serial_Ports_Functions
	{
        /// <summary>
        /// line and number select the port, the same pair Access_Local_Serial_Port_Interface takes;
        /// the remaining values set up speed and framing.
        /// </summary>
        bool Subscribe_Local_Serial_Port_Access(ITK16_L_KDSM_Serial_Port_Thread_Support handler, 
                                                object id, 
                                                int WatchDogRefreshPeriod,                                                
                                                eTK16L_Serial_Line_Type line, 
                      							int number,
                                                int Bound,
                                                int DataBits,
                                                StopBits stopB,
                                                Parity port_parity);
        /// <summary>
        /// The remote form addresses the line by IP address, TCP port and a one-byte line number
        /// instead of a line type.
        /// </summary>
        bool Subscribe_Remote_Serial_Port_Access(ITK16_L_KDSM_Serial_Port_Thread_Support handler, 
                                                object id,
                                                int WatchDogRefreshPeriod,                                                
                                                string IP_address, 
                                                int tcp_Port, 
                                                byte line_number,
                                                int Bound,
                                                int DataBits,
                                                StopBits stopB,
                                                Parity port_parity);
        bool UnSubscribe_From_Serial_Port_Access(ITK16_L_KDSM_Serial_Port_Thread_Support handler, 
                                                object id);
        ISynchronizeSerialPort Access_Local_Serial_Port_Interface(eTK16L_Serial_Line_Type line, int number);
	}
    public interface ITK16_L_WatchDog
    {
        void ToggleWatchDog();
    }
	
    public interface ITK16_L_KDSM_Server_Protocol_Callback
	{		
		void CommandFromDevice(Priority priority, BufferMode bufferMode, ModuleCommands[] commands);
		void CommandFromDevice(string serverName, Priority priority, BufferMode bufferMode, ModuleCommands[] commands);

        void GetServers(out string[] serversName);

        void GetTimeForCorrect(out DateTime? timeForCorrect);

        /// <summary>
        /// The watchdog comes back as an out value and the bool reports whether it was started;
        /// RefreshPeriod is unsigned, so no negative period can be passed.
        /// </summary>
        bool StartModuleWatchDog(out ITK16_L_WatchDog wd, string WdName, UInt32 RefreshPeriod);

        void CorrectTimeMeter(string pointName, int meterType, string meterNumber, double shiftTime);		
		
		void Parameterize();
        string GetModuleCachArchive(ushort ModuleType);
        string GetSettingsArchive();
	}

    public interface ITK16_L_KDSM_Server_Protocol_Support
	{
		void OnInitializeDevice(string serverName, byte[] deviceID, byte[] initializationData, out ErrorCode result, out byte[] initializationAnswer, ITK16_L_WatchDog watchdog);
		void OnDenitializeDevice(string serverName, byte[] deviceID, out ErrorCode result, ITK16_L_WatchDog watchdog);
		/// <summary>
		/// Each result carries a DeviceID, so it can be matched back to the description it answers.
		/// </summary>
		void OnSynchronizeDescription(string serverName,SynchronizeDescription[] descript,out SynchronizeDescriptionResult[] descriptResult,ITK16_L_WatchDog watchdog);
		void OnRequestModulesState(string serverName,out string version, out UInt32 size, out Module_State2 state, ITK16_L_WatchDog watchdog);
        void OnRequestInitializedDevice(string serverName, out ModuleInitialized[] initialized, ITK16_L_WatchDog watchdog);
		void OnDeviceTransaction(string serverName, byte[] deviceID, byte[] Command, out ErrorCode ErrorCode, out byte[] Answer, ITK16_L_WatchDog watchdog);
		void OnDeviceCommand(string serverName, byte[] deviceID, byte[] Command, out ErrorCode ErrorCode, ITK16_L_WatchDog watchdog);
	}

	/// <summary>
	/// Values are fixed at 0 to 3, so slt_Unknown is also the value of an unset field.
	/// </summary>
	public enum eTK16L_Serial_Line_Type
	{
        slt_Unknown=0,
        slt_RS232=1,
        slt_RS485=2,
        slt_IP485=3
	};	

	/// <summary>
	/// Members count from Idle at 0 to TimeCritical at 6, so comparing values orders them by rank.
	/// </summary>
	public enum Priority
	{
		Idle,
		Lowest,
		Lower,
		Normal,
		Higher,
		Highest,
		TimeCritical
	}

	/// <summary>
	/// Values are spaced, not consecutive; an int other than 0, 64 or 192 still casts to Quality
	/// but matches no member.
	/// </summary>
	public enum Quality
	{
		None=0,
		Good=192,
		Bad=64
	}

	public enum BufferMode
	{
		None,
		Buffer,
		Save
	}

	public delegate void ServerConnectDisconnect(string servername);	

	public delegate void ServerDataRequestReceived(string servername);	

	/// <summary>
	/// Value is typed object, so value types stored in it are boxed; Type is a System.TypeCode held
	/// next to it.
	/// </summary>
	[Serializable] 
	public struct Item
	{
		public string ItemID;
		public TypeCode Type;
		public object Value;
		public Quality Quality;
		public DateTime DateTime;
	}

	[Serializable] 
	public struct ModuleCommands
	{
		public byte[] DeviceID;
		public byte[] Command;
	}
}
