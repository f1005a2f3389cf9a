// Stand-in for the TELTATRO project kits: project, header export, copies, file kind editors.
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultProjectKit
{
   public static class CatapultAliasFile { public const string Extension = "flali", ExtensionList = "flali"; }
   public static class CatapultSynonymFile { public const string Extension = "flsyn", ExtensionList = "flsyn"; }
   public static class CatapultBrowseSequenceFile { public const string Extension = "flbrs", ExtensionList = "flbrs"; }
   public static class CatapultSearchFilterSetFile { public const string Extension = "flsfs", ExtensionList = "flsfs"; }
   public static class CatapultSkinFile { public const string Extension = "flskn", ExtensionList = "flskn"; }
   public static class CatapultHeaderFile { public const string ExtensionList = "h;hh"; }
   public static class CatapultTopicFile { public const string ExtensionList = "htm;html", HtmlExtensionList = "htm;html"; }

   public class CatapultTargetFile
   {
      private readonly XmlElement mRoot;

      public CatapultTargetFile(IUrl url)
      {
         Document = new XmlDocument();
         Document.Load(url.ToFileSystemPath());
         mRoot = Document.DocumentElement;
      }

      /// <summary>The loaded XML; null once the project is closed.</summary>
      public XmlDocument Document { get; internal set; }
      public bool EnableLiveHelp => mRoot.GetAttribute("EnableLiveHelp") == "true";
      public string LiveHelpKey => mRoot.GetAttribute("LiveHelpKey");
      public string LiveHelpServer => mRoot.GetAttribute("LiveHelpServer");
      public string Skin => mRoot.GetAttribute("Skin");
   }

   public class CatapultProject
   {
      private readonly IUrl mProjectFile;
      private CatapultTargetFile mPrimaryTarget;

      public CatapultProject(IUrl projectFile)
      {
         mProjectFile = projectFile;
         BaseUrl = new Url(Path.GetDirectoryName(projectFile.ToFileSystemPath()), UrlParseOptions.Default);
         ContentFolder = GetProjectFile(BaseUrl, "Content");
      }

      public IUrl BaseUrl { get; }
      public IUrl ContentFolder { get; }
      public IUrl RootRfs => BaseUrl;

      private static Url GetProjectFile(IUrl baseUrl, string path) => new Url(baseUrl + "/" + path, UrlParseOptions.Default);

      private static UrlList Collect(IUrl folder, params string[] patterns)
      {
         UrlList list = new UrlList();
         foreach (string pattern in patterns)
            list.AddRange(Directory.GetFiles(folder.ToFileSystemPath(), pattern, SearchOption.AllDirectories).Select(f => new Url(f, UrlParseOptions.Default)));
         return list;
      }

      public UrlList CollectAliasFiles() => Collect(BaseUrl, "*.flali");

      public UrlList CollectScripts() => Collect(ContentFolder, "*.js", "*.vb");

      public IUrl GetPrimaryTargetUrl()
      {
         XmlDocument project = new XmlDocument();
         project.Load(mProjectFile.ToFileSystemPath());
         string target = project.DocumentElement.GetAttribute("PrimaryTarget");
         return target == "" ? null : GetProjectFile(BaseUrl, target);
      }

      public CatapultTargetFile TryLoadPrimaryTarget()
      {
         IUrl url = GetPrimaryTargetUrl();
         if (mPrimaryTarget == null && url != null && url.DoesFileExist())
            mPrimaryTarget = new CatapultTargetFile(url);
         return mPrimaryTarget;
      }

      public IUrl GetDefaultSkinUrl()
      {
         string skin = TryLoadPrimaryTarget()?.Skin;
         return string.IsNullOrEmpty(skin) ? null : GetProjectFile(BaseUrl, "Project/Skins/" + skin + ".flskn");
      }

      public void Close()
      {
         if (mPrimaryTarget != null)
            mPrimaryTarget.Document = null;
      }

      public static IUrl GetProjectFileForExternalSourceFile(IUrl baseUrl, IUrl file) =>
         GetProjectFile(baseUrl, "Content/" + Path.GetFileName(file.ToFileSystemPath()));
   }
}

namespace TELTATRO.CatapultHeaderFileExporterKit
{
   public class HeaderFileExporter
   {
      public static readonly Command ExportHeaderFileCommand = new Command("Export Header File");

      public HeaderFileExporter(CatapultProject project, IWin32Window owner) => Project = project;

      public CatapultProject Project { get; set; }

      public bool OnCommand(CommandContext cc)
      {
         if (cc.Command != ExportHeaderFileCommand)
            return false;
         cc.Enabled = Project != null;
         if (!cc.InUpdate)
         {
            foreach (Url alias in Project.CollectAliasFiles())
            {
               XmlDocument document = new XmlDocument();
               document.Load(alias.ToFileSystemPath());
               File.WriteAllLines(Path.ChangeExtension(alias.ToFileSystemPath(), "h"), document.GetElementsByTagName("Map").Cast<XmlElement>()
                  .Select(map => "#define " + map.GetAttribute("Name") + " " + map.GetAttribute("ResolvedId")));
            }
         }
         return true;
      }
   }
}

namespace TELTATRO.CatapultProjectUserInterfaceKit
{
   public class CopyToProjectController
   {
      private readonly CatapultProject mProject;

      public CopyToProjectController(IWin32Window owner, CatapultProject project) => mProject = project;

      public IUrl CopyToProjectContent(IUrl url, IUrl projUrl, object owner)
      {
         if (url.ToRelative(mProject.ContentFolder) != url)
            return url;
         File.Copy(url.ToFileSystemPath(), projUrl.ToFileSystemPath(), true);
         return projUrl;
      }
   }
}

namespace TELTATRO.CatapultAliasFileEditorKit
{
   public class CatapultAliasFileEditor : Editor { public CatapultAliasFileEditor(CatapultProject project) { } }
}

namespace TELTATRO.CatapultTocEditorKit
{
   public class CatapultBrowseSequenceTocEditor : Editor { public CatapultBrowseSequenceTocEditor(CatapultProject project) { } }
}

namespace TELTATRO.CatapultSearchFilterSetEditorKit
{
   public class CatapultSearchFilterSetEditor : Editor { public CatapultSearchFilterSetEditor(CatapultProject project) { } }
}

namespace TELTATRO.IndexingSynonymEditorKit
{
   public class IndexingSynonymEditor : Editor { }
}

namespace TELTATRO.CatapultSkinEditorKit
{
   public class CatapultSkinEditor : Editor { public CatapultSkinEditor(CatapultProject project) { } }

   public class EditToolbarDialog : ChoiceDialog
   {
      public IUrl SkinUrl { get; set; }

      public string CurrentValue
      {
         get => mChoice.Text;
         set => mChoice.Text = value;
      }

      protected override void Prepare()
      {
         XmlDocument skin = new XmlDocument();
         skin.Load(SkinUrl.ToFileSystemPath());
         foreach (XmlElement item in skin.SelectNodes("//Toolbar/Item"))
            mChoice.Items.Add(item.GetAttribute("Name"));
      }
   }
}
