/*
 * Empty type used only as the anchor for looking up the shared application icon.
 */
using System.Resources;
using TELTATRO.AppKit;

namespace TELTATRO.CatapultMdiFlareFullDependencyKit
{
	public class Resources
	{
	}
}
