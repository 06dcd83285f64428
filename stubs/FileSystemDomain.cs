// Stand-in for the robot controller SDK's file system: the controller's files are this machine's
// disk, relative paths start at the SimulatedController's RemoteDirectory, and a relative
// RemoteDirectory at its SystemPath. Not the maker's SDK.
using System.IO;

namespace DRAVEVIO.Robotics.Controllers.FileSystemDomain
{
  public class FileSystem
  {
    internal FileSystem() { }

    public string RemoteDirectory
    {
      get { return SimulatedController.RemoteDirectory; }
      set { SimulatedController.RemoteDirectory = value; }
    }

    private string Remote(string path)
    {
      return Path.Combine(SimulatedController.SystemPath, RemoteDirectory, path);
    }

    public bool Exists(string path)
    {
      return File.Exists(Remote(path)) || Directory.Exists(Remote(path));
    }

    public void GetFile(string remoteFile, string localFile)
    {
      File.Copy(Remote(remoteFile), localFile, true);
    }

    public void PutFile(string localFile, string remoteFile)
    {
      File.Copy(localFile, Remote(remoteFile), true);
    }

    public DirectoryInfo CreateDirectory(string path)
    {
      return Directory.CreateDirectory(Remote(path));
    }
  }
}
