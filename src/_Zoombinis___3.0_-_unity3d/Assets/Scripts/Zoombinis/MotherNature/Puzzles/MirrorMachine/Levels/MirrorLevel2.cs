using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Mirror Level 2
/// </summary>
public class MirrorLevel2 : MirrorLevel
{
    protected const int SHARD_COUNT = 6;
    protected const int ZMB_SHARD_MATCHES = 2;
    protected const int CYCLING_ATTRIBUTE_CHANCE = 70;

    protected int _usedZoombinis;

    public MirrorLevel2() : base() { }

    public override void Init()
    {
        base.Init();

        // ConfigureShards reads the zoombini at CartsSent.Count and sets the right reflection
        // shard. The carts are started only after that.
        ConfigureZoombiniStartLayout();
        ConfigureShards();
        InitFirstZoombinisAndCarts();
    }

    // |- Private Methods
    protected void ConfigureZoombiniStartLayout()
    {
		for (int i = 0; i < _zoombiniControllers.Count; i++)
        {
            ZoombiniController zmb = _zoombiniControllers[i];
            zmb.Draggable = false;
            _zmbIntroDestinationGroup.SnapIntoPosition(zmb);
            zmb.PlayAnimation(ZoombiniAnimations.FRONT34, false);
        }
    }

    protected void InitFirstZoombinisAndCarts()
    {
        // The first two zoombinis go out together: one to position 2 and one to position 1. There
        // must therefore be at least two. The left reflection shard takes the first zoombini's
        // data only after the face beam finishes.
        ZoombiniController zmb = _zoombiniControllers[_usedZoombinis];

        CustomAnimationSync firstSync = ZMBCartSync(zmb, "enter_through_position2", "enter", "position2_end", MirrorMachineController.CartGenerator.GetCartAtIndex(_usedZoombinis));
        _usedZoombinis++;
        CustomAnimationSync secondSync = ZMBCartSync(_zoombiniControllers[_usedZoombinis], "enter_through_position1", "enter", "position1", MirrorMachineController.CartGenerator.GetCartAtIndex(_usedZoombinis));
        firstSync.SyncAndPlay(delegate
        {   
            MirrorMachineController.BeamsController.PlayFaceBeamAnimation(delegate
            {
                _leftReflectionShard.InitWithDataPlatform(zmb.Data);
            });
            secondSync.SyncAndPlay();
        });
    }
    
	protected virtual void QueueNextZoombini(Action callbackOnComplete = null) 
    {
        // _usedZoombinis counts zoombinis that have already been given a cart animation. When none
        // are left, only the front zoombini moves on and nothing new enters position 1.
        ZoombiniController zmb = _zoombiniControllers[_usedZoombinis];
        CustomAnimationSync firstSync = ZMBCartSync(zmb, "position1_through_position2", "position1", "position2_end", MirrorMachineController.CartGenerator.GetCartAtIndex(_usedZoombinis));
        _usedZoombinis++;
        if (_usedZoombinis < _zoombiniControllers.Count) 
        {
            CustomAnimationSync secondSync = ZMBCartSync(_zoombiniControllers[_usedZoombinis], "enter_through_position1", "enter", "position1", MirrorMachineController.CartGenerator.GetCartAtIndex(_usedZoombinis));
            firstSync.SyncAndPlay(delegate
            {   
                MirrorMachineController.BeamsController.PlayFaceBeamAnimation(delegate
                {
                    _leftReflectionShard.InitWithDataPlatform(zmb.Data);
                    if (callbackOnComplete != null)
                    {
                        callbackOnComplete();
                    }
                });
                secondSync.SyncAndPlay();
            });
        }
        else
        {
            firstSync.SyncAndPlay(delegate
            {   
                MirrorMachineController.BeamsController.PlayFaceBeamAnimation(delegate
                {
                    _leftReflectionShard.InitWithDataPlatform(zmb.Data);
                    
                    if (callbackOnComplete != null)
                    {
                        callbackOnComplete();
                    }
                });
            });
        }
    }

