/*
 * Binds string lookups to this assembly by passing the StringResources type to StringManager. Each
 * lookup takes a numeric id together with text.
 */
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultMdiFlareFullDependencyKit
{
	abstract class StringResources : StringManager
	{
		public static string Get(int id, string s)
		{
			return Get(typeof(StringResources), id, s);
		}
		public static string Get(StringList langs, int id, string s)
		{
			return Get(langs, typeof(StringResources), id, s);
		}
		public static string GetSL(int id, string s)
		{
			return StringManager.GetSL(typeof(StringResources), id, s);
		}
	}
}
