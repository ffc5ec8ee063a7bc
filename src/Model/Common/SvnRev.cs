/*
 * An assembly-level attribute holds revision and build details, which Initialize reads once into
 * static properties for display and logging. Initialize must run before Current, Warn, String or
 * ShortString are read, and until then they hold null or false.
 */
using System;
using System.Reflection;
using Assets.Model.Common.Logging;
using Assets.Dependencies.Logging;

namespace Assets.Model.Common
{
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false)]
	public class SvnRev : Attribute
	{
		public static SvnRev Current { get; private set; }
		public static bool Warn { get; private set; }
		public static string String { get; private set; }
		public static string ShortString { get; private set; }

		public long Revision;
		public string RevisionTime;
		public string BuildTime;
		public string UpdateRevRange;
		public bool LocalModifications;
		public bool MixedUpdateRevFound;

		public static void Initialize()
		{
			// Scans every loaded assembly and keeps the attribute from the first one that carries
			// it, ignoring any later ones.
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var assembly in assemblies)
			{
				var attributes = assembly.GetCustomAttributes(typeof(SvnRev), false);
				if (attributes.Length > 0)
				{
					Current = (SvnRev) attributes[0];
					break;
				}
			}

			// Warn is raised when no attribute is found, or when the build is marked as having
			// local modifications or mixed update revisions.
			Warn = Current == null || Current.LocalModifications || Current.MixedUpdateRevFound;
			if (Current == null)
			{
				String = "SVN REVISION IS NOT FOUND (use SvnRev.cs.tmpl with project pre-build event)\r\n";
				Log.Warn(String);
				ShortString = "??";
				return;
			}

			var revString = "Code SVN rev.: " + Current.Revision + "\r\n";
			var revRevString = "Rev. time: " + Current.RevisionTime + "\r\n";
			var buildString = "Build time: " + Current.BuildTime + "\r\n";
			// Suffixes flag the build state. Revision 1234 with both flags set gives ShortString
			// "1234mu", and String gains both warning lines after the revision line.
			var shortRev = Current.Revision.ToString();
			if (Current.LocalModifications)
			{
				revString += "LOCAL CODE MODIFICATIONS WERE FOUND!\r\n";
				shortRev += "m";
			}
			if (Current.MixedUpdateRevFound)
			{
				revString += "MIXED UPDATE REVISIONS FOUND " + Current.UpdateRevRange + "\r\n";
				shortRev += "u";
			}

			// String holds the revision line with any warnings, then the revision time, then the
			// build time, each ending in CRLF.
			String = revString + revRevString + buildString;
			ShortString = shortRev;
			Log.Info(String);
		}

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
