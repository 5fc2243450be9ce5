/*
 * Builds the MDI main window: the constructor adds one Project menu item per project element of
 * the settings singleton, tagging each item with its element, and restores the saved window
 * bounds. Opening a project creates a FormSyncProject child, prepares it from the tagged element,
 * shows it and rescans it. The Synchronize items and the days box forward to the active child only
 * when it is a FormSyncProject. Activating a child loads its days into the box under
 * m_bShowingDays, and closing writes the window state back and saves the settings.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace SyncLastFiles
{

	/// <summary>
	/// The MDI main window. The Project menu lists the Project elements of SyncLastFiles.xml and
	/// opens each as a FormSyncProject child; the Synchronize menu and the days box act on the
	/// active child.
	/// </summary>
	public class FormMain : System.Windows.Forms.Form
	{
		private MainMenu mainMenu;
		private MenuItem menuItemProject;
		private MenuItem menuItemExit;
		private MenuItem menuItemSynchronize;
		private MenuItem menuItemRefresh;
		private MenuItem menuItemCopyLeftToRight;
		private MenuItem menuItemCopyRightToLeft;
		private MenuItem menuItemMerge;
		private Panel panelDays;
		private Label labelDays;
		private NumericUpDown numericUpDownDays;
		private StatusBar statusBar;
		/// <summary>
		/// True only while FormMain_MdiChildActivate sets the days box, so that
		/// numericUpDownDays_ValueChanged ignores that change.
		/// </summary>
		private bool m_bShowingDays;

		public FormMain()
		{
			InitializeComponent();

			//one menu item per project, above Exit
			int index=0;
			// Each item goes in at the running index, ahead of Exit, which the designer put at 0;
			// with two projects they take 0 and 1, the separator 2 and Exit ends at 3.
			foreach (XmlElement project in CSLFSettings.getSettingsSingleton().Settings.DocumentElement.SelectNodes(CSLFSettings.strProject))
			{
				MenuItem item=new MenuItem(CSLFSettings.getAttribute(project, CSLFSettings.strCaption, ""), new System.EventHandler(this.menuItemOpenProject_Click));
				item.Tag=project;
				this.menuItemProject.MenuItems.Add(index++, item);
			}
			// The separator is added only when at least one project exists, so an empty list
			// leaves Exit alone.
			if (index>0)
				this.menuItemProject.MenuItems.Add(index, new MenuItem("-"));

			//restore window bounds and state
			XmlElement element=CSLFSettings.getSettingsSingleton().MainFormElement;
			// The current designer value is passed as the default, so a missing attribute keeps
			// it; StartPosition is Manual, so Left and Top are honoured.
			this.Left=CSLFSettings.getAttribute(element, CSLFSettings.strLeft, this.Left);
			this.Top=CSLFSettings.getAttribute(element, CSLFSettings.strTop, this.Top);
			this.Width=CSLFSettings.getAttribute(element, CSLFSettings.strWidth, this.Width);
			this.Height=CSLFSettings.getAttribute(element, CSLFSettings.strHeight, this.Height);
			// Bounds are set before maximizing, so restoring the window returns it to the saved
			// normal bounds.
			if (CSLFSettings.getAttribute(element, CSLFSettings.strMaximized, this.WindowState==FormWindowState.Maximized))
				this.WindowState=FormWindowState.Maximized;
		}

		//###############
		#region Windows Forms Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemProject = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItemSynchronize = new System.Windows.Forms.MenuItem();
			this.menuItemRefresh = new System.Windows.Forms.MenuItem();
			this.menuItemCopyLeftToRight = new System.Windows.Forms.MenuItem();
			this.menuItemCopyRightToLeft = new System.Windows.Forms.MenuItem();
			this.menuItemMerge = new System.Windows.Forms.MenuItem();
			this.panelDays = new System.Windows.Forms.Panel();
			this.labelDays = new System.Windows.Forms.Label();
			this.numericUpDownDays = new System.Windows.Forms.NumericUpDown();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.panelDays.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDays)).BeginInit();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.menuItemProject,
			this.menuItemSynchronize});
			// 
			// menuItemProject
			// 
			this.menuItemProject.Index = 0;
			this.menuItemProject.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.menuItemExit});
			this.menuItemProject.Text = "&Project";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 0;
			this.menuItemExit.Text = "E&xit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// menuItemSynchronize
			// 
			this.menuItemSynchronize.Index = 1;
			this.menuItemSynchronize.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.menuItemRefresh,
			this.menuItemCopyLeftToRight,
			this.menuItemCopyRightToLeft,
			this.menuItemMerge});
			this.menuItemSynchronize.Text = "&Synchronize";
			// 
			// menuItemRefresh
			// 
			this.menuItemRefresh.Index = 0;
			this.menuItemRefresh.Text = "&Refresh";
			this.menuItemRefresh.Click += new System.EventHandler(this.menuItemRefresh_Click);
			// 
			// menuItemCopyLeftToRight
			// 
			this.menuItemCopyLeftToRight.Index = 1;
			this.menuItemCopyLeftToRight.Text = "Copy &left to right";
			this.menuItemCopyLeftToRight.Click += new System.EventHandler(this.menuItemCopyLeftToRight_Click);
			// 
			// menuItemCopyRightToLeft
			// 
			this.menuItemCopyRightToLeft.Index = 2;
			this.menuItemCopyRightToLeft.Text = "Copy &right to left";
			this.menuItemCopyRightToLeft.Click += new System.EventHandler(this.menuItemCopyRightToLeft_Click);
			// 
			// menuItemMerge
			// 
			this.menuItemMerge.Index = 3;
			this.menuItemMerge.Text = "&Merge";
			this.menuItemMerge.Click += new System.EventHandler(this.menuItemMerge_Click);
			// 
			// panelDays
			// 
			this.panelDays.Controls.Add(this.numericUpDownDays);
			this.panelDays.Controls.Add(this.labelDays);
			this.panelDays.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelDays.Location = new System.Drawing.Point(0, 0);
			this.panelDays.Name = "panelDays";
			this.panelDays.Size = new System.Drawing.Size(792, 28);
			this.panelDays.TabIndex = 0;
			// 
			// labelDays
			// 
			this.labelDays.Location = new System.Drawing.Point(8, 6);
			this.labelDays.Name = "labelDays";
			this.labelDays.Size = new System.Drawing.Size(40, 16);
			this.labelDays.TabIndex = 0;
			this.labelDays.Text = "Days:";
			// 
			// numericUpDownDays
			// 
			this.numericUpDownDays.Location = new System.Drawing.Point(48, 4);
			this.numericUpDownDays.Maximum = new decimal(new int[] {
			3650,
			0,
			0,
			0});
			this.numericUpDownDays.Name = "numericUpDownDays";
			this.numericUpDownDays.Size = new System.Drawing.Size(56, 20);
			this.numericUpDownDays.TabIndex = 1;
			this.numericUpDownDays.ValueChanged += new System.EventHandler(this.numericUpDownDays_ValueChanged);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 551);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(792, 22);
			this.statusBar.TabIndex = 2;
			// 
			// FormMain
			// 
			this.ClientSize = new System.Drawing.Size(792, 573);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.panelDays);
			this.IsMdiContainer = true;
			this.Menu = this.mainMenu;
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "SyncLastFiles";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
			this.MdiChildActivate += new System.EventHandler(this.FormMain_MdiChildActivate);
			this.panelDays.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownDays)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		//=========================================================

		private FormSyncProject ActiveSyncForm
		{
			get
			{
				// Null when no child is open or the active child is another form type, which every
				// handler below checks for.
				return this.ActiveMdiChild as FormSyncProject;
			}
		}

		private void UpdateStatusBar()
		{
			FormSyncProject form=ActiveSyncForm;
			// With no sync child the old text is left in place.
			if (form!=null)
				this.statusBar.Text="Left: "+Convert.ToString(form.LeftPaneFilesCount)+" files, Right: "+Convert.ToString(form.RightPaneFilesCount)+" files";
		}

		private void menuItemOpenProject_Click(object sender, System.EventArgs e)
		{
			FormSyncProject form=new FormSyncProject();
			form.MdiParent=this;
			// The Tag is the project XmlElement stored by the constructor; Prepare receives it
			// before Show, and the scan and the counts come after.
			form.Prepare((XmlElement)((MenuItem)sender).Tag);
			form.Show();
			form.ResyncFiles();
			UpdateStatusBar();
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuItemRefresh_Click(object sender, System.EventArgs e)
		{
			FormSyncProject form=ActiveSyncForm;
			if (form!=null)
			{
				form.ResyncFiles();
				UpdateStatusBar();
			}
		}

		private void menuItemCopyLeftToRight_Click(object sender, System.EventArgs e)
		{
			FormSyncProject form=ActiveSyncForm;
			if (form!=null)
				form.CopyLeftToRight();
		}

		private void menuItemCopyRightToLeft_Click(object sender, System.EventArgs e)
		{
			FormSyncProject form=ActiveSyncForm;
			if (form!=null)
				form.CopyRightToLeft();
		}

		private void menuItemMerge_Click(object sender, System.EventArgs e)
		{
			FormSyncProject form=ActiveSyncForm;
			if (form!=null)
				form.MergeFiles();
		}

		private void FormMain_MdiChildActivate(object sender, System.EventArgs e)
		{
			FormSyncProject form=ActiveSyncForm;
			if (form==null)
				return;
			//showing the project's days must not resync by itself
			m_bShowingDays=true;
			// Setting Value raises ValueChanged at once, which the flag turns into a no-op; a
			// stored value outside the box's range of 0 to 3650 makes this assignment throw.
			this.numericUpDownDays.Value=CSLFSettings.getSelectDaysAttribute(form.ProjectSettings);
			m_bShowingDays=false;
			UpdateStatusBar();
		}

		private void numericUpDownDays_ValueChanged(object sender, System.EventArgs e)
		{
			FormSyncProject form=ActiveSyncForm;
			if (m_bShowingDays || form==null)
				return;
			// The new days are written into the project element first, so the caption and the
			// rescan both see them, as FormMainTests checks with "(6 day(s))".
			CSLFSettings.setSelectDaysAttribute(form.ProjectSettings, (int)this.numericUpDownDays.Value);
			form.UpdateCaption();
			form.ResyncFiles();
			UpdateStatusBar();
		}

		private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//save all settings
			CSLFSettings settings = CSLFSettings.getSettingsSingleton();
			XmlElement element=settings.MainFormElement;
			CSLFSettings.setAttribute(element, CSLFSettings.strMaximized, this.WindowState == FormWindowState.Maximized);
			// The maximized flag is always saved, but bounds only in the Normal state, so a
			// maximized or minimized close keeps the last normal bounds.
			if (this.WindowState == FormWindowState.Normal)
			{
				CSLFSettings.setAttribute(element, CSLFSettings.strLeft, this.Left);
				CSLFSettings.setAttribute(element, CSLFSettings.strTop, this.Top);
				CSLFSettings.setAttribute(element, CSLFSettings.strWidth, this.Width);
				CSLFSettings.setAttribute(element, CSLFSettings.strHeight, this.Height);
			}
			settings.saveSettings();
		}
	}
}
