/*
 * Holds two int values, cx and cy, which the constructor sets together.
 */
namespace SuperDesktop.Interop
{
    public struct SIZE
    {
        public int cx;
        public int cy;
        public SIZE(int cx, int cy)
        {
            this.cx = cx;
            this.cy = cy;
        }
    }
}
