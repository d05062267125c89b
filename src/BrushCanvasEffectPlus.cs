/*
 * Paints brush stamps into a RenderTexture (`output`) that ApplyOnSurface shows as a second
 * material on `Surface`, using one of four drawing paths chosen by `shaderMode`. Init loads the
 * shaders for the current mode, creates `output` and the draw and erase materials once, then sizes
 * the brush. Update reacts to inspector values and one-shot flags: mode and brush changes,
 * clearing, PNG dumps, and merging or resetting the separate `drawOutput` layer. Each stamp runs
 * SetupStamp, then StampPoint per point, then EndStamp, which binds and unbinds the render target
 * and GL matrix. Every stamped point is kept in `prevPoints`, which the plot flag turns into
 * fitted half-ellipses and a joining curve drawn as lines.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class BrushCanvasEffectPlus : SurfaceTextureChanger {

	/// <summary>
	/// When left null, Init creates these from the mode's shaders. SetupStamp picks the erase
	/// material while doErase is set.
	/// </summary>
	public Material drawMaterial;
	public Material eraseMaterial;
	/// <summary>
	/// Brush size in output pixels. GetStampTexScale divides it by the output size, and Init
	/// replaces a value of zero or less with 16.
	/// </summary>
	public float brushSize = 32;
	public Color brushColor = new Color(1f, 1f, 1f, 1f);
	
	public Shader drawShader;
	public Shader eraseShader;
	public Shader clearShader;
	public Shader backgroundShader;
	
	public Texture initTexture;
	/// <summary>
	/// Created lazily by FillBackground as a 4x4 target. A solid colour needs no more resolution.
	/// </summary>
	public RenderTexture filledBackgroundTexture;
	/// <summary>
	/// Surface texture saved by FillBackground before the fill replaces it. Clear puts it back.
	/// </summary>
	public Texture previouslyAssignedTexture;
	
	/// <summary>
	/// Size of `output` when Init creates it, and the ratio SetBrushSize uses for brush height.
	/// </summary>
	public float textureWidth = 1024;
	public float textureHeight = 512;
	/// <summary>
	/// Rectangle size for the DrawTexture paths (DRAW_TEX and DRAW_TEX_PLUS), set only through
	/// SetBrushSize.
	/// </summary>
	private float brushWidth = 32;
	private float brushHeight = 32;
	
    public Texture brushTexture;
    public brushTextureModeType brushTextureMode;
    /// <summary>
    /// Update compares these against the public values to detect inspector changes. Because this
    /// starts at STANDARD, a STANDARD brush is not loaded by Update on the first frame.
    /// </summary>
    private brushTextureModeType prevBrushTextureMode = brushTextureModeType.STANDARD;
    
	public shaderModeType shaderMode = shaderModeType.TEXCOORD_BLIT;
	private shaderModeType prevShaderMode = shaderModeType.TEXCOORD_BLIT;
	
    /// <summary>
    /// One-shot triggers: Update acts on each one and sets it back to false.
    /// </summary>
    public bool doErase = false;
    public bool doClear = false;
    public bool doTakeScreenShot = false;
    public bool doTakeScreenShotB = false;
    private Vector2 outputSize;
    public RenderTexture output;
    
    /// <summary>
    /// `stampScale` is how many times the stamp texture repeats across the output. `stampScaleInv`
    /// is its reciprocal, the fraction of the output one stamp covers.
    /// </summary>
    private Vector2 stampScale = new Vector2(1f,1f);
    private Vector2 stampScaleInv = new Vector2(1f,1f);
    private string backgroundDescription = string.Empty;
    
    /// <summary>
    /// Per edge key (L, R, T, B): x is the UV0 coordinate for reading the output, y is the base
    /// stamp UV before translation, and z is the pixel position. SetBrushSize fills it for
    /// TEXCOORD_BLIT.
    /// </summary>
    private Dictionary<string, Vector3> tcd = new Dictionary<string, Vector3>();
    
    /// <summary>
    /// Separate stroke layer for DRAW_TEX_PLUS. Update creates it at `output`'s size once `output`
    /// exists.
    /// </summary>
    public RenderTexture drawOutput;
    private bool isFirstRun = true;
    
    /// <summary>
    /// Grows by one entry per stamped point, in stamping order. The point-plotting code reads it as
    /// consecutive triples.
    /// </summary>
    List<Vector2> prevPoints = new List<Vector2>();
    
    public bool doPlotPoints = false;
    
    public bool doBlackAlphaOnOutput = false;
    
    public bool doMergeDrawOutput = false;
    public bool doResetDrawOutput = false;
    
    public enum brushTextureModeType {STANDARD, ART_A, ART_B, ART_C};
    public enum shaderModeType {DRAW_TEX, ST_BLIT, TEXCOORD_BLIT, DRAW_TEX_PLUS};
    
    
    
    public override string SurfaceDescription() {
        
        return backgroundDescription;
    }
    
    
    
    /// <summary>
    /// Rounds up to a power of two through base-2 logarithms; for example 300 gives log2 ≈ 8.23,
    /// ceil 9, result 512.
    /// </summary>
    private float upper_power_of_two(float x) {
        return Mathf.Pow(2, Mathf.Ceil(Mathf.Log(x)/Mathf.Log(2)));
    }
    
    
    /// <summary>
    /// Sets `brushHeight` from width times the output's height/width ratio times `aspectRatio`. For
    /// example 32 on a 1024x512 output with 16/9 gives 32 × 0.5 × 1.778 ≈ 28.4. Init calls this
    /// only after it has created `output`, so the Init call here does not recurse.
    /// </summary>
    public void SetBrushSize(float newBrushSize, float aspectRatio) {

        brushSize = newBrushSize;
        brushWidth = brushSize;
        brushHeight = brushWidth * textureHeight / textureWidth * aspectRatio;
        
        
        
        if(output == null) {
            Init();
        }
        
        if(shaderMode == shaderModeType.TEXCOORD_BLIT) {
            
            // A vertex gets stamp UV base × scale + translate. L and B carry base 0, and R and T
            // carry the full scale, so the stamp repeats `stampScale` times across the quad until
            // the translation shifts one copy under the point.
            stampScale = GetStampTexScale();
            // Vector2 is a struct, so this is a copy and the reciprocals below leave `stampScale`
            // unchanged.
            stampScaleInv = stampScale;
            stampScaleInv.x = 1f / stampScale.x;
            stampScaleInv.y = 1f / stampScale.y;
            
            tcd.Clear();
            tcd.Add("L", new Vector3(0,  0 * stampScale.x, 0 * output.width));
            tcd.Add("R", new Vector3(1,  1 * stampScale.x, 1 * output.width));
            tcd.Add("T", new Vector3(1,  1 * stampScale.y, 0 * output.height));
            tcd.Add("B", new Vector3(0,  0 * stampScale.y, 1 * output.height));
        }
        else if(shaderMode == shaderModeType.ST_BLIT) {
            stampScale = GetStampTexScale();
            stampScaleInv.x = 1f / stampScale.x;
            stampScaleInv.y = 1f / stampScale.y;
            // ST_BLIT puts the repeat count into the materials' texture scale. StampPoint then
            // only has to change the offset per point.
            drawMaterial.SetTextureScale("_StampTex", GetStampTexScale());
            eraseMaterial.SetTextureScale("_StampTex", GetStampTexScale());
        }
        
        
        
        

    }
    
    /// <summary>
    /// Each path takes the colour in its own way: DRAW_TEX tints the material, and the blit paths
    /// set the shader's `_Color`.
    /// </summary>
    public void SetBrushColor(Color c) {
        brushColor = c;
        
        if(shaderMode == shaderModeType.DRAW_TEX) {
            drawMaterial.color = brushColor;
        }
        else if(shaderMode == shaderModeType.DRAW_TEX_PLUS) {
            // Strokes already in drawOutput are merged into `output` first. drawOutput is then
            // reset through a material tinted with the new colour, so only later strokes use it.
            drawMaterial.color = brushColor;
            MergeDrawOutput();
            ResetDrawOutput();
        }
        else {
            drawMaterial.SetColor("_Color", brushColor);
        }
        
    }
    
    
    /// <summary>
    /// On the first call the renderer has one material. A second one built from backgroundShader is
    /// added, the current surface texture becomes initTexture, and `output` is cleared from it.
    /// Every call then points material 1 at `output`.
    /// </summary>
    public void ApplyOnSurface() {
        
        if(Surface.gameObject.renderer.materials.Length == 1) {
            Material [] m = new Material[2];
            m[0] = Surface.gameObject.renderer.materials[0];
            m[1] = new Material(backgroundShader);
            Surface.gameObject.renderer.materials = m;
            
            
            ResetInitTextureToSurface();
            Clear();
        }
        
        Surface.gameObject.renderer.materials[1].mainTexture = output;
        
    }
    
    
    /// <summary>
    /// Reads the renderer's first material, so Clear starts the canvas from whatever that material
    /// currently shows.
    /// </summary>
    public void ResetInitTextureToSurface() {
        initTexture = Surface.gameObject.renderer.material.mainTexture;
    }
    
    
    
    
    
    /// <summary>
    /// Blits a white pixel texture through a tinted material into the small fill target, and shows
    /// that target as the surface's base texture.
    /// </summary>
    public void FillBackground(Color bgColor) {
        
        
        if(filledBackgroundTexture == null) {
            filledBackgroundTexture = new RenderTexture(4,4, 24);
        }
        
        Texture whiteTexture = Resources.Load("UI/WhitePixel") as Texture2D;
        
        // A copy is tinted and blitted with, so strokes keep the draw material's colour and textures.
        Material fillMaterial = new Material(drawMaterial);
        fillMaterial.color = bgColor;
        Graphics.Blit(whiteTexture, filledBackgroundTexture, fillMaterial);
        Destroy(fillMaterial);
        
        
        // Saving only when the fill is not already showing keeps repeated fills from overwriting
        // the saved original with the fill texture itself.
        if(Surface.gameObject.renderer.materials[0].mainTexture != filledBackgroundTexture) {
            previouslyAssignedTexture = Surface.gameObject.renderer.materials[0].mainTexture;
            Surface.gameObject.renderer.materials[0].mainTexture = filledBackgroundTexture;
        }
        
        
        // Makes Clear repaint the canvas from the fill colour rather than the earlier texture.
        initTexture = filledBackgroundTexture;
        
        
        backgroundDescription = GenerateRandomDescription();
    }
    
    
    /// <summary>
    /// Binds the render target, and for most modes pushes a pixel matrix. This must be paired with
    /// EndStamp, which undoes exactly what each mode set up here. DRAW_TEX uses a bottom-up y axis
    /// and TEXCOORD_BLIT a top-down one.
    /// </summary>
    private Material SetupStamp() {
        
        Material mat = drawMaterial;
        if(doErase) {
            mat = eraseMaterial;
        }
        
        if(shaderMode == shaderModeType.DRAW_TEX) {
            RenderTexture.active = output;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, output.width, 0, output.height);
        }
        else if(shaderMode == shaderModeType.TEXCOORD_BLIT) {
            RenderTexture.active = output;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, output.width, output.height, 0);
            // TEXCOORD_BLIT sets the material pass and opens one QUADS batch here, so StampPoint
            // only emits vertices and many points share the batch.
            mat.SetPass(0);
            GL.Begin(GL.QUADS);
        }
        else if(shaderMode == shaderModeType.ST_BLIT) {
            RenderTexture.active = output;
        }
        else if(shaderMode == shaderModeType.DRAW_TEX_PLUS) {
            RenderTexture.active = drawOutput;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, output.width, 0, output.height);
        }
        
        return mat;
    }
    
    
    /// <summary>
    /// Closes the QUADS batch where one was opened, pops the matrix and unbinds the target. The
    /// description is refreshed after any stamp batch, even an empty one.
    /// </summary>
    private void EndStamp() {
        
        if(shaderMode == shaderModeType.DRAW_TEX) {
            GL.PopMatrix();
            RenderTexture.active = null;
        }
        else if(shaderMode == shaderModeType.TEXCOORD_BLIT) {
            GL.End();
            GL.PopMatrix();
            RenderTexture.active = null;
        }
        else if(shaderMode == shaderModeType.ST_BLIT) {
            RenderTexture.active = null;
        }
        else if(shaderMode == shaderModeType.DRAW_TEX_PLUS) {
            GL.PopMatrix();
            RenderTexture.active = null;
        }
        
        backgroundDescription = GenerateRandomDescription();
        
    }
    
    
    /// <summary>
    /// Records the point, then draws it according to `shaderMode` into the target SetupStamp bound.
    /// </summary>
    private void StampPoint(Vector2 point, Material mat) {
        
        prevPoints.Add(point);
        
        if(shaderMode == shaderModeType.DRAW_TEX) {
            // A rectangle centred on the point, brushWidth by brushHeight, in the pixel space
            // SetupStamp loaded.
            Graphics.DrawTexture(new Rect(point.x - brushWidth*0.5f, point.y - brushHeight*0.5f, brushWidth, brushHeight), brushTexture, mat);
        }
        else if(shaderMode == shaderModeType.TEXCOORD_BLIT) {
            
            // The four vertices below span the whole output (0..width, 0..height). UV0 runs 0..1
            // to read the existing canvas, and UV1 places a single stamp copy around the point, so
            // each point redraws the entire target.
            Vector2 translate = GetStampTexTranslate(point, stampScaleInv);
            
            // Top Left 
            GL.MultiTexCoord2(0, tcd["L"].x, tcd["T"].x);
            GL.MultiTexCoord2(1, tcd["L"].y + translate.x, tcd["T"].y + translate.y);
            GL.Vertex3(tcd["L"].z, tcd["T"].z, 0);
            
            // Top Right
            GL.MultiTexCoord2(0, tcd["R"].x, tcd["T"].x);
            GL.MultiTexCoord2(1, tcd["R"].y + translate.x, tcd["T"].y + translate.y);
            GL.Vertex3(tcd["R"].z, tcd["T"].z, 0);
            
            // Bottom Right, then Bottom Left, completing the quad in clockwise order from the top
            // left.
            GL.MultiTexCoord2(0, tcd["R"].x, tcd["B"].x);
            GL.MultiTexCoord2(1, tcd["R"].y + translate.x, tcd["B"].y + translate.y);
            GL.Vertex3(tcd["R"].z, tcd["B"].z, 0);
            
            GL.MultiTexCoord2(0, tcd["L"].x, tcd["B"].x);
            GL.MultiTexCoord2(1, tcd["L"].y + translate.x, tcd["B"].y + translate.y);
            GL.Vertex3(tcd["L"].z, tcd["B"].z, 0);
            
        }
        else if(shaderMode == shaderModeType.ST_BLIT) {
            // The offset moves one repeat of the stamp under the point. The scale was already set
            // by SetBrushSize.
            mat.SetTextureOffset("_StampTex", GetStampTexTranslate(point, stampScaleInv));
            // Each point costs one full-screen pass. It cannot read and write output in one blit,
            // so it goes to a temporary texture that is copied back.
            RenderTexture stamped = RenderTexture.GetTemporary(output.width, output.height);
            Graphics.Blit(output, stamped, mat);
            Graphics.Blit(stamped, output);
            RenderTexture.ReleaseTemporary(stamped);
        }
        else if(shaderMode == shaderModeType.DRAW_TEX_PLUS) {
            // Same rectangle as DRAW_TEX, but SetupStamp bound drawOutput. This relies on
            // drawOutput having `output`'s size, since the pixel matrix uses `output`'s
            // dimensions.
            Graphics.DrawTexture(new Rect(point.x - brushWidth*0.5f, point.y - brushHeight*0.5f, brushWidth, brushHeight), brushTexture, mat);
        }
        
        
    }
    
    
    
    /// <summary>
    /// Wraps the whole list in one SetupStamp/EndStamp pair. An empty list still binds and unbinds
    /// the target and refreshes the description.
    /// </summary>
    public void StampBrush(List<Vector2> points) {
        
        Material mat = SetupStamp();
        
        foreach(Vector2 point in points) {
            StampPoint(point, mat);
        }
        
        EndStamp();
        
    }
    
    
    public void StampBrush(Vector2 point) {
        
        Material mat = SetupStamp();
        
        StampPoint(point, mat);
        
        EndStamp();
        
    }
    
    
    
    /// <summary>
    /// Needs `output` to exist. Example: brush 32 on 1024x512 gives x = 32/1024 = 0.03125 and y =
    /// 32/512 = 0.0625. Times the ratio 2 and divided by 16/9, x becomes 0.0352. The reciprocals
    /// give (28.44, 16), so a stamp covers 1024/28.44 = 36 by 32 pixels. A brush size of 0 would
    /// make both infinite.
    /// </summary>
    public Vector2 GetStampTexScale() {
        
        float tmpScaleX = 16f/9f;
        
        Vector2 tmpScale = new Vector2(1f, 1f);
        tmpScale.x = brushSize / output.width;
        tmpScale.y = brushSize / output.height;
        
        float outputRatio = (float)output.width/output.height;
        tmpScale.x *= outputRatio;
        tmpScale.x /= tmpScaleX;
        
        tmpScale.x = 1/tmpScale.x;
        tmpScale.y = 1/tmpScale.y;
        
        return tmpScale;
    }
    
    
    /// <summary>
    /// `tmpScaleInv` is the covered fraction (stampScaleInv). The result is −(point/size −
    /// fraction/2) × repeat count. For point x 512 on the example above, that is −(0.5 − 0.0176) ×
    /// 28.44 ≈ −13.72. Stamp u at the output's centre is then 0.5 × 28.44 − 13.72 ≈ 0.5, the middle
    /// of the stamp.
    /// </summary>
    public Vector2 GetStampTexTranslate(Vector2 point, Vector2 tmpScaleInv) {
        
        Vector2 translate = new Vector2(0f, 0f);
        translate.x = point.x / output.width;
        translate.y = point.y / output.height;
        
        translate.x -= tmpScaleInv.x/2f;
        translate.y -= tmpScaleInv.y/2f;
        // This reassigns the local copy only, turning the fraction back into the repeat count. The
        // caller's vector is unchanged.
        tmpScaleInv.x = 1f / tmpScaleInv.x;
        tmpScaleInv.y = 1f / tmpScaleInv.y;
        translate.x *= -tmpScaleInv.x;
        translate.y *= -tmpScaleInv.y;
        return translate;
    }
    
    
    
    /// <summary>
    /// Builds a clear material on each call and blits the start texture through it into `output`,
    /// replacing everything drawn.
    /// </summary>
    public void Clear() {
        
        Material clearMaterial = new Material(clearShader);

        // With nothing captured or filled, a resource gradient is the starting image.
        if(initTexture == null) {
            initTexture = Resources.Load("gradient.128x128") as Texture;
        }
        
        RenderTexture.active = output;
        Graphics.Blit(initTexture, output, clearMaterial);
        RenderTexture.active = null;
        
        
        
        // Undoes FillBackground's swap only while the fill texture is the one showing.
        if(previouslyAssignedTexture != null && Surface.gameObject.renderer.materials[0].mainTexture == filledBackgroundTexture) {
            Surface.gameObject.renderer.materials[0].mainTexture = previouslyAssignedTexture;
        }
        
        backgroundDescription = string.Empty;
        
    }
    
    /// <summary>
    /// Loads the shader trio for the current mode every time. Output and materials are created only
    /// when null, but both shaders are reassigned, so a mode change swaps shaders on the existing
    /// materials and keeps the textures set at creation.
    /// </summary>
    private void Init() {
        
        if(shaderMode == shaderModeType.DRAW_TEX) {
            drawShader = Resources.Load("Shaders/BrushDraw") as Shader;
            eraseShader = Resources.Load("Shaders/BrushErase") as Shader;
            clearShader = Resources.Load("Shaders/ClearFrame") as Shader;
        }
        else if(shaderMode == shaderModeType.TEXCOORD_BLIT) {
            drawShader = Resources.Load("Shaders/BrushDrawH") as Shader;
            eraseShader = Resources.Load("Shaders/BrushEraseB") as Shader;
            clearShader = Resources.Load("Shaders/ClearFrameB") as Shader;
        }
        else if(shaderMode == shaderModeType.ST_BLIT) {
            drawShader = Resources.Load("Shaders/BrushDrawG") as Shader;
            eraseShader = Resources.Load("Shaders/BrushEraseB") as Shader;
            clearShader = Resources.Load("Shaders/ClearFrameB") as Shader;
        }
        else if(shaderMode == shaderModeType.DRAW_TEX_PLUS) {
            drawShader = Resources.Load("Shaders/BrushDrawI") as Shader;
            eraseShader = Resources.Load("Shaders/BrushErase") as Shader;
            clearShader = Resources.Load("Shaders/ClearFrame") as Shader;
        }
        
        
        if(output == null) {
            // Created with a 24-bit depth buffer and cleared at once, so the canvas never shows
            // uninitialised contents.
            output = new RenderTexture((int)textureWidth, (int)textureHeight, 24);
            output.name = "brushCanvasRT";
            Clear();
        }
        
        if(drawMaterial == null) {
            drawMaterial = new Material(drawShader);
            drawMaterial.name = "tmpBrushDrawMaterial";
            
            // The blit modes read the canvas as `_MainTex` and the brush as `_StampTex`.
            // DRAW_TEX_PLUS instead gives the brush as its main texture.
            if(shaderMode == shaderModeType.TEXCOORD_BLIT || shaderMode == shaderModeType.ST_BLIT) {
                drawMaterial.SetTexture("_MainTex", output);
                drawMaterial.SetTexture("_StampTex", brushTexture);
            }
            else if(shaderMode == shaderModeType.DRAW_TEX_PLUS) {
                drawMaterial.SetTexture("_MainTex", brushTexture);
            }
        }
        
        drawMaterial.shader = drawShader;
        
        if(eraseMaterial == null) {
            eraseMaterial = new Material(eraseShader);
            eraseMaterial.name = "tmpBrushEraseMaterial";
            
            if(shaderMode == shaderModeType.TEXCOORD_BLIT) {
                eraseMaterial.SetTexture("_MainTex", output);
                eraseMaterial.SetTexture("_StampTex", brushTexture);
            }
            else if(shaderMode == shaderModeType.ST_BLIT) {
                eraseMaterial.SetTexture("_MainTex", output);
                eraseMaterial.SetTexture("_StampTex", brushTexture);
            }
        }
        
        eraseMaterial.shader = eraseShader;

        // Brush size is always re-applied with a fixed 16/9 aspect. Zero or negative sizes fall
        // back to 16.
        if(brushSize <= 0) {
            SetBrushSize(16, 16f/9f);
        }
        else {
            SetBrushSize(brushSize, 16f/9f);
        }
        
        
    }
    
    
    
    
    void Start () {
        
    }
    
	/// <summary>
	/// Runs Init on each enable. The null checks keep the existing canvas and materials across
	/// disable and enable.
	/// </summary>
	void OnEnable() {
        Init();
    }
	
	
	
	
	
	
	/// <summary>
	/// Blends drawOutput over `output` with the merge shader into a temporary texture, then copies
	/// it back, because one blit cannot read and write `output`. Needs an object tagged TestGroup
	/// with a child named PlaneC, which also receives the merge material.
	/// </summary>
	private void MergeDrawOutput()
	{
		Material mat = new Material(Shader.Find("Brush Canvas Draw Merge"));
		mat.SetTexture("_MainTex", output);
		mat.SetTexture("_DrawTex", drawOutput);
		
		GameObject testGroup = GameObject.FindGameObjectWithTag("TestGroup");
		Transform planeC = testGroup.transform.FindChild("PlaneC");
		planeC.renderer.material =mat;
		
		RenderTexture merged = RenderTexture.GetTemporary(output.width, output.height);
		Graphics.Blit(output, merged, mat);
		RenderTexture.active = output;
        Graphics.Blit(merged, output);
        RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(merged);
        
	}
	
	
	/// <summary>
	/// Blits drawOutput onto itself through a material coloured with brushColor. Needs the
	/// TestGroup object's PlaneA child, which is given that material.
	/// </summary>
	private void ResetDrawOutput()
	{
		
		Material mat = new Material(Shader.Find("Color Alpha"));
		mat.SetColor("_Color", brushColor);
		
		GameObject testGroup = GameObject.FindGameObjectWithTag("TestGroup");
		Transform planeA = testGroup.transform.FindChild("PlaneA");
		planeA.renderer.material =mat;
		
		RenderTexture.active = drawOutput;
        Graphics.Blit(drawOutput, drawOutput, mat);
        RenderTexture.active = null;
        
        
	}
    
    
    /// <summary>
    /// Order matters. Mode and brush changes re-run Init before any flag uses the materials, and
    /// drawOutput must exist before the first-run reset and the layer display below.
    /// </summary>
    void Update () {
        
        if(prevShaderMode != shaderMode) {
            prevShaderMode = shaderMode;
            
            // Runs before Init swaps shaders, on the existing materials. Init sizes the brush
            // again afterwards with the new mode.
            SetBrushSize(brushSize, 16f/9f);
            
            Init();
        }
        
        if(prevBrushTextureMode != brushTextureMode) {
            prevBrushTextureMode = brushTextureMode;
            
            // Loads the matching 128x128 brush from Resources/Brushes and hands it to both
            // materials as `_StampTex` before Init re-applies the shaders.
            SetBrushSize(brushSize, 16f/9f);
            
            string brushFileName = string.Empty;
            if(brushTextureMode == brushTextureModeType.ART_A) {
                brushFileName = "brush_art_a.128x128";
            }
            else if(brushTextureMode == brushTextureModeType.ART_B) {
                brushFileName = "brush_art_b.128x128";
            }
            else if(brushTextureMode == brushTextureModeType.ART_C) {
                brushFileName = "brush_art_c.128x128";
            }
            else if(brushTextureMode == brushTextureModeType.STANDARD) {
                brushFileName = "brush_standard.128x128";
            }
            
            brushTexture = Resources.Load("Brushes/" + brushFileName) as Texture;
            drawMaterial.SetTexture("_StampTex", brushTexture);
            eraseMaterial.SetTexture("_StampTex", brushTexture);
            
            Init();
            
            
        }
        
        
        // ReadPixels copies from the active render target, so `output` is bound first. The PNG
        // overwrites test.png under the project's Resources folder.
        if(doTakeScreenShot) {
            RenderTexture.active = output;
            doTakeScreenShot = false;
            Texture2D s = new Texture2D(output.width, output.height);
            s.ReadPixels(new Rect(0, 0, output.width, output.height), 0, 0);
            s.Apply();
            byte[] b = s.EncodeToPNG();
            Destroy(s);
            string filePath = Application.dataPath + "/Resources/test.png";
            Debug.Log("filePath == " + filePath);
            FileStream f = new FileStream(filePath, FileMode.Create);
            BinaryWriter w = new BinaryWriter(f);
            w.Write(b);
            w.Close();
            f.Close();
            RenderTexture.active = null;
        }
        
        
        if(doClear) {
            doClear = false;
            Clear();
        }
        
        // Made at `output`'s size so DRAW_TEX_PLUS stamps, which use `output`'s pixel matrix, line
        // up with the canvas.
        if(drawOutput == null && output != null) {
            drawOutput = new RenderTexture(output.width, output.height, 24);
            drawOutput.name = "brushCanvasRT_draw";
        }
        
        // drawOutput is reset once, on the first frame after it exists.
        if(isFirstRun) {
            isFirstRun = false;
            ResetDrawOutput();
        }
        
		// Runs every frame and needs a TestGroup-tagged object with a PlaneB child to show
		// drawOutput.
		GameObject testGroup = GameObject.FindGameObjectWithTag("TestGroup");
		// A new material is made and assigned every frame; the one it replaces is destroyed.
		Material mat = new Material(Shader.Find("Transparent/Diffuse"));
		mat.SetTexture("_MainTex", drawOutput);
		
		Transform planeB = testGroup.transform.FindChild("PlaneB");
		Destroy(planeB.renderer.material);
		planeB.renderer.material =mat;
		
		
		// In DRAW_TEX_PLUS a third material showing drawOutput is appended to the backdrop's
		// bg_geo. Other modes trim it back to two. The length checks make each change happen once
		// per mode switch.
		if(shaderMode == shaderModeType.DRAW_TEX_PLUS) {
		
			GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
			Transform backdropGeo = camera.transform.FindChild("Backdrop.geo");
			Transform bgGeo = backdropGeo.FindChild("bg_geo");
			
			if(bgGeo.renderer.materials.Length == 2) {
				Material painterMat = new Material(Shader.Find("Unlit/TextureNoZAlpha"));
				painterMat.mainTexture = drawOutput;
				
				Material [] m = new Material[3];
				m[0] = bgGeo.renderer.materials[0];
				m[1] = bgGeo.renderer.materials[1];
				m[2] = painterMat;
				
				bgGeo.renderer.materials = m;
			}
			
		}
		else {
			
			GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
			Transform backdropGeo = camera.transform.FindChild("Backdrop.geo");
			Transform bgGeo = backdropGeo.FindChild("bg_geo");
			if(bgGeo.renderer.materials.Length == 3) {
				
				Material [] m = new Material[2];
				m[0] = bgGeo.renderer.materials[0];
				m[1] = bgGeo.renderer.materials[1];
				
				bgGeo.renderer.materials = m;
			}
		}
		
		if(doMergeDrawOutput) {
			doMergeDrawOutput = false;
			MergeDrawOutput();
		}
		
		
		if(doResetDrawOutput) {
			doResetDrawOutput = false;
			ResetDrawOutput();
		}
		
		
		
		
		
		// Same dump as above, but of drawOutput, into testB.png.
		if(doTakeScreenShotB) {
            RenderTexture.active = drawOutput;
            doTakeScreenShotB = false;
            Texture2D s = new Texture2D(drawOutput.width, drawOutput.height);
            s.ReadPixels(new Rect(0, 0, drawOutput.width, drawOutput.height), 0, 0);
            s.Apply();
            byte[] b = s.EncodeToPNG();
            Destroy(s);
            string filePath = Application.dataPath + "/Resources/testB.png";
            Debug.Log("filePath == " + filePath);
            FileStream f = new FileStream(filePath, FileMode.Create);
            BinaryWriter w = new BinaryWriter(f);
            w.Write(b);
            w.Close();
            f.Close();
            RenderTexture.active = null;
        }
        
        
        // For each consecutive triple of stamped points, fits a sheared, rotated half-ellipse that
        // starts at the first point, passes through the middle one and ends at the third. It then
        // draws each one and a curve joining them. Needs at least three points.
        if(doPlotPoints && prevPoints.Count >= 3) {
        	doPlotPoints = false;

        	List<Dictionary<string, float>> plotCircleDicList = new List<Dictionary<string, float>>();
        	
        	for(int i = 0; i < prevPoints.Count - 2; i++) {
        		
        		Vector2 point1 = prevPoints[i];
        		Vector2 point2 = prevPoints[i+1];
        		Vector2 point3 = prevPoints[i+2];
        		
        		// Flips y to a top-down axis and squeezes x by 9/16. PlotPoints multiplies x by
        		// 16/9 again when drawing.
        		point1.y = output.height - point1.y;
        		point2.y = output.height - point2.y;
        		point3.y = output.height - point3.y;
        		
        		point1.x *= 9f/16f;
        		point2.x *= 9f/16f;
        		point3.x *= 9f/16f;
        		
        		float angleBetween12 = Mathf.Atan2(point3.y - point1.y, point3.x - point1.x);
        		float rotationAngle = angleBetween12;
        		
        		
        		Vector2 crossTo2 = point2 - point1;
        		
        		float crossTo2Angle = Mathf.Atan2(crossTo2.y, crossTo2.x);
        		float touch3_angle = Mathf.Atan2(point3.y - point1.y, point3.x - point1.x);
        		Vector2 touch3_vector = point3 - point1;
        		
        		// Length of p1→p2 projected onto the chord p1→p3, so newEnd… is the foot of the
        		// perpendicular from p2. Example: p1 (0,0), p2 (1,1), p3 (4,0) gives √2·cos(45°) =
        		// 1 and foot (1,0).
        		float outerPortionOfRect = Mathf.Abs(crossTo2.magnitude) * Mathf.Cos(crossTo2Angle - touch3_angle);
        		
        		Vector2 outerPortionOfRectVector = touch3_vector.normalized * outerPortionOfRect;
        		
        		Vector2 newEndOfOuterPortionOfRectVector = outerPortionOfRectVector + point1;
        		
        		
        		Vector2 midpoint = (point1 + point3) / 2f;
        		
        		// Offset from that foot to the chord's midpoint. Its length becomes the shear; in
        		// the example, (2,0) − (1,0) gives 1.
        		Vector2 ovalCenter = midpoint - newEndOfOuterPortionOfRectVector;
        		
        		float shearValue = ovalCenter.magnitude;
        		
        		Vector2 crossToRotated3;
        		crossToRotated3.x = crossTo2.x * Mathf.Cos(-rotationAngle) - crossTo2.y * Mathf.Sin(-rotationAngle);
        		crossToRotated3.y = crossTo2.y * Mathf.Cos(-rotationAngle) + crossTo2.x * Mathf.Sin(-rotationAngle);
        		
        		Vector2 crossToMidpoint = midpoint - point1;
        		
        		Vector2 midpointRotated;
        		midpointRotated.x = crossToMidpoint.x * Mathf.Cos(-rotationAngle) - crossToMidpoint.y * Mathf.Sin(-rotationAngle);
        		midpointRotated.y = crossToMidpoint.y * Mathf.Cos(-rotationAngle) + crossToMidpoint.x * Mathf.Sin(-rotationAngle);
        		
        		// Both flags come from which side of the chord p2 lies on, after rotating the
        		// chord onto the x axis. In the example p2 rotates to (1,1), so both are 0 and the
        		// rotation gains π.
        		int xDirection = ((crossToRotated3.y < (0)) ? 1 : 0);
        		int yDirection = ((crossToRotated3.y < (0)) ? 1 : 0);
        		
        		rotationAngle += ((xDirection == 1) ? (0) : Mathf.PI);
        		
        		// The shear's sign depends on whether p2 falls before or after the midpoint along
        		// the chord and on the side flag. In the example 1 < 2 and the side flag is 0, so
        		// the shear ends as −1.
        		float lessThan = ((crossToRotated3.x < midpointRotated.x) ? 1 : -1);
        		
        		shearValue *= lessThan;
        		shearValue *= ((yDirection == 1) ? 1 : -1);
        		 
        		
        		Vector2 radii;
        		// Half the chord length and p2's distance from the chord. In the example the radii
        		// are (2, 1) and the direction is −1.
        		radii.x = Vector2.Distance(point1, point3) / 2f;
        		radii.y = Vector2.Distance(point2, newEndOfOuterPortionOfRectVector);
        		
        		Dictionary<string, float> plotCircleDic = new Dictionary<string, float>();
        		plotCircleDic["rotation"] = rotationAngle;
        		plotCircleDic["center-x"] = midpoint.x;
        		plotCircleDic["center-y"] = midpoint.y;
        		plotCircleDic["radius-x"] = radii.x;
        		plotCircleDic["radius-y"] = radii.y;
        		plotCircleDic["shear"] = shearValue;
        		plotCircleDic["direction"] = ((yDirection == 1) ? 1 : -1);
        		
        		plotCircleDicList.Add(plotCircleDic);
        		
        		
        	}
        	
        	
        	Debug.Log("* plotCircleDicList.Count == " + plotCircleDicList.Count );
        	// The fitted half-ellipses are drawn in white, and the curve joining them in red.
        	foreach(Dictionary<string, float> d in plotCircleDicList) {
        		PlotCircle(d, new Color(1f, 1f, 1f, 1f));
        	}
        	
        	PlotCurve(plotCircleDicList, new Color(1f, 0f, 0f, 1f));
        	
        }
        
	}
	
	/// <summary>
	/// For each adjacent pair of ellipses it samples a quarter turn of each and keeps the
	/// midpoints. The last pair is skipped, so a curve appears only from three ellipses, which
	/// takes five stamped points.
	/// </summary>
	private void PlotCurve(List<Dictionary<string, float>> circleDicList, Color lineColor) {
		
		Debug.Log("circleDicList.Count == " + circleDicList.Count);
		List<Vector2> points = new List<Vector2>();
		for(int i = 0; i < circleDicList.Count - 1 ; i++) {
			
			Dictionary<string, float> circleDic1 = circleDicList[i];
			Dictionary<string, float> circleDic2 = circleDicList[i+1];
			
			if(i == circleDicList.Count - 2) {
				continue;
			}
			
			int segmentNum = 8;
			
			// Nine samples per pair. For example, k = 0 with direction 1 starts the first ellipse
			// at 0.75 of a turn, and k = 8 ends it at 1.0.
			for(int k = 0; k <= segmentNum; k++) {
				float traverse1 = ((float)k / segmentNum);
				traverse1 *= 0.25f;
				traverse1 += 0.5f;
				
				traverse1 += ((circleDic1["direction"] == 1) ? 0.25f : 0f);
				Vector2 point1 = TraverseCircle(circleDic1, traverse1);
				
				float traverse2 = ((float)k / segmentNum);
				traverse2 *= 0.25f;
				traverse2 += 0.5f;
				
				traverse2 += ((circleDic2["direction"] == -1) ? 0.25f : 0f);
				Vector2 point2 = TraverseCircle(circleDic2, traverse2);
				
				Debug.Log("direction == " + circleDic2["direction"]);
				
				Vector2 midpoint = (point1 + point2) / 2f;
				
				points.Add(midpoint);
			}
			
			
		}
		
		
		PlotPoints(points, lineColor);
		
	}
	
	
	/// <summary>
	/// Samples traverse 0.5 to 1.0 in 16 steps, which is half of the ellipse. With the triple
	/// example this runs from p3 (4,0) through p2 (1,1) at 0.75 to p1 (0,0).
	/// </summary>
	private void PlotCircle(Dictionary<string, float> plotCircleDic, Color lineColor) {
        
        
        List<Vector2> points = new List<Vector2>();
        
        int circleLineSegments = 16;
		for(int i = 0; i <= circleLineSegments; i++) {
			
			float traverse = ((float)i / circleLineSegments);
			traverse /= 2f;
			traverse += 0.5f;
			
			Vector2 traverseResult = TraverseCircle(plotCircleDic, traverse);
			points.Add(traverseResult);
			
			
		}
		
		
		PlotPoints(points, lineColor);
		
	}
	
	/// <summary>
	/// Draws each point to the next as a GL line into `output`, with a top-down pixel matrix.
	/// Segments longer than 80 and any segment ending at the first point are skipped, so the path
	/// is never closed.
	/// </summary>
	private void PlotPoints(List<Vector2> points, Color lineColor) {
		
		Shader lineShader = Resources.Load("Shaders/BrushDrawDELETE") as Shader;
        
        Material lineMaterial = new Material(lineShader);
        lineMaterial.color = lineColor;
        lineMaterial.SetPass(0);
        
        RenderTexture.active = output;
        
        GL.PushMatrix();
        GL.LoadPixelMatrix(0, output.width, output.height, 0);
        
        GL.Begin(GL.LINES);
        
        
        GL.Color(lineColor);
        
        float tmpScaleX = 16f/9f;
        
        for(int i = 0; i < points.Count; i++) {
        	
        	Vector2 p1 = points[i];
        	Vector2 p2 = ((i == points.Count - 1) ? points[0] : points[i+1]);
        	
        	if(Vector2.Distance(p1, p2) > 80) {
        		continue;
        	}
        	
        	if(p2 == points[0]) {
        		continue;
        	}
        	
        	GL.Vertex(new Vector3(p1.x * tmpScaleX, p1.y, 0f));
        	GL.Vertex(new Vector3(p2.x * tmpScaleX, p2.y, 0f));
        	
        }
        
        
        
        GL.End();
        
        GL.PopMatrix();
        RenderTexture.active = null;
        
	}
	
	/// <summary>
	/// Treats traverse as a fraction of a full turn. The point (rx·cos, ry·sin) gets shear·sin
	/// added to x, is rotated, and is moved to the centre. Example traverse 0.75, radii (2,1),
	/// shear −1, rotation π, centre (2,0): (1, −1) rotates to (−1, 1) and lands at (1,1).
	/// </summary>
	private Vector2 TraverseCircle(Dictionary<string, float> circleDic, float traverse) {
		
		
		float traverseAnglef = traverse * Mathf.PI * 2f;
        Vector2 circleXYp = new Vector2(0f, 0f);
        circleXYp.x =  circleDic["radius-x"] * Mathf.Cos(traverseAnglef);
        circleXYp.y =  circleDic["radius-y"] * Mathf.Sin(traverseAnglef);
        float shear = circleDic["shear"];
        float sineVal = Mathf.Sin(traverseAnglef);
        circleXYp.x += shear * sineVal;
        
        Vector2 circleXYpRotated = new Vector2(0f, 0f);
        circleXYpRotated.x = circleXYp.x * Mathf.Cos(circleDic["rotation"]) - circleXYp.y * Mathf.Sin(circleDic["rotation"]);
        circleXYpRotated.y = circleXYp.y * Mathf.Cos(circleDic["rotation"]) + circleXYp.x * Mathf.Sin(circleDic["rotation"]);
        
        
        Vector2 traverseResult = new Vector2(0f, 0f);
        traverseResult += new Vector2(circleDic["center-x"], circleDic["center-y"]);
        traverseResult += circleXYpRotated;
        
        return traverseResult;
        
	}
	
}
