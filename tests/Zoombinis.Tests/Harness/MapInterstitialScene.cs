using UnityEngine;
using UnityEngine.UI;

// The MapInterstitial scene as its scene file holds it: MapInterstitialController naming the four path sets shipped in
// Resources/MapInterstitial, a zoombini pool, the group of spots the party walks to, and a screen-wide button for the click.
public class MapInterstitialScene
{
	public static MapInterstitialScene Last;
	public static readonly string[] SetNames = { "IsleToShelterRock", "ShelterRockToShadeTreeNorth", "ShelterRockToShadeTreeSouth", "ShadeTreeToZoombiniville" };

	public MapInterstitialController controller;
	public DestinationGroup spots;
	public Button screen;

	public static void Register()
	{
		// Runs each time the game loads MapInterstitial, replacing Last.
		GameBoot.RegisterModule(Module.MapInterstitial, delegate() { Last = new MapInterstitialScene(); Last.Build(); });
	}

	void Build()
	{
		GameObject root = new GameObject("MapInterstitial");
		controller = root.AddComponent<MapInterstitialController>();
		ZoombiniPool pool = GameBoot.At("ZoombiniPool", Vector3.zero, root.transform).AddComponent<ZoombiniPool>();
		// The walk runs from x -600 to x 0 at y -200, ending at the first spot.
		DropTargets.Path("Interstitial", new Vector3(-600f, -200f, 0f), new Vector3(0f, -200f, 0f));
		// Sixteen spots 40 apart, from x 0 to x 600 at y -200, one for each zoombini of a full
		// party.
		spots = DropTargets.Group("NextPuzzleSpot", "Interstitial", DropTargets.Row(new Vector3(0f, -200f, 0f), 40f, 16));
		screen = GameBoot.At("Screen", Vector3.zero, root.transform).AddComponent<Button>();
		screen.onClick.AddListener(controller.OnClick);
		// A new list, so the controller never changes SetNames.
		SceneFields.Set(controller, "_prefabSetNames", new System.Collections.Generic.List<string>(SetNames));
		SceneFields.Set(controller, "_zoombiniPool", pool);
		SceneFields.Set(controller, "_destinationGroup", spots);
	}
}
