using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
    /// <summary>
    /// Holds one instance of every public, non-abstract power-source view with a public
    /// parameterless constructor in the assemblies loaded in the application domain.
    /// </summary>
    internal class PluginManager : IPluginManager
    {
        private ReadOnlyCollection<IIntegratedPSView> _appPlugins;

        public ReadOnlyCollection<IIntegratedPSView> AppPlugins
        {
            get { return _appPlugins; }
        }

        public PluginManager()
        {
            List<IIntegratedPSView> plugins = new List<IIntegratedPSView>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (Exception ex)
                {
                    // An assembly whose types can't be read is skipped.
                    Diagnostics.Debug.WriteLine(ex, this, "ctor()", assembly.FullName);
                    continue;
                }
                foreach (Type type in types)
                {
                    if (type.IsVisible && !type.IsAbstract && typeof(IIntegratedPSView).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        plugins.Add((IIntegratedPSView)Activator.CreateInstance(type));
                    }
                }
            }
            _appPlugins = plugins.AsReadOnly();
        }
    }
}
