/*
 * Renders a camera to image files with a derived alpha channel. The static EXT class holds one
 * global output format that decides the extension, render and texture formats and the encoder, and
 * SaveViewport reads it wherever it builds textures or writes files. A capture renders the camera
 * three times, compares an 8-bit render on black with one on white to estimate per-pixel coverage,
 * divides the third render by that coverage, and writes the result under a folder relative to
 * Application.dataPath.
 */
using UnityEngine;
using System.IO;
using System;

public static class EXT
{
    public enum Format
    {
        PNG,
        EXR,
    }
    public static Format format = Format.PNG;

    public static int index {
        get { return (int)format; }
        set { format = (Format)value; }
    }

    public static bool png {
        get { return format == Format.PNG; }

    }

    public static bool exr {
        get { return format == Format.EXR; }
    }

    public static string ext
    {
        get {
            switch (format)
            {
                case Format.EXR:
                    return ".exr";
                case Format.PNG:
                    return ".png";
                default:
                    return ".png";
            }
        }
    }

    public static RenderTextureFormat render
    {
        get
        {
            switch (format)
            {
                case Format.EXR:
                    return RenderTextureFormat.DefaultHDR;
                case Format.PNG:
                    return RenderTextureFormat.ARGB32;
                default:
                    return RenderTextureFormat.ARGB32;
            }
        }
    }

    public static TextureFormat texture
    {
        get
        {
            switch (format)
            {
                case Format.EXR:
                    return TextureFormat.RGBAFloat;
                case Format.PNG:
                    return TextureFormat.RGBA32;
                default:
                    return TextureFormat.RGBA32;
            }
        }
    }

    public static void Set(Format f) { format = f; }
}




public class SaveViewport : MonoBehaviour
{
    // ----------------------------------------------------------------
    // Global variables:

    [Header("Cam and textures:")]
    public Camera m_cam;
    [HideInInspector]
    public Color m_camColor = Color.white;
    [HideInInspector]
    public Texture2D m_hdriTexture;
    [HideInInspector]
    public Texture2D m_mainTexture;
    [HideInInspector]
    public Texture2D m_proofTexture;
    [HideInInspector]
    public Texture2D m_alphaTexture;
    /// <summary>
    /// Appended to the file name as a four-digit suffix and incremented after every Capture,
    /// including captures that are given their own name and frame.
    /// </summary>
    public int m_frameNum = 0;
    [ReadOnly]
    public Rect m_screenSize;
    [HideInInspector]
    public EXT.Format m_format = 0;
    /// <summary>
    /// Passed as the mode flag of CalculateAlpha: false estimates alpha from the black and white
    /// renders, true uses the brightest channel of the black render.
    /// </summary>
    public bool m_sampleAdditiveContent = false;

    [Header("Output formats:")]
    public Rect m_textureSize = new Rect(0f, 0f, 1024, 1024);
    public float m_alphaThreshold = 0.00390625f;
    public float m_colorScale = 1f;

    [Header("Output Paths:")]
    public string m_basePath = "../Render/New_FX";
    public string m_fileName = "New_FX_frame";


    // ----------------------------------------------------------------
    // Boot functions:

    public void FixParams()
    {
        // Falls back to the main camera, then sizes m_screenSize from the camera's pixel
        // dimensions; called from Start, OnEnable and every Capture.
        if (m_cam == null)
            m_cam = Camera.main;

        m_screenSize = new Rect(0f, 0f, m_cam.pixelWidth, m_cam.pixelHeight);
    }


    // ----------------------------------------------------------------
    // Functional methods:

    public static Texture2D CaptureFrame(Color c, Camera cam, Rect screenSize, Rect textureSize, bool hdr = false)
    {
        // The camera's target and background colour are saved first and restored after reading, so
        // a capture leaves those camera settings as they were.
        RenderTexture prevRenderTexture = cam.targetTexture;
        Color prevCamColor = cam.backgroundColor;

        cam.backgroundColor = c;
        // With hdr set, both textures follow the global EXT format, so an HDR capture is only
        // float when EXR is selected; the output size comes from textureSize.
        Texture2D output = new Texture2D((int)textureSize.width, (int)textureSize.height, hdr ? EXT.texture : TextureFormat.RGBA32, false);
        RenderTexture rt = new RenderTexture((int)textureSize.width, (int)textureSize.height, 32, hdr ? EXT.render : RenderTextureFormat.ARGB32);

        RenderTexture.active = rt;
        cam.targetTexture = rt;
        cam.Render();

        // ReadPixels copies from RenderTexture.active, which is why rt was made active before
        // rendering.
        output.ReadPixels(
            new Rect(0, 0, rt.width, rt.height), 0, 0);
        output.Apply();

        RenderTexture.active = null;
        cam.targetTexture = prevRenderTexture;
        rt.Release();
        DestroyImmediate(rt);
        cam.backgroundColor = prevCamColor;

        return output;
    }

