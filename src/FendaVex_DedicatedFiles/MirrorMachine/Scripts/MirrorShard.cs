/*
 * A draggable crystal shard that holds a cloned Zoombini and draws it through two
 * MirrorSpriteControllers, one flat and one skewed. Mouse down, drag and up move the shard inside
 * _dragRect and highlight one enabled drop target under it. They also raise shardPickedUp and
 * shardDropped so listeners decide where it lands, and SendBackHome restores the pre-drag
 * position. DropOnPlatform and FlattenImage swap between the skewed and flat visuals; the platform
 * methods blur the skewed image in or out. The cycling calls are forwarded to both sprite
 * controllers.
 */
using UnityEngine;
using System;
using System.Collections;

public class MirrorShard : MultipartBodyController
{
	public delegate void MirrorShardPickupEvent(MirrorShard zc);
	public delegate void MirrorShardDroppedEvent(MirrorShard zc, DropTargetController dt);
	
	public event MirrorShardPickupEvent shardPickedUp;
	public event MirrorShardDroppedEvent shardDropped;

    private const string DEFAULT_LAYER = "Midground";
    private const string DRAG_LAYER = "Foreground";

    private bool _draggable = true;
	private bool _dragging = false;
	private Vector3 _preDragPosition;
	/// <summary>
	/// Added to the clamped cursor y, so the shard is drawn 100 units below the pointer while it is
	/// dragged.
	/// </summary>
	private float _dragHeightOffset = -100f;
	private DropTargetController _currentDropTarget = null;
	private int _lastSlot = -1;
	/// <summary>
	/// The default clamp spans x from -1024 to 1024 and y from -768 to 768; it can be replaced but
	/// not read from outside.
	/// </summary>
	private Rect _dragRect = new Rect(-1024, -768, 2048, 1536);

    [SerializeField] private MirrorSpriteController _spriteControllerFlat;
    [SerializeField] private MirrorSpriteController _spriteControllerSkewed;
    [SerializeField] private SortedEntityAnimationController _sparkleAnimation;
    [SerializeField] private SpriteRenderer _backCrystalFaceFlat;
    [SerializeField] private SpriteRenderer _backCrystalFaceSkewed;
    [SerializeField] private SpriteRenderer _frontCrystalFaceFlat;

	public override bool Draggable
	{
		get { return _draggable; }
		set { _draggable = value; }
	}
	
	public override int LastSlot
	{
		get { return _lastSlot; }
		set { _lastSlot = value; }
	}
	
	public override Rect DragRect
	{
		set { _dragRect = value; }
	}

    private ZoombiniAttributes _cyclingAttribute = ZoombiniAttributes.NONE;
    private bool _isCycling = false;

    public ZoombiniAttributes CyclingAttribute
    {
        get { return _cyclingAttribute; }
    }

    public bool IsCycling
    {
        get {
            // Cycling counts only while an attribute is set and not yet stopped;
            // StopCyclingAttribute clears the flag but keeps the attribute.
            return ((_cyclingAttribute != ZoombiniAttributes.NONE) && _isCycling); }
    }

    public override Zoombini Data {

        get {
            // Creates an empty Zoombini on first read, so Data never returns null.
            if (_data == null)
                _data = new Zoombini();

            return _data; }
    }

    public override void InitWithData(Zoombini initData = null)
    {
        if (initData == null)
            initData = Data;

        // Stores the result of Clone rather than the passed object and gives that one instance to
        // both sprite controllers.
        initData = initData.Clone();
        _spriteControllerFlat.InitWithData(initData);
        _spriteControllerSkewed.InitWithData(initData);
        _data = initData;
    }

    public void InitWithDataPlatform(Zoombini initData = null)
    {
        if (initData == null)
            initData = Data;

        initData = initData.Clone();
        // Only the skewed controller receives the data; the flat controller keeps what it had.
        _spriteControllerSkewed.InitWithData(initData);
        _data = initData;

        // The blur-in starts first, then the skewed sprite is switched on.
        StartCoroutine(BlurIn());

        _spriteControllerSkewed.gameObject.SetActive(true);
    }

