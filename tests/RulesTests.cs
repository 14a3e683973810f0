/*
 * Runs xUnit checks on the equality and naming rules of CMess, SelectMeter and CMeterParam, with
 * test parallelization turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using ObveZa.app;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObveZa.Tests
{
    public class RulesTests
    {
        [Fact]
        public void CMessIsEqualForTheSameIdWithinAMinute()
        {
            DateTime t = new DateTime(2026, 1, 2, 10, 0, 0);
            CMess first = new CMess() { id = 5, dateTime = t, messageTxt = "a" };
            // Same id, 59 seconds apart and different text still counts as equal; the hash matches
            // as well.
            Assert.True(first.Equals(new CMess() { id = 5, dateTime = t.AddSeconds(59), messageTxt = "b" }));
            Assert.Equal(first.GetHashCode(), new CMess() { id = 5, dateTime = t.AddSeconds(59) }.GetHashCode());
            // Exactly one minute later is no longer equal, so the window stops short of 60
            // seconds.
            Assert.False(first.Equals(new CMess() { id = 5, dateTime = t.AddMinutes(1) }));
            Assert.False(first.Equals(new CMess() { id = 6, dateTime = t }));
        }

        [Fact]
        public void SelectMeterNamesItselfOnlyForAnEmptyName()
        {
            Assert.Equal("3:2", new SelectMeter(3, 2).Uname);
            // Passing null as the name keeps Uname null rather than falling back to "3:2".
            Assert.Null(new SelectMeter(3, 2, "0", null).Uname);
            Assert.Equal("kiln", new SelectMeter(3, 2, "0", "kiln").Uname);
        }

        [Fact]
        public void CMeterParamEqualsAValueInItsMenu()
        {
            CMeterParam param = new CMeterParam() { ParaMenu_Cmd16H = new List<int>() { 3, 7 } };
            Assert.True(param.Equals(7));
            Assert.False(param.Equals(4));
            // With no menu list set, comparing to an int throws instead of returning false.
            Assert.Throws<ArgumentNullException>(() => new CMeterParam().Equals(4));
        }
    }
}
