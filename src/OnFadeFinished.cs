// Called when a window's fade finished: true after fading in, false after fading out.
public delegate void OnFadeFinished(bool fadeIn);
