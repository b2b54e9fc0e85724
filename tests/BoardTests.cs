/*
 * Plays the game through the Play helper and checks moves, line clearing in each mode, next balls,
 * undo with and without the xu cost, saving and resuming, settings, mode changes and navigation.
 * Boards come from Board.Of (row, col, char) triples: a digit is a ball of that colour and a
 * letter is a next ball, with b standing for -2 in Board.Balls and growing into a 2. Prefs and
 * saves that the game must see at start are set after the Play is made and before Boot is called.
 * Results are read from the board text, the screen text, the log, PlayerPrefs and the current.dat
 * save file.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class BoardTests
{
    [Fact]
    public void NewBoardHasFiveBallsThreeNextBallsAndACountingClock()
    {
        using (var play = new Play().Boot())
        {
            // The board text writes full balls as digits, so counting digits counts the balls in
            // play; Board.Balls gives next balls negative values, so exactly three must be below
            // zero.
            Assert.Equal(5, play.Board.Count(char.IsDigit));
            Assert.Equal(3, Board.Balls.Count(b => b.value < 0));
            Assert.Equal(3, Regex.Matches(play.Screen, @"NextBall\d \[ball[1-7]\]").Count);
            Assert.Contains("\nScore: 0", play.Screen);
            play.Runner.Frames(2);
            Assert.Matches(@"Time: 00 : 0[23]", play.Screen);
        }
    }

    [Fact]
    public void TappedBallIsSelectedAndTravelsOnlyWhereAPathLeads()
    {
        // Balls at (8,7) and (7,8) wall in the corner (8,8), so a move there can be tried and
        // refused while (0,4) stays reachable.
        using (var play = new Play(board: Board.Of((0, 0, '1'), (8, 7, '2'), (7, 8, '3'))).Boot())
        {
            play.Do("tap 0 0");
            Assert.Equal("SelectB1", Board.At(0, 0).transform.GetChild(0).GetComponent<Animator>().CurrentState);
            Assert.Contains("Sound: Jump", play.Log);
            play.Do("tap 8 8");
            Assert.Contains("Sound: CantMove", play.Log);
            // The board text is rows of nine cells plus a newline, with game row 0 printed last,
            // so index 8 * 10 is row 0, column 0: the refused move left ball 1 where it was.
            Assert.Equal('1', play.Board[8 * 10]);
            play.Do("tap 8 7");
            Assert.Equal("IdleB1", Board.At(0, 0).transform.GetChild(0).GetComponent<Animator>().CurrentState);
            Assert.Equal("SelectB2", Board.At(8, 7).transform.GetChild(0).GetComponent<Animator>().CurrentState);
            // The selected ball 2 travels from (8,7) to (0,4): the last text line, game row 0,
            // reads 1 at column 0 and 2 at column 4, and index 7, row 8 column 7, is now empty.
            play.Do("tap 0 4");
            Assert.Equal("1...2....", play.Board.Split('\n')[8]);
            Assert.Equal('.', play.Board[7]);
            Assert.Equal(Object.FindObjectOfType<MapControl>().Pos[0, 4], Board.At(0, 4).transform.position);
        }
    }

    [Fact]
    public void LinesAcrossDownAndDiagonalClearTogetherAndScoreTheirCount()
    {
        // Four balls each go on row 4, on column 4 and on the main diagonal, with none shared;
        // moving the ball from (8,8) to (4,4) completes all three five-long lines at once.
        var cells = Enumerable.Range(0, 4).SelectMany(k => new[] { (4, k, '3'), (k, 4, '3'), (k, k, '3') }).ToList();
        cells.Add((8, 8, '3'));
        using (var play = new Play(board: Board.Of(cells.ToArray())).Boot())
        {
            play.Do("tap 8 8");
            play.Do("tap 4 4");
            // The 12 placed balls plus the mover are cleared, so the score is 13, one point per
            // ball, and no next balls are left after this clearing move.
            Assert.Equal(Board.Of(), play.Board);
            Assert.Contains("\nScore: 13", play.Screen);
            Assert.Empty(Board.Balls);
        }
    }

    [Theory]
    [InlineData(1, 4)]
    [InlineData(2, 7)]
    public void SquaresAndBlocksModesClearTheirShapes(int mode, int cleared)
    {
        // Squares: three balls round (1,1) make a 2x2 square with the mover; Blocks: seven touching balls.
        var board = mode == 1
            ? Board.Of((0, 0, '2'), (0, 1, '2'), (1, 0, '2'), (8, 8, '2'))
            : Board.Of((0, 0, '2'), (0, 1, '2'), (0, 2, '2'), (1, 2, '2'), (2, 2, '2'), (2, 3, '2'), (8, 8, '2'));
        using (var play = new Play(board: board))
        {
            // Sound and mode are set after the Play is made and before Boot, so the game starts in
            // mode 1 or 2.
            PlayerPrefs.SetInt("sound", 1);
            PlayerPrefs.SetInt("mode", mode);
            play.Boot();
            play.Do("tap 8 8");
            play.Do(mode == 1 ? "tap 1 1" : "tap 2 4");
            Assert.Equal(Board.Of(), play.Board);
            Assert.Contains("\nScore: " + cleared, play.Screen);
        }
    }

    [Fact]
    public void MoveThatClearsNothingGrowsTheNextBallsAndMovesTheOneItLandsOn()
    {
        // Ball 1 moves onto the next ball c at (0,4); e at (5,5) becomes a full 5, c is pushed to
        // some other cell and grows into a 3, and three new next balls appear, which gives three
        // full balls and a score of 0.
        using (var play = new Play(board: Board.Of((0, 0, '1'), (0, 4, 'c'), (5, 5, 'e'))).Boot())
        {
            play.Do("tap 0 0");
            play.Do("tap 0 4");
            var full = Board.Balls.Where(b => b.value > 0).ToList();
            Assert.Equal(1, Board.At(0, 4).value);
            Assert.Equal(5, Board.At(5, 5).value);
            Assert.Single(full, b => b.value == 3 && !(b.row == 0 && b.col == 4));
            Assert.Equal(3, full.Count);
            Assert.Equal(3, Board.Balls.Count(b => b.value < 0));
            Assert.Contains("\nScore: 0", play.Screen);
        }
    }

    [Fact]
    public void MoveOntoANextBallOnAFullBoardKeepsAllThreeNextBalls()
    {
        // A full board but three next balls; the ball at (0,0) moves onto the next ball beside it,
        // so the cell it leaves is the only empty one, whatever the random number.
        var cells = from r in Enumerable.Range(0, 9) from c in Enumerable.Range(0, 9)
                    let ball = (char)('1' + (r * 3 + c) % 7)
                    select (r, c, (r, c) == (0, 1) || (r, c) == (4, 4) || (r, c) == (8, 8) ? (char)(ball - '1' + 'a') : ball);
        for (var seed = 1; seed <= 3; seed++)
            using (var play = new Play(board: Board.Of(cells.ToArray())).Boot())
            {
                Random.InitState(seed);
                play.Do("tap 0 0");
                play.Do("tap 0 1");
                Assert.Equal(81, play.Board.Count(char.IsDigit));
                // The displaced next ball b can only go to (0,0), the cell the mover left, and it
                // grows there into a 2; index 8 * 10 is row 0, column 0.
                Assert.Equal('2', play.Board[8 * 10]);
            }
    }

    [Fact]
    public void FullBoardEndsTheGameKeepsTheHighScoreAndDeletesTheSave()
    {
        // No two touching balls share a colour, so no move makes a line; one next ball is left.
        var cells = from r in Enumerable.Range(0, 9) from c in Enumerable.Range(0, 9)
                    select (r, c, r == 0 && c == 0 ? 'a' : (char)('1' + (r * 3 + c) % 7));
        using (var play = new Play())
        {
            // The save holds a score of 12 and a clock of 65 seconds, which is past a minute, so
            // the game-over clock reads 01 : 0 followed by one more digit.
            play.Save(Board.Of(cells.ToArray()), 12, 65);
            play.Boot();
            // Ball 2 at (0,1) moves onto the only next ball, at (0,0); no line can form, so the
            // game must end on that move.
            play.Do("tap 0 1");
            var screen = play.Do("tap 0 0");
            Assert.Contains("ScoreText: Game over", screen);
            Assert.Contains("TimeValue: 01 : 0", screen);
            Assert.Contains("MoveValue: 0", screen);
            Assert.Contains("ScoreValue: 12", screen);
            Assert.Equal(12, PlayerPrefs.GetInt("highScore"));
            Assert.False(File.Exists(Path.Combine(play.Dir, "current.dat")));
        }
    }

    [Fact]
    public void UndoPutsTheBoardBackAsBeforeTheLastMove()
    {
        var start = Board.Of((0, 0, '1'), (3, 3, 'b'));
        // With the hint on, next balls appear as letters in the board text, so comparing with
        // start also checks the b at (3,3).
        using (var play = new Play(board: start, hint: true).Boot())
        {
            play.Do("tap 0 0");
            play.Do("tap 0 4");
            Assert.NotEqual(start, play.Board);
            play.Do("press UndoButton");
            Assert.Equal(start, play.Board);
            Assert.Equal(-2, Board.Balls.Single(b => b.value < 0 && b.row == 3 && b.col == 3).value);
        }
    }

    [Fact]
    public void WithOffersASecondUndoCostsAThousandXu()
    {
        var start = Board.Of((0, 0, '1'), (8, 8, '2'));
        using (var play = new Play(board: start, showWps: true).Boot())
        {
            play.Do("tap 0 0");
            play.Do("tap 0 4");
            var afterFirst = play.Board;
            play.Do("tap 8 8");
            play.Do("tap 8 4");
            play.Do("press UndoButton");
            Assert.Equal(afterFirst, play.Board);
            // The second undo asks for 1000 xu; with too few xu, OK only brings the not-enough-xu
            // message, the board stays as it is, and the popup is still there for the later OK.
            var screen = play.Do("press UndoButton");
            Assert.Contains("MessageTxt: Trả 1000 xu", screen);
            screen = play.Do("press ConfirmUndoPopup/OK");
            Assert.Contains("MessageTxt: Bạn không đủ xu", screen);
            Assert.Equal(afterFirst, play.Board);
            // With 1500 xu the same OK undoes the first move too and leaves 1500 - 1000 = 500,
            // shown in the xu text, with the message gone.
            PlayerPrefs.SetInt("player_xu", 1500);
            screen = play.Do("press ConfirmUndoPopup/OK");
            Assert.Equal(start, play.Board);
            Assert.Equal(500, PlayerPrefs.GetInt("player_xu"));
            Assert.Contains("XuInfo: Bạn có: 500 xu", screen);
            Assert.DoesNotContain("MessageTxt: ", screen);
        }
    }

    [Fact]
    public void PausedGameIsSavedAndTheNextStartResumesIt()
    {
        using (var play = new Play())
        {
            play.Save(Board.Of((0, 0, '1'), (2, 2, 'd')), 7, 30);
            play.Boot();
            play.Do("tap 0 0");
            play.Do("tap 0 4");
            play.Do("pause");
            var board = play.Board;
            var before = Lines(play.Screen);
            var next = Board.Balls.Where(b => b.value < 0).Select(b => (b.row, b.col, b.value)).OrderBy(b => b).ToList();
            // A second Runner on the same folder boots from the save written by the pause, and
            // play.Board and Board.Balls are then expected to show the resumed game.
            var again = new Runner(play.Dir);
            again.Boot();
            Assert.Equal(board, play.Board);
            Assert.Equal(before, Lines(again.Screen()));
            // Next balls are compared as sorted (row, col, value) triples, because a start may
            // list them in another order.
            Assert.Equal(next, Board.Balls.Where(b => b.value < 0).Select(b => (b.row, b.col, b.value)).OrderBy(b => b));
            Assert.Contains("\nScore: 7", again.Screen());
            Assert.Contains("Time: 00 : 3", again.Screen());
        }
    }

    // The screen but the clock, in order but for the next balls' preview, which a start fills in board order.
    static string[] Lines(string screen)
    {
        return screen.Split('\n').Where(l => !l.StartsWith("Time")).Select(l => Regex.Replace(l, @"^NextBall\d", "NextBall")).OrderBy(l => l).ToArray();
    }

    [Fact]
    public void NewGameStartsAFreshBoardAndRemovesTheSave()
    {
        using (var play = new Play())
        {
            play.Save(Board.Of((0, 0, '1'), (0, 1, '2'), (2, 2, 'd')), 40, 100);
            play.Boot();
            play.Do("press NewGameButton");
            Assert.Contains("MessageTxt: Bắt đầu ván mới?", play.Screen);
            // Yes replaces the saved 40-point game with a fresh board at score 0 and deletes
            // current.dat, and the clock already reads 00 : 01 on that screen.
            var screen = play.Do("press Yes");
            Assert.Equal(5, play.Board.Count(char.IsDigit));
            Assert.Equal(3, Board.Balls.Count(b => b.value < 0));
            Assert.Contains("\nScore: 0", screen);
            Assert.Contains("Time: 00 : 01", screen);
            Assert.DoesNotContain("MessageTxt", screen);
            Assert.False(File.Exists(Path.Combine(play.Dir, "current.dat")));
        }
    }

    [Fact]
    public void SettingsTurnTheSoundOffAndTheHintShowsTheNextBalls()
    {
        using (var play = new Play(board: Board.Of((0, 0, '1'), (2, 2, 'd'))).Boot())
        {
            Assert.Contains("SoundButton [btn_sound]", play.Do("press SettingButton"));
            Assert.Contains("SoundButton [btn_sound_of]", play.Do("press SoundButton"));
            Assert.Equal(0, PlayerPrefs.GetInt("sound"));
            Assert.DoesNotContain("SoundButton", play.Do("press SettingPopup/CloseButton"));
            play.Do("tap 0 0");
            Assert.DoesNotContain("Sound: ", play.Log);
            // Index 6 * 10 + 2 is game row 2, column 2, where the next ball d sits: it is hidden
            // without the hint, shown while the hint button is on, and hidden again after a second
            // press.
            Assert.Equal('.', play.Board[6 * 10 + 2]);
            Assert.Contains("HintButton [btn_hint]", play.Do("press HintButton"));
            Assert.Equal('d', play.Board[6 * 10 + 2]);
            play.Do("press HintButton");
            Assert.Equal('.', play.Board[6 * 10 + 2]);
        }
    }

    [Fact]
    public void ModeChangeAsksThenStartsANewBoardInThatMode()
    {
        using (var play = new Play(board: Board.Of((0, 0, '1'), (0, 1, '2'))).Boot())
        {
            // Mode 0 is Lines, and pressing the mode already in use opens no confirm popup.
            Assert.Contains("ModeLabel: Lines", play.Screen);
            play.Do("press ModeButton");
            Assert.Contains("Line [mode_lines_down_bg]", play.Screen);
            Assert.DoesNotContain("ConfirmChooseModePopup", play.Do("press Line"));
            Assert.Contains("MessageTxt: Đổi chế độ chơi sang kiểu Squares", play.Do("press Square"));
            play.Do("press Cancel");
            Assert.Equal(0, PlayerPrefs.GetInt("mode"));
            Assert.Equal(2, play.Board.Count(char.IsDigit));
            play.Do("press ModeButton");
            play.Do("press Block");
            var screen = play.Do("press OK");
            Assert.Equal(2, PlayerPrefs.GetInt("mode"));
            Assert.Contains("ModeLabel: Blocks", screen);
            Assert.Equal(5, play.Board.Count(char.IsDigit));
        }
    }

    [Fact]
    public void EscapeClosesAMenuOrAsksBeforeQuittingWithASave()
    {
        using (var play = new Play(board: Board.Of((0, 0, '1'), (2, 2, 'd'))).Boot())
        {
            play.Do("press SettingButton");
            Assert.DoesNotContain("SoundButton", play.Do("key escape"));
            Assert.Null(MNPopup.Shown);
            // With no menu open, escape asks before quitting, and Cancel must leave the runner
            // running.
            play.Do("key escape");
            Assert.Equal(new[] { "Ok", "Cancel" }, MNPopup.Shown.Actions);
            play.Do("choose Cancel");
            Assert.False(play.Runner.Quit);
            // The save is deleted first, so finding it again proves that Ok writes it before
            // quitting.
            File.Delete(Path.Combine(play.Dir, "current.dat"));
            play.Do("key escape");
            Assert.Null(play.Runner.Do("choose Ok"));
            Assert.True(File.Exists(Path.Combine(play.Dir, "current.dat")));
            play.Runner.Frames(1f);
            Assert.True(play.Runner.Quit);
        }
    }

    [Fact]
    public void HelpOpensItsSceneAndBackOrEscapeReturnsToTheBoard()
    {
        using (var play = new Play().Boot())
        {
            // The help scene has no MapControl, and Back and escape must each bring the board
            // scene back.
            Assert.Contains("HelpText: ", play.Do("press HelpButton"));
            Assert.Null(Object.FindObjectOfType<MapControl>());
            play.Do("press BackButton");
            Assert.Equal(5, play.Board.Count(char.IsDigit));
            play.Do("press HelpButton");
            play.Do("key escape");
            Assert.NotNull(Object.FindObjectOfType<MapControl>());
        }
    }

    [Fact]
    public void HarmlessMistakesLeaveTheGameRunning()
    {
        var start = Board.Of((0, 0, '1'), (2, 2, 'd'));
        using (var play = new Play(board: start, hint: true).Boot())
        {
            // A click at (540, 1900) and an undo with no move made must both leave the board as it
            // started.
            Engine.Mouse(new Vector2(540, 1900), true);
            play.Runner.Frames(1);
            play.Do("press UndoButton");
            Assert.Equal(start, play.Board);
            Assert.DoesNotContain("Exception", play.Log);
        }
        using (var play = new Play())
        {
            // A save file that cannot be read must give a new five-ball game instead of failing.
            File.WriteAllText(Path.Combine(play.Dir, "current.dat"), "not a saved game");
            play.Boot();
            Assert.Equal(5, play.Board.Count(char.IsDigit));
        }
    }
}
