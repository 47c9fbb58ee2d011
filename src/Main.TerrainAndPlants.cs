/*
 * Builds the static scenery for the Main class: a terrain mesh whose heights come from seeded
 * random rows and columns, grids of trees and bushes set on that terrain, and kinematic colliders
 * for each car. Each tree or bush is registered through AddImposter in six parallel lists that
 * share one index. UpdateImposter later reads one index from those lists and switches that
 * object's LOD children by camera distance. The placement loops read the last entries of those
 * lists right after calling AddImposter, so that call must come first. BatchObjectParts groups
 * meshes into batches that stay under a vertex limit and merges each group.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class Main : MonoBehaviour 
{

	/// <summary>
	/// Compares camera distance d with the imposter's LOD distance D. Below D/2, Lod_High is shown
	/// if it exists, otherwise Lod_0. From D/2 up to D, Lod_0 is shown. At D or beyond, both are
	/// hidden. For example, with D=100: d=30 with a high LOD shows only Lod_High, d=70 shows Lod_0,
	/// and d=120 hides both.
	/// </summary>
	public static void UpdateImposter(int itn)
	{
		float d = Vector3.Distance(Imposters[itn].position, Camera.main.transform.position);
		float p = ImpostersLodDistance[itn]*0.5f;
		float p2 = ImpostersLodDistance[itn];
		bool b = ImpostersLodHigh[itn]!=null;
		bool h = (d<p);
		bool r = (!b || !h) && (d<p2);
		bool od = d>=p2;

		if (b) ImpostersLodHigh[itn].SetActive(h);
		ImpostersLod0[itn].SetActive(r);

		// For imposters that are not cars, Lod_1 is never touched here and keeps whatever active
		// state it already has.
		if (ImpostersLod1[itn] != null && ImposterClass[itn]== ImpostersClasses.Car) ImpostersLod1[itn].SetActive(od); //only for cars
	}

	/// <summary>
	/// Casting to float keeps the division from truncating; for example, a TerrainSize of 512 at
	/// resolution 128 gives cells 4 units wide.
	/// </summary>
	public static float GetTerrainSquareSize() {
		return ((float)TerrainSize) / TerrainResolution;
	}


	public static void InstantiateTerrain()
	{
		TerrainTransform = new GameObject("Terrain").transform;
		MeshFilter gmf = TerrainTransform.gameObject.AddComponent<MeshFilter>();
		MeshRenderer gmr = TerrainTransform.gameObject.AddComponent<MeshRenderer>();
		// Q is one more than the cell count. Vertices are then addressed as row*Q+column.
		int Q = TerrainResolution + 1;
		Mesh mesh = Helpers.InstantiatePlaneMesh(TerrainSize, TerrainSize, Q);
		Vector3[] tBaseMeshVerts = mesh.vertices;
		// Each even row gets one seeded height shared by every vertex in it. Odd rows keep the y
		// they had from InstantiatePlaneMesh.
		for (int v= 0; v < Q; v+= 2)
		{
			float LocalY = (Helpers.RandomFloat(v,Seed)) * TerrainMaxHeightHalf;
			for (int x = 0; x < Q; x++)
			{
   			    int i = v * Q + x;
				tBaseMeshVerts[i] = new Vector3(tBaseMeshVerts[i].x, LocalY, tBaseMeshVerts[i].z);
            }
        }
		// Each even column then adds its own seeded offset, keyed by Q-v so it differs from the
		// row keys; with Q=129, column 0 uses key 129 while row 0 uses key 0. A vertex on an even
		// row and an even column gets the sum of both offsets.
		for (int v= 0; v < Q; v+= 2)
        {
			float LocalY = (Helpers.RandomFloat(Q-v,Seed)) * TerrainMaxHeightHalf;		
			
			for (int x = 0; x < Q; x++)
            {
				int i = x * Q + v;
				tBaseMeshVerts[i] = new Vector3(tBaseMeshVerts[i].x, tBaseMeshVerts[i].y + LocalY, tBaseMeshVerts[i].z);
			}
		}
	
		mesh.MarkDynamic();
		mesh.vertices = tBaseMeshVerts;
		mesh.Optimize();
		// The bounds must follow the new heights, or culling would use the flat plane's box.
		mesh.RecalculateBounds();

		gmf.sharedMesh = mesh;

		TerrainMaterial = Resources.Load("Materials/Ground") as Material;
		// Tiles the ground texture once every 24 world units; for example, a terrain 480 units
		// wide gets a scale of 20.
		float s = TerrainSize/24f;
		TerrainMaterial.SetTextureScale("_MainTex", new Vector2(s,s));
		TerrainMaterial.color = TerrainColor;
		TerrainTransform.renderer.sharedMaterial = TerrainMaterial;
		TerrainTransform.gameObject.layer = (int)TerrainLayerMask;

		// The collider shares the rendered mesh, so physics contact follows the same heights that
		// are drawn.
		MeshCollider mc = TerrainTransform.gameObject.AddComponent<MeshCollider>();
		mc.sharedMesh = mesh;
	}


	/// <summary>
	/// Creates a frozen kinematic body per car with a MeshCollider that has no mesh yet. It is
	/// parked at (TerrainSize,0,TerrainSize), outside the tree grid, which spans plus and minus
	/// TerrainSizeHalf.
	/// </summary>
	public static void InstantiateTreeCollider(int CarNumber)
    {
		Car[CarNumber].TreeCollider = new GameObject("Car"+CarNumber.ToString()+"_TreeCollider").transform;
		Car[CarNumber].TreeMeshCollider = Car[CarNumber].TreeCollider.gameObject.AddComponent<MeshCollider>();
		Rigidbody rb = Car[CarNumber].TreeCollider.gameObject.AddComponent<Rigidbody>();
		rb.useGravity = false;
		rb.constraints = RigidbodyConstraints.FreezeAll;
		rb.isKinematic = true;
		Car[CarNumber].TreeCollider.position = new Vector3(TerrainSize,0f,TerrainSize);
    }


	/// <summary>
	/// Same setup as the tree collider, but for animals, with its own object and name per car.
	/// </summary>
	public static void InstantiateAnimalCollider(int CarNumber)
    {
		Car[CarNumber].AnimalCollider = new GameObject("Car"+CarNumber.ToString()+"_AnimalCollider").transform;
		Car[CarNumber].AnimalMeshCollider = Car[CarNumber].AnimalCollider.gameObject.AddComponent<MeshCollider>();
		Rigidbody rb = Car[CarNumber].AnimalCollider.gameObject.AddComponent<Rigidbody>();
		rb.useGravity = false;
		rb.constraints = RigidbodyConstraints.FreezeAll;
		rb.isKinematic = true;
		Car[CarNumber].AnimalCollider.position = new Vector3(TerrainSize,0f,TerrainSize);
    }

	public static GameObjectsBatch GetNewGameObjectsBatch(int obn, int ObjectToBatchVertsCount)
	{
		GameObjectsBatch g = new GameObjectsBatch();
		g.ObjectsNumbersList = new List<int>();
		g.ObjectsNumbersList.Add(obn);
		g.VertsCount += ObjectToBatchVertsCount;
		return g;
	}

	public static void AddToGameObjectsBatch(GameObjectsBatch gb, int obn, int ObjectToBatchVertsCount)
	{
		gb.ObjectsNumbersList.Add(obn);
		gb.VertsCount += ObjectToBatchVertsCount;
	}

	/// <summary>
	/// Packs objects first-fit: each one joins the first batch whose vertex total stays at or below
	/// the limit, otherwise it starts a new batch. With a limit of 65535 and objects of 40000,
	/// 30000 and 20000 vertices, the first two end up in separate batches and the third joins the
	/// first, making 60000. An object over the limit still gets a batch of its own.
	/// </summary>
	public static List<Transform> BatchObjectParts(string tbn, List<Transform> ObjectsToBatches, Transform parentTransform, Material m, int MaxObjectVertsCount = 65535)
    {
		List<Transform> ret = new List<Transform>();
		List<GameObjectsBatch> gblist = new List<GameObjectsBatch>();

		for (int i = 0; i<ObjectsToBatches.Count; i++)
        {
			int ObjectToBatchVertsCounter = ObjectsToBatches[i].GetComponent<MeshFilter>().sharedMesh.vertexCount;
			bool GameObjectsBatchFound = false;
			for (int j  = 0; j< gblist.Count; j++)
            {
				int VertsSum = gblist[j].VertsCount + ObjectToBatchVertsCounter;
				if (VertsSum<=MaxObjectVertsCount)
                {
					GameObjectsBatchFound = true;
					AddToGameObjectsBatch(gblist[j], i, ObjectToBatchVertsCounter);
					break;
                }
            }
			if (!GameObjectsBatchFound)
            {
				gblist.Add(GetNewGameObjectsBatch(i, ObjectToBatchVertsCounter));
            }

        }

		// Each batch gets a new object named tbn under parentTransform, and one transform per
		// batch is returned.
		for (int i = 0; i < gblist.Count; i++)
        {
			gblist[i].bTransform = new GameObject(tbn).transform;
			gblist[i].bTransform.parent = parentTransform;
			List<Transform> tlist = new List<Transform>();
			for (int j = 0; j<gblist[i].ObjectsNumbersList.Count; j++)
            {
				tlist.Add(ObjectsToBatches[gblist[i].ObjectsNumbersList[j]]);
			}
			Helpers.CombineChildren(tlist, m);
			// Only the first listed object is reparented under the batch transform.
			tlist[0].parent = gblist[i].bTransform;
			ret.Add(gblist[i].bTransform);
        }
		return ret;
    }




	public static void InstantiateTrees()
	{
		TreeBarkMaterial = Resources.Load("Materials/TreeBark") as Material;
		TreeLeavesMaterial = Resources.Load("Materials/TreeLeaves") as Material;
    	TreeLeavesMaterial.SetFloat("WindDistance", TreesLodDistance * 0.5f );
		TreeLeavesMaterial.SetFloat("WindForce", TreesWindForce );
		TreeLeavesMaterial.SetFloat("FlatteningMultiplier", TreesFlatteningMultiplier );

		

		TreeBarkMesh = new Mesh[TreeMesh.Count];

		TreesTransform = new GameObject("Trees").transform;
		float Tree_Square = (float)TerrainSize / TreesRowCount;
		float Tree_OffsetLocal = Tree_Square * 0.75f; //max obszar w którym losowany jest punkt zasadzenia drzewa w obrębie obszaru o szerokości Tree_Square
		// Subtracting half the terrain size centres the grid on the origin.
		Vector3 tv3 = new Vector3(TerrainSizeHalf,0,TerrainSizeHalf);


		Bounds[] bounds = new Bounds[TreeMesh.Count];
		float[] bh = new float[TreeMesh.Count];

		for (int i=0; i<TreesRowCount; i++)
		{
			for (int j=0; j<TreesRowCount; j++)
			{
                int ttn = UnityEngine.Random.Range(0,TreeMesh.Count);
                Transform t = ((GameObject)UnityEngine.Object.Instantiate(TreeMesh[ttn])).transform;

				// Type indexes 1 to 3 map to Tree2 to Tree4; any other index stays Tree1.
				ImpostersClasses tc = ImpostersClasses.Tree1;
				switch (ttn)
				{
					case 1: tc = ImpostersClasses.Tree2; break;
					case 2: tc = ImpostersClasses.Tree3; break;
					case 3: tc = ImpostersClasses.Tree4; break;
				}


				AddImposter(t, TreesLodDistance, tc, true);

				// A zero height means this tree type has not been measured yet, so its Lod_1
				// bounds are read once, from its first instance.
				if (bh[ttn]<=0)
				{
					bounds[ttn] = Imposters[Imposters.Count-1].FindChild("Lod_1").renderer.bounds;
					bh[ttn] = bounds[ttn].size.y;
				}

				// The same offset is added to x and z, so the jitter moves along the cell's
				// diagonal; with cells 20 wide it ranges from -7.5 to 7.5.
				float LocalOffset = UnityEngine.Random.Range(-0.5f,0.5f)*Tree_OffsetLocal;

				// For example, cell (0,0) with Tree_Square 20 on a 400-unit terrain is centred at
				// (10,0,10)-(200,0,200), which is (-190,0,-190), before the offset.
				Vector3 v3Local =  new Vector3((j+0.5f)*Tree_Square + LocalOffset,0,(i+0.5f)*Tree_Square + LocalOffset)-tv3;

				BatchElementClass be = new BatchElementClass();
				// AddImposter has just appended, so the last Lod_0 entry belongs to this tree.
				be.tTransform = ImpostersLod0[ImpostersLod0.Count-1].transform;
				be.tHeight = bh[ttn];

				SetTransformOnTerrain(t, v3Local, be.tHeight, true, true, bounds[ttn]);

				be.tTypeNumber = ttn;
				be.SquareNumber = GetSquareNumber(v3Local);



				if (ttn==0) be.shadowOffset = -3.65f;
				if (ttn==1) be.shadowOffset = -2.55f;
				if (ttn==2) be.shadowOffset = -6.6f;
				if (ttn==3) be.shadowOffset = -8.6f;


				Trees.Add(be);


				int rsn = 3;
				if ( ttn==2 || ttn==3) rsn = 5;

				InstantiateObjectShadow(Trees[Trees.Count-1], rsn, TreeShadowMaterial[ttn], TreeShadowColors[ttn], TreeShadowTextureShadowWidth[ttn]);

				t.Rotate(Vector3.up,90f,Space.Self);

				// Parenting the shadow under Lod_High makes it show and hide together with that
				// LOD.
				Trees[Trees.Count-1].shadow.parent = t.FindChild("Lod_High");

				// The bark mesh is cached from the first instance of each tree type.
				if (TreeBarkMesh[ttn] == null)
                {
					TreeBarkMesh[ttn] = t.FindChild("Lod_0").FindChild("Bark").GetComponent<MeshFilter>().sharedMesh;
                }

				t.FindChild("Lod_0").FindChild("Bark").GetComponentInChildren<Renderer>().material = Main.TreeBarkMaterial;
				t.FindChild("Lod_High").FindChild("Leaves").GetComponentInChildren<Renderer>().material = Main.TreeLeavesMaterial;

				// Lod_High starts hidden, and UpdateImposter turns it on once the camera comes
				// close.
				t.FindChild("Lod_High").gameObject.SetActive(false);

				t.parent = TreesTransform;
			}
		}

        // The shadow material list and the material references are released after the grid is
        // built, so another call would need them loaded again.
        TreeShadowMaterial.Clear(); TreeLeavesMaterial = null; TreeBarkMaterial = null;
	}
	

	public static void InstantiateBushes()
	{
		BushMaterial = Resources.Load("Materials/Bush") as Material;

		BushMaterial.SetFloat("WindDistance", BushesLodDistance * 0.5f );
		BushMaterial.SetFloat("WindForce", BushesWindForce );
		BushMaterial.SetFloat("FlatteningMultiplier", BushesFlatteningMultiplier );


	    float Bush_Square = (float)TerrainSize / BushesRowCount;
	    float Bush_OffsetLocal = Bush_Square * 0.75f; //max obszar w którym losowany jest punkt zasadzenia drzewa w obrębie obszaru o szerokości Tree_Square
		Vector3 tv3 = new Vector3(TerrainSizeHalf,0,TerrainSizeHalf);

		BushesTransform = new GameObject("Bushes").transform;
		Bushes1Transform = new GameObject("Bushes1").transform;

		List<Transform> BushesTransformList = new List<Transform>();

		Bounds[] bounds = new Bounds[BushMesh.Count];
		float[] bh = new float[BushMesh.Count];



		for (int i=0; i<BushesRowCount; i++)
		{
			for (int j=0; j<BushesRowCount; j++)
			{
				float LocalOffset = UnityEngine.Random.Range(-0.5f,0.5f)*Bush_OffsetLocal;

                // Every bush uses mesh type 0.
                int ttn = 0;

                Transform t = ((GameObject)Instantiate(BushMesh[ttn])).transform;

				AddImposter(t, BushesLodDistance, ImpostersClasses.Bush, false);

				// The first bush's bounds set the height used, scaled by 0.75, and they also set
				// the shared BushWidth values.
				if (bh[ttn]<=0)
				{
					bounds[ttn]= Imposters[Imposters.Count-1].FindChild("Lod_1").renderer.bounds;

					bh[ttn] = bounds[ttn].size.y * 0.75f;

					Main.BushWidth = bounds[ttn].size.z;
					Main.BushWidthK = Main.BushWidth *0.75f;

				}

				float Rot0 = UnityEngine.Random.Range(0f,360f);

				Vector3 v3Local =  new Vector3((j+0.5f)*Bush_Square + LocalOffset,0,(i+0.5f)*Bush_Square + LocalOffset)-tv3;

				// Bushes use a fixed height of -0.15 instead of the measured height.
				SetTransformOnTerrain(t, v3Local, -0.15f, false, true, bounds[ttn]);

				BatchElementClass be = new BatchElementClass();
				be.tTransform = ImpostersLod0[ImpostersLod0.Count-1].transform;

				be.tTypeNumber = ttn;
				be.SquareNumber = GetSquareNumber(v3Local);

      			be.shadowOffset = -2f; 
		
				Bushes.Add(be);

				InstantiateObjectShadow(Bushes[Bushes.Count-1], 3, BushShadowMaterial, BushShadowColors[ttn], BushShadowTextureShadowWidth[ttn]);

				// Each bush gets a random yaw between 0 and 360 degrees.
				t.Rotate(Vector3.up,Rot0,Space.Self);

				Bushes[Bushes.Count-1].shadow.parent = t.FindChild("Lod_0");

				t.FindChild("Lod_0").renderer.sharedMaterial = BushMaterial;

				BushesTransformList.Add(t);
				t.parent = BushesTransform;


			}
		}

	

		// Bushes1Transform receives no bushes here; it is only nested under BushesTransform.
		Bushes1Transform.parent = BushesTransform;

		BushShadowMaterial = null;
		// BushMesh is emptied, so it must be filled again before InstantiateBushes can run another
		// time.
		BushMesh.Clear();
	}

	/// <summary>
	/// Builds a box collider of radius by height by radius and adds a Rigidbody, kinematic by
	/// default. When direction is 0, the size vector is rotated -90 degrees about Z, so the height
	/// moves to the X component; for example, radius 2 and height 6 give (6,-2,2).
	/// </summary>
	public static BoxCollider AddCollider(Transform t, Vector3 center, float radius, float height, int direction, bool kinematic=true)
	{
		BoxCollider bc = t.gameObject.AddComponent<BoxCollider>();
		bc.center = center;
		Quaternion q = Quaternion.identity;
		if (direction==0)
        {
			q = Quaternion.Euler(0f,0f,-90f);
        }
		bc.size = q * new Vector3(radius,height,radius);
		Rigidbody rb = t.gameObject.AddComponent<Rigidbody>();
		rb.isKinematic = kinematic;
		return bc;
    }

	/// <summary>
	/// Appends to all six lists at the same index. Lod_High is stored as null when LodHigh is
	/// false, which UpdateImposter checks for. The transform t must have Lod_0 and Lod_1 children.
	/// </summary>
	public static void AddImposter(Transform t, float d, ImpostersClasses c,bool LodHigh)
	{
		Imposters.Add(t);
		ImpostersLod0.Add(t.FindChild("Lod_0").gameObject);
		ImpostersLod1.Add(t.FindChild("Lod_1").gameObject);
		ImpostersLodHigh.Add( LodHigh ? t.FindChild("Lod_High").gameObject : null);
		ImpostersLodDistance.Add(d);
		ImposterClass.Add(c);
	}

}
