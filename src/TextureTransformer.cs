/*
 * Zooms and pans a surface's texture through its material's mainTextureScale and
 * mainTextureOffset. The scale is kept equal on both axes and clamped to 0.1..1. The offset is
 * clamped to 0..1 - scale, so the visible window stays inside the texture.
 */
using UnityEngine;

public class TextureTransformer
{

    public GameObject Surface;

    public TextureTransformer(GameObject surface)
    {
        this.Surface = surface;
    }

    public void ResetTextureTransforms()
    {
        this.SetTextureOffset(new Vector2(0f, 0f));
        this.SetTextureScaling(1f);
    }

    public bool IsDefaultTransform()
    {
        Vector2 offset = this.TextureOffset();
        if (this.TextureScaling() != 1f || offset.x != 0f || offset.y != 0f)
        {
            return false;
        }
        return true;
    }

    public float TextureScaling()
    {
        // Only x is read because SetTextureScaling always writes the same value to both axes.
        return Surface.renderer.material.mainTextureScale.x;
    }

    public Vector2 TextureOffset()
    {
        return Surface.renderer.material.mainTextureOffset;
    }

    public float CameraDistance(Camera cam)
    {
        return Vector3.Distance(this.Surface.transform.position, cam.transform.position);
    }

    public void SetTextureScaling(float scaling)
    {

        // For example, 1.5 becomes 1 and 0.05 becomes 0.1.
        if (scaling > 1f)
        {
            scaling = 1f;
        }
        if (scaling < 0.1f)
        {
            scaling = 0.1f;
        }

        this.Surface.renderer.material.mainTextureScale = new Vector2(scaling, scaling);
    }

    public void SetTextureOffset(Vector2 offset)
    {

        Vector2 bounded = new Vector2(offset.x, offset.y);
        // For example, at scale 0.8 each offset axis is limited to 0..0.2. The bound uses the
        // current scale, so set the scale before the offset when changing both.
        bounded.x = Mathf.Clamp(offset.x, 0f, 1f - TextureScaling());
        bounded.y = Mathf.Clamp(offset.y, 0f, 1f - TextureScaling());
        this.Surface.renderer.material.mainTextureOffset = bounded;

    }
}
