/*
 * Kinds a setting's value can take; Unknown, listed first, is the default.
 */
namespace DRAVEVIO.Robotics.AW.PowerSources
{
    public enum SettingsKind
    {
        Unknown,

        Bool,
        Numeric,
        Alpha
    }
}
