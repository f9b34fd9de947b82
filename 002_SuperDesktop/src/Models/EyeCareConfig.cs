/*
 * Eye-care settings with defaults, plus a Normalize pass that pulls loaded values back into range.
 */
namespace SuperDesktop.Models;

public sealed class EyeCareConfig
{
    /// <summary>
    /// These are minutes of the day: 18 * 60 = 1080 and 6 * 60 = 360.
    /// </summary>
    private const int DefaultStartMinute = 18 * 60;
    private const int DefaultEndMinute = 6 * 60;

    public bool IsEnabled { get; set; }
    public int Strength { get; set; } = 2;
    public bool ExitWhenFullScreen { get; set; } = true;
    public EyeCareMode Mode { get; set; } = EyeCareMode.Always;
    public int StartMinute { get; set; } = DefaultStartMinute;
    public int EndMinute { get; set; } = DefaultEndMinute;

    public void Normalize()
    {
        // Strength is clamped to 1–5, so 0 becomes 1. A minute outside 0–1439 is replaced by its
        // default instead.
        if (Strength < 1) Strength = 1;
        if (Strength > 5) Strength = 5;
        StartMinute = ClampMinute(StartMinute, DefaultStartMinute);
        EndMinute = ClampMinute(EndMinute, DefaultEndMinute);
    }

    private static int ClampMinute(int value, int fallback) =>
        value is >= 0 and < 24 * 60 ? value : fallback;
}
