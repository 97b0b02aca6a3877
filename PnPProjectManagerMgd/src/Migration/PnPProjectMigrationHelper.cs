using System;

namespace Autodesk.ZenlaTro.ProjectManager.Migration
{
    /// <summary>
    /// Project XML versions (the ProjectVersion element) known to this library.
    /// </summary>
    public static class PnPProjectMigrationHelper
    {
        /// <summary>
        /// A project without a ProjectVersion element.
        /// </summary>
        public static readonly string VERSION_0 = PnPProjectUtils.PRJ_VERSION_0;
        /// <summary>
        /// The version whose class rules are turned into triggers by MigrateRulesToTriggers.
        /// </summary>
        public static readonly string VERSION_1 = PnPProjectUtils.PRJ_VERSION_1;
        public static readonly string VERSION_CURRENT = PnPProjectUtils.PRJ_VERSION_CURRENT;

        private static readonly string[] s_supportedVersions =
        {
            PnPProjectUtils.PRJ_VERSION_0,
            PnPProjectUtils.PRJ_VERSION_1,
            PnPProjectUtils.PRJ_VERSION_2,
            PnPProjectUtils.PRJ_VERSION_3,
            PnPProjectUtils.PRJ_VERSION_4
        };

        /// <summary>
        /// True for every version from VERSION_0 up to VERSION_CURRENT; newer or unknown versions
        /// (and null) are not supported.
        /// </summary>
        public static bool IsSupportedVersion(string version)
        {
            if (version == null)
                return false;
            return Array.IndexOf(s_supportedVersions, version.Trim()) >= 0;
        }
    }
}