    protected virtual void DestroyShards(Action callbackOnComplete)
    {
        _leftDropTargets.Clear();
        _rightDropTargets.Clear();

        _leftReflectionShard.ClearDataPlatform();
        // Shards are destroyed only after the right platform has finished clearing.
        _rightReflectionShard.ClearDataPlatform(delegate 
        {
            // The loop runs backwards because each shard is removed from the same list it
            // iterates.
            for (int i = MirrorMachineController.MirrorShards.Count - 1; i >= 0; i--)
            {
                MirrorShard shard = MirrorMachineController.MirrorShards[i];
                _shardIntroDestinationGroup.Remove(shard);
                MirrorMachineController.MirrorShards.Remove(shard);
                GameObject.Destroy(shard.gameObject);
            }

            if (callbackOnComplete != null)
            {
                // The next zoombini is only queued when a callback is supplied, and before that
                // callback runs. On Reset, this means ConfigureShards reads the zoombini the queue
                // has just advanced to.
                QueueNextZoombini();
                callbackOnComplete();
            }
        });
    }

    protected virtual void ConfigureShards()
    {
        // Instantiate 6 large shards with blank data
        // Save them to a list of sorts where we can reference them all at once
        MirrorMachineController.MirrorShards = new List<MirrorShard>();
        for (int i = 0; i < SHARD_COUNT; i++)
        {
            GameObject largeShard = MirrorMachineController.GetLargeShard();
            largeShard.transform.parent = this.transform;
            MirrorShard shard = largeShard.GetComponent<MirrorShard>();
            shard.shardPickedUp += OnShardPickedUp;
            shard.shardDropped += OnShardDropped;
            MirrorMachineController.MirrorShards.Add(shard);
        }
        
        // Randomize the number of shards on each side
        System.Random randomizer = new System.Random();
        // Random.Next excludes its upper bound, so each side gets 2 or 3 shards and centerShards
        // is 0 to 2 (for example 3 + 3 leaves 0). The three counts always add up to SHARD_COUNT,
        // so the index walk below uses every shard exactly once.
        int leftShards = randomizer.Next(2, 4);
        int rightShards = randomizer.Next(2, 4);
        int centerShards = SHARD_COUNT - leftShards - rightShards;
         
        // Just be sure to keep track of which index we're at in case we exhaust the number of
        // available mirror shards in the game
        int index = 0;
        
        // Add the left shards to a list
        List<MirrorShard> leftShardsList = new List<MirrorShard>();
        for (int i = 0; i < leftShards; i++)
        {
            leftShardsList.Add(MirrorMachineController.MirrorShards[index]);
            index++;
        }


        // We'll need a controller for the zoombini attribute randomization
        MultipartBodyController leftZoombiniController = _zoombiniControllers[MirrorMachineController.CartsSent.Count];


        // Randomize the left three zoombinis based off of our zoombini
        Dictionary<ZoombiniAttributes, List<int>> attribs = new Dictionary<ZoombiniAttributes, List<int>>();
        attribs = PrimeDictionary(attribs);
        // Attributes 0 to 3 are treated as the four traits here and in every loop below.
        for (int i = 0; i < 4; i++)
        {
            attribs[(ZoombiniAttributes)i].Add(leftZoombiniController.Data.GetTraitValue((ZoombiniAttributes)i));
        }

        // Now fill the zoombinis using the zombini controller
        for (int i = 0; i < leftShardsList.Count; i++)
        {
            // Next(1, 3) yields 1 or 2, so each shard sets one or two attributes.
            int randomAttributes = randomizer.Next(1, 3);
            for (int j = 0; j < randomAttributes; j++)
            {
                ZoombiniAttributes leastUsedAttribute = GetLeastUsedRandomAttribute(attribs);
                int randomValue = Zoombini.GetRandomZoombiniTrait();
                // Only rolls of 71 to 99 pass, which is 29 of the 100 outcomes. The NONE check
                // means a shard cycles at most one attribute.
                if (leftShardsList[i].CyclingAttribute == ZoombiniAttributes.NONE && randomizer.Next(0,100) > CYCLING_ATTRIBUTE_CHANCE)
                {
                    leftShardsList[i].StartCyclingAttribute(leastUsedAttribute);
                }
                else
                {
                    // If the attribute already exists, reroll again.
                    while (attribs[leastUsedAttribute].Contains(randomValue))
                    {
                        randomValue = Zoombini.GetRandomZoombiniTrait();
                    }

                    attribs[leastUsedAttribute].Add(randomValue);

                    // Apply the new trait
                    leftShardsList[i].Data.SetAttributeValue(leastUsedAttribute, randomValue);
                }
            }
            leftShardsList[i].InitWithData(null);
        }


        // Right side start

        // Add each controller to a list to build out all of the
        // center zoombinis required, allowing us to do our filtering
        List<MultipartBodyController> zoombiniControllers = new List<MultipartBodyController>();
        zoombiniControllers.Add(leftZoombiniController);
        for (int i = 0; i < leftShardsList.Count; i++)
        {
            zoombiniControllers.Add(leftShardsList[i]);
            Debug.Log(GetFilterDescription(leftShardsList[i]));
        }
        
        // Filter the leftside controllers for our result
        Zoombini centerZoombini = FilterZoombiniList(zoombiniControllers);
        Debug.Log("Center Zoombini Result: " + Zoombini.GetZoombiniDescription(centerZoombini));


        // Center Zoombini
        List<MirrorShard> centerShardsList = new List<MirrorShard>();
        for (int i = 0; i < rightShards; i++)
        {
            centerShardsList.Add(MirrorMachineController.MirrorShards[index]);
            index++;
        }

        // For our center beam, we'll need to continue filtering from a given zoombini
        // Take our filtered zoombini
        MirrorShard centerZoombiniBase = MirrorMachineController.GetLargeShard().GetComponent<MirrorShard>(); // Fake controller, we just need empty data
        centerZoombiniBase.InitWithData(centerZoombini);

        // Take a new instance
        MirrorShard finalZoombini = MirrorMachineController.GetLargeShard().GetComponent<MirrorShard>(); // Fake controller, we just need empty data
        finalZoombini.InitWithData(new Zoombini());

        // Inject the result into the first slot
        centerShardsList.Insert(0, centerZoombiniBase);

        // Add empty zoombini to the last slot
        centerShardsList.Add(finalZoombini);

        // Mark all attributes that end up in the center shard zoombini as 'used'
        for (int i = 0; i < 4; i++)
        {
            ZoombiniAttributes attrib = (ZoombiniAttributes)i;
            if (centerShardsList[0].Data.IsAttributeSet(attrib))
            {
                int result = centerShardsList[0].Data.GetTraitValue((ZoombiniAttributes)i);
                attribs[attrib].Add(result);
            }
        }

        // Iterate through each shard in our list... 
        // .... does not including the first, last, or center shard
        for (int i = 1; i < centerShardsList.Count - 1; i++ )
        {
            // Randomize the number of attributes to fill for each shard
            int randomAttributes = randomizer.Next(1, 3);
            
            // Are any attributes already set?
            for (int j = 0; j < 4; j++)
            {
                ZoombiniAttributes attrib = (ZoombiniAttributes)j;
                if (centerShardsList[i].Data.IsAttributeSet(attrib))
                {
                    // A value may already have been written here by the previous shard's cycling
                    // step, so this shard rolls only one more attribute.
                    randomAttributes = 1;

                    // Mark all attributes that end up in the center shard zoombini as 'used'
                    // Take the attribute and add it to our list of 'set attributes' so that we
                    // will not 'reroll' a value
                    int result = centerShardsList[i].Data.GetTraitValue((ZoombiniAttributes)j);
                    attribs[attrib].Add(result);
                }
            }
            
            // Iterate through how ever many attributes we decided to roll for
            for (int j = 0; j < randomAttributes; j++)
            {
                // Get the least used attribute, and start a list of 'set attribute' values
                ZoombiniAttributes leastUsedAttribute = GetLeastUsedRandomAttribute(attribs);
                if (centerShardsList[i].CyclingAttribute == ZoombiniAttributes.NONE && randomizer.Next(0,100) > CYCLING_ATTRIBUTE_CHANCE)
                {
                    // Uses this shard's own value if it has one. Otherwise it walks back to the
                    // nearest earlier entry that has the attribute set. A value of -1 means unset,
                    // and the centre result at index 0 is the last entry checked.
                    int decrementVal = -1;
                    if (centerShardsList[i].Data.IsAttributeSet(leastUsedAttribute))
                    {
                        decrementVal = centerShardsList[i].Data.GetTraitValue(leastUsedAttribute);
                    }
                    else
                    {
                        int value = -1;
                        int shardIndex = i;
                        while (value == -1)
                        {
                            value = centerShardsList[shardIndex].Data.GetTraitValue(leastUsedAttribute);
                            shardIndex--;
                        }
                        decrementVal = value;
                    }

                    // We'll need to decrement our left shard data. Not as much of a problem, as we're still making
                    // iterative changes to that part of the shard, without having to reroll
                    centerShardsList[i].StartCyclingAttribute(leastUsedAttribute, decrementVal);
                    // The next entry receives the decremented value, so the chain stays consistent
                    // with the cycling shard. When i + 1 is the end result, this fixes that
                    // attribute in advance, and the fill loop below leaves already-set attributes
                    // alone.
                    centerShardsList[i + 1].Data.SetAttributeValue(leastUsedAttribute, Zoombini.GetDecrementedTraitValue(decrementVal));
                    attribs[leastUsedAttribute].Add(decrementVal);
                }
                else
                {
                    // OPERATE ON THE RIGHT SIDE UNTIL WE HAVE A RESULT!
                    while (centerShardsList[i].Data.IsAttributeSet(leastUsedAttribute))
                    {
                        leastUsedAttribute = Zoombini.ChooseRandomZoombiniAttribute();
                    }

                    // Check to see if any of the left shards plan on using the specific attribute, if so, don't randomize it
                    bool isUsed = false;
                    // Checks only the real shards before this one. If none of them touch the
                    // attribute, the centre result's value is copied, so this shard leaves it
                    // unchanged.
                    for (int k = 1; k < i; k ++)
                    {
                        isUsed |= centerShardsList[k].Data.IsAttributeSet(leastUsedAttribute);
                    }

                    if (!isUsed)
                    {
                        centerShardsList[i].Data.SetAttributeValue(leastUsedAttribute, centerShardsList[0].Data.GetTraitValue(leastUsedAttribute));
                    }
                    else
                    {
                        // Randomize the value
                        int randomVal = Zoombini.GetRandomZoombiniTrait();
                        while (attribs[leastUsedAttribute].Contains(randomVal))
                        {
                            randomVal = Zoombini.GetRandomZoombiniTrait();
                        }
                        attribs[leastUsedAttribute].Add(randomVal);
                        
                        centerShardsList[i].Data.SetAttributeValue(leastUsedAttribute, randomVal);
                    }
                }
            }
            centerShardsList[i].InitWithData(null);
        }
        

        // Now we need to finish our end shard. A peak of sorts at our first left control, which is the first zoombini.
        // We still need to continue to check to see if attributes are set
        for (int i = 0; i < 4; i++)
        {
            ZoombiniAttributes attrib = (ZoombiniAttributes)i;

            bool isUsed = false;
            // An attribute that no real shard touches keeps the centre result's value in the end
            // result. Any other attribute gets a random value.
            for (int j = 1; j < centerShardsList.Count - 1; j++)
            {
                isUsed |= centerShardsList[j].Data.IsAttributeSet(attrib);
            }

            // If this attrib has not been defined, we have two options, either 
            // copy the left shards value, or randomize the value
            if (!centerShardsList[centerShardsList.Count - 1].Data.IsAttributeSet(attrib))
            {
                if (!isUsed)
                {
                    centerShardsList[centerShardsList.Count - 1].Data.SetAttributeValue(attrib, centerShardsList[0].Data.GetTraitValue(attrib));
                }
                else
                {
                    int randomVal = Zoombini.GetRandomZoombiniTrait();
                    attribs[attrib].Add(randomVal);

                    centerShardsList[centerShardsList.Count - 1].Data.SetAttributeValue(attrib, randomVal);
                }
            }
        }

        // Make sure our last shard is not changing
        for (int i = 0; i < 4; i++)
        {
            ZoombiniAttributes attrib = (ZoombiniAttributes)i;
            // This runs after the end result is settled, because the isUsed checks above read
            // these values. Afterwards, a cycling shard's data holds -1 for the attribute it
            // cycles.
            for (int j = 1; j < centerShardsList.Count - 1; j++)
            {
                if (centerShardsList[j].CyclingAttribute == attrib)
                {
                    // Make sure we're not cycling
                    centerShardsList[j].Data.SetAttributeValue(attrib, -1);
                }
            }
        }
        
        // Grab our finalized zoombini
        Zoombini finalZMB = centerShardsList[centerShardsList.Count - 1].Data.Clone();

        Debug.Log("End Result Zoombini: " + Zoombini.GetZoombiniDescription(finalZMB));
        _rightReflectionShard.InitWithDataPlatform(finalZMB);

        // Clean up barely used generator
        centerShardsList.Remove(centerZoombiniBase);
        centerShardsList.Remove(finalZoombini);

        GameObject.Destroy(centerZoombiniBase.gameObject);
        GameObject.Destroy(finalZoombini.gameObject);



        // Right side end


        // Add the right shards to a list
        List<MirrorShard> rightShardsList = new List<MirrorShard>();
        // By this point index has already passed the left and centre groups, so these are the last
        // centerShards entries of MirrorShards.
        for (int i = 0; i < centerShards; i++)
        {
            rightShardsList.Add(MirrorMachineController.MirrorShards[index]);
            index++;
        }
        
        // Randomize the remaining right shards
        for (int i = 0; i < rightShardsList.Count; i++)
        {
            int randomAttributes = randomizer.Next(1, 3);
            for (int j = 0; j < randomAttributes; j++)
            {
                ZoombiniAttributes leastUsedAttribute = GetLeastUsedRandomAttribute(attribs);
                int randomValue = Zoombini.GetRandomZoombiniTrait();
                if (rightShardsList[i].CyclingAttribute == ZoombiniAttributes.NONE && randomizer.Next(0,100) > CYCLING_ATTRIBUTE_CHANCE)
                {
                    rightShardsList[i].StartCyclingAttribute(leastUsedAttribute);
                }
                else
                {
                    // OPERATE ON THE RIGHT SIDE UNTIL WE HAVE A RESULT!
                    while (attribs[leastUsedAttribute].Contains(randomValue))
                    {
                        randomValue = Zoombini.GetRandomZoombiniTrait();
                    }

                    attribs[leastUsedAttribute].Add(randomValue);
                    rightShardsList[i].Data.SetAttributeValue(leastUsedAttribute, randomValue);
                }
            }
            rightShardsList[i].InitWithData(null);
        }




        // Debugging
        attribs.Clear();
        string log = string.Empty;
        log += "Left Side (Left To Right): ";
        log += Environment.NewLine;
        for (int i = 0; i < leftShardsList.Count; i++)
        {
            log += GetFilterDescription(leftShardsList[i]);
            log += Environment.NewLine;
        }

        log += Environment.NewLine;
        log += Environment.NewLine;

        log += "Right Side (Right To Left): ";
        log += Environment.NewLine;

        // Reverse only reorders the local list, to print the right side from right to left.
        centerShardsList.Reverse();
        for (int i = 0; i < centerShardsList.Count; i++)
        {
            log += GetFilterDescription(centerShardsList[i]);
            log += Environment.NewLine;
        }

        DebugText.Instance.SetText(log);
        
        // Populate intro area randomly
        MirrorMachineController.MirrorShards.Randomize();
        for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
        {
            // We need to make sure that each sprite is sent back to the front view. This is optional as 
            // we're not using a cart anymore, but for safety sake we'll handle this just the same
            MirrorMachineController.MirrorShards[i].FlattenImage();

            _shardIntroDestinationGroup.AddToRandomAvailable(MirrorMachineController.MirrorShards[i]);
            _shardIntroDestinationGroup.SnapIntoPosition(MirrorMachineController.MirrorShards[i]);
        }
        Debug.Log("Complete");
    }

