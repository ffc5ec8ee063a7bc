/*
 * A build phase subtype that adds nothing and hands its guid and dictionary to PBXBuildPhase.
 */
namespace Assets.XCodeEditor
{
	public class PBXResourcesBuildPhase : PBXBuildPhase
	{
		#region pbxcontructors

		public PBXResourcesBuildPhase( string guid, PBXDictionary dictionary ) : base( guid, dictionary )
		{
		}
		#endregion
	}
}
