/*
 * A progress bar that can be driven from any thread: each public method runs on the UI thread
 * itself, or posts itself there with BeginInvoke and returns without waiting. SetProgress updates
 * the range and value together and hides the control when the maximum is zero.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
	/// <summary>
	/// Summary description for SafeProgressBar.
	/// </summary>
	public class SafeProgressBar : System.Windows.Forms.UserControl
	{
        private System.Windows.Forms.ProgressBar ProgressBar;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SafeProgressBar()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // ProgressBar
            // 
            this.ProgressBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(96, 24);
            this.ProgressBar.TabIndex = 0;
            // 
            // SafeProgressBar
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.ProgressBar});
            this.Name = "SafeProgressBar";
            this.Size = new System.Drawing.Size(96, 24);
            this.ResumeLayout(false);

        }
		#endregion

        #region delegate void SetProgressDelegate(int value, int max);
        /// <summary>
        /// Matches SetProgress so that it can be posted through BeginInvoke with its two arguments.
        /// </summary>
        private delegate void SetProgressDelegate(int value, int max);
        #endregion

        public void PerformStep()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(PerformStep));

                return;
            }

            ProgressBar.PerformStep();
        }

        public void SetProgress(int value, int max)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SetProgressDelegate(SetProgress), new object[] { value, max });

                return;
            }

            // Maximum is set before Value because ProgressBar rejects a value above the current
            // maximum; moving from a maximum of 100 to SetProgress(150, 200) only works in this
            // order.
            ProgressBar.Maximum = max;
            ProgressBar.Value = value;
            // A maximum of zero hides the bar; any other maximum shows it.
            Visible = max != 0;
        }

	}
}
