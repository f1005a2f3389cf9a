// Stand-in for the TELTATRO AppKit, HelpViewerKit, XmlTextKit, command APIs and MDI editor base.
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultHeaderFileExporterKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultMdiFullDependencyKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.HelpViewerKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;

namespace TELTATRO.AppKit
{
   public enum CheckOutAction { CheckOutSourceControl }

   public enum DialogAllResult { Ok, Cancel }

   public class ExecContext { }

   public class Pane : UserControl { }

   public class Command
   {
      public Command(string text) => Text = text;

      public string Text { get; }

      public static void AddSeparatorTo(ToolStripMenuItem menu) => menu.DropDownItems.Add(new ToolStripSeparator());
   }

   public class CommandContext
   {
      public CommandContext(Command command, bool inUpdate)
      {
         Command = command;
         InUpdate = inUpdate;
      }

      public Command Command { get; }
      public bool InUpdate { get; }
      public bool Enabled { get; set; }
   }

   public class Editor : Form
   {
      private readonly TextBox mText = new TextBox { Multiline = true, Dock = DockStyle.Fill };

      public Editor() => Controls.Add(mText);

      public IUrl SavedUrl { get; private set; }

      public void OpenUrl(IUrl url)
      {
         SavedUrl = url;
         Text = url.ToString();
         mText.Text = File.ReadAllText(url.ToFileSystemPath());
      }

      public void ApplyTableStyle(IUrl css) =>
         mText.Text = Regex.Replace(mText.Text, "<table\\b( style=\"[^\"]*\")?", "<table style=\"table-style: url('" + css + "')\"");

      public static Editor LoadEditorFrom(string kit, string name) => (Editor)Activator.CreateInstance(Type.GetType(kit + "." + name, true));
   }

   /// <summary>An OK/Cancel dialog of choices, listed or typed.</summary>
   public class ChoiceDialog : Form
   {
      protected readonly ComboBox mChoice = new ComboBox { Dock = DockStyle.Top };

      public ChoiceDialog()
      {
         Controls.Add(mChoice);
         Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom });
         Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom });
      }

      public string HelpSystemCSHID { get; set; }

      public DialogResult Run(IWin32Window owner)
      {
         Prepare();
         return ShowDialog(owner);
      }

      protected virtual void Prepare() { }
   }

   public static class UA
   {
      private static string sMessage;

      public static void Format(string message) => sMessage = message;

      public static void ReportException() => MessageBox.Show(sMessage);
   }

   public class ApplicationResources
   {
      public static readonly ApplicationResources Shared = new ApplicationResources();

      public Icon GetSharedIcon(Type anchor, string name) => new Icon(anchor.Assembly.GetManifestResourceStream(name));
   }
}

namespace TELTATRO.HelpViewerKit
{
   public class HelpSystem
   {
      public IUrl Url { get; private set; }

      public static IUrl TryGetNewestHelpSystem(IUrl url, string product, string edition) => url;

      public static IUrl GetLocalizedHelpSystem(IUrl url, string title, string product) => url;

      public void Load(IUrl url) => Url = url;

      public void GetFeedbackSettings() { }
   }
}

namespace TELTATRO.CatapultMdiEditorApi
{
   public class ViewOpenLiveHelpPaneCommand : Command
   {
      public ViewOpenLiveHelpPaneCommand() : base("Open LiveHelp Pane") { }
   }

   public class ToolsLaunchFeedbackExplorerCommand : Command
   {
      public ToolsLaunchFeedbackExplorerCommand() : base("Launch Feedback Explorer") { }
   }
}

namespace TELTATRO.XmlTextApi
{
   public class MenuTableStyleCommand : Command
   {
      public MenuTableStyleCommand(IUrl url) : base(Path.GetFileNameWithoutExtension(url.ToString())) => Url = url;

      public IUrl Url { get; }
   }
}

namespace TELTATRO.XmlTextKit
{
   public static class BoxView
   {
      private static CatapultFullDependencyMdiEditor sEditor;

      public static Editor CurrentMainBoxView => sEditor?.ActiveMdiChild as Editor;

      public static void UpdateApplyTableStyleCommands(CatapultFullDependencyMdiEditor editor, IWin32Window owner)
      {
         sEditor = editor;
         editor.TableStyleMenu.DropDownItems.Clear();
         string folder = editor.Project?.ContentFolder + "/Resources/TableStyles";
         if (editor.Project != null && Directory.Exists(folder))
            foreach (string css in Directory.GetFiles(folder, "*.css"))
               editor.AddCommand(editor.TableStyleMenu, new MenuTableStyleCommand(new Url(css, UrlParseOptions.Default)));
      }
   }
}

namespace TELTATRO.CatapultMdiFullDependencyKit
{
   public class CatapultFullDependencyMdiEditor : Form
   {
      private readonly Command mOpenCommand = new Command("Open...");
      private readonly Command mCloseProjectCommand = new Command("Close Project");
      private IUrl mProjectUrl;
      private FileSystemWatcher mWatcher;

