using System;
using System.Runtime.InteropServices;

namespace Quarerio.Public {
  /// <summary>
  /// This class provides high accuracy timer.
  /// It was created in order to substitute .NET Stopwatch class,
  /// because its constructor in .NET Compact Framework 1.0
  /// calls unsupported function QueryPerformanceFrequency from Coredll.dll
  /// Not all functions properties of .NET Stopwatch were implemented because of
  /// sufficiency.
  /// </summary>
  public class Stopwatch {
    /// <summary>
    /// Accumulated milliseconds from earlier runs; Stop adds the current run to it, Reset clears
    /// it.
    /// </summary>
    uint _elapsed;
    uint _startPerfCount;    // if 0 - was not start
    bool _isRunning;
    private bool _CE_Platform = true;
    public Stopwatch() {
      // Anything other than Win32NT is treated as mobile and uses the Coredll export.
      _CE_Platform = !(Environment.OSVersion.Platform == System.PlatformID.Win32NT);
    }
    [DllImport("Coredll", EntryPoint = "GetTickCount")]
    internal static extern uint GetTickCountCE();
    [DllImport("Kernel32", EntryPoint = "GetTickCount")]
    internal static extern uint GetTickCountWin();
    public void Reset() {
      _elapsed = 0;
      _startPerfCount = 0;
      _isRunning = false;
    }
    public static Stopwatch StartNew() {
      Stopwatch t = new Stopwatch();
      t.Start();
      return t;
    }
    public void Start() {
      if (_isRunning) return;
      // GetTickCount wraps after about 49.7 days, so the start value can exceed a later reading.
      _startPerfCount = GetTickCount();
      _isRunning = true;
      return;
    }
    public void Restart() {
      this.Reset();
      this.Start();
    }
    public bool IsRunning { get { return _isRunning; } }
    public void Stop() {
      if (!_isRunning) return;
      // Read before clearing _isRunning, otherwise the getter would return the old total.
      _elapsed = this.ElapsedMilliseconds;
      _isRunning = false;
    }
    public uint ElapsedMilliseconds {
      get {
        if (!_isRunning) return _elapsed;
        uint ticks = GetTickCount();
        // Unsigned arithmetic: start 4294967000, now 200 gives 4294967295 - 4294967000 + 1 + 200 =
        // 496 ms.
        if (ticks >= _startPerfCount)
          ticks = _elapsed + ticks - _startPerfCount;
        else
          ticks = _elapsed + ticks + (UInt32.MaxValue - _startPerfCount + 1);
        return ticks;
      }
    }
    uint GetTickCount() {
      if (_CE_Platform)
        return GetTickCountCE();
      else
        return GetTickCountWin();
    }
  }//class StopWatch();
}//namespace Quarerio.Public
