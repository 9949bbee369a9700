/*
 * Declares an IOException subclass that can be built with or without a message.
 */
using System;

namespace ComponentAce.Compression.Libs.zlib {
  /// <summary> ZRuntime Exception</summary>
  public class ZStreamException : System.IO.IOException {
    public ZStreamException() : base() { }
    public ZStreamException(System.String s) : base(s) { }
  }
}
