/*
 * Keeps the racing game's shared configuration and runtime state as public static fields on a
 * Unity MonoBehaviour: terrain sizes, level-of-detail distances, update periods, race spline data,
 * per-car lists, shadow map buffers, interface text planes and audio handles. Several fields are
 * computed during static initialization from fields declared above them, so their declaration
 * order matters. Car damage runs in three steps: InitCarDamage snapshots a car's original body and
 * collider vertices, UpdateCarDamage turns the car's measured impact or drag velocity into a
 * world-space force, and DeformMesh dents nearby vertices while capping their distance from that
 * snapshot. The camera helpers set up the main camera and an orthographic interface camera, and
 * make the main camera follow a car with smoothed height, yaw and distance. The remaining helpers
 * place transforms on the terrain by raycast, build and drape flat shadows, stamp shadow textures
 * into a shared shadow map, and load font symbol data.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class Main : MonoBehaviour {
    //Platform variables
    public static bool PlatformAndroid = false; //Is current build platform is Android?
    public static bool PlatformIOS = false; //Is current build platformIOS?



    //Terrain variables
    public static int SectorsResolution = 16;
    public static int TerrainResolution = 16;
    public static float BaseGrassBatchSetWidth = 16f;
    public static int BaseGrassBatchRowCount = 8;
    /// <summary>
    /// With the defaults this is 16f * 16 * 3f = 768, truncated to int; static initializers run in
    /// textual order, so this line must stay below the two fields it reads or it would see zeros.
    /// </summary>
    public static int TerrainSize = (int)(BaseGrassBatchSetWidth * TerrainResolution * 3f);
    public static int BranchesRowCount = 22;
    /// <summary>
    /// The six car speeds rise in equal steps of 0.02, from 0.32 for easy to 0.42 for hard.
    /// </summary>
    public static float CarEasySpeed = 0.32f;
    public static float CarRatherEasySpeed = 0.34f;
    public static float CarRatherMediumSpeed = 0.36f;
    public static float CarMediumSpeed = 0.38f;
    public static float CarRatherHardSpeed = 0.4f;
    public static float CarHardSpeed = 0.42f;

    //Optimization variables
    public static float GrassLodDistance = 120f;
    public static float GrassWindForce = 0.4f;
    public static float GrassFlatteningMultiplier = 1f;
    public static float BushesLodDistance = 87.5f;
    public static float BushesWindForce = 0.125f;
    public static float BushesFlatteningMultiplier = 1f;
    public static float TreesLodDistance = 110f;
    public static float TreesWindForce = 0.125f;
    public static float TreesFlatteningMultiplier = 0f;
    public static float AnimalsLodDistance = 100f;
    public static float CarLodDistance = 100f;
    public static float CarShadowLodDistance = 100f;
    public static float CarWaitDistance = 100f;

    public static float ImpostersUpdateTime = 0f;
    public static float ImpostersUpdateTimePeriod = 0.2f;
    public static float PlacesUpdateTime = 0f;
    public static float PlacesUpdateTimePeriod = 0.25f;
    public static float BushRustleUpdateTime = 0f;
    /// <summary>
    /// Written as fractions: 1f / 10 is 0.1 and, below, 1f / 8 is 0.125.
    /// </summary>
    public static float BushRustleUpdateTimePeriod = 1f / 10;
    public static float TreesAndAnimalsCollidersUpdateTime = 0f;
    public static float TreesAndAnimalsCollidersUpdateTimePeriod = 1f / 8;

    //Trees,bushes and animals variables
    public static float TerrainSizeK = TerrainSize / 768f;
    /// <summary>
    /// TerrainSizeK is TerrainSize / 768, so with the defaults it is 1 and trees, bushes and
    /// animals get 20, 16 and 8 rows; setting TerrainResolution to 32 gives TerrainSize 1536, a
    /// factor of 2, and 40, 32 and 16 rows.
    /// </summary>
    public static int TreesRowCount = (int)(20f * TerrainSizeK);
    public static int BushesRowCount = (int)(16f * TerrainSizeK);
    public static int AnimalsRowCount = (int)(8f * TerrainSizeK);
    //Terrain variables
    public static float TerrainMaxHeight = 6.25f;
    public static float TerrainRaycastHeightAdditional = 10f;
    /// <summary>
    /// With the defaults this is 6.25 + 10 = 16.25 and the distance below is 6.25 + 20 = 26.25, so
    /// a ray of that length cast down from this height ends at -10, ten units below zero, just as
    /// it starts ten above the highest terrain.
    /// </summary>
    public static float TerrainRaycastHeight = TerrainMaxHeight + TerrainRaycastHeightAdditional;
    public static float TerrainRaycastDistance = TerrainMaxHeight + (TerrainRaycastHeightAdditional * 2f);
    /// <summary>
    /// AddObjectOnShadowMap adds this half size to world x and z, which treats the terrain as
    /// spanning -384 to 384 around the origin with the defaults.
    /// </summary>
    public static float TerrainSizeHalf = TerrainSize * 0.5f;
    public static float TerrainOffset = 50f;
    public static float TerrainMaxHeightHalf = TerrainMaxHeight * 0.5f;

    //Turbo boost variables
    public static float TurboBoostMultiplier = 1.2500f;
    public static float TurboBoostTimePeriod = 2f;
    public static float TurboBoostCountFactor = 0f;
    public static string TurboBoostCountFactorKey = "TurboBoostCountFactor";

    //Level variables
    public static float GEARSPEEDMIN = .2f;
    public static int Seed = 0;
    public static int SeedsCount = 150;
    public static int Level = 0;
    public static int LevelsCount = 150;
    public static float MaxCarOffset = 0f;
    /// <summary>
    /// Sized once from SeedsCount (150) at static initialization; assigning SeedsCount later does
    /// not resize this array.
    /// </summary>
    public static float[] PlayerTime = new float[SeedsCount];
    public static string PlayerTimeKey = "PlayerTime";
    public static float CarPassedSeconds = 0f;
    public static int LastCarSecondsInt = 0;
    /// <summary>
    /// Indexed by CarNumber in every damage, shadow and camera method below, so a car's number is
    /// its position in this list.
    /// </summary>
    public static List<CarClass> Car = new List<CarClass>();
    public static float ShadowOffsetXZ = 0f;
    public static float CarTimerForBeingFirstTime = 0f;
    public static int OpponentCarsCount = 0;
    public static string LevelKey = "Level";
    public static float CarCheckPointDistance = 10f;

    //Race spline variables
    public static float RaceSplineSegmentWidth = 18f;
    public static float RaceSplineHeightOffset = 0.9f;
    public static float RaceSplineMaxAngle = 157.5f;
    public static Transform RaceSplineTransform;
    public static float RaceSplineThickness;
    public static Material RaceSplineMaterial;
    public static Material CheckPointMaterial;
    public static List<Vector3> RaceSplineVertices = new List<Vector3>();
    public static List<Color32> RaceSplineColors = new List<Color32>();
    public static List<Vector3> RaceSplineMiddlePoints = new List<Vector3>();
    public static float RaceSplineLength = 0f;
    public static int CheckPointsCount = 0;
    public static int RaceSplinePointsApproximityStep = 2;
    public static int CheckpointsApproximityStep = 6;

    //Instruction and Finish text variables
    public static List<string> InstructionLine = new List<string>();
    public static List<TextPlane> InstructionLineTextPlane = new List<TextPlane>();
    public static List<Vector2> InstructionLineTextPlanePosition = new List<Vector2>();
    public static float InstructionTextPlaneSize = 1f;
    public static List<string> FinishTextLine = new List<string>();
    public static List<TextPlane> FinishTextLineTextPlane = new List<TextPlane>();
    public static List<Vector2> FinishTextLineTextPlanePosition = new List<Vector2>();
    public static float FinishTextTextPlaneSize = 0.75f;

    //Car0 variables
    public static Vector3 Car0VelocityBeforePause;
    public static Vector3 Car0AngularVelocityBeforePause;

    //Scene resources, objects and GameObjects variables
    public static Material[] CarOpponentsMaterial = new Material[6];
    /// <summary>
    /// Sized from CarOpponentsMaterial.Length, so both arrays start with 6 slots; this field must
    /// stay after the one it reads.
    /// </summary>
    public static Material[] CarOpponentsLod1Material = new Material[CarOpponentsMaterial.Length];
    public static LayerMask TerrainLayerMask;
    public static LayerMask InterfaceLayerMask;
    public static Transform TerrainTransform;
    public static Material TerrainMaterial;
    public static Transform SkyTransform;
    public static float SkyAngle;
    public static Transform Background;
    public static Transform PauseContinueButtonTransform;
    public static Transform PauseButtonTransform;
    public static Transform ContinueButtonTransform;
    public static Transform RepeatButtonTransform;
    public static Transform HomeButtonTransform;
    public static Transform RacePlayButtonTransform;
    public static Transform LeftButtonTransform;
    public static Transform RightButtonTransform;
    public static Transform GoButtonTransform;
    public static Transform TitleScreenTransform;
    public static Texture2D TitleScreenTexture;
    public static Texture2D InfoScreenTexture;
    public static SplineTrailRenderer RaceSplineTrailRenderer;
    public static float DiagonalK;
    public static int LastCar0TimerOfBeingFirstInt;
    public static float Car0TimerOfBeingFirst;
    public static GameObject CarImposter;
    public static GameObject BaseCarPrefab;
    public static Mesh BaseCarBodyMesh;
    public static Mesh BaseCarBodyColliderMesh;
    public static GameObject CarWheelPrefab;
    public static int RaceSplineKnotsBaseRowCount = 45;

    //Shadows and other variables
    public static float ShadowOffsetY = 0.1f;
    public static bool CarImpacted = false;
    public static float BaseMusicVolume = 0.5f;
    public static AudioClip[] MusicSound = new AudioClip[3];
    /// <summary>
    /// Sized from MusicSound.Length, giving one entry per music clip, 3 here.
    /// </summary>
    public static float[] MusicSoundLastTime = new float[MusicSound.Length];
    /// <summary>
    /// Starts at -1, outside the 0 to 2 range of MusicSound indices, so at start it differs from
    /// CurrentMusicNumber.
    /// </summary>
    public static int LastMusicNumber = -1;
    public static int CurrentMusicNumber = 0;
    public static int CurrentRaceMusicNumber = 1;
    public static AudioClip CarEngineSound;
    public static AudioClip CarSkidSound;
    public static AudioSource CarImpactSoundSource;
    public static AudioSource MusicSoundSource;
    public static bool NewRecordDone;
    public static float NewRecordFlashingTimePeriod = 2f;
    public static float NewRecordFlashingTime = 0f;
    public static Transform Skidmarks;
    public static float MusicVolumeTo = 0f;
    public static float MusicVolume = 0f;

    //Bushes, animals, trees variables
    public static List<BatchElementClass> Trees = new List<BatchElementClass>();
    public static Material TreeBarkMaterial;
    public static Material TreeLeavesMaterial;
    public static Transform TreesTransform;
    public static Mesh[] TreeBarkMesh;
    public static List<BatchElementClass> Animals = new List<BatchElementClass>();
    public static List<BatchElementClass> Bushes = new List<BatchElementClass>();
    public static Transform BushesTransform;
    public static Transform Bushes1Transform;
    public static Transform AnimalsTransform;
    public static float BushWidth;
    public static float BushWidthK;
    public static Mesh[] AnimalColliderMesh;
    public static Material ShadowMaterial;
    public static Material BushShadowMaterial;
    public static float BaseShadowK;

    //Shadow's map variables
    public static Texture2D ShadowMap;
    public static Color32[] ShadowMapColors;
    public static List<Material> TreeShadowMaterial = new List<Material>();
    public static List<Material> AnimalShadowMaterial = new List<Material>();
    public static List<Color32[]> TreeShadowColors = new List<Color32[]>();
    public static List<Color32[]> BushShadowColors = new List<Color32[]>();
    public static List<Color32[]> AnimalShadowColors = new List<Color32[]>();
    public static List<int> TreeShadowTextureShadowWidth = new List<int>();
    public static List<int> BushShadowTextureShadowWidth = new List<int>();
    public static List<int> AnimalShadowTextureShadowWidth = new List<int>();
    public static List<GameObject> TreeMesh = new List<GameObject>();
    public static List<GameObject> BushMesh = new List<GameObject>();
    public static List<GameObject> AnimalMesh = new List<GameObject>();
    public static int ShadowMapResolution = 512;

    //System variables
    public static bool GenerateBaseGrassBatchMesh = false;

    //Grass variables
    public static GameObject BaseGrass;
    public static float BaseGrassWidth;
    public static float BaseGrassHeight;
    public static float BaseGrassHeightHalf;
    public static Material GrassMaterial;
    public static Material GrassColor1Material;
    public static Material GrassColor2Material;
    /// <summary>
    /// Color channels are written as byte values over 255, giving floats between 0 and 1.
    /// </summary>
    public static Color GrassColor1 = new Color(188f / 255f, 156f / 255f, 105f / 255f, 1f);
    public static Color GrassColor2 = new Color(93f / 255f, 92f / 255f, 40f / 255f, 1f);
    public static Mesh BaseGrassBatchMesh;

    //Terrain variables
    public static Color TerrainColor = new Color(155f / 255f, 155f / 255f, 155f / 255f, 1f);

    //Cars at terrain squares variables
    public static List<int> CarSquareNumber = new List<int>();
    public static List<int> LastCarSquareNumber = new List<int>();
    public static List<List<int>> TreesNumbersInCarSquares = new List<List<int>>();
    public static List<List<int>> AnimalsNumbersInCarSquares = new List<List<int>>();
    public static List<List<int>> BushesNumbersInCarSquares = new List<List<int>>();

    //Minus area variables
    public static GameObject Branch;
    public static Material BushMaterial;

    //Menu variables
    public static MenuScreens LastScreen = MenuScreens.Count;
    /// <summary>
    /// LastScreen above starts at MenuScreens.Count while this starts at MainMenu, so the two begin
    /// unequal.
    /// </summary>
    public static MenuScreens CurrentScreen = MenuScreens.MainMenu;

    //Car material variables
    public static int Car0MaterialNumber = 0;
    /// <summary>
    /// Unlike almost every field here, this list belongs to the instance, not to the class.
    /// </summary>
    private List<Material> CarMaterial = new List<Material>();

    //Other variables
    public static bool LastBushRustle = false;
    public static bool BushRustle = false;
    public static float SoundEffectsVolume = 0.25f;
    public static AudioClip[] ButtonSound = new AudioClip[2];
    public static AudioSource TurboBoostSoundSource;
    public static AudioSource BushSoundSource;
    public static AudioSource ButtonSoundSource;
    public static AudioSource CheckPointSoundSource;
    public static AudioClip CheckPointSound;
    public static AudioClip CheckPoint2Sound;
    public static float CarInteractionDistance = 0f;

    //Imposters
    public static List<Transform> Imposters = new List<Transform>();
    public static List<GameObject> ImpostersLod0 = new List<GameObject>();
    public static List<GameObject> ImpostersLod1 = new List<GameObject>();
    public static List<GameObject> ImpostersLodHigh = new List<GameObject>();
    public static List<float> ImpostersLodDistance = new List<float>();
    public static List<ImpostersClasses> ImposterClass = new List<ImpostersClasses>();

    //Buttons
    public static Transform ButtonsMeshesTransform;
    public static float LeftButtonTime;
    public static float RightButtonTime;

    //Used Interface variables
    public static float InterfaceOffset = 0.02f;
    public static Camera InterfaceCamera;
    public static Mesh InterfacePlaneMesh;
    public static Shader InterfaceTextureShader;
    public static Shader InterfaceTextureShadowedShader;
    public static Shader InterfaceTextShader;
    public static Texture2D FontTexture;
    public static float SymbolHeight;
    public static Color32[] FontTextureColors;
    /// <summary>
    /// Both arrays get one slot per entry of TextToTexture.fontSymbols and are filled index by
    /// index in SymbolsLoad.
    /// </summary>
    public static Rect[] SymbolRect = new Rect[TextToTexture.fontSymbols.Length];
    public static Color32[][] SymbolColors = new Color32[TextToTexture.fontSymbols.Length][];

    //Resolution, touch and text plane variables
    public static float ResolutionAspect = 0f;
    public static Vector2 TouchPosition = new Vector2(0f, 0f);
    public static Vector2 Touch2Position = new Vector2(0f, 0f);
    public static bool TouchControlInstantiated = false;
    /// <summary>
    /// The two multipliers equal 1/1280 and 1/256.
    /// </summary>
    public static float TextPlaneSizeMultiplierSmall = 0.00078125f;
    public static float TextPlaneSizeMultiplierBig = 0.00390625f;
    public static TextPlane CarTimerTextPlane = new TextPlane();
    public static TextPlane RaceTimerTextPlane = new TextPlane();
    public static TextPlane TimeToBeatTextPlane = new TextPlane();
    public static TextPlane TrackNumberTextPlane = new TextPlane();
    public static TextPlane LevelNumberTextPlane = new TextPlane();
    public static TextPlane PlaceNumberTextPlane = new TextPlane();
    public static TextPlane RaceStartTimerTextPlane = new TextPlane();
    public static int RaceStartTimerTimePeriod = 3;
    public static float RaceStartTimerTime = 0f;
    public static int LastRaceStartTimerTime;
    public static TextPlane SeedTextPlane = new TextPlane();
    public static TextPlane CarChooseTextPlane = new TextPlane();
    public static TextPlane RaceChooseTextPlane = new TextPlane();
    public static TextPlane GoTextPlane = new TextPlane();
    public static int PlaceNumber;
    /// <summary>
    /// Starts at -1 while PlaceNumber starts at 0, so the two begin unequal.
    /// </summary>
    public static int LastPlaceNumber = -1;

    //Texture2D variables
    public static Texture2D TextureAlpha8Base_64;
    public static Texture2D TextureAlpha8Base_128;
    public static Texture2D TextureAlpha8Base_256;
    public static Texture2D TextureAlpha8Base_512;
    public static Texture2D TextureAlpha8Base_768;
    public static Texture2D TextureAlpha8Base_1024;

    //Deformation of car breaks
    public static void InitCarDamage(int CarNumber) {
        // Squaring the radius and the deform limit once lets DeformMesh compare squared distances
        // without taking a square root for every vertex; each call appends to the car's lists, so
        // it belongs once per car for index i of DeformMeshes to stay paired with index i of
        // m_meshData.
        Car[CarNumber].deformRadiusSqr = Car[CarNumber].deformRadius * Car[CarNumber].deformRadius;
        Car[CarNumber].maxDeformSqr = Car[CarNumber].maxDeform * Car[CarNumber].maxDeform;
        Car[CarNumber].DeformMeshes.Add(Car[CarNumber].CarBody.GetComponent<MeshFilter>());
        Car[CarNumber].DeformColliders.Add(Car[CarNumber].CarBody.GetComponent<MeshCollider>());
        for (int i = 0; i < Car[CarNumber].DeformMeshes.Count; i++) {
            // Unity's MeshFilter.mesh returns the car's own mesh instance, and vertices returns a
            // copy of the array, so this snapshot keeps the undamaged shape that DeformMesh limits
            // dents against.
            Car[CarNumber].m_meshData.Add(Car[CarNumber].DeformMeshes[i].mesh.vertices);
        }

        for (int i1 = 0; i1 < Car[CarNumber].DeformColliders.Count; i1++) {
            // The collider's undamaged vertices are kept the same way, at the same index as their
            // collider, for the collider pass in UpdateCarDamage.
            Car[CarNumber].m_colliderData.Add(Car[CarNumber].DeformColliders[i1].sharedMesh.vertices);
        }
    }

    //Deformation of the mesh based on contact points
    public static void DeformMesh(int CarNumber, Mesh mesh, Vector3[] originalMesh, Transform localTransform, Vector3 contactPoint, Vector3 contactForce) {
        // mesh.vertices returns a copy, so the edits below take effect only when the array is
        // assigned back further down.
        Vector3[] vertices = mesh.vertices;
        // Vertices are in mesh-local space, so the world contact point and force are converted
        // into that space before any distance is measured.
        Vector3 transformedPoint = localTransform.InverseTransformPoint(contactPoint);
        Vector3 transformedForce = localTransform.InverseTransformDirection(contactForce);
        for (int i = 0; i < vertices.Length; i++) {
            float sqrMagnitude = (transformedPoint - vertices[i]).sqrMagnitude;
            if (sqrMagnitude < Car[CarNumber].deformRadiusSqr) {
                // The push falls off linearly: a vertex 0.2 from the contact with deformRadius 0.5
                // gets 0.6 of the force, one at the radius gets none; a random offset of length
                // deformNoise is added on top.
                vertices[i] += (transformedForce * (Car[CarNumber].deformRadius - Mathf.Sqrt(sqrMagnitude))) / Car[CarNumber].deformRadius + (Random.onUnitSphere * Car[CarNumber].deformNoise);

                // The total offset from the original vertex is capped at maxDeform with its
                // direction kept: with maxDeform 0.1 an offset of length 0.15 is scaled back to
                // 0.1; originalMesh must be at least as long as vertices.
                Vector3 min = vertices[i] - originalMesh[i];
                if (min.sqrMagnitude > Car[CarNumber].maxDeformSqr) {
                    vertices[i] = originalMesh[i] + min.normalized * Car[CarNumber].maxDeform;
                }
            }
        }
        // Hints that this mesh is rewritten often, as it is on every dent.
        mesh.MarkDynamic();

        mesh.vertices = vertices;
        // Normals and bounds are recomputed so lighting and culling follow the dented shape.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    //Update Car damage
    public static void UpdateCarDamage(int CarNumber) {
        // Stays zero unless one of the velocities below passes the threshold, in which case
        // nothing is deformed.
        Vector3 forceSum = Vector3.zero;
        float sqrMinForce = Car[CarNumber].minForce * Car[CarNumber].minForce;

        // A strong impact takes priority and uses a 0.2 factor; only without one does drag count,
        // at a factor of 0.01, twenty times weaker: with minForce 1 a local impact of (0, 0, 3)
        // has squared length 9 > 1 and becomes a world force of length 0.6 * multiplier.
        if (Car[CarNumber].cVisuals.localImpactVelocity.sqrMagnitude > sqrMinForce) {
            forceSum = Car[CarNumber].cTransform.TransformDirection(Car[CarNumber].cVisuals.localImpactVelocity) * Car[CarNumber].multiplier * 0.2f;
        } else if (Car[CarNumber].cVisuals.localDragVelocityDiscrete.sqrMagnitude > sqrMinForce) {
            forceSum = Car[CarNumber].cTransform.TransformDirection(Car[CarNumber].cVisuals.localDragVelocityDiscrete) * Car[CarNumber].multiplier * 0.01f;
        }

        if (forceSum.sqrMagnitude > 0) {
            // The impact position is stored in the car's local space; it is made world-space here
            // and DeformMesh converts it again into each mesh's own space.
            Vector3 hitPoint = Car[CarNumber].cTransform.TransformPoint(Car[CarNumber].cVisuals.localImpactPosition);
            for (int i = 0; i < Car[CarNumber].DeformMeshes.Count; i++) {
                // Mesh i is dented against snapshot i taken in InitCarDamage.
                DeformMesh(CarNumber, Car[CarNumber].DeformMeshes[i].mesh, Car[CarNumber].m_meshData[i], Car[CarNumber].DeformMeshes[i].transform, hitPoint, forceSum);
            }

            if (Car[CarNumber].DeformColliders.Count > 0) {
                // Saved so that swapping collider meshes below cannot move the rigidbody's center
                // of mass.
                var oldCOM = Car[CarNumber].cRigidbody.centerOfMass;
                for (int i = 0; i < Car[CarNumber].DeformColliders.Count; i++) {
                    // A fresh mesh copied from the collider's current shape lets dents build up
                    // hit after hit, while the limit still comes from the original snapshot.
                    Mesh tempMesh = new Mesh();
                    tempMesh.MarkDynamic();
                    tempMesh.vertices = Car[CarNumber].DeformColliders[i].sharedMesh.vertices;
                    tempMesh.triangles = Car[CarNumber].DeformColliders[i].sharedMesh.triangles;
                    DeformMesh(CarNumber, tempMesh, Car[CarNumber].m_colliderData[i], Car[CarNumber].DeformColliders[i].transform, hitPoint, forceSum);
                    // The previous dented copy goes; the shared base collider mesh stays.
                    if (Car[CarNumber].DeformColliders[i].sharedMesh != BaseCarBodyColliderMesh) {
                        Destroy(Car[CarNumber].DeformColliders[i].sharedMesh);
                    }
                    // Assigning sharedMesh makes the MeshCollider rebuild its physics shape from
                    // the dented copy.
                    Car[CarNumber].DeformColliders[i].sharedMesh = tempMesh;
                }
                Car[CarNumber].cRigidbody.centerOfMass = oldCOM;
            }

            forceSum *= 0.5f;
        }


    }

    //Update platform variables
    private void UpdatePlatformVariables() {
        //Update Platform variables
        PlatformAndroid = Application.platform == RuntimePlatform.Android;
        // On the editor and any other platform both flags stay false.
        PlatformIOS = Application.platform == RuntimePlatform.IPhonePlayer;
    }

    //Camera variables
    private float distance = 0.0f;
    private float height = 0.0f;
    private float heightDamping = 0.0f;

    /// <summary>
    /// The follow distance grows by 0.05 units per unit of speed, so at speed 20 the camera sits 1
    /// unit farther back.
    /// </summary>
    private float distanceMultiplier = 0.05f;

    //Update resolutionAspect variable
    private void UpdateResolutionAspect() {
        ResolutionAspect = Helpers.GetResolutionAspect();
    }

    //Instantiate interface camera
    public static void InstantiateInterfaceCamera() {
        //Add InterfaceCamera
        GameObject GameObjectInterfaceCamera = new GameObject("InterfaceCamera");
        InterfaceCamera = GameObjectInterfaceCamera.AddComponent<Camera>();

        //Set rendering properties
        InterfaceCamera.clearFlags = CameraClearFlags.Depth;
        // With depth-only clearing, this camera keeps the main camera's picture and draws only
        // Interface-layer objects over it; SetupCamera removes that layer from the main camera, so
        // those objects are drawn once.
        InterfaceCamera.cullingMask = Helpers.GetLayerCullingMask("Interface");
        InterfaceCamera.orthographic = true;
        // An orthographic size of 10 makes the view 20 units tall at any resolution.
        InterfaceCamera.orthographicSize = 10f;
        InterfaceCamera.nearClipPlane = 1f;
        InterfaceCamera.farClipPlane = 1000f;
    }

    //Updating touch position
    public static void UpdateTouchPosition() {
        // Touch positions are divided by the screen size into 0 to 1: on a 1920x1080 screen a
        // touch at (960, 270) becomes (0.5, 0.25); with no touch the position is set to the zero
        // vector.
        bool IsTouchPresent = (Input.touchCount >= 1);
        bool IsMultiTouch = (Input.touchCount > 1);
        Vector2 ResolutionSize = new Vector2(Screen.width, Screen.height);
        if (IsTouchPresent) {
            Vector2 TouchFirstPosition = Input.GetTouch(0).position;
            TouchPosition = new Vector2(TouchFirstPosition.x / ResolutionSize.x, TouchFirstPosition.y / ResolutionSize.y);
        } else {
            TouchPosition = new Vector2(0f, 0f);
        }
        if (IsMultiTouch) {
            Vector2 Touch2FirstPosition = Input.GetTouch(1).position;
            Touch2Position = new Vector2(Touch2FirstPosition.x / ResolutionSize.x, Touch2FirstPosition.y / ResolutionSize.y);
        } else {
            Touch2Position = new Vector2(0f, 0f);
        }
    }

    //SetupCamera
    private void SetupCamera() {
        //Set rendering properties
        Camera.main.clearFlags = CameraClearFlags.Skybox;
        // The mask has every layer bit set except the Interface layer, which only the interface
        // camera draws.
        Camera.main.cullingMask = ~(1 << LayerMask.NameToLayer("Interface"));
        Camera.main.backgroundColor = new Color(128f / 255f, 196f / 255f, 255f / 255f, 0f);

        //Set view angle
        Camera.main.fieldOfView = 30;

        //Add audio listener
        Camera.main.gameObject.AddComponent<AudioListener>();

        //Setup distance and height
        distance = Car0OriginalBounds.size.z * 1.75f;
        // Car0OriginalBounds must hold the car's bounds before this runs, or all three values are
        // zero; a car 4 long and 1.5 tall gives distance 7, height 2.25 and heightDamping 1.5.
        height = Car0OriginalBounds.size.y * 1.5f;
        heightDamping = Car0OriginalBounds.size.y;
    }

    /// <summary>
    /// These keep the smoothed camera state between frames, so each frame moves only part of the
    /// way toward its target.
    /// </summary>
    private float currentRotationAngle = 0.0f;
    private float currentHeight = 0.0f;
    private float usedDistance = 0.0f;

    //UpdateCamera
    private void UpdateCamera(int CarNumber, bool MenuMode) {
        // Skipped while the car's transform is missing, since the camera has nothing to follow.
        if (Car[CarNumber].cTransform != null) {
            // At 60 fps this is about 0.083, so yaw and distance close about 8% of the gap each
            // frame; Lerp clamps the factor at 1, so a very long frame jumps straight to the
            // target.
            float interpVelocity = Time.deltaTime * 5f;

            Vector3 CarPosition = Car[CarNumber].cTransform.position;

            float propHeight = CarPosition.y + height;
            // heightDamping, the car height from SetupCamera, sets the height smoothing rate here
            // and also the look-at offset below.
            currentHeight = Mathf.Lerp(currentHeight, propHeight, heightDamping * Time.deltaTime);

            float angle = Car[CarNumber].cTransform.eulerAngles.y;
            // LerpAngle turns the short way across the 0/360 wrap, so going from 350 to 10 degrees
            // passes through 0, not through 180.
            currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, angle, interpVelocity);

            float propDistance = distance + Car[CarNumber].cRigidbody.velocity.magnitude * distanceMultiplier;
            usedDistance = Mathf.Lerp(usedDistance, propDistance, interpVelocity);

            if (MenuMode) {
                // In menu mode the camera is pulled in to 0.75 of the distance, lowered by half
                // the car's height, and set back and to the left by the same amount each, giving a
                // rear-left diagonal view about 1.06 times usedDistance from the car horizontally.
                float shortDist = usedDistance * 0.75f;

                transform.position = new Vector3(CarPosition.x, currentHeight - Car0OriginalBounds.size.y * 0.5f, CarPosition.z) +
                                     Quaternion.Euler(0f, currentRotationAngle, 0f) * new Vector3(0f, 0f, -shortDist) +
                                     Quaternion.Euler(0f, currentRotationAngle, 0f) * new Vector3(-shortDist, 0, 0f);
            } else {
                // In race mode the camera sits straight behind the car along its smoothed heading.
                transform.position = new Vector3(CarPosition.x, currentHeight, CarPosition.z) +
                                     Quaternion.Euler(0f, currentRotationAngle, 0f) * new Vector3(0f, 0f, -usedDistance);
            }
            // The camera aims at a point heightDamping above the car's position, not at its pivot.
            transform.LookAt(CarPosition + new Vector3(0, heightDamping, 0));
        }
    }

    //SetTransformOnTerrain
    public static void SetTransformOnTerrain(Transform t, Vector3 p, float h = -1, bool forcedToGameObjectCenter = false, bool rotate = true, Bounds BaseSummaryBounds = new Bounds()) {
        Vector3 GameObjectAddPositionForCentering = Vector3.zero;
        // A default-constructed Bounds counts as not given, so the bounds and centering offset are
        // then taken from the object's renderers; a caller passing given bounds gets the negated
        // center as the offset.
        if (BaseSummaryBounds == new Bounds()) {
            BaseSummaryBounds = Helpers.GetSummaryBoundsOfAllObjectRenderers(t, true);
            GameObjectAddPositionForCentering = Helpers.GetGameObjectAddPositionForCentering(t, BaseSummaryBounds);
        } else {
            GameObjectAddPositionForCentering = -BaseSummaryBounds.center;
        }
        // -1 means use the object's full bounds height.
        if (h == -1) {
            h = BaseSummaryBounds.size.y;
        }

        // The centering offset is applied only when forcedToGameObjectCenter is true; otherwise
        // the transform's own pivot is placed.
        Vector3 GameObjectAddPosition = (forcedToGameObjectCenter ? GameObjectAddPositionForCentering : Vector3.zero);
        RaycastHit terrainRaycastHit = GetTerrainRaycastHitAtPoint(p);
        if (rotate) {
            t.rotation = GetTerrainRaycastHitRotationAtPoint(terrainRaycastHit);
        }
        // Half of h is passed, so an object 2 units tall passes 1; the rotation above is taken
        // from the same raycast hit as the position.
        t.position = GetVector3WithTerrainHeight(terrainRaycastHit, h * 0.5f) + GameObjectAddPosition;
    }

    //Shadow
    public static void InstantiateCarShadow(int CarNumber) {
        // The shadow covers the car's combined renderer bounds scaled by BaseShadowK; only the x
        // and z sizes are used for the flat plane.
        Vector3 BaseBoundsSize = Helpers.GetSummaryBoundsOfAllObjectRenderers(Car[CarNumber].cTransform, true).size * BaseShadowK;

        Car[CarNumber].shadow = new GameObject("Shadow").transform;

        MeshFilter ShadowMeshFilter = Car[CarNumber].shadow.gameObject.AddComponent<MeshFilter>();
        Car[CarNumber].shadow.gameObject.AddComponent<MeshRenderer>();

        int EdgesCount = 3;

        Car[CarNumber].shadowMesh = Helpers.InstantiatePlaneMesh(BaseBoundsSize.x, BaseBoundsSize.z, EdgesCount);
        // The vertex array is kept so the shadow plane can later be reshaped without reading it
        // back from the mesh.
        Car[CarNumber].shadowMeshVertices = Car[CarNumber].shadowMesh.vertices;

        ShadowMeshFilter.sharedMesh = Car[CarNumber].shadowMesh;

        Car[CarNumber].shadow.renderer.sharedMaterial = ShadowMaterial;
        // The shadow is moved equally along x and z by ShadowOffsetXZ; with its default of 0 it
        // starts at the car's own position.
        Car[CarNumber].shadow.position = Car[CarNumber].cTransform.position + new Vector3(ShadowOffsetXZ, 0f, ShadowOffsetXZ);
    }

    //Update object shadows
    public static void UpdateObjectShadow(BatchElementClass b) {
        for (int i = 0; i < b.shadowMeshVertices.Length; i++) {
            // Each vertex goes from local to world space, is moved to the terrain height plus
            // ShadowOffsetY, and comes back to local space; the result overwrites the cached
            // array, so the next call starts from the draped shape.
            b.shadowMeshVertices[i] = b.shadow.InverseTransformPoint(GetVector3WithTerrainHeight(b.shadow.TransformPoint(b.shadowMeshVertices[i]), ShadowOffsetY));
        }
        // Only assigning the array back updates the mesh; editing the cached vertices alone does
        // not.
        b.shadowMesh.MarkDynamic();
        b.shadowMesh.vertices = b.shadowMeshVertices;
    }

    //Add object on Shadow map
    public static void AddObjectOnShadowMap(Vector3 BaseP, Vector3 BoundsSize, Color32[] TextureColors, int ts) {
        // World x and z of the object's corner map to shadow map pixels as (coord +
        // TerrainSizeHalf) / TerrainSize * r; with defaults, an object at x = 0 and 6 wide gives
        // (-3 + 384) / 768 * 512 = 254.
        float r = ShadowMapResolution;
        Vector3 ShadowMapP = BaseP - new Vector3(BoundsSize.x * 0.5f, 0f, BoundsSize.z * 0.5f);
        float TextureXf = Mathf.Clamp(((ShadowMapP.x + TerrainSizeHalf) / TerrainSize * r), 0f, r);
        float TextureZf = Mathf.Clamp(((ShadowMapP.z + TerrainSizeHalf) / TerrainSize * r), 0f, r);
        // After clamping to 0..r, the start is pulled back so a ts-wide patch still fits: with r
        // 512 and ts 16, a start of 510 becomes 496.
        if ((TextureXf + ts) > r) {
            TextureXf = r - ts;
        }
        if ((TextureZf + ts) > r) {
            TextureZf = r - ts;
        }
        Rect DestinationRect = new Rect(TextureXf, TextureZf, ts, ts);

        // World z fills the texture's second axis, and the returned array replaces the shared
        // shadow map colors.
        ShadowMapColors = TextureHelpers.AddPixelsToColors(ShadowMapColors, TextureColors, (int)r, DestinationRect,TextureFormat.Alpha8);
    }

    //SymbolsLoad
    public static void SymbolsLoad() {
        // Resources.Load reads from a Resources folder, and the as cast gives null for a
        // non-texture; GetPixels32 needs the texture to be readable.
        FontTexture = Resources.Load("Textures/FontBlurred") as Texture2D;
        FontTextureColors = FontTexture.GetPixels32();

        //Get the symbols
        for (int i = 0; i < SymbolRect.Length; i++) {
            // Symbol i's rectangle and pixel colors are stored at index i, matching
            // TextToTexture.fontSymbols; the symbol height after this loop is one row's share of
            // the font texture, so 16 symbols per side gives 0.0625.
            SymbolRect[i] = TextToTexture.GetSymbolRect(i);
            SymbolColors[i] = TextToTexture.GetSymbolColors(i);
        }

        //Prepare to draw the texture:
        SymbolHeight = 1 / (float)TextToTexture.fontSideCount;
    }

    //Car0 original bounds
    private Bounds Car0OriginalBounds = new Bounds();
}
