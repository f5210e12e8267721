/*
 * Adds a debug-only Info extension on IEntry; calls to it are removed unless DEBUG is defined.
 */
using System.Diagnostics;
using Selroto.Browsing.Core.Interfaces;

namespace Selroto.Browsing.Core
{
  public static class Extensions
  {
    [Conditional("DEBUG"), DebuggerStepThrough]
    public static void Info(this IEntry entry, string msg, params object[] args)
    {
      string.Format(msg, args);
    }
  }
}
