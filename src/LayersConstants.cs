public class LayersConstants
{
    /// <summary>
    /// Each mask is 1 shifted by its layer index, for example 1 &lt;&lt; 9 = 512.
    /// </summary>
    public const int 	CHARACTER_LAYER   = 8;
    public const int	SET_LAYER	      = 9;
    public const int	CUSTOMIZATION_GROUP_LAYER = 20;
	
	public const int    CHARACTER_LAYER_MASK   = 1 << CHARACTER_LAYER;
    public const int	SET_LAYER_MASK	      = 1 << SET_LAYER;
    public const int	CUSTOMIZATION_GROUP_LAYER_MASK = 1 << CUSTOMIZATION_GROUP_LAYER;
}
