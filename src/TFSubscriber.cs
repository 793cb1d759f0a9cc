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
        foreach(TransformMsg transformMsg in transforms.transforms){
            if (frameTransforms == null) continue;
            // A frame id with no matching Frame returns null, so that transform is skipped.
            Transform parentTransform = (Transform)frameTransforms[transformMsg.frameId];
            Transform childTransform = frameTransforms[transformMsg.childFrameId] as Transform;
            if (parentTransform != null && childTransform!=null)
            {

                // The translation and rotation are applied in the parent's space, and the child's
                // world pose is set directly.
                childTransform.position = parentTransform.TransformPoint(transformMsg.translation.ToVector3());
                childTransform.rotation = parentTransform.rotation* transformMsg.rotation.ToQuaternion();
            }
        }
    }

}
