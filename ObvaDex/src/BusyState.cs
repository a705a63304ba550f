/*
 * Shows one modeless wait window shared by the whole application. The first Begin creates it under
 * DefaultOwner and shows it. Nested Begin calls push the current message and replace it. Each End
 * restores the previous message, and the End that finds nothing to restore closes and disposes the
 * window and clears the instance. Every Begin therefore needs exactly one matching End.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ObvaDex
{
	public class BusyState : System.Windows.Forms.Form
	{
		/// <summary>
		/// Read only when the window is first created, so changing it does not move a window that
		/// is already showing.
		/// </summary>
		public static Form DefaultOwner = null;
		private static BusyState _instance = null;

		private Label lText;
		private ProgressBar _ProgressBar;
		/// <summary>
		/// Holds the messages replaced by nested Begin calls, so its depth is the nesting level
		/// minus one.
		/// </summary>
		private Stack _stack = new Stack();
		private System.ComponentModel.Container components = null;

		private BusyState(Form owner, string text, int progressMax)
		{
			InitializeComponent();
			this.Owner = owner;
			lText.Text = text;
			// With no progress maximum the bar is hidden, and the form height is cut to the bar's
			// top edge so that only the message area stays visible.
			if (progressMax > 0)
			{
				_ProgressBar.Maximum = progressMax;
			}
			else
			{
				_ProgressBar.Visible = false;
				this.Height = _ProgressBar.Top;
			}
			CenterToParent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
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

		#region Web フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.lText = new System.Windows.Forms.Label();
			this._ProgressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lText
			// 
			this.lText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lText.Location = new System.Drawing.Point(32, 12);
			this.lText.Name = "lText";
			this.lText.Size = new System.Drawing.Size(264, 40);
			this.lText.TabIndex = 0;
			this.lText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lText.UseMnemonic = false;
			// 
			// _ProgressBar
			// 
			this._ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._ProgressBar.Location = new System.Drawing.Point(16, 64);
			this._ProgressBar.Name = "_ProgressBar";
			this._ProgressBar.Size = new System.Drawing.Size(296, 16);
			this._ProgressBar.TabIndex = 1;
			// 
			// BusyState
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(330, 90);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._ProgressBar,
																		  this.lText});
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "BusyState";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion

		private void Push(string text)
		{
			// Saves the shown message before replacing it, so that the matching End can restore
			// it.
			_stack.Push(Text);
			Text = text;
		}
		/// <summary>
		/// Returns false only when no nested message is left, which tells End that this is the
		/// outermost call.
		/// </summary>
		private bool Pop()
		{
			if (_stack.Count > 0)
			{
				Text = (string)_stack.Pop();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads and writes the label rather than the window caption.
		/// </summary>
		public string		Text 
		{
			get { return lText.Text; }
			set { lText.Text = value; }
		}
		public ProgressBar	ProgressBar 
		{
			get { return _ProgressBar; }
		}
		public static bool IsBusy
		{
			get { return (_instance != null); }
		}
		public static BusyState Current
		{
			get { return _instance; }
		}
		public static BusyState Begin(string text, int progressMax)
		{
			if (_instance == null)
			{
				// progressMax is used only here, so nested Begin calls cannot change the bar.
				_instance = new BusyState(DefaultOwner, text, progressMax);
				_instance.Show();
			}
			else
			{
				_instance.Push(text);
			}
			// Pumps pending messages so that the window paints before the caller starts its
			// blocking work.
			Application.DoEvents();
			return _instance;
		}
		public static void Begin(string text)
		{
			Begin(text, 0);
		}
		public static void End()
		{
			if (_instance == null)
				return;
			if (_instance.Pop())
			{
				Application.DoEvents();
			}
			else
			{
				_instance.Close();
				_instance.Dispose();
				_instance = null;
			}
		}
		/// <summary>
		/// Has the signature of an event handler. While the window exists it activates it, keeping
		/// it in front.
		/// </summary>
		public static void OnActivated(object sender, EventArgs e)
		{
			if (!IsBusy)
				return;
			_instance.Activate();
		}
		protected override void OnVisibleChanged(EventArgs e)
		{
			// Switches the owner to the wait cursor while this window is visible and restores the
			// default cursor when it hides.
			if (Owner != null)
				Owner.Cursor = Visible ? Cursors.WaitCursor : Cursors.Default;
			base.OnVisibleChanged(e);
		}
	}
}
