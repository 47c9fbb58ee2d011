/*
 * Start builds the scene once, and the other methods run the race each frame. Random is seeded
 * with Seed before any Random-driven step. Start then loads records and level, measures and scales
 * the shadow stamps, places the world objects and bakes the shadow map. After that it creates the
 * cars, sounds, camera, interface and boundaries, in an order where later steps read fields set
 * earlier. UpdateCarInput moves each car along the checkpoints, keeps one tree and one animal
 * collider at the nearest object in the car's 3x3 sectors, and UpdateRaceFinishEffect saves
 * records and raises the level.
 */
using UnityEngine;
using System.Collections.Generic;


public partial class Main: MonoBehaviour {


	
	// START 
	void Start () {

		UpdatePlatformVariables ();

		// random
		Random.seed = Seed;

		ShadersLoad ();

		InstantiateInterfaceCamera ();

		// One shared unit quad for interface planes, rotated once here.
		InterfacePlaneMesh = Helpers.InstantiatePlaneMesh (1.0f, 1.0f, 2);
		Helpers.RotateMesh (InterfacePlaneMesh, Quaternion.Euler (new Vector3 (-90.0f, 0.0f, 180.0f)));
		
		SymbolsLoad ();

		LoadTextBaseTextures ();

		InstantiateInstructionLines ();

		
		// Saved best times are used only if there is one per seed. Otherwise every track is set to
		// Infinity, meaning no record, and the new array is saved.
		if (PlayerPrefs.HasKey (PlayerTimeKey) && PlayerPrefsX.GetFloatArray(PlayerTimeKey).Length == SeedsCount) {
			PlayerTime = PlayerPrefsX.GetFloatArray(PlayerTimeKey);
		}
		else {
			for (int i = 0; i < PlayerTime.Length; i++) {
				PlayerTime[i] = Mathf.Infinity;
			}

			SetPlayerTimeArray();
		}

		// SetLevel clamps the saved level into range and writes it back.
		if (PlayerPrefs.HasKey (LevelKey)) {
			Level = PlayerPrefs.GetInt (LevelKey);

			SetLevel(Level);
		}
		else {
			SetLevel(0);
		}

		// Both values are derived from Level, so they must come after SetLevel.
		UpdateTurboBoostCountFactor();

		UpdateOpponentCarsCount();

		Screen.showCursor = false;

		DiagonalK = Mathf.Sqrt (2.0f);
		Camera.main.farClipPlane = TerrainSize * 3.0f;

		// Must come before InstantiateSunLight, whose culling mask reads InterfaceLayerMask.
		TerrainLayerMask = LayerMask.NameToLayer ("Terrain");
		InterfaceLayerMask = LayerMask.NameToLayer("Interface");

		
		
		InstantiateSunLight ();

		ShadowMaterial = Resources.Load("Materials/Shadows/Car_Shadow") as Material;


		TreeMesh.Add (Resources.Load ("Prefabs/Imposters/SmallSavannaA_Imposter") as GameObject);
		TreeMesh.Add (Resources.Load ("Prefabs/Imposters/SmallSavannaB_Imposter") as GameObject);
		TreeMesh.Add (Resources.Load ("Prefabs/Imposters/TreeAcaciaA_Imposter") as GameObject);
		TreeMesh.Add (Resources.Load ("Prefabs/Imposters/TreeAcaciaB_Imposter") as GameObject);
		// For each tree type, copies the shadow texture, measures the prefab's width in map pixels
		// and rescales the copy's top mip to that square size. The texture is treated as square.
		// The stamps and widths wait in parallel lists until GenerateShadowMap clears them.
		for (int i = 0; i < TreeMesh.Count; i++) {
			TreeShadowMaterial.Add (Resources.Load ("Materials/Shadows/Tree"+(i+1)+"_Shadow") as Material);
			Texture2D tempTexture = Object.Instantiate(TreeShadowMaterial[i].mainTexture)  as Texture2D;
			int widthToUse = GetShadowObjectTextureWidth(TreeMesh[i]);
			TreeShadowTextureShadowWidth.Add(widthToUse);
			Color32[] tempColors = TextureHelpers.ScaleColors(tempTexture.GetPixels32(0),tempTexture.width,tempTexture.width,widthToUse,widthToUse);
			TreeShadowColors.Add(tempColors);
		}

		BushMesh.Add (Resources.Load ("Prefabs/Imposters/Bush_Imposter") as GameObject);
		BushShadowMaterial = Resources.Load("Materials/Shadows/Bush_Shadow") as Material;
		Texture2D tempTextureBush = Object.Instantiate(BushShadowMaterial.mainTexture)  as Texture2D;
		int newWidthBush = GetShadowObjectTextureWidth(BushMesh[0]);
		BushShadowTextureShadowWidth.Add(newWidthBush);
		Color32[] newColorsBush = TextureHelpers.ScaleColors(tempTextureBush.GetPixels32(0),tempTextureBush.width,tempTextureBush.width,newWidthBush,newWidthBush);
		BushShadowColors.Add(newColorsBush);


		AnimalMesh.Add (Resources.Load ("Prefabs/Imposters/Elephant_Imposter") as GameObject);
		AnimalMesh.Add (Resources.Load ("Prefabs/Imposters/Rhinoceros_Imposter") as GameObject);
		AnimalMesh.Add (Resources.Load ("Prefabs/Imposters/Hippopotamus_Imposter") as GameObject);
		AnimalMesh.Add (Resources.Load ("Prefabs/Imposters/Zebra_Imposter") as GameObject);
		AnimalMesh.Add (Resources.Load ("Prefabs/Imposters/Giraffe_Imposter") as GameObject);
		AnimalMesh.Add (Resources.Load ("Prefabs/Imposters/Antelope_Imposter") as GameObject);
		for (int i = 0; i < AnimalMesh.Count; i++) {
			AnimalShadowMaterial.Add (Resources.Load ("Materials/Shadows/Animals/Animal"+(i+1)+"_Shadow") as Material);
			Texture2D tempTexture = Object.Instantiate(AnimalShadowMaterial[i].mainTexture)  as Texture2D;
			int widthToUse = GetShadowObjectTextureWidth(AnimalMesh[i]);
			AnimalShadowTextureShadowWidth.Add(widthToUse);
			Color32[] tempColors = TextureHelpers.ScaleColors(tempTexture.GetPixels32(0),tempTexture.width,tempTexture.width,widthToUse,widthToUse);
			AnimalShadowColors.Add(tempColors);
		}

		SkyTransform = (Object.Instantiate(Resources.Load("Prefabs/SkyboxMesh"))as GameObject).transform;
		// Four terrain widths across; UpdateSky keeps it centred on the camera.
		SkyTransform.localScale = new Vector3(1,1,1)*TerrainSize*4;

		
		ShowLeadBoltAd (1);

		
		// Starts transparent. Its pixels stay in ShadowMapColors until GenerateShadowMap, which
		// runs after trees, bushes and animals are placed.
		ShadowMap = TextureHelpers.InstantiateTextureColorFilled (ShadowMapResolution, TextureFormat.Alpha8, new Color32 (0, 0, 0, 0));
		ShadowMapColors = ShadowMap.GetPixels32 ();


		Background = (Object.Instantiate(Resources.Load("Prefabs/Background"))as GameObject).transform;

		
		InstantiateTerrain ();


		Branch = Resources.Load("Prefabs/Branch") as GameObject;
		InstantiateTrees ();

		
		InstantiateBushes();

		
		InstantiateAnimals ();

		
		BaseCarPrefab = Resources.Load("Prefabs/BaseCar") as GameObject;
		BaseCarBodyMesh = (Resources.Load("Meshes/Cars/BaseCarBody") as GameObject).GetComponent<MeshFilter>().sharedMesh;
		BaseCarBodyColliderMesh = (Resources.Load("Meshes/Cars/BaseCarBodyCollider") as GameObject).GetComponent<MeshFilter>().sharedMesh;
		CarWheelPrefab = Resources.Load("Prefabs/CarWheel") as GameObject;
		CarImposter = Resources.Load("Prefabs/Imposters/Car_Imposter") as GameObject;
		// For each opponent slot i, CarMaterial collects Car1 onward, opponent bodies use Car7
		// onward and their imposters Car2 onward.
		for (int i = 0; i < CarOpponentsMaterial.Length; i++) {
			CarMaterial.Add (Resources.Load("Materials/Cars/Car"+(i+1)) as Material);
			CarMaterial[i].SetFloat("_TerrainSize",TerrainSize);
			CarMaterial[i].color = new Color(1.0f,1.0f,1.0f,1.0f);
			CarOpponentsMaterial[i] = Resources.Load("Materials/Cars/Car"+(i+7)) as Material;
			CarOpponentsMaterial[i].SetFloat("_TerrainSize",TerrainSize);
			CarOpponentsLod1Material[i] = Resources.Load("Materials/Imposters/Car"+(i+2)+"_Imposter") as Material;
		}
		CheckPointMaterial = Resources.Load("Materials/CheckPoint") as Material;
		CheckPointMaterial.color = new Color(1.0f,1.0f,1.0f,0.5f);


		// Runs after the world objects are placed and before any material below receives
		// ShadowMap.
		GenerateShadowMap ();

		
		SoundsLoad ();

		
		InstantiateCars ();

		// Sets how far back InstantiateRace may start the player: a quarter of the half terrain,
		// minus the offset and 1.5 car lengths. Example: 500 half size, 50 offset and a 4-unit car
		// give (500-50-6)*0.25 = 111.
		MaxCarOffset = (TerrainSizeHalf - TerrainOffset - Car0OriginalBounds.size.z * 1.5f) * 0.25f;

		GrassMaterial = Resources.Load("Materials/Grass") as Material;
		GrassMaterial.SetFloat("_TerrainSize",TerrainSize);
		GrassMaterial.SetTexture("_ShadowMap",ShadowMap);
		for (int i = 0; i < CarMaterial.Count; i++) {
			CarMaterial[i].SetTexture("_ShadowMap",ShadowMap);
		}
		for (int i = 0; i < CarOpponentsMaterial.Length; i++) {
			CarOpponentsMaterial[i].SetTexture("_ShadowMap",ShadowMap);
		}

		InstantiateGrass();


		MusicLoad ();

		
		// Each effect has its own AudioSource on the camera, so one effect does not restart
		// another.
		TurboBoostSoundSource = Camera.main.gameObject.AddComponent<AudioSource>();
		TurboBoostSoundSource.playOnAwake = false;
		TurboBoostSoundSource.volume = SoundEffectsVolume;
		TurboBoostSoundSource.clip = Resources.Load("Sounds/CarTurbo") as AudioClip;

		
		BushSoundSource = Camera.main.gameObject.AddComponent<AudioSource>();
		BushSoundSource.playOnAwake = false;
		BushSoundSource.volume = SoundEffectsVolume;
		BushSoundSource.clip = Resources.Load("Sounds/BushRustle") as AudioClip;

		
		ButtonSoundSource = Camera.main.gameObject.AddComponent<AudioSource>();
		ButtonSoundSource.playOnAwake = false;
		ButtonSoundSource.volume = SoundEffectsVolume;
		ButtonSound[0] = Resources.Load("Sounds/Button1") as AudioClip;
		ButtonSound[1] = Resources.Load("Sounds/Button2") as AudioClip;

		
		CarImpactSoundSource = Camera.main.gameObject.AddComponent<AudioSource>();
		CarImpactSoundSource.playOnAwake = false;
		CarImpactSoundSource.volume = SoundEffectsVolume;
		CarImpactSoundSource.clip = Resources.Load("Sounds/CarImpact") as AudioClip;

		
		// Its clip is set at each checkpoint pickup.
		CheckPointSoundSource = Camera.main.gameObject.AddComponent<AudioSource>();
		CheckPointSoundSource.playOnAwake = false;
		CheckPointSoundSource.volume = SoundEffectsVolume;


		SetupCamera ();


		UpdateResolutionAspect ();


		InstantiateInterface ();

		

		RaceSplineMaterial = Resources.Load ("Materials/RaceSpline") as Material;
		RaceSplineThickness = Car0OriginalBounds.size.x;

		// Needs the cars and the camera. It parks car 0 at the origin and hides the opponents.
		SetCarToMainMenu (true);
		
		Skidmarks = (Object.Instantiate(Resources.Load("Prefabs/Skidmarks"))as GameObject).transform;
		
		InstantiateLocationLimitPlanes ();


		BatchGameObjectsLods1 ();

		Resources.UnloadUnusedAssets ();
	}