      public bool CanUseNotifyIcon { get; set; }
      public HelpSystem HelpViewer { get; set; }
      public CatapultProject Project { get; private set; }
      public ExecContext ExecContext { get; } = new ExecContext();
      public object SourceControlProvider { get; set; }
      internal ToolStripMenuItem TableStyleMenu { get; private set; }

      public virtual void Init()
      {
         IsMdiContainer = true;
         MdiChildActivate += delegate { UpdateLocalUI(); };
         MainMenuStrip = new MenuStrip();
         Controls.Add(MainMenuStrip);
         AddMenu("File", mOpenCommand, mCloseProjectCommand);
         AddMenu("View", new ViewOpenLiveHelpPaneCommand());
         TableStyleMenu = AddMenu("Table Style");
         BuildEndOfToolsMenuItems(AddMenu("Tools", new ToolsLaunchFeedbackExplorerCommand(), HeaderFileExporter.ExportHeaderFileCommand));
      }

      private ToolStripMenuItem AddMenu(string text, params Command[] commands)
      {
         ToolStripMenuItem menu = new ToolStripMenuItem(text);
         foreach (Command command in commands)
            AddCommand(menu, command);
         menu.DropDownOpening += delegate
         {
            foreach (ToolStripItem item in menu.DropDownItems)
            {
               CommandContext cc = new CommandContext(item.Tag as Command, true);
               item.Enabled = cc.Command == null || OnCommand(cc) && cc.Enabled;
            }
         };
         MainMenuStrip.Items.Add(menu);
         return menu;
      }

      internal void AddCommand(ToolStripMenuItem menu, Command command) =>
         menu.DropDownItems.Add(command.Text, null, delegate { OnCommand(new CommandContext(command, false)); }).Tag = command;

      public void Open(IUrl url)
      {
         if (url.HasExtensionIn("flprj"))
         {
            if (Project != null)
               CloseProject();
            LoadProject(url);
         }
         else if ((url = OpenConvertedUrl(url)) != null)
         {
            Editor editor = NewContainedEditor(url);
            editor.MdiParent = this;
            editor.OpenUrl(url);
            editor.FormClosed += delegate { UpdateLocalUI(); };
            editor.Show();
         }
         UpdateLocalUI();
      }

      protected virtual void LoadProject(IUrl url)
      {
         mProjectUrl = url;
         Project = new CatapultProject(url);
         mWatcher = new FileSystemWatcher(Project.BaseUrl.ToFileSystemPath()) { IncludeSubdirectories = true, SynchronizingObject = this };
         FileSystemEventHandler changed = (sender, e) => OnFileSystemChangedOutside(e);
         mWatcher.Changed += changed;
         mWatcher.Created += changed;
         mWatcher.Deleted += changed;
         mWatcher.EnableRaisingEvents = true;
      }

      protected virtual void CloseProject()
      {
         mWatcher.Dispose();
         Project.Close();
         Project = null;
      }

      public virtual void OnFileSystemChangedOutside(FileSystemEventArgs e) => Open(mProjectUrl);

      public virtual bool OnCommand(CommandContext cc)
      {
         if (cc.Command == mOpenCommand)
         {
            cc.Enabled = true;
            if (!cc.InUpdate)
               using (OpenFileDialog dlg = new OpenFileDialog())
                  if (dlg.ShowDialog(this) == DialogResult.OK)
                     Open(new Url(dlg.FileName, UrlParseOptions.Default));
            return true;
         }
         if (cc.Command != mCloseProjectCommand)
            return false;
         cc.Enabled = Project != null;
         if (!cc.InUpdate)
         {
            CloseProject();
            UpdateLocalUI();
         }
         return true;
      }

      protected bool OnMenuTableStyleCommand(CommandContext cc)
      {
         cc.Enabled = BoxView.CurrentMainBoxView != null;
         if (!cc.InUpdate)
            BoxView.CurrentMainBoxView.ApplyTableStyle(((MenuTableStyleCommand)cc.Command).Url);
         return true;
      }

      protected override void Dispose(bool disposing)
      {
         if (Project != null)
            CloseProject();
         base.Dispose(disposing);
      }

      protected virtual Editor NewContainedEditor(IUrl url) => new Editor();

      protected virtual IUrl OpenConvertedUrl(IUrl url) => url;

      public virtual void LoadPaneView(Pane pane) => Controls.Add(pane);

      protected virtual void BuildEndOfToolsMenuItems(ToolStripMenuItem menu) { }

      protected virtual void UpdateLocalUI() { }

      public DialogAllResult TryCheckOut(UrlList urls, CheckOutAction action) =>
         MessageBox.Show(this, "Check out " + urls[0], Text, MessageBoxButtons.OKCancel) == DialogResult.OK ? DialogAllResult.Ok : DialogAllResult.Cancel;
   }
}
