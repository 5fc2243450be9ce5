/*
 * Shows recently changed files from a project's two folders side by side, decides which copy of
 * each same-named file is newer, and copies the checked files from one side to the other. Before
 * overwriting a file it can back that file up into a time-stamped folder. Prepare must be called
 * with a project element before UpdateCaption, ResyncFiles or any copy method, because they all
 * read the folders and the day count from that element. ResyncFiles fills both lists and then
 * calls DropChecks to set the checkboxes, and the copy methods act only on what is still checked.
 * The window state, pane width and column widths are read from the shared settings in the
 * constructor and written back, then saved to disk, when the form closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace SyncLastFiles
{

	public class FormSyncProject : System.Windows.Forms.Form
    {
		private System.ComponentModel.Container components;
		private TabControl tabControl;
		private TabPage tabPageSyncFilesList;
		private Panel panelLeft;
		private Splitter splitter;
		private Panel panelRight;
		private ListView listViewFilesLeft;
		private ListView listViewFilesRight;
		private ColumnHeader columnHeaderFileName;
		private ColumnHeader columnHeaderFilePath;
		private ColumnHeader columnHeaderDT;
		private ColumnHeader columnHeaderFileSize;
		/// <summary>
		/// The project element given to Prepare; it is null until then.
		/// </summary>
		private XmlElement m_projectSettings;
		
		public FormSyncProject()
        {
            //
            // Required for Windows Form Designer support
            //
			InitializeComponent();

			//duplicate columns to target listview
			foreach(ColumnHeader col in this.listViewFilesLeft.Columns)
				this.listViewFilesRight.Columns.Add((ColumnHeader)(col.Clone()));

			//restore window state, column widths and left pane width
			CSLFSettings settings = CSLFSettings.getSettingsSingleton();
			// The window's current state serves as the default, so a missing Maximized attribute
			// leaves the state unchanged.
			if (CSLFSettings.getAttribute(settings.SyncFormElement, CSLFSettings.strMaximized, this.WindowState==FormWindowState.Maximized))
				this.WindowState=FormWindowState.Maximized;
			else
				this.WindowState=FormWindowState.Normal;
			// LoadListViewColumns sets Columns[0] through Columns[3], so the right list must
			// already hold its cloned columns at this point.
			LoadListViewColumns(this.listViewFilesLeft, settings.SyncLeftPaneElement);
			LoadListViewColumns(this.listViewFilesRight, settings.SyncRightPaneElement);
			this.panelLeft.Width=CSLFSettings.getAttribute(settings.SyncFormElement, CSLFSettings.strLeftPaneWidth, this.panelLeft.Width);
		}



		public XmlElement ProjectSettings
		{
			get
			{
				return m_projectSettings;
			}
		}
		public int LeftPaneFilesCount
		{
			get
			{
				return listViewFilesLeft.Items.Count;
			}
		}
		public int RightPaneFilesCount
		{
			get
			{
				return listViewFilesRight.Items.Count;
			}
		}

		//###############
		#region Windows Forms Designer generated code
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		//-------------------------
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPageSyncFilesList = new System.Windows.Forms.TabPage();
			this.panelRight = new System.Windows.Forms.Panel();
			this.listViewFilesRight = new System.Windows.Forms.ListView();
			this.splitter = new System.Windows.Forms.Splitter();
			this.panelLeft = new System.Windows.Forms.Panel();
			this.listViewFilesLeft = new System.Windows.Forms.ListView();
			this.columnHeaderFileName = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderFilePath = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderDT = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderFileSize = new System.Windows.Forms.ColumnHeader();
			this.tabControl.SuspendLayout();
			this.tabPageSyncFilesList.SuspendLayout();
			this.panelRight.SuspendLayout();
			this.panelLeft.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPageSyncFilesList);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(696, 438);
			this.tabControl.TabIndex = 0;
			// 
			// tabPageSyncFilesList
			// 
			this.tabPageSyncFilesList.Controls.Add(this.panelRight);
			this.tabPageSyncFilesList.Controls.Add(this.splitter);
			this.tabPageSyncFilesList.Controls.Add(this.panelLeft);
			this.tabPageSyncFilesList.Location = new System.Drawing.Point(4, 22);
			this.tabPageSyncFilesList.Name = "tabPageSyncFilesList";
			this.tabPageSyncFilesList.Size = new System.Drawing.Size(688, 412);
			this.tabPageSyncFilesList.TabIndex = 0;
			this.tabPageSyncFilesList.Text = "Files to synchronize";
			this.tabPageSyncFilesList.UseVisualStyleBackColor = true;
			// 
			// panelRight
			// 
			this.panelRight.Controls.Add(this.listViewFilesRight);
			this.panelRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelRight.Location = new System.Drawing.Point(336, 0);
			this.panelRight.Name = "panelRight";
			this.panelRight.Size = new System.Drawing.Size(352, 412);
			this.panelRight.TabIndex = 3;
			// 
			// listViewFilesRight
			// 
			this.listViewFilesRight.CheckBoxes = true;
			this.listViewFilesRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewFilesRight.FullRowSelect = true;
			this.listViewFilesRight.GridLines = true;
			this.listViewFilesRight.HideSelection = false;
			this.listViewFilesRight.Location = new System.Drawing.Point(0, 0);
			this.listViewFilesRight.MultiSelect = false;
			this.listViewFilesRight.Name = "listViewFilesRight";
			this.listViewFilesRight.Size = new System.Drawing.Size(352, 412);
			this.listViewFilesRight.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewFilesRight.TabIndex = 0;
			this.listViewFilesRight.UseCompatibleStateImageBehavior = false;
			this.listViewFilesRight.View = System.Windows.Forms.View.Details;
			// 
			// splitter
			// 
			this.splitter.Location = new System.Drawing.Point(328, 0);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(8, 412);
			this.splitter.TabIndex = 2;
			this.splitter.TabStop = false;
			// 
			// panelLeft
			// 
			this.panelLeft.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelLeft.Controls.Add(this.listViewFilesLeft);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(328, 412);
			this.panelLeft.TabIndex = 1;
			// 
			// listViewFilesLeft
			// 
			this.listViewFilesLeft.CheckBoxes = true;
			this.listViewFilesLeft.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderFileName,
            this.columnHeaderFilePath,
            this.columnHeaderDT,
            this.columnHeaderFileSize});
			this.listViewFilesLeft.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewFilesLeft.FullRowSelect = true;
			this.listViewFilesLeft.GridLines = true;
			this.listViewFilesLeft.HideSelection = false;
			this.listViewFilesLeft.Location = new System.Drawing.Point(0, 0);
			this.listViewFilesLeft.MultiSelect = false;
			this.listViewFilesLeft.Name = "listViewFilesLeft";
			this.listViewFilesLeft.Size = new System.Drawing.Size(324, 408);
			this.listViewFilesLeft.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewFilesLeft.TabIndex = 0;
			this.listViewFilesLeft.UseCompatibleStateImageBehavior = false;
			this.listViewFilesLeft.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderFileName
			// 
			this.columnHeaderFileName.Text = "File Name";
			// 
			// columnHeaderFilePath
			// 
			this.columnHeaderFilePath.Text = "File path";
			this.columnHeaderFilePath.Width = 80;
			// 
			// columnHeaderDT
			// 
			this.columnHeaderDT.Text = "Date & time";
			this.columnHeaderDT.Width = 90;
			// 
			// columnHeaderFileSize
			// 
			this.columnHeaderFileSize.Text = "File size";
			this.columnHeaderFileSize.Width = 71;
			// 
			// FormSyncProject
			// 
			this.ClientSize = new System.Drawing.Size(696, 438);
			this.Controls.Add(this.tabControl);
			this.Name = "FormSyncProject";
			this.Text = "Synchronize folders";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormSyncProject_Closing);
			this.tabControl.ResumeLayout(false);
			this.tabPageSyncFilesList.ResumeLayout(false);
			this.panelRight.ResumeLayout(false);
			this.panelLeft.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		//=========================================================

		public void UpdateCaption()
		{
			// An absent folder attribute reads as an empty string. With the default day count the
			// middle part reads "<- (2 day(s)) ->".
			this.Text=m_projectSettings.GetAttribute(CSLFSettings.strLeftPaneFolder)+" <- ("+
					Convert.ToString(CSLFSettings.getSelectDaysAttribute(m_projectSettings))+
					" day(s)) -> "+
					m_projectSettings.GetAttribute(CSLFSettings.strRightPaneFolder);
		}

		/// <summary>
		/// Stores the element that all later project reads use, and refreshes the title from it.
		/// </summary>
		public void Prepare(XmlElement Project)
		{
			m_projectSettings=Project;
			UpdateCaption();

		}

		/// <summary>
		/// The progress maximum is the total number of paths found on both sides, because the two
		/// LoadListView calls share one progress counter. A cancel during the left list makes the
		/// right call return before clearing, so the right list keeps its previous items.
		/// </summary>
		public void ResyncFiles()
		{
			FormProgress progress = new FormProgress();
			progress.Show(this);
			try
			{
				ArrayList leftpane=FindFilesInFolder(m_projectSettings.GetAttribute(CSLFSettings.strLeftPaneFolder));
				ArrayList rightpane=FindFilesInFolder(m_projectSettings.GetAttribute(CSLFSettings.strRightPaneFolder));

				progress.SetMaxSize(leftpane.Count+rightpane.Count);
				LoadListView(leftpane, this.listViewFilesLeft, progress);
				LoadListView(rightpane, this.listViewFilesRight, progress);
				DropChecks();
			}
			finally
			{
				progress.Close();
			}
		}

		/// <summary>
		/// Walks the folder recursively and returns full file paths, listing a folder's own files
		/// before those of its subfolders. A missing folder shows a message and yields an empty
		/// list; other exceptions propagate to the caller.
		/// </summary>
		public ArrayList FindFilesInFolder(string Path)
		{
			try
			{
				ArrayList entries = new ArrayList();
				string[] directories = Directory.GetDirectories(Path, "*.*");
				string[] files = Directory.GetFiles(Path, "*.*");

				foreach(string file in files)
				{
					entries.Add(file);
				}

			
				foreach(string directory in directories)
				{
					entries.AddRange(FindFilesInFolder(directory));
				}
			
				return entries;
			}
			catch(DirectoryNotFoundException notfoundexc)
			{
				MessageBox.Show(this, notfoundexc.Message, "Failed to find path", MessageBoxButtons.OK);
				return new ArrayList();
			}
		}
        public void LoadListView(ArrayList Entries, ListView TargetListView, FormProgress progress)
		{
			if (progress.Canceled)
				return;
			// Clearing happens even when no entry passes the date filter, so the list then ends up
			// empty.
			TargetListView.Items.Clear();
			TargetListView.BeginUpdate();
			try
			{
				DateTime dToday=DateTime.Today;
				// The day count comes from the project. A file is kept when its last write time
				// plus this span is not earlier than today's midnight. With 2 days, a file written
				// two days ago at 10:00 gives today at 10:00 and is kept, while one written three
				// days ago at 23:00 gives yesterday at 23:00 and is dropped.
				System.TimeSpan dSelectTimeSpan=new TimeSpan(CSLFSettings.getSelectDaysAttribute(m_projectSettings), 0, 0, 0, 0);
				foreach (string entry in Entries)
				{
					FileInfo fileinfo = new FileInfo(entry);
					DateTime dFile=fileinfo.LastWriteTime;
					if (dFile+dSelectTimeSpan>=dToday)
					{
						ListViewItem item = new ListViewItem(fileinfo.Name);
						item.SubItems.Add(fileinfo.Directory.FullName);
						// DropChecks parses this text back with Convert.ToDateTime in the current
						// culture, so the two formats have to round-trip. Fractions of a second
						// are lost here.
						item.SubItems.Add(fileinfo.LastWriteTime.ToShortDateString()+" "+fileinfo.LastWriteTime.ToLongTimeString());
						item.SubItems.Add(fileinfo.Length.ToString());
						item.ForeColor=Color.Black;
						item.BackColor=Color.DeepSkyBlue;
						// Every listed file starts checked, and DropChecks later unchecks the
						// older copy of each matching pair.
						item.Checked=true;
						TargetListView.Items.Add(item);
					}
					progress.Increment();
					// The shared counter makes this fire at counts 1, 11, 21 and so on, counted
					// across both lists. A cancel keeps the items added so far.
					if (progress.Current%10==1)	//let windows update progress window from time to time
					{
						Application.DoEvents();
						if (progress.Canceled)
							return;
					}
				}
			}
			finally
			{
				TargetListView.EndUpdate();
			}
		}

        private void LoadListViewColumns(ListView listview, XmlElement element)
		{
			// The default width is a quarter of the list's current width, for example 81 for a
			// list 324 pixels wide. The list must have at least four columns.
			listview.Columns[0].Width=CSLFSettings.getAttribute(element, CSLFSettings.strColumnFileNameWidth, listview.Width/4);
			listview.Columns[1].Width=CSLFSettings.getAttribute(element, CSLFSettings.strColumnFilePathWidth, listview.Width/4);
			listview.Columns[2].Width=CSLFSettings.getAttribute(element, CSLFSettings.strColumnDTWidth, listview.Width/4);
			listview.Columns[3].Width=CSLFSettings.getAttribute(element, CSLFSettings.strColumnFileSizeWidth, listview.Width/4);
		}


        private void SaveListViewColumns(ListView listview, XmlElement element)
        {
            // These attribute names mirror LoadListViewColumns, so each pane restores the widths
            // it saved.
            CSLFSettings.setAttribute(element, CSLFSettings.strColumnFileNameWidth, listview.Columns[0].Width);
            CSLFSettings.setAttribute(element, CSLFSettings.strColumnFilePathWidth, listview.Columns[1].Width);
            CSLFSettings.setAttribute(element, CSLFSettings.strColumnDTWidth, listview.Columns[2].Width);
            CSLFSettings.setAttribute(element, CSLFSettings.strColumnFileSizeWidth, listview.Columns[3].Width);
        }
        private void FormSyncProject_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //save all settings
            CSLFSettings settings = CSLFSettings.getSettingsSingleton();
            CSLFSettings.setAttribute(settings.SyncFormElement, CSLFSettings.strMaximized, this.WindowState == FormWindowState.Maximized);
            SaveListViewColumns(this.listViewFilesLeft, settings.SyncLeftPaneElement);
            SaveListViewColumns(this.listViewFilesRight, settings.SyncRightPaneElement);
            CSLFSettings.setAttribute(settings.SyncFormElement, CSLFSettings.strLeftPaneWidth, this.panelLeft.Width);
            // This writes the entire shared settings document, including any unsaved changes made
            // elsewhere.
            settings.saveSettings();

        }

        private void CopyFiles(ListView listview, string sourcepath, string targetpath, string targetBackupPath)
		{
			ArrayList aerror=new ArrayList();
			// Both paths are checked before the progress window is created, so an empty path
			// throws without showing any progress.
			if (targetpath=="")
				throw new Exception("target path is empty");
			if (sourcepath=="")
				throw new Exception("source path is empty");

			// One timestamp serves the whole run, so all backups from one copy operation land in
			// the same dated folder.
			DateTime dtBackup=DateTime.Now;
			FormProgress progress = new FormProgress();
			try
			{
				progress.SetMaxSize(listview.Items.Count);
				progress.Show(this);
				listview.BeginUpdate();
				try
				{
					foreach(ListViewItem item in listview.Items)
					{
						progress.Increment();
						// Here the check keys on the item's index, not the progress counter, so
						// DoEvents and cancel checks happen at indexes 1, 11, 21 and so on. A
						// cancel records a message and stops the loop.
						if (item.Index%10==1)	//let windows update progress window from time to time
						{
							Application.DoEvents();
							if (progress.Canceled)
							{
								aerror.Add("Copying canceled, the remaining files were not copied");
								break;
							}
						}
						
						if (item.Checked)
						{
							// The source path is rebuilt from the path column and the file name.
							string sourceitem=item.SubItems[1].Text+"\\"+item.Text;
							// The target replaces the first sourcepath.Length characters with
							// targetpath, so both folder settings must end the same way with
							// respect to trailing separators. With source C:\A and target D:\B,
							// C:\A\sub\f.txt maps to D:\B\sub\f.txt.
							string targetitem=targetpath+sourceitem.Substring(sourcepath.Length, sourceitem.Length-sourcepath.Length);
						
							try
							{
								//create target directory if needed
								int lastindex = targetitem.LastIndexOf("\\");
								string dirpath=targetitem.Substring(0, lastindex);
								if (!Directory.Exists(dirpath))
									Directory.CreateDirectory(dirpath);
						
								//copy file
								// The backup runs before the overwrite. If it throws, the catch
								// below skips the copy for that file.
								BackupFile(dtBackup, targetpath, targetitem, targetBackupPath);
								// Attributes are reset to Normal so that a read-only target does
								// not make the overwriting copy fail.
								if (File.Exists(targetitem))
									File.SetAttributes(targetitem, FileAttributes.Normal);
								File.Copy(sourceitem, targetitem, true);
						    	// A successful copy is unchecked and turns green, so a second run
						    	// skips it. A failed copy stays checked and turns red.
						    	item.Checked=false;
								item.BackColor=Color.ForestGreen;
							}
							catch(Exception exc)
							{
								aerror.Add(string.Format("Error {0} occurs when trying to copy {1}", exc.Message, sourceitem));
								item.BackColor=Color.Tomato;
							}
						
						}
					}	//foreach
				}
				finally
				{
					listview.EndUpdate();
				}

				// A single summary box lists every collected error, one per line, including the
				// cancel notice.
				if (aerror.Count==0)
					MessageBox.Show(this, "Files copied successfully", "Copying complete", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				else
				{
					string errmsg="";
					foreach(string err in aerror)
						errmsg=errmsg+err+"\n";
					MessageBox.Show(this, "Files copied but some errors occured:\n"+errmsg, "Copying complete", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				}
			}
			finally
			{
				progress.Close();
			}
		}

		/// <summary>
		/// Here sourceroot is the target folder, sourcefile is the target file about to be
		/// overwritten, and targetpath is the backup folder. Nothing is done when no backup folder
		/// is configured or when the file does not exist yet.
		/// </summary>
		private void BackupFile(DateTime dtBackup, string sourceroot, string sourcefile, string targetpath)
		{
			if (targetpath=="")
				return;
			if (!File.Exists(sourcefile))
				return;
			// The folder name is the timestamp as year, month, day, hour, minute and second, each
			// zero-padded. A time of 9:05:07 becomes 090507 at the end of the name.
			string strDirName=Convert.ToString(dtBackup.Year).PadLeft(4, '0')+Convert.ToString(dtBackup.Month).PadLeft(2, '0')+Convert.ToString(dtBackup.Day).PadLeft(2, '0')+Convert.ToString(dtBackup.Hour).PadLeft(2, '0')+Convert.ToString(dtBackup.Minute).PadLeft(2, '0')+Convert.ToString(dtBackup.Second).PadLeft(2, '0');
			// The file's path relative to the target folder is kept under the timestamp folder.
			// For example, D:\B\sub\f.txt with backup folder E:\Bak becomes
			// E:\Bak\<timestamp>\sub\f.txt.
			string strBackupTargetPath=targetpath+"\\"+strDirName+sourcefile.Substring(sourceroot.Length, sourcefile.Length-sourceroot.Length);
							
			//create target directory if needed
			int lastindex = strBackupTargetPath.LastIndexOf("\\");
			string dirpath=strBackupTargetPath.Substring(0, lastindex);
			if (!Directory.Exists(dirpath))
				Directory.CreateDirectory(dirpath);
							
			//copy file
			if (File.Exists(strBackupTargetPath))
				File.SetAttributes(strBackupTargetPath, FileAttributes.Normal);
			File.Copy(sourcefile, strBackupTargetPath, true);
		}

        public void CopyLeftToRight()
        {

            // Copies from the left list to the right folder, backing up into the right backup
            // folder. A missing folder attribute becomes an empty string, which makes CopyFiles
            // throw.
            CopyFiles(this.listViewFilesLeft, CSLFSettings.getAttribute(m_projectSettings, CSLFSettings.strLeftPaneFolder, ""), CSLFSettings.getAttribute(m_projectSettings, CSLFSettings.strRightPaneFolder, ""), CSLFSettings.getAttribute(m_projectSettings, CSLFSettings.strRightPaneBackupFolder, ""));
        }

        public void CopyRightToLeft()
        {
            CopyFiles(this.listViewFilesRight, CSLFSettings.getAttribute(m_projectSettings, CSLFSettings.strRightPaneFolder, ""), CSLFSettings.getAttribute(m_projectSettings, CSLFSettings.strLeftPaneFolder, ""), CSLFSettings.getAttribute(m_projectSettings, CSLFSettings.strLeftPaneBackupFolder, ""));
        }

        public void DropChecks()
        {
            foreach (ListViewItem litem in this.listViewFilesLeft.Items)
            {
                // Files are matched by lower-cased name only, so same-named files in different
                // subfolders are compared with each other. Every left item is checked against
                // every right item.
                string strkey = litem.Text.ToLower();
                // The date text written by LoadListView is parsed back here, so matching is only
                // as fine as that text, down to the second.
                DateTime dFile = Convert.ToDateTime(litem.SubItems[2].Text);
                foreach (ListViewItem ritem in this.listViewFilesRight.Items)
                {
                    string strritemkey = ritem.Text.ToLower();
                    if (strritemkey == strkey)
                    {
                        DateTime dRightFile = Convert.ToDateTime(ritem.SubItems[2].Text);
                        if (dFile > dRightFile)
                        {
                            // The newer side stays checked and the older one is unchecked and
                            // shaded. When several right items share a name, the last one compared
                            // decides the left item's state.
                            litem.Checked = true;
                            ritem.Checked = false;
                            ritem.BackColor = Color.Snow;
                        }
                        else
                            if (dFile < dRightFile)
                            {
                                litem.Checked = false;
                                litem.BackColor = Color.Snow;
                                ritem.Checked = true;
                            }
                            else
                            {
                                // Equal times mean there is nothing to copy, so both items are
                                // unchecked.
                                litem.Checked = false;
                                litem.BackColor = Color.Snow;
                                ritem.Checked = false;
                                ritem.BackColor = Color.Snow;
                            }
                    }
                }
            }

        }

        public void MergeFiles()
        {
            // Each direction copies only its own list's checked items. After DropChecks, this
            // means the newer copy of each matched pair moves across, along with unmatched files
            // from both sides.
            CopyLeftToRight();
            CopyRightToLeft();
        }
    }
}
