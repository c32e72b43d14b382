/*
 * Drives a drop target's Animator through two bool parameters: "solid", set by SolidOn and
 * SolidOff, and "blinking", set by Show and Hide. Start caches the Animator and calls Hide. Each
 * call skips when there is no Animator or its object is inactive in the hierarchy. DropEnabled
 * starts true and is only stored here.
 */
using UnityEngine;

public class DropTargetController : MonoBehaviour
{
    private Animator _animator;
    protected bool _enabled = true;

    public DropTargetController() { }

    // Properties
    public virtual bool DropEnabled
    {
        get { return this._enabled; }
        set { this._enabled = value; }
    }

    // Use this for initialization
    public virtual void Start()
    {
        this._animator = GetComponent<Animator>();
        Hide();
    }

    void Update()
    {


    }

    // functions
    public virtual void SolidOn()
    {
		if (this._animator != null && _animator.gameObject.activeInHierarchy) {
			this._animator.SetBool("solid", true);
		}
    }

    public virtual void SolidOff()
    {
        if (this._animator != null && _animator.gameObject.activeInHierarchy)
        {
            this._animator.SetBool("solid", false);
        }
    }

    public virtual void Show()
    {
        if (this._animator != null && _animator.gameObject.activeInHierarchy)
        {
            this._animator.SetBool("blinking", true);
        }
    }

    public virtual void Hide()
    {
        if (this._animator != null && _animator.gameObject.activeInHierarchy)
        {
            this._animator.SetBool("blinking", false);
        }
    }
}