    /// <summary>
    /// Turns on the first cc cars after car 0, turns off the rest and stores cc. Car 0 is never
    /// touched.
    /// </summary>
    private void SetOpponentCarsCount(int cc) {
		int num = 0;
		for (int i = 1; i < Car.Count; i++) {
			if (num < cc) {
				num += 1;
				Car[i].cTransform.gameObject.SetActive(true);
			}
			else {
				Car[i].cTransform.gameObject.SetActive(false);
			}
		}
		OpponentCarsCount = cc;
	}

	/// <summary>
	/// With m true, puts car 0 at the origin on the terrain, aims the camera at it, turns its body
	/// white to clear any turbo tint, and hides the opponents. With m false, the opponents are
	/// shown.
	/// </summary>
	private void SetCarToMainMenu(bool m = true) {

		if (m) {
			// position
			SetTransformOnTerrain(Car[0].cTransform, new Vector3(0.0f,0.0f,0.0f), Car0OriginalBounds.size.y,true,true, Car0OriginalBounds);
			// camera
			SetCameraToCar(0);
			// color
			Car[0].CarBody.renderer.sharedMaterial.color = new Color(1.0f,1.0f,1.0f,1.0f);
		}

		UpdateObjectsFlatteningOfCar (0);
		UpdateImposters ();

		SetOpponentsCarsActiveness (!m);
	}

