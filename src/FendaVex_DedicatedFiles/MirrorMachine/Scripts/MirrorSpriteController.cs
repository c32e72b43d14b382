/*
 * Draws one Zoombini from five deformable parts. Eye, feet, nose and hair sprites are picked by
 * trait value from the serialized lists, and every part gets the same skew, blur and tint. Changes
 * to blurAmount, skewAmount or multiplyColor show only after UpdateDeformers or InitWithData runs.
 * Update drives attribute cycling: while unlocked it steps the chosen trait once a second, and
 * once StopCyclingAttribute locks it, the part flashes on and off every 0.35 s.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MirrorSpriteController : MonoBehaviour
{

    public MirrorSpriteDeformer body;
    public MirrorSpriteDeformer eyes;
    public MirrorSpriteDeformer feet;
    public MirrorSpriteDeformer nose;
    public MirrorSpriteDeformer hair;

    [SerializeField] private List<Sprite> _hairSprites;
    [SerializeField] private List<Sprite> _eyeSprites;
    [SerializeField] private List<Sprite> _noseSprites;
    [SerializeField] private List<Sprite> _feetSprites;
    
    private Zoombini zmbData = new Zoombini();
    private MirrorSpriteDeformer currentDeformer;
    private float _nextCycleUpdate = 0;

    private ZoombiniAttributes _cyclingAttribute = ZoombiniAttributes.NONE;
    private bool _isCyclingAttributeLocked = true;
    private float _cycleInterval = 1f;
	private float _flashingInterval = 0.35f;

    public Color multiplyColor = Color.white;
    [Range(0, 0.01f)]
    public float blurAmount = 0;
    public Vector3[] testDistort = new Vector3[]{
        new Vector3(-0.5f,-0.5f, 0),
        new Vector3(0.5f, 0.5f, 0),
        new Vector3(0.5f, -0.5f,0),
        new Vector3(-0.5f, 0.5f,0)
    };
    public Vector2 skewAmount = new Vector2(0, 0);

    public void InitWithData(Zoombini zmbData)
    {
        this.zmbData = zmbData;
        UpdateDeformers();

        // Compared against Time.time, so this random 0 to 0.3 s start only delays the first step
        // near scene start. When IncrementAttribute calls in here from Update, Update overwrites
        // the value right afterwards.
        _nextCycleUpdate = UnityEngine.Random.Range(0, 0.3f); // randomize initial cycling start a bit
    }

    public void UpdateLayerName(string layerName)
    {
        body._sortingLayerName = layerName;
        eyes._sortingLayerName = layerName;
        feet._sortingLayerName = layerName;
        nose._sortingLayerName = layerName;
        hair._sortingLayerName = layerName;

        body.UpdateLayerSorting();
        eyes.UpdateLayerSorting();
        feet.UpdateLayerSorting();
        nose.UpdateLayerSorting();
        hair.UpdateLayerSorting();
    }

    public void UpdateDeformers()
    {
        UpdateDeformer(body);
        UpdateDeformer(eyes);
        UpdateDeformer(feet);
        UpdateDeformer(nose);
        UpdateDeformer(hair);

        UpdateTexture(eyes, ZoombiniAttributes.EYES);
        UpdateTexture(feet, ZoombiniAttributes.FEET);
        UpdateTexture(nose, ZoombiniAttributes.NOSE);
        UpdateTexture(hair, ZoombiniAttributes.HAIR);
    }

    public void StopCyclingAttribute(int traitValueInherited)
    {
        // Sets the trait to the value after traitValueInherited, as given by
        // GetIncrementedTraitValue, then locks it so Update switches from stepping to flashing.
        IncrementAttribute(_cyclingAttribute, traitValueInherited);
        _isCyclingAttributeLocked = true;
    }

    public void StartCyclingAttribute(ZoombiniAttributes attrib, int traitValue)
    {
        _cyclingAttribute = attrib;
        zmbData.SetAttributeValue(attrib, traitValue);
        _isCyclingAttributeLocked = false;
    }

    void Update()
    {
        if (_cyclingAttribute == ZoombiniAttributes.NONE)
            return;

        if (Time.time > _nextCycleUpdate)
        {
            // Locked means the part's visibility toggles every 0.35 s; unlocked means the trait
            // advances every 1 s.
            if (_isCyclingAttributeLocked)
            {
                ToggleCyclingAttributeVisible();
                _nextCycleUpdate = Time.time + _flashingInterval;
            }
            else
            {
                IncrementAttribute(_cyclingAttribute, zmbData.GetTraitValue(_cyclingAttribute) );
                _nextCycleUpdate = Time.time + _cycleInterval;
            }
        }
    }

    public void IncrementAttribute(ZoombiniAttributes attrib, int val)
    {

        zmbData.SetAttributeValue(attrib, Zoombini.GetIncrementedTraitValue(val));
        InitWithData(zmbData);
    }

    private void ToggleCyclingAttributeVisible()
    {
        GameObject attributeObjectsToToggle = null;

        switch (_cyclingAttribute)
        {
            case ZoombiniAttributes.EYES:
                attributeObjectsToToggle = eyes.gameObject;
                break;
            case ZoombiniAttributes.FEET:
                attributeObjectsToToggle = feet.gameObject;
                break;
            case ZoombiniAttributes.HAIR:
                attributeObjectsToToggle = hair.gameObject;
                break;
            case ZoombiniAttributes.NOSE:
                attributeObjectsToToggle = nose.gameObject;
                break;
        }

        // Uses activeInHierarchy, so a part under an inactive parent reads as hidden and gets
        // switched on.
        bool isAttributeImageShown = attributeObjectsToToggle.activeInHierarchy;
        attributeObjectsToToggle.SetActive(!isAttributeImageShown);
    }

    private void UpdateDeformer(MirrorSpriteDeformer deformer)
    {
        // The testDistort corners and skewAmount go to every part, together with blur and tint.
        deformer.SkewMesh(testDistort, skewAmount.x, skewAmount.y);
        deformer.SetBlur(blurAmount);
        deformer.UpdateColor(multiplyColor);
    }

    private void UpdateTexture(MirrorSpriteDeformer deformer, ZoombiniAttributes zmbAttrib)
    {
        int traitValue = zmbData.GetTraitValue(zmbAttrib);

        // A trait of -1 hides the part; any other value indexes the sprite list directly and must
        // fall inside that list.
        if (traitValue == -1)
        {
            deformer.gameObject.SetActive(false);
            return;
        }
        else
            deformer.gameObject.SetActive(true);
            
        Sprite currentTexture = null;

        switch(zmbAttrib)
        {
            case ZoombiniAttributes.EYES:
                currentTexture = _eyeSprites[traitValue];
                break;
            case ZoombiniAttributes.FEET:
                currentTexture = _feetSprites[traitValue];
                break;
            case ZoombiniAttributes.HAIR:
                currentTexture = _hairSprites[traitValue];
                break;
            case ZoombiniAttributes.NOSE:
                currentTexture = _noseSprites[traitValue];
                break;
        }

        deformer.UpdateTexture(currentTexture);
    }

}
