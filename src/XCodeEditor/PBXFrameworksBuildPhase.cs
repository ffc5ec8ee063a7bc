/*
 * A build phase subtype that adds nothing and hands its guid and dictionary to PBXBuildPhase.
 */
namespace Assets.XCodeEditor
{
	public class PBXFrameworksBuildPhase : PBXBuildPhase
	{
		#region pbxcontructors

		public PBXFrameworksBuildPhase( string guid, PBXDictionary dictionary ) : base( guid, dictionary )
		{
		}
		#endregion
	}
}
