/*
 * Stands in for the MediaStates enum of the Vlc.DotNet library (not served here), which
 * VlcMediaPlayer.State reports.
 */
namespace Vlc.DotNet.Core.Interops.Signatures;

/// <summary>
/// A player's state, in the order of LibVLC's libvlc_state_t, which LibVLCSharp's VLCState shares.
/// </summary>
public enum MediaStates
{
    NothingSpecial,
    Opening,
    Buffering,
    Playing,
    Paused,
    Stopped,
    Ended,
    Error
}
