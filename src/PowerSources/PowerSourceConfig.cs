/*
 * Holds the in-memory settings for one power source and product: view groups, tuning keys and a
 * named list of Setting values. Settings looks names up case-insensitively. SyncToProxy merges
 * another Settings' descriptions into this list and then makes that instance share it.
 */
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
	public class PowerSourceApplicationSettings
	{
		public string PowerSourceCode;

		public string ProductCode;

		public List<ViewGroup> ViewGroups = new List<ViewGroup>();

		public Settings Settings = new Settings();

		public List<string> TuningKeys = new List<string>();
	}

	public class Setting
	{
		public string		Name;
		public string		Title;
		public SettingsKind	SettingsKind;
		public bool			Visible;
		public object		Value;

		public Setting(string name, string title, object value, SettingsKind kind, bool visible)
		{
			Name			= name;
			Title			= title;
			Value			= value;
			SettingsKind	= kind;
			Visible			= visible;
		}

		/// <summary>
		/// Succeeds only for kind Bool when Value is a bool or a string; "True" parses to true, and
		/// other text makes bool.Parse throw. Settings read from a file have kind Unknown, so this
		/// returns false until a kind is set.
		/// </summary>
		public bool GetValue(out bool value)
		{
			if(SettingsKind == SettingsKind.Bool)
			{
				if(Value is bool)
				{
					value = (bool)Value;
				}
				else if(Value is string)
				{
					value = bool.Parse(Value as string);
				}
				else
				{
					value = false;
					return false;
				}
			}
			else
			{
				value = false;
				return false;
			}

			return true;
		}
	}

	public class Settings : System.Collections.Generic.IEnumerable<Setting>
	{
		List<Setting> _nodes;

		public Settings()
		{
			_nodes = GetDefaultSettings();
		}

		protected internal void Add(Setting item)
		{
			_nodes.Add(item);
		}

		/// <summary>
		/// A same-named setting here takes the proxy's Title, kind and Visible but keeps its own
		/// Value; unmatched proxy settings are added as the same objects. The proxy then shares
		/// this list, including later Adds.
		/// </summary>
		public void SyncToProxy(Settings proxySettings)
		{
			Setting set;

			foreach (var s in proxySettings)
			{
				set = Find(s.Name);

				if (set != null)
				{
					set.Title = s.Title;
					set.SettingsKind = s.SettingsKind;
					set.Visible = s.Visible;
				}
				else
				{
					Add(s);
				} // if (set != null)
			} // foreach (var s in proxySettings)

			proxySettings._nodes = _nodes;
		}

		public Setting Find(string name)
		{
			// Returns the first setting whose name matches ignoring case, so "current" finds
			// "Current"; gives null when nothing matches.
			return _nodes.Find(delegate(Setting node) 
			{
				if (string.Compare(name, node.Name, true) == 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			});
		}

		/// <summary>
		/// Called from the constructor, so an override runs before a derived constructor's body.
		/// </summary>
		protected virtual List<Setting> GetDefaultSettings()
		{
			return new List<Setting>();
		}


		#region IEnumerable<Setting> Members

		public System.Collections.Generic.IEnumerator<Setting> GetEnumerator()
		{
			return _nodes.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _nodes.GetEnumerator();
		}

		#endregion
	}
}
