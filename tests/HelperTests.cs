/*
 * Unit tests for the power-source helpers. ConversionHelper converts values between regional
 * units, FormatterHelper lays out flat lists of cells as text or CSV, and ScheduleInformation and
 * its list describe schedule numbers and ranges. A further test checks that the package's
 * BackgroundWorker runs work on another thread and ignores a second start while busy.
 */
using System.Collections.Generic;
using System.Threading;
using DRAVEVIO.Robotics.AW.PowerSources;
using Xunit;

namespace DRAVEVIO.Robotics.AW.Tests
{
    public class ConversionHelperTests
    {
        private readonly ConversionHelper _helper = new ConversionHelper();

        [Fact]
        public void WireSpeedConvertsToTheRegionsUnitRounded()
        {
            string unit;
            // 10 m/min is 10000 mm per 60 s, which is 166.666 mm/s and rounds to two decimals as
            // 166.67.
            Assert.Equal(166.67f, _helper.Convert(10f, "m/min", LocaleUnits.Europe, out unit));
            Assert.Equal("mm/s", unit);
            // 10000 mm / 25.4 is 393.70 inches per minute, compared here to two decimals.
            Assert.Equal(393.7f, _helper.Convert(10f, "m/min", LocaleUnits.US, out unit), 2);
            Assert.Equal("ipm", unit);
        }

        [Fact]
        public void HeatInputConvertsOnlyInTheUs()
        {
            string unit;
            // In the US 2 kJ/mm becomes 2 × 25.4 = 50.8 kJ per inch; in Europe the value and unit
            // are left as they are.
            Assert.Equal(50.8f, _helper.Convert(2f, "kJ/mm", LocaleUnits.US, out unit), 3);
            Assert.Equal("kJ/inch", unit);
            Assert.Equal(2f, _helper.Convert(2f, "kJ/mm", LocaleUnits.Europe, out unit));
            Assert.Equal("kJ/mm", unit);
        }

        [Fact]
        public void AValueBelowOneKeepsFiveDecimals()
        {
            string unit;
            // Below 1, rounding keeps five decimals, so 0.123456 becomes 0.12346 instead of
            // dropping to 0.12.
            Assert.Equal(0.12346f, _helper.Convert(0.123456f, "A", LocaleUnits.Europe, out unit));
            Assert.Equal("A", unit);
        }

        [Fact]
        public void InvertConvertsFromTheRegionsUnitBack()
        {
            string unit;
            // The inverted conversion gives 166.67 × 60 / 1000 = 10.0002 m/min, which is why the
            // comparison uses three decimals.
            Assert.Equal(10f, _helper.Convert(166.67f, "m/min", LocaleUnits.Europe, out unit, true), 3);
            Assert.Equal("mm/s", unit);
        }
    }

    public class FormatterHelperTests
    {
        [Fact]
        public void TextPutsTabsOnlyBetweenFilledCellsOfARow()
        {
            // With 3 columns the rows are "a","","c" and "d","e",""; empty cells are dropped and
            // rows are joined by CRLF with none at the end.
            Assert.Equal("a\tc\r\nd\te", new FormatterHelper().FormatAsTxt(3, new List<string> { "a", "", "c", "d", "e", "" }));
        }

        [Fact]
        public void CsvEndsEveryItemAndQuotesThoseWithSeparators()
        {
            // Each item is followed by ';'. An item holding a separator is wrapped in quotes, but
            // one that already has quotes is not quoted again.
            Assert.Equal("\"a;b\";\"x,y\";\r\nc;;", new FormatterHelper().FormatAsCsv(2, new List<string> { "a;b", "\"x,y\"", "c", "" }));
        }
    }

    public class ScheduleInformationTests
    {
        [Fact]
        public void SchedulesShowAsRangesNumbersOrNumbersWithDescription()
        {
            Assert.Equal("5-8", new ScheduleInformation(5, 8).ToString());
            Assert.Equal("5", new ScheduleInformation(5).ToString());
            Assert.Equal("5 Root pass", new ScheduleInformation(5, "Root pass").ToString());
        }

        [Fact]
        public void ListFindsInsideRangesAndCountsEveryNumber()
        {
            ScheduleInformation range = new ScheduleInformation(1, 3);
            ScheduleInformationList list = new ScheduleInformationList { range, new ScheduleInformation(7), new ScheduleInformation(9, "Fill") };
            Assert.Same(range, list.Find(2));
            Assert.Null(list.Find(5));
            // The range 1-3 counts three schedules, and 7 and 9 count one each, so the total is 5.
            Assert.Equal(5, list.CountSchedules);
        }
    }

    public class BackgroundWorkerTests
    {
        [Fact]
        public void WorkRunsOnAnotherThreadAndCompletesWithItsResult()
        {
            BackgroundWorker worker = new BackgroundWorker();
            ManualResetEvent release = new ManualResetEvent(false);
            ManualResetEvent done = new ManualResetEvent(false);
            List<object> arguments = new List<object>();
            int workThread = 0;
            object result = null;
            worker.DoWork += (sender, e) =>
            {
                arguments.Add(e.Argument);
                workThread = Thread.CurrentThread.ManagedThreadId;
                release.WaitOne();
                e.Result = (int)e.Argument * 2;
            };
            worker.RunWorkerCompleted += (sender, e) => { result = e.Result; done.Set(); };

            worker.RunWorkerAsync(21);
            Assert.True(worker.IsBusy);
            // A second start while busy is ignored rather than queued, so only 21 reaches DoWork.
            worker.RunWorkerAsync(5);
            release.Set();
            Assert.True(done.WaitOne(5000));
            // The test also waits for IsBusy to clear, because it may still be true when the
            // completed handler signals.
            Assert.True(SpinWait.SpinUntil(() => !worker.IsBusy, 5000));
            Assert.Equal(42, result);
            Assert.Equal(new object[] { 21 }, arguments);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, workThread);
            worker.Dispose();
        }
    }
}
