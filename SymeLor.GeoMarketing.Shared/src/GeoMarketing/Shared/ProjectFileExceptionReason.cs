/*
 * Reasons a project file could not be opened, saved or locked. Unspecified is zero and the rest
 * are numbered from one in declared order, so inserting a member renumbers every member after it.
 */
namespace SymeLor.GeoMarketing.Shared
{
    public enum ProjectFileExceptionReason
    {
        Unspecified = 0,
        WrongMagicBytes,
        BadStructure,
        VersionTooHigh,
        VersionTooLow,
        ReadOnly,
        InsufficientAccessRights,
        SharingViolation,
        ProjectNotBNT3D,
        ProjectFileError,
        FileWriteLocked,
        FileDiskForamtInvalid,
        ProjectFileAlreadyLocked,
        ProjectFileCannotLock
    }

   
   
}
