// Stand-in for the TELTATRO dialogs, movie and audio tools, LiveHelp kits and Feedback Explorer.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.LiveHelpFlareIntegrationKit;

namespace TELTATRO.FileBrowserKit
{
   public class CustomOpenFileDialog : ChoiceDialog
   {
      private readonly IUrl mRoot;

      public CustomOpenFileDialog(IUrl root) => mRoot = root;

      public bool MultiSelect { get; set; }
      public string Filter { get; set; }
      public string TopDirectory { get; set; }
      public IUrl SelectedFile => new Url(Path.Combine(mRoot.ToFileSystemPath(), TopDirectory, mChoice.Text), UrlParseOptions.Default);

      public void AddFilterExtensionList(string label, string list)
      {
         Filter = (Filter == null ? "" : Filter + "|") + label + "|*." + list.Replace(";", ";*.");
      }

      protected override void Prepare()
      {
         string folder = Path.Combine(mRoot.ToFileSystemPath(), TopDirectory);
         foreach (string pattern in Filter.Split('|')[1].Split(';'))
            foreach (string file in Directory.GetFiles(folder, pattern, SearchOption.AllDirectories))
               mChoice.Items.Add(file.Substring(folder.Length + 1));
      }
   }
}

namespace TELTATRO.CssEditorKit
{
   public class PropertyPage : UserControl
   {
      public virtual void Edit(PropertyBag bag) { }
   }

   public class MediaPositionDialogPage : PropertyPage { }

   public class BordersDialogPage : PropertyPage { }

   public class BackgroundDialogPage : PropertyPage { public BackgroundDialogPage(object context) { } }

   public class PropertiesDialog : ChoiceDialog
   {
      private readonly TabControl mTabs = new TabControl { Dock = DockStyle.Fill };

      public PropertiesDialog()
      {
         Controls.Remove(mChoice);
         Controls.Add(mTabs);
         mTabs.BringToFront();
      }

      public PropertyBag PropertyBag { get; set; }
      public bool RunOperationOnAccept { get; set; }
      public bool RememberLastTab { get; set; }
      public PropertyBag NewPropertyBag { get; } = new PropertyBag();

      public void AddPage(PropertyPage page)
      {
         mTabs.TabPages.Add(page.GetType().Name);
         mTabs.TabPages[mTabs.TabPages.Count - 1].Controls.Add(page);
      }

      protected override void Prepare()
      {
         NewPropertyBag.Include(PropertyBag);
         foreach (TabPage tab in mTabs.TabPages)
            ((PropertyPage)tab.Controls[0]).Edit(NewPropertyBag);
      }
   }
}

namespace TELTATRO.MimicFlareIntegrationKit
{
   public static class MimicClient
   {
      public static bool TestIfMimicInstalled(Control owner) => true;
   }

   public class LinkToMimicMovieDialog : PropertyPage
   {
      private readonly TextBox mMovie = new TextBox { Dock = DockStyle.Top };

      public LinkToMimicMovieDialog() => Controls.Add(mMovie);

      public override void Edit(PropertyBag bag)
      {
         PropertyPath href = new PropertyPath("attribute", "href");
         mMovie.Text = bag[href];
         mMovie.TextChanged += delegate { bag[href] = mMovie.Text; };
      }
   }
}

namespace TELTATRO.EchoFlareIntegrationKit
{
   public static class EchoClient
   {
      public static bool TestIfEchoInstalled(Control owner) => true;

      public static void Open(IWin32Window owner, IUrl url) => Console.WriteLine("Audio tool opens " + url);
   }

   public class LinkToEchoDialog : ChoiceDialog
   {
      public IUrl RootFolder { get; set; }
      public IUrl DefaultFolder { get; set; }
      public PropertyBag ApiBag { get; set; }
      public IUrl SourceUrl { get; set; }

      protected override void Prepare() => mChoice.Text = SourceUrl?.ToString();

      public IUrl GetSelectedUrl() => new Url(Path.Combine(RootFolder.ToFileSystemPath(), mChoice.Text), UrlParseOptions.Default);
   }
}

namespace TELTATRO.LiveHelpKeyKit
{
   public class LiveHelpOutputEncryptedId
   {
      public LiveHelpOutputEncryptedId(string key, string output) => Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(key + "|" + output));

      public string Encoded { get; }
   }
}

namespace TELTATRO.LiveHelpFlareIntegrationKit
{
   public class FeedbackExplorerFile
   {
      public static FeedbackExplorerFile CurrentFile { get; set; }
      public static string CurrentTopic { get; set; }

      public string LiveHelpKey { get; set; }
      public string LiveHelpServer { get; set; }
      public string ServerVersion { get; set; }

      public static string CreateFeedbackExplorerRoot(string server) => "http://" + server + "/";
   }
}

namespace Service.FeedbackExplorer.Client
{
   public static class FeedbackExplorerClient
   {
      public static void Launch(IWin32Window owner)
      {
         FeedbackExplorerFile file = FeedbackExplorerFile.CurrentFile ?? new FeedbackExplorerFile();
         Console.WriteLine("Feedback Explorer: server {0}, key {1}, version {2}, topic {3}", file.LiveHelpServer, file.LiveHelpKey, file.ServerVersion, FeedbackExplorerFile.CurrentTopic);
      }

      public static string GetTopicId(string key, string output, string path) => Convert.ToBase64String(Encoding.UTF8.GetBytes(key + "|" + output + "|" + path));
   }

   public class GetTargetPublicSettingsCustomBackgroundWorker : BackgroundWorker
   {
      public GetTargetPublicSettingsCustomBackgroundWorker(ExecContext context, string root, string encodedId)
      {
         Url = root;
         DoWork += delegate
         {
            try
            {
               using (WebClient client = new WebClient())
                  Version = client.DownloadString(root + "TargetPublicSettings?id=" + Uri.EscapeDataString(encodedId));
            }
            catch (WebException) { }
         };
      }

      public string Url { get; }
      public string Version { get; private set; }
   }
}
