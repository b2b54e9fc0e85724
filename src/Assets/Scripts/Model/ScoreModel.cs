/*
 * Plain property bag whose property names match the fields that `RankControl.PostScoreToServer`
 * sends when recording a leaderboard score.
 */
namespace Assets.Scripts.Model
{
    public class ScoreModel
    {
        public string did { get; set; }
        public int expired { get; set; }
        public string fid { get; set; }
        public string order { get; set; }
        public string os { get; set; }
        public int score { get; set; }
        public string appid { get; set; }
        public string boardname { get; set; }
    }
}
