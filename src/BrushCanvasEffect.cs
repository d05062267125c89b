/*
 * Paints brush stamps into the render texture "output", which is shown as a second material on the
 * surface, using one of four drawing modes. OnEnable and any mode change run Init, which loads the
 * mode's shaders, creates output and builds the brush materials. StampBrush wraps its points
 * between SetupStamp and EndStamp, which set and restore RenderTexture.active and the GL matrix.
 * In DRAW_TEX_PLUS, strokes go to drawOutput, which is shown as a third material; Merge blends
 * drawOutput into output, and Reset refills drawOutput. Update polls the public flags each frame
 * and runs the matching step.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;


public class BrushCanvasEffect : SurfaceTextureChanger {
	public Material drawMaterial;
	public Material eraseMaterial;

	public Shader drawShader;
	public Shader eraseShader;
	public Shader clearShader;

	public Shader backgroundShader;

	public Texture initTexture;
	public RenderTexture filledBackgroundTexture;
	/// <summary>
	/// Holds the first material's texture that FillBackground replaced; Clear puts it back while
	/// the fill is still assigned.
	/// </summary>
	public Texture previouslyAssignedTexture;

	public Texture brushTexture;

	public bool doErase;
	/// <summary>
	/// Last seen value of doErase; Update compares the two to catch a toggle and merge the pending
	/// strokes.
	/// </summary>
	private bool prevDoErase;
	
	public bool doClear;
	public bool doTakeScreenShot;

	public float brushSize = 32.0f;
	public Color brushColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	
	/// <summary>
	/// Size used to create output in Init and in the brush-height ratio in SetBrushSize.
	/// </summary>
	float textureWidth = 1024.0f;
	float textureHeight = 512.0f;
	float brushWidth = 32.0f;
	float brushHeight = 32.0f;
	private Vector2 outputSize;

	public RenderTexture output;
	public RenderTexture drawOutput;

	/// <summary>
	/// Chooses how stamps reach the canvas. SetupStamp, StampPoint, EndStamp, SetShaders and
	/// SetMaterials all branch on this value.
	/// </summary>
	public enum shaderModeType {
		DRAW_TEX,
		ST_BLIT,
		TEXCOORD_BLIT,
		DRAW_TEX_PLUS
	}
	public shaderModeType shaderMode = shaderModeType.TEXCOORD_BLIT;
	/// <summary>
	/// Starts equal to the default mode, so Update re-runs Init only once shaderMode differs from
	/// it.
	/// </summary>
	private shaderModeType prevShaderMode = shaderModeType.TEXCOORD_BLIT;

	public enum nextMergeType {
		DRAW,
		ERASE
	}
	/// <summary>
	/// Picks the shader Merge uses. SetupStamp sets it from doErase.
	/// </summary>
	public nextMergeType nextMerge = nextMergeType.DRAW;

	public enum nextResetType {
		COLOR,
		TEXTURE
	}
	public nextResetType nextReset = nextResetType.COLOR;

	/// <summary>
	/// Texture-coordinate scale of "_StampTex" across output; stampScaleInv holds its reciprocal,
	/// the stamp's size as a fraction of output.
	/// </summary>
	private Vector2 stampScale;
	private Vector2 stampScaleInv;
	
	private string backgroundDescription = string.Empty;
	
	/// <summary>
	/// One row per quad edge: x is the unit-0 coordinate, y the unit-1 stamp coordinate before the
	/// offset, and z the pixel position. StampPoint reads these keys, so SetBrushSize must run in
	/// TEXCOORD_BLIT before any stamp.
	/// </summary>
	private Dictionary<string, Vector3> tcd = new Dictionary<string, Vector3>();

	/// <summary>
	/// One-shot flags: Update clears each one and runs Merge or Reset.
	/// </summary>
	public bool doMerge;
	public bool doReset;

	public float GetTextureWidth() {
		return this.textureWidth;
	}
	
	public float GetTextureHeight() {
		return this.textureHeight;
	}
	
	/// <summary>
	/// Lets the first Update fill drawOutput with the brush color once.
	/// </summary>
	private bool isFirstRun = true;

	/// <summary>
	/// Width is taken in pixels, and height is scaled by the texture ratio and aspectRatio: with
	/// 32, 1024x512 and 16/9, the height is 32*0.5*1.778 = 28.44. Both stamp-scale branches read
	/// output, so output must exist first.
	/// </summary>
	public void SetBrushSize(float newBrushSize, float aspectRatio) {
		this.brushSize = newBrushSize;
		this.brushWidth = this.brushSize;
		this.brushHeight = this.brushWidth * this.textureHeight / this.textureWidth * aspectRatio;

		if (this.shaderMode == shaderModeType.TEXCOORD_BLIT) {
			this.stampScale = GetStampTexScale();
			this.stampScaleInv = this.stampScale;
			this.stampScaleInv.x = 1.0f / this.stampScale.x;
			this.stampScaleInv.y = 1.0f / this.stampScale.y;

			tcd.Clear();
			// The quad spans the whole output in pixels, and unit-1 coordinates run from 0 to
			// stampScale across it. T pairs v=1 with pixel row 0 because SetupStamp puts row 0 at
			// the top.
			tcd.Add("L", new Vector3(0.0f, 0.0f * this.stampScale.x, 0.0f * this.output.width));
			tcd.Add("R", new Vector3(1.0f, 1.0f * this.stampScale.x, 1.0f * this.output.width));
			tcd.Add("T", new Vector3(1.0f, 1.0f * this.stampScale.y, 0.0f * this.output.height));
			tcd.Add("B", new Vector3(0.0f, 0.0f * this.stampScale.y, 1.0f * this.output.height));
		} else if (this.shaderMode == shaderModeType.ST_BLIT) {
			this.stampScale = GetStampTexScale();
			this.stampScaleInv = this.stampScale;
			this.stampScaleInv.x = 1.0f / this.stampScale.x;
			this.stampScaleInv.y = 1.0f / this.stampScale.y;

			// ST_BLIT sets the scale once here and moves only the offset for each point.
			this.drawMaterial.SetTextureScale("_StampTex", this.stampScale);
			this.eraseMaterial.SetTextureScale("_StampTex", this.stampScale);
		}
	}
	
	/// <summary>
	/// In DRAW_TEX_PLUS, strokes already in drawOutput are merged before drawOutput is refilled
	/// with the new color.
	/// </summary>
	public void SetBrushColor(Color c) {
		this.brushColor = c;
		this.drawMaterial.SetColor("_Color", this.brushColor);
		
		if (this.shaderMode == shaderModeType.DRAW_TEX_PLUS) {
			Merge();

			nextReset = nextResetType.COLOR;
			Reset();
		}
	}
	
	/// <summary>
	/// Runs setup only when the surface has exactly one material. It appends a backgroundShader
	/// material, takes the first texture as initTexture and clears output from it. Output is then
	/// bound as the second material's texture on every call.
	/// </summary>
	public void ApplyOnSurface() {
		
		if (Surface.gameObject.renderer.materials.Length == 1) {
			Material[] newMaterialArray = new Material[2];
			newMaterialArray[0] = Surface.gameObject.renderer.materials[0];
			newMaterialArray[1] = new Material(this.backgroundShader);

			this.Surface.gameObject.renderer.materials = newMaterialArray;
			
			ResetInitTextureToSurface();
			Clear();
		}

		this.Surface.gameObject.renderer.materials[1].mainTexture = this.output;
	}
	
	public void ResetInitTextureToSurface() {
		this.initTexture = this.Surface.gameObject.renderer.material.mainTexture;
	}

	public void FillBackground(Color bgColor) {
		// Pending strokes are merged before the surface texture is replaced; drawOutput is reset
		// after it, so that with nextReset set to TEXTURE Reset reads the fill.
		Merge();
	
		// A white pixel tinted by bgColor gives the solid fill.
		Texture whiteTexture = ResourceLocator.FindResource<Texture2D>("UI/WhitePixel");
		
		Material tempMat;
		// The DRAW_TEX_PLUS path builds a new material. The other path tints a copy of the draw
		// material, so the blit neither tints nor rebinds the one strokes use.
		if (this.shaderMode == shaderModeType.DRAW_TEX_PLUS) {
			Shader combMainTexShader = (UnityEngine.Resources.Load("Shaders/CombineMainTex") as UnityEngine.Shader);
			tempMat = new Material(combMainTexShader);
			tempMat.color = bgColor;
		} else {
			tempMat = new Material(drawMaterial);
			tempMat.color = bgColor;
		}
		
		// Created once at 4x4 and reused on later fills.
		if (this.filledBackgroundTexture == null) {
			this.filledBackgroundTexture = new RenderTexture(4, 4, 24);
			this.filledBackgroundTexture.name = "tmpFillRT";
		}
		
		RenderTexture.active = this.filledBackgroundTexture;
		Graphics.Blit(whiteTexture, this.filledBackgroundTexture, tempMat);
		RenderTexture.active = null;
		Object.Destroy(tempMat);

		// The texture is recorded only when the fill is not already assigned, so repeated fills
		// keep the texture from before the first fill.
		if (Surface.gameObject.renderer.materials[0].mainTexture != this.filledBackgroundTexture) {
			this.previouslyAssignedTexture = Surface.gameObject.renderer.materials[0].mainTexture;
			
			Surface.gameObject.renderer.materials[0].mainTexture = this.filledBackgroundTexture;
		}
		Reset();
		
		// A later Clear then blits this fill into output.
		this.initTexture = this.filledBackgroundTexture;
		backgroundDescription = GenerateRandomDescription();
	}

	public override string SurfaceDescription() {
		return backgroundDescription;
	}

	/// <summary>
	/// Binds the target for the mode. DRAW_TEX and DRAW_TEX_PLUS push a pixel matrix, TEXCOORD_BLIT
	/// also opens GL.QUADS, and ST_BLIT needs neither because Blit draws full-screen. The pass of
	/// the returned material is set here, and EndStamp must undo all of it.
	/// </summary>
	private Material SetupStamp() {
		if (this.shaderMode == shaderModeType.DRAW_TEX) {
			RenderTexture.active = this.output;
			GL.PushMatrix();
			// Origin bottom-left, matching the Rect that Graphics.DrawTexture gets in StampPoint.
			GL.LoadPixelMatrix( 0, this.output.width, 0, this.output.height );
		} else if (this.shaderMode == shaderModeType.TEXCOORD_BLIT) {
			RenderTexture.active = this.output;
			GL.PushMatrix();
			// Top and bottom are swapped, so pixel row 0 is the top edge.
			GL.LoadPixelMatrix( 0, this.output.width, this.output.height, 0 );
			GL.Begin( GL.QUADS );
		} else if (this.shaderMode == shaderModeType.ST_BLIT) {
			RenderTexture.active = this.output;
		} else if (this.shaderMode == shaderModeType.DRAW_TEX_PLUS) {
			// Uses output's size, which matches because Update creates drawOutput at output's
			// width and height.
			RenderTexture.active = this.drawOutput;
			GL.PushMatrix();
			GL.LoadPixelMatrix( 0, this.output.width, 0, this.output.height );
		}
		
		if (doErase) {
			nextMerge = nextMergeType.ERASE;
			this.eraseMaterial.SetPass(0);
			return this.eraseMaterial;
		} else {
			nextMerge = nextMergeType.DRAW;
			this.drawMaterial.SetPass(0);
			return this.drawMaterial;
		}
	}

	/// <summary>
	/// Undoes SetupStamp in reverse order for the same mode, so the mode must not change between
	/// the two calls.
	/// </summary>
	private void EndStamp() {
		if (this.shaderMode == shaderModeType.DRAW_TEX) {
			GL.PopMatrix();
			RenderTexture.active = null;
		} else if (this.shaderMode == shaderModeType.TEXCOORD_BLIT) {
			GL.End();
			GL.PopMatrix();
			RenderTexture.active = null;
		} else if (this.shaderMode == shaderModeType.ST_BLIT) {
			RenderTexture.active = null;
		} else if (this.shaderMode == shaderModeType.DRAW_TEX_PLUS) {
			GL.PopMatrix();
			RenderTexture.active = null;
		}
		backgroundDescription = GenerateRandomDescription();
	}
	
	private void StampPoint(Vector2 point, Material mat) {
		if (this.shaderMode == shaderModeType.DRAW_TEX) {
			// The rect is centered on the point: point (100,50) with a 32x28.44 brush gives a rect
			// from (84,35.78).
			Graphics.DrawTexture(new Rect(point.x - this.brushWidth * 0.5f, point.y - this.brushHeight * 0.5f, this.brushWidth, this.brushHeight), this.brushTexture, mat);
		} else if (this.shaderMode == shaderModeType.TEXCOORD_BLIT) {
			// Each point draws a full-output quad. Unit 0 samples output with 0..1, and unit 1 is
			// offset so the stamp's center lands on the point.
			Vector2 stampOffset = GetStampTexTranslate(point, this.stampScaleInv);
			GL.MultiTexCoord2( 0, tcd["L"].x, tcd["T"].x );
			GL.MultiTexCoord2( 1, tcd["L"].y+stampOffset.x, tcd["T"].y+stampOffset.y );
			GL.Vertex3(tcd["L"].z, tcd["T"].z, 0);
			GL.MultiTexCoord2( 0, tcd["R"].x, tcd["T"].x );
			GL.MultiTexCoord2( 1, tcd["R"].y+stampOffset.x, tcd["T"].y+stampOffset.y );
			GL.Vertex3(tcd["R"].z, tcd["T"].z, 0);
			GL.MultiTexCoord2( 0, tcd["R"].x, tcd["B"].x );
			GL.MultiTexCoord2( 1, tcd["R"].y+stampOffset.x, tcd["B"].y+stampOffset.y );
			GL.Vertex3(tcd["R"].z, tcd["B"].z, 0);
			GL.MultiTexCoord2( 0, tcd["L"].x, tcd["B"].x );
			GL.MultiTexCoord2( 1, tcd["L"].y+stampOffset.x, tcd["B"].y+stampOffset.y );
			GL.Vertex3(tcd["L"].z, tcd["B"].z, 0);
		} else if (this.shaderMode == shaderModeType.ST_BLIT) {
			mat.SetTextureOffset("_StampTex", GetStampTexTranslate(point, this.stampScaleInv));
			// Each point needs a full-screen pass over "output". A texture cannot be read and written
			// in one blit, so the pass goes to a temporary texture that is copied back.
			RenderTexture stamped = RenderTexture.GetTemporary(this.output.width, this.output.height);
			Graphics.Blit(this.output, stamped, mat);
			Graphics.Blit(stamped, this.output);
			RenderTexture.ReleaseTemporary(stamped);
		} else if (this.shaderMode == shaderModeType.DRAW_TEX_PLUS) {
			Graphics.DrawTexture(new Rect(point.x - this.brushWidth * 0.5f, point.y - this.brushHeight * 0.5f, this.brushWidth, this.brushHeight), this.brushTexture, mat);
		}
	}
	
	/// <summary>
	/// One setup and end covers all points. An empty list still binds, unbinds and regenerates the
	/// description.
	/// </summary>
	public void StampBrush(List<Vector2> points) {
		Material mat = SetupStamp();
		
		foreach (Vector2 point in points) {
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
	/// With brushSize 32 and output 1024x512: x = 32/1024*2/(16/9) = 0.03516 and y = 32/512 =
	/// 0.0625, which give scale (28.44, 16). The stamp then spans 3.5% of the width and 6.25% of
	/// the height.
	/// </summary>
	public Vector2 GetStampTexScale() {
		float surfaceAspect = 16.0f / 9.0f;
		
		Vector2 stampScale = new Vector2(1.0f,1.0f);
		stampScale.x = this.brushSize / this.output.width;
		stampScale.y = this.brushSize / this.output.height;
		float outputAspect = (float)output.width / output.height;
		stampScale.x *= outputAspect;
		stampScale.x /= surfaceAspect;
		stampScale.x = 1.0f / stampScale.x;
		stampScale.y = 1.0f / stampScale.y;
		return stampScale;
	}

	/// <summary>
	/// Offset = -(point/size - inv/2) * scale. Point (512,256) with inv (0.03516,0.0625) gives
	/// (-13.72, -7.5), so u = 0.5*28.44 - 13.72 = 0.5 at the point: the stamp's center.
	/// </summary>
	public Vector2 GetStampTexTranslate(Vector2 point, Vector2 stampScaleInv) {
		Vector2 stampOffset = new Vector2(0.0f, 0.0f);
		stampOffset.x = point.x / this.output.width;
		stampOffset.y = point.y / this.output.height;
		stampOffset.x -= stampScaleInv.x / 2.0f;
		stampOffset.y -= stampScaleInv.y / 2.0f;
		// stampScaleInv is a struct parameter, so inverting it here leaves the caller's field
		// unchanged.
		stampScaleInv.x = 1.0f / stampScaleInv.x;
		stampScaleInv.y = 1.0f / stampScaleInv.y;
		stampOffset.x *= -stampScaleInv.x;
		stampOffset.y *= -stampScaleInv.y;
		
		return stampOffset;
	}

	/// <summary>
	/// In DRAW_TEX_PLUS, pending strokes are merged and drawOutput is reset first. Output is then
	/// rebuilt from initTexture through the clear shader, and the "gradient.128x128" resource
	/// stands in when initTexture is null.
	/// </summary>
	public void Clear() {
		if (this.shaderMode == shaderModeType.DRAW_TEX_PLUS) {
			Merge();
			Reset();
		}
		
		Material mat = new Material(clearShader);
		
		if (this.initTexture == null) {
			this.initTexture = UnityEngine.Resources.Load("gradient.128x128") as UnityEngine.Texture;
		}

		RenderTexture.active = this.output;
		Graphics.Blit(this.initTexture, this.output, mat);
		RenderTexture.active = null;

		// The earlier texture is restored only while the fill is still the one assigned.
		if (this.previouslyAssignedTexture != null && Surface.gameObject.renderer.materials[0].mainTexture == this.filledBackgroundTexture) {
			Surface.gameObject.renderer.materials[0].mainTexture = this.previouslyAssignedTexture;		
		}
		
		backgroundDescription = string.Empty;
	}

	/// <summary>
	/// Loads the mode's shaders from Resources. DRAW_TEX_PLUS uses one shader for both draw and
	/// erase, and erasing then happens in Merge through nextMerge.
	/// </summary>
	private void SetShaders() {
		if (this.shaderMode == shaderModeType.DRAW_TEX) {
			this.drawShader = (UnityEngine.Resources.Load("Shaders/BrushDraw") as UnityEngine.Shader);
			this.eraseShader = (UnityEngine.Resources.Load("Shaders/BrushErase") as UnityEngine.Shader);
			this.clearShader = (UnityEngine.Resources.Load("Shaders/ClearFrame") as UnityEngine.Shader);
		} else if (this.shaderMode == shaderModeType.TEXCOORD_BLIT) {
			this.drawShader = (UnityEngine.Resources.Load("Shaders/BrushDrawH") as UnityEngine.Shader);
			this.eraseShader = (UnityEngine.Resources.Load("Shaders/BrushEraseB") as UnityEngine.Shader);
			this.clearShader = (UnityEngine.Resources.Load("Shaders/ClearFrameB") as UnityEngine.Shader);
		} else if (this.shaderMode == shaderModeType.ST_BLIT) {
			this.drawShader = (UnityEngine.Resources.Load("Shaders/BrushDrawG") as UnityEngine.Shader);
			this.eraseShader = (UnityEngine.Resources.Load("Shaders/BrushEraseB") as UnityEngine.Shader);
			this.clearShader = (UnityEngine.Resources.Load("Shaders/ClearFrameB") as UnityEngine.Shader);
		} else if (this.shaderMode == shaderModeType.DRAW_TEX_PLUS) {
			this.drawShader = (UnityEngine.Resources.Load("Shaders/BrushDrawI") as UnityEngine.Shader);
			this.eraseShader = (UnityEngine.Resources.Load("Shaders/BrushDrawI") as UnityEngine.Shader);
			this.clearShader = (UnityEngine.Resources.Load("Shaders/ClearFrame") as UnityEngine.Shader);
		}
	}
	
	/// <summary>
	/// New materials are built on each call. TEXCOORD_BLIT and ST_BLIT bind output as "_MainTex" so
	/// the pass can read the canvas it overwrites, and DRAW_TEX_PLUS binds the brush as "_MainTex".
	/// DRAW_TEX binds nothing, since StampPoint passes the brush to Graphics.DrawTexture.
	/// </summary>
	private void SetMaterials() {
		this.drawMaterial = new Material(drawShader);
		this.drawMaterial.name = "tmpBrushDrawMaterial";
		this.eraseMaterial = new Material(eraseShader);
		this.eraseMaterial.name = "tmpBrushEraseMaterial";

		if (this.shaderMode == shaderModeType.TEXCOORD_BLIT) {
			this.drawMaterial.SetTexture("_MainTex", this.output);
			this.drawMaterial.SetTexture("_StampTex", this.brushTexture);
			this.eraseMaterial.SetTexture("_MainTex", this.output);
			this.eraseMaterial.SetTexture("_StampTex", this.brushTexture);
	
		} else if (this.shaderMode == shaderModeType.ST_BLIT) {
			this.drawMaterial.SetTexture("_MainTex", this.output);
			this.drawMaterial.SetTexture("_StampTex", this.brushTexture);
			this.eraseMaterial.SetTexture("_MainTex", this.output);
			this.eraseMaterial.SetTexture("_StampTex", this.brushTexture);
	
		} else if (this.shaderMode == shaderModeType.DRAW_TEX_PLUS) {
			this.drawMaterial.SetTexture("_MainTex", this.brushTexture);
			this.eraseMaterial.SetTexture("_MainTex", this.brushTexture);
		}
	}
	
	/// <summary>
	/// Order matters: the materials need the shaders, and they bind "output", so they are made
	/// after it is created on the first run. SetBrushSize touches both, so it comes after.
	/// </summary>
	private void Init() {
		SetShaders();
		
		SetSurfaceMaterials();
	
		if (this.output == null) {
			this.output = new RenderTexture((int)this.textureWidth, (int)this.textureHeight, 24);
			this.output.name = "brushCanvasRT";
			Clear();
		}
		SetMaterials();

		// Brush size is reset to 16 at 16:9 only when it is zero or negative.
		if (this.brushSize <= 0) {
			SetBrushSize(16.0f, (16.0f / 9.0f));
		}
	}

	/// <summary>
	/// Blends drawOutput into output with the draw or erase merge shader. The result goes through a
	/// temporary texture and is copied back, since output is also an input. Any other nextMerge
	/// value does nothing.
	/// </summary>
	private void Merge() {

		if (this.nextMerge == nextMergeType.ERASE) {
			Shader mergeEraseShader = (UnityEngine.Resources.Load("Shaders/BrushCanvasEraseMerge") as UnityEngine.Shader);
			Material mergeEraseMaterial = new Material(mergeEraseShader);
			mergeEraseMaterial.SetTexture("_MainTex", this.output);
			mergeEraseMaterial.SetTexture("_DrawTex", this.drawOutput);
		
			RenderTexture merged = RenderTexture.GetTemporary(this.output.width, this.output.height);
			Graphics.Blit(this.output, merged, mergeEraseMaterial);
			RenderTexture.active = this.output;
			Graphics.Blit(merged, this.output);
			RenderTexture.active = null;
			RenderTexture.ReleaseTemporary(merged);
		
		} else if (this.nextMerge == nextMergeType.DRAW) {
			Shader mergeDrawShader = (UnityEngine.Resources.Load("Shaders/BrushCanvasDrawMerge") as UnityEngine.Shader);
			Material mergeDrawMaterial = new Material(mergeDrawShader);
			mergeDrawMaterial.SetTexture("_MainTex", this.output);
			mergeDrawMaterial.SetTexture("_DrawTex", this.drawOutput);
		
			RenderTexture merged = RenderTexture.GetTemporary(this.output.width, this.output.height);
			Graphics.Blit(this.output, merged, mergeDrawMaterial);
			RenderTexture.active = this.output;
			Graphics.Blit(merged, this.output);
			RenderTexture.active = null;
			RenderTexture.ReleaseTemporary(merged);
		}
	}

	/// <summary>
	/// TEXTURE fills drawOutput from the surface's first texture through TextureAlpha. COLOR passes
	/// drawOutput through ColorAlpha with brushColor.
	/// </summary>
	private void Reset() {
		if (this.nextReset == nextResetType.TEXTURE) {
			Texture inputTexture = Surface.gameObject.renderer.materials[0].mainTexture;
			RenderTexture outColorRT = drawOutput;
			
			Shader resetShader = (UnityEngine.Resources.Load("Shaders/TextureAlpha") as UnityEngine.Shader);
			Material resetMaterial = new Material(resetShader);
			resetMaterial.SetTexture("_MainTex", inputTexture);
		
			RenderTexture.active = outColorRT;
			Graphics.Blit(inputTexture, outColorRT, resetMaterial);
			RenderTexture.active = null;
		
		} else if (this.nextReset == nextResetType.COLOR) {
			Texture inputTexture = drawOutput;
			RenderTexture outColorRT = this.drawOutput;
			
			Shader resetShader = (UnityEngine.Resources.Load("Shaders/ColorAlpha") as UnityEngine.Shader);
			Material resetMaterial = new Material(resetShader);
			resetMaterial.SetColor("_Color", brushColor);
		
			RenderTexture.active = outColorRT;
			Graphics.Blit(inputTexture, outColorRT, resetMaterial);
			RenderTexture.active = null;
		}
	}

	/// <summary>
	/// ReadPixels reads the active render texture, so output is bound before the read. The PNG is
	/// written under the data path's Resources folder, and FileMode.Create overwrites any earlier
	/// file.
	/// </summary>
	private void TakeScreenShot() {
		RenderTexture.active = this.output;

		Texture2D screenShot = new Texture2D(this.output.width, this.output.height);
		screenShot.ReadPixels(new Rect(0, 0, this.output.width, this.output.height), 0, 0);
		screenShot.Apply();

		byte[] bytes = screenShot.EncodeToPNG();
		Object.Destroy(screenShot);

		string filePath = Application.dataPath + "/Resources/test.png";
		Debug.Log("filePath == " + filePath);
		
		FileStream file = new FileStream(filePath, FileMode.Create);
		
		BinaryWriter binary = new BinaryWriter(file);
		binary.Write(bytes);
	
		binary.Close();
		file.Close();

		RenderTexture.active = null;
	}

	/// <summary>
	/// Adds a third material showing drawOutput when DRAW_TEX_PLUS has exactly two, and drops it
	/// when another mode has three. Other counts are left alone.
	/// </summary>
	private void SetSurfaceMaterials() {
		if (this.shaderMode == shaderModeType.DRAW_TEX_PLUS) {
			// add a third material to surface which shows the drawn strokes. 
			if (Surface.gameObject.renderer.materials.Length == 2) {
				Material customRenderMat = new Material(this.backgroundShader);
				customRenderMat.mainTexture = this.drawOutput;

				Material[] materials = new Material[3];
				materials[0] = Surface.gameObject.renderer.materials[0];
				materials[1] = Surface.gameObject.renderer.materials[1];
				materials[2] = customRenderMat;

				this.Surface.gameObject.renderer.materials = materials;
			}
		} else {
			// remove additional material if we don't need anymore
			if (Surface.gameObject.renderer.materials.Length == 3) {
				Material[] materials = new Material[2];
				materials[0] = Surface.gameObject.renderer.materials[0];
				materials[1] = Surface.gameObject.renderer.materials[1];
				
				this.Surface.gameObject.renderer.materials = materials;
			}
		}
	}

	void Start() {
	
	}
	
	/// <summary>
	/// Runs Init on every enable, and an existing output is kept.
	/// </summary>
	void OnEnable() {
		Init();
	}

	void Update() {
		// Init makes the new mode's materials first, so SetBrushSize gives them the stamp scale.
		if (prevShaderMode != shaderMode) {
			prevShaderMode = shaderMode;
			Init();
			SetBrushSize(this.brushSize, (16.0f / 9.0f));
		}
		
		// Each flag is cleared before its action, so it runs once per setting.
		if (doTakeScreenShot) {
			doTakeScreenShot = false;
			TakeScreenShot();
		}
		
		if (doClear) {
			doClear = false;
			Clear();
		}

		// drawOutput is created lazily at output's size, and only once output exists.
		if (drawOutput == null && this.output != null) {
			drawOutput = new RenderTexture(this.output.width, this.output.height, 24);
			drawOutput.name = "brushCanvasRT_draw";
		}
		
		if (isFirstRun) {
			isFirstRun = false;
			
			this.nextReset = nextResetType.COLOR;
			Reset();
		}
		
		// Runs each frame to keep the material count in step with the mode.
		SetSurfaceMaterials();
		
		if (prevDoErase != doErase) {
			prevDoErase = doErase;
			
			// Turning erase on merges the pending draw strokes and refills drawOutput from the
			// surface texture, so later merges erase. Turning it off does the reverse and refills
			// with the brush color.
			if (doErase) {
				nextMerge = nextMergeType.DRAW;
				Merge();
				
				nextReset = nextResetType.TEXTURE;
				Reset();
				
				nextMerge = nextMergeType.ERASE;
			} else {
				nextMerge = nextMergeType.ERASE;
				Merge();
				
				nextReset = nextResetType.COLOR;
				Reset();
				
				nextMerge = nextMergeType.DRAW;
			}
		}
		
		if (doMerge) {
			doMerge = false;
			Merge();
		}
		
		if (doReset) {
			doReset = false;
			Reset();
		}
	}
}
