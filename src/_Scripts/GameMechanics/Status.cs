using UnityEngine;

public class Status : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Application.targetFrameRate = 60;
    }
    
    // Update is called once per frame
    void Update()
    {
        

    }
    private void OnGUI()
    {
        GUI.Label(new Rect(0, 0, 100, 100), ((int)(1/Time.deltaTime)).ToString());
    }
}
