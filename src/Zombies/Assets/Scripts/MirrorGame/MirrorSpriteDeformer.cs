/*
 * Swaps the sprite, sets tint and blur through material properties, and applies the inspector's
 * sorting layer and order at Start.
 */
using UnityEngine;

public class MirrorSpriteDeformer : MonoBehaviour
{

	private Material _material;
	
	private Material MyMaterial
	{
		get
		{
			if (_material == null)
			{
				// Cached on first use; reading Renderer.material gives this object its own
				// material instance, so tint and blur changes here don't reach other sprites
				// sharing the asset.
				_material = GetComponent<SpriteRenderer>().material;
			}
			
			return _material;
		}
	}

	[SerializeField]
	private SpriteRenderer _spriteRenderer;

	private SpriteRenderer MyRenderer
	{
		get
		{
			if (_spriteRenderer == null)
			{
				_spriteRenderer = GetComponent<SpriteRenderer>();
			}
			
			return _spriteRenderer;
		}
	}

	public string 	_sortingLayerName;
	public int		_orderInLayer;


	// Use this for initialization
	void Start () 
	{
		UpdateLayerSorting();

	}

	public void UpdateLayerSorting()
	{
		// Call again after changing _sortingLayerName or _orderInLayer at runtime.
		GetComponent<Renderer>().sortingLayerName	= _sortingLayerName;
		GetComponent<Renderer>().sortingOrder		= _orderInLayer;
	}
	
	public void UpdateTexture(Sprite sprite)
	{
		MyRenderer.sprite = sprite;
	}
	
	public void UpdateColor(Color color)
	{
		MyMaterial.SetColor("_Color", color);
	}
	
	public void SetBlur(float amt)
	{
		MyMaterial.SetFloat("_Distance", amt);
	}
	
	public void SkewMesh(Vector3[] vertList, float skewX, float skewY)
	{


	}

}
