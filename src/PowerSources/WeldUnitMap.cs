/*
 * Holds the weld system definitions in two views. A dictionary keyed by mechanical unit plus
 * two-digit system number gives direct lookup, and a list kept sorted in CompareTo order gives
 * index and enumeration access. Only Add, which is internal to the assembly, fills both, and
 * nothing removes entries. Lookup by unit and number returns the shared EmptyWeldSystem when
 * nothing matches, while lookup by IO unit name returns a default definition instead.
 * ArcSystemUnits holds string constants naming unit systems.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.AW.Diagnostics;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
    public class ArcSystemUnits
    {
        public const string Us = "US_UNITS";
        public const string Si = "SI_UNITS";

        public const string Weld = "WELD_UNITS";
    }

    #region WeldSystemDefinition

    public struct WeldSystemDefinition : IComparable<WeldSystemDefinition>
    {
        public string MechUnit;
        public string TaskName;
        public int OrdinalNumber;
        public int SystemNo;
        public string SystemName;
        public string IoUnitName;
        public string VendorId;
        public string ProductCode;
        public string Units;

        /// <summary>
        /// Null strings become empty so that CompareTo and the lookups can call string methods on
        /// every field of a definition built here; the numbers are stored as given.
        /// </summary>
        internal WeldSystemDefinition(
            string mechUnit, string taskName, int ordinalNumber, int systemId, string systemName, string unitName, string vendorId, string productCode, string units)
        {
            this.MechUnit = mechUnit != null ? mechUnit : string.Empty;
            this.TaskName = taskName != null ? taskName : string.Empty;
            this.OrdinalNumber = ordinalNumber;
            this.SystemNo = systemId;
            this.SystemName = systemName != null ? systemName : string.Empty;
            this.IoUnitName = unitName != null ? unitName : string.Empty;
            this.VendorId = vendorId != null ? vendorId : string.Empty;
            this.ProductCode = productCode != null ? productCode : string.Empty;
            this.Units = units != null ? units : string.Empty;
        }

        /// <summary>
        /// Orders by mechanical unit, then system number, then system name, then IO unit name,
        /// using culture-sensitive string comparison. For example, ROB1 system 2 sorts before ROB2
        /// system 1, because the unit is compared first.
        /// </summary>
        public int CompareTo(WeldSystemDefinition other)
        {
            int result = MechUnit.CompareTo(other.MechUnit);

            if (result == 0)
            {
                result = SystemNo.CompareTo(other.SystemNo);

                if (result == 0)
                {
                    result = SystemName.CompareTo(other.SystemName);

                    if (result == 0)
                    {
                        result = IoUnitName.CompareTo(other.IoUnitName);
                    }
                }
            }

            return result;
        }
    }

    #endregion

    #region WeldUnitMap

    public class WeldUnitMap
    {
        private List<WeldSystemDefinition> _weldSystems = new List<WeldSystemDefinition>();

        private Dictionary<string, WeldSystemDefinition> _weldSystemDictionary = new Dictionary<string, WeldSystemDefinition>();

        public static WeldSystemDefinition EmptyWeldSystem;

        #region Statics

        static WeldUnitMap()
        {
            // Numbers of -1 and empty strings mark a definition with no system; GetWeldSystem by
            // unit and number returns this value on a miss.
            EmptyWeldSystem = new WeldSystemDefinition("", "", -1, -1, "", "", "", "", "");
        }

        #endregion Statics

        #region Properties

        public int Count { get { return _weldSystems.Count; } }

        /// <summary>
        /// Indexes the sorted list, so an index follows CompareTo order and shifts when a
        /// lower-sorting definition is added.
        /// </summary>
        public WeldSystemDefinition this[int index] { get { return _weldSystems[index]; } }

        #endregion Properties

        /// <summary>
        /// Pads the number to at least two digits: ROB1 with 3 gives ROB103, and with 12 gives
        /// ROB112.
        /// </summary>
        private string GetWSUHashKey(string mechanicalUnit, int systemNo)
        {
            return mechanicalUnit + systemNo.ToString("00");
        }

        public WeldSystemDefinition GetWeldSystem(string mechanicalUnit, int systemNo)
        {
            string key = GetWSUHashKey(mechanicalUnit, systemNo);

            if (_weldSystemDictionary.ContainsKey(key))
            {
                return _weldSystemDictionary[key];
            }

            return WeldUnitMap.EmptyWeldSystem;
        }

        public WeldSystemDefinition GetWeldSystem(string ioUnitName)
        {
            // Matches the IO unit name ignoring case. When nothing matches, List.Find returns a
            // default definition with null strings and zero numbers, not EmptyWeldSystem.
            return _weldSystems.Find(wsd => wsd.IoUnitName.Equals(ioUnitName, StringComparison.InvariantCultureIgnoreCase));
        }

        public IEnumerator<WeldSystemDefinition> GetEnumerator()
        {
            return _weldSystems.GetEnumerator();
        }

        /// <summary>
        /// The list is re-sorted on every add so the indexer and the enumerator always follow
        /// CompareTo order. Adding a second entry with the same unit and system number throws from
        /// the dictionary before the list is changed.
        /// </summary>
        internal void Add(WeldSystemDefinition item)
        {
            _weldSystemDictionary.Add(GetWSUHashKey(item.MechUnit, item.SystemNo), item);

            _weldSystems.Add(item);
            _weldSystems.Sort();
        }
    }

    #endregion WeldUnitMap
}
