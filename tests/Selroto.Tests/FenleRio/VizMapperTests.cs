/*
 * Checks that VizMapper flattens a payload bound to a model into a dictionary keyed by dotted
 * field paths. Nesting, lists and the video media type each shape the value stored under a key.
 */
using System.Collections.Generic;
using Selroto.FenleRio.Vdf;
using Selroto.Vdf;
using Selroto.Vdf.Modeling;
using Xunit;

namespace Selroto.Tests.FenleRio
{
  /// <summary>A Vdf payload mapped to the flat field map the engine's control objects take.</summary>
  public class VizMapperTests
  {
    const string Ns = "http://www.selroto.com/types";

    [Fact]
    public void PayloadBecomesAFlatFieldMap()
    {
      var payload = Payload.Parse("<payload xmlns='" + Ns + "'>" +
        "<field name='a'><field name='b'><field name='c'><value>x</value></field></field></field>" +
        "<field name='-vizlayer'><value>front</value></field>" +
        "<field name='rows'><list><payload><field name='n'><value>1</value></field></payload></list></field>" +
        "<field name='clip'><value>IMAGE*clips/x|/media/clip.mxf</value></field>" +
        "<field name='plain'><value>a|b</value></field></payload>");
      // Binding the model gives each field its media type, which is what makes clip and plain map
      // differently.
      payload.Bind(Model.Parse("<model xmlns='" + Ns + "'><schema>" +
        "<fielddef name='a' mediatype='text/plain'><fielddef name='b' mediatype='text/plain'><fielddef name='c' mediatype='text/plain'/></fielddef></fielddef>" +
        "<fielddef name='-vizlayer' mediatype='text/plain'/>" +
        "<fielddef name='rows'><listdef><schema><fielddef name='n' mediatype='text/plain'/></schema></listdef></fielddef>" +
        "<fielddef name='clip' mediatype='application/vnd.selroto.viz.video'/>" +
        "<fielddef name='plain' mediatype='text/plain'/></schema></model>"));

      var map = new VizMapper().CreateFieldMap(payload);

      // Parents a and a.b get null entries while the leaf holds the value, and -vizlayer gets no
      // entry. The list is written as entry and element markup, with each row wrapped in a data
      // entry. The video field keeps only the text from the pipe on, while the plain-text field
      // keeps a|b whole.
      Assert.Equal(new Dictionary<string, string>
      {
        { "a", null }, { "a.b", null }, { "a.b.c", "x" },
        { "rows", "<entry><element><entry name=\"data\"><entry name=\"n\">1</entry></entry></element></entry>" },
        { "clip", "|/media/clip.mxf" }, { "plain", "a|b" },
      }, map);
    }
  }
}
