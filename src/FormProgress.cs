/*
 * A fixed progress dialog for a scan or copy: callers set the maximum, call Increment per item,
 * and poll Canceled, which only the Cancel button sets and nothing resets.
 */
using System;
using System.Windows.Forms;

namespace SyncLastFiles
{

	/// <summary>
	/// Progress of a scan or a copy. The callers pump events every tenth item and stop once
	/// Canceled is set by the Cancel button.
	/// </summary>
	public class FormProgress : System.Windows.Forms.Form
	{
		private ProgressBar progressBar;
		private Button buttonCancel;
		private bool m_canceled;

		public FormProgress()
		{
			InitializeComponent();
		}

		public bool Canceled
		{
			get
			{
				return m_canceled;
			}
		}
		public int Current
		{
			get
			{
				return progressBar.Value;
			}
		}

		public void SetMaxSize(int MaxSize)
		{
			progressBar.Maximum=MaxSize;
		}

		public void Increment()
		{
			// ProgressBar.Increment stops at Maximum, so extra calls leave the bar full.
			progressBar.Increment(1);
		}

		//###############
		#region Windows Forms Designer generated code
		private void InitializeComponent()
		{
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 8);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(280, 23);
			this.progressBar.TabIndex = 0;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(110, 36);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// FormProgress
			// 
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(296, 80);
			this.ControlBox = false;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.progressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FormProgress";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please wait...";
			this.ResumeLayout(false);

		}
		#endregion
		//=========================================================

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			m_canceled=true;
		}
	}
}
