/*
 * Map legend hotspot that shows its sprite only while pressed and reports its configured index to
 * subscribers when clicked, ignoring input while the game is paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LegendButton : MonoBehaviour
{
    public delegate void LegendButtonEvent(int buttonIndex);
    public event LegendButtonEvent legendButtonEvent;

    /// <summary>
    /// Enables or disables the collider, which controls whether Unity's mouse callbacks reach this
    /// object at all.
    /// </summary>
    public bool IsActive
    {
        get { return _myCollider.enabled; }
        set { _myCollider.enabled = value; }
    }

    [SerializeField] private int _buttonIndex;

    private SpriteRenderer _myRenderer;
    private PolygonCollider2D _myCollider;

    void Awake()
    {
        _myRenderer = gameObject.GetComponent<SpriteRenderer>();
        if (_myRenderer != null)
        {
            // The highlight sprite starts hidden and is shown only between press and release.
            _myRenderer.enabled = false;
        }
        _myCollider = gameObject.GetComponent<PolygonCollider2D>();

    }

	void Start()
	{
		
	}

    void OnMouseDown()
    {
        if (_myRenderer != null && !DataManager.Instance.GameIsPaused)
        {
            _myRenderer.enabled = true;
        }
    }

    void OnMouseUp()
    {
        if (_myRenderer != null && !DataManager.Instance.GameIsPaused)
        {
            _myRenderer.enabled = false;
        }
    }

    void OnMouseUpAsButton()
    {
        if (legendButtonEvent != null && !DataManager.Instance.GameIsPaused)
        {
            legendButtonEvent(_buttonIndex);
        }
    }
}
