namespace Assets.XCodeEditor
{
    public enum TreeEnum
    {
        /// <summary>
        /// Source tree setting for a file reference in the Xcode project.
        /// </summary>
        ABSOLUTE, // For absolute paths
        GROUP, // For paths relative to parent ( default ) 
        BUILT_PRODUCTS_DIR, // Relative to build dir
        DEVELOPER_DIR, // Relative to developer dir - ( /Developer for Xcode > 4.3 )
        SDKROOT, // Relative to SDK - ( $(DEVELOPER_DIR)/Platforms/iPhoneOS.platform/Developer/SDKs/iPhoneOS4.3.sdk ) e.g /Applications/Xcode.app/Contents/Developer/Platforms/iPhoneSimulator.platform/Developer/SDKs/iPhoneSimulator5.0.sdk
        SOURCE_ROOT // Relative to project
    }

}
