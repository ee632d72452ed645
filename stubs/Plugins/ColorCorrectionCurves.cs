// Stands in for the engine's standard-assets image effect ColorCorrectionCurves: a component on the game camera that is
// switched on and off (enabled); nothing is drawn here, so it has no effect on a picture.
using UnityEngine;

public class ColorCorrectionCurves : MonoBehaviour
{
}
