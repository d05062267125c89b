/*
 * Gives the material of every renderer under a GameObject, inactive ones included, one shader; a
 * null object is ignored.
 */
using UnityEngine;

public static class GraphicExtensions {

	public static void ApplyShader(GameObject obj, Shader shader){
		if(obj != null){
			Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);         
			
			int i;
			for(i = 0; i <renderers.Length; ++i ){
				renderers[i].material.shader = shader;
			}
		}
	}	
}
