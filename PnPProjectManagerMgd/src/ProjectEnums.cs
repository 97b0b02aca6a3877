namespace Autodesk.ZenlaTro.ProjectManager
{
    /// <summary>
    /// Kinds of categories a project holds: project properties, drawing properties and pick lists.
    /// </summary>
    public enum CategoryType
    {
        eProject,
        eDrawing,
        ePickList
    }

    /// <summary>
    /// When the work history dialog is offered; stored by name in GeneralSettings/@workHistory.
    /// </summary>
    public enum WorkHistoryPromptType
    {
        eUnknown,
        eFileOpen,
        eFileClose,
        eNoAutoPrompt
    }

    /// <summary>
    /// Legacy validation error kinds kept in ValidationSettings/ReportError.
    /// </summary>
    public enum ReportErrorState
    {
        eAllEntities,
        eAnnotation,
        eBlock,
        eCircle,
        eLine,
        ePolyline,
        eApparentConnection,
        eFlowDirectionConflict,
        eNonTerminatingLine,
        eOrphanedAnnotation,
        eSizeMismatch,
        eSpecMismatch,
        eUnresolvedOffPageArrow,
        eFlippedReducer,
        eNonReducingReducer
    }

    /// <summary>
    /// Operations before which the project can be validated (ValidationSettings/ValidationState).
    /// </summary>
    public enum ValidationState
    {
        eArchiveProject,
        eLoadProject,
        ePlotPublish,
        eRefreshProject,
        eReport
    }

    /// <summary>
    /// Why a rule variable could not be read or written.
    /// </summary>
    public enum VariableOperationStatus
    {
        Failed,
        FailedUnassigned,
        FailedUnresolvable,
        FailedNoSource
    }

    /// <summary>
    /// Result of matching a drawing against the project parts.
    /// </summary>
    public enum DwgProject
    {
        eOk,
        eDwgNoMatch,
        eDwgGUIDMatch,
        eDwgNotSaved,
        eDwgNotInProject,
        eDwgInOtherProject,
        eNoDocument
    }
}
