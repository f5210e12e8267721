/*
 * Reads an embedded resource of this assembly as text, matched by ending with "." plus fileName;
 * Single throws unless exactly one resource name matches.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using JetBrains.Annotations;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    internal static class ResourceUtility
    {
        [NotNull]
        internal static string ReadResource([NotNull] string fileName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName =
                assembly.GetManifestResourceNames()
                        .Single(name => name.EndsWith("." + fileName));

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
