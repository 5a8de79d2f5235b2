/*
 * Checks that Log keeps entries in order, raises Changed on each append and on Clear, and trims to
 * Capacity.
 */
using System;
using System.Linq;
using BriraRa.VMScanConnect;
using Xunit;

namespace BriraRa.VMScanConnect.Tests
{
	public class LogTests
	{
		[Fact]
		public void EntriesKeepTheirOrderAndEveryChangeIsRaised()
		{
			Log log = new Log();
			int changes = 0;
			log.Changed += delegate { changes++; };
			log.Append("a.svs", "Copy", Log.Ok, "first");
			log.Append("b.svs", "Timeout", Log.Warning, "second");
			Log.Entry[] entries = log.ToArray();
			Assert.Equal(new[] { "first", "second" }, entries.Select(e => e.Message));
			Assert.Equal("b.svs", entries[1].Wsi);
			Assert.Equal("Timeout", entries[1].Source);
			Assert.Equal("Warning", entries[1].Status);
			Assert.True(entries[0].Timestamp <= entries[1].Timestamp);
			log.Clear();
			Assert.Empty(log.ToArray());
			// Two appends and one Clear give three Changed events.
			Assert.Equal(3, changes);
		}

		[Fact]
		public void CapacityTrimsTheOldestEntries()
		{
			Log log = new Log();
			for (int i = 0; i < 5; i++)
				log.Append("", "", "", "m" + i);
			// The handler is attached only after the five appends, so it counts only capacity
			// changes and the later append.
			int changes = 0;
			log.Changed += delegate { changes++; };
			// Trace: shrinking from five entries to 3 drops m0 and m1, raising Changed once;
			// appending m5 then drops m2; raising the capacity to 10 drops nothing and raises no
			// event, giving 2 in total; 0 is out of range.
			log.Capacity = 3;
			Assert.Equal(new[] { "m2", "m3", "m4" }, log.ToArray().Select(e => e.Message));
			log.Append("", "", "", "m5");
			Assert.Equal(new[] { "m3", "m4", "m5" }, log.ToArray().Select(e => e.Message));
			log.Capacity = 10;
			Assert.Equal(2, changes);
			Assert.Throws<ArgumentOutOfRangeException>(() => log.Capacity = 0);
		}
	}
}
