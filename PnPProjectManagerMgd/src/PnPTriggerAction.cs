using System;

namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// The row events a trigger fires on. The values are flags, so one trigger can fire on both.
    /// </summary>
    [Flags]
    public enum PnPTriggerAction
    {
        None = 0,
        Insert = 1,
        Update = 2
    }

    /// <summary>
    /// The rows a fired trigger runs its rule on.
    /// </summary>
    public enum PnPTargetObject
    {
        /// <summary>The row that was inserted or updated.</summary>
        Self = 0,
        /// <summary>The rows related to the changed row; the changed row is their source row.</summary>
        RelatedObjects = 1
    }
}
