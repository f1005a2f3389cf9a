/*
 * Main MDI editor window for this application, built on the full-dependency base editor. Init
 * loads the help system and creates the header-file exporter before the base initializes. Commands
 * go first to the exporter, then to this class's handlers, then to the base. Opening a URL can
 * pick a specialized contained editor, hand the file to an external client, or redirect to another
 * file. The provider interfaces show dialogs for scripts, iframe sources, movies, audio clips and
 * toolbars, and each local UI update copies the primary target's live-help state into the static
 * FeedbackExplorerFile properties.
 */
using System;
using System.IO;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultAliasFileEditorKit;
using TELTATRO.CatapultHeaderFileExporterKit;
using TELTATRO.CatapultMdiEditorApi;
using TELTATRO.CatapultMdiFullDependencyKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CatapultProjectUserInterfaceKit;
using TELTATRO.CatapultSearchFilterSetEditorKit;
using TELTATRO.CatapultSkinEditorKit;
using TELTATRO.CatapultTocEditorKit;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.CssEditorKit;
using TELTATRO.CssKit;
using TELTATRO.EchoFlareIntegrationKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.HelpViewerKit;
using TELTATRO.LiveHelpFlareIntegrationKit;
using TELTATRO.LiveHelpKeyKit;
using TELTATRO.MimicFlareIntegrationKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;
using Service.FeedbackExplorer.Client;

namespace TELTATRO.CatapultMdiFlareFullDependencyKit
{
   public class CatapultFlareFullDependencyMdiEditor : CatapultFullDependencyMdiEditor, IMovieLinkProvider, IAudioClipProvider, IScriptProvider, IIFrameProvider, IToolbarItemProvider
   {
      /// <summary>
      /// Created in Init with no project. OnCommand sets its Project before every command, so it
      /// always works on the project that is currently loaded.
      /// </summary>
      private HeaderFileExporter mHeaderFileExporterController;
      /// <summary>
      /// Cached feedback description of the primary target. It is rebuilt only when the target's
      /// live-help key or server changes, and it is set to null when there is no project, no
      /// target, or live help is off.
      /// </summary>
      private FeedbackExplorerFile mCurrentTargetFile;
      /// <summary>
      /// Topic path, relative to the content folder, for which the current topic id was last
      /// computed.
      /// </summary>
      private string mLastPath;
      /// <summary>
      /// Live-help key used for the last topic-id computation. Setting it to null makes the next
      /// valid topic recompute its id.
      /// </summary>
      private string mLastKey;

      /// <summary>
      /// The help system is loaded and the icon and exporter are set before base.Init runs, so base
      /// initialization can already use HelpViewer and Icon.
      /// </summary>
      public override void Init()
      {
         CanUseNotifyIcon = false;
         
         IUrl url = new Url("resources:Flare.mchelpf/Default.mcwebhelp", UrlParseOptions.Default);
         // Finds the newest help system available from the packaged default location, then takes
         // its localized variant.
         IUrl helpUrl = HelpSystem.GetLocalizedHelpSystem(HelpSystem.TryGetNewestHelpSystem(url, "Flare", "FlareStandAlone"), "TorbeTra Flare V7", "Flare");
         HelpSystem helpSystem = new HelpSystem();
         helpSystem.Load(helpUrl);
         helpSystem.GetFeedbackSettings();
         HelpViewer = helpSystem;

         Icon = ApplicationResources.Shared.GetSharedIcon(typeof(Resources), "Application.Icon");
         mHeaderFileExporterController = new HeaderFileExporter(null, this);
         
         base.Init();
      }

      protected override void LoadProject(IUrl url)
      {
         base.LoadProject(url);
         // The table-style commands are refreshed after the base load so they reflect the newly
         // loaded project.
         BoxView.UpdateApplyTableStyleCommands(this, this);
      }

      protected override void CloseProject()
      {
         base.CloseProject();
         
         // update menu commands after base call to ensure the project is unloaded 
         BoxView.UpdateApplyTableStyleCommands(this, this);
      }

