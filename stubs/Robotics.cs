// Stand-in for the robot controller SDK's exception type and the arc-process assembly's tuning
// interface. Not the maker's code; only what the library calls.
using System;

namespace DRAVEVIO.Robotics
{
  public class GeneralException : Exception
  {
    public GeneralException(string message, string source, string additionalText, Exception inner)
      : base(string.IsNullOrEmpty(additionalText) ? message : message + " " + additionalText, inner)
    {
      Source = source;
    }

    public GeneralException(string message, string source) : this(message, source, null, null) { }

    public GeneralException(Exception inner, string source) : this(inner.Message, source, null, inner) { }
  }
}

namespace DRAVEVIO.Robotics.Processes.Arc
{
  public interface ITune { }
}
