/*
 * Checks FormSyncProject against real L and R folders: scan filtering by age, one-way copy with
 * backups, merge, saved layout, and error reports; CloseMessageBoxes dismisses message boxes
 * raised by an action and returns their texts.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace SyncLastFiles.Tests
{
	public class FormSyncProjectTests : SyncTestBase
	{
		[Fact]
		public void ResyncListsFilesWrittenWithinSelectDays()
		{
			WriteFile("L/a.txt", "a", DateTime.Now);
			WriteFile("L/sub/b.txt", "b", DateTime.Now.AddDays(-1));
			// The default project from LoadProject uses 2 days, per the caption below, so old.txt,
			// three days back, is left out while sub/b.txt and the deep c.txt are counted.
			WriteFile("L/old.txt", "old", DateTime.Today.AddDays(-3));
			WriteFile("R/deep/er/c.txt", "c", DateTime.Now);

			FormSyncProject form = OpenProject(LoadProject());

			Assert.Equal(2, form.LeftPaneFilesCount);
			Assert.Equal(1, form.RightPaneFilesCount);
			Assert.Equal(PathOf("L") + " <- (2 day(s)) -> " + PathOf("R"), form.Text);
		}

		[Theory]
		[InlineData("L", "R")]
		[InlineData("R", "L")]
		public void CopyCopiesTickedRowsAndBacksUpWhatItOverwrites(string from, string to)
		{
			// s.txt is newer on the source, only.txt exists only there in a subfolder, and
			// other.txt only on the target, which a one-way copy must not bring back.
			WriteFile(from + "/s.txt", "new", DateTime.Now);
			WriteFile(to + "/s.txt", "old", DateTime.Now.AddHours(-1));
			WriteFile(from + "/sub/only.txt", "only", DateTime.Now);
			WriteFile(to + "/other.txt", "other", DateTime.Now);
			FormSyncProject form = OpenProject(LoadProject());
			Action copy = from == "L" ? new Action(form.CopyLeftToRight) : new Action(form.CopyRightToLeft);

			Assert.Equal(new object[] { "Copying complete: Files copied successfully" }, CloseMessageBoxes(copy).ToArray());

			Assert.Equal("new", File.ReadAllText(PathOf(to + "/s.txt")));
			Assert.Equal("only", File.ReadAllText(PathOf(to + "/sub/only.txt")));
			Assert.False(File.Exists(PathOf(from + "/other.txt")));
			// The overwritten target file is kept in a sibling folder named after the target plus
			// "bak", inside one subfolder of 14 digits.
			string backup = Assert.Single(Directory.GetDirectories(PathOf(to + "bak")));
			Assert.Matches("^[0-9]{14}$", Path.GetFileName(backup));
			Assert.Equal("old", File.ReadAllText(Path.Combine(backup, "s.txt")));

			// copied rows are unticked: a second copy copies nothing
			File.Delete(PathOf(to + "/sub/only.txt"));
			CloseMessageBoxes(copy);
			Assert.False(File.Exists(PathOf(to + "/sub/only.txt")));
		}

		[Fact]
		public void MergeLeavesTheNewerCopyOfEveryNameInBothFolders()
		{
			WriteFile("L/l.txt", "left new", DateTime.Now);
			WriteFile("R/l.txt", "right old", DateTime.Now.AddHours(-1));
			WriteFile("R/r.txt", "right new", DateTime.Now);
			WriteFile("L/r.txt", "left old", DateTime.Now.AddHours(-1));
			WriteFile("L/lonly.txt", "lonly", DateTime.Now);
			WriteFile("R/ronly.txt", "ronly", DateTime.Now);
			FormSyncProject form = OpenProject(LoadProject());

			// Merge raises two message boxes, and afterwards both sides hold the newer copy of
			// each shared name plus each side's unique file.
			Assert.Equal(2, CloseMessageBoxes(form.MergeFiles).Count);

			foreach (string side in new string[] { "L", "R" })
			{
				Assert.Equal("left new", File.ReadAllText(PathOf(side + "/l.txt")));
				Assert.Equal("right new", File.ReadAllText(PathOf(side + "/r.txt")));
				// Each side has 4 files: l.txt, r.txt, lonly.txt and ronly.txt.
				Assert.Equal(4, Directory.GetFiles(PathOf(side)).Length);
			}
			// Each side backs up its own older copy before it is overwritten.
			Assert.Equal("right old", File.ReadAllText(Path.Combine(Directory.GetDirectories(PathOf("Rbak"))[0], "l.txt")));
			Assert.Equal("left old", File.ReadAllText(Path.Combine(Directory.GetDirectories(PathOf("Lbak"))[0], "r.txt")));
		}

		[Fact]
		public void ClosingSavesWindowSettingsThatANewWindowReadsBack()
		{
			// maximizing needs the MDI parent that the program gives the window
			XmlElement project = LoadProject();
			FormMain main = new FormMain();
			main.Show();
			FormSyncProject form = new FormSyncProject();
			form.MdiParent = main;
			form.Prepare(project);
			form.Show();
			ListView right = (ListView)form.Controls.Find("listViewFilesRight", true)[0];
			// Odd widths are used so that a match after reopening cannot come from the defaults.
			right.Columns[0].Width = 51;
			right.Columns[3].Width = 54;
			form.Controls.Find("panelLeft", true)[0].Width = 201;
			form.WindowState = FormWindowState.Maximized;
			form.Close();

			// Reloading the singleton makes the second window read the values that closing the
			// first one stored.
			CSLFSettings.getSettingsSingleton().loadSettings();
			form = new FormSyncProject();
			form.MdiParent = main;
			form.Prepare(project);
			form.Show();
			right = (ListView)form.Controls.Find("listViewFilesRight", true)[0];
			Assert.Equal(51, right.Columns[0].Width);
			Assert.Equal(54, right.Columns[3].Width);
			Assert.Equal(201, form.Controls.Find("panelLeft", true)[0].Width);
			Assert.Equal(FormWindowState.Maximized, form.WindowState);
		}

		[Fact]
		public void ErrorPaths()
		{
			// a missing folder is reported and leaves its pane empty
			WriteFile("R/r.txt", "r", DateTime.Now);
			WriteFile("R/q.txt", "q", DateTime.Now);
			FormSyncProject form = null;
			// L was never created, so the left scan reports a missing path and its pane stays
			// empty while R lists both files.
			ArrayList shown = CloseMessageBoxes(delegate { form = OpenProject(LoadProject()); });
			Assert.StartsWith("Failed to find path: ", (string)Assert.Single(shown));
			Assert.Equal(0, form.LeftPaneFilesCount);
			Assert.Equal(2, form.RightPaneFilesCount);

			// a file that cannot be copied is named, and the others are copied
			File.Delete(PathOf("R/q.txt"));
			shown = CloseMessageBoxes(form.CopyRightToLeft);
			Assert.StartsWith("Copying complete: Files copied but some errors occured:", (string)Assert.Single(shown));
			Assert.Contains("q.txt", (string)shown[0]);
			Assert.True(File.Exists(PathOf("L/r.txt")));

			// so is a file whose target subfolder cannot be created
			WriteFile("L/sub", "a file where the subfolder goes", DateTime.Now);
			WriteFile("R/sub/s.txt", "s", DateTime.Now);
			WriteFile("R/t.txt", "t", DateTime.Now);
			form.ResyncFiles();
			shown = CloseMessageBoxes(form.CopyRightToLeft);
			Assert.StartsWith("Copying complete: Files copied but some errors occured:", (string)Assert.Single(shown));
			Assert.Contains("s.txt", (string)shown[0]);
			Assert.True(File.Exists(PathOf("L/t.txt")));

			// an empty target folder
			form.Prepare(LoadProject("LeftPaneFolder='" + PathOf("L") + "' RightPaneFolder=''"));
			Assert.Equal("target path is empty", Assert.Throws<Exception>(new Action(form.CopyLeftToRight)).Message);

			// a settings file with another root element
			File.WriteAllText(CSLFSettings.strSettingsFileName, "<Other />");
			CSLFSettings.getSettingsSingleton().loadSettings();
			Assert.StartsWith("Wrong document element", Assert.Throws<Exception>(() => new FormMain()).Message);
		}
	}
}
