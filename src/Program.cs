/*
 * Builds the MDI editor, initializes it, opens each command-line argument and runs it as the main
 * form until it closes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultMdiFlareFullDependencyKit
{
   public static class Program
   {
      /// <summary>
      /// Windows Forms needs a single-threaded apartment on its UI thread.
      /// </summary>
      [STAThread]
      public static void Main(string[] args) => Application.Run(Start(args));

      /// <summary>Creates and starts the editor, with the files opened.</summary>
      public static CatapultFlareFullDependencyMdiEditor Start(string[] args)
      {
         CatapultFlareFullDependencyMdiEditor editor = new CatapultFlareFullDependencyMdiEditor();
         editor.Init();
         foreach (string arg in args)
            editor.Open(new Url(Path.GetFullPath(arg), UrlParseOptions.Default));
         return editor;
      }
   }
}
