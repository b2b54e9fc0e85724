/*
 * Unity component that exposes two `GUIText` labels on its GameObject for time and score.
 */
using UnityEngine;
using System.Timers;

namespace Assets.Scripts
{
    public class TimeScoreControl : MonoBehaviour
    {

        public GUIText time;
        public GUIText score;
        // Use this for initialization
        void Start()
        {
            // The time and score labels are chosen by component order: the first `GUIText` becomes
            // time and the second becomes score. The object needs at least two, or indexing
            // throws.
            time = GetComponents<GUIText>()[0];
            score = GetComponents<GUIText>()[1];

        }
    }
}
