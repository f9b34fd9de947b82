/*
 * Tracks when a popup was last shown, its state and show count.
 */
using System;

namespace SuperDesktop.Models;

public class PopupSchedule
{
    public DateTime LastShownTime { get; set; }
    public PopupState CurrentState { get; set; }
    public int TimesShown { get; set; }
}
