/*
 * Draws a stack of textures over the same rect in list order, later layers on top, each tinted by
 * its own color, skipping disabled layers and those without a texture.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ULayeredImageWidget : UWidget
{
	public class TextureLayer
	{
		private Texture backgroundTexture;

		private string bgTextureName;

		public TextureLayer ()
		{
			Enabled = true;
			color = Color.white;
		}

		public bool Enabled {
			get;
			set;
		}

		/// <summary>
		/// Setting a name loads the texture by resource path; an empty or null name clears it.
		/// </summary>
		public string Background {
			get { return bgTextureName; }
			set {
				bgTextureName = value;
				if (!string.IsNullOrEmpty (bgTextureName))
					backgroundTexture = ResourceLocator.FindResource<Texture2D> (bgTextureName);
				else
					backgroundTexture = null;
				if (backgroundTexture != null)
					backgroundTexture.wrapMode = TextureWrapMode.Clamp;
			}
		}

		public Texture Image {
			get { return backgroundTexture; }
			set {
				// Assigning a texture directly clears the name, so Background then reads empty.
				bgTextureName = string.Empty;
				backgroundTexture = value;
				if (backgroundTexture != null)
					backgroundTexture.wrapMode = TextureWrapMode.Clamp;
			}
		}

		public Color color {
			get;
			set;
		}
	}

	public List<TextureLayer> Layers;

	public ULayeredImageWidget (UWidget parent) : base (parent)
	{
		Layers = new List<TextureLayer> ();
	}

	public TextureLayer AddLayer ()
	{
		var l = new TextureLayer ();
		Layers.Add (l);
		return l;
	}

	public TextureLayer AddLayer (string imagePath)
	{
		var l = AddLayer ();
		l.Background = imagePath;
		return l;
	}

	public TextureLayer AddLayer (Texture texture)
	{
		var l = AddLayer ();
		l.Image = texture;
		return l;
	}

	public void RemoveLayer (TextureLayer layer)
	{
		if (layer == null)
			return;
		// Null is ignored, and a layer not in the list is left alone.
		Layers.Remove (layer);
	}

	protected override void Draw ()
	{
		if (RepaintEvent ()) {
			var r = DrawingRect ();
			foreach (var layer in Layers) {
				if (layer.Enabled && layer.Image != null) {
					var c = GUI.color;
					// GUI.color is saved and restored around each layer so one tint does not leak
					// into the next draw.
					GUI.color = layer.color;
					GUI.DrawTexture (r, layer.Image);
					GUI.color = c;
				}
			}
		}
	}
}
