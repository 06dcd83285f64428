// Stand-in for the robot controller SDK's motion domain: the mechanical units configured on the
// SimulatedController. Not the maker's SDK.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DRAVEVIO.Robotics.Controllers.MotionDomain
{
  public enum MechanicalUnitType { TcpRobot, AdditionalAxis }

  public class MechanicalUnit : IDisposable
  {
    public readonly string Name;
    public readonly MechanicalUnitType Type;
    public readonly string Task;

    internal MechanicalUnit(string name, MechanicalUnitType type, string task)
    {
      Name = name;
      Type = type;
      Task = task;
    }

    public void Dispose() { }
  }

  public class MechanicalUnitCollection : ReadOnlyCollection<MechanicalUnit>
  {
    internal MechanicalUnitCollection(IList<MechanicalUnit> units) : base(units) { }
  }

  public class MotionSystem : IDisposable
  {
    internal MotionSystem() { }

    public MechanicalUnitCollection GetMechanicalUnits()
    {
      return new MechanicalUnitCollection(new List<MechanicalUnit>(SimulatedController.MechanicalUnits));
    }

    public void Dispose() { }
  }
}
