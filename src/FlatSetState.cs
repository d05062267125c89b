/*
 * Object state for flat set pieces, exposing image, cropping and zoom setters.
 */
using UnityEngine;

public class FlatSetState : ObjectState
{

    void Start()
    {
    }

    public void SetImage(string imageName)
    {
    }

    public void SetCropping(Vector2 cropping)
    {
    }

    public void SetZoom(float zoom)
    {
    }
}