    public void StopCyclingAttribute(int traitValueInherited)
    {

        // Does nothing if cycling was never started.
        if (CyclingAttribute == ZoombiniAttributes.NONE)
            return;

        _spriteControllerFlat.StopCyclingAttribute(traitValueInherited);
        _spriteControllerSkewed.StopCyclingAttribute(traitValueInherited);
        _isCycling = false;
    }

    public void StartCyclingAttribute(ZoombiniAttributes attrib, int traitValue = -1)
    {
        // The trait value is written into the shard's data as well as into each sprite controller.
        Data.SetAttributeValue(attrib, traitValue);

        _cyclingAttribute = attrib;
        _spriteControllerFlat.StartCyclingAttribute(attrib, traitValue);
        _spriteControllerSkewed.StartCyclingAttribute(attrib, traitValue);
        _isCycling = true;
    }

    public void ClearDataPlatform(Action onComplete = null)
    {
        // Once blurred out, the skewed sprite is hidden and the id and all four traits are set to
        // -1. UpdateTexture hides any part whose trait is -1, so the cleared shard shows no
        // features.
        StartCoroutine(BlurOut( delegate() { 
            _spriteControllerSkewed.gameObject.SetActive(false);
            Data.id = -1;
            Data.eyes = -1;
            Data.feet = -1;
            Data.nose = -1;
            Data.hair = -1;
            _spriteControllerSkewed.InitWithData(Data);
            if (onComplete != null)
                onComplete();
        } ));
    }

    System.Collections.IEnumerator BlurIn()
    {
        // Blur drops by 0.05 per second, so going from 0.01 to 0 takes about 0.2 s; the loop
        // overshoots below 0, so the value is then set to exactly 0.
        float blurAmt = 0.01f;
        while (blurAmt >= 0)
        {
            _spriteControllerSkewed.blurAmount = blurAmt;
            blurAmt -= Time.deltaTime * 0.05f;
            _spriteControllerSkewed.UpdateDeformers();
            yield return 0;
        }
        _spriteControllerSkewed.blurAmount = 0;
        _spriteControllerSkewed.UpdateDeformers();

    }

    System.Collections.IEnumerator BlurOut(Action onComplete)
    {
        // The reverse of BlurIn: blur rises to 0.01 over about 0.2 s, is set to exactly 0.01, and
        // then onComplete is called without a null check.
        float blurAmt = 0;
        while (blurAmt <= 0.01)
        {
            _spriteControllerSkewed.blurAmount = blurAmt;
            blurAmt += Time.deltaTime * 0.05f;
            _spriteControllerSkewed.UpdateDeformers();
            yield return 0;
        }
        _spriteControllerSkewed.blurAmount = 0.01f;
        _spriteControllerSkewed.UpdateDeformers();
        onComplete();
    }

    public void InitWithRandom()
    {
        // Generates one random Zoombini and passes it through the normal cloning init.
        Zoombini randomZmb = Zoombini.GenerateRandomSet(1)[0];
        InitWithData(randomZmb);
    }

	public override void ReturnToDefaultSortLayer()
	{
		MoveToDragLayer (false);
	}

	public override void MoveToDragLayer(bool dragLayer)
	{
		// Every renderer moves to the new layer, inactive ones included, so the flat and skewed
		// visuals share a layer whichever one is showing.
		string layer = dragLayer ? DRAG_LAYER : DEFAULT_LAYER;

        _spriteControllerFlat.UpdateLayerName(layer);
        _spriteControllerSkewed.UpdateLayerName(layer);
        _backCrystalFaceFlat.sortingLayerName = layer;
        _backCrystalFaceSkewed.sortingLayerName = layer;
        _frontCrystalFaceFlat.sortingLayerName = layer;
        _sparkleAnimation._sortingLayerName = layer;
        _sparkleAnimation.UpdateLayerSorting();
	}

	public override void SendBackHome()
	{
		// _preDragPosition is recorded in OnMouseDown, so this returns to the spot where the last
		// drag started.
		this.gameObject.transform.position = _preDragPosition;
	}


    public void DropOnPlatform(Orient newOrientation)
    {
        _backCrystalFaceFlat.gameObject.SetActive(false);
        _frontCrystalFaceFlat.gameObject.SetActive(false);
        _spriteControllerFlat.gameObject.SetActive(false);

        _backCrystalFaceSkewed.gameObject.SetActive(true);
        _sparkleAnimation.gameObject.SetActive(true);
        _spriteControllerSkewed.gameObject.SetActive(true);

        SetOrientation(newOrientation);
    }

