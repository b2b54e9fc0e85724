/*
 * Holds a ball's board cell and value; SetSmallToLarge grows a next-turn ball to full size on the
 * "large" sorting layer over 0.5 s, and SetLargeToDestroy plays the child's destroy animation,
 * removing the ball 0.5 s later.
 */
using UnityEngine;

public class BallControl : MonoBehaviour
{
    public int row;
    public int col;
    public int value;   // am: bong nho cua luot sau

    public void SetPosition(int row, int col, int value)
    {
        this.row = row;
        this.col = col;
        this.value = value;
    }

    public void SetSmallToLarge(int value)
    {
        this.value = value;
        transform.GetChild(0).GetComponent<SpriteRenderer>().sortingLayerName = "large";
        iTween.ScaleTo(gameObject, new Vector3(1f, 1f, 1f), 0.5f);
    }

    public void SetLargeToDestroy(string tag)
    {
        transform.GetChild(0).GetComponent<BallAnimationControl>().DestroyBall(tag);
        Destroy(gameObject, 0.5f);
    }
}
