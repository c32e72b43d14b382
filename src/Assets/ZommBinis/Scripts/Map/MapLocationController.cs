/*
 * A clickable map location tied to one Module. It shows an inactive image or a glowing active
 * image, one path image chosen by level from a primary or alternate set, and an optional banner
 * with a count. It raises mapLocationClick when clicked while the game is not paused. Whether it
 * can be clicked is the enabled state of its collider, set through IsActive.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapLocationController : MonoBehaviour
{
    public delegate void MapLocationClick(MapLocationController location);
    public event MapLocationClick mapLocationClick;

    public Module CorrespondingModule
    {
        get { return _correspondingModule; }
    }

    public bool IsActive
    {
        get { return _myCollider.enabled; }
        set { _myCollider.enabled = value; }
    }

    [SerializeField] private Module _correspondingModule;

    [SerializeField] private GameObject _inactiveImage;
    [SerializeField] private GameObject _activeImage;
    [SerializeField] private GameObject _activeGlowImage;
    [SerializeField] private GameObject _downGlow;
    [SerializeField] private GameObject _bannerImage;
    [SerializeField] private GameObject _countText;
    [SerializeField] private List<GameObject> _pathImages;
    [SerializeField] private List<GameObject> _altPathImages;

    private PolygonCollider2D _myCollider;

    void Awake()
    {
        _myCollider = gameObject.GetComponent<PolygonCollider2D>();
        // Moves the count text's renderer to the Foreground sorting layer at order 100.
        if (_countText != null)
        {
            MeshRenderer mr = _countText.GetComponent<MeshRenderer>();
            if (mr != null)
            {
                mr.sortingLayerName = "Foreground";
                mr.sortingOrder = 100;
            }
        }
    }

    // Use this for initialization
    void Start ()
    {
	    
	}

    public void SetDisplayMode(MapLocationDisplayMode mode)
    {
        _inactiveImage.SetActive(mode == MapLocationDisplayMode.INACTIVE);
        _activeGlowImage.SetActive(mode == MapLocationDisplayMode.ACTIVE);
        // The pressed image and the press glow are always reset here, whatever the mode.
        _activeImage.SetActive(false);
        if (_downGlow != null)
        {
            _downGlow.SetActive(false);
        }
    }

    public void SetPathLevel(int level, bool useAltPath = false)
    {
        // Only the image at index level is shown. Level 2 shows the third image and hides the
        // rest, and -1 or a level past the end hides them all.
        List<GameObject> paths = useAltPath ? _altPathImages : _pathImages;

        int i = 0;
        foreach (GameObject path in paths)
        {
            path.SetActive(level == i);
            i += 1;
        }
    }

    public void ShowBannerWithCount(int count)
    {
        if (_bannerImage != null)
        {
            _bannerImage.SetActive(true);
        }

        if (_countText != null)
        {
            _countText.SetActive(true);
            Text t = _countText.GetComponent<Text>();
            t.text = count.ToString();
        }
    }

    public void HideBanner()
    {
        if (_bannerImage != null)
        {
            _bannerImage.SetActive(false);
        }

        if (_countText != null)
        {
            _countText.SetActive(false);
        }
    }

    void OnMouseDown()
    {
        // The press glow appears only on active locations, but release clears it either way.
        if (IsActive && _downGlow != null && !DataManager.Instance.GameIsPaused)
        {
            _downGlow.SetActive(true);
        }
    }

    void OnMouseUp()
    {
        if (_downGlow != null && !DataManager.Instance.GameIsPaused)
        {
            _downGlow.SetActive(false);
        }
        
    }

    void OnMouseUpAsButton()
    {
        // Does not check IsActive: a disabled collider already stops this callback, and
        // MapController checks it again.
        if (!DataManager.Instance.GameIsPaused && mapLocationClick != null)
        {
            mapLocationClick(this);
        }
    }
}
