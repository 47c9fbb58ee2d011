/*
 * Sets up the scene pieces and resets the state for each race: the sun light, four boundary planes
 * around the terrain, batched LOD1 imposter groups, the cars, the interface text planes and blank
 * text textures. InstantiateRace resets a race. It turns on the opponents for the current level,
 * can rebuild the spline and its checkpoint count, lines the cars up behind the first spline
 * point, points the camera at car 0 and rewrites the instruction text. The methods share fields of
 * the partial Main class, so call order matters. InterfaceLayerMask must be set before the sun
 * light is made, and BaseShadowK must exist before any shadow width is measured.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class Main : MonoBehaviour
{
	#region Вспомогательное
	/// <summary>
	/// Creates one directional light tilted 75 degrees down. Its culling mask leaves out the
	/// interface layer. It also sets BaseShadowK, which GetShadowObjectTextureWidth uses to stretch
	/// object heights.
	/// </summary>
	private void InstantiateSunLight(){
		GameObject SunLightGameObject = new GameObject("SunLight");
		SunLightGameObject.transform.eulerAngles = new Vector3(75f,0f,0f);
		Light sLight = SunLightGameObject.AddComponent<Light>();
		sLight.type = LightType.Directional;
		sLight.color = new Color(1f, 1f, 1f, 1f);
		sLight.intensity = .5f;
		sLight.shadows = LightShadows.None;
		sLight.cullingMask = ~(1<<(int)InterfaceLayerMask);
		// Division, modulo and multiplication bind before the addition. With the 75 degree tilt:
		// 90/75 = 1.2, then 1.2 % 1 = 0.2, then times 0.5 = 0.1, so BaseShadowK is 1.1.
		BaseShadowK = 1 + 90/(SunLightGameObject.transform.eulerAngles.x)%1f*.5f;
	}
	
	/// <summary>
	/// Puts four upright planes around the playable area. All four share one mesh, each sits
	/// TerrainOffset inside the terrain edge, and each reaches 20 units above TerrainMaxHeight.
	/// They are batched under one parent, and then a collider is added to the first one.
	/// </summary>
	private void InstantiateLocationLimitPlanes(){
		Transform l = new GameObject("LocationLimitPlanes").transform;
		List<Transform> p = new List<Transform>();
		float y = TerrainMaxHeight+20f;
		float yHalf = y*.5f;
		float sH = TerrainSizeHalf-TerrainOffset;
		
		// One Mesh instance goes into all four MeshFilters, so changing its vertices changes every
		// wall.
		Mesh m = Helpers.InstantiatePlaneMesh(TerrainSize-TerrainOffset*2f, y, 2);
		
		GameObject pXLeft = new GameObject("LimitPlaneXLeft");
		MeshFilter pMeshFilterXLeft = pXLeft.AddComponent<MeshFilter>();
		pMeshFilterXLeft.sharedMesh = m;
		// The -90 degree X turn stands the plane up. The Y angle (-90, 90, 180, 0) sets each wall
		// to its side at -X, +X, -Z or +Z.
		pXLeft.transform.position = new Vector3(-sH,yHalf,0f);
		pXLeft.transform.eulerAngles = new Vector3(-90f,-90f,0f);
		p.Add(pXLeft.transform);
		
		GameObject pXRight = new GameObject("LimitPlaneXRight");
		MeshFilter pMeshFilterXRight = pXRight.AddComponent<MeshFilter>();
		pMeshFilterXRight.sharedMesh = m;
		pXRight.transform.position = new Vector3(sH,yHalf,0f);
		pXRight.transform.eulerAngles = new Vector3(-90f,90f,0f);
		p.Add(pXRight.transform);
		
		GameObject pZBackward = new GameObject("LimitPlaneZBackward");
		MeshFilter pMeshFilterZBackward = pZBackward.AddComponent<MeshFilter>();
		pMeshFilterZBackward.sharedMesh = m;
		pZBackward.transform.position = new Vector3(0f,yHalf,-sH);
		pZBackward.transform.eulerAngles = new Vector3(-90f,180f,0f);
		p.Add(pZBackward.transform);
		
		GameObject pZForward = new GameObject("LimitPlaneZForward");
		MeshFilter pMeshFilterZForward = pZForward.AddComponent<MeshFilter>();
		pMeshFilterZForward.sharedMesh = m;
		pZForward.transform.position = new Vector3(0f,yHalf,sH);
		pZForward.transform.eulerAngles = new Vector3(-90f,0f,0f);
		p.Add(pZForward.transform);
		
		BatchObjectParts("LocationLimitPlanes", p, l, null, 65535);
		
		// The collider is added after BatchObjectParts has run, so it is built from whatever mesh
		// that object's MeshFilter holds then. The kinematic Rigidbody keeps physics from moving
		// the wall.
		p[0].gameObject.AddComponent<MeshCollider>();
		Rigidbody r = p[0].gameObject.AddComponent<Rigidbody>();
		r.isKinematic = true;
	}
	
	/// <summary>
	/// Collects each LOD1 imposter whose entry in ImposterClass equals ic; the two lists share
	/// indexes. It then loads the material named n from Resources/Materials/Imposters and batches
	/// the matches under a new object named n. Distance is set 25 units short of d. The default c
	/// is transparent black, which counts as no tint, so that exact colour can never be applied.
	/// The changes go onto the loaded material asset, so every user of that material sees them.
	/// </summary>
	public static Transform BatchLods1(string n, Main.ImpostersClasses ic, float d, Color c = new Color()){
		List<Transform> ib = new List<Transform>();
		for(int i=0; i<ImpostersLod1.Count; i++){
			if(ImposterClass[i]==ic){
				ib.Add(ImpostersLod1[i].transform);
			}
		}
		Transform t = new GameObject(n).transform;
		Material m = Resources.Load("Materials/Imposters/"+n) as Material;
		m.SetFloat("Distance", d-25f);
		if (c != default(Color)) m.color = c;
		BatchObjectParts(n, ib, t, m, 65535);
		return t;
	}
	
	/// <summary>
	/// Walks the middle points in steps of CheckpointsApproximityStep. Each step adds one
	/// checkpoint and its straight length to RaceSplineLength, and the start point adds one more.
	/// Example: 100 points with a step of 10 run i = 10 to 90, nine steps, so CheckPointsCount is
	/// 10.
	/// </summary>
	private void CalculateCheckPointsCount(){
		CheckPointsCount = 0;
		for(int i=CheckpointsApproximityStep; i<RaceSplineMiddlePoints.Count; i+=CheckpointsApproximityStep){
			RaceSplineLength += Vector3.Distance(RaceSplineMiddlePoints[i-CheckpointsApproximityStep],RaceSplineMiddlePoints[i]);
			CheckPointsCount++;
		}
		CheckPointsCount++;
	}
	
	/// <summary>
	/// Moves the camera to the car's height plus height and turns it to the car's yaw, leaving X,
	/// Z, pitch and roll as they are. currentHeight and currentRotationAngle get these new values.
	/// usedDistance grows with the car's speed.
	/// </summary>
	private void SetCameraToCar(int CarNumber){
		transform.position = new Vector3(transform.position.x, Car[CarNumber].cTransform.position.y+height, transform.position.z);
		currentHeight = transform.position.y;
		transform.eulerAngles = new Vector3(transform.eulerAngles.x, Car[CarNumber].cTransform.eulerAngles.y, transform.eulerAngles.z);
		currentRotationAngle = transform.eulerAngles.y;
		usedDistance = distance+(Car[CarNumber].cRigidbody.velocity.magnitude)*distanceMultiplier;
	}
	
	/// <summary>
	/// Maps Level onto 0..1: the first level gives 0 and the last gives 1. Example: Level 3 of 10
	/// levels gives 3/9, about 0.33. The cast makes this a floating-point division.
	/// </summary>
	public static float GetLevelK(){
		return (float)Level/(LevelsCount-1);
	}
	
	/// <summary>
	/// Resets race state and places the cars. Passing true also builds a new spline and recounts
	/// checkpoints, which must happen before RaceSplineMiddlePoints is read below. It clears the
	/// timers, record flags, per-car checkpoint progress and the race clock, then refreshes the
	/// camera, imposters and all instruction text.
	/// </summary>
	private void InstantiateRace(bool NewRaceSpline = false){
		RaceStartTimerTime = RaceStartTimerTimePeriod+1;
		NewRecordFlashingTime = 0f;
		NewRecordDone = false;
		SetOpponentsCarsActiveness(true);
		ResetOpponentsCarsSpeed();
		if (NewRaceSpline){
			InstantiateRaceSpline();
			CalculateCheckPointsCount();
		}
		InstructionLine[0] = "This race has "+OpponentCarsCount.ToString()+((OpponentCarsCount>1)?" opponents":" opponent");
		InterfaceHelpers.UpdateInterfaceTextTexture(InstructionLineTextPlane[0], InstructionLine[0], new Color (1f,1f,1f,1f));
		// Infinity marks a track with no saved time, so the time-to-beat text is only written once
		// a record exists.
		if (PlayerTime[Seed]!=float.PositiveInfinity) InterfaceHelpers.UpdateInterfaceTextTexture(TimeToBeatTextPlane, "Time To Beat : "+GetSecondsFormattedString(PlayerTime[Seed]), new Color (1f,1f,1f,1f));
		HideFarRaceSplineVertices(0);
		Car0TimerOfBeingFirst = 0f;
		for(int i=0; i<Car.Count; i++){
			// -1 means no target yet. UpdateCarInput then picks the first target, and the player's
			// first pickup raises the count from -1 to 0.
			Car[i].CarNextCheckPoint = -1;
			Car[i].CarPassedCheckPointsCount = -1;
			Car[i].CarPassedCheckPointsLength = 0f;
		}
		CarPassedSeconds = 0f;
		// f points from spline point 0 toward point 1, so every offset below follows the track's
		// starting direction. This needs at least two middle points.
		Quaternion f = Quaternion.LookRotation(RaceSplineMiddlePoints[1]-RaceSplineMiddlePoints[0]);
		float a = OpponentCarsCount*.5f;
		Car[0].AdditionalPosition = (f)*(new Vector3(a*Car0OriginalBounds.size.x,0f,0f));
		float lvlK = GetLevelK();
		// Higher levels start the player further back. oZ goes from 0 at the first level to
		// -MaxCarOffset at the last, and one car length is subtracted on top. Example:
		// MaxCarOffset 100 at level fraction 0.5 starts the player 50 units plus a car length
		// behind point 0.
		float oZ = -lvlK*MaxCarOffset;
		Vector3 p = RaceSplineMiddlePoints[0]+(f)*(new Vector3(0f,0f,oZ-Car0OriginalBounds.size.z));
		Car[0].cTransform.eulerAngles = new Vector3(0f,0f,0f);
		SetTransformOnTerrain(Car[0].cTransform, p, Car0OriginalBounds.size.y, true, true, Car0OriginalBounds);
		Car[0].cTransform.Rotate(new Vector3(0f,1f,0f), f.eulerAngles.y, Space.Self);
		for(int i=0; i<Car.Count; i++){
			if(Car[i].cExternalInput && Car[i].cTransform.gameObject.activeSelf){
				// Opponent i gets the side offset a - width*(i-1.5). With a width of 2: car 1 at
				// a+1, car 2 at a-1, car 3 at a-3.
				Car[i].AdditionalPosition = (f)*(new Vector3(a-Car0OriginalBounds.size.x*(i-1.5f),0f,0f));
				SetTransformOnTerrain(Car[i].cTransform, RaceSplineMiddlePoints[0]+Car[i].AdditionalPosition, 0f,true,false,Car0OriginalBounds);
				Car[i].cTransform.position = GetVector3WithTerrainHeight(Car[i].cTransform.position, Car0OriginalBounds.size.y*.5f);
				Car[i].cTransform.eulerAngles = new Vector3(0f,0f,0f);
				Car[i].cTransform.Rotate(new Vector3(0f,1f,0f), f.eulerAngles.y, Space.Self);
				// Gives the eased height in UpdateCarInput a starting point equal to the placed
				// height.
				Car[i].CarTargetPositionY = Car[i].cTransform.position.y;
			}
		}
		// Turns on cars 1..OpponentCarsCount and turns off the rest.
		SetOpponentCarsCount(OpponentCarsCount);
		UpdateObjectsFlatteningOfCar(0);
		SetCameraToCar(0);
		UpdateCamera(0, true);
		UpdateImposters();
		// The time the player must lead starts at 15 seconds and grows by one per level.
		CarTimerForBeingFirstTime = 15+Level;
		InstructionLine[1] = "You must be 1st for "+((int)(CarTimerForBeingFirstTime)).ToString()+" seconds to win the race";
		InterfaceHelpers.UpdateInterfaceTextTexture(InstructionLineTextPlane[1], InstructionLine[1], new Color (1f,1f,1f,1f));
		InstructionLine[2] = "You are a Level "+(Level+1).ToString()+" Driver";
		InterfaceHelpers.UpdateInterfaceTextTexture(InstructionLineTextPlane[2], InstructionLine[2], new Color (1f,1f,1f,1f));
		InstructionLine[3] = Level<(LevelsCount-1)?("Win the Race to Advance to Level "+(Level+2).ToString()):("You advanced to Final Level "+LevelsCount.ToString());
		InterfaceHelpers.UpdateInterfaceTextTexture(InstructionLineTextPlane[3], InstructionLine[3], new Color (1f,1f,1f,1f));
		InterfaceHelpers.UpdateInterfaceTextTexture(LevelNumberTextPlane, "Level "+(Level+1).ToString(), new Color (1f,1f,1f,1f));
		Resources.UnloadUnusedAssets();
	}
	
	private void LoadTextBaseTextures(){
		// Transparent Alpha8 bases, one per size. Each tResolution used in this file (128, 256,
		// 512, 768, 1024) has a match here.
		TextureAlpha8Base_64 = TextureHelpers.InstantiateTextureColorFilled(64,TextureFormat.Alpha8,new Color32(0,0,0,0));
		TextureAlpha8Base_128 = TextureHelpers.InstantiateTextureColorFilled(128,TextureFormat.Alpha8,new Color32(0,0,0,0));
		TextureAlpha8Base_256 = TextureHelpers.InstantiateTextureColorFilled(256,TextureFormat.Alpha8,new Color32(0,0,0,0));
		TextureAlpha8Base_512 = TextureHelpers.InstantiateTextureColorFilled(512,TextureFormat.Alpha8,new Color32(0,0,0,0));
		TextureAlpha8Base_768 = TextureHelpers.InstantiateTextureColorFilled(768,TextureFormat.Alpha8,new Color32(0,0,0,0));
		TextureAlpha8Base_1024 = TextureHelpers.InstantiateTextureColorFilled(1024,TextureFormat.Alpha8,new Color32(0,0,0,0));
	}
	
	/// <summary>
	/// Builds the finish and HUD text planes and finds the buttons. tResolution and textAnchor are
	/// set before InstantiateInterfaceText receives the plane. tSize is the resolution times a big
	/// or small multiplier, so a 512 plane gets four times the tSize of a 128 plane; only GoText
	/// uses a fixed 0.2.
	/// </summary>
	private void InstantiateInterface(){
		for (int i=0; i<4; i++){
			// Only entry 0 starts with text. UpdateRaceFinishEffect fills entries 1 and 2.
			FinishTextLine.Add((i == 0)?"Congratulations! You won!":"");
			FinishTextLineTextPlane.Add(new TextPlane());
			FinishTextLineTextPlane[i].tResolution = (i < 2)?768:512;
			FinishTextLineTextPlane[i].textAnchor = TextAnchor.MiddleCenter;
			FinishTextLineTextPlane[i].tPlane = InterfaceHelpers.InstantiateInterfaceText("FinishTextLine"+i.ToString(), FinishTextLine[i], FinishTextLineTextPlane[i], new Color (1f,1f,1f,1f));
			FinishTextLineTextPlanePosition.Add(new Vector2(0f,0f));
		}
		GameObject oButtonsAndMeshes = (GameObject)Instantiate(Resources.Load("Prefabs/Buttons"));
		ButtonsMeshesTransform = oButtonsAndMeshes.transform;
		ButtonsMeshesTransform.gameObject.layer = (int)InterfaceLayerMask;
		SeedTextPlane.tResolution = 128;
		CarTimerTextPlane.tResolution = 128;
		RaceTimerTextPlane.tResolution = 128;
		TrackNumberTextPlane.tResolution = 256;
		LevelNumberTextPlane.tResolution = 256;
		PlaceNumberTextPlane.tResolution = 256;
		TimeToBeatTextPlane.tResolution = 512;
		RaceStartTimerTextPlane.tResolution = 128;
		CarChooseTextPlane.tResolution = 512;
		RaceChooseTextPlane.tResolution = 512;
		GoTextPlane.tResolution = 128;
		SeedTextPlane.tSize = TextPlaneSizeMultiplierBig*SeedTextPlane.tResolution;
		RaceTimerTextPlane.tSize = TextPlaneSizeMultiplierSmall*RaceTimerTextPlane.tResolution;
		CarTimerTextPlane.tSize = TextPlaneSizeMultiplierSmall*CarTimerTextPlane.tResolution;
		TimeToBeatTextPlane.tSize = TextPlaneSizeMultiplierSmall*TimeToBeatTextPlane.tResolution;
		TrackNumberTextPlane.tSize = TextPlaneSizeMultiplierSmall*TrackNumberTextPlane.tResolution;
		LevelNumberTextPlane.tSize = TextPlaneSizeMultiplierSmall*LevelNumberTextPlane.tResolution;
		PlaceNumberTextPlane.tSize = TextPlaneSizeMultiplierSmall*PlaceNumberTextPlane.tResolution;
		RaceStartTimerTextPlane.tSize = TextPlaneSizeMultiplierBig*RaceStartTimerTextPlane.tResolution;
		CarChooseTextPlane.tSize = TextPlaneSizeMultiplierSmall*CarChooseTextPlane.tResolution;
		RaceChooseTextPlane.tSize = TextPlaneSizeMultiplierSmall*RaceChooseTextPlane.tResolution;
		GoTextPlane.tSize = .2f;
		SeedTextPlane.textAnchor = TextAnchor.MiddleCenter;
		SeedTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("SeedText", (Seed+1).ToString(), SeedTextPlane, new Color (1f,1f,1f,1f));
		CarTimerTextPlane.textAnchor = TextAnchor.UpperLeft;
		CarTimerTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("CarTimerText", "0:00", CarTimerTextPlane, new Color (1f,1f,1f,1f));
		TimeToBeatTextPlane.textAnchor = TextAnchor.UpperLeft;
		TimeToBeatTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("TimeToBeatText", "", TimeToBeatTextPlane, new Color (1f,1f,1f,1f));
		RaceTimerTextPlane.textAnchor = TextAnchor.UpperLeft;
		RaceTimerTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("RaceTimerText", "0:00", RaceTimerTextPlane, new Color (1f,1f,1f,1f));
		TrackNumberTextPlane.textAnchor = TextAnchor.UpperLeft;
		TrackNumberTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("TrackNumberText", "Track "+(Seed+1).ToString(), TrackNumberTextPlane, new Color (1f,1f,1f,1f));
		LevelNumberTextPlane.textAnchor = TextAnchor.UpperLeft;
		LevelNumberTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("LevelNumberText", "Level "+(Level+1).ToString(), LevelNumberTextPlane, new Color (1f,1f,1f,1f));
		PlaceNumberTextPlane.textAnchor = TextAnchor.UpperLeft;
		PlaceNumberTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("PlaceNumberText", "", PlaceNumberTextPlane, new Color (1f,1f,1f,1f));
		RaceStartTimerTextPlane.textAnchor = TextAnchor.MiddleCenter;
		RaceStartTimerTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("RaceStartTimerText", ((int)RaceStartTimerTime).ToString(), RaceStartTimerTextPlane, new Color (1f,1f,1f,1f));
		CarChooseTextPlane.textAnchor = TextAnchor.UpperLeft;
		CarChooseTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("CarChooseText", "Choose your car", CarChooseTextPlane, new Color (1f,1f,1f,1f));
		RaceChooseTextPlane.textAnchor = TextAnchor.UpperLeft;
		RaceChooseTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("RaceChooseText", "Choose your course", RaceChooseTextPlane, new Color (1f,1f,1f,1f));
		GoTextPlane.textAnchor = TextAnchor.MiddleCenter;
		GoTextPlane.tPlane = InterfaceHelpers.InstantiateInterfaceText("GoText", "Go", GoTextPlane, new Color (1f,1f,1f,1f));
		TouchControl.InstantiateTouchControls();
		// Buttons are found by child name in the Buttons prefab, and a missing name leaves the
		// field null. The go button is the child named Background.
		PauseButtonTransform = ButtonsMeshesTransform.FindChild("Pause");
		ContinueButtonTransform = ButtonsMeshesTransform.FindChild("Continue");
		RepeatButtonTransform = ButtonsMeshesTransform.FindChild("Repeat");
		LeftButtonTransform = ButtonsMeshesTransform.FindChild("Left");
		RightButtonTransform = ButtonsMeshesTransform.FindChild("Right");
		HomeButtonTransform = ButtonsMeshesTransform.FindChild("Home");
		RacePlayButtonTransform = ButtonsMeshesTransform.FindChild("Race");
		GoButtonTransform = ButtonsMeshesTransform.FindChild("Background");
		TitleScreenTexture = Resources.Load("Textures/Interface/TitleScreen") as Texture2D;
		// The title plane gets its texture here. The info texture is only loaded, not put on any
		// plane.
		TitleScreenTransform = InterfaceHelpers.InstantiateInterfacePlane("TitleScreenPicture").transform;
		TitleScreenTransform.renderer.material.mainTexture = TitleScreenTexture;
		TitleScreenTransform.renderer.material.color = new Color (1f,1f,1f,1f);
		InfoScreenTexture = Resources.Load("Textures/Interface/InfoScreen") as Texture2D;
	}
	
	/// <summary>
	/// One batch per imposter class. Each name must match a material in
	/// Resources/Materials/Imposters, and the two grass batches take GrassColor1 and GrassColor2.
	/// </summary>
	private void BatchGameObjectsLods1(){
		BatchLods1("BushesLod1",Main.ImpostersClasses.Bush, BushesLodDistance);
		BatchLods1("Grass1Lod1",Main.ImpostersClasses.Grass1, GrassLodDistance, GrassColor1);
		BatchLods1("Grass2Lod1",Main.ImpostersClasses.Grass2, GrassLodDistance, GrassColor2);
		BatchLods1("SmallSavannaALod1",Main.ImpostersClasses.Tree1, TreesLodDistance);
		BatchLods1("SmallSavannaBLod1",Main.ImpostersClasses.Tree2, TreesLodDistance);
		BatchLods1("TreeAcaciaALod1",Main.ImpostersClasses.Tree3, TreesLodDistance);
		BatchLods1("TreeAcaciaBLod1",Main.ImpostersClasses.Tree4, TreesLodDistance);
		BatchLods1("ElephantLod1",Main.ImpostersClasses.Elephant, AnimalsLodDistance);
		BatchLods1("RhinocerosLod1",Main.ImpostersClasses.Rhinoceros, AnimalsLodDistance);
		BatchLods1("HippopotamusLod1",Main.ImpostersClasses.Hippopotamus, AnimalsLodDistance);
		BatchLods1("ZebraLod1",Main.ImpostersClasses.Zebra, AnimalsLodDistance);
		BatchLods1("GiraffeLod1",Main.ImpostersClasses.Giraffe, AnimalsLodDistance);
		BatchLods1("AntelopeLod1",Main.ImpostersClasses.Antelope, AnimalsLodDistance);
	}
	
	private void ShowChartboostAd(){
	}
	
	/// <summary>
	/// On Android, wraps the current activity in the ad plugin through JNI and loads section 1 or 2
	/// depending on m. Any other m creates the plugin and loads nothing.
	/// </summary>
	private void ShowLeadBoltAd(int m){
		if (PlatformAndroid){
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject plugin = new AndroidJavaObject("com.unity.wrapper.LeadBoltUnity", activity);
			if (m==1){
				plugin.Call("loadAd", new object[] { "LEADBOLT_SECTION_ID_1" });
			}else if (m==2){
				plugin.Call("loadAd", new object[] { "LEADBOLT_SECTION_ID_2" });
			}
		}
	}
	
	/// <summary>
	/// Makes four empty lines and their planes; InstantiateRace writes the text. Entry 1 gets a
	/// 1024 texture because it holds the longest sentence.
	/// </summary>
	private void InstantiateInstructionLines(){
		InstructionLine.Add("");
		InstructionLine.Add("");
		InstructionLine.Add("");
		InstructionLine.Add("");
		for (int i=0; i<InstructionLine.Count; i++){
			InstructionLineTextPlane.Add(new TextPlane());
			if (i == 1){
				InstructionLineTextPlane[i].tResolution = 1024;
			}else if (i == 0 || i == 2 || i == 3){
				InstructionLineTextPlane[i].tResolution = 768;
			}
			InstructionLineTextPlane[i].textAnchor = TextAnchor.MiddleCenter;
			InstructionLineTextPlane[i].tPlane = InterfaceHelpers.InstantiateInterfaceText("InstructionLine"+i.ToString(), InstructionLine[i], InstructionLineTextPlane[i], new Color (1f,1f,1f,1f));
			InstructionLineTextPlanePosition.Add(new Vector2(0f,0f));
		}
	}
	
	/// <summary>
	/// Works in place: any alpha of 2 or more becomes 255, and 0 or 1 stays. A blurred edge of
	/// alpha 40 turns fully opaque.
	/// </summary>
	private void SetColorsAlphaThreshold(Color32[] c){
		for (int i=0; i<c.Length; i++){
			if (c[i].a > 1) c[i].a = byte.MaxValue;
		}
	}
	
	/// <summary>
	/// Spawns a temporary copy of the prefab to read its combined renderer bounds. It takes the
	/// larger of the width and the BaseShadowK-stretched height, converts world units to shadow map
	/// pixels and truncates. Example: 10 units on a 1000-unit terrain with a 2048 map gives 20
	/// pixels.
	/// </summary>
	private int GetShadowObjectTextureWidth(GameObject g){
		Transform t = ((GameObject)Instantiate(g)).transform;
		Vector3 v = Helpers.GetSummaryBoundsOfAllObjectRenderers(t,true).size;
		float x = v.x;
		float y = v.y*BaseShadowK;
		float s = (x > y)?x:y;
		int r = (int)(s/TerrainSize*ShadowMapResolution);
		Destroy(t.gameObject);
		return r;
	}
	
	/// <summary>
	/// Blurs, hardens, uploads and compresses the stamped pixels. It then clears the stamps, their
	/// widths and ShadowMapColors, so nothing can be stamped after this call.
	/// </summary>
	private void GenerateShadowMap(){
		ShadowMapColors = TextureHelpers.BlurColors(ShadowMapColors, ShadowMap.width, 4, true);
		SetColorsAlphaThreshold(ShadowMapColors);
		ShadowMap.SetPixels32(ShadowMapColors);
		ShadowMap.Apply();
		ShadowMap.wrapMode = TextureWrapMode.Clamp;
		ShadowMap.filterMode = FilterMode.Trilinear;
		ShadowMap.Compress(false);
		TreeShadowColors.Clear();
		BushShadowColors.Clear();
		AnimalShadowColors.Clear();
		ShadowMapColors = null;
		TreeShadowTextureShadowWidth.Clear();
		BushShadowTextureShadowWidth.Clear();
		AnimalShadowTextureShadowWidth.Clear();
	}
	
	/// <summary>
	/// Creation order sets the Car indexes: car 0 first, then opponents from hardest to easiest
	/// speed. SetOpponentCarsCount turns cars on from index 1 upward, so with fewer opponents the
	/// easier cars are the ones left out.
	/// </summary>
	private void InstantiateCars(){
		InstantiateCar("Car1", CarMaterial[0], null, true, 0f);
		InstantiateCar("Car2", CarOpponentsMaterial[0], CarOpponentsLod1Material[0], false, CarHardSpeed);
		InstantiateCar("Car3", CarOpponentsMaterial[1], CarOpponentsLod1Material[1], false, CarRatherHardSpeed);
		InstantiateCar("Car4", CarOpponentsMaterial[2], CarOpponentsLod1Material[2], false, CarMediumSpeed);
		InstantiateCar("Car5", CarOpponentsMaterial[3], CarOpponentsLod1Material[3], false, CarRatherMediumSpeed);
		InstantiateCar("Car6", CarOpponentsMaterial[4], CarOpponentsLod1Material[4], false, CarRatherEasySpeed);
		InstantiateCar("Car7", CarOpponentsMaterial[5], CarOpponentsLod1Material[5], false, CarEasySpeed);
	}
	
	/// <summary>
	/// Only cars with cExternalInput are touched. Those with index up to OpponentCarsCount get a,
	/// and the rest are turned off.
	/// </summary>
	private void SetOpponentsCarsActiveness(bool a){
		for(int i=0; i<Car.Count; i++){
			if (Car[i].cExternalInput){
				if (i <= OpponentCarsCount){
					Car[i].cTransform.gameObject.SetActive(a);
				}else{
					Car[i].cTransform.gameObject.SetActive(false);
				}
			}
		}
	}
	#endregion
}
