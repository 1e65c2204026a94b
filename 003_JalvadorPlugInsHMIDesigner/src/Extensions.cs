/*
 * Lists the keys of the entry assembly's compiled WPF resource set, read from its embedded
 * "<assembly name>.g.resources" manifest resource.
 */
using System.Linq;
using System.Resources;
using System.Reflection;

namespace Jalvador.PlugIns.HMIDesigner
{
  public static class Extensions
  {
    public static string[] GetResourceNames()
    {
      Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
      string resName = asm.GetName().Name + ".g.resources";
      // If that resource is absent, the stream is null and the ResourceReader constructor throws.
      using (var stream = asm.GetManifestResourceStream(resName))
      {
        using (var reader = new System.Resources.ResourceReader(stream))
        {
          return reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
        }
      }
    }
  }
}
