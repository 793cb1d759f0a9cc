using UnityEngine;

/// <summary>
/// Marks a scene object as the tf frame named by frame_id, for TFSubscriber.
/// </summary>
public class Frame : MonoBehaviour {
    public string frame_id;
}
