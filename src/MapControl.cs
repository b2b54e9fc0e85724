/*
 * Runs a 9×9 colour-ball puzzle in which _map holds 0 for an empty cell, 1..7 for a full-size ball
 * of that colour, and the negative of a colour for a small pending ball that grows on the next
 * turn. Update turns taps into grid cells, selects a ball, finds a route with a breadth-first
 * search and animates the move with iTween. The animation's completion callback, MoveCompleted,
 * either clears a match using the rule picked by the "mode" preference, or grows the pending balls
 * and drops new ones. Before each move the grid is snapshotted into _oldMap and a string stack, so
 * MoveBack can restore it. Timer, score and grid are written to current.dat by Save and restored
 * by Load at startup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Assets.Scripts;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class MapControl : MonoBehaviour
{
    /// <summary>
    /// Side length of the square grid; _map, Pos, _oldMap and the Size*Size search queues are all
    /// sized from it.
    /// </summary>
    private const int Size = 9;
    /// <summary>
    /// Number of full-size balls FirstCreate scatters on a fresh board.
    /// </summary>
    private const int InitBallNum = 5;
    /// <summary>
    /// Pending small balls added per turn, and the number of preview slots filled from them.
    /// </summary>
    private const int NextBallNum = 3;
    /// <summary>
    /// Cell encoding: 0 empty, 1..7 full ball of that colour, -1..-7 pending small ball of that
    /// colour; any value &lt;= 0 counts as passable and as empty.
    /// </summary>
    private int[,] _map;
    /// <summary>
    /// World-space centre of each cell, indexed [row, column]; row runs along y and column along x.
    /// </summary>
    public Vector3[,] Pos;
    /// <summary>
    /// Cell of the currently selected ball; null means nothing is selected.
    /// </summary>
    private Vec2 _pos1;
    /// <summary>
    /// Destination of the move in flight; it stays set until MoveCompleted or SmallBallToLargeBall
    /// clears it, and Update ignores taps on a selection while it is set.
    /// </summary>
    private Vec2 _pos2;
    public List<GameObject> Balls;
    private GameObject _ballSelect;
    /// <summary>
    /// Cell count of the last clear, taken back off the score by MoveBack when _isDestroy is set.
    /// </summary>
    private int _addScore;
    public GUIText ScoreText;
    public Canvas topBar;
    public int Score;
    /// <summary>
    /// Static so other scripts can raise it; while true, Update stops the timer and ignores taps.
    /// </summary>
    public static bool MenuShow;
    public float Timer;     // gia tri thoi gian hien tai theo don vi giay
    public string TimerFormatted;   // gia tri thoi gian hien tai theo dinh dang mm:ss de in ra man hinh
    /// <summary>
    /// Set once a move finishes and cleared by MoveBack, so a single undo is allowed per completed
    /// move unless UndoPopupOK sets it again.
    /// </summary>
    private bool _isBack;
    /// <summary>
    /// Overwritten by every CheckLine, CheckSquareLine or CheckBlocks call to say whether that call
    /// found something to clear.
    /// </summary>
    private bool _isDestroy;
    /// <summary>
    /// Bottom-left corner of the grid in world units; together with the cell sizes it converts a
    /// tap position into a cell.
    /// </summary>
    private float _minX;
    private float _minY;
    private float _cellSizeX;
    private float _cellSizeY;
    public AudioClip SoundJump;
    public AudioClip SoundMove;
    public AudioClip SoundCantMove;
    public AudioClip SoundDestroy;
    AudioSource audioSource;
    public Image BG;
    /// <summary>
    /// Grid exactly as it was before the last move; MoveBack restores cells from here.
    /// </summary>
    private readonly int[,] _oldMap = new int[Size,Size];
    /// <summary>
    /// Each entry holds all 81 cells as "row,col,value," triples with a trailing comma, which
    /// UndoPopupOK parses back into _oldMap.
    /// </summary>
    private Stack<string> _oldMapList = new Stack<string>();
    private int totalMove;
    /// <summary>
    /// Preview sprites, indexed by colour minus one.
    /// </summary>
    private Sprite [] _sprite;
    /// <summary>
    /// Counts undos so every third one can show a native ad.
    /// </summary>
    private int countBackPress;

    // Use this for initialization
    void Start()
    {
        // On first run, seed the preferences: sound on, hint off, mode 0 (straight lines).
        if (!PlayerPrefs.HasKey("sound"))
        {
            PlayerPrefs.SetInt("sound", 1);
            PlayerPrefs.SetInt("hint", 0);
            PlayerPrefs.SetInt("mode", 0);
            PlayerPrefs.Save();
        }
        _sprite = Resources.LoadAll<Sprite>("Sprites/Balls");
        print(_sprite[1].texture.name); 

        // Board metrics: the visible world height is twice the orthographic size, and the board
        // takes the full width and 60% of the height. For example, size 5 and aspect 0.5 give
        // height 10, width 5 and h 6, so cells are 5/9 by 6/9 world units.
        topBar = topBar.GetComponent<Canvas>();
        MenuShow = false;
        _isBack = false;
        audioSource = GetComponent<AudioSource>();
        Score = 0;
        UpdateScore();
        var height = Camera.main.orthographicSize * 2.0f;
        var width = height * Camera.main.aspect;
        var h = height*0.6f;
        print(string.Format("map heigth: {0} - map width: {1}",h,width));
        InitMap(width, h);
    }

    /// <summary>
    /// Saves the game whenever the application is paused, but only once InitMap has created the
    /// grid.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (_map != null)
        {
            Save();
        }
    }

    private void ShowTime(string txt)
    {
        // Looks the label up by tag on every call, so an object tagged "Time" with a Text
        // component has to exist.
        GameObject.FindWithTag("Time").GetComponent<Text>().text = txt;
    }

    private void ShowScore(int s)
    {
        GameObject.FindWithTag("Score").GetComponent<Text>().text = s.ToString();
    }

    void Update()
    {
        #region phim tat
        // Escape closes the menu through NoPress when it is shown; otherwise it shows a popup
        // whose Ok action saves before quitting.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (MenuShow)
            {
                GetComponent<MenuControl>().NoPress();
            }
            else
            {
                var popup = new MNPopup("Thông báo", "Bạn thật sự muốn thoát game, game sẽ được tự động lưu lại ?");

                // Adds a new button to the popup, specifing its text and a delegate
                // to call when an action has been chosen.
                popup.AddAction("Ok", () => { Save(); Application.Quit(); });

                popup.AddAction("Cancel", () => { });

                // Adds a listener to when the popup is closed to see what action
                // was selected.
                popup.AddDismissListener(() => { Debug.Log("dismiss listener"); });

                // Finally show the popup.
                popup.Show();
            }
        }
        #endregion
        // Everything below, including the timer, is frozen while the menu is shown.
        if (MenuShow) return;
        Timer += Time.deltaTime;
        var t = TimeSpan.FromSeconds(Timer);
        // Timer 125.4 gives "02 : 05"; TimeSpan.Minutes runs only 0..59, so time past an hour
        // shows minutes modulo 60.
        TimerFormatted = string.Format("{0:D2} : {1:D2}", t.Minutes, t.Seconds);
        ShowTime(TimerFormatted);
        if (Input.GetMouseButtonDown(0))
        {
            var worldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Fractional cell coordinates: the column comes from x and the row from y. With _minX
            // -2.5 and a cell width of 0.556, a tap at x = 0 gives xj = 4.5, which is column 4.
            float xj = (worldPos.x - _minX) / _cellSizeX;
            float yi = (worldPos.y - _minY) / _cellSizeY;
            // Taps left of or below the grid, or beyond its far edges, are dropped before the
            // casts below truncate toward zero.
            if (yi < 0 || yi > Size || xj < 0 || xj > Size) return;
            var i = (int)yi;
            var j = (int)xj;
            // With a ball selected: a set _pos2 means a move is still animating, so the tap is
            // dropped.
            if (_pos1 != null)
            {
                if (_pos2 != null)
                {
                    print(_pos2.R+"pos "+_pos2.C);
                    return;
                }
                // Tapping the selected ball again leaves the selection as it is.
                if (_pos1.R == i && _pos1.C == j)
                {
                    print("haha");
                    return;
                }
                // An empty cell or a pending small ball is a valid target, because pending cells
                // are passable.
                if (_map[i, j] <= 0)
                {
                    _pos2 = new Vec2(i, j);
                    // Returns the path from the source to the destination, or null when no
                    // passable route exists; in that case the destination is cleared and the
                    // selection kept.
                    var pathList = FindPath(_map, _pos1.R, _pos1.C, _pos2.R, _pos2.C);
                    if (pathList == null)
                    {
                        _pos2 = null;
                        if (PlayerPrefs.GetInt("sound") == 1)
                        {
                            audioSource.PlayOneShot(SoundCantMove); // bali quin
                        }
                        return;
                    }
                    // Turns the path's (row, column) cells into world positions in travel order
                    // for iTween.
                    var p = new Vector3[pathList.Count];
                    for (int k = 0; k < pathList.Count; k++)
                    {
                        p[k] = Pos[(int)pathList[k].x, (int)pathList[k].y];
                    }
                    // The ball goes back to idle, and BallControl records its new cell and colour
                    // before the animation starts.
                    _ballSelect.transform.GetChild(0).GetComponent<BallAnimationControl>().IdleBall(_ballSelect.tag);
                    _ballSelect.GetComponent<BallControl>().SetPosition(_pos2.R, _pos2.C, _map[_pos1.R, _pos1.C]);
                    // Moves at constant speed along the path, then calls MoveCompleted on this
                    // object. The parameter is evaluated now, so it carries the destination's
                    // value before the move: 0, or a pending ball's negative colour.
                    iTween.MoveTo(_ballSelect, iTween.Hash(
                        "path", p,
                        "easetype", iTween.EaseType.linear,
                        "speed", 55f,
                        "oncomplete", "MoveCompleted",
                        "oncompletetarget", gameObject,
                        "oncompleteparams", _map[_pos2.R, _pos2.C]));
                    // Snapshot taken before the grid changes, so undo returns to the pre-move
                    // board; the same content is pushed as a string for MoveBackMulti.
                    string oldMapString = ""; // luu tru de xem
                    for (int m = 0; m < Size; m++)
                    {
                        for (int k = 0; k < Size; k++)
                        {
                            _oldMap[m, k] = _map[m, k];
                            oldMapString += m + "," + k + "," + _oldMap[m, k] + ",";
                        }
                    }
                    _oldMapList.Push(oldMapString);
                    // The grid is updated at once, before the animation ends; the source cell
                    // becomes empty.
                    _map[_pos2.R, _pos2.C] = _map[_pos1.R, _pos1.C];
                    _map[_pos1.R, _pos1.C] = 0;                    
                    // Only _pos1 is cleared; _pos2 stays set until the completion handlers reset
                    // it.
                    _pos1 = null;
                    if (PlayerPrefs.GetInt("sound") == 1)
                    {
                        audioSource.PlayOneShot(SoundMove);//bi bali dzay
                    }
                }
                else if (_map[i, j] > 0)
                {
                    _ballSelect.transform.GetChild(0).GetComponent<BallAnimationControl>().IdleBall(_ballSelect.tag);
                    Deselect();
                    Select(new Vec2(i, j), Balls);
                }
            }
            else
            {
                // With nothing selected, only a full-size ball can be picked.
                if (_pos1 == null && _map[i, j] > 0)
                {
                    
                    Select(new Vec2(i, j), Balls);
                }
            }
        }
    }

    public void ExitGameConfirm(string confirm)
    {
        // "1" turns the hint preference off, saves and quits; any other value just hides the menu.
        if (confirm == "1")
        {
            PlayerPrefs.SetInt("hint", 0);
            PlayerPrefs.Save();
            GetComponent<MapControl>().Save();
            Application.Quit();
        }
        else
        {
            MenuShow = false;
        }
    }


    [SkipAttribute]
    IEnumerator MoveCompleted(int obj)
    {
        List<Vector2> check = new List<Vector2>();
        switch (PlayerPrefs.GetInt("mode"))
        {
            case 0:
                check = CheckLine(_map, _pos2.R, _pos2.C);
                
                break;
            case 1:
                check = CheckSquareLine(_map, _pos2.R, _pos2.C);

                break;
            case 2:
                check = CheckBlocks(_map, _pos2.R, _pos2.C);

                break;
        }
        
        // A clear removes each listed ball and adds no new balls this turn.
        if (check != null)
        {
            
            foreach (var item in check)
                {
                    // Matches on value > 0, so a pending ball sharing the cell is not taken. The
                    // break stops enumeration right after Balls is modified.
                    foreach (var g in Balls.Where(_item => _item.GetComponent<BallControl>().row == (int) item.x && _item.GetComponent<BallControl>().col == (int) item.y && _item.GetComponent<BallControl>().value > 0))
                    {
                        Balls.Remove(g);
                        g.GetComponent<BallControl>().SetLargeToDestroy(g.tag);
                        _map[(int) item.x, (int) item.y] = 0;
                        break;
                    }
                
            }
            // The destination gets its pre-move value back; when the moved ball had landed on a
            // pending ball, that pending marker reappears in the grid.
            _map[_pos2.R, _pos2.C] = obj;
            if (PlayerPrefs.GetInt("sound") == 1)
            {
                audioSource.PlayOneShot(SoundDestroy);
            }
            _ballSelect = null;
            _pos2 = null;
        }
        else
        {
            // With no clear and a pending ball under the moved ball, that pending object is
            // destroyed and its colour is re-placed as a full ball in a random empty cell.
            if (obj < 0)
            {
                foreach (var item in Balls.Where(variable => variable.GetComponent<BallControl>().value == obj && variable.GetComponent<BallControl>().row == _pos2.R && variable.GetComponent<BallControl>().col == _pos2.C))
                {
                    Balls.Remove(item);
                    Object.Destroy(item);
                    break;
                }
                // Picks the k-th empty cell in row-major order, 1-based. For example, with count
                // 4, Range(0, 4) gives 0..3, so random is 1..4, and the loop decrements it on each
                // empty cell until it reaches 0.
                var count = _map.Cast<int>().Count(v => v == 0);
                bool isFind = false;
                var random = UnityEngine.Random.Range(0, count) + 1;
                for (int i = 0; i < Size; i++)
                {
                    if (isFind) break;
                    for (int j = 0; j < Size; j++)
                    {
                        if (_map[i, j] == 0)
                        {
                            random--;
                            if (random == 0)
                            {
                                _map[i, j] = -obj;
                                AddBall(_map[i, j], Pos[i, j], i, j);
                                isFind = true;
                                break;
                            }
                        }
                    }
                }
            }
            // StartCoroutine runs the growing loop up to its first yield before returning, so
            // every pending cell is already positive when AddNextThreeBall picks zero cells 0.1 s
            // later.
            StartCoroutine(SmallBallToLargeBall(_map));
            yield return new WaitForSeconds(0.1f);
            AddNextThreeBall(_map, Pos);
        }
        // Counts the move and enables one undo.
        totalMove++;
        _isBack = true;
    }
    /// <summary>
    /// Flips every negative cell in a to positive in place and grows its ball, recording the cells.
    /// It then checks each grown cell with the mode's rule and waits 0.5 s before removing each
    /// group found. It is called with _map, so a and _map are the same array.
    /// </summary>
    IEnumerator SmallBallToLargeBall(int[,] a)
    {
        var tmp = new List<Vec2>();
        for (var i = 0; i < Size; i++)
        {
            for (var j = 0; j < Size; j++)
            {
                if (a[i, j] < 0)
                {
                    tmp.Add(new Vec2(i,j));
                    // Finds the pending ball at this cell by its still-negative value before the
                    // cell is flipped.
                    foreach (var item in Balls.Where(item => item.GetComponent<BallControl>().row == i && item.GetComponent<BallControl>().col == j && item.GetComponent<BallControl>().value == a[i, j]))
                    {
                        item.GetComponent<BallControl>().SetSmallToLarge(-a[i,j]);
                        a[i, j] = -a[i, j];
                        break;
                    }
                }
            }
        }
        
        foreach (var item in tmp)
        {
            List<Vector2> check = new List<Vector2>();
            switch (PlayerPrefs.GetInt("mode"))
            {
                case 0:
                    check = CheckLine(_map, item.R, item.C);
                    break;
                case 1:
                    check = CheckSquareLine(_map, item.R, item.C);

                    break;
                case 2:
                    check = CheckBlocks(_map, item.R, item.C);

                    break;
            }
            if (check != null)
            {
                yield return new WaitForSeconds(0.5f);
                foreach (var series in check)
                {
                    foreach (var g in Balls.Where(_item => _item.GetComponent<BallControl>().row == (int) series.x && _item.GetComponent<BallControl>().col == (int) series.y && _item.GetComponent<BallControl>().value > 0))
                    {
                        Balls.Remove(g);
                        g.GetComponent<BallControl>().SetLargeToDestroy(g.tag);
                        _map[(int) series.x, (int) series.y] = 0;
                        break;
                    }
                }
                if (PlayerPrefs.GetInt("sound") == 1)
                {
                    audioSource.PlayOneShot(SoundDestroy);
                }
            }
        }
        // The destination is cleared only after all delayed clears have run.
        _pos2 = null;
    }

    void Select(Vec2 vec2,List<GameObject> b)
    {
        _pos1 = new Vec2(vec2.R,vec2.C);
        // Takes the first object at the cell; Update only calls this for cells holding a full
        // ball.
        foreach (var item in b.Where(item => item.GetComponent<BallControl>().row == vec2.R && item.GetComponent<BallControl>().col == vec2.C))
        {
            _ballSelect = item;
            _ballSelect.transform.GetChild(0).GetComponent<BallAnimationControl>().SelectBall(_ballSelect.tag);
            break;
        }
        if (PlayerPrefs.GetInt("sound") == 1)
        {
            audioSource.PlayOneShot(SoundJump);//bi bali boong
        }
    }
    void Deselect()
    {
        _ballSelect = null;
        _pos1 = null;
        _pos2 = null;
    }
    /// <summary>
    /// x and y are the board's world width and height. A width of 5 gives a cell width of 0.556 and
    /// w = 2.5, so _minX is -2.5 and the grid is centred horizontally, while _minY is shifted up by
    /// 1.1 world units.
    /// </summary>
    void InitMap(float x, float y)
    {
        _cellSizeX = x/Size;
        _cellSizeY = y/Size;
        _map = new int[Size, Size];
        Pos = new Vector3[Size, Size];
        Balls = new List<GameObject>();
        var w = Size * _cellSizeX / 2f;
        var h = Size * _cellSizeY / 2f;
        _minX = -w;
        _minY = -h+1.1f;
        for (var i = 0; i < Size; i++)
        {
            for (var j = 0; j < Size; j++)
            {
                _map[i, j] = 0;
                Pos[i, j] = new Vector3
                {
                    x = _minX + j * _cellSizeX + _cellSizeX / 2f,
                    y = _minY + i * _cellSizeY + _cellSizeY / 2f,
                    z = 0
                };
            }
        }
        // A save file from an earlier session is restored; otherwise a new board is dealt.
        if (File.Exists(Application.persistentDataPath + "/current.dat"))
        {
            Load();
        }
        else
        {
            FirstCreate(_map, Pos);
        }
        FindObjectOfType<General>().ShowBanner();
    }

    /// <summary>
    /// Starts a fresh game: switches the hint off, swaps the hint button sprite, scatters
    /// InitBallNum full balls and then adds the first pending balls.
    /// </summary>
    private void FirstCreate(int[,] a, Vector3[,] b)
    {
        PlayerPrefs.SetInt("hint", 0);
        PlayerPrefs.Save();
        var hintButton = GetComponent<MenuControl>().setting.transform.Find("HintButton").gameObject;
        hintButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/btn_hint_of");
        var totalInitBall = Size * Size;
        int random, i;
        // totalInitBall tracks the number of empty cells left. It starts at 81, so the first pick
        // is 1..81; each pass places one ball and decrements it, and the loop stops at 76, after
        // five balls.
        var limit = totalInitBall - InitBallNum;
        do
        {
            random = UnityEngine.Random.Range(0, totalInitBall--) + 1;
            var isFind = false;
            for (i = 0; i < Size; i++)
            {
                if (isFind) break;
                for (var j = 0; j < Size; j++)
                {
                    if (a[i, j] != 0) continue;
                    random--;
                    if (random != 0) continue;
                    // Range's integer upper bound is exclusive, so colours are 1..7.
                    a[i, j] = UnityEngine.Random.Range(0, 7)+1;
                    // Instantiate                    
                    AddBall(a[i, j], b[i, j], i, j);
                    isFind = true;
                    break;
                }
            }
        } while (totalInitBall > limit);
        AddNextThreeBall(a, b);
    }


    /// <summary>
    /// Loads the prefab "Ball" plus the colour, records the cell and value, and grows the ball to
    /// full scale over 0.5 s. Every grid ball must be in Balls, because all later lookups search
    /// that list by cell.
    /// </summary>
    private void AddBall(int type, Vector3 pos, int row, int col)
    {
        var rs = Resources.Load("Ball" + type);
        var go = Instantiate(rs, pos, Quaternion.identity) as GameObject;        
        go.GetComponent<BallControl>().SetPosition(row, col,type);
        go.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingLayerName = "large";
        Vector3 boundary = new Vector3(1f,1f,1f);
        iTween.ScaleTo(go, boundary, 0.5f);
        Balls.Add(go);
    }

    /// <summary>
    /// Stores the record only when no high score exists yet or the new one is higher.
    /// </summary>
    void SaveHighScore(int record)
    {
        if (PlayerPrefs.HasKey("highScore"))
        {
            var highScore = PlayerPrefs.GetInt("highScore");
            if (highScore < record)
            {
                PlayerPrefs.SetInt("highScore", record);
                PlayerPrefs.Save();
            }
        }
        else
        {
            PlayerPrefs.SetInt("highScore", record);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Places NextBallNum pending balls in random zero cells and shows their colours in the preview
    /// slots. A board with no cell &lt;= 0 ends the game instead.
    /// </summary>
    private void AddNextThreeBall(int[,] a, Vector3[,] b)
    {
        // CountEmptyCell counts cells <= 0 on _map; callers reach this point after pending balls
        // have grown, so the count matches the zero cells the loop walks.
        var emptyCellCount = CountEmptyCell(_map);
        if (emptyCellCount == 0)
        {
            //game over
            SaveHighScore(Score);    
            ScoreText.text = "Game over";
            // Game over: shows the popup and deletes the save file, so the next start deals a new
            // board.
            GetComponent<MenuControl>().ShowGameOverPopup(TimerFormatted, totalMove, Score);
            if (File.Exists(Application.persistentDataPath + "/current.dat"))
            {
                File.Delete(Application.persistentDataPath + "/current.dat");
            }
            FindObjectOfType<UnitySytalinAd>().ShowNativeAd();
            return;
        }
        int random, i;
        // Preview slot i gets the i-th new colour; three objects tagged "NextBall" are expected.
        var nextBall = GameObject.FindGameObjectsWithTag("NextBall"); // ball trong bang ball tiep theo
        for (i = 0; i < NextBallNum; i++)
        {
            
            // Same 1-based k-th-empty-cell pick as in FirstCreate, with the bound shrinking after
            // each placement.
            random = UnityEngine.Random.Range(0, emptyCellCount--) + 1;
            bool isFind = false;
            for (var j1 = 0; j1 < Size; j1++)
            {
                if (isFind) break;
                for (int j2 = 0; j2 < Size; j2++)
                {
                    if (a[j1, j2] != 0) continue;
                    random--;
                    if (random != 0) continue;
                    a[j1, j2] = -(UnityEngine.Random.Range(0, 7) + 1);
                    AddSubBall(a[j1, j2], b[j1, j2], j1, j2);
                    nextBall[i].GetComponent<Image>().sprite = _sprite[Mathf.Abs(a[j1, j2]) - 1];
                    isFind = true;
                    break;
                }
            }
        }
    }

    void AddSubBall(int i, Vector3 pos, int row, int col)
    {
        // The prefab comes from the absolute colour, while BallControl stores the negative value
        // so lookups can tell pending balls apart.
        var rs = Resources.Load("Ball" + Mathf.Abs(i));
        var go = Instantiate(rs, pos, Quaternion.identity) as GameObject;
        go.GetComponent<BallControl>().SetPosition(row, col,i);
        go.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingLayerName = "small";  
        
        // A pending ball is scaled to 0.35 only when hints are on; otherwise it keeps the prefab's
        // own scale until TurnOnHint or growth changes it.
        if (PlayerPrefs.GetInt("hint") == 1)
        {
            Vector3 boundary = new Vector3(0.35f, 0.35f, 1);
            iTween.ScaleTo(go, iTween.Hash("scale", boundary, "time", 0.5f, "oncompletetarget", gameObject));
        }
        
        Balls.Add(go);
    }
    int CountEmptyCell(int [,] a)
    {
        var count = 0;
        for (var i = 0; i < Size; i++)
        {
            for (var j = 0; j < Size; j++)
            {
                // Pending cells (negative) count as empty here.
                if (a[i, j] > 0) continue;
                count++;
            }
        }
        return count;
    }

    public void TurnOnHint()
    {
        foreach (var item in Balls)
        {
            // Only pending balls (negative value) are resized: TurnOnHint shows them at 0.35
            // scale, and TurnOffHint shrinks them to zero.
            if (item.GetComponent<BallControl>().value >= 0) continue;
            Vector3 boundary = new Vector3(0.35f,0.35f,1);
            iTween.ScaleTo(item, iTween.Hash("scale", boundary, "time", 0.5f, "oncompletetarget", gameObject));
        }
    }
    public void TurnOffHint()
    {
        foreach (var item in Balls)
        {
            if (item.GetComponent<BallControl>().value >= 0) continue;

            Vector3 boundary = new Vector3(0, 0, 0);
            iTween.ScaleTo(item, iTween.Hash("scale", boundary, "time", 0.5f, "oncompletetarget", gameObject));
        }
    }

    /// <summary>
    /// Breadth-first search that starts at the destination (i2, j2) and expands through cells &lt;=
    /// 0 until the source (i1, j1) is a neighbour of a dequeued cell. The source itself is never
    /// tested for passability. dadi and dadj hold each cell's parent; -1 marks unvisited and -2 the
    /// start. Because the search runs backward, BuildPath's walk from the source yields the path in
    /// travel order.
    /// </summary>
    private List<Vector2> FindPath(int[,] a,int i1,int j1,int i2,int j2)
    {
        var dadi = new int[Size,Size];
        var dadj = new int[Size,Size];
        // Each cell is enqueued at most once, so Size*Size slots always suffice.
        var qi = new int[Size*Size];
        var qj = new int[Size*Size];
        var head = 0;
        var tail = 0;
        int i;
        for (i = 0; i < Size; i++)
        {
            int j;
            for (j = 0; j < Size; j++) dadi[i, j] = -1;
        }
        qi[0] = i2; qj[0] = j2; dadi[i2, j2] = -2;
        while(head<=tail)
        {
            i = qi[head]; int j = qj[head]; ++head;
            // Neighbours are tried left, right, up, down; this order decides which of several
            // shortest paths is returned.
            if (j > 0) //check left
            {
                if(i==i1 && (j-1)==j1) { dadi[i1, j1] = i; dadj[i1, j1] = j; return BuildPath(dadi,dadj, i1, j1); }
                if (dadi[i, j - 1] == -1 && a[i, j - 1] <= 0) { ++tail; qi[tail] = i; qj[tail] = j-1; dadi[i, j - 1] = i; dadj[i, j - 1] = j; }
            }
            if (j < Size - 1) //check right
            {
                if (i == i1 && (j + 1) == j1) { dadi[i1, j1] = i; dadj[i1, j1] = j; return BuildPath(dadi, dadj, i1, j1); }
                if (dadi[i, j + 1] == -1 && a[i, j + 1] <= 0) { ++tail; qi[tail] = i; qj[tail] = j + 1; dadi[i, j + 1] = i; dadj[i, j + 1] = j; }
            }
            if (i > 0) //check up
            {
                if ((i - 1) == i1 && j == j1) { dadi[i1, j1] = i; dadj[i1, j1] = j; return BuildPath(dadi, dadj, i1, j1); }
                if (dadi[i - 1, j] == -1 && a[i - 1, j] <= 0) { ++tail; qi[tail] = i - 1; qj[tail] = j; dadi[i - 1, j] = i; dadj[i - 1, j] = j; }
            }
            if (i < Size - 1) //check down
            {
                if ((i + 1) == i1 && j == j1) { dadi[i1, j1] = i; dadj[i1, j1] = j; return BuildPath(dadi, dadj, i1, j1); }
                if (dadi[i + 1, j] == -1 && a[i + 1, j] <= 0) { ++tail; qi[tail] = i + 1; qj[tail] = j; dadi[i + 1, j] = i; dadj[i + 1, j] = j; }
            }
        }
        return null;
    }

    /// <summary>
    /// Walks parent links from the source until the -2 start marker, appending each cell as (row,
    /// column). temp keeps the old row, because i1 is overwritten before dadj is read. Source (0,0)
    /// and destination (0,2) give (0,0), (0,1), (0,2).
    /// </summary>
    private List<Vector2> BuildPath(int[,] dadi, int [,] dadj,int i1,int j1)
    {
        var temp = 0;
        var rs = new List<Vector2>();
        do
        {
            rs.Add(new Vector2(i1, j1));
            temp = i1;
            i1 = dadi[i1, j1];
            if (i1 == -2) break;
            j1 = dadj[temp, j1];
        } while (i1 != -2);
        return rs;
    }

    /// <summary>
    /// Mode 0 rule: for each of four directions (horizontal, vertical and the two diagonals),
    /// counts equal values on both sides of the centre plus the centre itself. A run of five or
    /// more is cleared.
    /// </summary>
    private List<Vector2> CheckLine(int[,] a,int iCenter,int jCenter)
    {
        var rs = new List<Vector2>();
        var delta = new[] {0, 1, 1, 1};//trai phai tren duoi cheo goc
        var deltaJ = new[] {1, 0, -1, 1};
        for (var k = 0; k < 4; k++)//check 4 huong
        {
            int count;
            int i, j;
            for ( count = 0, i = iCenter + delta[k], j = jCenter + deltaJ[k];; i += delta[k], j += deltaJ[k])
            {//check duong thang
                if (!IsInside(i, j)) break;
                if (a[i, j] != a[iCenter, jCenter]) break;
                count++;
            }
            // After this loop, i and j sit one step past the negative end of the run.
            for (i = iCenter - delta[k], j = jCenter - deltaJ[k];; i -= delta[k], j -= deltaJ[k])
            {
                if (!IsInside(i, j)) break;
                if (a[i, j] != a[iCenter, jCenter]) break;
                count++;
            }
            count++;
            if (count >= 5)//tim thay 5 ball cung mau
            {
                // Steps forward count times from past the negative end to re-walk the run,
                // skipping the centre. Example: a run in row 3 over columns 0..4 with the centre
                // at column 2 counts 2 + 2 + 1 = 5, then visits (3,0), (3,1), (3,3) and (3,4).
                while (count-- > 0)
                {//add ball to xoa vo result
                    i += delta[k];
                    j += deltaJ[k];
                    if (i != iCenter || j != jCenter)
                    {
                        rs.Add(new Vector2(i,j));
                    }                    
                }
            }
        }

        // The centre is added once even when several directions qualify, so the score is the
        // number of listed cells, for example 5 for a single line.
        if (rs.Count > 0)
        {
            rs.Add(new Vector2(iCenter, jCenter));
        }
        else
        {
            rs = null;
        }
        if (rs !=null)
        {
            _isDestroy = true;
            // Also records the clear for undo; each check call overwrites these fields.
            _addScore = rs.Count;
            AddScore(_addScore);
        }
        else
        {
            _isDestroy = false;
        }
        return rs;
    }

    /// <summary>
    /// Mode 1 rule: the eight neighbours are marked where they share the centre's colour. Rows 0..3
    /// of index are five consecutive ring positions, which with the centre form a 2×3 rectangle;
    /// rows 4..7 are three positions, which with the centre form a 2×2 square.
    /// </summary>
    private List<Vector2> CheckSquareLine(int[,] a, int iCenter, int jCenter)
    {
        var rs = new List<Vector2>();
        // Neighbour offsets in ring order: left-below, left, left-above, above, right-above,
        // right, right-below, below, taking the row as y.
        int[] di = { -1, 0, 1, 1, 1, 0, -1, -1 };
        int[] dj = { -1, -1, -1, 0, 1, 1, 1, 0 };
        int[] flag = { 0, 0, 0, 0, 0, 0, 0, 0 };
        var index= new[,]
        {
            { 1, 2, 3, 4, 5 },
            { 3, 4, 5, 6, 7 },
            { 5, 6, 7, 0, 1 },
            { 7, 0, 1, 2, 3 },
            { 1, 2, 3, -1, -1 },
            { 3, 4, 5, -1, -1 },
            { 5, 6, 7, -1, -1 },
            { 7, 0, 1, -1, -1 }
        };
        var val = a[iCenter, jCenter];
        for (var i = 0; i < 8; i++)
        {
            var k = iCenter + di[i];
            var j = jCenter + dj[i];
            if (IsInside(k, j))
            {             
                if (a[k, j] == val)
                {
                    flag[i] = 1;
                }                
            }
        }
        for (var i = 0; i < 8; i++)
        {
            var size = i <= 3 ? 5 : 3;
            var matched = 1;
            int j;
            for (j = 0; j < size; j++)
            {
                if (flag[index[i, j]] != 1)
                {
                    matched = 0;
                    break;
                }
            }
            // Each matching pattern appends its cells, so cells shared by several patterns are
            // listed and scored more than once. With all eight neighbours matching, the list holds
            // 4×5 + 4×3 + 1 = 33 entries and the score rises by 33.
            if (matched == 1)
            {
                for (j = 0; j < size; j++)
                {
                    var vector2 = new Vector2();
                    vector2.x = iCenter + di[index[i, j]];
                    vector2.y = jCenter + dj[index[i, j]];
                    rs.Add(vector2);
                }
            } 
        }
        if (rs.Count > 0)
        {
            rs.Add(new Vector2(iCenter, jCenter));
        }
        else
        {
            rs = null;
        }
        if (rs != null)
        {
            _isDestroy = true;
            _addScore = rs.Count;
            AddScore(_addScore);
        }
        else
        {
            _isDestroy = false;
        }
        return rs;
    }

    /// <summary>
    /// Mode 2 rule: flood fill over the four orthogonal neighbours that share the centre's value. A
    /// connected group of seven or more cells is cleared and scores its size.
    /// </summary>
    private List<Vector2> CheckBlocks(int [,] a,int iCenter,int jCenter)
    {
        var rs = new List<Vector2>();
        var queueLeft = new int[Size*Size];
        var queueRight = new int[Size*Size];
        var isVisited = new int[Size,Size];
        int[] di = {1, 0, -1,0};
        int[] dj = { 0, 1, 0, -1 };
        var front = 0;
        var rear = 0;
        for (var i = 0; i < Size; i++)
        {
            for (var j = 0; j < Size; j++)
            {
                // In this array 1 means not yet visited; a cell is set to 0 when it is queued.
                isVisited[i, j] = 1;
            }
        }
        isVisited[iCenter,jCenter] = 0;
        var val = a[iCenter, jCenter];
        queueLeft[front] = iCenter;
        queueRight[front] = jCenter;
        rs.Add(new Vector2(iCenter,jCenter));
        while (front<=rear)
        {
            var i = queueLeft[front];
            var j = queueRight[front];
            front++;
            for (var k = 0; k < 4; k++)
            {
                var di2 = i + di[k];
                var dj2 = j + dj[k];
                if (!IsInside(di2, dj2)) continue;
                if (isVisited[di2, dj2] != 1 || a[di2, dj2] != val) continue;
                rear ++;
                queueLeft[rear] = di2;
                queueRight[rear] = dj2;
                isVisited[di2,dj2] = 0;
                rs.Add(new Vector2(di2,dj2));
            }
        }
        if (rs.Count < 7)
        {
            rs = null;
        }
        if (rs != null)
        {
            _isDestroy = true;
            _addScore = rs.Count;
            AddScore(_addScore);
        }
        else
        {
            _isDestroy = false;
        }
        return rs;
    }
    bool IsInside(int i, int j)
    {
        return i >= 0 && i < Size && j >= 0 && j < Size;
    }

    public void AddScore(int newScore)
    {
        // Adds the points and refreshes both the GUIText and the tagged score label.
        Score += newScore;
        UpdateScore();
    }

    void UpdateScore()
    {
        ScoreText.text = "Score: " + Score;
        ShowScore(Score);
    }

    /// <summary>
    /// Starts a new game: closes the menu, drops undo history, destroys every ball, zeroes the
    /// grid, deals a fresh board, resets timer and move count, and deletes the save file. It then
    /// shows a native ad and reports a new game to analytics.
    /// </summary>
    public void Reset()
    {
        GetComponent<MenuControl>().NoPress();
        _oldMapList.Clear();
        foreach (var item in Balls)
        {
            Destroy(item);
        }
        Balls.Clear();
        for (var i = 0; i < Size; i++)
            for (var j = 0; j < Size; j++)
                _map[i, j] = 0;
        _ballSelect = null;
        _pos1 = null;
        _pos2 = null;
        Score = 0;
        UpdateScore();
        FirstCreate(_map, Pos);
        Timer = 0;
        totalMove = 0;
        _isBack = false;

        if (File.Exists(Application.persistentDataPath + "/current.dat"))
        {
            File.Delete(Application.persistentDataPath + "/current.dat");
        }
        FindObjectOfType<UnitySytalinAd>().ShowNativeAd();
        FindObjectOfType<AECanvas>().AnalyticsStartNewGame();
    }

    /// <summary>
    /// When AEGlobals.SHOW_WPS is set: nothing happens with an empty history. Right after a move,
    /// the top snapshot duplicates _oldMap, so it is discarded and MoveBack restores directly.
    /// Otherwise the undo popup is shown, whose OK runs UndoPopupOK. When the flag is off, MoveBack
    /// runs and does nothing unless a move has just completed.
    /// </summary>
    public void MoveBackMulti()
    {
        if (AEGlobals.SHOW_WPS)
        {
            if (_oldMapList.Count == 0)
            {
                return;
            }
            if (_isBack)
            {
                _oldMapList.Pop();
                MoveBack();
            }
            else
            {
                GetComponent<MenuControl>().ShowUndoPopup();
            }
        }
        else
        {
            MoveBack();
        }
    }

    /// <summary>
    /// Loads the most recent stored snapshot into _oldMap and undoes to it. The loop stops at
    /// Length-1 because the trailing comma leaves an empty last element: "0,0,3,0,1,0," splits into
    /// 7 parts, giving the triples at 0 and 3.
    /// </summary>
    public void UndoPopupOK()
    {
        _isBack = true;
        var temp = _oldMapList.Pop();
        var temp2 = temp.Split(',');
        for (var i = 0 ;i<temp2.Length-1;i+=3)
        {
            var row = int.Parse(temp2[i]);
            var col = int.Parse(temp2[i+1]);
            var val = int.Parse(temp2[i+2]);
            _oldMap[row, col] = val;
        }
        MoveBack();
    }

    /// <summary>
    /// Restores every cell that differs from _oldMap: destroys the first ball object at that cell,
    /// then re-creates a full or pending ball to match.
    /// </summary>
    public void MoveBack()
    {
        if (!_isBack) return;                 
        _pos1 = null;
        if (_ballSelect != null)
        {
          _ballSelect.transform.GetChild(0).GetComponent<BallAnimationControl>().IdleBall(_ballSelect.tag);
            _ballSelect = null;       
        }
        var nextBall = GameObject.FindGameObjectsWithTag("NextBall"); // ball trong bang ball tiep theo
        var count = 0;
        for (var i = 0; i < Size; i++)
        {
            for (var j = 0; j < Size; j++)
            {
                if (_map[i, j] != _oldMap[i, j])
                {
                    foreach (var item in Balls.Where(item => item.GetComponent<BallControl>().row == i && item.GetComponent<BallControl>().col == j))
                    {
                        Balls.Remove(item);
                        Destroy(item);
                        break;
                    }
                    _map[i, j] = _oldMap[i, j];
                    if (_oldMap[i, j] > 0)
                    {
                        AddBall(_oldMap[i, j], Pos[i, j], i, j);
                    }
                    else if(_oldMap[i, j] < 0)
                    {
                        AddSubBall(_oldMap[i, j], Pos[i, j], i, j);
                        // Preview slots are refilled only from changed pending cells, in row-major
                        // order, up to NextBallNum.
                        if (count < NextBallNum)
                        {                            
                            nextBall[count].GetComponent<Image>().sprite = _sprite[Mathf.Abs(_oldMap[i, j]) - 1];
                            count++;
                        }
                    }                    
                }
            }
        }
        // Takes back the points of the last clear when the latest check recorded one.
        if (_isDestroy)
        {
            Score -= _addScore;
            UpdateScore();
            _isDestroy = false;
        }
        _isBack = false;
        countBackPress++;
        // A native ad is shown on every third undo.
        if (countBackPress%3 == 0)
        {
            FindObjectOfType<UnitySytalinAd>().ShowNativeAd();
        }
    }

    /// <summary>
    /// Writes time, score and the flattened grid to current.dat with BinaryFormatter, replacing any
    /// earlier file. A board with no cell &lt;= 0 is not saved.
    /// </summary>
    public void Save()
    {
        int emptyCellCount = CountEmptyCell(_map);
        if (emptyCellCount == 0)
        {
            return;
        }
        var saveModel = new SaveModel
        {
            time = Timer,
            score = Score,
            map = Utility.Convert2DTo1DArray(_map, Size, Size)
        };
        if (File.Exists(Application.persistentDataPath + "/current.dat"))
        {
            File.Delete(Application.persistentDataPath + "/current.dat");
        }
        var bf = new BinaryFormatter();
        var file = File.Open(Application.persistentDataPath + "/current.dat", FileMode.Create);
        bf.Serialize(file, saveModel);
        file.Close();
        print("save");
    }

    /// <summary>
    /// Restores a saved game. A saved board with no cell &lt;= 0 starts a new game instead;
    /// otherwise grid, timer and score are restored and every ball object is re-created. Any
    /// exception during reading falls back to FirstCreate on the current _map.
    /// </summary>
    public void Load()
    {
        var path = Application.persistentDataPath + "/current.dat";
        
        if (File.Exists(path))
        {
            using (var file = File.Open(path, FileMode.Open))
            {
                try
                {
                    var bf = new BinaryFormatter();
                    var saveModel = (SaveModel)bf.Deserialize(file);
                    int tmpEmpty = CountEmptyCell(Utility.Convert1DTo2DArray(saveModel.map, Size, Size));
                     
                    //or if user open and exit app when chance wins
                    if (tmpEmpty == 0)
                    {
                        _map = new int[Size, Size];
                        FirstCreate(_map, Pos);
                    }
                    else
                    {
                        _map = Utility.Convert1DTo2DArray(saveModel.map, Size, Size);
                        Timer = saveModel.time;
                        Score = saveModel.score;
                        UpdateScore();
                        var nextBall = GameObject.FindGameObjectsWithTag("NextBall"); // ball trong bang ball tiep theo
                        var count = 0;
                        for (var i = 0; i < Size; i++)
                        {
                            for (var j = 0; j < Size; j++)
                            {
                                if (_map[i, j] > 0)
                                {
                                    AddBall(_map[i, j], Pos[i, j], i, j);
                                }
                                else if (_map[i, j] < 0)
                                {
                                    AddSubBall(_map[i, j], Pos[i, j], i, j);
                                    if (count < NextBallNum)
                                    {
                                        // Preview slots take the first three pending colours in
                                        // row-major order.
                                        nextBall[count].GetComponent<Image>().sprite = _sprite[Mathf.Abs(_map[i, j]) - 1];
                                        count++;
                                    }
                                }
                            }

                        }
                    }
                }
                catch (System.Exception)
                {
                    FirstCreate(_map, Pos);
                }

            }
        }
    }

    /// <summary>
    /// Applies the same high-score rule as SaveHighScore, then loads the scene with the given build
    /// index.
    /// </summary>
    public void NavigateScene(int index)
    {
        if (PlayerPrefs.HasKey("highScore"))
        {
            var highScore = PlayerPrefs.GetInt("highScore");
            if (highScore < Score)
            {
                PlayerPrefs.SetInt("highScore", Score);
                PlayerPrefs.Save();
            }
        }
        else
        {
            PlayerPrefs.SetInt("highScore", Score);
            PlayerPrefs.Save();
        }
        Application.LoadLevel(index);
    }

    public void LoadPrivacyPolicy()
    {
        // Saves first, because Application.OpenURL hands the link to the system and the game may
        // be paused or left.
        Save();
        Application.OpenURL("http://privacy-policy.example/ecopolicy/policy.html");
    }
}
