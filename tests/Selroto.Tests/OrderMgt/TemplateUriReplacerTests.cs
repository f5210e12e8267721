/*
 * Tests TemplateUriReplacer, which fills {key} placeholders through a lookup function, URI-escapes
 * each value, and leaves malformed braces as they are.
 */
using System.Collections.Generic;
using Selroto.OrderMgt.Interop.Wpf;
using Xunit;

namespace Selroto.Tests.OrderMgt
{
  public class TemplateUriReplacerTests
  {
    [Fact]
    public void HomeUrlKeysAreLookedUpAndEscaped()
    {
      var asked = new List<string>();
      var url = TemplateUriReplacer.Replace("http://localhost:8888/order?u={user}&id={id}", key =>
      {
        asked.Add(key);
        return key == "id" ? "a b/c" : "jo";
      });

      // The space and the slash in "a b/c" are both escaped.
      Assert.Equal("http://localhost:8888/order?u=jo&id=a%20b%2Fc", url);
      // Keys are looked up in template order, once for each placeholder.
      Assert.Equal(new[] { "user", "id" }, asked);
    }

    [Theory]
    [InlineData("{a}{b}", "AB")]
    [InlineData("{a}-{a}", "A-A")]
    [InlineData("x{a", "x{a")]
    [InlineData("x{}y", "x{}y")]
    [InlineData("{n}x", "x")]
    [InlineData("{a{b}", "{a{b}")]
    public void PlaceholderForms(string template, string expected)
    {
      // Repeated keys are each replaced and a null lookup removes its placeholder, while unclosed,
      // empty or nested braces stay literal.
      Assert.Equal(expected, TemplateUriReplacer.Replace(template, key => key == "n" ? null : key.ToUpperInvariant()));
    }
  }
}
