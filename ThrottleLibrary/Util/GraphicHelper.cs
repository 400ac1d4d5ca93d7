/*
 * Builds a new rotated and optionally mirrored copy of a bitmap by copying it pixel by pixel,
 * leaving the source untouched; quarter turns swap the output's width and height.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ThrottleLibrary.Util
{
    public class GraphicHelper
    {
        public static Bitmap Bitmap_Rotate(int i_Degree, int i_Mirror, Bitmap bmp)
        {
            Bitmap bmp_Rot = null;

            // Any angle other than 0, 90, 180 or 270 is treated as 180, so bmp_Rot is always
            // allocated by one of the two branches below.
            switch (i_Degree)
            {
                case 0:
                case 90:
                case 180:
                case 270:
                    break;
                default:
                    i_Degree = 180;
                    break;
            }

            if (i_Degree == 90 || i_Degree == 270)
            {
                bmp_Rot = new Bitmap(bmp.Height, bmp.Width);
            }
            if (i_Degree == 0 || i_Degree == 180)
            {
                bmp_Rot = new Bitmap(bmp.Width, bmp.Height);
            }

            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    if (i_Degree == 0)
                    {
                        // Any nonzero i_Mirror selects the mirrored mapping; at 0 degrees that is
                        // a left-to-right flip.
                        if (i_Mirror == 0)
                        {
                            bmp_Rot.SetPixel(x, y, bmp.GetPixel(x, y));
                        }
                        else
                        {
                            bmp_Rot.SetPixel(bmp_Rot.Width - 1 - x, y, bmp.GetPixel(x, y));
                        }
                    }
                    if (i_Degree == 90)
                    {
                        if (i_Mirror == 0)
                        {
                            // Clockwise quarter turn: a 4x2 source gives a 2x4 output, with pixel
                            // (0,0) landing at (1,0) and (3,1) at (0,3).
                            bmp_Rot.SetPixel(bmp_Rot.Width - 1 - y, x, bmp.GetPixel(x, y));
                        }
                        else
                        {
                            bmp_Rot.SetPixel(bmp_Rot.Width - 1 - y, bmp_Rot.Height - 1 - x, bmp.GetPixel(x, y));
                        }
                    }
                    if (i_Degree == 180)
                    {
                        if (i_Mirror == 0)
                        {
                            bmp_Rot.SetPixel(bmp_Rot.Width - 1 - x, bmp_Rot.Height - 1 - y, bmp.GetPixel(x, y));
                        }
                        else
                        {
                            // Mirroring a half turn keeps x, which leaves only a top-to-bottom
                            // flip.
                            bmp_Rot.SetPixel(x, bmp_Rot.Height - 1 - y, bmp.GetPixel(x, y));
                        }
                    }
                    if (i_Degree == 270)
                    {
                        if (i_Mirror == 0)
                        {
                            // Counter-clockwise quarter turn; for a 4x2 source, pixel (0,0) lands
                            // at (0,3). The mirrored form below is a plain transpose.
                            bmp_Rot.SetPixel(y, bmp_Rot.Height - 1 - x, bmp.GetPixel(x, y));
                        }
                        else
                        {
                            bmp_Rot.SetPixel(y, x, bmp.GetPixel(x, y));
                        }

                    }
                }
            }

            return bmp_Rot;
        }
    }
}