	/// <summary>
	/// Near the camera, or always when DistanceCheck is false, the shadow turns to the car's yaw.
	/// Each vertex then goes to world space, takes the terrain height plus ShadowOffsetY, and comes
	/// back to local space. Far shadows keep their last shape, but every call moves the shadow to
	/// the car.
	/// </summary>
	private void UpdateCarShadow(int CarNumber, bool DistanceCheck = true) {
		if ((DistanceCheck && Vector3.Distance(Camera.main.transform.position,Car[CarNumber].cTransform.position) < CarShadowLodDistance) || !DistanceCheck) {
			if (Car[CarNumber].cTransform.gameObject.activeSelf) {
				Car[CarNumber].shadow.eulerAngles = new Vector3(0.0f,Car[CarNumber].cTransform.eulerAngles.y,0.0f);
				for (int j = 0; j < Car[CarNumber].shadowMeshVertices.Length; j++) {
					Car[CarNumber].shadowMeshVertices[j] = Car[CarNumber].shadow.InverseTransformPoint(GetVector3WithTerrainHeight(Car[CarNumber].shadow.TransformPoint(Car[CarNumber].shadowMeshVertices[j]),ShadowOffsetY));
				}
				Car[CarNumber].shadowMesh.MarkDynamic();
				Car[CarNumber].shadowMesh.vertices = Car[CarNumber].shadowMeshVertices;
			}
		}
		Car[CarNumber].shadow.position = Car [CarNumber].cTransform.position + new Vector3 (ShadowOffsetXZ, 0.0f, ShadowOffsetXZ);
	}

