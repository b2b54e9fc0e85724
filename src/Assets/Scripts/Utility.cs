/*
 * Packs a board stored as int[width, height] into a flat array and unpacks it again, both in
 * row-major order over the first index.
 */
namespace Assets.Scripts
{
    public class Utility
    {

        /// <summary>
        /// Index k equals r * height + c; for width 2 and height 3, a[1,0] lands at temp[3].
        /// </summary>
        public static int[] Convert2DTo1DArray(int[,] a, int width, int height)
        {
            int[] temp = new int[width * height];
            int k = 0;
            for (int r = 0; r < width; r++)
            {
                for (int c = 0; c < height; c++)
                {
                    temp[k] = a[r, c];
                    k++;
                }
            }
            return temp;
        }
        /// <summary>
        /// Fills backwards from the last index, which gives the same mapping; temp needs at least
        /// width * height entries.
        /// </summary>
        public static int[,] Convert1DTo2DArray(int[] temp, int width, int height)
        {
            int[,] a = new int[width, height];
            int k = width * height - 1;
            for (int r = width - 1; r >= 0; r--)
            {
                for (int c = height - 1; c >= 0; c--)
                {
                    a[r, c] = temp[k];
                    k--;
                }
            }
            return a;
        }
    }
}
