/*
 * Serializable game snapshot holding elapsed time, score and the board cells as a flat integer
 * array.
 */
using System;

namespace Assets.Scripts
{
    [Serializable]
    public class SaveModel
    {
        public float time { get; set; }
        public int score { get; set; }
        public int[] map { get; set; }
    }
}
