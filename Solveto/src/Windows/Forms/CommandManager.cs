/*
 * Binds named UI commands to WinForms menu items and toolbar buttons. A CommandManager is the root
 * of a tree of CommandGroup nodes linked by Parent. Commands added through the group Add overloads
 * are entered in the manager's name table when a manager is reachable, and controls bound through
 * Command.Add are entered in its control table. A click runs the command's execute handler and
 * then each ancestor's. On every Application.Idle the manager runs the update handlers, and the
 * state setters push Enabled, Visible and Checked to all bound controls.
 */
using System;
using System.Collections;
using System.Resources;
using System.Windows.Forms;

namespace Solveto.Windows.Forms {
    public class Command : CommandGroup {
        /// <summary>
        /// The handlers go to the CommandGroup base, so they run first and then bubble up the
        /// Parent chain; an imageIndex below zero makes toolbar buttons show Text instead of an
        /// image.
        /// </summary>
        public Command(string name, string text, int imageIndex, EventHandler onExecute, EventHandler onUpdate, Shortcut shortcut) : base(onExecute, onUpdate) {
            Name = name;
            Text = text;
            ImageIndex = imageIndex;
            Shortcut = shortcut;
        }

        /// <summary>
        /// <para>You can use CommandEnum and Name.</para>
        /// <para>If you want CommandEnum is null, use constructor do not have enum cmd args</para>
        /// </summary>
        public Command(Enum name, string text, int imageIndex, EventHandler onExecute, EventHandler onUpdate, Shortcut shortcut) : this(name.ToString(), text, imageIndex, onExecute, onUpdate, shortcut) {
            // Name is the enum's ToString, so the manager keys this command under both the boxed
            // enum value and its string: member FileOpen is found by this[FileOpen] and by
            // this["FileOpen"].
            CommandEnum = name;
        }

        /// <summary>
        /// Plain string names usable as the name argument and as lookup keys; declaring them
        /// registers nothing.
        /// </summary>
        public const string
            FileNew = "FileNew",
			FileOpen = "FileOpen",
			FileClose = "FileClose",
			FileExit = "FileExit",

			EditUndo = "EditUndo",
			EditCut = "EditCut",
			EditCopy = "EditCopy",
			EditPaste = "EditPaste",
			EditDelete = "EditDelete",
			EditSelectAll = "EditSelectAll"

			;

        /// <summary>
        /// Null when the command was built from a string name; AddToTable then registers it under
        /// Name only.
        /// </summary>
        public readonly Enum CommandEnum;
        public readonly string Name;
        public readonly string Text;
        public readonly Shortcut Shortcut;
        /// <summary>
        /// Read only when a toolbar button is created; changing it later leaves existing buttons
        /// alone, since UpdateState never touches images.
        /// </summary>
        public int ImageIndex;
        public object Tag;

        /// <summary>
        /// Every menu item and toolbar button bound to this command; the state setters iterate it,
        /// and the toolbar click handler uses it to pick out this command's buttons.
        /// </summary>
        ArrayList Controls = new ArrayList();
        /// <summary>
        /// Each control is wired and given the current state before the array is appended, so an
        /// unsupported control type throws NotSupportedException from Assign before any of the
        /// array is stored.
        /// </summary>
        public void Add(params object[] controls) {
            foreach (object control in controls) { Assign(control); UpdateState(control); }
            Controls.AddRange(controls);
        }
		
        public void AddTo(Menu menu) {
            menu.MenuItems.Add(CreateMenuItem());
        }

        public MenuItem CreateMenuItem() {
            MenuItem menuitem = new MenuItem(Text);
            menuitem.Shortcut = Shortcut;
            Add(menuitem);
            return menuitem;
        }

        public ToolBarButton CreateToolBarButton(ToolBar tb) {
            ToolBarButton tbb = new ToolBarButton();
            // With an image, the text moves to the tooltip; with ImageIndex -1, as the string-name
            // Add overload sets it, the text becomes the caption.
            if (ImageIndex >= 0) {
                tbb.ImageIndex = ImageIndex; tbb.ToolTipText = Text;
            } else {
                tbb.Text = Text;
            }
            // The button must be on the toolbar before Add, because Assign subscribes through
            // tbb.Parent, which is null until then.
            tb.Buttons.Add(tbb);
            Add(tbb);
            return tbb;
        }
		
