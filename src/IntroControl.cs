using UnityEngine;

public class IntroControl : MonoBehaviour 
{
    // Use this for initialization
    void Start () 
    {

    }
    
    // Update is called once per frame
    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.Back();
        }        
    }
    
    public void Back()
    {
        Application.LoadLevel (0);
    }
}
