using System;
using System.IO;
using System.Reflection;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
	public class ApplicationSettingsHandler
	{
		public  static readonly string FileName       = "ArcitecAppConfig.xml";
		private static readonly string ConfigFolderName = "fpconfig";

		/// <summary>
		/// One parser instance is shared by every handler, so a Load through any handler replaces
		/// the settings all of them see.
		/// </summary>
		private static ApplicationSettingsParser _ApplicationSettingsParser = null;

		public ApplicationSettingsHandler()
		{
			if(_ApplicationSettingsParser == null)
			{
				_ApplicationSettingsParser = new ApplicationSettingsParser();
			}
		}

		/// <summary>
		/// Never returns null in normal use; an unknown pair of codes gets a new empty entry that a
		/// later Save will write out.
		/// </summary>
		public PowerSourceApplicationSettings GetConfig(int powerSourceCode, int productCode)
		{
			return _ApplicationSettingsParser.GetConfig(powerSourceCode, productCode);
		}

        /// <summary>
        /// Load application config file
        /// </summary>
        public bool Load()
		{
			// Stays false when every candidate file fails to load or an exception is thrown; the
			// parser may then hold no entries.
			bool result = false;

			try
			{
				using(FileSystemHelper fileSystemHelper = new FileSystemHelper())
				{
					string homeFolder		= fileSystemHelper.HomePath    + '/' + ConfigFolderName;
					string homeFileNameAndPath	= homeFolder + '/' + FileName;
					string localFileNameAndPath	= GetLocalFileNameAndPath();
					string fileName			= fileSystemHelper.ReleasePath + "/options/arc/WeldEquip/PWS/IntPS/tps/" + FileName;

					// PC is not CE
					if (Environment.OSVersion.Platform != System.PlatformID.WinCE)
					{
						result = _ApplicationSettingsParser.Load(homeFileNameAndPath);
						if (!result)
						{
							result = _ApplicationSettingsParser.Load(fileName);
						}
					}
					// PC is CE
					else
					{
						// Load from HOME
						//
						if (fileSystemHelper.Download(homeFileNameAndPath, localFileNameAndPath))
						{
							result = _ApplicationSettingsParser.Load(localFileNameAndPath);
						}
						// For some reason the download of the file isn't working after updates of the RW so the file is copied instead system
						//
						else 
						{
							result = _ApplicationSettingsParser.Load(localFileNameAndPath);
						}

						// If the file in HOME folder failed, try the default located in release folder
						//
						if ( result == false && fileSystemHelper.Download(fileName, localFileNameAndPath) )
						{
							result = _ApplicationSettingsParser.Load(localFileNameAndPath);
						}
					}
				}
			}
			catch( Exception ex)
			{
				Diagnostics.Debug.WriteLine( ex, this, "Load");
			}
			return result;
		}

		public bool Save()
		{
			try
			{
				using(FileSystemHelper fileSystemHelper = new FileSystemHelper())
				{
					// -- Local file
					//
					string localFileNameAndPath	= GetLocalFileNameAndPath();

					// -- Home folder and file down on the controller
					//
					string homeFolder			= fileSystemHelper.HomePath + '/' + ConfigFolderName;
					string homeFileNameAndPath	= homeFolder + '/' + FileName;

					// Save to file
					//
					if (Environment.OSVersion.Platform != System.PlatformID.WinCE)
					{
						// Make sure that the folder exists
						//
						Directory.CreateDirectory(homeFolder);
						return _ApplicationSettingsParser.Save(homeFileNameAndPath);
					}
					else
					{
						// Save locally
						//
						if (_ApplicationSettingsParser.Save(localFileNameAndPath) == false)
						{
							return false;
						}

						// Copy to the controller
						//
						return fileSystemHelper.Upload(localFileNameAndPath, homeFileNameAndPath, true);
					}
				}
			}
			catch (Exception ex)
			{
				Diagnostics.Debug.WriteLine( ex, this, "Save");
				
				return false;
			}
		}

		/// <summary>
		/// Gets the file name including path to this assembly
		/// </summary>
		private string GetLocalFileNameAndPath()
		{
			// Uses a backslash, since the local copy lives on the device's own file system.
			return FileSystemHelper.GetAssemblyDirectory(Assembly.GetExecutingAssembly()) + '\\' + FileName;
		}
	}
}
