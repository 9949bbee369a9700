using System;

namespace Quarerio.Public.Exceptions {
  /// <summary>
  /// Класс общих исключений, являющийся основой для всех остальных более частных исключений
  /// </summary>
  // -------------------------------------------------------------------------
  public class TMy_Exception : Exception {
    /// <summary>
    /// Класс даннного исключения
    /// </summary>
    public ExceptionClass Exception_class;
    /// <summary>
    /// Код даннного исключения
    /// </summary>
    public int code;

    /// <summary>
    /// Конструктор класса исключений
    /// </summary>
    /// <param name="exc_message">Сообщение, описывающее сущность исключения</param>
    /// <param name="Exc_class">Класс даннного исключения</param>
    /// <param name="Exc_code">Код даннного исключения</param>
    /// <param name="original_exc">Исключение, которое вызвало обработку данного исключения</param>
    public TMy_Exception(string exc_message,
                         ExceptionClass Exc_class,
                         int Exc_code,
                         Exception original_exc) : base(exc_message, original_exc) {
      // Only these two constructors set the class and code; the string-only one leaves both at
      // their defaults.
      Exception_class = Exc_class;
      code = Exc_code;
    }
    public TMy_Exception(string exc_message,
                     ExceptionClass Exc_class,
                     int Exc_code) : base(exc_message) {
      Exception_class = Exc_class;
      code = Exc_code;
    }
    public TMy_Exception(string str) : base(str) { }//end of Constructor() TMy_Exception

    /// <summary>
    /// Код исключения, включающий в себе код класса исключения <see cref="Exception_class"/>
    /// </summary>
    public int ErrorCode { get { return (int)Exception_class * 1000 + code; } }

    /// <summary>
    /// The inner exception's own ToString is appended, so nested TMy_Exception chains print their
    /// full stack traces.
    /// </summary>
    public override string ToString() {
      if (InnerException == null)
        return Message + " " + StackTrace;
      else
        return Message
                 + " "
                 + StackTrace
                 + " Inner exception: "
                 + InnerException.ToString();
    }//end of ToString()
    public override string Message { get { return base.Message; } }
  }//end of class TMy_Exception : Exception
}//end of namespace Quarerio.Public.Exceptions
