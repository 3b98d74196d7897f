namespace TORLATIX.ScanExplorer.PostProcess
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using TORLATIX.Core;

	public class frmPostProcess : System.Windows.Forms.Form
	{
		/// <summary>
		/// This group sits below the visible client area (top 336, client height 217). Its labels
		/// only hold message texts, so the translator localises them together with the rest of the
		/// form.
		/// </summary>
		private System.Windows.Forms.GroupBox grpStr;
		private System.Windows.Forms.Label strNotEnough;
		private System.Windows.Forms.Label strQuality;
		private System.Windows.Forms.Label strWrongParams;
		private System.Windows.Forms.Label strQuit;
		private System.Windows.Forms.GroupBox grpStatus;
		private System.Windows.Forms.Label lblvTime;
		private System.Windows.Forms.Label lblvQuality;
		private System.Windows.Forms.Label lblvActualFile;
		private System.Windows.Forms.Label lblTime;
		private System.Windows.Forms.Label lblQuality;
		private System.Windows.Forms.Label lblActualFile;
		private System.Windows.Forms.ProgressBar progressBar1;
		internal System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox grpFeatures;
		internal System.Windows.Forms.Button btnStart;
		private System.Windows.Forms.CheckBox chkSharpen;
		private System.Windows.Forms.CheckBox chkAxialRotation;
		
		// Required designer variable.
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Translations are read from the Languages folder next to the executable.
		/// </summary>
		private TORLATIX.Core.clsTranslation m_Translator = new TORLATIX.Core.clsTranslation (Application.StartupPath + "\\Languages", "WinCan8ScanExplorer");

		// Local fields ##############################################################################################
		private clsPostProcess m_PP;
		private string m_AppTitle = "WinCan Scan Explorer Post Process";
		
		public frmPostProcess()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent ();
			
			// The form takes the executable's own icon.
			this.Icon = System.Drawing.Icon.ExtractAssociatedIcon (Application.ExecutablePath);
		}
		
		//
		// Public Functions & Subs ###################################################################################
		//
		
		/// <summary>
		/// Initializes the Form with the post process object and add event handlers
		/// </summary>
		/// <param name="PostProcess">The post process object to initialize the form with</param>
		public void Initialize(clsPostProcess PostProcess)
		{
			// Initialize must run before Application.Run, because Load and Closing use m_PP.
			this.m_PP = PostProcess;
			this.m_PP.UpdateFilename += new clsPostProcess.UpdateFilenameDelegate (this.UpdateFilename);
			this.m_PP.UpdateQuality += new clsPostProcess.UpdateQualityDelegate (this.UpdateQuality);
			this.m_PP.UpdateTime += new clsPostProcess.UpdateTimeDelegate (this.UpdateTime);
			this.m_PP.SetProgress += new clsPostProcess.SetProgressDelegate (this.SetProgress);
			this.m_PP.SetMaxProgress += new clsPostProcess.SetMaxProgressDelegate (this.SetMaxProgress);
			this.m_PP.SetFormText += new clsPostProcess.SetFormTextDelegate (this.SetFormText);
			this.m_PP.Finished += new clsPostProcess.FinishedDelegate (this.Finished);
			this.m_PP.DoEvents += new clsPostProcess.DoEventsDelegate (this.DoEvents);
			this.m_PP.NotEnoughSA += new clsPostProcess.NotEnoughSADelegate (this.NotEnoughSA);

			// The form keeps its designer texts when there is no config or no language.
			if ((this.m_PP.config != null) && (!string.IsNullOrEmpty (this.m_PP.config.language))) {
				this.m_Translator.SetCurrentLanguage (this.m_Translator.WinCanName2EnmLanguages (this.m_PP.config.language));
				this.m_Translator.Translate (this);
			}

			return;
		}
		
		private void NotEnoughSA ()
		{
			
			System.Windows.Forms.MessageBox.Show (this.strNotEnough.Text, this.m_AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			
		}
		
		/// <summary>
		/// Process messages of upper thread
		/// </summary>
		private delegate void NoParameterDelegate();

		private void DoEvents ()
		{	
			// BeginInvoke posts the call to the UI thread and returns at once, so the worker never
			// waits for the message pump.
			if (InvokeRequired)
			{
				BeginInvoke (new NoParameterDelegate (this.DoEvents));
				return;
			}
			
			Application.DoEvents ();
		}
		
		private bool Finished ()
		{
			
			// The quality shown is whatever UpdateQuality last wrote into the label. The method
			// always returns true.
			System.Windows.Forms.MessageBox.Show (this,  this.strQuality.Text + this.lblvQuality.Text, this.m_AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
			
			return true;
		}

		/// <summary>
		/// Set form text
		/// </summary>
		private delegate void StringParameterDelegate(string value);

		private void SetFormText(string text)
		{
			if (InvokeRequired)
			{
				BeginInvoke (new StringParameterDelegate (this.SetFormText), new object[] {text});
				return;
			}

			this.Text = text;
		}
		
		/// <summary>
		/// Set maximum of the progress bar
		/// </summary>
		/// <remarks>
		/// If this function is called from a different thread then where the GUI components
		/// has been created it will invoke the function with a delegate to access the function
		/// from a safe thread.
		/// If it is called from the thread which created the GUI components nothing will
		/// be done as from the upper function because the check evaluates in false
		/// </remarks>
		private delegate void IntParameterDelegate (int value);

		private void SetMaxProgress (int maximum)
		{
			if (InvokeRequired)
			{
				// The argument travels boxed in the object array and is unboxed when the call runs
				// on the UI thread.
				BeginInvoke (new IntParameterDelegate (this.SetMaxProgress), new object[] {maximum});
				return;
			}
		
			this.progressBar1.Maximum = maximum;
		}
		
		/// <summary>
		/// Processes the progress bar
		/// </summary>
		/// <remarks>
		/// This function what will be called from the new thread has to check if it is
		/// in the same thread as the gui components.
		/// If not it has to invoke a call of itself with a different delegate to access
		/// the function from the safe thread
		/// f not the function will directly performed by this thread
		/// </remarks>
		private void SetProgress (int value)
		{
			if (InvokeRequired)
			{
				BeginInvoke (new IntParameterDelegate (this.SetProgress), new object[] {value});
				return;
			}
		
			// Increment adds to the current position rather than setting it, so each value is a
			// step; for example, three calls with 1 move a bar of maximum 10 to 3.
			this.progressBar1.Increment (value);
		}
		
		/// <summary>
		/// Updates the necessary time
		/// </summary>
		/// <remarks>
		/// If this function is called from a different thread then where the GUI components
		/// has been created it will invoke the function with a delegate to access the function
		/// from a safe thread.
		/// If it is called from the thread which created the GUI components nothing will
		/// be done as from the upper function because the check evaluates in false
		/// </remarks>
		private void UpdateTime (string time)
		{
			if (InvokeRequired)
			{
				BeginInvoke (new StringParameterDelegate (this.UpdateTime), new object[] {time});
				return;
			}
			this.lblvTime.Text = time;
		}
		
		/// <summary>
		/// Updates the actual matching quality
		/// </summary>
		/// <remarks>
		/// If this function is called from a different thread then where the GUI components
		/// has been created it will invoke the function with a delegate to access the function
		/// from a safe thread.
		/// If it is called from the thread which created the GUI components nothing will
		/// be done as from the upper function because the check evaluates in false
		/// </remarks>
		private void UpdateQuality(string quality)
		{
			if (InvokeRequired)
			{
				BeginInvoke (new StringParameterDelegate (this.UpdateQuality), new object[] {quality});
				return;
			}
			this.lblvQuality.Text = quality;
		}
		
		/// <summary>
		/// Updates the actual displayed filename
		/// </summary>
		/// <remarks>
		/// If this function is called from a different thread then where the GUI components
		/// has been created it will invoke the function with a delegate to access the function
		/// from a safe thread.
		/// If it is called from the thread which created the GUI components nothing will
		/// be done as from the upper function because the check evaluates in false
		/// </remarks>
		private void UpdateFilename(string filename)
		{
			if (InvokeRequired)
			{
				BeginInvoke (new StringParameterDelegate (this.UpdateFilename), new object[] {filename});
				return;
			}
			this.lblvActualFile.Text = filename;
		}
		
		/// <summary>
		/// Checks the initialization on loading
		/// </summary>
		/// <remarks>
		/// If the post process could not be initialized with the given arguments,
		/// the start button is disabled and an error message is shown.
		/// </remarks>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// The form still opens with Start disabled, so the user can read the error and cancel.
			if (!this.m_PP.initDone) {

				this.btnStart.Enabled = false;

				// The strWrongParams text ends with an opening quote, so the appended "'" encloses
				// the arguments.
				System.Windows.Forms.MessageBox.Show (this.strWrongParams.Text + this.m_PP.arguments + "'", this.m_AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			
				return;
			}
		}
		
		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// When the post process has set exit, the form closes without asking.
			if (this.m_PP.exit) {
				// Closing
				return;
			}

			// No is the default button, so pressing Enter keeps the form open. On Yes the post
			// process is told before the form closes.
			if (System.Windows.Forms.MessageBox.Show (this, this.strQuit.Text, this.m_AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
				// Closing
				this.m_PP.FormClosedEvent ();
			}
			else {
				// Cancel
				e.Cancel = true;
			}
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPostProcess));
			this.grpStr = new System.Windows.Forms.GroupBox();
			this.strQuit = new System.Windows.Forms.Label();
			this.strWrongParams = new System.Windows.Forms.Label();
			this.strQuality = new System.Windows.Forms.Label();
			this.strNotEnough = new System.Windows.Forms.Label();
			this.grpStatus = new System.Windows.Forms.GroupBox();
			this.lblvTime = new System.Windows.Forms.Label();
			this.lblvQuality = new System.Windows.Forms.Label();
			this.lblvActualFile = new System.Windows.Forms.Label();
			this.lblTime = new System.Windows.Forms.Label();
			this.lblQuality = new System.Windows.Forms.Label();
			this.lblActualFile = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.grpFeatures = new System.Windows.Forms.GroupBox();
			this.chkSharpen = new System.Windows.Forms.CheckBox();
			this.chkAxialRotation = new System.Windows.Forms.CheckBox();
			this.btnStart = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpStr.SuspendLayout();
			this.grpStatus.SuspendLayout();
			this.grpFeatures.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpStr
			// 
			this.grpStr.Controls.Add(this.strQuit);
			this.grpStr.Controls.Add(this.strWrongParams);
			this.grpStr.Controls.Add(this.strQuality);
			this.grpStr.Controls.Add(this.strNotEnough);
			this.grpStr.Location = new System.Drawing.Point(8, 336);
			this.grpStr.Name = "grpStr";
			this.grpStr.Size = new System.Drawing.Size(488, 88);
			this.grpStr.TabIndex = 8;
			this.grpStr.TabStop = false;
			this.grpStr.Text = "Translated Strings";
			// 
			// strQuit
			// 
			this.strQuit.Location = new System.Drawing.Point(8, 64);
			this.strQuit.Name = "strQuit";
			this.strQuit.Size = new System.Drawing.Size(472, 16);
			this.strQuit.TabIndex = 3;
			this.strQuit.Text = "Do you really want to quit? The new Sidescans will be deleted!";
			// 
			// strWrongParams
			// 
			this.strWrongParams.Location = new System.Drawing.Point(8, 48);
			this.strWrongParams.Name = "strWrongParams";
			this.strWrongParams.Size = new System.Drawing.Size(472, 16);
			this.strWrongParams.TabIndex = 2;
			this.strWrongParams.Text = "Wrong Parameters: \'";
			// 
			// strQuality
			// 
			this.strQuality.Location = new System.Drawing.Point(8, 32);
			this.strQuality.Name = "strQuality";
			this.strQuality.Size = new System.Drawing.Size(472, 16);
			this.strQuality.TabIndex = 1;
			this.strQuality.Text = "Post Process Matching Quality = ";
			// 
			// strNotEnough
			// 
			this.strNotEnough.Location = new System.Drawing.Point(8, 16);
			this.strNotEnough.Name = "strNotEnough";
			this.strNotEnough.Size = new System.Drawing.Size(472, 16);
			this.strNotEnough.TabIndex = 0;
			this.strNotEnough.Text = "There are less than two SA-files. Could not do PostProcess";
			// 
			// grpStatus
			// 
			this.grpStatus.Controls.Add(this.lblvTime);
			this.grpStatus.Controls.Add(this.lblvQuality);
			this.grpStatus.Controls.Add(this.lblvActualFile);
			this.grpStatus.Controls.Add(this.lblTime);
			this.grpStatus.Controls.Add(this.lblQuality);
			this.grpStatus.Controls.Add(this.lblActualFile);
			this.grpStatus.Controls.Add(this.progressBar1);
			this.grpStatus.Location = new System.Drawing.Point(8, 88);
			this.grpStatus.Name = "grpStatus";
			this.grpStatus.Size = new System.Drawing.Size(488, 120);
			this.grpStatus.TabIndex = 9;
			this.grpStatus.TabStop = false;
			// 
			// lblvTime
			// 
			this.lblvTime.AutoSize = true;
			this.lblvTime.Location = new System.Drawing.Point(120, 64);
			this.lblvTime.Name = "lblvTime";
			this.lblvTime.Size = new System.Drawing.Size(21, 13);
			this.lblvTime.TabIndex = 14;
			this.lblvTime.Text = "0 s";
			// 
			// lblvQuality
			// 
			this.lblvQuality.AutoSize = true;
			this.lblvQuality.Location = new System.Drawing.Point(120, 40);
			this.lblvQuality.Name = "lblvQuality";
			this.lblvQuality.Size = new System.Drawing.Size(33, 13);
			this.lblvQuality.TabIndex = 13;
			this.lblvQuality.Text = "100%";
			// 
			// lblvActualFile
			// 
			this.lblvActualFile.AutoSize = true;
			this.lblvActualFile.Location = new System.Drawing.Point(120, 16);
			this.lblvActualFile.Name = "lblvActualFile";
			this.lblvActualFile.Size = new System.Drawing.Size(49, 13);
			this.lblvActualFile.TabIndex = 12;
			this.lblvActualFile.Text = "Filename";
			// 
			// lblTime
			// 
			this.lblTime.Location = new System.Drawing.Point(8, 64);
			this.lblTime.Name = "lblTime";
			this.lblTime.Size = new System.Drawing.Size(104, 16);
			this.lblTime.TabIndex = 11;
			this.lblTime.Text = "Time remaining:";
			// 
			// lblQuality
			// 
			this.lblQuality.Location = new System.Drawing.Point(8, 40);
			this.lblQuality.Name = "lblQuality";
			this.lblQuality.Size = new System.Drawing.Size(104, 16);
			this.lblQuality.TabIndex = 10;
			this.lblQuality.Text = "Quality:";
			// 
			// lblActualFile
			// 
			this.lblActualFile.Location = new System.Drawing.Point(8, 16);
			this.lblActualFile.Name = "lblActualFile";
			this.lblActualFile.Size = new System.Drawing.Size(104, 16);
			this.lblActualFile.TabIndex = 9;
			this.lblActualFile.Text = "Actual File:";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 88);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(472, 24);
			this.progressBar1.TabIndex = 8;
			// 
			// grpFeatures
			// 
			this.grpFeatures.Controls.Add(this.chkSharpen);
			this.grpFeatures.Controls.Add(this.chkAxialRotation);
			this.grpFeatures.Location = new System.Drawing.Point(8, 8);
			this.grpFeatures.Name = "grpFeatures";
			this.grpFeatures.Size = new System.Drawing.Size(424, 80);
			this.grpFeatures.TabIndex = 10;
			this.grpFeatures.TabStop = false;
			this.grpFeatures.Text = "Additional Features";
			// 
			// chkSharpen
			// 
			this.chkSharpen.Location = new System.Drawing.Point(8, 16);
			this.chkSharpen.Name = "chkSharpen";
			this.chkSharpen.Size = new System.Drawing.Size(208, 24);
			this.chkSharpen.TabIndex = 0;
			this.chkSharpen.Text = "Sharpen images";
			this.chkSharpen.CheckedChanged += new System.EventHandler(this.chkSharpen_CheckedChanged);
			// 
			// chkAxialRotation
			// 
			this.chkAxialRotation.Location = new System.Drawing.Point(8, 40);
			this.chkAxialRotation.Name = "chkAxialRotation";
			this.chkAxialRotation.Size = new System.Drawing.Size(208, 24);
			this.chkAxialRotation.TabIndex = 33;
			this.chkAxialRotation.Text = "Correct Axial Rotation";
			this.chkAxialRotation.CheckedChanged += new System.EventHandler(this.chkAxialRotation_CheckedChanged);
			// 
			// btnStart
			// 
			this.btnStart.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnStart.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnStart.Image = ((System.Drawing.Image)(resources.GetObject("btnStart.Image")));
			this.btnStart.Location = new System.Drawing.Point(439, 53);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(56, 34);
			this.btnStart.TabIndex = 32;
			this.btnStart.UseVisualStyleBackColor = false;
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Image = ((System.Drawing.Image)(resources.GetObject("btnCancel.Image")));
			this.btnCancel.Location = new System.Drawing.Point(439, 13);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(56, 34);
			this.btnCancel.TabIndex = 31;
			this.btnCancel.UseVisualStyleBackColor = false;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// frmPostProcess
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(506, 217);
			this.Controls.Add(this.btnStart);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.grpFeatures);
			this.Controls.Add(this.grpStatus);
			this.Controls.Add(this.grpStr);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(512, 136);
			this.Name = "frmPostProcess";
			this.Text = "WinCan Scan Explorer Post Process";
			this.TopMost = true;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.grpStr.ResumeLayout(false);
			this.grpStatus.ResumeLayout(false);
			this.grpStatus.PerformLayout();
			this.grpFeatures.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Windows Forms and its message boxes need a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main (string[] Args)
		{
			frmPostProcess frmPostProcessForm = new frmPostProcess();
			// The constructor receives the raw arguments. Whether they were valid shows later in
			// initDone during Load.
			clsPostProcess PostProcess = new clsPostProcess (Args);
			frmPostProcessForm.Initialize (PostProcess);
			Application.Run(frmPostProcessForm);
		}

		private void btnStart_Click(object sender, System.EventArgs e)
		{
			// Both are disabled before OpenFolder so the options cannot change config while it
			// runs.
			btnStart.Enabled = false;
			grpFeatures.Enabled = false;
			m_PP.OpenFolder ();
			// A window closed during the run, from OpenFolder's DoEvents, does not end the message
			// loop under Mono, so the process is ended here.
			if (IsDisposed) Environment.Exit (0);
			// Close raises Closing, which still asks for confirmation unless m_PP.exit is set by
			// then.
			Close ();
		}
		
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close ();
		}
		
		private void chkSharpen_CheckedChanged(object sender, System.EventArgs e)
		{
			// This dereferences config without the null check that Initialize makes, so config must
			// exist whenever the box can be toggled.
			this.m_PP.config.sharpen = chkSharpen.Checked;
		}
		
		private void chkAxialRotation_CheckedChanged(object sender, System.EventArgs e)
		{
			this.m_PP.config.correctAxialRot = chkAxialRotation.Checked;
		}
		
	}
}
