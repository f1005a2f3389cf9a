// Stand-in for the TELTATRO CoreKit, CssKit and CommonInterfacesKit.
using System;
using System.Collections.Generic;
using System.IO;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;

namespace TELTATRO.CoreKit
{
   public enum UrlParseOptions { Default }

   public class UrlList : List<Url> { }

   public class StringList : List<string> { }

   public interface IUrl
   {
      string OpenAs { get; }
      object Tag { get; }
      string PlainFragment { get; }
      bool HasExtensionIn(string list);
      UrlList ToUrlList();
      IUrl ToRelative(IUrl folder);
      string ToFileSystemPath();
      bool DoesFileExist();
   }

   public class Url : IUrl
   {
      private readonly string mPath;

      public Url(string path, UrlParseOptions options) => mPath = path.Replace('\\', '/');

      public string OpenAs { get; set; }
      public object Tag { get; set; }
      public string PlainFragment { get; set; }

      public bool HasExtensionIn(string list) =>
         Array.Exists(list.Split(';'), e => e.Equals(Path.GetExtension(mPath).TrimStart('.'), StringComparison.OrdinalIgnoreCase));

      public UrlList ToUrlList() => new UrlList { this };

      public IUrl ToRelative(IUrl folder) =>
         mPath.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase) ? new Url(mPath.Substring(folder.ToString().Length + 1), UrlParseOptions.Default) : this;

      public string ToFileSystemPath() => mPath.Replace('/', Path.DirectorySeparatorChar);

      public bool DoesFileExist() => File.Exists(ToFileSystemPath());

      public Url Duplicate() => (Url)MemberwiseClone();

      public override string ToString() => mPath;
   }

   /// <summary>Localized strings: no translations ship, so each gives its fallback text.</summary>
   public class StringManager
   {
      public static string Get(Type type, int id, string s) => s;

      public static string Get(StringList langs, Type type, int id, string s) => s;

      public static string GetSL(Type type, int id, string s) => s;
   }

   public static class StringExtensions
   {
      public static bool ContainsIgnoreCase(this string s, string value) => s.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
   }
}

namespace TELTATRO.CssKit
{
   public class PropertyPath
   {
      public PropertyPath(string kind, string name) => Key = kind + "/" + name;

      public string Key { get; }
   }

   public class PropertyBag : Dictionary<string, string>
   {
      public string this[PropertyPath path]
      {
         get => TryGetValue(path.Key, out string value) ? value : null;
         set => this[path.Key] = value;
      }

      public void Include(PropertyBag bag)
      {
         foreach (KeyValuePair<string, string> pair in bag)
            this[pair.Key] = pair.Value;
      }
   }
}

namespace TELTATRO.CommonInterfacesKit
{
   public interface IScriptProvider
   {
      void CollectScripts(UrlList list);
      IUrl PickScript(IUrl current, object owner);
   }

   public interface IIFrameProvider { IUrl PickIFrameSource(IUrl current, object owner); }

   public interface IMovieLinkProvider { bool PickMovieLink(PropertyBag propertyBag, object owner); }

   public interface IAudioClipProvider
   {
      IUrl RecordAudioClip(IUrl currentLink, IUrl baseFolder, IUrl startFolder, PropertyBag props, object owner);
      void EditAudioClip(IUrl currentLink);
   }

   public interface IToolbarItemProvider { string ConfigureToolbar(string current, PropertyBag props, object owner); }
}
