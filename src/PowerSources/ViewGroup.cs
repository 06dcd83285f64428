/*
 * Holds a named group of visible setting keys, with a flag marking it read-only.
 */
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
	public class ViewGroup
	{
		public string				Name;
		public bool					ReadOnly;
		public List<string> VisibleKeys		= new List<string>(0);

		public ViewGroup()
		{
			Name = string.Empty;
		}

		public ViewGroup(string name)
		{
			Name = name;
		}
	}
}
