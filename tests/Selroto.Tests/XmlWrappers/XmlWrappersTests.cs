/*
 * Tests that the snapshot request and error report XML wrappers come back unchanged after a ToXml
 * then parse round trip, and that hand-written XML is read with defaults and bounds applied. Each
 * test builds an object, serializes it, rebuilds it through the string constructor and compares
 * the properties. Jump positions are compared as one string made by Text, and the Named, Frame and
 * Absolute helpers build one JumpPosition of each JumpType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Selroto.Utilities.Image;
using Selroto.XmlWrappers;
using Xunit;

namespace Selroto.Tests.XmlWrappers
{
  public class XmlWrappersTests
  {
    private static JumpPosition Named(string name) { return new JumpPosition { JumpType = JumpType.NamedPosition, NamedPosition = name }; }
    private static JumpPosition Frame(int f) { return new JumpPosition { JumpType = JumpType.FPosition, FPosition = f }; }
    private static JumpPosition Absolute(float a) { return new JumpPosition { JumpType = JumpType.AbsolutePosition, AbsolutePosition = a }; }

    /// <summary>
    /// Joins each position's ToString with single spaces, so a whole list is checked with one
    /// assertion, e.g. Frame(10), Named("$In"), Absolute(2f) gives "F10 $In 2.000000".
    /// </summary>
    private static string Text(IEnumerable<JumpPosition> positions)
    {
      return string.Join(" ", positions.Select(p => p.ToString()));
    }

    [Fact]
    public void SnapshotRequestWrittenToXmlAndReadBackKeepsEveryProperty()
    {
      var request = new SnapshotRequest
      {
        TotalStretchLength = 4,
        WantsBoundingBoxes = true,
        WantsSafeArea = false,
        WantsTitleArea = true,
        KeyWarningOverlay = true,
        BlankSceneWarningOverlay = true,
        TabfieldToFocusOn = "01",
        FieldSpecificationToRequest = FieldSpecification.FromOdd,
        Orientation = Orientation.BottomLeft,
        SnapshotViewRequest = SnapshotView.Key,
        EnsureKey = false,
        PreferResizeOnViz = true,
        Quality = 80,
        TimeoutSeconds = 7,
        VideoModeRequest = new VideoModeRequest { Width = 1920, Height = 1080, FieldRate = 50f }
      };
      // A single absolute jump; after the round trip it prints with six decimals, as "1.500000".
      request.SetSingleImageRequest(Absolute(1.5f));
      request.SetContext(new Dictionary<string, string> { { "lang", "en" }, { "zone", "b" } });

      var back = new SnapshotRequest(request.ToXml());

      Assert.Equal(4u, back.TotalStretchLength);
      Assert.True(back.WantsBoundingBoxes && back.WantsTitleArea && back.KeyWarningOverlay && back.BlankSceneWarningOverlay);
      Assert.False(back.WantsSafeArea);
      Assert.Equal("01", back.TabfieldToFocusOn);
      Assert.Equal(FieldSpecification.FromOdd, back.FieldSpecificationToRequest);
      Assert.Equal(Orientation.BottomLeft, back.Orientation);
      Assert.Equal(SnapshotView.Key, back.SnapshotViewRequest);
      Assert.False(back.EnsureKey);
      Assert.True(back.PreferResizeOnViz);
      Assert.Equal(80, back.Quality);
      Assert.Equal(7, back.TimeoutSeconds);
      Assert.Equal(1920, back.VideoModeRequest.Width);
      Assert.Equal(1080, back.VideoModeRequest.Height);
      Assert.Equal(50f, back.VideoModeRequest.FieldRate);
      Assert.Equal("1.500000", Text(back.GetJumpPositions()));
      Assert.Equal("en", back.GetContext()["lang"]);
      Assert.Equal(2, back.GetContext().Count);
    }

    [Fact]
    public void SingleSetAndJoinedJumpPositionsComeBackInOrder()
    {
      var request = new SnapshotRequest();
      Assert.True(request.WantsSingleImage);
      // A fresh request is in single-image mode and holds the shared DefaultPreview instance
      // itself, which Assert.Same checks by reference.
      Assert.Same(JumpPosition.DefaultPreview, request.GetJumpPositions().Single());

      request.SetImageSetRequest(new[] { Frame(10), Named("$In"), Absolute(2f) });
      var set = new SnapshotRequest(request.ToXml());
      Assert.True(set.WantsImageSet);
      // The printed name carries one leading $ whether or not it was given: "$In" stays "$In"
      // here, and "Out" prints as "$Out" below.
      Assert.Equal("F10 $In 2.000000", Text(set.GetJumpPositions()));

      // The groups of a joined request read back as one flat list in group order: F1, then F2 and
      // $Out.
      request.SetJoinedImageRequest(new ICollection<JumpPosition>[] { new[] { Frame(1) }, new[] { Frame(2), Named("Out") } });
      var joined = new SnapshotRequest(request.ToXml());
      Assert.True(joined.WantsJoinedImage);
      Assert.Equal("F1 F2 $Out", Text(joined.GetJumpPositions()));

      // GetRequestWithSingleJump returns a request holding only the given jump, and the next
      // assertion shows that the source request keeps its image-set mode.
      var single = set.GetRequestWithSingleJump(Frame(25));
      Assert.Equal("F25", Text(new SnapshotRequest(single.ToXml()).GetJumpPositions()));
      Assert.True(set.WantsImageSet);
      Assert.Equal("$In", Text(new SnapshotRequest(joined.GetRequestWithSingleJump(Named("In")).ToXml()).GetJumpPositions()));

      // A null entry is rejected with ArgumentException, and the request keeps its earlier joined
      // mode, so a failed set leaves the state as it was.
      Assert.Throws<ArgumentException>(() => request.SetImageSetRequest(new JumpPosition[] { null }));
      Assert.True(request.WantsJoinedImage);
    }

    [Fact]
    public void HandWrittenRequestsReadWithTheirDefaultsAndBounds()
    {
      // Hand-written input: fieldspec "top" reads as FromOdd, quality 0 reads as 100, and timeout
      // 0 counts as invalid and reads as -1. The missing ensurekey and view elements fall back to
      // true and AllPixels, and the repeated context key "a" makes GetContext throw.
      var xml = "<snapshotrequest><position><fposition>12</fposition></position>"
        + "<snapshotdata><fieldspec>top</fieldspec><quality>0</quality></snapshotdata>"
        + "<timeoutseconds>0</timeoutseconds><context><entry key=\"a\" value=\"1\"/><entry key=\"a\" value=\"2\"/></context></snapshotrequest>";
      var request = new SnapshotRequest(xml);
      Assert.Equal("F12", Text(request.GetJumpPositions()));
      Assert.Equal(FieldSpecification.FromOdd, request.FieldSpecificationToRequest);
      Assert.Equal(100, request.Quality);
      Assert.False(request.HasValidTimeoutSeconds);
      Assert.Equal(-1, request.TimeoutSeconds);
      Assert.True(request.EnsureKey);
      Assert.Equal(SnapshotView.AllPixels, request.SnapshotViewRequest);
      Assert.Throws<ArgumentException>(() => request.GetContext());

      // An out-of-range quality of 150 still reads back as 100.
      request.Quality = 150;
      Assert.Equal(100, request.Quality);
      // Clone gives an independent copy, so setting the copy's Quality leaves the original at 100.
      var copy = (SnapshotRequest)request.Clone();
      copy.Quality = 50;
      Assert.Equal(100, request.Quality);
      // Any root element other than snapshotrequest is refused with InvalidOperationException.
      Assert.Throws<InvalidOperationException>(() => new SnapshotRequest("<other/>"));
    }

    [Fact]
    public void ErrorReportKeepsNestedErrorsAndTheLocation()
    {
      // The constructor arguments are type, code and description, matching the Type, Code and
      // Description assertions below.
      var report = new ErrorReport("render", "E42", "Scene failed")
      {
        ExtendedDescription = "long text",
        StackTrace = "at scene",
        Location = new ErrorLocation { Location = "scene.viz", Line = 3, Column = 9 }
      };
      // Nesting two levels deep checks that child errors are written and read recursively.
      report.Errors.Add(new ErrorReport("load", "E7", "Missing image"));
      report.Errors[0].Errors.Add(new ErrorReport("io", "E1", "Not found"));

      var back = new ErrorReport(report.ToXml());
      Assert.Equal("E42", back.Code);
      Assert.Equal("render", back.Type);
      Assert.Equal("long text", back.ExtendedDescription);
      Assert.Equal("at scene", back.StackTrace);
      Assert.Equal("scene.viz", back.Location.Location);
      Assert.Equal(3, back.Location.Line);
      Assert.Equal(9, back.Location.Column);
      Assert.Equal("Missing image", back.Errors.Single().Description);
      Assert.Equal("E1", back.Errors[0].Errors.Single().Code);

      // The XmlReader constructor reads the same output as the string constructor.
      using (var reader = XmlReader.Create(new StringReader(report.ToXml())))
      {
        Assert.Equal("Scene failed", new ErrorReport(reader).Description);
      }
      // IsErrorReport is true for the wrapper's own output and false for another root element or
      // for empty input.
      Assert.True(ErrorReport.IsErrorReport(report.ToXml()));
      Assert.False(ErrorReport.IsErrorReport("<x/>"));
      Assert.False(ErrorReport.IsErrorReport(""));
      // Location stays null when the XML has no location element.
      Assert.Null(new ErrorReport("<error><code>1</code></error>").Location);
    }
  }
}
