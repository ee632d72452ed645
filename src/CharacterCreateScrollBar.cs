/*
 * Unity component whose scroll-bar handler only writes a debug log; Start and Update do nothing.
 */
using UnityEngine;

public class CharacterCreateScrollBar : MonoBehaviour {
    private void Start () {
    }
    private void Update () {
    }
    private void OnScrollBarChange (UIScrollBar sb) {
        CUtilities.logDebug ("OnScrollbarChange");
    }
}