    public void PlayCrystalVisual()
    {

    }

    public void FlattenImage()
    {
        _backCrystalFaceFlat.gameObject.SetActive(true);
        _frontCrystalFaceFlat.gameObject.SetActive(true);
        _spriteControllerFlat.gameObject.SetActive(true);

        _backCrystalFaceSkewed.gameObject.SetActive(false);
        _sparkleAnimation.gameObject.SetActive(false);
        _spriteControllerSkewed.gameObject.SetActive(false);
    }

    public override void SetOrientation(Orient orientation)
    {
        // The flip comes from the sign of the x scale while its size is kept, so repeated calls
        // don't compound; the orientation is then passed to the base implementation.
        if (orientation == Orient.LEFT)
            this.transform.localScale = new Vector3(-1 * Mathf.Abs(this.transform.localScale.x), this.transform.localScale.y, this.transform.localScale.z);
        else
            this.transform.localScale = new Vector3(Mathf.Abs(this.transform.localScale.x), this.transform.localScale.y, this.transform.localScale.z);
        base.SetOrientation(orientation);
    }

	private void OnMouseDown()
	{
		// Ignored while the game is paused, when the shard isn't draggable, or while a drag is
		// already running. The start position is saved before listeners run.
		if (_draggable && !_dragging && !DataManager.Instance.GameIsPaused)
		{
			_dragging = true;
            _preDragPosition = this.gameObject.transform.position;

            if (shardPickedUp != null)
				shardPickedUp(this);
		}
	}
	
	private void OnMouseDrag()
	{
		if (_dragging)
		{
            Vector3 wp = MainController.Instance.ModuleCamera.ScreenToWorldPoint(Input.mousePosition);
			// The world point is clamped into _dragRect before the offset is added; with the
			// default rect, a cursor at x 1500 is held at 1024.
			wp.x = Mathf.Max(Mathf.Min(_dragRect.xMax, wp.x), _dragRect.xMin);
			wp.y = Mathf.Max(Mathf.Min(_dragRect.yMax, wp.y), _dragRect.yMin);
			this.gameObject.transform.position = new Vector3(wp.x, wp.y + _dragHeightOffset, this.gameObject.transform.position.z);

            // A zero-length ray on the DropTarget layer only, so it acts as a point test for a
            // target under the shard.
            RaycastHit2D raycastHit2d = Physics2D.Raycast((Vector2)this.gameObject.transform.position, Vector2.zero, float.PositiveInfinity, 1 << LayerMask.NameToLayer("DropTarget"));

            if (raycastHit2d)
            {
                GameObject hitGameObject = raycastHit2d.collider.gameObject;
                DropTargetController dropTargetController = hitGameObject.GetComponent<DropTargetController>();

                // A target with dropping disabled is skipped, and the current highlight stays as
                // it is.
                if (!dropTargetController.DropEnabled)
                    return;
                
                // Target slot is different from current target slot, so need to hide old target slot
                if (_currentDropTarget != null && _currentDropTarget != dropTargetController)
                {
                    _currentDropTarget.Hide();
                    _currentDropTarget = null;
                }
                
                // No target slot currently, so show new target slot
                if (_currentDropTarget == null)
                {
                    _currentDropTarget = dropTargetController;
                    _currentDropTarget.Show();
                }
            }

            // Not over a target slot, so hide current target slot if exists
            else if (_currentDropTarget != null)
            {
                _currentDropTarget.Hide();
                _currentDropTarget = null;
            }
		}
	}

	private void OnMouseUp()
	{
		if (_dragging)
		{
			_dragging = false;
			
			// Listeners get the target highlighted at release, or null; the highlight is cleared
			// only after they return.
			if (shardDropped != null)
				shardDropped(this, _currentDropTarget);
			
			if (_currentDropTarget != null)
			{
				_currentDropTarget.Hide();
				_currentDropTarget = null;
			}

            if (HUDController.Instance != null) {
                HUDController.Instance.HideActiveZoombiniName();
            }
		}
	}
}
