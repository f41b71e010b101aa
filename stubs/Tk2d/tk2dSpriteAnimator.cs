// Stand-in for 2D Toolkit's tk2dSpriteAnimator: remembers whether its clip plays and at which frame.
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
    bool mPlaying;
    int mFrame;

    public void Play()
    {
        mPlaying = true;
    }

    public void Stop()
    {
        mPlaying = false;
    }

    public void StopAndResetFrame()
    {
        mPlaying = false;
        mFrame = 0;
    }
}