        bool fEnabled = true;
        /// <summary>
        /// Each state setter stores its flag and at once pushes all flags to every bound control.
        /// </summary>
        public bool Enabled {
            get { return fEnabled; }
            set { fEnabled = value; UpdateState(); }
        }
		
        bool fVisible = true;
        public bool Visible {
            get { return fVisible; }
            set { fVisible = value; UpdateState(); }
        }
		
        bool fChecked = false;
        public bool Checked {
            get { return fChecked; }
            set {
                fChecked = value;
                UpdateState();
            }
        }
		
        bool fRadio = false;
        public bool RadioCheck {
            get { return fRadio; }
            set {
                fRadio = value;
                UpdateState();
            }
        }		
        /// <summary>
        /// Write-only: fRadio is set without a refresh of its own, then the Checked setter pushes
        /// both changes in one UpdateState pass.
        /// </summary>
        public bool RadioChecked {
            set {
                fRadio = true;
                Checked = value;
            }
        }
        protected void UpdateState() {
            foreach (object control in Controls) { UpdateState(control); }
        }

        /// <summary>
        /// The control is entered in the control table only if a manager is reachable through
        /// Parent at bind time; otherwise FromControl can't find it.
        /// </summary>
        protected void Assign(object control) {
            CommandManager cm = CommandManager;
            if (cm != null) { cm.AddControl(this, control); }

            MenuItem mi = control as MenuItem;
            if (mi != null) {
                mi.Click += OnExecute;
                return;
            }
            ToolBarButton tb = control as ToolBarButton;
            if (tb != null) {
                // A ToolBar raises one ButtonClick for all its buttons, so the handler goes on the
                // toolbar and OnToolbarButtonClick filters by button.
                tb.Parent.ButtonClick += OnToolbarButtonClick;
                return;
            }
            string text = string.Format("Control {0} is not supported control for {1}", control.GetType().ToString(), Name);
            throw new NotSupportedException(text);
        }

        private void OnToolbarButtonClick(object sender, ToolBarButtonClickEventArgs e) {
            // Every command with a button on this toolbar receives each click; only the command
            // that owns e.Button executes.
            if (Controls.IndexOf(e.Button) < 0) { return; }
            OnExecute(sender, e);
        }

        /// <summary>
        /// Toolbar buttons have no radio style, so RadioCheck is dropped and Checked maps to
        /// Pushed.
        /// </summary>
        protected void UpdateState(object control) {
            MenuItem mi = control as MenuItem;
            if (mi != null) {
                mi.Visible = Visible;
                mi.Enabled = Enabled;
                mi.RadioCheck = RadioCheck;
                mi.Checked = Checked;
                return;
            }
            ToolBarButton tb = control as ToolBarButton;
            if (tb != null) {
                tb.Visible = Visible;
                tb.Enabled = Enabled;
                tb.Pushed = Checked;
                return;
            }
            string text = string.Format("Control {0} is not supported control for {1}", control.GetType().ToString(), Name);
            throw new NotSupportedException(text);
        }
    } // class Command

    /// <summary>
    /// Root of the tree: its Parent stays null, so manager lookups from any descendant end here and
    /// bubbling stops after its own handlers, which the parameterless base constructor leaves
    /// empty.
    /// </summary>
    public class CommandManager : CommandGroup {
        private static CommandManager _default;
        private Hashtable ByName = new Hashtable();
        private Hashtable ByControl = new Hashtable();

        public CommandManager() {
            // Each idle pass of the application runs the update chain of every command in the name
            // table.
            Application.Idle += OnIdle;
        }

        public static CommandManager Default {
            get { if (_default == null) { _default = new CommandManager(); } return _default; }
        }
		
        /// <summary>
        /// Add command to name-search-table.
        /// </summary>
        internal void AddToTable(Command cmd) {
            // Hashtable.Add throws ArgumentException on a duplicate key, so two commands with the
            // same name or enum value can't both register; a boxed enum never equals a string, so
            // its two keys don't collide.
            if (cmd.CommandEnum != null) {
                ByName.Add(cmd.CommandEnum, cmd);
            }
            if (cmd.Name != null) {
                ByName.Add(cmd.Name, cmd);
            }
        }
        /// <summary>
        /// Add command to control-search-table.
        /// </summary>
        internal void AddControl(Command cmd, object control) {
            // Indexer assignment overwrites, so a control bound again maps to the latest command.
            ByControl[control] = cmd;
        }