	/// <summary>
	/// Checks whether sn is the car's sector or one of its eight neighbours. Edges are clamped, so
	/// there neighbours repeat a row or column. Example: with resolution 8 and the car at x 2, z 1,
	/// squares 1-3, 9-11 and 17-19 match.
	/// </summary>
	public static bool IsSquareOfCar(int sn, int CarNumber) {
		int currentX = GetSquareXNumber(CarSquareNumber[CarNumber]);
		int currentZ = GetSquareZNumber(CarSquareNumber[CarNumber]);

		int max = SectorsResolution-1;
		
		int xP = Mathf.Clamp (currentX - 1,0,max);
		int xN = Mathf.Clamp (currentX + 1,0,max);
		int zP = Mathf.Clamp (currentZ - 1,0,max);
		int zN = Mathf.Clamp (currentZ + 1,0,max);
		
		int RowStart = currentZ * SectorsResolution;
		int RowStartZP = zP * SectorsResolution;
		int RowStartZN = zN * SectorsResolution;
		
		int CurrentSquareNumber = RowStart + xP;
		int CurrentSquareNumber2 = RowStart + xN;
		int CurrentSquareNumber3 = RowStartZP + currentX;
		int CurrentSquareNumber4 = RowStartZN + currentX;
		int CurrentSquareNumber5 = RowStartZP + xP;
		int CurrentSquareNumber6 = RowStartZP + xN;
		int CurrentSquareNumber7 = RowStartZN + xP;
		int CurrentSquareNumber8 = RowStartZN + xN;
		
		return sn == CarSquareNumber[CarNumber] || sn == CurrentSquareNumber || sn == CurrentSquareNumber2 || sn == CurrentSquareNumber3 || sn == CurrentSquareNumber4 || sn == CurrentSquareNumber5 || sn == CurrentSquareNumber6 || sn == CurrentSquareNumber7 || sn == CurrentSquareNumber8;
	}

	/// <summary>
	/// Caches the nearby tree indexes so UpdateTreeCollider does not scan every tree.
	/// </summary>
	private void UpdateTreesNumbersListInCarSquares(int CarNumber) {
		TreesNumbersInCarSquares[CarNumber] = Helpers.FindAllIndex<BatchElementClass>(Trees, element => IsSquareOfCar(element.SquareNumber, CarNumber));
	}

	/// <summary>
	/// Finds the nearest cached tree; with &lt;= a later index wins a tie. The collider moves and
	/// takes that type's bark mesh only when LastNotEqualCurrent reports a new nearest index. An
	/// empty cache leaves it where it was.
	/// </summary>
	private void UpdateTreeCollider(int CarNumber) {
		float minDistance = Mathf.Infinity;
		int minIndex = -1;
		for (int i = 0; i < TreesNumbersInCarSquares[CarNumber].Count; i++) {
			int curIndex = TreesNumbersInCarSquares[CarNumber][i];
			float curDistance = Vector3.Distance(Car[CarNumber].cTransform.position, Trees[curIndex].tTransform.position);
			if (curDistance <= minDistance) {
				minDistance = curDistance;
				minIndex = curIndex;
			}
		}
		if (minIndex != -1 && Helpers.LastNotEqualCurrent<int>(ref Car[CarNumber].lastNearestTreeNumber,minIndex)) {
			Car[CarNumber].TreeCollider.position = Trees[minIndex].tTransform.position;
			Car[CarNumber].TreeCollider.rotation = Trees[minIndex].tTransform.FindChild("Bark").rotation;
			Car[CarNumber].TreeMeshCollider.sharedMesh = TreeBarkMesh[Trees[minIndex].tTypeNumber];
		}
	}