    static Texture2D CalculateAlpha(
        Texture2D main,
        Texture2D proof,
        Texture2D hdri,
        bool mode = false,
        float alphaThreshold = 0.00390625f,
        float colorScale = 1f)
    {
        // All three arrays are indexed with the main texture's length, so the three textures must
        // share one size, as they do when Capture renders them with the same textureSize.
        Color[] mc = main.GetPixels();
        Color[] pc = proof.GetPixels();
        Color[] hc = hdri.GetPixels();
        float alpha = 1f;

        for (int i = 0; i < mc.Length; i++)
        {
            // Example for the default mode: an empty pixel reads black on black and white on
            // white, giving white - white + black with grayscale 0; a fully opaque pixel reads the
            // same colour on both backgrounds, giving white with grayscale 1.
            if (!mode)
            {
                // Computed: additive effect presented in the setting: 
                alpha = (Color.white - pc[i] + mc[i]).grayscale;
            }
            else
            {
                // Maximized output: maximum component in the color stack
                alpha = Mathf.Min(mc[i].maxColorComponent, 1f);
            }

            // Un-premultiplies against the black background: with alpha 0.5 an HDR colour of (0.2,
            // 0.1, 0) becomes (0.4, 0.2, 0) before colorScale, and the alpha channel is then
            // replaced by the clamped coverage.
            hc[i] = ((alpha > alphaThreshold) ? hc[i] / alpha : hc[i]) * colorScale;
            hc[i].a = Mathf.Max(alpha, 0f);
        }

        Texture2D result = new Texture2D(hdri.width, hdri.height, EXT.texture, false);
        result.SetPixels(hc);
        result.Apply();

        return result;
    }


    // ----------------------------------------------------------------
    // Path functions:

    public string TexturePath()
    {
        // Strips a trailing separator from the stored base path itself, so the field is changed
        // and not just the returned string.
        if (m_basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            m_basePath = m_basePath.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            
        return TexturePath(m_basePath);
    }

    public static string TexturePath(string basePath)
    {
        // Alternate separators are replaced with the platform one; the default base path starts
        // with .. and so resolves to a folder beside the one Application.dataPath names.
        return (Application.dataPath + System.IO.Path.DirectorySeparatorChar + basePath).Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
    }

    public static string TextureFilename(string basePath, string fileName, int i)
    {
        // Example with the default names and PNG: frame 7 gives
        // .../Render/New_FX/New_FX_frame_0007.png, while any negative i drops the suffix and gives
        // .../New_FX_frame.png.
        return (
            TexturePath(basePath) + 
            System.IO.Path.DirectorySeparatorChar + 
            fileName + 
            (i >= 0 ? "_" + i.ToString("0000") : String.Empty) +
            EXT.ext
        ).Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
    }

    public static void WriteTexture(Texture2D t, string basePath, string fileName, int f)
    {
        byte[] bytes = null;

        // At most one of the two checks can match because EXT holds a single format; if neither
        // does, bytes stays null, which is logged as an error and writes nothing.
        if (EXT.png)
            bytes = t.EncodeToPNG();
        
        if (EXT.exr)
            bytes = t.EncodeToEXR(Texture2D.EXRFlags.CompressZIP | Texture2D.EXRFlags.OutputAsFloat);

        if (bytes != null)
        {
            string filename = TextureFilename(basePath, fileName, f);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename));
            System.IO.File.WriteAllBytes(filename, bytes);
            Debug.Log("(" + Time.time.ToString("0.000") + ") " + filename);
        }
        else
            Debug.LogError("RenderViewport: failed to create imageFile.");
    }



    // ----------------------------------------------------------------
    // Methods:

    [ContextMenu("Capture!")]
    public void Capture()
    {
        Capture(m_fileName, m_frameNum);
    }

    public void Capture(string fileName, int frameNum)
    {
        FixParams();

        // The last capture's textures are freed before they are replaced.
        foreach (Texture2D previous in new Texture2D[] { m_hdriTexture, m_mainTexture, m_proofTexture, m_alphaTexture })
            if (previous != null) DestroyImmediate(previous);

        m_hdriTexture = CaptureFrame(new Color(0f, 0f, 0f, 1f), m_cam, m_screenSize, m_textureSize, true);
        m_mainTexture = CaptureFrame(new Color(0f, 0f, 0f, 1f), m_cam, m_screenSize, m_textureSize, false);
        m_proofTexture = CaptureFrame(new Color(1f, 1f, 1f, 1f), m_cam, m_screenSize, m_textureSize, false);
        m_alphaTexture = CalculateAlpha(m_mainTexture, m_proofTexture, m_hdriTexture, m_sampleAdditiveContent, m_alphaThreshold, m_colorScale);
        WriteTexture(m_alphaTexture, m_basePath, fileName, frameNum);

        m_frameNum++;
        return;
    }

    // ----------------------------------------------------------------
    // Awake and frame functions:

    void Start()
    {
        FixParams();
    }

    void OnEnable()
    {
        FixParams();
    }
}
