namespace Refractored.FabControl
{
    /// <summary>
    /// Button sizes Normal and Mini
    /// </summary>
    public enum FloatingActionButtonSize
    {
        /// <summary>
        /// Explicit values keep numeric mappings stable.
        /// </summary>
        Normal=0,
        Mini=1
    }
}
