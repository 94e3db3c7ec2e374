/*
 * Holds a logical font description as plain mutable fields named after those of the Win32 LOGFONT
 * structure, with FaceName kept as a managed string.
 */
namespace Privozo.Network
{
    /// <summary>論理フォント情報</summary>
    public class LogFont
    {
        public int Height;
        public int Width;
        public int Escapement;
        public int Orientation;
        public int Weight;
        public uint Italic;
        public uint Underline;
        public uint StrikeOut;
        public uint CharSet;
        public uint OutPrecision;
        public uint ClipPrecision;
        public uint Quality;
        public uint PitchAndFamily;
        public string FaceName;
    }
}