        public Command this[string name] {
            get { return (Command)ByName[name]; }
        }

        public Command this[Enum name] {
            get { return (Command)ByName[name]; }
        }
 
        public Command FromControl(object control) {
            return (Command)ByControl[control];
        }

        /// <summary>
        /// Entries may be Command objects, registered string or enum names, "-" for a separator, or
        /// Menu objects inserted as they are; all are collected first and added in one AddRange, so
        /// a missing name throws before the menu changes.
        /// </summary>
        public void AddTo(Menu menu, params object[] names) {
            ArrayList items = new ArrayList(names.Length);
            Command cmd;
            foreach (object cmdx in names) {
                cmd = null;
                if (cmdx is Command) { cmd = (Command)cmdx; } else if (cmdx is string) {
                    string name = (string)cmdx;
                    if (name == "-") { items.Add(new MenuItem("-")); continue; }
                    cmd = this[name];
                } else if (cmdx is Enum) {
                    Enum name = (Enum)cmdx;
                    cmd = this[name];
                } else if (cmdx is Menu) {
                    items.Add(cmdx);
                    continue;
                }
                // Also reached for null entries and for types no branch recognizes.
                if (cmd == null) {
                    throw new ArgumentNullException("Command " + cmdx + " not found");
                }
                items.Add(cmd.CreateMenuItem());
            }
            menu.MenuItems.AddRange((MenuItem[])items.ToArray(typeof(MenuItem)));
        }
        /// <summary>
        /// Takes the same entries as the menu overload except Menu objects, which reach the
        /// not-found exception; buttons are added one at a time, so entries before a failing one
        /// stay on the toolbar.
        /// </summary>
        public void AddTo(ToolBar tb, params object[] names) {
            Command cmd;
            foreach (object cmdx in names) {
                cmd = null;
                if (cmdx is Command) { cmd = (Command)cmdx; } else if (cmdx is string) {
                    string name = (string)cmdx;
                    if (name == "-") {
                        ToolBarButton ts = new ToolBarButton();
                        ts.Style = ToolBarButtonStyle.Separator;
                        tb.Buttons.Add(ts); continue;
                    }
                    cmd = this[name];
                } else if (cmdx is Enum) {
                    Enum name = (Enum)cmdx;
                    cmd = this[name];
                }
                if (cmd == null) {
                    throw new ArgumentNullException("Command " + cmdx + " not found");
                }
                cmd.CreateToolBarButton(tb);
            }
        }  

        /// <summary>
        /// An unknown name does nothing; the manager is passed as sender, whereas a click passes
        /// the menu item or toolbar.
        /// </summary>
        public void Execute(string name) {
            Command cmd = this[name];
            if (cmd != null) {
                cmd.OnExecute(this, EventArgs.Empty);
            }        
        }
        public void Execute(Enum name) {
            Command cmd = this[name];
            if (cmd != null) {
                cmd.OnExecute(this, EventArgs.Empty);
            }
        }
		
        private void OnIdle(object sender, EventArgs e) {
            // Values holds a command once per key, so a command registered under an enum and its
            // name runs twice per idle pass; because OnUpdate bubbles, group update handlers also
            // run once per descendant command.
            foreach (Command cmd in ByName.Values) {
                cmd.OnUpdate(e);
            }
        }
		
    }

    /// <summary>
    /// Parent is set only by Add(CommandGroup); handlers, resources and the manager are all
    /// resolved by walking that chain upward.
    /// </summary>
    public class CommandGroup {
        protected CommandGroup Parent;

        private EventHandler onexec, update;

        public CommandGroup(EventHandler onExecute, EventHandler onUpdate) {
            onexec = onExecute; update = onUpdate;
        }
        public CommandGroup() {}
        /// <summary>
        /// Both events share the delegates passed to the constructor, so subscribing adds to those
        /// handlers instead of replacing them.
        /// </summary>
        protected event EventHandler Execute { remove { onexec -= value; } add { onexec += value; } }
        protected event EventHandler Update { remove { update -= value; } add { update += value; } }
        private ResourceManager _rm;
        public ResourceManager ResourceManager {
            // The nearest node in the chain with its own resources wins, so a group can localize
            // its commands differently from the manager.
            get { for (CommandGroup grp = this; grp != null; grp = grp.Parent) { if (grp._rm != null) { return grp._rm; } }  return null; }
            set { _rm = value; }
        }
		