	/// <summary>
	/// The rustle plays only when BushRustle turns true, not while it stays true. LastBushRustle is
	/// one shared field, not one per car.
	/// </summary>
	private void UpdateBush(int CarNumber) {
		float minDistance = Mathf.Infinity;
		int minIndex = -1;
		for (int i = 0; i < BushesNumbersInCarSquares[CarNumber].Count; i++) {
			int curIndex = BushesNumbersInCarSquares[CarNumber][i];
			float curDistance = Vector3.Distance(Car[CarNumber].cTransform.position, Bushes[curIndex].tTransform.position);
			if (curDistance <= minDistance) {
				minDistance = curDistance;
				minIndex = curIndex;
			}
		}
		if (minIndex != -1) {
			BushRustle = Vector3.Distance(Car[CarNumber].cTransform.position, Bushes[minIndex].tTransform.position) <= BushWidthK;
			if (Helpers.LastNotEqualCurrent<bool>(ref LastBushRustle,BushRustle) && BushRustle) {
				BushSoundSource.Play();
			}
		}
	}

	private void UpdateAnimalsNumbersListInCarSquares(int CarNumber) {
		AnimalsNumbersInCarSquares[CarNumber] = Helpers.FindAllIndex<BatchElementClass>(Animals, element => IsSquareOfCar(element.SquareNumber, CarNumber));
	}

	private void UpdateBushesNumbersListInCarSquares(int CarNumber) {
		BushesNumbersInCarSquares[CarNumber] = Helpers.FindAllIndex<BatchElementClass>(Bushes, element => IsSquareOfCar(element.SquareNumber, CarNumber));
	}

	/// <summary>
	/// The mesh is chosen only when the nearest animal changes. It gets the type's collider mesh at
	/// half AnimalsLodDistance or more, and none when closer.
	/// </summary>
	private void UpdateAnimalCollider(int CarNumber) {
		float minDistance = Mathf.Infinity;
		int minIndex = -1;
		for (int i = 0; i < AnimalsNumbersInCarSquares[CarNumber].Count; i++) {
			int curIndex = AnimalsNumbersInCarSquares[CarNumber][i];
			float curDistance = Vector3.Distance(Car[CarNumber].cTransform.position, Animals[curIndex].tTransform.position);
			if (curDistance <= minDistance) {
				minDistance = curDistance;
				minIndex = curIndex;
			}
		}
		if (minIndex != -1 && Helpers.LastNotEqualCurrent<int>(ref Car[CarNumber].lastNearestAnimalNumber, minIndex)) {
			Car[CarNumber].AnimalCollider.position = Animals[minIndex].tTransform.position;
			Car[CarNumber].AnimalCollider.rotation = Animals[minIndex].tTransform.rotation;
			if (minDistance >= AnimalsLodDistance * 0.5f) {
				Car[CarNumber].AnimalMeshCollider.sharedMesh = AnimalColliderMesh[Animals[minIndex].tTypeNumber];
			}
			else {
				Car[CarNumber].AnimalMeshCollider.sharedMesh = null;
			}
		}
	}

	/// <summary>
	/// Vertices come in groups of four, and CurrentRoadPoint is the group of the next checkpoint.
	/// Groups more than 32 vertices (eight points) away turn transparent. Example: checkpoint 10
	/// keeps points 2 to 18 visible; -1 keeps points 0 to 7.
	/// </summary>
	public static void HideFarRaceSplineVertices(int CarNumber) {
		int CurrentRoadPoint = Car[CarNumber].CarNextCheckPoint * 4;
		
		// shapes
		for (int i = 0; i < RaceSplineVertices.Count; i+=4) {
			// hide far
			bool needHide = Mathf.Abs(i - CurrentRoadPoint) > 32;
			// vertices
			if (needHide) {
				for (int j = 0; j < 4; j++) {
					int CurrentVertexNumber = i+j;
					// hide
					RaceSplineColors[CurrentVertexNumber] = new Color32(0,0,0,0);
				}
			}
			else {
				for (int j = 0; j < 4; j++) {
					int CurrentVertexNumber = i+j;
					// make visible
					RaceSplineColors[CurrentVertexNumber] = new Color32(255,255,255,255);
				}
			}
		}
		
		RaceSplineTrailRenderer.mesh.MarkDynamic ();
		RaceSplineTrailRenderer.mesh.colors32 = RaceSplineColors.ToArray ();
	}

