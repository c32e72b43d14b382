/*
 * Generates a mirror puzzle whose six filter shards must serve two Zoombinis sent one after the
 * other, then scores and animates each send. ConfigureShards builds the filters and two right-side
 * target images: left filters are random, and right filters are fitted so both Zoombinis can match
 * with one placement. The player drops shards on the left and right targets, and Submit runs the
 * left reflection and the right reflection through them and compares the results. After the first
 * send, DoMirrorAnimation starts DoSecondRun, which queues the next Zoombini, rotates the platform
 * so SetRightImages swaps in the second image, and resubmits the same placement. isFirstRun links
 * these steps; Reset restores it and rebuilds the shards through DestroyShards(ConfigureShards).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MirrorLevel3 : MirrorLevel2
{
    /// <summary>
    /// Platform slots that show the right-side target images; SetRightImages indexes slots 0, 4, 5,
    /// 6 and 7, so the array needs at least eight entries.
    /// </summary>
    [SerializeField]
    protected MirrorShard[] _rightSecondReflectionShards;
    [SerializeField]
    protected MirrorPlatformController _rotatingPlatformController;

    /// <summary>
    /// True until a puzzle's first Zoombini has been sent; DoMirrorAnimation clears it before
    /// starting the automatic second run, so that run does not start a third, and Reset sets it
    /// again.
    /// </summary>
    private bool isFirstRun = true;
    /// <summary>
    /// Target images built by ConfigureShards for the first and second Zoombini; SetRightImages
    /// places them on the rotating platform.
    /// </summary>
    private Zoombini firstImage;
    private Zoombini secondImage;

    #region PUZZLE_LOGIC

    protected override void DestroyShards(Action callbackOnComplete)
    {
        // Both platforms are cleared, but only the right one's completion callback is waited on
        // before the shards are destroyed, so the callback runs after every shard object is gone.
        _leftDropTargets.Clear();
        _rightDropTargets.Clear();

        _leftReflectionShard.ClearDataPlatform(null);
        _rightReflectionShard.ClearDataPlatform(() =>
        {
            // Walks the list backwards because each shard is removed from the same list being
            // iterated.
            for (int i = MirrorMachineController.MirrorShards.Count - 1; i >= 0; i--)
            {
                MirrorShard shard = MirrorMachineController.MirrorShards[i];
                _shardIntroDestinationGroup.Remove(shard);
                MirrorMachineController.MirrorShards.Remove(shard);
                GameObject.Destroy(shard.gameObject);
            }
            // The next Zoombini is queued only when a follow-up is given; Reset passes
            // ConfigureShards, so new shards are built after the queue has moved on and CartsSent
            // points at the new pair.
            if (callbackOnComplete != null)
            {
                QueueNextZoombini(null);
                callbackOnComplete.Invoke();
            }
        });
    }

    /// <summary>
    /// Configures the shards. Sets the common correct answer and assigns an attribute dictionary to each shard
    /// Two or three random filters are going to be to the left of the positive crystal and two or three random to the right
    /// </summary>
    protected override void ConfigureShards()
    {
        // The shared list is replaced rather than cleared, so any earlier shards must already be
        // destroyed, as Reset arranges through DestroyShards.
        MirrorMachineController.MirrorShards = new List<MirrorShard>();
        for (int i = 0; i < 6; i++)
        {
            GameObject shardGO = MirrorMachineController.GetLargeShard();
            shardGO.transform.parent = transform;

            MirrorShard shard = shardGO.GetComponent<MirrorShard>();
            shard.shardPickedUp += OnShardPickedUp;
            shard.shardDropped += OnShardDropped;
            MirrorMachineController.MirrorShards.Add(shard);
        }

        System.Random r = new System.Random();

        // Next's upper bound is exclusive, so each side gets 2 or 3 filters and the remainder of
        // the six, 0 to 2, become intro shards; for example 3 left and 2 right leave 1 intro
        // shard. shardIndex hands shards out in order: left first, then right, then intro.
        int leftShards = r.Next(2, 4);
        int rightShards = r.Next(2, 4);
        int introShards = 6 - leftShards - rightShards;
        int shardIndex = 0;

        List<MirrorShard> leftShardList = new List<MirrorShard>();
        for(int i = 0; i < leftShards; i++)
        {
            leftShardList.Add(MirrorMachineController.MirrorShards[shardIndex]);
            shardIndex++;
        }

        MultipartBodyController startZoombini1 = _zoombiniControllers[MirrorMachineController.CartsSent.Count];
        // The Zoombini about to be sent and the one after it; the second index is clamped to the
        // last controller, so the final Zoombini is paired with itself.
        MultipartBodyController startZoombini2 = _zoombiniControllers[Mathf.Min(MirrorMachineController.CartsSent.Count + 1, _zoombiniControllers.Count - 1)];

        Debug.Log("Start Zoombini 1: " + Zoombini.GetZoombiniDescription(startZoombini1.Data));
        Debug.Log("Start Zoombini 2: " + Zoombini.GetZoombiniDescription(startZoombini2.Data));

        Dictionary<ZoombiniAttributes, List<int>> attributes = new Dictionary<ZoombiniAttributes, List<int>>();
        attributes = PrimeDictionary(attributes);
        
        // Each attribute's list records trait values already used, seeded with the first
        // Zoombini's traits so filters tend to avoid them. PrimeDictionary has created the four
        // keys, which the indexer needs.
        for (int i = 0; i < 4; i++)
        {
            attributes[(ZoombiniAttributes)i].Add(startZoombini1.Data.GetTraitValue((ZoombiniAttributes)i));
        }

        for(int i = 0; i < leftShardList.Count; i++)
        {
            // Each left filter sets one or two attributes, each time on the attribute with the
            // fewest recorded values.
            int attributesSet = r.Next(1, 3);
            for (int j = 0; j < attributesSet; j++)
            {
                ZoombiniAttributes attribute = GetLeastUsedRandomAttribute(attributes);

                int randTrait = Zoombini.GetRandomZoombiniTrait();

                // Next(0, 100) > 70 holds for 71 to 99, 29 of the 100 outcomes; a shard cycles at
                // most one attribute, so once one cycles the others get fixed values.
                if (leftShardList[i].CyclingAttribute == ZoombiniAttributes.NONE && r.Next(0, 100) > 70)
                {
                    leftShardList[i].StartCyclingAttribute(attribute, -1);
                }
                else
                {
                    int randTraitCounter = 0;
                    // Retries up to 100 times for a value not yet used on this attribute; after
                    // that a repeated value is accepted.
                    while (attributes[attribute].Contains(randTrait) && randTraitCounter++ < 100)
                    {
                        randTrait = Zoombini.GetRandomZoombiniTrait();
                    }

                    attributes[attribute].Add(randTrait);
                    leftShardList[i].Data.SetAttributeValue(attribute, randTrait);
                }
            }
            leftShardList[i].InitWithData(null);
        }

        List<MultipartBodyController> leftList = new List<MultipartBodyController>();
        List<MultipartBodyController> rightList = new List<MultipartBodyController>();

        // Both Zoombinis pass through the same left filters, giving two center results that the
        // right side must reproduce on the first and second runs.
        leftList.Add(startZoombini1);
        rightList.Add(startZoombini2);

        for (int i = 0; i < leftShardList.Count; i++)
        {
            leftList.Add(leftShardList[i]);
            rightList.Add(leftShardList[i]);
        }

        Zoombini retZoombini1 = FilterZoombiniList(leftList);
        Zoombini retZoombini2 = FilterZoombiniList(rightList);

        Debug.Log("Center Zoombini Result1: " + Zoombini.GetZoombiniDescription(retZoombini1));
        Debug.Log("Center Zoombini Result2: " + Zoombini.GetZoombiniDescription(retZoombini2));

        Debug.Log("Start Right Generation");

        // A right filter's fixed value must fit both runs, so attributes where the two center
        // results differ are listed here for the right-side loop to avoid.
        List<ZoombiniAttributes> dontSetAttributes = new List<ZoombiniAttributes>();
        for (int i = 0; i < 4; i++)
        {
            ZoombiniAttributes attr = (ZoombiniAttributes)i;
            if (retZoombini1.GetTraitValue(attr) != retZoombini2.GetTraitValue(attr))
            {
                dontSetAttributes.Add(attr);
                Debug.Log("Don't Set: " + attr);
            }
        }


        List<MirrorShard> rightShardList = new List<MirrorShard>();
        for (int i = 0; i < rightShards; i++)
        {
            rightShardList.Add(MirrorMachineController.MirrorShards[shardIndex]);
            shardIndex++;
        }

        Zoombini lastRightReflection1 = new Zoombini();
        Zoombini lastRightReflection2 = new Zoombini();

        // Center result values are recorded as used, so random right-filter values tend to differ
        // from them.
        for (int i = 0; i < 4; i++)
        {
            ZoombiniAttributes attr = (ZoombiniAttributes)i;
            if (retZoombini1.IsAttributeSet(attr))
            {
                attributes[attr].Add(retZoombini1.GetTraitValue((ZoombiniAttributes)i));
            }
            if (retZoombini2.IsAttributeSet(attr))
            {
                attributes[attr].Add(retZoombini2.GetTraitValue((ZoombiniAttributes)i));
            }
        }

        for (int i = 0; i < rightShardList.Count; i++)
        {
            // An attribute already present on this shard, such as one written by the previous
            // shard's cycling branch, is recorded, and the shard then takes only one more
            // attribute.
            int attributesSet = r.Next(1, 3);
            for (int j = 0; j < 4; j++)
            {
                ZoombiniAttributes attr = (ZoombiniAttributes)j;
                if (rightShardList[i].Data.IsAttributeSet(attr))
                {
                    attributesSet = 1;
                    attributes[attr].Add(rightShardList[i].Data.GetTraitValue(attr));
                }
            }

            for (int j = 0; j < attributesSet; j++)
            {
                ZoombiniAttributes attribute = GetLeastUsedRandomAttribute(attributes);
                int randAttrMax = 0;
                // While the chosen attribute is one the center results disagree on, purely random
                // picks replace it; after 1000 tries the last pick is kept even if still excluded.
                while (dontSetAttributes.Contains(attribute) && randAttrMax++ < 1000)
                {
                    if (randAttrMax > 998)
                    {
                        Debug.Log("Oh Shit");
                    }
                    attribute = Zoombini.GetRandomZoombiniAttribute();
                }

                Debug.Log("Setting: " + attribute);
                if (rightShardList[i].CyclingAttribute == ZoombiniAttributes.NONE && r.Next(0, 100) > 70)
                {
                    // The cycle starts from this shard's own value if set, else from the nearest
                    // value on this or an earlier shard, else from the first center result; the
                    // code treats -1 as unset throughout.
                    int startingCycleTraitValue = -1;
                    if (rightShardList[i].Data.IsAttributeSet(attribute))
                    {
                        startingCycleTraitValue = rightShardList[i].Data.GetTraitValue(attribute);
                    }
                    else
                    {
                        for (int k = i; startingCycleTraitValue == -1 && k >= 0; k--)
                        {
                            startingCycleTraitValue = rightShardList[k].Data.GetTraitValue(attribute);
                        }

                        if(startingCycleTraitValue == -1)
                        {
                            startingCycleTraitValue = retZoombini1.GetTraitValue(attribute);
                        }
                    }
                    rightShardList[i].StartCyclingAttribute(attribute, startingCycleTraitValue);

                    // The next shard, or both final images when this is the last shard, gets the
                    // value one step below the cycle's start, from GetDecrementedTraitValue.
                    if (i != rightShardList.Count - 1)
                    {
                        rightShardList[i + 1].Data.SetAttributeValue(attribute, Zoombini.GetDecrementedTraitValue(startingCycleTraitValue));
                    }
                    else
                    {
                        Debug.Log("Setting ER shards for previous filer random");
                        lastRightReflection1.SetAttributeValue(attribute, Zoombini.GetDecrementedTraitValue(startingCycleTraitValue));
                        lastRightReflection2.SetAttributeValue(attribute, Zoombini.GetDecrementedTraitValue(startingCycleTraitValue));
                    }
                    attributes[attribute].Add(startingCycleTraitValue);
                }
                else
                {
                    // Only the lowest-indexed right shard that sets an attribute takes the shared
                    // center value; a later shard setting the same attribute gets a random unused
                    // value. The warning fires when an excluded attribute survived the 1000-try
                    // loop above.
                    bool isCoveredAbove = false;
                    for (int k = 0; k < i; k++)
                    {
                        isCoveredAbove = isCoveredAbove || rightShardList[k].Data.IsAttributeSet(attribute);
                    }

                    int retTrait = -1;

                    if (!isCoveredAbove)
                    {
                        retTrait = retZoombini1.GetTraitValue(attribute);
                        if (retTrait != retZoombini2.GetTraitValue(attribute))
                        {
                            Debug.LogWarning("Not Matched: " + i + " " + attribute);
                        }
                    }
                    else
                    {
                        Debug.Log("Covered: " + i + " " + attribute);
                        int randTrait = Zoombini.GetRandomZoombiniTrait();
                        int randTraitCounter = 0;
                        while (attributes[attribute].Contains(randTrait) && randTraitCounter++ < 100)
                        {
                            randTrait = Zoombini.GetRandomZoombiniTrait();
                        }
                        retTrait = randTrait;
                    }

                    attributes[attribute].Add(retTrait);
                    rightShardList[i].Data.SetAttributeValue(attribute, retTrait);
                }
            }
            rightShardList[i].InitWithData(null);
        }

        // Completes both target images for attributes that no cycle already gave them. An
        // attribute that no right shard sets is copied from that run's center result, while one a
        // shard sets gets a random value; for example, if only a shard sets HAIR, both images get
        // random hair but keep the center results' eyes, nose and feet.
        for(int i = 0; i < 4; i++)
        {
            ZoombiniAttributes attr = (ZoombiniAttributes)i;

            bool isCoveredAbove = false;
            for(int j = 0; j < rightShardList.Count; j++)
            {
                isCoveredAbove = isCoveredAbove || rightShardList[j].Data.IsAttributeSet(attr);
            }

            if(!lastRightReflection1.IsAttributeSet(attr))
            { 
                if(!isCoveredAbove)
                {
                    Debug.Log("Final NOT Covered ER1: " + attr);
                    lastRightReflection1.SetAttributeValue(attr, retZoombini1.GetTraitValue(attr));
                }
                else
                {
                    Debug.Log("Final Covered ER1: " + attr);
                    int randTrait = Zoombini.GetRandomZoombiniTrait();
                    lastRightReflection1.SetAttributeValue(attr, randTrait);
                }
            }

            if (!lastRightReflection2.IsAttributeSet(attr))
            {
                if (!isCoveredAbove)
                {
                    lastRightReflection2.SetAttributeValue(attr, retZoombini2.GetTraitValue(attr));
                    Debug.Log("Final NOT Covered ER2: " + attr);
                }
                else
                {
                    Debug.Log("Final Covered ER2: " + attr);
                    int randTrait = Zoombini.GetRandomZoombiniTrait();
                    lastRightReflection2.SetAttributeValue(attr, randTrait);
                }
            }
        }

        firstImage = lastRightReflection1.Clone();
        secondImage = lastRightReflection2.Clone();

        // Once the images are fixed, each right shard's stored value for its cycling attribute is
        // reset to -1, the unset value, leaving that attribute to the cycle.
        for (int i = 0; i < 4; i++)
        {
            ZoombiniAttributes attr = (ZoombiniAttributes)i;

            for (int j = 0; j < rightShardList.Count; j++)
            {
                if (rightShardList[j].CyclingAttribute == attr)
                {
                    rightShardList[j].Data.SetAttributeValue(attr, -1);
                }
            }
        }

        // Position 0 puts the first image on slot 0 as the right reflection for the first run.
        SetRightImages(0);

        List<MirrorShard> introShardList = new List<MirrorShard>();
        for (int i = 0; i < introShards; i++)
        {
            introShardList.Add(MirrorMachineController.MirrorShards[shardIndex]);
            shardIndex++;
        }

        // Remaining shards get random values with no duplicate retry; their values still feed the
        // counts GetLeastUsedRandomAttribute balances for the later intro shards.
        for (int i = 0; i < introShardList.Count; i++)
        {
            int attributesSet = r.Next(1, 3);
            for (int j = 0; j < attributesSet; j++)
            {
                ZoombiniAttributes attribute = GetLeastUsedRandomAttribute(attributes);

                int randTrait = Zoombini.GetRandomZoombiniTrait();

                if (introShardList[i].CyclingAttribute == ZoombiniAttributes.NONE && r.Next(0, 100) > 70)
                {
                    introShardList[i].StartCyclingAttribute(attribute, -1);
                }
                else
                {
                    randTrait = Zoombini.GetRandomZoombiniTrait();
                    attributes[attribute].Add(randTrait);
                    introShardList[i].Data.SetAttributeValue(attribute, randTrait);
                }
            }
            introShardList[i].InitWithData(null);
        }

        attributes.Clear();

        string debug = string.Empty;
        debug += "Left Side (Left To Right): ";
        debug += Environment.NewLine;
        for(int i = 0; i < leftShardList.Count; i++)
        {
            debug += GetFilterDescription(leftShardList[i]);
            debug += Environment.NewLine;
        }
        debug += Environment.NewLine;
        debug += Environment.NewLine;

        debug += "Right Side (Right To Left): ";
        debug += Environment.NewLine;
        // Reverses rightShardList in place; the list is not read afterwards, so only the order of
        // the debug listing changes.
        rightShardList.Reverse();
        for (int i = 0; i < rightShardList.Count; i++)
        {
            debug += GetFilterDescription(rightShardList[i]);
            debug += Environment.NewLine;
        }

        DebugText.Instance.SetText(debug);

        // All six shards are reordered together before being placed on random free intro slots, so
        // placement no longer follows the left, right, intro build order.
        MirrorMachineController.MirrorShards.Randomize();

        for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
        {
            MirrorMachineController.MirrorShards[i].FlattenImage();

            _shardIntroDestinationGroup.AddToRandomAvailable(MirrorMachineController.MirrorShards[i]);
            _shardIntroDestinationGroup.SnapIntoPosition(MirrorMachineController.MirrorShards[i]);
        }
    }


    //This sets the RIGHT platform's shards of the mirror machine.
    private void SetRightImages(int rotatePosition)
    {
        // Positions 0 and 4 decide which image sits on slot 0 and make that slot
        // RightReflectionShard, which Submit reads: 0 gives slot 0 the first image and slot 4 the
        // second, 4 the reverse. Positions 1 to 3 put the second image on slots 5 to 7, and 5 to 7
        // put the first image there. Any other value changes nothing.
        switch (rotatePosition)
        {
            case 0:
                _rightSecondReflectionShards[0].InitWithDataPlatform(firstImage);
                _rightSecondReflectionShards[4].InitWithDataPlatform(secondImage);
                MirrorLevel.RightReflectionShard = _rightSecondReflectionShards[0];
                break;
            case 1:
                _rightSecondReflectionShards[5].InitWithData(secondImage);
                break;
            case 2:
                _rightSecondReflectionShards[6].InitWithData(secondImage);
                break;
            case 3:
                _rightSecondReflectionShards[7].InitWithData(secondImage);
                break;
            case 4:
                _rightSecondReflectionShards[4].InitWithData(firstImage);
                _rightSecondReflectionShards[0].InitWithData(secondImage);
                MirrorLevel.RightReflectionShard = _rightSecondReflectionShards[0];
                break;
            case 5:
                _rightSecondReflectionShards[5].InitWithData(firstImage);
                break;
            case 6:
                _rightSecondReflectionShards[6].InitWithData(firstImage);
                break;
            case 7:
                _rightSecondReflectionShards[7].InitWithData(firstImage);
                break;
        }
    }

    /// <summary>
    /// Balancing attributes is done by finding the attribute with the least amount of uses
    /// If there are two with the same amount then a random one is selected
    /// </summary>
    /// <returns>The least used random attribute.</returns>
    /// <param name="attributesSet">Attributes set.</param>
    private ZoombiniAttributes GetLeastUsedRandomAttribute(Dictionary<ZoombiniAttributes, List<int>> attributesSet)
    {
        // Each pair holds an attribute index and its count of recorded values.
        List<KeyValuePair<int, int>> attrCount = new List<KeyValuePair<int, int>>()
        {
            new KeyValuePair<int, int>(0, 0),
            new KeyValuePair<int, int>(1, 0),
            new KeyValuePair<int, int>(2, 0),
            new KeyValuePair<int, int>(3, 0)
        };
        for (int i = 0; i < 4; i++)
        {
            attrCount[i] = new KeyValuePair<int, int>(i, attrCount[i].Value + attributesSet[((ZoombiniAttributes)i)].Count);
        }

        // Because the list is reordered before a strict less-than scan, ties go to whichever tied
        // attribute Randomize places first; counts 2, 1, 1, 3 return attribute 1 or 2. Since min
        // starts at 100, counts of 100 or more everywhere fall back to attribute 0.
        attrCount.Randomize();

        int retValue = 0;
        int min = 100;
        for (int i = 0; i < 4; i++)
        {
            if (attrCount[i].Value < min)
            {
                min = attrCount[i].Value;
                retValue = attrCount[i].Key;
            }
        }

        return (ZoombiniAttributes)retValue;
    }

    /// <summary>
    /// This just adds all the attributes to the attribute dictionary
    /// </summary>
    /// <returns>The dictionary.</returns>
    /// <param name="attributesSet">Attributes set.</param>
    private Dictionary<ZoombiniAttributes, List<int>> PrimeDictionary(Dictionary<ZoombiniAttributes, List<int>> attributesSet)
    {
        // Clears and recreates the keys for attributes 0 to 3; ConfigureShards indexes these keys
        // directly, so this must run before any lookup.
        attributesSet.Clear();
        for (int i = 0; i < 4; i++)
        {
            attributesSet.Add((ZoombiniAttributes)i, new List<int>());
        }

        return attributesSet;
    }


    private CustomZoombiniAnimationSync ZMBCartSync(ZoombiniController zmb, string customAnimationName, string cartAnimationStartFrame, string cartAnimationEndName, MirrorMachineCartAnimationController cart)
    {
        // Builds an animation sync for a Zoombini riding a cart, picking the skin from the
        // Zoombini's feet trait name appended to zmb_MirrorMachine_.
        CustomZoombiniAnimationSync zmbCartSync = new CustomZoombiniAnimationSync();
        zmbCartSync.SetSyncedZoombiniController(zmb);
        zmbCartSync.SetAnimationController(cart);

        zmbCartSync.SetAnimationBeginFrameName(cartAnimationStartFrame, cartAnimationEndName);

        string zmbSkinName = "zmb_MirrorMachine_" + Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, zmb.Data.GetTraitValue(ZoombiniAttributes.FEET)];

        zmbCartSync.LoadDataForAnimation(zmbSkinName, customAnimationName, true, MirrorMachineController.CustomMirrorAnimations);

        return zmbCartSync;
    }

    #endregion

    #region PUZZLE_COMPLETION

    protected override void Validate()
    {
        // The switch becomes usable once either target holds at least one shard; with both targets
        // empty it is disabled and unhighlighted.
        if (_leftDropTargets.Shards.Count > 0 || _rightDropTargets.Shards.Count > 0)
        {
			SwitchEnable();
			SwitchPromptToStart();
        }
        else
        {
			SwitchDisable();
			SwitchRemoveHighlight();
        }

        base.Validate();
    }

    public override void Submit()
    {
        // Each list starts with the reflection image, followed by the dropped shards in target
        // order, for FilterZoombiniList. The right list uses RightReflectionShard, so it holds
        // whichever image SetRightImages last placed on slot 0.
        List<MultipartBodyController> preSetLeftShardList = new List<MultipartBodyController>();
        List<MultipartBodyController> preSetRightShardList = new List<MultipartBodyController>();

        preSetLeftShardList.Add(_leftReflectionShard);
        for (int i = 0; i < _leftDropTargets.Shards.Count; i++)
        {
            preSetLeftShardList.Add(_leftDropTargets.Shards[i]);
        }

        preSetRightShardList.Add(MirrorLevel.RightReflectionShard);
        for (int i = 0; i < _rightDropTargets.Shards.Count; i++)
        {
            preSetRightShardList.Add(_rightDropTargets.Shards[i]);
        }

        Zoombini retZoombini1 = FilterZoombiniList(preSetLeftShardList);
        Zoombini retZoombini2 = FilterZoombiniList(preSetRightShardList);

        // The Zoombini being sent is the controller at CartsSent.Count, the same index
        // ConfigureShards used for the first start Zoombini.
        DoMirrorAnimation(_zoombiniControllers[MirrorMachineController.CartsSent.Count], retZoombini1, retZoombini2);
        MirrorMachineController.PuzzleZoombinis.Remove(_zoombiniControllers[MirrorMachineController.CartsSent.Count].Data);
        PostSubmit();
    }

    protected override void PostSubmit()
    {
        // Locks every shard and marks the puzzle busy; SendCartAndZoombini clears the flag when
        // the ride finishes.
        for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
        {
            MirrorMachineController.MirrorShards[i].Draggable = false;
        }
        MirrorMachineController.IsPuzzleBusy = true;
        MirrorMachineController.CrystalController.PlayCrystalSparkle();
    }

    public override void Reset()
    {
        // Restores the two-run cycle, rotates the platform while updating images through
        // SetRightImages, and rebuilds the shards once the rotation completes.
        isFirstRun = true;
        _rotatingPlatformController.PlayRotate(SetRightImages, () => { DestroyShards(ConfigureShards); });

        MirrorMachineController.CrystalController.ResetCrystalReflection();
        MirrorMachineController.CrystalController.ReturnCrystal(SparkleAllTheCrystals);
    }

    public override void DoMirrorAnimation(ZoombiniController zmb, Zoombini leftZoombini, Zoombini rightZoombini)
    {
        MirrorMachineController.CrystalController.UpdateCrystalReflection(leftZoombini, rightZoombini);

        bool isCorrect = Zoombini.CheckAppearanceEquality(leftZoombini, rightZoombini);

        MirrorSoundController.PlayRadiation();
        MirrorMachineController.BeamsController.PlayBigBeamAnimation(() => { if (isCorrect) { MirrorMachineController.CrystalController.RaiseCrystal(); } else { MirrorMachineController.CrystalController.LowerCrystal(); } },
                                                                    () =>
                                                                    {
                                                                        // The first send passes canReset false, so no reset
                                                                        // prompt appears before the automatic second run,
                                                                        // which starts only if Zoombinis remain for it.
                                                                        SendCartAndZoombini(zmb, isCorrect, !isFirstRun);
                                                                        if (isFirstRun && MirrorMachineController.PuzzleZoombinis.Count > 0)
                                                                        {
                                                                            isFirstRun = false;

                                                                            _leftReflectionShard.ClearDataPlatform(null);
                                                                            StartSecondRun();
                                                                        }
                                                                    });
    }

    private void StartSecondRun()
    {
        StartCoroutine(DoSecondRun());
        
    }

    private IEnumerator DoSecondRun()
    {
        // After a two-second pause and the crystal's return, the next Zoombini is queued, the
        // platform rotates, shards are redistributed on both targets, and the same placement is
        // submitted again without player input.
        yield return new WaitForSeconds(2);
        MirrorMachineController.CrystalController.ReturnCrystal(
        () =>
        {
            QueueNextZoombini(() =>
            {
            _rotatingPlatformController.PlayRotate(SetRightImages, () => 
                {
                    _leftDropTargets.RedistributeShards();
                    _rightDropTargets.RedistributeShards();
                    Submit();
                });
            });
        });
    }

    public override void SendCartAndZoombini(ZoombiniController zmb, bool wasCorrect, bool canReset = true)
    {

        // SentZoombiniControllers gets the controller on success and null on failure, so it keeps
        // one entry per cart sent.
        if (wasCorrect)
        {
            MirrorSoundController.PlaySuccess();
			MirrorMachineController.SuccessfulZoombinis++;
			MirrorMachineController.PlayZoombiniCheer(false);
			MirrorMachineController.SentZoombiniControllers.Add(zmb);
        }
        else
        {
            MirrorSoundController.PlayFail();
			MirrorMachineController.ReportLostZoombini(zmb.Data);
			MirrorMachineController.SentZoombiniControllers.Add(null);
        }

        // The cart index is read before the cart is added to CartsSent; with none sent, cart 0 is
        // used with animation position3_1.
        int animatedSendCount = MirrorMachineController.CartsSent.Count + 1;
        string zmbAnimationName = "position3_" + animatedSendCount.ToString();

		MirrorMachineCartAnimationController activeStartingCart = MirrorMachineController.CartGenerator.GetCartAtIndex(MirrorMachineController.CartsSent.Count);

		MirrorMachineController.CartsSent.Add(activeStartingCart);

		CustomZoombiniAnimationSync zmbCartSync = BuildZoombiniSync(zmb, wasCorrect, animatedSendCount, "start", zmbAnimationName, activeStartingCart);

		// Handlers are added with += to the pooled cart on each send. Sorting orders 103 and later
		// 120 bring the Zoombini forward as the cart reaches its layer switch points, and the
		// reset prompt appears only when canReset is true, as for the send after the second run.
		activeStartingCart.OnLayerSwitch += () =>
		{
			zmb.SetSortingLayer("Foreground", false);
			zmb.SetSortingOrder(103, false);
            if (canReset)
            { 
                PromptToResetSwitch();
            }
		};

		activeStartingCart.OnLayerSwitchFurther += () =>
		{
			zmb.SetSortingLayer("Foreground", false);
			zmb.SetSortingOrder(120, false);
		};

		if (!wasCorrect)
		{
			activeStartingCart.OnZMBSmackGem += () =>
			{
				ZoombiniSoundController.PlaySound(zmb, ZoombiniSound.Ouch);
			};
		}

		zmbCartSync.SyncAndPlay(
			() =>
			{
				zmb.PlayAnimation(ZoombiniAnimations.IDLE_BOP, false);
				// Clears the busy flag set in PostSubmit once the ride ends.
				MirrorMachineController.IsPuzzleBusy = false;
			}
		);


    }


    #endregion

    private string GetFilterDescription(MirrorShard shard)
    {
        // Builds one debug line per shard, showing RANDOM for its cycling attribute, in the form
        // "Hair: RANDOM, Eyes: ..., Nose: ..., Feet: ...".
        string desc = string.Empty;
        desc += "Hair: ";
        if(shard.CyclingAttribute == ZoombiniAttributes.HAIR)
        {
            desc += "RANDOM";
        }
        else
        {
            desc += Zoombini.GetTraitName(ZoombiniAttributes.HAIR, shard.Data.hair);
        }

        desc += ", Eyes: ";
        if (shard.CyclingAttribute == ZoombiniAttributes.EYES)
        {
            desc += "RANDOM";
        }
        else
        {
            desc += Zoombini.GetTraitName(ZoombiniAttributes.EYES, shard.Data.eyes);
        }

        desc += ", Nose: ";
        if (shard.CyclingAttribute == ZoombiniAttributes.NOSE)
        {
            desc += "RANDOM";
        }
        else
        {
            desc += Zoombini.GetTraitName(ZoombiniAttributes.NOSE, shard.Data.nose);
        }

        desc += ", Feet: ";
        if (shard.CyclingAttribute == ZoombiniAttributes.FEET)
        {
            desc += "RANDOM";
        }
        else
        {
            desc += Zoombini.GetTraitName(ZoombiniAttributes.FEET, shard.Data.feet);
        }

        return desc;
    }
}
