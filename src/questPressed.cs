using UnityEngine;


public class questPressed : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Finds the page by the object name "QuestPage" and passes on this button.
    /// </summary>
    void OnClick() {
        CUtilities.logDebug("Pressed");
        GameObject.Find("QuestPage").GetComponent<CUI_QuestPage>().questChanged(this.gameObject);
    }
}