	/// <summary>
	/// 125.7 gives 5. GetMinutes then gives (125.7-5)/60, truncated to 2.
	/// </summary>
	private int GetSeconds(float Seconds) {
		return (int)(Seconds % 60);
	}

	private int GetMinutes(float Seconds) {
		return (int)((Seconds-GetSeconds(Seconds)) / 60);
	}

	/// <summary>
	/// Bubble-sorts checkpoint counts high to low, moving car numbers along with them, and returns
	/// CarNumber's 1-based place. Only a strictly smaller count swaps, so ties keep the lower car
	/// number first. Example: counts 3, 5, 3 give the order 1, 0, 2, so car 0 is second.
	/// </summary>
	private int GetCarPlace(int CarNumber) {
		// get cars passed checkpoints counts
		List<int> cpc = new List<int>();
		for (int i = 0; i < Car.Count; i++) {
			cpc.Add(Car[i].CarPassedCheckPointsCount);
		}
		List<int> carn = new List<int>();
		for (int i = 0; i < Car.Count; i++) {
			carn.Add (i);	
		}
		// sort
		int tempCount = -1;
		int tempCarNumber = -1;
		for (int i = 0; i < cpc.Count; i++) {
			for (int j = 0; j < cpc.Count-1; j++) {
				if (cpc[j] < cpc[j+1]) {
					tempCount = cpc[j+1];
					tempCarNumber = carn[j+1];
					cpc[j+1] = cpc[j];
					carn[j+1] = carn[j];
					cpc[j] = tempCount;
					carn[j] = tempCarNumber;
				}
			}
		}
		// get car index
		return (carn.FindIndex(element => element == CarNumber) + 1);
	}

	private void SetLevel(int l) {
		Level = Mathf.Clamp (l,0,LevelsCount-1);
		PlayerPrefs.SetInt (LevelKey, Level);
	}

	/// <summary>
	/// Resuming restores the velocities saved at the last pause.
	/// </summary>
	private void PauseCar(bool p) {
		if (p) {
			Car0VelocityBeforePause = Car[0].cRigidbody.velocity;
			Car0AngularVelocityBeforePause = Car[0].cRigidbody.angularVelocity;
		}
		Car[0].cRigidbody.isKinematic = p;
		if (!p) {
			Car[0].cRigidbody.velocity = Car0VelocityBeforePause;
			Car[0].cRigidbody.angularVelocity = Car0AngularVelocityBeforePause;
		}
	}

	private void UpdateTurboBoostCountFactor() {
		TurboBoostCountFactor = GetLevelK ();
	}

	private void UpdateOpponentCarsCount() {
		// Example: level 0 races 6 opponents, level 5 races 1, and level 6 races 6 again.
		OpponentCarsCount =  6 - Level % 6;
		SetOpponentCarsCount(OpponentCarsCount);
	}

	private void SetPlayerTimeArray() {
		PlayerPrefsX.SetFloatArray (PlayerTimeKey, PlayerTime);
	}


	/// <summary>
	/// Applies only on RaceFinish. It holds car 0 on full brake and saves the time when it beats
	/// the record; a first finish always beats Infinity. It then raises the level unless this is
	/// the last one and refreshes the derived values.
	/// </summary>
	private void UpdateRaceFinishEffect() {
		if (CurrentScreen == MenuScreens.RaceFinish) {

			Car [0].cControl.steerInput = 0.0f;
			Car [0].cControl.motorInput = 0.0f;
			Car [0].cControl.brakeInput = 1.0f;

			// time
			FinishTextLine[2] = "Your time was "+GetSecondsFormattedString(CarPassedSeconds);
			InterfaceHelpers.UpdateInterfaceTextTexture(FinishTextLineTextPlane[2],FinishTextLine[2],new Color(1.0f,1.0f,1.0f,1.0f));

			bool NeedRecordUpdate = CarPassedSeconds < PlayerTime[Seed];
			if (NeedRecordUpdate) {
				PlayerTime[Seed] = CarPassedSeconds;
				SetPlayerTimeArray();
				NewRecordDone = true;
			}
			ShowBestPlayerTime(NeedRecordUpdate);

			// level
			if (Level < LevelsCount-1) {
				SetLevel(Level+1);
			}
			UpdateTurboBoostCountFactor();
			UpdateOpponentCarsCount();
			FinishTextLine[1] = (Level < LevelsCount-1 ? "You are now a Level " : "You are a Level ")+(Level+1)+" Driver";
			InterfaceHelpers.UpdateInterfaceTextTexture(FinishTextLineTextPlane[1],FinishTextLine[1],new Color(1.0f,1.0f,1.0f,1.0f));
		}
	}

	/// <summary>
	/// Example: with 20 checkpoints and a level fraction of 0.5, boosts begin at 10. At fraction 0
	/// every checkpoint qualifies.
	/// </summary>
	private bool IsCheckpointNumberTurboBoosted(int CheckPointNumber) {
		return CheckPointNumber >= CheckPointsCount*TurboBoostCountFactor;
	}

