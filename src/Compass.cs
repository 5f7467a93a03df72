using UnityEngine;

public class Compass : MonoBehaviour
{
    public GameObject camera; // The player's camera

    void Start()
    {
     
    }

    void Update()
    {
        // Without a camera assigned, the compass keeps its last rotation.
        if (camera != null)
        {
            //create a rotation that looks similar to a compass
            gameObject.transform.localRotation = Quaternion.Euler(0, -camera.transform.eulerAngles.y, 0);
        }
    }
}
