/*
 * Holds the attribute and body images that AttributeGroup fills and shifts for each toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttributeImage : MonoBehaviour
{
    public Image attribute;
    public Image body;
}
