using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

// The tests share the working directory and the settings singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyncLastFiles.Tests
{
	/// <summary>
	/// Each test runs in a new temporary folder that is also the working directory, so
	/// SyncLastFiles.xml is written and read there.
	/// </summary>
	public class SyncTestBase : IDisposable
	{
		protected readonly string m_root;
		private readonly string m_oldDirectory;

		public SyncTestBase()
		{
			m_root = Path.Combine(Path.GetTempPath(), "slf" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_root);
			m_oldDirectory = Environment.CurrentDirectory;
			Environment.CurrentDirectory = m_root;
		}

		public void Dispose()
		{
			foreach (Form form in new ArrayList(Application.OpenForms))
				form.Dispose();
			Environment.CurrentDirectory = m_oldDirectory;
			Directory.Delete(m_root, true);
		}

		protected string PathOf(string relative)
		{
			return Path.Combine(m_root, relative);
		}

		protected void WriteFile(string relative, string text, DateTime written)
		{
			string path = PathOf(relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			File.SetLastWriteTime(path, written);
		}

		/// <summary>Writes SyncLastFiles.xml, loads it and returns its first Project element.</summary>
		protected XmlElement LoadProject(string projectAttributes)
		{
			File.WriteAllText(CSLFSettings.strSettingsFileName, "<Settings><Project " + projectAttributes + " /></Settings>");
			CSLFSettings.getSettingsSingleton().loadSettings();
			return (XmlElement)CSLFSettings.getSettingsSingleton().Settings.DocumentElement.FirstChild;
		}

		protected XmlElement LoadProject()
		{
			return LoadProject("LeftPaneFolder='" + PathOf("L") + "' RightPaneFolder='" + PathOf("R") +
				"' LeftPaneBackupFolder='" + PathOf("Lbak") + "' RightPaneBackupFolder='" + PathOf("Rbak") + "' SelectDays='2'");
		}

		protected FormSyncProject OpenProject(XmlElement project)
		{
			FormSyncProject form = new FormSyncProject();
			form.Prepare(project);
			form.Show();
			form.ResyncFiles();
			return form;
		}

		/// <summary>
		/// Runs the action and closes each message box it shows. Returns "caption: text" of each.
		/// </summary>
		protected static ArrayList CloseMessageBoxes(Action action)
		{
			ArrayList shown = new ArrayList();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in new ArrayList(Application.OpenForms))
					if (form.GetType().Name == "MessageBoxForm")
					{
						// Mono's message box keeps its text in this field.
						object text = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
						shown.Add(form.Text + ": " + text);
						form.Close();
					}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Dispose();
			}
			return shown;
		}
	}
}
