/*
 * Integer grid position with row R and column C, plus a Chebyshev distance helper.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class Vec2
    {
        public int R;
        public int C;

        private static int _r;
        private static int _c;

        public Vec2()
        {
            R = 0;
            C = 0;
        }

        public Vec2(int r, int c)
        {
            R = r;
            C = c;
        }

        /// <summary>
        /// Unity's x becomes the column and y the row, each truncated toward zero.
        /// </summary>
        public Vec2(Vector2 vec)
        {
            R = (int)vec.y;
            C = (int)vec.x;
        }

        public Vec2(Vec2 vec)
        {
            R = vec.R;
            C = vec.C;
        }

        /// <summary>
        /// Returns the larger of the row and column gaps, which is the number of king moves between
        /// the cells; for (0,0) and (2,5) it gives 5. The gaps are kept in static fields that every
        /// call overwrites.
        /// </summary>
        public static int FastDistance(Vec2 v1, Vec2 v2)
        {
            _r = Mathf.Abs(v1.R - v2.R);
            _c = Mathf.Abs(v1.C - v2.C);

            if (_r > _c)
            {
                return _r;
            }

            return _c;
        }

        public string Print()
        {
            return "(" + R + "," + C + ")";
        }
    }
}
