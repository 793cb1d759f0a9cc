using System.Collections;
using UnityEngine;
using SimpleJSON;
using ROSBridgeLib.geometry_msgs;
/// <summary>
/// Places scene Frame objects from tf transforms, keyed by frame_id.
/// </summary>
public class TFSubscriber : BaseSubscriber
{
    // Use this for initialization
    public Frame[] frames;
    Hashtable frameTransforms;
    void Start()
    {
        topic = "tf";
        messageType = "tf/tfMessage";

        frameTransforms = new Hashtable();
        // Replaces anything assigned in the inspector with all Frame objects in the scene.
        frames= FindObjectsOfType<Frame>();
        foreach (Frame frame in frames)
        {
            // Hashtable.Add throws if two Frames share a frame_id.
            frameTransforms.Add(frame.frame_id, frame.transform);
        }

    }
    override public ROSBridgeMsg Parse(JSONNode msg)
    {
        return new TransformsMsg(msg["msg"]);
    }
    override public void OnMessage()
    {
        TransformsMsg transforms = (TransformsMsg)GetTopParsedPackage();
        if (transforms == null)
        {
            return;
        }
        UpdateTransform(transforms);
    }

    private void UpdateTransform(TransformsMsg transforms)
    {
        foreach(TransformMsg transform in transforms.transforms){
            if (frameTransforms == null) continue;
            // A frame id with no matching Frame returns null, so that transform is skipped.
            Transform parentTransform = (Transform)frameTransforms[transform.frameId];
            Transform childTransfrom = frameTransforms[transform.childFrameId] as Transform;
            if (parentTransform != null && childTransfrom!=null)
            {

                // The translation and rotation are applied in the parent's space, and the child's
                // world pose is set directly.
                childTransfrom.position = parentTransform.TransformPoint(transform.translation.ToVector3());
                childTransfrom.rotation = parentTransform.rotation* transform.rotation.ToQuaternion();
            }
        }
    }

}