    /// <summary>
    /// Picks the attribute with the fewest recorded values. The shuffle combined with the strict
    /// &lt; breaks ties at random. For example, counts of 2, 1, 1 and 3 return index 1 or 2 with
    /// equal chance. The 100 start assumes no count reaches 100.
    /// </summary>
    private ZoombiniAttributes GetLeastUsedRandomAttribute(Dictionary<ZoombiniAttributes, List<int>> attributesSet)
    {
        List<KeyValuePair<int, int>> pairs = new List<KeyValuePair<int, int>>()
        {
            new KeyValuePair<int, int>(0, 0),
            new KeyValuePair<int, int>(1, 0),
            new KeyValuePair<int, int>(2, 0),
            new KeyValuePair<int, int>(3, 0)
        };

        for (int i = 0; i < 4; i++)
        {
            pairs[i] = new KeyValuePair<int, int>(i, pairs[i].Value + attributesSet[(ZoombiniAttributes)i].Count);
        }
        pairs.Randomize();

        int movedAttribute = 0;
        int val = 100;
        for (int i = 0; i < 4; i++)
        {
            if (pairs[i].Value < val)
            {
                val = pairs[i].Value;
                movedAttribute = pairs[i].Key;
            }
        }
        return (ZoombiniAttributes)movedAttribute;
    }

