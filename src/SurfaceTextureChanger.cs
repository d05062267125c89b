/*
 * Base for components that retexture a Surface and describe it; the helper returns a fresh random
 * GUID string.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

public abstract class SurfaceTextureChanger: MonoBehaviour {

	public Transform Surface;

	public abstract string SurfaceDescription();

	protected string GenerateRandomDescription(){
		Guid descriptionGuid = Guid.NewGuid();
		return descriptionGuid.ToString();
	}
}
