// Stand-in for the robot controller SDK's configuration database, read from the
// SimulatedController's values by path. Not the maker's SDK.
using System;

namespace DRAVEVIO.Robotics.Controllers.ConfigurationDomain
{
  public class ConfigurationDatabase : IDisposable
  {
    internal ConfigurationDatabase() { }

    /// <summary>The parts of the path are joined with '/'; a path that isn't there throws.</summary>
    public string Read(string[] path)
    {
      string value;
      string url = string.Join("/", path);
      if (!SimulatedController.Configuration.TryGetValue(url, out value))
        throw new GeneralException("No configuration value at " + url, "ConfigurationDatabase");
      return value;
    }

    public void Dispose() { }
  }
}
