/*
 * Loads a prefab from Root plus a relative path under Resources and instantiates a copy at the
 * origin, unrotated, for subclasses calling Create.
 */
using UnityEngine;
using System;
 
public abstract class GameObjectFromResourcesFactory
{
    public string Root;

    public GameObjectFromResourcesFactory(string root) 
    {
        Root = root;
    }

    protected GameObject Create (string assetPath) {
        Debug.Log("loading gameobject from path "+Root+"/"+assetPath);
        GameObject prefab = Resources.Load(Root+"/"+assetPath) as GameObject;
        return UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
    }
}
