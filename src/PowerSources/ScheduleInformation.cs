/*
 * Holds schedule numbers as inclusive ranges or as single numbers with an optional description.
 * The list type finds the entry that contains a given number and totals how many numbers all
 * entries cover.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.AW.PowerSources
{
  public class ScheduleInformationList : List<ScheduleInformation>
  {
    public ScheduleInformation Find(int scheduleNumber)
    {
        return this.Find((si) => { return si.Contains(scheduleNumber); });
    }

    public int CountSchedules
    {
      get
      {
        int countSchedules = 0;
        // Sums range sizes: [1-3] and [5] give 3 + 1 = 4 numbers, not 2 entries.
        ForEach(delegate(ScheduleInformation si) { countSchedules += si.CountSchedules; });
        return countSchedules;
      }
    }
  }

  public class ScheduleInformation
  {
    public readonly int StartNumber;
    public readonly int EndNumber;
    public readonly String Description;

    public int CountSchedules
    {
      get { return EndNumber - StartNumber + 1; }
    }

    /// <summary>
    /// Leaves Description null; an end below the start gives a count of zero or less.
    /// </summary>
    public ScheduleInformation(int startNumber, int endNumber)
    {
      this.StartNumber = startNumber;
      this.EndNumber = endNumber;
    }

    public ScheduleInformation(int number)
    {
      this.StartNumber = number;
      this.EndNumber = this.StartNumber;
      this.Description = null;
    }

    public ScheduleInformation(int number, String description)
    : this(number)
    {
      this.Description = description;
    }

    public bool Contains(int scheduleNumber)
    {
      return scheduleNumber >= StartNumber && scheduleNumber <= EndNumber;
    }

    /// <summary>
    /// A range prints as 3-5 and omits any description; a single number prints as 7, or as 7
    /// followed by its description.
    /// </summary>
    public override String ToString()
    {
      if (StartNumber != EndNumber)
      {
        return StartNumber + "-" + EndNumber;
      }
      else
      {
        if (String.IsNullOrEmpty(this.Description))
        {
          return StartNumber.ToString();
        }
        else
        {
          return StartNumber + " " + this.Description;
        }
      }
    }
  }
}
