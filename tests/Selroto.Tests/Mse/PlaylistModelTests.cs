/*
 * Tests playlist model rules. A master template's concepts follow the alternatives of its scene
 * selectors, and they change when an external selector is assigned. A reference keeps a
 * description set on itself when its target has none. A playlist path containing an ampersand
 * comes back intact after a round trip through drag XML.
 */
using Selroto.Mse.Playlist.DragDrop;
using Selroto.Mse.Playlist.Model;
using Selroto.Utilities.DragDrop;
using Xunit;

namespace Selroto.Tests.Mse
{
  public class PlaylistModelTests
  {
    static SceneSelectorAlternative Alternative(string concept)
    {
      var alternative = new SceneSelectorAlternative();
      alternative.Attributes["concept"] = concept;
      return alternative;
    }

    [Fact]
    public void ASwappedExternalSelectorTakesItsOldConceptsAlong()
    {
      var template = new MasterTemplateModel();
      var selector = new SceneSelector();
      selector.Alternatives.Add(Alternative("c1"));
      template.SceneSelectors.Add(selector);
      // Concepts are checked only after the template is marked complete.
      template.IsComplete = true;
      Assert.Contains("c1", template.Concepts);

      var external = new ExternalSceneSelector();
      external.Alternatives.Add(Alternative("c2"));
      // Assigning the external selector makes its alternatives count in place of the selector's
      // own, so c1 leaves the concepts and c2 enters.
      selector.ExternalSceneSelector = external;
      Assert.DoesNotContain("c1", template.Concepts);
      Assert.Contains("c2", template.Concepts);
    }

    [Fact]
    public void ARefDescriptionIsSetOverATargetWithNone()
    {
      var reference = new PlaylistRefModel { Target = new VideoModel { Description = null } };
      reference.Description = "mine";
      Assert.Equal("mine", reference.Description);
    }

    [Fact]
    public void APlaylistPathWithAnAmpersandSurvivesTheDragData()
    {
      // An ampersand is special in XML, so this checks the path is written and read back
      // unchanged.
      var xml = new PlaylistDragObject("h", "/storage/playlists/News & Sport", DragDropOperation.Move).ToXml();
      var source = (PlaylistDragSource)DragObject.DragObjectFromXml(xml).Source;
      Assert.Equal("/storage/playlists/News & Sport", source.PlaylistPath);
    }
  }
}
