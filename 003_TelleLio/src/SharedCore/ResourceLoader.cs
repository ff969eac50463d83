/*
 * Finds an embedded resource by exact name or name suffix, then either copies its stream into a
 * byte array or reads it as text. Both public methods share the private lookup and return null
 * when nothing matches.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace SharedCore
{
    /// <summary>
    /// Reads files embedded in an assembly by the end of their resource name, e.g. "Flags._unknown.png"
    /// finds "SharedCore.Flags._unknown.png". Returns null when no resource has that name.
    /// </summary>
    public static class ResourceLoader
    {
        public static byte[] GetEmbeddedResourceBytes(Assembly pAssembly, string pResourceFileName)
        {
            using (var stream = GetEmbeddedResourceStream(pAssembly, pResourceFileName))
            {
                if (stream == null)
                {
                    return null;
                }
                using (var memStream = new MemoryStream())
                {
                    stream.CopyTo(memStream);
                    return memStream.ToArray();
                }
            }
        }

        public static string GetEmbeddedResourceString(Assembly pAssembly, string pResourceFileName)
        {
            using (var stream = GetEmbeddedResourceStream(pAssembly, pResourceFileName))
            {
                if (stream == null)
                {
                    return null;
                }
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Stream GetEmbeddedResourceStream(Assembly pAssembly, string pResourceFileName)
        {
            // The first match in manifest order wins. The leading dot means "logo.png" matches
            // "SharedCore.Images.logo.png" but not "SharedCore.Images.mylogo.png".
            var name = pAssembly.GetManifestResourceNames().FirstOrDefault(n => n == pResourceFileName || n.EndsWith("." + pResourceFileName));
            return name == null ? null : pAssembly.GetManifestResourceStream(name);
        }
    }
}