    /// <summary>
    /// Every attribute needs its own list before the indexer is used, or lookups throw
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<ZoombiniAttributes, List<int>> PrimeDictionary(Dictionary<ZoombiniAttributes, List<int>> attributesSet)
    {
        attributesSet.Clear();
        for (int i = 0; i < 4; i++)
        {
            attributesSet.Add((ZoombiniAttributes)i, new List<int>());
        }
        return attributesSet;
    }

    private CustomZoombiniAnimationSync ZMBCartSync(ZoombiniController zmb, string customAnimationName, string cartAnimationStartFrame, string cartAnimationEndName, MirrorMachineCartAnimationController cart)
    {
        CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
        sync.SetSyncedZoombiniController(zmb);
        sync.SetAnimationController(cart);
        string animationName = customAnimationName;
        sync.SetAnimationBeginFrameName(cartAnimationStartFrame, cartAnimationEndName);

        // The animation set is chosen by the feet trait's name, so each feet type needs its own
        // set.
        string animationSetName = "zmb_MirrorMachine_" + Zoombini.TRAIT_NAMES[((int)ZoombiniAttributes.FEET), zmb.Data.GetTraitValue(ZoombiniAttributes.FEET)];
        sync.LoadDataForAnimation(animationSetName, animationName, true, MirrorMachineController.CustomMirrorAnimations);
        return sync;
    }

