namespace LorbeRo.Droid
{
    /// <summary>
    /// The app's state as the push code needs it; MainApplication counts the activities.
    /// </summary>
    public static class GlobalSettings
    {
        internal static int ActivitiesCount;
        internal static int StartedActivitiesCount;

        /// <summary>
        /// True while an activity of the app exists, even in the background.
        /// </summary>
        public static bool IsAppActive
        {
            get { return ActivitiesCount > 0; }
        }

        /// <summary>
        /// True while an activity of the app is visible.
        /// </summary>
        public static bool getIsAppForeground()
        {
            return StartedActivitiesCount > 0;
        }
    }
}
