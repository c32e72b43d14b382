using UnityEngine;
 
 /// This allows to set the render queue of a renderer's material
 /// from the inspector
 /// @ingroup Utils
 
[AddComponentMenu("Rendering/SetRenderQueue")]
 
public class SetRenderQueue : MonoBehaviour {
    
    [SerializeField]
    protected int[] m_queues = new int[] { 3000 };
 
    protected void Awake()
    {
        // materials gives this renderer its own instances; queues pair by index, and unmatched
        // entries on either side are skipped.
        Material[] materials = GetComponent<Renderer>().materials;
        for( var i = 0; i < materials.Length && i < m_queues.Length; i++ )
        {
            materials[i].renderQueue = m_queues[i];
        }
    }
}
