// Stand-in for the teach pendant's resource layer: texts from an assembly's resources, images
// from its embedded files. Not the maker's framework.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace DRAVEVIO.Robotics.Tps.Resources
{
  public class TpsResourceManager
  {
    private readonly Assembly _assembly;
    private readonly ResourceManager _resourceManager;

    public TpsResourceManager(string baseName, Assembly assembly)
    {
      _assembly = assembly;
      _resourceManager = new ResourceManager(baseName, assembly);
    }

    public string GetString(string name)
    {
      return _resourceManager.GetString(name);
    }

    /// <summary>An image embedded in the assembly under its file name.</summary>
    public Image GetImage(string name)
    {
      using (Stream stream = _assembly.GetManifestResourceStream(name))
      using (Image image = Image.FromStream(stream))
        return new Bitmap(image);
    }
  }

  public static class ExceptionHandler
  {
    public static void TraceHandledSystemExceptions(object source, string method, Exception exception, string additional)
    {
      System.Diagnostics.Trace.WriteLine(source + ":" + method + ": " + exception.Message + additional);
    }
  }
}
