/*
 * Caches the Animator on Start and writes poseOnStart into its "pose" integer parameter; SetPose
 * can change that parameter later and does nothing when no Animator was found.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Animator Pose Selector")]
public class AnimatorPoseSelector : MonoBehaviour
{
    public AvatarPose poseOnStart;

    private Animator avatar;

    public AnimatorPoseSelector()
    {
        poseOnStart = AvatarPose.Stand;
    }

    public virtual void Start()
    {
        avatar = GetComponent<Animator>();
        SetPose((int)poseOnStart);
    }

    public virtual void SetPose(int pose)
    {
        if (avatar != null)
        {
            avatar.SetInteger("pose", pose);
        }
    }
}
