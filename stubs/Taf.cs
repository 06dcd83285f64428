// Stand-in for the teach pendant's application framework: activation and loading an assembly
// that ships beside the application. Not the maker's framework.
using System;
using System.IO;
using System.Reflection;

namespace DRAVEVIO.Robotics.Taf.Base
{
  public interface ITacActivation
  {
    void Activate();
    void Deactivate();
  }

  public static class TafAssembly
  {
    /// <summary>Loads the named file from the application's folder.</summary>
    public static Assembly Load(string fileName)
    {
      return Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
    }
  }
}
