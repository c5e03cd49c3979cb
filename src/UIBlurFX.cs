/*
 * Camera image effect that draws a blurred, tinted copy of the frame. Its strength is the static
 * blitFX, which Update resets to 0 each frame, so drawing happens only in frames where blitFX is
 * raised above zero after that reset; nothing is drawn while either blitFX or the tint alpha is
 * zero. With lowQuality set, the frame is only tinted through blitMaterial, without blur.
 * Otherwise the frame is downsampled, blurred by pairs of shader passes over temporary textures,
 * and tinted into the destination.
 */
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Blur/Blur (Optimized)")]
public class UIBlurFX : PostEffectsBase
{
    /// <summary>
    /// Shared by every instance; it scales the tint alpha.
    /// </summary>
    public static float blitFX = 0;    
    public enum BlurType
    {
        StandardGauss = 0,
        SgxGauss = 1,
    }
    
    public BlurType blurType = BlurType.StandardGauss;
    public Shader blurShader = null;
    private Material blurMaterial = null;
    public Material blitMaterial = null;
    public static bool lowQuality = false;
    [Range(4, 2048)]
    public int downsampleTexSize = 512;
    [Range(0.0f, 10.0f)]
    public float blurSize = 3.0f;
    [Range(1, 4)]
    public int blurIterations = 2;
    public Color blitColor = new Color(1, 1, 1, 1);
   
    /// <summary>
    /// Creates or reuses the blur material through the base class; on an unsupported platform the
    /// component disables itself and the frame is copied unchanged.
    /// </summary>
    public override bool CheckResources()
    {
        CheckSupport(false);
                   
        blurMaterial = CheckShaderAndCreateMaterial(blurShader, blurMaterial);

        if (!isSupported)
        {
            ReportAutoDisable();
        }

        return isSupported;
    }

    /// <summary>
    /// Destroys the material built by CheckResources; the next render rebuilds it.
    /// </summary>
    public void OnDisable()
    {
        if (blurMaterial)
        {
            DestroyImmediate(blurMaterial);
        }
    }

    public void Update()
    {
        blitFX = 0;
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (blitColor.a * blitFX <= 0)
        {
            return;
        }

        if (lowQuality)
        {
            if (blitMaterial != null)
            {
                blitMaterial.color = new Color(blitColor.r, blitColor.g, blitColor.b, blitColor.a * blitFX);
                Graphics.Blit(source, destination, blitMaterial);
            }

            return;
        }

        if (!CheckResources())
        {
            Graphics.Blit(source, destination);
            return;
        }

        float widthMod = 1.0f;

        blurMaterial.SetVector("_Parameter", new Vector4(blurSize * widthMod, -blurSize * widthMod, 0.0f, 0.0f));
        source.filterMode = FilterMode.Bilinear;
        
        // Width is fixed at downsampleTexSize and height keeps the source aspect, so a 1920x1080
        // frame at 512 becomes 512x288.
        int renderWidth = downsampleTexSize;
        int renderHeight = source.height * renderWidth / source.width;

        RenderTexture renderBuffer = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, source.format);

        renderBuffer.filterMode = FilterMode.Bilinear;

        // Pass 0 downsamples the frame into the small buffer.
        Graphics.Blit(source, renderBuffer, blurMaterial, 0);
        // The blur pair is passes 1 and 2 for StandardGauss, and passes 3 and 4 for SgxGauss.
        int pass = (blurType == BlurType.StandardGauss) ? 0 : 2;

        // Each iteration runs both passes of the pair and widens the sample spread by one per
        // round, so blurSize 3 gives 3, then 4. Each buffer is released as soon as it has been
        // read.
        for (int i = 0; i < blurIterations; i++)
        {
            float iterationOffs = (i * 1.0f);
            blurMaterial.SetVector("_Parameter", new Vector4(blurSize * widthMod + iterationOffs, -blurSize * widthMod - iterationOffs, 0.0f, 0.0f));

            RenderTexture tempBuffer = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, source.format);
            tempBuffer.filterMode = FilterMode.Bilinear;

            Graphics.Blit(renderBuffer, tempBuffer, blurMaterial, 1 + pass);
            RenderTexture.ReleaseTemporary(renderBuffer);

            renderBuffer = tempBuffer;
            tempBuffer = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, source.format);

            tempBuffer.filterMode = FilterMode.Bilinear;
            
            Graphics.Blit(renderBuffer, tempBuffer, blurMaterial, 2 + pass);
            RenderTexture.ReleaseTemporary(renderBuffer);

            renderBuffer = tempBuffer;
        }
        
        // Without blitMaterial the blur is copied untinted; with it, the tint alpha is scaled by
        // blitFX.
        if (blitMaterial == null)
        {
            Graphics.Blit(renderBuffer, destination);
        }
        else
        {
            blitMaterial.color = new Color(blitColor.r, blitColor.g, blitColor.b, blitColor.a * blitFX);
            Graphics.Blit(renderBuffer, destination, blitMaterial);
        }

        // The last buffer is still held after the final blit and is released here.
        RenderTexture.ReleaseTemporary(renderBuffer);
    }
}