      /// <summary>
      /// In the update pass this only enables the command. Otherwise it launches the client. It
      /// returns true either way, so no later handler runs.
      /// </summary>
      protected bool OnToolsLaunchFeedbackExplorerCommand(CommandContext cc)
      {
         if (cc.InUpdate)
         {
            cc.Enabled = true;
         }
         else
         {
            FeedbackExplorerClient.Launch(this);
         }
         return true;
      }
      public override bool OnCommand(CommandContext cc)
      {
         // If the exporter handles the command, it claims it and the other handlers are skipped.
         mHeaderFileExporterController.Project = Project;
         if (mHeaderFileExporterController.OnCommand(cc))
            return true;
         else if (cc.Command is ViewOpenLiveHelpPaneCommand)
            return OnViewOpenLiveHelpPaneCommand(cc);
         else if (cc.Command is ToolsLaunchFeedbackExplorerCommand)
            return OnToolsLaunchFeedbackExplorerCommand(cc);
         else if (cc.Command is MenuTableStyleCommand)
            return OnMenuTableStyleCommand(cc);
         else 
            return base.OnCommand(cc);
      }

      protected override Editor NewContainedEditor(IUrl url)
      {
         // Each branch matches when OpenAs names that file type or is empty, and the extension is
         // in that type's list. For example, a skin extension with empty OpenAs opens the skin
         // editor, but the same URL with OpenAs "xml" falls through to the base.
         if ((url.OpenAs == CatapultSynonymFile.Extension || string.IsNullOrEmpty(url.OpenAs)) && url.HasExtensionIn(CatapultSynonymFile.ExtensionList))
            return Editor.LoadEditorFrom("TELTATRO.IndexingSynonymEditorKit", "IndexingSynonymEditor");
         else if ((url.OpenAs == CatapultBrowseSequenceFile.Extension || string.IsNullOrEmpty(url.OpenAs)) 
            && url.HasExtensionIn(CatapultBrowseSequenceFile.ExtensionList))
            return new CatapultBrowseSequenceTocEditor(Project);
         else if ((url.OpenAs == CatapultAliasFile.Extension || string.IsNullOrEmpty(url.OpenAs)) && url.HasExtensionIn(CatapultAliasFile.ExtensionList))
            return new CatapultAliasFileEditor(Project);
         else if ((url.OpenAs == CatapultSearchFilterSetFile.Extension || string.IsNullOrEmpty(url.OpenAs)) 
            && url.HasExtensionIn(CatapultSearchFilterSetFile.ExtensionList))
            return new CatapultSearchFilterSetEditor(Project);
         else if ((url.OpenAs == CatapultSkinFile.Extension || string.IsNullOrEmpty(url.OpenAs)) && url.HasExtensionIn(CatapultSkinFile.ExtensionList))
            return new CatapultSkinEditor(Project);
         else
            return base.NewContainedEditor(url);
      }
      public override void LoadPaneView(Pane pane)
      {
         base.LoadPaneView(pane);
      }
      /// <summary>
      /// Returning null tells the caller the open has been fully handled here, so no editor is
      /// opened.
      /// </summary>
      protected override IUrl OpenConvertedUrl(IUrl url)
      {
         if (url.HasExtensionIn(@"ecsnd"))
         {
            // When the file is asked for as xml or text, it skips the external client and falls
            // through to the base, which opens it as raw content.
            if (url.OpenAs != @"xml" && url.OpenAs != @"text")
            {
               if (SourceControlProvider != null)
               {
                  // When source control is present, cancelling the checkout aborts the whole open.
                  if (TryCheckOut(url.ToUrlList(), CheckOutAction.CheckOutSourceControl) == DialogAllResult.Cancel)
                     return null;
               }
               EchoClient.Open(this, url);
               return null;
            }
         }
         else if (url.OpenAs == @"flali" && url.HasExtensionIn(CatapultHeaderFile.ExtensionList))
         {
            // The redirect happens only when the project has exactly one alias file. With zero or
            // several, the header file itself is opened.
            UrlList result = Project.CollectAliasFiles();
            if (result.Count == 1)
            {
               // A copy of the alias URL is used, and it keeps the caller's Tag and fragment so
               // the target position survives the redirect.
               Url newUrl = result[0].Duplicate();
               newUrl.Tag = url.Tag;
               newUrl.PlainFragment = url.PlainFragment;
               return newUrl;
            }
            else
               ((Url)url).OpenAs = null;
         }
         
         return base.OpenConvertedUrl(url);
      }

