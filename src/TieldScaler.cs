/*
 * Holds a map position, a validity flag and a scale rate slider for a scene object.
 */
using UnityEngine;

public class TieldScaler : MonoBehaviour {
    public Vector2 tieldMapPosition;
    public bool valid = true;
    [Range(0f, 1.0f)]
    public float scaleRate = 0.1f;
}