    protected void OnShardPickedUp(MirrorShard shard)
    {
        MirrorSoundController.PlayPickup();

        // A lifted shard may be on either side, so it is removed from both.
        _leftDropTargets.RemoveShard(shard);
        _rightDropTargets.RemoveShard(shard);

        _leftDropTargets.TurnOnTargetVisual();
        _rightDropTargets.TurnOnTargetVisual();
        _shardIntroDestinationGroup.Remove(shard);

        shard.MoveToDragLayer(true);
        // Cycling restarts while the shard is being dragged, and the image is flattened to the
        // front view.
        shard.StartCyclingAttribute(shard.CyclingAttribute, -1);
        shard.FlattenImage();
    }

    protected void OnShardDropped(MirrorShard shard, DropTargetController dt)
    {
        MirrorSoundController.PlayPickup();
        MirrorDropTarget target = dt as MirrorDropTarget;
        _leftDropTargets.TurnOffTargetsVisual();
        _rightDropTargets.TurnOffTargetsVisual();
		if (target != null && dt.DropEnabled)
        {
            shard.MoveToDragLayer(false);
            // A negative x scale marks a mirrored target, and that target takes the LEFT
            // orientation.
            shard.DropOnPlatform(dt.transform.localScale.x < 0 ? Orient.LEFT : Orient.RIGHT);
			target.AddShard(shard);
        }
		else
		{
            ReturnDroppedShard(shard);
		}
        // Validate runs whether the shard landed or was returned, so the switch state always
        // matches the current targets.
        Validate();
    }

