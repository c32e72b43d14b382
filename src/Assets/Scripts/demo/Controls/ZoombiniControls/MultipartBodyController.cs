/*
 * Provides a base component for a body built from several animated parts. Each virtual property
 * returns a neutral default (false, 0, -1 or null) and discards any value set, and each virtual
 * method other than InitWithData does nothing. Callers can therefore use any instance without
 * checks, and subclasses supply real behaviour by overriding. The only state kept here is the
 * Zoombini record stored by InitWithData and read back through Data. On destruction, any iTween
 * running on the object is stopped.
 */
using UnityEngine;

public class MultipartBodyController : MonoBehaviour
{
    protected Zoombini _data;
    
    public virtual bool Draggable {
        get { return false; }
        set { }
    }

    public virtual Rect DragRect {
        set { }
    }

    public virtual bool Walking {
        get { return false; }
        set { }
    }

    public virtual float Speed {
        get { return 0f; }
        set { }
    }

    /// <summary>
    /// Returns -1, the value SlotManager.AllZoombinisMoveIntoPosition checks to decide that a
    /// controller has no previous slot and must follow the full row path.
    /// </summary>
    public virtual int LastSlot {
        get { return -1; }
        set { }
    }

    public virtual EntityAnimationController BodyController {
        get { return null; }
    }

    public virtual EntityAnimationController HairController {
        get { return null; }
    }

    public virtual EntityAnimationController NoseController {
        get { return null; }
    }

    public virtual EntityAnimationController EyesController {
        get { return null; }
    }

    public virtual EntityAnimationController FeetController {
        get { return null; }
    }

    public virtual EntityAnimationController NoseBehindController {
        get { return null; }
    }

    public virtual EntityAnimationController FootBackController {
        get { return null; }
    }

    public virtual EntityAnimationController FootFrontController {
        get { return null; }
    }

    public virtual EntityAnimationController ShadowController {
        get { return null; }
    }

    public virtual Zoombini Data {
        get { return _data; }
    }

    /// <summary>
    /// Stores the reference as given; Data returns that same instance, so later changes to the
    /// record are visible through Data.
    /// </summary>
    public virtual void InitWithData(Zoombini initData) {
        this._data = initData;
    }

    public virtual void SendBackHome() { }

    public virtual void SetOrientation(Orient orientation) { }

    public virtual void SetSortingLayer(string layerName, bool setAsDefault = false) { }

    public virtual void SetSortingOrder(int i, bool setAsDefault = false) { }

    public virtual void ReturnToDefaultSortLayer() { }

    public virtual void ReturnToDefaultSortOrder() { }

    public virtual void MoveToDragLayer(bool dragLayer) { }

    public virtual void PlayAnimation(ZoombiniAnimations animation, bool looping = false)
    { }

    public virtual void SwapAnimation(ZoombiniAnimations animation, bool looping = false)
    { }

    public virtual void ShowSingleFrame(ZoombiniAnimations animation) { }

    public virtual void ClearOnTweenCompleteEvent() { }

    /// <summary>
    /// The -1 defaults for targetSlot and timeToComplete mark arguments as not given; SlotManager
    /// passes the slot index as targetSlot.
    /// </summary>
    public virtual void TweenAlongPath(Vector3[] path, int targetSlot = -1, float timeToComplete = -1)
    { }

    public virtual void StopTweening() { }

    /// <summary>
    /// Stops every iTween on this game object when the component is destroyed; the method is not
    /// virtual, so subclasses cannot replace this step.
    /// </summary>
    public void OnDestroy()
    {
        iTween.Stop(this.gameObject);
    }
}
