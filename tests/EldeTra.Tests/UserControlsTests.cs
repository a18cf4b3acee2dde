/*
 * Checks the report view model: each Add stores the typed remark in order with a timestamp, the
 * typed field ends up empty, Commit passes the same report to its callback, and a view model
 * without a report cannot Add.
 */
using System;
using UserControls.Report;
using Xunit;

namespace EldeTra.Tests
{
	public class UserControlsTests
	{
		[Fact]
		public void VMReport_Add_KeepsTheTypedRemarkWithItsTime_AndCommitHandsOverTheReport()
		{
			MReport report = new MReport();
			MReport committed = null;
			VMReport vm = new VMReport(report, r => committed = r);

			// Taken a second early so the timestamp range check below does not fail on clock
			// granularity.
			DateTime before = DateTime.Now.AddSeconds(-1);
			report.Comment = "Probe changed";
			vm.RelayCommandAdd.Execute(null);
			report.Comment = "Door open";
			vm.RelayCommandAdd.Execute(null);
			vm.RelayCommandCommit.Execute(null);

			Assert.Same(report, committed);
			Assert.Equal(string.Empty, report.Comment);
			Assert.Equal(new[] { "Probe changed", "Door open" }, new[] { report.Comments[0].Text, report.Comments[1].Text });
			MReport.CommentData first = report.Comments[0];
			Assert.InRange(first.Timestamp, before, DateTime.Now);
			// A remark prints as its timestamp in yyyy-MM-dd HH:mm:ss form, then a colon, a space
			// and the text.
			Assert.Equal(first.Timestamp.ToString("yyyy-MM-dd HH:mm:ss") + ": Probe changed", first.ToString());

			// The report panel's own view model has no commit action; committing there does nothing.
			new VMReport().RelayCommandCommit.Execute(null);
		}

		[Fact]
		public void VMReport_WithoutAReport_AddIsDisabled()
		{
			Assert.False(new VMReport().RelayCommandAdd.CanExecute(null));
		}
	}
}
