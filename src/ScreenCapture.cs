/*
 * Captures the screen at the end of a frame, crops it to a centred 2:1 region, scales it on the
 * GPU to the configured screenshot size, encodes it as JPEG at quality 99 and hands the bytes and
 * texture to the stored callback. ScaleTexture depends on _gpu_scale leaving its render texture
 * active.
 */
using UnityEngine;
using System.Collections;

public class ScreenCapture : MonoBehaviour
{
    public delegate void ScreenshotSaveComplete(byte[] bytes, Texture2D texture);
    private ScreenshotSaveComplete onScreenshotSaveComplete;
    
    internal const float m_screenshotAspectRatio = 2f;
    public void SaveScreenshot(ScreenshotSaveComplete callback = null)
    {
        // Stored in a field, so starting a second capture before the first finishes replaces the
        // callback that both will call.
        onScreenshotSaveComplete = callback;
        StartCoroutine(SaveScreenshot_ReadPixelsAsynch());
    }

    IEnumerator SaveScreenshot_ReadPixelsAsynch()
    {
        yield return new WaitForEndOfFrame();

        Texture2D texture = null;

        float screenAspectRatio = (float)Screen.width / (float)Screen.height;
        // Example: 1920x1080 is narrower than 2:1, so crop is 1080 - 960 = 120 and a 1920x960
        // strip is read from y 60; 2560x1080 is wider, so crop is 400 and 2160x1080 is read from x
        // 200.
        if (screenAspectRatio < m_screenshotAspectRatio)
        {
            //4:3
            int crop = (int)(Screen.height - (Screen.width / m_screenshotAspectRatio));
            texture = new Texture2D(Screen.width, Screen.height - crop, TextureFormat.RGB24, false);
            texture.ReadPixels(new Rect(0, crop * .5f, Screen.width, Screen.height - crop), 0, 0);
        }
        else if (screenAspectRatio > m_screenshotAspectRatio)
        {
            //21:9
            int crop = (int)(Screen.width - (Screen.height * m_screenshotAspectRatio));
            texture = new Texture2D(Screen.width - crop, Screen.height, TextureFormat.RGB24, false);
            texture.ReadPixels(new Rect(crop * .5f, 0, Screen.width - crop, Screen.height), 0, 0);
        }
        else
        {
            texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        }

        if(!texture) yield return 0;

        ScaleTexture(texture, PlayerProfile.gameData.gameVars.trackScreenshotWidth, PlayerProfile.gameData.gameVars.trackScreenshotHeight, FilterMode.Trilinear);
        yield return 0;

        byte[] bytes = texture.EncodeToJPG(99);

        if (onScreenshotSaveComplete != null) onScreenshotSaveComplete(bytes, texture);
    }

    private void _gpu_scale (Texture2D src, int width, int height, FilterMode fmode)
    {
        src.filterMode = fmode;
        src.Apply(true);

        RenderTexture rtt = new RenderTexture (width, height, 32);
        Graphics.SetRenderTarget(rtt);

        // Maps the target to a unit square with y flipped, so drawing the rectangle 0..1 fills the
        // whole render texture.
        GL.LoadPixelMatrix (0,1,1,0);
        GL.Clear (true, true, new Color (0, 0, 0, 0));
        Graphics.DrawTexture(new Rect (0, 0, 1, 1), src);
    }

    private void ScaleTexture(Texture2D tex, int width, int height, FilterMode mode)
    {
        Rect texR = new Rect(0,0,width,height);
        RenderTexture previous = RenderTexture.active;
        _gpu_scale(tex,width,height,mode);
        RenderTexture rtt = RenderTexture.active;

        // Resize reallocates the texture at the new size, and ReadPixels then fills it from the
        // active scaled render texture before the previous target is restored.
        tex.Resize(width, height);
        tex.ReadPixels(texR,0,0,true);
        RenderTexture.active = previous;
        rtt.Release();
        Destroy(rtt);
        tex.Apply(true);
    }
}
