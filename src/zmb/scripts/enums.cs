/*
 * Shared enumerations for the whole game: modules and scenes, path results, puzzle modes, zoombini
 * animations and sounds, narration kinds, facings, map directions, save and load modes, travel
 * party groups and zoombini attributes.
 */
using UnityEngine;

public enum Module
{
    Map,
    ZoombiniIsle,
    AllergicCliffs,
    StoneColdCaves,
    PizzaPass,
    ShelterRock,
    Ferryboat,
    Toads,
    StoneRise,
    Fleens,
    HotelDimensia,
    MudballWall,
    ShadeTree,
    LionsLair,
    MirrorMachine,
    BubblewonderAbyss,
    Zoombiniville,     
    MapInterstitial,   
    CliffScene,   
    Intro,
    RoadToZoombiniville
}

public enum PathStatus
{
	BLOCKED,
	CONTINUE,
	HIT_TOP,
	HIT_RIGHT,
	HIT_LEFT,
	HIT_BOTTOM
};

public enum PuzzleMode
{
    JOURNEY,
    PRACTICE,
};

public enum ZoombiniAnimations
{
    /// <summary>
    /// NONE is -1, so FRONT gets 0 and the later members count up from it.
    /// </summary>
    NONE = -1,
    FRONT,
    FRONT34,
    IDLE_BLINK,
    IDLE_BOP,
    IDLE_TURN,
    WALK_34FRONT_ANGLE1,
    JUMP,
    WALK_PROFILE,
    DANGLE,
    WALK_34BACK,
    Walk_34FRONT_ANGLE2,
    FLY,
    FALL_ON_BUTT,
    SYNCED,
    SIT
};

public enum ZoombiniSound
{
    Brave,
    Excited,
    Happy,
    Hurray,
    Mutter1,
    Mutter2,
    Nervous,
    Ouch,
    Relief,
    Sad,
    Scared,
    Warning,
    Worried
};

public enum NarrationType
{
    GENERIC,
    LEVEL1,
    LEVEL2_FIRST,
    LEVEL2_SECOND,
    PRACTICE
};


// Common puzzle directions
public enum Orient
{
    LEFT,
    RIGHT
};

public enum Zoombiniville_Direction
{
    NORTH,
    EAST,
    SOUTH,
    WEST
};

public enum UserManagementMode
{
	LOAD,
    LOAD_REQUIRED,
	SAVE,
    SAVE_REQUIRED
};

public enum TravelPartyType
{
	Creator,
	Camp1,
	Camp2,
    Current
};

public enum ZoombiniAttributes
{
    NONE = -1,
    HAIR,
    EYES,
    NOSE,
    FEET,
    /// <summary>
    /// Equals 4, the number of attributes from HAIR to FEET, because NONE is -1 and HAIR is 0.
    /// </summary>
    NUM_ATTRIBUTES
}
