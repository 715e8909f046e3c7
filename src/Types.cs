/*
 * Data passed between the alert dialog and its caller: a threshold, a comparison operator, which
 * output channels fire, and the chosen list positions for sound and color.
 */
using System;

namespace EyeBro
{
    public class Alert
    {
        public int ThresholdValue { get; set; }
        public AlertOperator Operator { get; set; }
        public AlertType Type { get; set; }
        public AlertRepeat Repeat { get; set; }

        /// <summary>
        /// Position in the dialog's color list; the dialog stores -1 here when the visual channel
        /// is off, and AlertAudioIndex likewise when audio is off.
        /// </summary>
        public int AlertVisualIndex { get; set; }
        public int AlertAudioIndex { get; set; }
    }

    public enum AlertOperator
    {
        LessThan,
        GreaterThan,
        EqualTo,
        LessThanOrEqualTo,
        GreaterThanOrEqualTo
    }

    public enum AlertType
    {
        Audio,
        Visual,
        AudioVisual
    }

    public enum AlertRepeat
    {
    }

    public class Boundary
    {
        public int Start { get; set; }
        public int End { get; set; }
    }
}