      #region Overrides
      /// <summary>
      /// With no project loaded, outside changes are ignored. Paths inside the listed metadata
      /// folders are dropped before the base sees them.
      /// </summary>
      public override void OnFileSystemChangedOutside(FileSystemEventArgs e)
      {
         if (Project == null)
            return;
         if (e.FullPath.ContainsIgnoreCase(@"\.svn\") || e.FullPath.EndsWith(@"\.svn", StringComparison.OrdinalIgnoreCase)) return;
         if (e.FullPath.ContainsIgnoreCase(@"\_svn\") || e.FullPath.EndsWith(@"\_svn", StringComparison.OrdinalIgnoreCase)) return;
         if (e.FullPath.Contains(".git")) return;
         base.OnFileSystemChangedOutside(e);
      }

      
      /// <summary>
      /// Only a separator is appended at the end of the Tools menu.
      /// </summary>
      protected override void BuildEndOfToolsMenuItems(ToolStripMenuItem menu)
      {
         Command.AddSeparatorTo(menu);
      }
      #endregion

      #region IScriptProvider Members

      /// <summary>
      /// With no project loaded, the list is left unchanged.
      /// </summary>
      public void CollectScripts(UrlList list)
      {
         if (Project == null)
            return;
         list.AddRange(Project.CollectScripts());
      }

      public IUrl PickScript(IUrl current, object owner)
      {
         if (Project == null) 
            return null;

         // The dialog is rooted at the project's file system and starts in the content folder.
         // Cancel returns null; otherwise it returns the single selected file.
         using (CustomOpenFileDialog dlg = new CustomOpenFileDialog(Project.RootRfs))
         {
            dlg.HelpSystemCSHID = @"Select_Script_File_Dialog";
            dlg.MultiSelect = false;
            dlg.Text = StringResources.Get(1, "Select Script File");
            // Filters are built as label|pattern pairs, and each later label string begins with
            // the "|" that separates it from the previous pattern.
            dlg.Filter = StringResources.Get(2, "Script Files (*.js;*.vb)|") + @"*.js;*.vb";
            dlg.Filter += StringResources.Get(3, "|JavaScript Files (*.js)|") + @"*.js";
            dlg.Filter += StringResources.Get(4, "|Visual Basic Files (*.vb)|") + @"*.vb";
            dlg.TopDirectory = Project.ContentFolder.ToRelative(Project.BaseUrl).ToFileSystemPath();
            if (dlg.Run(this) == DialogResult.Cancel)
               return null;
    
            return dlg.SelectedFile;
         }
      }

      #endregion

      #region IIFrameProvider Members

      /// <summary>
      /// Works like PickScript, but offers only topic HTML extensions. It returns null with no
      /// project or on cancel.
      /// </summary>
      public IUrl PickIFrameSource(IUrl current, object owner)
      {        
         if (Project == null)
            return null;

         using (CustomOpenFileDialog dlg = new CustomOpenFileDialog(Project.RootRfs))
         {
            dlg.HelpSystemCSHID = @"Select_IFrame_Source_File_Dialog";
            dlg.MultiSelect = false;
            dlg.Text = StringResources.Get(8, "Select iframe Source");
            dlg.AddFilterExtensionList(StringResources.Get(9,"Topic Files"), CatapultTopicFile.HtmlExtensionList);
            dlg.TopDirectory = Project.ContentFolder.ToRelative(Project.BaseUrl).ToFileSystemPath();
            if (dlg.Run(this) == DialogResult.Cancel)
               return null;
            return dlg.SelectedFile;
         }
      }

      #endregion

      #region IMovieLinkProvider Members

      public bool PickMovieLink(PropertyBag propertyBag, object owner)
      {
         // owner must be a Control or this cast throws. Returning false leaves the property bag
         // unchanged.
         if (!MimicClient.TestIfMimicInstalled((Control)owner))
            return false;

         using (PropertiesDialog dlg = new PropertiesDialog())
         {
            dlg.HelpSystemCSHID = "Edit_Mimic_Movie_Dialog";
            dlg.PropertyBag = propertyBag;
            // The dialog does not apply its changes itself. On OK, this method copies
            // NewPropertyBag into the caller's bag instead.
            dlg.RunOperationOnAccept = false;
            dlg.RememberLastTab = false;
            // An existing href attribute means a movie is already linked, so the title reads Edit
            // rather than Insert.
            if (propertyBag[new PropertyPath("attribute", "href")] != null)
               dlg.Text = StringResources.Get(6, "Edit Mimic Movie");
            else
               dlg.Text = StringResources.Get(7, "Insert Mimic Movie");
            dlg.AddPage(new LinkToMimicMovieDialog());
            dlg.AddPage(new MediaPositionDialogPage());
            dlg.AddPage(new BordersDialogPage());
            dlg.AddPage(new BackgroundDialogPage(null));
            if (dlg.Run(owner as IWin32Window) != DialogResult.OK)
               return false;
            propertyBag.Include(dlg.NewPropertyBag);
         }
            
         return true;
      }
      #endregion

      #region IAudioClipProvider Members
      /// <summary>
      /// Returns currentLink unchanged if the client is not installed or the dialog is cancelled.
      /// Otherwise the chosen clip is copied into project content at the location derived from the
      /// project base URL, and the copy's URL is returned.
      /// </summary>
      public IUrl RecordAudioClip(IUrl currentLink, IUrl baseFolder, IUrl startFolder, PropertyBag props, object owner)
      {
         if (!EchoClient.TestIfEchoInstalled((Control)owner))
            return currentLink;
         using (LinkToEchoDialog dlg = new LinkToEchoDialog())
         {
            dlg.RootFolder = baseFolder;
            dlg.DefaultFolder = startFolder;
            dlg.ApiBag = props;
            if (currentLink != null)
            {
               dlg.SourceUrl = currentLink;
            }
            if (dlg.Run(owner as IWin32Window) == DialogResult.Cancel)
               return currentLink;
            IUrl url = dlg.GetSelectedUrl();

            // Works out where the external file should go inside the project before it is copied
            // there.
            IUrl projUrl = CatapultProject.GetProjectFileForExternalSourceFile(Project.BaseUrl, url);

            return new CopyToProjectController(this, Project).CopyToProjectContent(url, projUrl, owner);
         }
      }

      /// <summary>
      /// Opens the existing clip directly in the external client, with no dialog.
      /// </summary>
      public void EditAudioClip(IUrl currentLink)
      {
         EchoClient.Open(this, currentLink);
      }
      #endregion

      #region IToolbarItemProvider Members

      /// <summary>
      /// Needs a loaded project. If the default skin is missing or its file does not exist, it
      /// reports the message and returns current unchanged; a cancelled dialog also returns
      /// current.
      /// </summary>
      public string ConfigureToolbar(string current, PropertyBag props, object owner)
      {
         IUrl url = Project.GetDefaultSkinUrl();
         if (url == null || !url.DoesFileExist())
         {
            UA.Format(StringResources.Get(5, "The primary target does not have an associated skin"));
            UA.ReportException();
            return current;
         }
         using (EditToolbarDialog dlg = new EditToolbarDialog())
         {
            dlg.SkinUrl = url;
            dlg.CurrentValue = current;
            if (dlg.Run(owner as IWin32Window) == DialogResult.Cancel)
               return current;
            return dlg.CurrentValue;
         }
      }

      #endregion

      /// <summary>
      /// Live help is synced before the base UI update, so the UI the base refreshes can use the
      /// new feedback state.
      /// </summary>
      protected override void UpdateLocalUI()
      {
         UpdateLiveHelp();
         
         base.UpdateLocalUI();
      }

      /// <summary>
      /// There are three early exits: no project, no primary target, or live help turned off. Each
      /// one clears both the cached file and the static current file.
      /// </summary>
      protected void UpdateLiveHelp()
      {
         if (Project == null)
         {
            mCurrentTargetFile = null;
            FeedbackExplorerFile.CurrentFile = null;
            return;
         }

         IUrl primaryTarget = Project.GetPrimaryTargetUrl();
         if (primaryTarget == null)
         {
            mCurrentTargetFile = null;
            FeedbackExplorerFile.CurrentFile = null;
            return;
         }
         CatapultTargetFile file = Project.TryLoadPrimaryTarget();
         if (file == null || !file.EnableLiveHelp)
         {
            mCurrentTargetFile = null;
            FeedbackExplorerFile.CurrentFile = null;
            return;
         }
         // A cached file is reused unless its key or server differs from the target's; a change
         // forces a rebuild and a new version query.
         if (mCurrentTargetFile != null)
         {
            // see if this info needs to be changed
            if (mCurrentTargetFile.LiveHelpKey != file.LiveHelpKey || mCurrentTargetFile.LiveHelpServer != file.LiveHelpServer)
            {
               // clear so that the version gets updated
               mCurrentTargetFile = null;
            }
         }
         if (mCurrentTargetFile == null)
         {
            mCurrentTargetFile = new FeedbackExplorerFile();
            mCurrentTargetFile.LiveHelpKey = file.LiveHelpKey;
            mCurrentTargetFile.LiveHelpServer = file.LiveHelpServer;

            // The background worker asks the target's feedback server root for public settings,
            // using the encoded live-help key. The result arrives in the completion handler.
            GetTargetPublicSettingsCustomBackgroundWorker worker = new GetTargetPublicSettingsCustomBackgroundWorker(ExecContext, 
               FeedbackExplorerFile.CreateFeedbackExplorerRoot(file.LiveHelpServer), new LiveHelpOutputEncryptedId(file.LiveHelpKey, null).Encoded);
            
            worker.RunWorkerCompleted += (d, e) =>
                                            {
                                               // A target file that has been unloaded while the
                                               // worker ran gets no update, nor does a cleared feedback file.
                                               if (file.Document == null)
                                                  return;
                                               // The version is stored only if the worker's URL
                                               // still equals the target's server root.
                                               if (mCurrentTargetFile != null && FeedbackExplorerFile.CreateFeedbackExplorerRoot(file.LiveHelpServer).Equals(worker.Url))
                                                  mCurrentTargetFile.ServerVersion = worker.Version;
                                            };
            worker.RunWorkerAsync();
         }
         
         // Topic tracking runs only when a main view is open, live help is active and a key is
         // set.
         bool openFileIsValid = false;
         if (BoxView.CurrentMainBoxView != null && mCurrentTargetFile != null && mCurrentTargetFile.LiveHelpKey != null)
         {
            IUrl url = BoxView.CurrentMainBoxView.SavedUrl;
            if (url != null && url.HasExtensionIn(CatapultTopicFile.ExtensionList))
            {
               // The topic path is taken relative to the content folder. The id is recomputed only
               // when this path or the key differs from the last pair; reopening the same topic
               // reuses the current topic id.
               url = url.ToRelative(Project.ContentFolder);
               openFileIsValid = true;
               if (mCurrentTargetFile.LiveHelpKey != mLastKey || url.ToString() != mLastPath)
               {
                  string topicId = FeedbackExplorerClient.GetTopicId(mCurrentTargetFile.LiveHelpKey, null, url.ToString());
                  mLastKey = mCurrentTargetFile.LiveHelpKey;
                  mLastPath = url.ToString();
                  FeedbackExplorerFile.CurrentTopic = topicId;
               }
            }
         }

         // Without a valid topic, the current topic is cleared. Clearing mLastKey forces a
         // recompute when a topic becomes valid again.
         if (!openFileIsValid)
         {
            mLastKey = null;
            FeedbackExplorerFile.CurrentTopic = null;
         }
         // The file is published even when it is null, so consumers see the same state as this
         // editor.
         FeedbackExplorerFile.CurrentFile = mCurrentTargetFile;
      }

      /// <summary>
      /// In the update pass this only enables the command. Otherwise it launches the feedback
      /// client. It always reports the command as handled.
      /// </summary>
      protected bool OnViewOpenLiveHelpPaneCommand(CommandContext cc)
      {
         if (cc.InUpdate)
         {
            cc.Enabled = true;
         }
         else
         {
            FeedbackExplorerClient.Launch(this);
         }

         return true;
      }
   }
}