	/// <summary>
	/// Only cars without cExternalInput that have passed at least one checkpoint are boosted.
	/// UpdateCar ends the boost.
	/// </summary>
	private void SetTurboBoostOnCar(int CarNumber) {
		if (Car[CarNumber].CarPassedCheckPointsCount > 0 && !Car[CarNumber].cExternalInput) {
			Car[CarNumber].TurboBoost = TurboBoostMultiplier;
			Car[CarNumber].CarBody.renderer.sharedMaterial.color = CheckPointMaterial.color * 2.0f;
			TurboBoostSoundSource.Play ();
		}
	}

	/// <summary>
	/// Opponents are moved by their transform straight at the next checkpoint. The other car only
	/// receives values on its cControl.
	/// </summary>
	private void UpdateCarInput(int CarNumber) {
		if (Car [CarNumber].cTransform.gameObject.activeSelf) {
			
			if (Car[CarNumber].cExternalInput) {
				
				// NEXT CHECK POINT
				if (Car[CarNumber].CarNextCheckPoint == -1 || Vector3.Distance(Car[CarNumber].cTransform.position,RaceSplineMiddlePoints[Car[CarNumber].CarNextCheckPoint]) < CarCheckPointDistance) {
					int NextCheckPoint = GetNextRaceSplinePoint(CarNumber,CheckpointsApproximityStep);
					Car[CarNumber].CarPassedCheckPointsCount++;
					// turbo boost check
					if (IsCheckpointNumberTurboBoosted(Car[CarNumber].CarPassedCheckPointsCount)) {
						SetTurboBoostOnCar(CarNumber);
					}
					Car [CarNumber].CarNextCheckPoint = NextCheckPoint;
					
					Vector3 CurrentTarget = RaceSplineMiddlePoints[Car[CarNumber].CarNextCheckPoint];
					Car[CarNumber].CarNextRaceHeightedSplinePoint = GetVector3WithTerrainHeight(
						CurrentTarget,
						Car0OriginalBounds.size.y * 0.5f
					);
				}
				
				// moving and position height
				float CarEasySpeedFactor = 3.0f;
				// An opponent moves while it is within CarWaitDistance*(1+IndividualK) of car 0 or
				// has not passed car 0's checkpoints; otherwise it waits. Example: 0.2 above
				// CarEasySpeed gives 1.6 times CarWaitDistance.
				float IndividualK = (Car[CarNumber].TheSpeed - CarEasySpeed) * CarEasySpeedFactor;
				if (Vector3.Distance(Car[0].cTransform.position,Car[CarNumber].cTransform.position) < CarWaitDistance * (1.0f+IndividualK) || Car[CarNumber].CarPassedCheckPointsCount <= Car[0].CarPassedCheckPointsCount) {
					// moving
					Quaternion q = Quaternion.LookRotation(Car[CarNumber].CarNextRaceHeightedSplinePoint - Car[CarNumber].cTransform.position);
					q = Quaternion.Euler(new Vector3(0.0f,q.eulerAngles.y,0.0f));
					Car[CarNumber].cTransform.rotation = Quaternion.Lerp(Car[CarNumber].cTransform.rotation, q, 10.0f * Time.deltaTime);
					float MaxSpeed = Car[0].cControl.baseSpeed*Car[CarNumber].TheSpeed*Car[CarNumber].TurboBoost;
					float NeededSpeed = MaxSpeed * Car[0].cControl.motorForceFactor;
					// Speed eases toward its target by NeededSpeed*dt/5, and height eases toward
					// terrain plus half the car height.
					Car[CarNumber].Speed = Helpers.SlowlySetBase(Car[CarNumber].Speed,NeededSpeed,NeededSpeed * Time.deltaTime / 5.0f);
					Car[CarNumber].CarTargetPositionY = Helpers.SlowlySetBase(Car[CarNumber].CarTargetPositionY,GetTerrainHeightAtPoint(Car[CarNumber].cTransform.position) + Car0OriginalBounds.size.y * 0.5f, Car[CarNumber].Speed * Time.deltaTime);
					Car[CarNumber].cTransform.position = Vector3.MoveTowards(new Vector3(Car[CarNumber].cTransform.position.x,Car[CarNumber].CarTargetPositionY,Car[CarNumber].cTransform.position.z), Car[CarNumber].CarNextRaceHeightedSplinePoint, Car[CarNumber].Speed * Time.deltaTime);
				}
				
			}// if external input is turned on
			else {
				// car dir
				if (Car[CarNumber].CarNextCheckPoint == -1 || Vector3.Distance(Car[CarNumber].cTransform.position,RaceSplineMiddlePoints[Car[CarNumber].CarNextCheckPoint]) < CarCheckPointDistance) {
					// next
					int NextCheckPoint = GetNextRaceSplinePoint(CarNumber,CheckpointsApproximityStep);
					// change the turbo boost state
					if (IsCheckpointNumberTurboBoosted(Car[CarNumber].CarPassedCheckPointsCount-1)) { // skipped state
						SetTurboBoostOnCar(CarNumber);
					}
					// check if current
					if (IsCheckpointNumberTurboBoosted(Car[CarNumber].CarPassedCheckPointsCount)) {
						// make change
						CheckPointMaterial.color = new Color(0.5f,0.75f,1.0f,0.5f);
					}
					else {
						CheckPointMaterial.color = new Color(1.0f,1.0f,1.0f,0.5f);
					}
					Car[CarNumber].CarPassedCheckPointsCount++;
					// length sum
					if (Car[CarNumber].CarNextCheckPoint != -1) {
						// Adds the spline gap between the old and new targets, except at the first
						// pickup, when there is no old target.
						Car[CarNumber].CarPassedCheckPointsLength += Vector3.Distance(RaceSplineMiddlePoints[Car[CarNumber].CarNextCheckPoint],RaceSplineMiddlePoints[NextCheckPoint]);
					}
					Car[CarNumber].CarNextCheckPoint = NextCheckPoint;
					// sound
					if (Car[CarNumber].CarPassedCheckPointsCount > 0 ) {
						// The first pickup only raises the count from -1 to 0, so it makes no
						// sound.
						CheckPointSoundSource.clip = CheckPointSound;
						CheckPointSoundSource.Play ();
					}
					HideFarRaceSplineVertices (CarNumber);
					Car[CarNumber].CarNextCheckPointTransform.position = RaceSplineMiddlePoints[NextCheckPoint];
				}
				
				// player input
				Vector3 InputData = GetCarInputData ();
				float xv = InputData.x;
				float zv = InputData.y;
				float sv = InputData.z;
				float motorInput = 0.0f;
				float brakeInput = 0.0f;
				// Input x steers, y drives forward and z reverses. The gear follows whichever
				// passes GEARSPEEDMIN, forward first. Full brake applies when both are zero.
				if(zv > GEARSPEEDMIN){
					Car[CarNumber].cControl.gearInput = 1;
				}
				else if(sv > GEARSPEEDMIN){
					Car[CarNumber].cControl.gearInput = -1;
				}
				else{
					Car[CarNumber].cControl.gearInput = 0;
				}
				if (zv == 0.0f && sv == 0.0f) {
					brakeInput = 1.0f;
				}
				if (zv > 0.0f) {
					motorInput = zv;
				}
				else if (sv > 0.0f) {
					motorInput = sv;
				}
				Car[CarNumber].cControl.steerInput = xv;
				Car[CarNumber].cControl.motorInput = motorInput;
				Car[CarNumber].cControl.brakeInput = brakeInput;
			}
		}// if gameobject active
	}

