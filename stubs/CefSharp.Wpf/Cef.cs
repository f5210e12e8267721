// Stand-in for the CefSharp core types that the WPF control uses: the process-wide CEF start-up,
// its settings and the browser event arguments.
using System;

namespace CefSharp
{
  /// <summary>Settings for starting CEF.</summary>
  public class Settings
  {
    public bool PackLoadingDisabled { get; set; }
  }

  /// <summary>The process-wide CEF runtime.</summary>
  public static class CEF
  {
    /// <summary>Starts CEF with <paramref name="settings"/>; true when it runs.</summary>
    public static bool Initialize(Settings settings)
    {
      return settings != null;
    }
  }

  public delegate void LoadCompletedEventHandler(object sender, LoadCompletedEventArgs url);

  public delegate void ConsoleMessageEventHandler(object sender, ConsoleMessageEventArgs e);

  /// <summary>The address of a page that finished loading.</summary>
  public class LoadCompletedEventArgs : EventArgs
  {
    public LoadCompletedEventArgs(string url)
    {
      Url = url;
    }

    public string Url { get; private set; }
  }

  /// <summary>A line that a page script wrote to the console.</summary>
  public class ConsoleMessageEventArgs : EventArgs
  {
  }
}
