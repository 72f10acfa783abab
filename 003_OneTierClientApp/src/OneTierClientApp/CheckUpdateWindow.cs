/*
 * Drives the dialog that checks for, downloads and hands off an application update through a
 * native controller reached via CheckUpdateProxy. Checking and downloading run on background
 * threads. Their results come back to the UI thread through BeginInvoke, which calls one of the
 * Display_ methods to switch the labels, spinner and buttons to a new state. The single
 * AcceptButton is rewired in each state: it starts a check, starts a download or hands off the
 * install, and eventHandlerCarrier records which handler is attached now. A downloaded file at
 * proxy.mLocalPath marks a finished download, and closing after an install request raises
 * exitFromMainDelegate.
 */
using System;
using System.Threading;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.InteropServices.ComTypes;

namespace OneTierClientApp
{
    public partial class CheckUpdateWindow : System.Windows.Forms.Form
    {
        public System.Windows.Forms.Button AcceptButton;
        public System.Windows.Forms.Button CancelButton;
        public System.Windows.Forms.Label label1;
        public System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        public System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox BackGroundImage;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Must be set before InitializeComponent runs, because that method and every Display_
        /// method read proxy.mDSSController to fetch localized strings.
        /// </summary>
        private CheckUpdateProxy proxy;
        /// <summary>
        /// Holding the delegate in a field keeps it reachable for the life of the form, which
        /// native code calling the registered callback pointer depends on.
        /// </summary>
        private DelegateReturnDownloadProcessStatus mDownloadProcessCallback = null;
        /// <summary>
        /// Remembers the handler now attached to AcceptButton.Click so the next state can detach
        /// it. A new delegate built from the same method and target compares equal, so -= with this
        /// value removes the attached copy.
        /// </summary>
        private EventHandler eventHandlerCarrier;
        private Thread mDownloadThread;
        private Thread mCheckingThread;
        /// <summary>
        /// Download total and current amount from the latest progress callback. They are written on
        /// the download thread and read by show_status_run on the UI thread.
        /// </summary>
        private double mDitotal;
        private double mDinow;
        /// <summary>
        /// Stays 0 until Display_Download_Complete sets it to 1, so the completed view is built
        /// only once however many late progress callbacks arrive.
        /// </summary>
        private double mDownloadCompleted;
        private int mNewVersion; //1: newer version available, 0: no update, other values: error
        /// <summary>
        /// Set by Install_Click just before Close, so CheckUpdateWindow_FormClosed knows to raise
        /// exitFromMainDelegate.
        /// </summary>
        public Boolean mExitApp;

