/*
 * Test helpers that build a throwaway project folder, start the editor on it through Program.Start
 * and drive it from tests. Run writes the files, captures console output for Printed, shows the
 * editor, lets messages run briefly, then passes editor and folder to the test and disposes the
 * editor afterwards. Answer watches for a dialog on a timer so that a modal call made by the test
 * can be answered.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.CatapultMdiFlareFullDependencyKit;
using TELTATRO.CoreKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs tests on the editor as Program starts it.</summary>
static class Ui
{
   /// <summary>
   /// Set by Answer to the caption of the dialog it answered.
   /// </summary>
   public static string Title;
   private static StringWriter sPrinted;

   /// <summary>
   /// Only usable after Run has set sPrinted.
   /// </summary>
   public static string Printed => sPrinted.ToString().Trim();

   public static void Run(Action<CatapultFlareFullDependencyMdiEditor, string> test, string target = "<CatapultTarget Skin=\"Std\"/>")
   {
      // A new GUID gives each run its own folder.
      string folder = Path.GetTempPath() + Guid.NewGuid();
      Write(folder + "/Demo.flprj", "<CatapultProject PrimaryTarget=\"Html.fltar\"/>");
      Write(folder + "/Html.fltar", target);
      Write(folder + "/Project/Skins/Std.flskn", "<CatapultSkin/>");
      Write(folder + "/Main.flali", "<CatapultAliasFile><Map Name=\"A\" ResolvedId=\"1\"/><Map Name=\"B\" ResolvedId=\"2\"/></CatapultAliasFile>");
      Write(folder + "/Content/Topic.htm", "<table>");
      Write(folder + "/Content/a.js", "");
      Write(folder + "/Content/b.vb", "");
      Write(folder + "/Content/Resources/TableStyles/Grid.css", "");
      Console.SetOut(sPrinted = new StringWriter());
      // A null target starts the editor with no project argument.
      using (var editor = Program.Start(target == null ? new string[0] : new[] { folder + "/Demo.flprj" }))
      {
         editor.Show();
         // The condition never holds, so messages are pumped for the full 200 ms.
         Pump(() => false, 200);
         test(editor, folder);
      }
   }

   public static void Write(string file, string text)
   {
      Directory.CreateDirectory(Path.GetDirectoryName(file));
      File.WriteAllText(file, text);
   }

   public static Form Open(CatapultFlareFullDependencyMdiEditor editor, string path, string openAs = null)
   {
      editor.Open(new Url(path, UrlParseOptions.Default) { OpenAs = openAs });
      return editor.ActiveMdiChild;
   }

   public static ToolStripItem[] Menu(Form editor, string menu)
   {
      var owner = editor.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == menu);
      // Opening the dropdown raises its opening events, so handlers that fill or update items run
      // before the items are read.
      owner.ShowDropDown();
      owner.HideDropDown();
      return owner.DropDownItems.Cast<ToolStripItem>().ToArray();
   }

   public static ToolStripItem Item(Form editor, string menu, string item) => Menu(editor, menu).Single(i => i.Text == item);

   public static void Click(Form editor, string menu, string item) => Item(editor, menu, item).PerformClick();

   public static bool Pump(Func<bool> until, int milliseconds)
   {
      DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
      while (!until() && DateTime.Now < end)
         Application.DoEvents();
      // Checked again so that the result also holds at timeout.
      return until();
   }

   public static void Answer(string type, DialogResult result, string text = null)
   {
      // A Forms timer ticks on the UI thread, so it still fires while a modal dialog runs its own
      // loop; it polls every 100 ms until the dialog appears.
      Timer timer = new Timer { Interval = 100 };
      timer.Tick += delegate
      {
         Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == type);
         if (dialog == null)
            return;
         timer.Dispose();
         Title = dialog.Text;
         if (text != null)
            ((Control)Find<ComboBox>(dialog) ?? Find<TextBox>(dialog)).Text = text;
         dialog.DialogResult = result;
      };
      timer.Start();
   }

   /// <summary>
   /// Direct children are searched first, then each child's subtree in order.
   /// </summary>
   public static T Find<T>(Control control) where T : Control =>
      control.Controls.OfType<T>().FirstOrDefault() ?? control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
}
