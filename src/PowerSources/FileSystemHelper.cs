using DRAVEVIO.Robotics.AW.Diagnostics;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.FileSystemDomain;
using System;
using System.IO;
using System.Reflection;
using DclController = DRAVEVIO.Robotics.Dcl.Controller;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
  /// <summary>
  /// This class extends the functonality of the 6.0 FileSystem service, to allow for writing a file to -
  /// - a controller when the destination directory does not exist. This removes the need for creating
  /// temporary working directories within the controller.
  /// 
  /// </summary>
  public class FileSystemHelper : IDisposable
  {
    private bool _disposed;
    private Controller _controller;
    private string _systemPath;
    private string _releasePath;
    private string _homePath;

    public string HomePath
    {
      get { return _homePath; }
    }

    public string ReleasePath
    {
      get 
      {
        return _releasePath;
      }
    }

    /// <summary>
    /// Both paths are read once at construction and never refreshed. HomePath is the system path
    /// plus "/HOME".
    /// </summary>
    public FileSystemHelper()
    {
      _controller = new Controller();
      _systemPath = "";
      _releasePath = "";

      // The DclController is disposed as soon as the paths are read.
      using (DclController dclController = new DclController())
      {
        dclController.GetSystemPath(ref _systemPath, ref _releasePath);
      }

      _homePath = _systemPath + "/HOME";
    }

    ~FileSystemHelper()
    {
      Dispose(false);
    }

    /// <summary>
    /// <para>Download a file from the controller identified in the constructor</para>
    /// <para>Where the controller is in local mode, this call is identical to a file copy...local to -
    /// - local.</para>
    /// </summary>
    /// <param name="remoteFile">The path name is relative to the current HOME directory -
    /// - which is the RobotWare System directory. Be sure to reset this directory when -
    /// - done downloading the file.</param>
    /// <param name="localFile">The local directory defined by localFile have to be -
    /// - valid on the local system.</param>
    /// <returns>True if successful, otherwise false.</returns>
    public bool Download(string remoteFile, string localFile)
    {
      // Returns false both when the remote file is missing and when the copy throws; the exception
      // is not rethrown.
      bool returnStatus = false;

      try
      {
        if (Exists(remoteFile))
        {
          _controller.FileSystem.GetFile(remoteFile, localFile);
          returnStatus = true;
        }
      }
      catch (System.Exception e)
      {
        Debug.WriteLine(e, this, "Download");
      }
      return returnStatus;
    }

    /// <summary>
    /// <para>Upload a file to the controller identified in the constructor</para>
    /// <para>Where the controller is in local mode, this call is identical to a file copy...local to -
    /// - local.</para>
    /// </summary>
    /// <param name="localFile">The local directory defined by localFile have to be -
    /// - valid on the local system.</param>
    /// <param name="remoteFile">The path name is relative to the current HOME directory -
    /// - which is the RobotWare System directory. Be sure to reset this directory when -
    /// - done downloading the file.</param>
    /// <param name="createDirectory">If the remote directory dont exist, set this flag -
    /// - to true to create the directory.</param>
    /// <returns>True if successful, otherwise false.</returns>
    public bool Upload(string localFile, string remoteFile, bool createDirectory)
    {
      bool returnStatus = false;
      bool dirExist = false;

      try
      {
        // A missing local file returns false without touching the controller.
        if (System.IO.File.Exists(localFile))
        {
          string fileName;
          string dirName;

          SplitRemoteFile(remoteFile, out dirName, out fileName);
          // If the remote directory is missing and createDirectory is false, nothing is sent and
          // false is returned.
          if (!_controller.FileSystem.Exists(dirName))
          {
            if (createDirectory)
            {
              CreateDirectory(dirName);
              dirExist = true;
            }
          }
          else
          {
            dirExist = true;
          }	        
          
          if (dirExist)
          {
            _controller.FileSystem.PutFile(localFile, remoteFile);
            returnStatus = true;
          }
        }
      }
      catch (System.Exception e)
      {
        Debug.WriteLine(e, this, "Upload");
      }
      return returnStatus;
    }

    public bool Exists(string remoteFile)
    {
      string directory;
      string filename;
      // Exists switches RemoteDirectory so it can look up the bare file name. The finally block
      // restores the cached value, even on the return path.
      string cachedDir = _controller.FileSystem.RemoteDirectory;

      try
      {
        if (SplitRemoteFile(remoteFile, out directory, out filename))
        {
          _controller.FileSystem.RemoteDirectory = directory;
          return _controller.FileSystem.Exists(filename);
        }
      }
      catch (System.Exception e)
      {
        Debug.WriteLine(e, this, "Exists");
      }
      finally
      {
        _controller.FileSystem.RemoteDirectory = cachedDir;
      }
      return false;
    }

    public bool CreateDirectory(string dirPath)
    {
      string directory;
      string dirName;
      string cachedDir = _controller.FileSystem.RemoteDirectory;

      try
      {
        if (SplitRemoteFile(dirPath, out directory, out dirName))
        {
          _controller.FileSystem.RemoteDirectory = directory;
          // False is also returned when the directory already exists, so false alone does not mean
          // the creation failed.
          if (!_controller.FileSystem.Exists(dirName))
          {
            return _controller.FileSystem.CreateDirectory(dirName).Exists;
          }
        }
      }
      catch (System.Exception e)
      {
        Debug.WriteLine(e, this, "CreateDirectory");
      }
      finally
      {
        _controller.FileSystem.RemoteDirectory = cachedDir;
      }
      return false;
    }

    /// <summary>
    /// Splits at the last '/': "dir/sub/file.txt" gives "dir/sub" and "file.txt". With no '/', the
    /// file is in the current remote directory, which is given as directory. With only a leading
    /// '/', directory is the whole input and filename is empty. Null or empty input still returns
    /// true.
    /// </summary>
    private bool SplitRemoteFile(string remoteFile, out string directory, out string filename)
    {
      int index = 0;
      directory = remoteFile;
      filename = "";

      try
      {
        if (!string.IsNullOrEmpty(remoteFile))
        {
          index = remoteFile.LastIndexOf('/');
          if (index > 0)
          {
            filename = remoteFile.Substring(index + 1);
            directory = remoteFile.Substring(0, index);
          } 
          else if (index < 0)
          {
            filename = remoteFile;
            directory = _controller.FileSystem.RemoteDirectory;
          }
        }
        return true;
      }
      catch (System.Exception e)
      {
        Debug.WriteLine(e,this, "SplitRemoteFile");
        return false;
      }
    }

    /// <summary>
    /// gets the assembly executing dir
    /// </summary>
    /// <returns></returns>
    public static string GetAssemblyDirectory(Assembly assembly)
    {
      string directory = Path.GetDirectoryName(assembly.GetName().CodeBase);
      // Removes "file:" plus the one separator after it (six characters in all) before making the
      // path absolute.
      if (directory.StartsWith(@"file:"))
        directory = directory.Remove(0, 6);
      return Path.GetFullPath(directory);
    }

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      try
      {
        if (!_disposed)
        {
          // The finalizer leaves the controller to its own finalizer.
          if (disposing && _controller != null)
          {
            _controller.Dispose();
            _controller = null;
          }
          _disposed = true;
        }
      }
      catch (System.Exception e)
      {
        Debug.WriteLine(e, this, "Dispose");
        throw e;
      }
    }
    #endregion
  }
}