	/// <summary>
	/// For the player-input car, angular velocity is cut to Y so the body can turn but not roll.
	/// Any turbo ends after TurboBoostTimePeriod.
	/// </summary>
	private void UpdateCar(int cn) {
		if (Car[cn].cTransform.gameObject.activeSelf) {
			// player body velocity fix
			if (!Car[cn].cExternalInput) {
				if (!Car[cn].cRigidbody.isKinematic) {
					Vector3 CarAngVelocity = Car[cn].cRigidbody.angularVelocity;
					Car[cn].cRigidbody.angularVelocity = new Vector3(0.0f,CarAngVelocity.y,0.0f);
				}
				
				// sound
				Car[cn].cSound.UpdateCarSound();
				// wheel visuals
				Car[cn].cVisuals.UpdateCarVisuals();
				
				// damage
				UpdateCarDamage(cn);
			}
			
			// TURBO BOOST
			if (Car[cn].TurboBoost > 1.0f) {
				if (Helpers.TimerUpdated(ref Car[cn].TurboBoostTime, TurboBoostTimePeriod)) {
					Car[cn].TurboBoost = 1.0f;
					Car[cn].CarBody.renderer.sharedMaterial.color = new Color(1.0f,1.0f,1.0f,1.0f);
				}
			}
		}// if active
	}

	private void UpdateSky() {
		// rotation
		float rotationSpeed = 1.5f;
		// At 1.5 degrees per second the sky turns once every 240 seconds.
		SkyAngle = (SkyAngle + Time.deltaTime * rotationSpeed) % 360.0f;
		SkyTransform.eulerAngles = new Vector3(0.0f,SkyAngle,0.0f);
		SkyTransform.position = Camera.main.transform.position;
	}

}
