/*
 * Plays a ball's select, idle or destroy animation by joining a fixed prefix with the caller's
 * identifier string.
 */
using UnityEngine;

public class BallAnimationControl : MonoBehaviour {

    
    protected Animator animator;



    // Use this for initialization
    void Start()
    {
     
        animator = GetComponent<Animator>();
    
    }

    public void SelectBall(string i)
    {
        // With i = "2", this plays the state named SelectB2.
        animator.Play("SelectB"+i);
    }

    public void IdleBall(string i)
    {
        animator.Play("IdleB" +i);
    }

    public void DestroyBall(string i)
    {
        animator.Play("DesB"+i);
    }
        
 

}