        /// <summary>
        /// -3 is neither 1 nor 0, so the first checkingUpdates call always starts a fresh check. If
        /// InitializeComponent or the native registration throws, initialized stays false and the
        /// finally block disposes the base form before the exception leaves.
        /// </summary>
        public CheckUpdateWindow(CheckUpdateProxy iProxy)
        {
            bool initialized = false;
            try
            {
                proxy = iProxy;
                mNewVersion = -3;

                // Required for Windows Form Designer support
                //
                InitializeComponent();
                mDownloadProcessCallback = new DelegateReturnDownloadProcessStatus(ReturnDownloadProcessStatus);
                setDownloadProcessCallback(mDownloadProcessCallback);

                mExitApp = false;
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }
        /// <summary>
        /// Registers the managed progress callback with the native library using the Cdecl
        /// convention, so download progress reaches ReturnDownloadProcessStatus.
        /// </summary>
        [DllImport("DSSController.dll", EntryPoint = "setDownloadProcessCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void setDownloadProcessCallback(DelegateReturnDownloadProcessStatus returnDownloadProcessStatus);

        /// <summary>
        /// The download pair (ditotal, dinow) drives the percentage; the upload pair is accepted
        /// but never read here.
        /// </summary>
        public delegate int DelegateReturnDownloadProcessStatus(double ditotal, double dinow, double uitotal, double uinow);
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The return inside try still runs the finally, so base.Dispose(true) happens even if
            // disposing the components throws; the finalizer path only disposes the base.
            if (disposing)
            {
                try
                {
                    DisposeComponents();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            base.Dispose(false);

        }
        private void DisposeComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        #endregion
        public void setProxy(CheckUpdateProxy iProxy)
        {
            proxy = iProxy;
        }
        public CheckUpdateProxy getProxy()
        {
            return (proxy);
        }

        public event ShowNotifyIconDelegate showNotifyIconDelegate;

        /// <summary>
        /// Each raise_ method checks for subscribers first, so raising an event nobody handles does
        /// nothing.
        /// </summary>
        protected void raise_showNotifyIconDelegate(int timeout, String title, String message)
        {
            if (showNotifyIconDelegate != null)
            {
                showNotifyIconDelegate(timeout, title, message);
            }
        }

        public event SetFriendVariableUpdateFile setUpdateFileInMain;

        protected void raise_setUpdateFileInMain(String updateFile)
        {
            if (setUpdateFileInMain != null)
            {
                setUpdateFileInMain(updateFile);
            }
        }

        public event ExitFromMainDelegate exitFromMainDelegate;

        protected void raise_exitFromMainDelegate()
        {
            if (exitFromMainDelegate != null)
            {
                exitFromMainDelegate();
            }
        }

        /// <summary>
        /// Builds all controls and pulls localized text from the native controller into one reused
        /// 255-character buffer. Controls added earlier sit on top, so BackGroundImage is added
        /// last and stays behind the labels and buttons. AcceptButton starts hidden and disabled
        /// until a Display_ method shows it.
        /// </summary>
        private void InitializeComponent()
		{
			StringBuilder sbs = new StringBuilder(255);
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager("OneTierDashboardWindow.CheckUpdateWindow", System.Reflection.Assembly.GetExecutingAssembly());
			AcceptButton = new System.Windows.Forms.Button();
			CancelButton = new System.Windows.Forms.Button();
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			pictureBox1 = new System.Windows.Forms.PictureBox();
			BackGroundImage = new System.Windows.Forms.PictureBox();
			label4 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
			SuspendLayout();
			//
			// BackGroundImage
			//
			BackGroundImage.BackColor = System.Drawing.Color.Transparent;
			BackGroundImage.Image = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			BackGroundImage.Location = new System.Drawing.Point(0, 0);
			BackGroundImage.Name = "BackGroundImage";
			BackGroundImage.Size = new System.Drawing.Size(600, 258);
			BackGroundImage.TabIndex = 0;
			BackGroundImage.TabStop = false;
			//
			// AcceptButton
			//
			AcceptButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			AcceptButton.Enabled = false;
			AcceptButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(205)), ((System.Byte)(10)), ((System.Byte)(37)));
			AcceptButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((System.Byte)(242)), ((System.Byte)(242)), ((System.Byte)(242)));
			AcceptButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			AcceptButton.Font = new System.Drawing.Font("Arial", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			AcceptButton.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(205)), ((System.Byte)(10)), ((System.Byte)(37)));
			AcceptButton.Location = new System.Drawing.Point(414, 217);
			AcceptButton.Name = "AcceptButton";
			AcceptButton.Size = new System.Drawing.Size(84, 24);
			AcceptButton.TabIndex = 0;
			AcceptButton.Text = "Update";
			AcceptButton.UseVisualStyleBackColor = false;
			AcceptButton.Visible = false;
			AcceptButton.Click += new System.EventHandler(AcceptButton_Click);
			//
			// CancelButton
			//
			CancelButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			CancelButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(214)), ((System.Byte)(214)));
			CancelButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((System.Byte)(242)), ((System.Byte)(242)), ((System.Byte)(242)));
			CancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			CancelButton.Font = new System.Drawing.Font("Arial", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			CancelButton.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(68)), ((System.Byte)(70)), ((System.Byte)(73)));
			CancelButton.Location = new System.Drawing.Point(510, 217);
			CancelButton.Name = "CancelButton";
			CancelButton.Size = new System.Drawing.Size(76, 24);
			CancelButton.TabIndex = 1;
			CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782903, sbs, sbs.Capacity);
			CancelButton.Text = sbs.ToString();
			CancelButton.UseVisualStyleBackColor = false;
			CancelButton.Click += new System.EventHandler(CancelButton_Click);
			//
			// label1
			//
			label1.AutoSize = true;
			label1.BackColor = System.Drawing.Color.Transparent;
			label1.Font = new System.Drawing.Font("Arial", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			label1.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(60)), ((System.Byte)(70)), ((System.Byte)(73)));
			label1.Location = new System.Drawing.Point(14, 222);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(130, 14);
			label1.TabIndex = 3;
			label1.Text = "Downloading the updates";
			//
			// label2
			//
			label2.AutoSize = true;
			label2.BackColor = System.Drawing.Color.Transparent;
			label2.Font = new System.Drawing.Font("Arial", 11.0f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			label2.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(60)), ((System.Byte)(70)), ((System.Byte)(73)));
			label2.Location = new System.Drawing.Point(14, 208);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(95, 14);
			label2.TabIndex = 4;
			label2.Text = "Update available";
			label2.Visible = false;
			//
			// label3
			//
			label3.AutoSize = true;
			label3.BackColor = System.Drawing.Color.Transparent;
			label3.Font = new System.Drawing.Font("Arial", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			label3.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(205)), ((System.Byte)(10)), ((System.Byte)(37)));
			label3.Location = new System.Drawing.Point(348, 223);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(23, 14);
			label3.TabIndex = 1;
			label3.Text = "0%";
			//
			// pictureBox1
			//
			pictureBox1.BackColor = System.Drawing.Color.Transparent;
			pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("spinner")));
			pictureBox1.ImageLocation = "";
			pictureBox1.InitialImage = ((System.Drawing.Image)(resources.GetObject("spinner")));
			pictureBox1.Location = new System.Drawing.Point(128, 218);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new System.Drawing.Size(24, 24);
			pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			pictureBox1.TabIndex = 5;
			pictureBox1.TabStop = false;
			//
			// label4
			//
			label4.AutoSize = true;
			label4.BackColor = System.Drawing.Color.Transparent;
			label4.Font = new System.Drawing.Font("Arial", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(0)));
			label4.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(205)), ((System.Byte)(10)), ((System.Byte)(37)));
			label4.Location = new System.Drawing.Point(14, 236);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(360, 13);
			label4.TabIndex = 7;
			CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782879, sbs, sbs.Capacity);
			label4.Text = sbs.ToString();
			label4.Visible = false;
			//
			// CheckUpdateWindow
			//
			AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			BackColor = System.Drawing.SystemColors.Window;
			BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			ClientSize = new System.Drawing.Size(598, 258);
			Controls.Add(label4);
			Controls.Add(label3);
			Controls.Add(pictureBox1);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(CancelButton);
			Controls.Add(AcceptButton);
			Controls.Add(BackGroundImage);
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			Name = "CheckUpdateWindow";
			MaximizeBox = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782349, sbs, sbs.Capacity);
			Text = "CallaVia Desktop " + sbs.ToString();
			FormClosed += new System.Windows.Forms.FormClosedEventHandler(CheckUpdateWindow_FormClosed);
			Load += new System.EventHandler(CheckUpdateWindow_Load);
			((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
			ResumeLayout(false);
			PerformLayout();

		} //InitializeComponent

        #region callback
        /// <summary>
        /// Called from the native download on the download thread. It only stores the values and
        /// queues show_status_run on the UI thread, and only while the form is visible; a hidden
        /// form keeps the values but draws nothing. Always returns 0.
        /// </summary>
        public int ReturnDownloadProcessStatus(double ditotal, double dinow, double uitotal, double uinow)
        {
            mDinow = dinow;
            mDitotal = ditotal;

            if (this.Visible)
            {
                this.BeginInvoke(new MethodInvoker(show_status_run));
            }

            return (0);
        }

        /// <summary>
        /// Shows the download's progress, and the finished download once all of it has come.
        /// </summary>
        public void show_status_run()
        {
            // A zero or negative total skips the update, which prevents division by zero. With
            // dinow 512 and ditotal 2048 the label reads 25%. Once dinow reaches ditotal, the
            // completed view is shown once.
            if (mDitotal > 0)
            {
                label3.Text = (int)(100 * mDinow / mDitotal) + "%";
                if (mDinow >= mDitotal && mDownloadCompleted == 0)
                {
                    Display_Download_Complete();
                }
            }
        }

        /// <summary>
        /// Switches the dialog to the finished state and rewires AcceptButton to Install_Click,
        /// replacing whichever handler eventHandlerCarrier held. The flag is set last so later
        /// progress callbacks skip this method.
        /// </summary>
        public void Display_Download_Complete()
        {
            StringBuilder sb = new StringBuilder(255);

            AcceptButton.Enabled = true;

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782349u, sb, sb.Capacity);
            AcceptButton.Text = sb.ToString();

            label1.Text = "Version: " + proxy.mNewVersion + " (Build:" + proxy.mNewBuild + ")";
            label1.Location = new Point(14, 222);

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782301u, sb, sb.Capacity);
            label2.Text = sb.ToString();
            label2.Location = new Point(14, 208);

            label1.Visible = true;
            label2.Visible = true;
            label3.Visible = false;
            label4.Visible = true;
            pictureBox1.Visible = false;
            AcceptButton.Visible = true;

            AcceptButton.Click -= eventHandlerCarrier;
            AcceptButton.Click += new System.EventHandler(Install_Click);
            eventHandlerCarrier = new System.EventHandler(Install_Click);

            mDownloadCompleted = 1;
        }

        /// <summary>
        /// Shows the new version and build and enables AcceptButton; the caller attaches
        /// Download_Click to it. Refresh repaints at once rather than waiting for the message loop.
        /// </summary>
        public void Display_Update_Available()
        {
            StringBuilder sbs = new StringBuilder(255);

            AcceptButton.Enabled = true;

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782342u, sbs, sbs.Capacity);
            AcceptButton.Text = sbs.ToString();

            label1.Location = new Point(14, 225);
            label1.Text = "Version: " + proxy.mNewVersion + " (Build:" + proxy.mNewBuild + ")";

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782301u, sbs, sbs.Capacity);
            label2.Location = new Point(14, 211);
            label2.Text = sbs.ToString();

            label1.Visible = true;
            label2.Visible = true;
            label3.Visible = false;
            pictureBox1.Visible = false;
            AcceptButton.Visible = true;
            this.Refresh();
        }

        /// <summary>
        /// Hides the accept button and progress text during a check.
        /// </summary>
        public void Display_Checking()
        {
            label1.Location = new Point(14, 222);
            StringBuilder sbs = new StringBuilder(255);

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782343u, sbs, sbs.Capacity);
            label1.Text = sbs.ToString();
            label1.Visible = true;
            label2.Visible = false;
            label3.Visible = false;

            // Use the label's width to get the right place to display spinner.
            pictureBox1.Location = new Point(label1.Right, pictureBox1.Location.Y);
            pictureBox1.Visible = true;

            AcceptButton.Visible = false;
            this.Refresh();
        }

        /// <summary>
        /// Reuses the unavailable layout but points AcceptButton at Download_Click, so the retry
        /// restarts the download instead of a version check.
        /// </summary>
        public void Display_Network_Interrupted()
        {
            Display_Network_Unavailable();

            // The Accept Button used for Retry and Download.
            AcceptButton.Click -= eventHandlerCarrier;
            AcceptButton.Click += new System.EventHandler(Download_Click);
            eventHandlerCarrier = new System.EventHandler(Download_Click);
        }

        /// <summary>
        /// Leaves AcceptButton hidden, so only the cancel button, relabelled here, stays active.
        /// </summary>
        public void Display_No_Update()
        {
            StringBuilder sbs = new StringBuilder(255);

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782876u, sbs, sbs.Capacity);
            label2.Text = sbs.ToString();
            label2.Location = new System.Drawing.Point(14, 211);

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782877u, sbs, sbs.Capacity);
            label1.Text = proxy.mNewVersion + " (" + proxy.mNewBuild + ") " + sbs.ToString();
            label1.Location = new System.Drawing.Point(14, 225);

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782390u, sbs, sbs.Capacity);
            CancelButton.Text = sbs.ToString();
            label1.Visible = true;
            label2.Visible = true;
            label3.Visible = false;
            pictureBox1.Visible = false;
            AcceptButton.Visible = false;

            this.Refresh();
        }

        /// <summary>
        /// Enables AcceptButton and wires it to checkingUpdates, so clicking it runs the check
        /// again.
        /// </summary>
        public void Display_Network_Unavailable()
        {
            StringBuilder sbs = new StringBuilder(255);

            AcceptButton.Enabled = true;

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782347u, sbs, sbs.Capacity);
            AcceptButton.Text = sbs.ToString();

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782341u, sbs, sbs.Capacity);
            CancelButton.Text = sbs.ToString();

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782345u, sbs, sbs.Capacity);
            label1.Text = sbs.ToString();
            label1.Location = new System.Drawing.Point(14, 230);

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782344u, sbs, sbs.Capacity);
            label2.Text = sbs.ToString();
            label2.Location = new System.Drawing.Point(14, 215);
            label1.Visible = true;
            label2.Visible = true;
            label3.Visible = false;
            pictureBox1.Visible = false;
            AcceptButton.Visible = true;

            AcceptButton.Click -= eventHandlerCarrier;
            AcceptButton.Click += new System.EventHandler(checkingUpdates);
            eventHandlerCarrier = new System.EventHandler(checkingUpdates);
            this.Refresh();
        }

        /// <summary>
        /// Shows label3 for the percentage that show_status_run fills in. Only label1 is refreshed
        /// here.
        /// </summary>
        public void Display_Downloading()
        {
            label1.Location = new System.Drawing.Point(14, 222);
            StringBuilder sbs = new StringBuilder(255);

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782346u, sbs, sbs.Capacity);
            label1.Text = sbs.ToString();

            CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782341u, sbs, sbs.Capacity);
            CancelButton.Text = sbs.ToString();
            label1.Visible = true;
            label2.Visible = false;
            label3.Visible = true;
            pictureBox1.Visible = false;
            AcceptButton.Visible = false;
            label1.Refresh();
        }
        #endregion


        /// <summary>
        /// Subscribes the cancel and close handlers, stops any download thread still running, and
        /// starts a check as soon as the dialog loads.
        /// </summary>
        private void CheckUpdateWindow_Load(System.Object sender, System.EventArgs e)
        {
            CancelButton.Click += new EventHandler(Cancel_Click);
            FormClosed += new FormClosedEventHandler(CloseWindow);

            // Abort the thread of downloading.
            if (mDownloadThread != null && mDownloadThread.IsAlive)
            {
                mDownloadThread.Abort();
            }

            // Do a check.
            checkingUpdates(sender, e);
        }

		/// <summary>
		/// Check the update. If an update is already known, show whether it
		/// is downloaded; otherwise start a checking thread unless one is running.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void checkingUpdates(System.Object sender, System.EventArgs e)
        {
            // A known update (mNewVersion == 1) is reused without a new network check: the
            // completed view if the file already exists, otherwise the offer to download. While a
            // checking thread is alive, a repeated call does nothing. Otherwise the checking view
            // appears and a background thread runs checkUpdateWorker.
            if (mNewVersion == 1)
            {
                if (System.IO.File.Exists(proxy.mLocalPath))
                {
                    // Already downloaded.
                    this.BeginInvoke(new MethodInvoker(Display_Download_Complete));
                }
                else
                {
                    this.BeginInvoke(new MethodInvoker(Display_Update_Available));

                    AcceptButton.Click -= eventHandlerCarrier;
                    AcceptButton.Click += new System.EventHandler(Download_Click);
                    eventHandlerCarrier = new System.EventHandler(Download_Click);
                }
            }
            else if ((mCheckingThread != null) && (mCheckingThread.IsAlive))
            { }
            else
            {
                Display_Checking();

                mCheckingThread = new Thread(new ThreadStart(checkUpdateWorker));
                mCheckingThread.IsBackground = true;
                mCheckingThread.Start();
            }
        }

        /// <summary>
        /// Stops both worker threads before closing so no callback queues UI work on a closing
        /// form.
        /// </summary>
        private void Cancel_Click(System.Object sender, System.EventArgs e)
        {
            if (mDownloadThread != null && mDownloadThread.IsAlive)
            {
                mDownloadThread.Abort();
            }

            if (mCheckingThread != null && mCheckingThread.IsAlive)
            {
                mCheckingThread.Abort();
            }

            Close();
        }
        
        /// <summary>
        /// Routes every way of closing through the same thread-stopping path as the cancel button.
        /// </summary>
        private void CloseWindow(System.Object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            Cancel_Click(sender, e);
        }

        private void Install_Click(System.Object sender, System.EventArgs e)
        {
            // An empty or null local path does nothing, leaving the dialog open.
            if (!String.IsNullOrEmpty(proxy.mLocalPath))
            {
                // Set the update.msi os.exe
                raise_setUpdateFileInMain(proxy.mLocalPath);                

                // Set the flag to true to call main thread exit(0).
                mExitApp = true;

                // Hide the dialog...
                this.Hide();

                // Call the close.
                Close();
            }
        }

        /// <summary>
        /// Attached to AcceptButton in the update-available and interrupted states.
        /// </summary>
        private void Download_Click(System.Object sender, System.EventArgs e)
        {
            download_handler();
        }

        /// <summary>
        /// Create the thread to download. If the file exists,
        /// display the download complete.
        /// </summary>
        private void download_handler()
        {
            // Checking the final path first avoids downloading again after an earlier run
            // finished. Display_Downloading runs before the thread starts, so the percentage label
            // is visible when the first progress callback arrives.
            if (System.IO.File.Exists(proxy.mLocalPath))
            {
                // Should download complete.
                Display_Download_Complete();
            }
            else
            {
                Display_Downloading();

                mDownloadThread = new Thread(new ThreadStart(downloadSingleFile));
                mDownloadThread.IsBackground = true;
                mDownloadThread.Start();
            }
        }

        /// <summary>
        /// Runs on the checking thread. It stores the result code in mNewVersion so later
        /// checkingUpdates calls can skip the network. Result 1 leads to the completed or offer
        /// view, 0 to the no-update view, and any other code to the network-unavailable view.
        /// </summary>
        private void checkUpdateWorker()
        {
            int result = CheckUpdateProxy.checkUpdate(proxy);
            mNewVersion = result;
            if (result == 1)
            { // Found an update & see if we need to download
                if (System.IO.File.Exists(proxy.mLocalPath))
                { // No need to download again.
                    this.BeginInvoke(new MethodInvoker(Display_Download_Complete));
                }
                else
                { // Offer the download
                    this.BeginInvoke(new MethodInvoker(Display_Update_Available));

                    AcceptButton.Click -= eventHandlerCarrier;
                    eventHandlerCarrier = new System.EventHandler(Download_Click);
                    AcceptButton.Click += new System.EventHandler(Download_Click);
                }
            }
            else if (result == 0)
            {
                this.BeginInvoke(new MethodInvoker(Display_No_Update));
            }
            else //error
            {
                this.BeginInvoke(new MethodInvoker(Display_Network_Unavailable));
            }
        }

        /// <summary>
        /// Downloads to mLocalPath plus ".tmp" and renames only on a 0 result, so update.msi
        /// arrives as update.msi.tmp first; an interrupted download never leaves a file at the path
        /// the existence checks test. When the form is hidden, success is reported through the tray
        /// event with %1 replaced by the version. When visible, the progress callback shows
        /// completion. A failure changes the UI only while the form is visible.
        /// </summary>
        private void downloadSingleFile()
        {
            StringBuilder sbs = new StringBuilder(255);

            // Download the file by proxy.
            if (CheckUpdateProxy.downloadFile(proxy.mDSSController, proxy.mUpdateURL, proxy.mFileName, proxy.mLocalPath + ".tmp", true) == 0)
            {
                System.IO.File.Move(proxy.mLocalPath + ".tmp", proxy.mLocalPath);

                if (this.Visible == false)
                {
                    CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782349u, sbs, sbs.Capacity);

                    StringBuilder sbs1 = new StringBuilder(255);

                    CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782881u, sbs1, sbs1.Capacity);
                    sbs1.Replace("%1", proxy.mNewVersion);

                    StringBuilder sbs2 = new StringBuilder(255);

                    CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782880u, sbs2, sbs2.Capacity);

                    raise_showNotifyIconDelegate(9000, "CallaVia Desktop " + sbs.ToString(), (sbs1.ToString() + " ") + sbs2.ToString());
                }
            }
            else
            {
                if (this.Visible == true)
                {
                    this.BeginInvoke(new MethodInvoker(Display_Network_Interrupted));
                }
            }
        }

        /// <summary>
        /// Same as checkUpdateWorker(), but the notify message need
        /// to be shown in tray.
        /// </summary>
        public void auto_check_update()
        {
            // Runs the check without showing the dialog on the calling thread. A found update that
            // is already on disk raises the tray notice directly. Otherwise a background download
            // starts, and that download raises its own notice if the form is still hidden. A
            // result of 0 or an error code is silent.
            StringBuilder sbs1;
            StringBuilder sbs2;
            StringBuilder sbs3;

            int result = CheckUpdateProxy.checkUpdate(proxy);
            mNewVersion = result;

            if (result == 1)
            {
                if (System.IO.File.Exists(proxy.mLocalPath))
                {
                    sbs1 = new StringBuilder(255);
                    CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782349u, sbs1, sbs1.Capacity);

                    sbs2 = new StringBuilder(255);
                    CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782881u, sbs2, sbs2.Capacity);

                    sbs2.Replace("%1", proxy.mNewVersion);
                    sbs3 = new StringBuilder(255);
                    CheckUpdateProxy.getLocaledString(proxy.mDSSController, 1073782880u, sbs3, sbs3.Capacity);

                    raise_showNotifyIconDelegate(9000, "CallaVia Desktop " + sbs1.ToString(), (sbs2.ToString() + " ") + sbs3.ToString());
                }
                else
                {
                    mDownloadThread = new Thread(new ThreadStart(downloadSingleFile));
                    mDownloadThread.IsBackground = true;
                    mDownloadThread.Start();
                }
            }
        }

        /// <summary>
        /// Re-enters itself on the UI thread through Invoke, which waits until it finishes.
        /// ShowDialog then blocks until the dialog closes; an already visible dialog is only
        /// brought to the front.
        /// </summary>
        public void show_checkupdate_window()
        {
            if (this.InvokeRequired)
            {
                ShowUpdateWindowDelegate method = new ShowUpdateWindowDelegate(show_checkupdate_window);
                this.Invoke(method);

            }
            else
            {
                WindowState = FormWindowState.Normal;
                if (!this.Visible)
                {
                    ShowDialog();
                }
                else
                {
                    Activate();
                }
            }
        }

        private void AcceptButton_Click(System.Object sender, System.EventArgs e)
        {

        }

        private void CancelButton_Click(System.Object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Stops and clears both threads so a later Load or check starts fresh. The exit event is
        /// raised only after Install_Click set mExitApp, so a plain cancel leaves the application
        /// running.
        /// </summary>
        private void CheckUpdateWindow_FormClosed(System.Object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            if (mCheckingThread != null && mCheckingThread.IsAlive)
            {
                mCheckingThread.Abort();
            }
            mCheckingThread = null;

            if (mDownloadThread != null && mDownloadThread.IsAlive)
            {
                mDownloadThread.Abort();
            }
            mDownloadThread = null;

            // If the AcceptButton is clicked, the mExitApp will be set to true.
            // So the main thread should be terminated.
            if (mExitApp)
            {
                this.raise_exitFromMainDelegate();
            }
        }
    }

}
