/*
 * Hides one row's scrolling background at Start; ShowScrollingBackground toggles it during cubby
 * scrolls.
 */
using UnityEngine;

public class CubbyRowContainer : MonoBehaviour
{
    [SerializeField] private GameObject scrollingBackground;
    
    void Start() {
        scrollingBackground.SetActive(false);
    }
    
    public void ShowScrollingBackground(bool show = true) {
        scrollingBackground.SetActive(show);
    }
}
