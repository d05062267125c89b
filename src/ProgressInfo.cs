/*
 * Mutable record of a load's title, its status stage and its download progress.
 */
using System;

public sealed class ProgressInfo
{
    public enum LoadingStatus
    {
        None,
        Downloading,
        Loading,
        Complete
    }

    public float DownloadProgress { get; set; }
    public LoadingStatus Status { get; set; }
    public String Title { get; set; }
}
