/*
 * Declares option enumerations for an archiver: compression level, reaction to a failure,
 * overwrite policy, kind of operation, progress phase, volume spanning, how much of a path is
 * stored, volume size and Zip64 use; no logic is attached to them.
 */
using System.Security;
using System.Security.Permissions;

namespace ComponentAce.Compression.Archiver
{
    public enum CompressionLevel
    {
        None,
        Fastest,
        Normal,
        Max
    }

    public enum FailureAction
    {
        Retry,
        Ignore,
        Abort
    }

    public enum OverwriteMode
    {
        Prompt,
        Always,
        Never,
        IfNewer,
        IfOlder
    }

    public enum ProcessOperation
    {
        Add,
        Move,
        Delete,
        Update,
        Extract,
        Test,
        Rename,
        ChangeAttr,
        ChangeComment
    }

    public enum ProgressPhase
    {
        Start,
        Process,
        End
    }

    public enum SpanningMode
    {
        None,
        Spanning,
        Splitting
    }

    public enum StorePathMode
    {
        NoPath,
        RelativePath,
        FullPath
    }

    /// <summary>
    /// Members number from 0, so AutoDetect is also the default value, Custom is 1 and Disk4700MB
    /// is 8.
    /// </summary>
    public enum VolumeSize
    {
        AutoDetect,
        Custom,
        Disk1_44MB,
        Disk100MB,
        Disk200MB,
        Disk600MB,
        Disk650MB,
        Disk700MB,
        Disk4700MB
    }

    public enum Zip64Mode
    {
        Disabled,
        Auto,
        Always
    }
}
