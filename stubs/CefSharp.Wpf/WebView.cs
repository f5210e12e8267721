// Stand-in for CefSharp.Wpf.WebView, the embedded Chromium browser control. No engine runs behind
// it: it keeps the address it is sent to, the scripts it is asked to run and the objects that are
// registered for page scripts, and reports each navigation as completed.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
  /// <summary>
  /// A browser control showing the page at <see cref="Address"/>.
  /// </summary>
  public class WebView : Control, IDisposable
  {
    public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
      "Address", typeof(string), typeof(WebView), new PropertyMetadata(null, OnAddressChanged));

    private readonly List<string> scripts = new List<string>();
    private readonly Dictionary<string, object> jsObjects = new Dictionary<string, object>();

    /// <summary>Raised when the page at the current address has loaded.</summary>
    public event LoadCompletedEventHandler LoadCompleted;

    /// <summary>Raised when a page script writes to the console.</summary>
    public event ConsoleMessageEventHandler ConsoleMessage;

    /// <summary>The address of the page shown.</summary>
    public string Address
    {
      get { return (string)GetValue(AddressProperty); }
      set { SetValue(AddressProperty, value); }
    }

    /// <summary>Navigates to <paramref name="url"/>.</summary>
    public void Load(string url)
    {
      Address = url;
    }

    /// <summary>Runs <paramref name="script"/> on the current page without waiting for a result.</summary>
    public void ExecuteScript(string script)
    {
      scripts.Add(script);
    }

    /// <summary>Runs <paramref name="script"/> on the current page; with no engine there is no result.</summary>
    public object EvaluateScript(string script)
    {
      scripts.Add(script);
      return null;
    }

    /// <summary>Makes <paramref name="obj"/> visible to page scripts under <paramref name="name"/>.</summary>
    public void RegisterJsObject(string name, object obj)
    {
      jsObjects[name] = obj;
    }

    /// <summary>Opens the developer tools; there are none without an engine.</summary>
    public void ShowDevTools()
    {
    }

    public void Dispose()
    {
      scripts.Clear();
      jsObjects.Clear();
    }

    private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var view = (WebView)d;
      view.scripts.Clear();
      var handler = view.LoadCompleted;
      if (handler != null)
      {
        handler(view, new LoadCompletedEventArgs((string)e.NewValue));
      }
    }
  }
}
