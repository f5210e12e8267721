/*
 * Merges resources from other XAML dictionaries into this one by copying every key and value in
 * directly, instead of adding them as merged dictionaries. Callers can pass explicit source URIs,
 * or an assembly name plus a folder fragment, which is expanded into pack URIs found in that
 * assembly's compiled resources. Each unfrozen Freezable that could be frozen is still added,
 * after a warning is traced.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace Selroto.UI.Styles
{
  public class CombinedResourceDictionary : ResourceDictionary
  {
    private const bool VerifyFrozen = true;

    protected bool AddFromAssembly(string assemblyName, string subPath)
    {
      UITrace.TraceInformation("Adding all resources from {0}/{1}", assemblyName, subPath);

      // Loads the assembly by display name so its compiled resource stream can be listed.
      var assembly = Assembly.Load(assemblyName);
      var pathsToLoad = GetXamlPathsFromAssembly(assembly, subPath);
      return AddAllFromSources(pathsToLoad);
    }

    protected bool AddAllFromSources(string[] sources)
    {
      foreach (var source in sources)
        AddAllFromOtherResourceDictionary(source);

      // Returns true once every source has been loaded and copied.
      return true;
    }

    protected ResourceDictionary AddAllFromOtherResourceDictionary(string source)
    {
      UITrace.WriteFormatLine("Adding resources from {0}", source);
      var uri = new Uri(source, UriKind.RelativeOrAbsolute);
      var dictionary = new ResourceDictionary() { Source = uri };

      AddAllResources(dictionary, source);

      return dictionary;
    }

    protected void RemoveAllResourcesFromDictionary(string source)
    {
      UITrace.WriteFormatLine("Removing resources from {0}", source);
      var uri = new Uri(source, UriKind.RelativeOrAbsolute);
      // The dictionary is loaded again from the same URI only to learn its keys. Those keys are
      // then removed from this dictionary.
      var dictionary = new ResourceDictionary() { Source = uri };

      foreach (var key in dictionary.Keys)
        Remove(key);
    }

    protected string[] GetXamlPathsFromAssembly(Assembly asm, string subPath)
    {
      var path = "pack://application:,,,/{0};component/{1}";

      using (var reader = new ResourceReader(asm.GetManifestResourceStream(asm.GetName().Name + ".g.resources")))
      {
        // subPath is lowercased before the substring test on each entry key. The .baml extension
        // is swapped for .xaml, so the URI names the XAML source path.
        return reader.Cast<System.Collections.DictionaryEntry>()
        .Where(entry => ((string)entry.Key).Contains(subPath.ToLowerInvariant()))
        .Select(entry => string.Format(path, asm.GetName().Name, entry.Key).Replace(".baml", ".xaml")).ToArray();
      }
    }

    private void AddAllResources(ResourceDictionary dictionary, string source)
    {
      foreach (var key in dictionary.Keys)
      {
        var value = dictionary[key];

        if (value is System.Windows.Freezable)
        {
          var freezable = (System.Windows.Freezable)value;

          if (!freezable.IsFrozen && freezable.CanFreeze)
            UITrace.TraceWarning("Resource \"{0}\" should be freezed ({1})", key, source);
        }

        Add(key, value);
      }
    }
  }
}
