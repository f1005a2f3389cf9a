/*
 * xUnit facts that drive the editor end to end. They cover its menus, opening and closing a
 * project, and the editor chosen for each kind of file. They also cover file-system watching and
 * the picker, audio, toolbar and LiveHelp methods it exposes. Results are read back from menu
 * items, opened child forms, files written into the test folder and printed text.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Service.FeedbackExplorer.Client;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.LiveHelpFlareIntegrationKit;
using Xunit;

public class JobTests
{
   [Fact]
   public void StartShowsMenusIconHelpSystemAndToolsEndsWithASeparator() => Ui.Run((editor, folder) =>
   {
      Assert.Equal("File View Table Style Tools", string.Join(" ", editor.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text)));
      Assert.Equal(0, editor.Icon.ToBitmap().GetPixel(8, 8).A);
      Assert.Equal("resources:Flare.mchelpf/Default.mcwebhelp", editor.HelpViewer.Url.ToString());
      // Whatever the Tools menu gains after its commands, its last item must be a separator.
      Assert.IsType<ToolStripSeparator>(Ui.Menu(editor, "Tools").Last());
   }, null);

   [Fact]
   public void ProjectOpensWithItsTableStylesExportsHeadersAndCloses() => Ui.Run((editor, folder) =>
   {
      // The Table Style entry is named after a stylesheet file, Grid.css, without its extension.
      Assert.Equal("Grid", Ui.Menu(editor, "Table Style")[0].Text);
      Ui.Click(editor, "Tools", "Export Header File");
      // Export writes Main.h beside the alias file, with one #define line for each mapped name and
      // its resolved id.
      Assert.Equal(new[] { "#define A 1", "#define B 2" }, File.ReadAllLines(folder + "/Main.h"));
      Ui.Click(editor, "File", "Close Project");
      // Closing the project must also empty the Table Style menu and leave the export command
      // disabled, since no project is left to export.
      Assert.Empty(Ui.Menu(editor, "Table Style"));
      Assert.False(Ui.Item(editor, "Tools", "Export Header File").Enabled);
   });

   [Fact]
   public void EachFileKindOpensInItsEditor() => Ui.Run((editor, folder) =>
   {
      // Each file is named after the editor type expected for its extension, so the type name plus
      // the extension must give back the file name; the .txt file falls through to the plain
      // Editor.
      foreach (string kind in "IndexingSynonymEditor.flsyn CatapultBrowseSequenceTocEditor.flbrs CatapultAliasFileEditor.flali CatapultSearchFilterSetEditor.flsfs CatapultSkinEditor.flskn Editor.txt".Split(' '))
      {
         Ui.Write(folder + "/" + kind, "");
         Assert.Equal(kind, Ui.Open(editor, folder + "/" + kind).GetType().Name + Path.GetExtension(kind));
      }
      // Asked to open the synonym file as "xml", the editor must give the plain Editor class
      // instead.
      Assert.Equal(typeof(Editor), Ui.Open(editor, folder + "/IndexingSynonymEditor.flsyn", "xml").GetType());
   });

   [Fact]
   public void AudioFilesGoToTheAudioToolUnlessCheckOutIsCancelled() => Ui.Run((editor, folder) =>
   {
      string audio = folder + "/a.ecsnd";
      Ui.Write(audio, "");
      // An audio file opens no child window; it goes to the external audio tool instead.
      Assert.Null(Ui.Open(editor, audio));
      Assert.Equal("Audio tool opens " + audio, Ui.Printed);
      // Asked to open it as text, the same file does get an editor.
      Assert.NotNull(Ui.Open(editor, audio, "text"));
      // With a source control provider set, a check-out prompt comes first. Cancelling it leaves
      // the output as it was, so the audio tool is not opened a second time.
      editor.SourceControlProvider = new object();
      Ui.Answer("MessageBoxForm", DialogResult.Cancel);
      Ui.Open(editor, audio);
      Assert.Equal("Audio tool opens " + audio, Ui.Printed);
   });

   [Fact]
   public void HeaderAsAliasFileOpensTheOnlyAliasFile() => Ui.Run((editor, folder) =>
   {
      Ui.Write(folder + "/a.h", "");
      // The header is opened as an alias file, with a tag and a fragment on the request.
      editor.Open(new Url(folder + "/a.h", UrlParseOptions.Default) { OpenAs = "flali", Tag = "tag", PlainFragment = "f" });
      IUrl alias = ((Editor)editor.ActiveMdiChild).SavedUrl;
      // Main.flali is the project's only alias file, so it opens instead of the header and keeps
      // the request's tag and fragment.
      Assert.Equal("CatapultAliasFileEditor " + folder + "/Main.flali tag f", editor.ActiveMdiChild.GetType().Name + " " + alias + " " + alias.Tag + " " + alias.PlainFragment);
      Ui.Write(folder + "/Other.flali", "");
      // Once a second alias file exists the choice is ambiguous, so the header itself is opened.
      Assert.Equal(folder + "/a.h", ((Editor)Ui.Open(editor, folder + "/a.h", "flali")).SavedUrl.ToString());
   });

   [Fact]
   public void OutsideChangesReloadTheProjectButNotUnderGit() => Ui.Run((editor, folder) =>
   {
      var project = editor.Project;
      // A write under .git must not reload the project within one second, while a write under
      // Content must reload it within five; a reload shows as a new Project instance.
      Ui.Write(folder + "/.git/index", "");
      Assert.False(Ui.Pump(() => editor.Project != project, 1000));
      Ui.Write(folder + "/Content/New.htm", "");
      Assert.True(Ui.Pump(() => editor.Project != project, 5000));
   });

   [Fact]
   public void TableStyleGoesOnTheTopicTables() => Ui.Run((editor, folder) =>
   {
      // With no topic open, the style command is disabled.
      Assert.False(Ui.Item(editor, "Table Style", "Grid").Enabled);
      var topic = Ui.Open(editor, folder + "/Content/Topic.htm");
      Ui.Click(editor, "Table Style", "Grid");
      // The topic's table tag gains a style attribute pointing at the stylesheet's full path.
      Assert.Equal("<table style=\"table-style: url('" + folder + "/Content/Resources/TableStyles/Grid.css')\">", Ui.Find<TextBox>(topic).Text);
   });

   [Fact]
   public void PickScriptAndIFrameSourceGiveThePickedFile() => Ui.Run((editor, folder) =>
   {
      UrlList scripts = new UrlList();
      editor.CollectScripts(scripts);
      // Two scripts are expected from the project; b.vb is one of them, in Content.
      Assert.Equal(2, scripts.Count);
      Ui.Answer("CustomOpenFileDialog", DialogResult.OK, "b.vb");
      Assert.Equal(folder + "/Content/b.vb", editor.PickScript(null, editor).ToString());
      Ui.Answer("CustomOpenFileDialog", DialogResult.Cancel);
      // A cancelled pick gives null.
      Assert.Null(editor.PickScript(null, editor));
      Ui.Answer("CustomOpenFileDialog", DialogResult.OK, "Topic.htm");
      // IFrame sources are picked the same way, from the same Content folder.
      Assert.Equal(folder + "/Content/Topic.htm", editor.PickIFrameSource(null, editor).ToString());
   });

   [Fact]
   public void PickMovieLinkPutsTheHrefIntoTheBagOnOk() => Ui.Run((editor, folder) =>
   {
      PropertyBag bag = new PropertyBag();
      Ui.Answer("PropertiesDialog", DialogResult.OK, "a.mp4");
      // The first OK stores a.mp4 as the href; the title says Insert because the bag held no link
      // yet.
      Assert.True(editor.PickMovieLink(bag, editor));
      Assert.Equal("Insert Mimic Movie", Ui.Title);
      Ui.Answer("PropertiesDialog", DialogResult.Cancel, "b.mp4");
      // The second call finds that href and says Edit; cancelling returns false and leaves a.mp4
      // in the bag rather than b.mp4.
      Assert.False(editor.PickMovieLink(bag, editor));
      Assert.Equal("Edit Mimic Movie a.mp4", Ui.Title + " " + bag[new PropertyPath("attribute", "href")]);
   }, null);

   [Fact]
   public void RecordAudioClipCopiesAFileFromOutsideIntoContent() => Ui.Run((editor, folder) =>
   {
      // The clip is written beside the project folder, outside it, so recording must copy it into
      // Content.
      Ui.Write(folder + ".ecsnd", "");
      Ui.Answer("LinkToEchoDialog", DialogResult.OK, folder + ".ecsnd");
      IUrl copy = editor.RecordAudioClip(null, editor.Project.BaseUrl, editor.Project.ContentFolder, null, editor);
      Assert.True(copy.DoesFileExist() && copy.ToString().StartsWith(folder + "/Content/"));
      Ui.Answer("LinkToEchoDialog", DialogResult.Cancel);
      // Cancelling returns the very link it was given.
      Assert.Same(copy, editor.RecordAudioClip(copy, null, null, null, editor));
      editor.EditAudioClip(copy);
      // Editing a clip hands it to the audio tool.
      Assert.Equal("Audio tool opens " + copy, Ui.Printed);
   });

   [Fact]
   public void ConfigureToolbarGivesTheDialogValueOrTheCurrentWithoutASkin() => Ui.Run((editor, folder) =>
   {
      Ui.Answer("EditToolbarDialog", DialogResult.OK, "Print");
      // With the skin present, the dialog's choice is returned.
      Assert.Equal("Print", editor.ConfigureToolbar("", null, editor));
      File.Delete(folder + "/Project/Skins/Std.flskn");
      Ui.Answer("MessageBoxForm", DialogResult.OK);
      // Once the Std skin file is deleted, a message is shown and the current value comes back
      // unchanged.
      Assert.Equal("Email", editor.ConfigureToolbar("Email", null, editor));
   });

   [Fact]
   public void LiveHelpAndFeedbackExplorerFollowTheTargetAndTheOpenTopic() => Ui.Run((editor, folder) =>
   {
      // A random port for a local feedback server, which timeout stops after 20 seconds. The test
      // waits up to five seconds for it to accept TCP connections.
      int port = new System.Random().Next(20000, 60000);
      string target = "<CatapultTarget EnableLiveHelp=\"true\" LiveHelpKey=\"{0}\" LiveHelpServer=\"127.0.0.1:" + port + "\"/>";
      Process.Start("timeout", "20 python3 ../../../../stubs/feedback_server.py " + port);
      Assert.True(Ui.Pump(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, 5000));
      // The target enables LiveHelp against that server with key k1, and reopening the project
      // makes it read the rewritten target.
      Ui.Write(folder + "/Html.fltar", string.Format(target, "k1"));
      editor.Open(new Url(folder + "/Demo.flprj", UrlParseOptions.Default));
      var topic = Ui.Open(editor, folder + "/Content/Topic.htm");
      // The server version arrives asynchronously, so the test waits for it.
      Assert.True(Ui.Pump(() => FeedbackExplorerFile.CurrentFile.ServerVersion != null, 5000));
      // Both commands must print the same line: server, key, server version, and the topic id
      // built from the key and the open topic's file name.
      string shown = "Feedback Explorer: server 127.0.0.1:" + port + ", key k1, version 1.0-stand-in, topic " + FeedbackExplorerClient.GetTopicId("k1", null, "Topic.htm");
      Ui.Click(editor, "Tools", "Launch Feedback Explorer");
      Ui.Click(editor, "View", "Open LiveHelp Pane");
      Assert.Equal(shown + "\n" + shown, Ui.Printed);
      topic.Close();
      // Closing the topic clears the current topic.
      Assert.Null(FeedbackExplorerFile.CurrentTopic);
      // Rewriting the target while the project is open is picked up through file watching. A new
      // key replaces k1, and a target without LiveHelp clears the current file.
      Ui.Write(folder + "/Html.fltar", string.Format(target, "k2"));
      Assert.True(Ui.Pump(() => FeedbackExplorerFile.CurrentFile.LiveHelpKey == "k2", 5000));
      Ui.Write(folder + "/Html.fltar", "<CatapultTarget/>");
      Assert.True(Ui.Pump(() => FeedbackExplorerFile.CurrentFile == null, 5000));
   }, null);
}
