/*
 * Drives FormMain through its menu and days box against real folders written by the SyncTestBase
 * helpers, checking the status bar and the stored days.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace SyncLastFiles.Tests
{
	public class FormMainTests : SyncTestBase
	{
		[Fact]
		public void OpensAProjectFromItsMenuAndResyncsWhenTheDaysChange()
		{
			WriteFile("L/new.txt", "new", DateTime.Now);
			WriteFile("L/old.txt", "old", DateTime.Today.AddDays(-5));
			WriteFile("R/r.txt", "r", DateTime.Now);
			// With SelectDays 1, old.txt, five days back, is outside the window, so the left pane
			// starts with 1 file.
			LoadProject("Caption='Mine' LeftPaneFolder='" + PathOf("L") + "' RightPaneFolder='" + PathOf("R") + "' SelectDays='1'");
			FormMain main = new FormMain();
			main.Show();

			MenuItem open = main.Menu.MenuItems[0].MenuItems[0];
			Assert.Equal("Mine", open.Text);
			open.PerformClick();
			FormSyncProject form = (FormSyncProject)Assert.Single(main.MdiChildren);
			NumericUpDown days = (NumericUpDown)main.Controls.Find("numericUpDownDays", true)[0];
			StatusBar status = (StatusBar)main.Controls.Find("statusBar", true)[0];
			Assert.Equal(1, days.Value);
			Assert.Equal("Left: 1 files, Right: 1 files", status.Text);

			// Six days now reaches old.txt, so the left count becomes 2 and the value is written
			// back to the project element.
			days.Value = 6;
			Assert.Contains("(6 day(s))", form.Text);
			Assert.Equal("Left: 2 files, Right: 1 files", status.Text);
			Assert.Equal(6, CSLFSettings.getSelectDaysAttribute(form.ProjectSettings));
		}
	}
}
