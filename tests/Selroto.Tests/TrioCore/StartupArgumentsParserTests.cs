/*
 * Checks StartupArgumentsParser. A leading bare word becomes MediaSequencerHost, and each dash
 * option sets one field of the result. The tests fix the defaults for null, empty or unrecognised
 * input, and how partial -vizpreview and -vizdb values are completed. They also check that a later
 * value overrides an earlier one, and that -vizpreview without a host throws
 * StartupArgumentParseException.
 */
using System;
using Selroto.Trio.Core;
using Xunit;

namespace Selroto.Tests.TrioCore
{
  public class StartupArgumentsParserTests
  {
    [Fact]
    public void EveryOptionIsRead()
    {
      // Every option appears once in one call, so each field can be checked against a distinct
      // value.
      var a = StartupArgumentsParser.Parse(new[]
      {
        "mse1", "-control", "-loglevel", "3", "-scriptloglevel", "2", "-vizpreview", "10.0.0.1", "-logfile-path", "t.log",
        "-hideversion", "-viz2", "-vizdb", "ns:db:u:p", "-macro", "m.tvm", "-usersetting", "me", "-nle-mode", "-folder", "/shows/a",
        "-vizparams", "x=1", "-t", "Trio %h", "-force_gpu_count", "2", "-local_program_channel_port", "6801",
        "-viz-console-delay", "9", "-viz-startup-timeout", "100", "-theme", "Dark", "-lang", "de", "-noerrors"
      });

      Assert.Equal("mse1", a.MediaSequencerHost);
      Assert.True(a.Control && a.HideVersion && a.Viz2 && a.NleMode);
      // -noerrors clears ShowErrors, which is true by default.
      Assert.False(a.ShowErrors);
      Assert.Equal(new[] { 3, 2, 2, 6801, 9, 100 },
        new[] { a.LogLevel, a.ScriptLogLevel, a.ForceGpuCount, a.LocalProgramChannelPort, a.VizConsoleDelaySeconds, a.VizStartupTimeoutMilliseconds });
      // A preview host given alone is completed with port 50008 and mode raw.
      Assert.Equal("10.0.0.1:50008:raw", a.ExternalVizPreviewSettings.ToString());
      Assert.Equal("ns:db:u:p", a.VizDb.ToString());
      // In the -t value, %h is replaced with the host, so "Trio %h" becomes "Trio mse1".
      Assert.Equal(new[] { "t.log", "m.tvm", "me", "/shows/a", "x=1", "Trio mse1", "Dark", "de" },
        new[] { a.LogFilePath, a.MacroFileName, a.UserSettingsName, a.StartupShowPath, a.VizParams, a.CustomWindowTitle, a.ThemeName, a.LanguageCode });
    }

    [Fact]
    public void DefaultsAndPartialValues()
    {
      // A non-numeric -loglevel leaves the default 5, and "-Control" differs in case from
      // -control, so neither changes anything.
      foreach (var none in new[] { null, new string[0], new[] { "-loglevel", "x", "-Control" } })
      {
        var d = StartupArgumentsParser.Parse(none);
        Assert.Equal("localhost", d.MediaSequencerHost);
        Assert.Equal(5, d.LogLevel);
        Assert.Equal(-1, d.ScriptLogLevel);
        Assert.Equal(Environment.MachineName, d.UserSettingsName);
        Assert.True(d.ShowErrors);
        Assert.False(d.Control);
        Assert.Null(d.ExternalVizPreviewSettings);
        Assert.Null(d.VizDb);
      }

      // Port 0 is replaced with 6100, not with the 50008 used when no port is given.
      Assert.Equal("h:6100:raw", StartupArgumentsParser.Parse(new[] { "-vizpreview", "h:0" }).ExternalVizPreviewSettings.ToString());
      Assert.Equal("h:1:tcp", StartupArgumentsParser.Parse(new[] { "-vizpreview", "h:1:tcp" }).ExternalVizPreviewSettings.ToString());
      // A bare -vizdb gives host localhost, database VizDb, user Guest and an empty password.
      Assert.Equal("localhost:VizDb:Guest:", StartupArgumentsParser.Parse(new[] { "-vizdb" }).VizDb.ToString());
      // Parts past the fourth are dropped.
      Assert.Equal("a:b:c:d", StartupArgumentsParser.Parse(new[] { "-vizdb", "a:b:c:d:e" }).VizDb.ToString());

      // -mse takes the next word as the host even though it starts with a dash. The test still
      // expects Control to be set.
      var flags = StartupArgumentsParser.Parse(new[] { "-mse", "-control", "-loglevel", "1", "-loglevel", "2", "-nle-mode", "-no-nle-mode" });
      Assert.Equal("-control", flags.MediaSequencerHost);
      Assert.True(flags.Control);
      // Of the repeated -loglevel values, the later one wins. -no-nle-mode after -nle-mode clears
      // NleMode.
      Assert.Equal(2, flags.LogLevel);
      Assert.False(flags.NleMode);
    }

    [Fact]
    public void VizPreviewWithoutHostIsAnError()
    {
      Assert.Throws<StartupArgumentParseException>(() => StartupArgumentsParser.Parse(new[] { "mse1", "-vizpreview" }));
      // An empty host is rejected the same way as a missing one.
      Assert.Throws<StartupArgumentParseException>(() => StartupArgumentsParser.Parse(new[] { "-vizpreview", "" }));
    }
  }
}