        /// <summary>
        /// Returns this when called on a manager, otherwise the first manager up the chain, or
        /// null.
        /// </summary>
        public CommandManager CommandManager { get { for (CommandGroup grp = this; grp != null; grp = grp.Parent) { CommandManager cm = grp as CommandManager; if (cm != null) { return cm; } }  return null; } }
		
        /// <summary>
        /// <para>If Command or CommandGroup is added, Do Parent = this;</para><para>If Command.Name != null, Do CommandManager.AddToTable</para>
        /// </summary>
        public void Add(CommandGroup cmd) {
            // Name registration happens only here, through the manager reachable from this group
            // now; commands added to a group before it is attached to a manager are not registered
            // when it is later attached.
            Command c = cmd as Command;
            if (c != null && c.Name != null) {
                CommandManager cm = CommandManager;
                if (cm != null) { cm.AddToTable(c); }
            }
            cmd.Parent = this;
        }

        public Command Add(string name, string text, EventHandler onExecute, EventHandler onUpdate) {
            // The text doubles as the resource key; with no resources or no matching entry it is
            // used as written.
            text = GetText(text);
            Command cmd = new Command(name, text, -1, onExecute, onUpdate, Shortcut.None);
            Add(cmd);
            return cmd;
        }
        public Command Add(string name, string text, EventHandler onExecute) {
            return Add(name, text, onExecute, null);
        }

        public Command Add(Enum name, int imageIndex, EventHandler onExecute, EventHandler onUpdate, Shortcut shortcut) {
            // The enum member name is the resource key: member FileOpen shows the string stored
            // under "FileOpen", or "FileOpen" itself if there is none.
            string text = GetText(name.ToString());
            Command cmd = new Command(name, text, imageIndex, onExecute, onUpdate, shortcut);
            Add(cmd);
            return cmd;
        }
        public Command Add(Enum name, string text, int imageIndex, EventHandler onExecute, EventHandler onUpdate, Shortcut shortcut) {
            text = GetText(text);
            Command cmd = new Command(name, text, imageIndex, onExecute, onUpdate, shortcut);
            Add(cmd);
            return cmd;
        }

        public Command Add(Enum name, string text, EventHandler onExecute, EventHandler onUpdate) {
            return Add(name, text, -1, onExecute, onUpdate, Shortcut.None);
        }
        public Command Add(Enum name, string text, int imageIndex, EventHandler onExecute, Shortcut shortcut) {
            return Add(name, text, imageIndex, onExecute, null, shortcut);
        }
        public Command Add(Enum name, string text, int imageIndex, EventHandler onExecute) {
            return Add(name, text, imageIndex, onExecute, Shortcut.None);
        }
        public Command Add(Enum name, string text, EventHandler onExecute, Shortcut shortcut) {
            return Add(name, text, -1, onExecute, shortcut);
        }
        public Command Add(Enum name, string text, EventHandler onExecute) {
            return Add(name, text, -1, onExecute, Shortcut.None);
        }

        public CommandGroup Add(EventHandler onExecute, EventHandler onUpdate) {
            CommandGroup grp = new CommandGroup(onExecute, onUpdate);
            Add(grp);
            return grp;
        }

        /// <summary>
        /// This node's handler runs first, then each ancestor's with the original sender, so a
        /// group handler can tell which control fired.
        /// </summary>
        public void OnExecute(object sender, EventArgs e) {
            if (onexec != null) { onexec(sender, e); }
            if (Parent != null) { Parent.OnExecute(sender, e); }
        }
		
        /// <summary>
        /// Unlike OnExecute, each level passes itself as sender, so a group's update handler
        /// receives the group, not the command.
        /// </summary>
        public void OnUpdate(EventArgs e) {
            if (update != null) { update(this, e); }
            if (Parent != null) { Parent.OnUpdate(e); }
        }
		
        protected string GetText(string text) {
            ResourceManager rm = ResourceManager;
            if (rm == null) { return text; }
            string txt = rm.GetString(text);
            if (txt == null) { return text; }
            return txt;
        }
    }
}
