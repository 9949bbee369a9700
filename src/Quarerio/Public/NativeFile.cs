using System;

namespace Quarerio.Public
{
	/// <summary>
	/// определяет тип доступа к объекту
	/// </summary>
	[FlagsAttribute]
	public enum FileAccessEx : uint
	{
		/// <summary>
		/// These values occupy the top four bits, matching the Win32 generic access rights, so they
		/// can be combined bitwise, e.g. Read | Write is 0xC0000000.
		/// </summary>
		Read       = 0x80000000,
		Write      = 0x40000000,
		Execute    = 0x20000000,
		/// <summary>
		/// All is a separate bit and is not the union of the other three.
		/// </summary>
		All        = 0x10000000,
	}

	/// <summary>
	/// atributes for file creation
	/// </summary>
	public enum FileFlagsEx : uint
	{
		/// <summary>
		/// Values sit in the high bits of a flags word and may be ORed together although the enum
		/// has no Flags attribute.
		/// </summary>
		None=			0,
		WriteThrough =	0x80000000,
		Overlapped=		0x40000000,
		RandomAccess=	0x10000000,
		SequentialScan=	0x08000000,
		/// <summary>
		/// Specifies that the file is to be automatically deleted when the last handle to it is closed
		/// </summary>
		DeleteOnClose	=0x04000000,
	}

	/// <summary>
	/// Действия, которые должна выполнить файловая функция 
	/// над файлом или устройством, зависящим от того, существует файл или устройство или нет.
	/// </summary>
	public enum FileModeEx
	{
		/// <summary>
		/// Создается новый файл. Если же файл существует, то функция завершается с ошибкой.
		/// </summary>
		CreateNew = 1,
		/// <summary>
		/// Создается новый файл. Если же файл существует, то функция перезаписывает его.
		/// </summary>
		CreateAlways = 2,
		/// <summary>
		/// Открывается существующий файл или устройство.  Если же файл или устройство несуществуют, 
		/// то функция завершается ошибкой.
		/// </summary>
		OpenExisting = 3,
		/// <summary>
		/// Если файл существует, то открывается. Если файл необходимо создать, то он создается 
		/// функцией CreateFile так же,как и в режиме CreateNew.
		/// </summary>
		OpenAlways = 4,
		/// <summary>
		/// Открывается существующий файл. После этого файл сокращается до нуля байт. Приложение должно 
		/// иметь доступ типа GENERIC_WRITE. Если файл не существует, функция завершается ошибкой.
		/// </summary>
		TruncateExisting = 5,
		/// <summary>
		/// Values 1 to 5 match the Win32 creation dispositions; 6 lies outside that range, so
		/// passing it unchanged to CreateFile is not a standard disposition.
		/// </summary>
		OpenForLoader=6
	}

	/// <summary>
	/// Тип доступа, используемый для последующих попыток доступа к файлу или устройству.
	/// </summary>
	public enum FileShareEx
	{
		/// <summary>
		/// Запрещает совместное использование устройства или файла. Любая запрашиваемая 
		/// операция доступа на удаление, чтение или запись закончится неудачей до момента 
		/// закрытия дескриптора устройства или файла.
		/// </summary>
		None=0,
		/// <summary>
		/// Последующие запросы доступа на чтение файла или устройства будут успешны. В противном 
		/// же случае доступ на чтение к ним другими процессами запрещается завершив операцию.
		/// </summary>
		Read=1,
		/// <summary>
		/// Последующие запросы доступа на запись файла или устройства будут успешны. В противном 
		/// же случае доступ на запись в них других процессов запрещается завершив операцию.
		/// </summary>
		Write=2,
		/// <summary>
		/// ReadWrite equals Read | Write (1 | 2), so the values are meant to be combined as bits.
		/// </summary>
		ReadWrite=3,
		/// <summary>
		/// Последующие запросы доступа на удаление файла или устройства будут успешны. В противном 
		/// же случае доступ на удаление к ним другими процессами запрещается и попытка открыть 
		/// файл на удаление завершается неудачей.
		/// </summary>
		Delete=4
	}


	/// <summary>
	/// Флаги для функции FormatMessage
	/// </summary>
	[FlagsAttribute]
	public enum FormatMessageFlags
	{
		/// <summary>
		/// Определяет место хранения буффера сообщения об ошибке в FormatMessage.
		/// </summary>
		AllocateBuffer = 256,
		/// <summary>
		/// Параметр lpSource является указателем на буфер заполненный системой.
		/// </summary>
		IgnoreInserts = 512,
		/// <summary>
		/// Параметр lpSource является указателем на 0-или-aрриведенную к строке  нулем 
		/// таблицу форматов
		/// </summary>
		FromString = 1024,
		/// <summary>
		/// Параметр lpSource является параметром изготоа, заключающим в себе сообщение 
		/// таблицы. Если параметр НЕ указан,  вызывающий должен быть приложением, у 
		/// которого текущий модуль - EXE изготоа. Если параметр не указан и вызывающий 
		/// - библиотека, вызывающий должен использовать GetModuleHandle, чтобы получить 
		/// маркер  к изготовлению, и затем установить параметр lpSource к этому указателю. Если 
		/// это поле установлено,  когда  lpSource  читает приложение библиотеки определяет, 
		/// что lpSource является указателем на параметр изготоа.
		/// </summary>
		FromHModule = 2048,
		/// <summary>
		/// Параметр lpSource - указатель на 32-битное сообщение об ошибке Windows .
		/// </summary>
		FromSystem = 4096,
		/// <summary>
		/// Массив, на который указывает ссылка на аргументы - ссылка на значение (32-битное) 
		/// через аргументы.(В Win32 значения аргументов представлены маркерами, указателями 
		/// на - нуль - оканчивающиеся строки, числа или иначе значения).
		/// </summary>
		ArgumentArray = 8192,
		/// <summary>
		/// Маска ширины
		/// </summary>
		MaxWidthMask = 255,
	}

}