    protected override void Validate()
    {
        // The switch is enabled as soon as either side holds at least one shard.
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

    /// <summary>
    /// Translates the left side zoombini to its prescribed position 2,
    /// and begins the process of moving zoombinis to position 1.
    /// </summary>
    public override void Submit()
    {
        List<MultipartBodyController> leftZoombiniControllers = new List<MultipartBodyController>();
        List<MultipartBodyController> rightZoombiniControllers = new List<MultipartBodyController>();

        // The left reflection shard should always be the first entry
        leftZoombiniControllers.Add(_leftReflectionShard);
        for (int i = 0; i < _leftDropTargets.Shards.Count; i++)
        {
            leftZoombiniControllers.Add(_leftDropTargets.Shards[i]);
        }

        // The right reflection shard should always be the first entry
        rightZoombiniControllers.Add(_rightReflectionShard);
        for (int i = 0; i < _rightDropTargets.Shards.Count; i++)
        {
            rightZoombiniControllers.Add(_rightDropTargets.Shards[i]);
        }

        // Filter
        Zoombini leftZoombini = FilterZoombiniList(leftZoombiniControllers);
        Zoombini rightZoombini = FilterZoombiniList(rightZoombiniControllers);

        // Animate
        DoMirrorAnimation(_zoombiniControllers[MirrorMachineController.CartsSent.Count], leftZoombini, rightZoombini);

        // Remove zoombini from our puzzle zoombini list
        MirrorMachineController.PuzzleZoombinis.Remove(_zoombiniControllers[MirrorMachineController.CartsSent.Count].Data);

        PostSubmit();
    }
    
    protected override void PostSubmit()
    {
        for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
        {
            MirrorMachineController.MirrorShards[i].Draggable = false;
        }
        MirrorMachineController.IsPuzzleBusy = true;
        MirrorMachineController.CrystalController.PlayCrystalSparkle();
    }

    public override void Reset()
    {
        Debug.Log("Reset");
        DestroyShards(ConfigureShards);
        MirrorMachineController.CrystalController.ResetCrystalReflection();

        // Return beam, make crystal sparkle one more time
        MirrorMachineController.CrystalController.ReturnCrystal(SparkleAllTheCrystals);
    }

    public override void DoMirrorAnimation(ZoombiniController zmb, Zoombini leftZoombini, Zoombini rightZoombini)
    {
        MirrorMachineController.CrystalController.UpdateCrystalReflection(leftZoombini, rightZoombini);
        bool isCorrect = Zoombini.CheckAppearanceEquality(leftZoombini, rightZoombini);

        MirrorSoundController.PlayRadiation();
        MirrorMachineController.BeamsController.PlayBigBeamAnimation(delegate
        {
            if (isCorrect)
            {
                MirrorMachineController.CrystalController.RaiseCrystal();
            }
            else
            {
                MirrorMachineController.CrystalController.LowerCrystal();
            }
        },
        delegate
        {
            SendCartAndZoombini(zmb, isCorrect);
        });
    }

    public override void SendCartAndZoombini(ZoombiniController zmb, bool wasCorrect, bool canReset = true)
    {
        if (wasCorrect)
        {
            MirrorSoundController.PlaySuccess();
            MirrorMachineController.SuccessfulZoombinis += 1;
            MirrorMachineController.PlayZoombiniCheer(false);
            MirrorMachineController.SentZoombiniControllers.Add(zmb);
        }
        else
        {
            MirrorSoundController.PlayFail();
            MirrorMachineController.ReportLostZoombini(zmb.Data);
            // Storing null for a lost zoombini keeps this list lined up with CartsSent.
            MirrorMachineController.SentZoombiniControllers.Add(null);
        }

        // Animate the zoombini and cart
        int index = MirrorMachineController.CartsSent.Count + 1;
        
        // There's an important naming scheme for the animation. In order for our puzzle to appear congruent, we need
        // to line up a zoombini to a cart. Each cart has a different idle animation, and so we need to trick the puzzle
        // by choosing from a pool of cart idle animations.
        string cartAnimationName = "position3_" + index.ToString();
        MirrorMachineCartAnimationController cart = MirrorMachineController.CartGenerator.GetCartAtIndex(MirrorMachineController.CartsSent.Count);
        MirrorMachineController.CartsSent.Add(cart);
        CustomZoombiniAnimationSync sync = BuildZoombiniSync(zmb, wasCorrect, index, "start", cartAnimationName, cart);

        // We'll need to make sure that our zoombinis are in front of the cart during rejection, so we need to 
        // update the sorting order while our cart is still in front of them.
        cart.OnLayerSwitch += delegate
        {
            // The zoombini is moved in front of the cart while the cart is still drawn in front of
            // it.
            zmb.SetSortingLayer("Foreground");
            zmb.SetSortingOrder(103);
            PromptToResetSwitch();
        };

        cart.OnLayerSwitchFurther += delegate
        {
            zmb.SetSortingLayer("Foreground");
            zmb.SetSortingOrder(120);
        };
        if (!wasCorrect)
        {
            cart.OnZMBSmackGem += delegate
            {
                ZoombiniSoundController.PlaySound(zmb, ZoombiniSound.Ouch);
            };
        }

        sync.SyncAndPlay(delegate
        {
            zmb.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
            // The puzzle stays busy from PostSubmit until this final animation completes.
            MirrorMachineController.IsPuzzleBusy = false;
            Debug.Log("AnimationComplete");
        });
    }

    private string GetFilterDescription(MirrorShard shard)
    {
        string log = string.Empty;
        log += "Hair: ";
        // A cycling attribute is shown as RANDOM instead of its stored value.
        if (shard.CyclingAttribute == ZoombiniAttributes.HAIR)
        {
            log += "RANDOM";
        }
        else
        {
            log += Zoombini.GetTraitName(ZoombiniAttributes.HAIR, shard.Data.hair);
        }

        log += ", Eyes: ";
        if (shard.CyclingAttribute == ZoombiniAttributes.EYES)
        {
            log += "RANDOM";
        }
        else
        {
            log += Zoombini.GetTraitName(ZoombiniAttributes.EYES, shard.Data.eyes);
        }

        log += ", Nose: ";
        if (shard.CyclingAttribute == ZoombiniAttributes.NOSE)
        {
            log += "RANDOM";
        }
        else
        {
            log += Zoombini.GetTraitName(ZoombiniAttributes.NOSE, shard.Data.nose);
        }

        log += ", Feet: ";
        if (shard.CyclingAttribute == ZoombiniAttributes.FEET)
        {
            log += "RANDOM";
        }
        else
        {
            log += Zoombini.GetTraitName(ZoombiniAttributes.FEET, shard.Data.feet);
        }
        return log;
    }
}
