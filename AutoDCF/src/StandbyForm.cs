/*
 * A hidden, minimized startup window keeps only one copy of the program running. On load it claims
 * a named single instance; if another copy already holds it, it sends its own command line tagged
 * with a fixed id and exits. The running copy passes its own command line, or one it receives, to
 * StartMainForm. StartMainForm creates MainForm once, shows it unless started in standby, and
 * gathers the file arguments of d commands into one dispatch call. Session-ending messages set a
 * flag that other code can read.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;

using GlueW32;
using ObvaDex;

namespace AutoDCF {
  public class StandbyForm : System.Windows.Forms.Form
  {
    /// <summary>
    /// Tags command lines sent between copies; received data with any other id is ignored.
    /// </summary>
    const int SendDataMagicNumber = 19651127;
    MainForm MainForm;
    /// <summary>
    /// Set by the constructor and read by the static CheckSessionEnding.
    /// </summary>
    public static StandbyForm Current;
    public bool IsSessionEnding;
    /// <summary>
    /// Non-null while MainForm is being created or pending commands are being drained; commands
    /// arriving meanwhile are queued instead of being handled in a nested pass.
    /// </summary>
    Queue RemoteCommandQueue;

    [DllImport("User32")]
    internal static extern bool InSendMessage();

    private System.ComponentModel.Container components = null;

    public StandbyForm()
    {
      InitializeComponent();
      Current = this;
      SystemEvents.SessionEnding +=
        new SessionEndingEventHandler(OnSessionEnding);
    }

    void OnSessionEnding(object sender, SessionEndingEventArgs e) {
      this.IsSessionEnding = true;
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

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      ResourceManager resources = new ResourceManager(typeof(StandbyForm));
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
      this.ClientSize = new System.Drawing.Size(104, 19);
      this.ControlBox = false;
      this.Enabled = false;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "StandbyForm";
      this.ShowInTaskbar = false;
      this.Text = "AutoDCFStandbyForm";
      this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
      this.Click += new System.EventHandler(this.HideMe);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.StandbyForm_Closing);
      this.Load += new System.EventHandler(this.StandbyForm_Load);
      this.Activated += new System.EventHandler(this.HideMe);
    }
    #endregion

    [STAThread]
    static void Main() {
      Application2.UserAppDataRegistryFormat = "\\{0}.{1}";
      try {
        // Parses the launch options d and s; the parsed result is read later through
        // CommandLineParser.Current, and parse failures are ignored.
        new CommandLineParser("ds", true);
      } catch(Exception) {
      }

      Application2.Run(new StandbyForm());
    }

    private void StandbyForm_Load(object sender, System.EventArgs e) {
      SingleInstance si =
        new SingleInstance("AutoDCF.CommandWatcher",
                           new SingleInstanceEventHandler(OnDataReceived));
      // Not created means another copy already owns the instance, so this copy forwards its
      // command line and quits.
      if (!si.IsCreated) {
        si.SendString(this, SendDataMagicNumber,Environment.CommandLine);
        Application.Exit();
        return;
      }

      this.Hide();
      StartMainForm(CommandLineParser.Current);
    }

    void OnDataReceived(object sender, SingleInstanceEventArgs e) {
      if (e.Id == SendDataMagicNumber)
        OnRemoteCommandReceived(e.StringData);
    }
    /// <summary>
    /// Static so that other windows can call it from their own WndProc; it only raises the flag and
    /// never consumes the message.
    /// </summary>
    public static void CheckSessionEnding(ref Message m) {
      if (StandbyForm.Current == null)
        return;
      User32.WM msg = (User32.WM)m.Msg;
      if (msg != User32.WM.WM_QUERYENDSESSION)
        return;
      StandbyForm.Current.IsSessionEnding = true;
    }

    protected override void WndProc(ref Message m)
    {
      CheckSessionEnding(ref m);
      base.WndProc (ref m);
    }
    void OnRemoteCommandReceived(string commandLine) {
      CommandLineParser cmd =
        new CommandLineParser(CommandLineParser.Current, commandLine, false);
      try {
        cmd.ReadToEnd();
      } catch(Exception) {
        // As at start, reading stops at an option that does not parse; what was read before it counts.
      }
      StartMainForm(cmd);
    }

    void StartMainForm(CommandLineParser cmd) {
      // Standby is requested either by the s option or by a literal "/standby" argument.
      bool standBySwitch = cmd.HasOption('s');
      if (!standBySwitch) {
        foreach (string arg in cmd.Arguments) {
          if (arg == "/standby") {
            standBySwitch = true;
            break;
          }
        }
      }

      // DoEvents and MainForm creation can deliver further commands reentrantly; those are queued
      // here and picked up by the drain loop below.
      if (RemoteCommandQueue != null) {
        RemoteCommandQueue.Enqueue(cmd);
        return;
      }

      if (MainForm == null) {
        if (RemoteCommandQueue == null)
          RemoteCommandQueue = new Queue();
        MainForm = new MainForm();
      }

      if (!standBySwitch) {
        MainForm.Show();
        MainForm.Activate();
      }

      DcfManager dm = MainForm.DcfManager;
      if (dm != null) {
        Options option = dm.Options;
        // A standby launch exits when AutoStart is off.
        if (standBySwitch && !option.AutoStart) {
          Application.Exit();
          return;
        }

        // Files given with d are queued for a batched dispatch, and copy-on-start scanning happens
        // only when d is absent.
        if (cmd.HasOption('d')) {
          if (RemoteCommandQueue == null)
            RemoteCommandQueue = new Queue();
          RemoteCommandQueue.Enqueue(cmd);
        } else if (option.CopyOnStart) {
          dm.ScanAllRemovableMedia();
        }

        if (RemoteCommandQueue != null) {
          // Lets pending messages, including received command lines, be handled so that they join
          // the queue before it is drained.
          Application.DoEvents();

          ArrayList remoteFiles = new ArrayList();

          while (RemoteCommandQueue.Count > 0) {
            cmd = (CommandLineParser)RemoteCommandQueue.Dequeue();
            if (cmd.HasOption('d')) {
              remoteFiles.AddRange(cmd.Arguments);
            }
          }

          // Cleared so the next received command is processed directly instead of waiting in the
          // queue.
          RemoteCommandQueue = null;

          string[] args = (string[])
            remoteFiles.ToArray(typeof(string));

          if (args.Length > 0)
            MainForm.DispatchFiles(args);
        }
      }
    }

    private void HideMe(object sender, System.EventArgs e) {
      this.Hide();
    }

    private void StandbyForm_Closing(object sender,
                                     System.ComponentModel.CancelEventArgs e)
    {
    }
  }
}
