namespace DRAVEVIO.Robotics.AW.PowerSources
{
    /// <summary>
    /// The unit regions that values are converted for.
    /// </summary>
    public enum LocaleUnits
    {
        Europe,
        US
    }

    /// <summary>
    /// Converts values between units for a region.
    /// </summary>
    public interface IConversionHelper
    {
        float Convert(float value, string sourceUnit, LocaleUnits region, out string destinationUnit, bool invert);
        float Convert(float value, string sourceUnit, LocaleUnits region, out string destinationUnit);
        string GetConvertedUnit(string unit, LocaleUnits region);
        double GetConversionFactor(string sourceUnit, LocaleUnits region, out string destinationUnit);
    }
}
