/*
 * Converts a value from a unit to the unit used in a region, passing through a common base unit,
 * and rounds the result. GetConvertedUnit picks the target unit. The factor methods multiply a
 * to-base factor for the source by a from-base factor for the target. With invert set, Convert
 * turns a regional value back into the given unit.
 */
using System;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
    public class ConversionHelper : IConversionHelper
    {
      private const double _ipm_to_mmps = 0.4233333333333333;
      private const double _mpm_to_mmps = 16.666666666666668;
      private const double _inch_to_mm = 25.4;

      private const int _MaxPrecision = 5;
      
      public ConversionHelper() {}

      public float Convert(float value, string sourceUnit, LocaleUnits region, out string destinationUnit, bool invert)
      {
        double conversionFactor;
        if (invert)
        {
          destinationUnit = GetConvertedUnit(sourceUnit, region);
          // The factor runs from the regional unit to sourceUnit: mm/s to m/min gives 1 × 1/16.67
          // = 0.06, while destinationUnit still names the regional unit.
          conversionFactor = GetConversionFactor(destinationUnit, sourceUnit);
        }
        else
        {
          conversionFactor = GetConversionFactor(sourceUnit, region, out destinationUnit);
        }

        

        // The number of decimals depends on the digit count of the integer part. 10 m/min in
        // Europe gives 166.666…, whose integer part 166 has 3 digits, so it keeps |5 - 3| = 2
        // decimals and returns 166.67. An integer part of 0 trims to an empty string and keeps 5
        // decimals.
        decimal dNumber = (decimal)(conversionFactor * value);
        int currentPrecision = ((int)dNumber).ToString().TrimStart(new char[] { '0' }).Length;
        int precisionDiff = Math.Abs(_MaxPrecision - currentPrecision);
        dNumber = dNumber * (decimal)Math.Pow(10, precisionDiff);
        dNumber = decimal.Round(dNumber, 0);
        dNumber = dNumber * (decimal)Math.Pow(10, -precisionDiff);
        return (float)dNumber;
      }
      public string GetConvertedUnit(string unit, LocaleUnits region)
      {
        switch (unit)
        {
          case "m/min":
            switch (region)
            {
              case LocaleUnits.Europe:
                return "mm/s";
              case LocaleUnits.US:
                return "ipm";
            }
            break;
          case "kJ/mm":
            switch (region)
            {
              case LocaleUnits.US: return "kJ/inch";
            }
            break;
        }
        // Units and regions without a case keep their unit, so their factor is 1.
        return unit;
      }
      public float Convert(float value, string sourceUnit, LocaleUnits region, out string destinationUnit)
      {
        return Convert(value, sourceUnit, region, out destinationUnit, false);
      }
      public double GetConversionFactor(string sourceUnit, LocaleUnits region, out string destinationUnit)
      {
        destinationUnit = GetConvertedUnit(sourceUnit, region);
        return GetConversionFactor(sourceUnit, destinationUnit);
      }
      private double GetConversionFactor(string sourceUnit, string destinationUnit)
      {
        if (sourceUnit == destinationUnit)
        {
          return 1;
        }
        double toSiFactor = GetConversionFactorToSi(sourceUnit);
        double fromSiFactor = GetConversionFactorFromSi(destinationUnit);
        return toSiFactor * fromSiFactor;
      }
      private double GetConversionFactorToSi(string unit)
      {
        switch (unit)
        {
          // The base units are mm/s for speeds and kJ/mm for energy per length; any other unit
          // counts as already in base, with factor 1.
          case "ipm": return _ipm_to_mmps;
          case "m/min": return _mpm_to_mmps;
          case "kJ/inch": return 1 / _inch_to_mm;
        }
        return 1;
      }
      private double GetConversionFactorFromSi(string unit)
      {
        return 1.0 / GetConversionFactorToSi(unit);
      }


    }
}
