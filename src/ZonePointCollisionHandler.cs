/*
 * Forwards trigger enter and exit events to the CGame on the object named GameController, passing
 * the other collider, this object, and true on enter or false on exit.
 */
using UnityEngine;

public class ZonePointCollisionHandler : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnTriggerEnter(Collider collider)
    {
        GameObject controller = GameObject.Find("GameController");
        CGame myGame = controller.GetComponent<CGame>();

        myGame.ZonePointCollisionUpdate(collider, this.gameObject, true);
    }

    private void OnTriggerExit(Collider collider)
    {
        GameObject controller = GameObject.Find("GameController");
        CGame myGame = controller.GetComponent<CGame>();

        myGame.ZonePointCollisionUpdate(collider, this.gameObject, false);
    }
}
