/*
 * Populates the terrain with a grid of randomly chosen animals, and holds the terrain lookups and
 * shared data types that Main's other parts use. InstantiateAnimals first takes one collider mesh
 * from each animal prefab. It then places one animal per grid cell, picking a random type for
 * each. For each animal it registers imposter objects through AddImposter, puts colliders on bones
 * of the newest high-detail copy, and sets the animal on the terrain. It also records a
 * BatchElementClass in Animals and gives the animal a shadow. The terrain helpers cast a ray
 * straight down onto TerrainTransform's collider, and they number the terrain's sector squares row
 * by row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class Main : MonoBehaviour 
{
	
	public static void InstantiateAnimals()
	{
		// One mesh per prefab, in the same order as AnimalMesh, so a type number indexes both.
		AnimalColliderMesh = new Mesh[AnimalMesh.Count];
		for(int i = 0; i < AnimalMesh.Count; i++)
		{
			GameObject g = Instantiate(AnimalMesh[i]) as GameObject;
			// The first MeshFilter in the copy's hierarchy supplies the mesh. The copy is needed
			// only for this and is destroyed right after.
			Mesh m = g.GetComponentInChildren<MeshFilter>().mesh;
			
			AnimalColliderMesh[i] = m;
			
			Destroy(g);
		}
		
		// Each of the AnimalsRowCount × AnimalsRowCount cells holds one animal, and delta is three
		// quarters of a cell. With TerrainSize 1000 and 10 rows, SquareSize is 100 and delta is
		// 75.
		float SquareSize = (float)TerrainSize / AnimalsRowCount;
		float delta = SquareSize*3.0f/4.0f;
		// Cell positions run from 0 upward, so subtracting TerrainSizeHalf on x and z moves them
		// into the terrain's centred coordinates, which are the same as GetSquareCenter uses.
		Vector3 CenterOffset = new Vector3(TerrainSizeHalf,0.0f,TerrainSizeHalf);
			
		AnimalsTransform = new GameObject("Animals").transform;
		
		// These hold each type's renderer bounds and height. They are filled from the first animal
		// of that type and reused for every later one.
		Bounds[] b = new Bounds[AnimalMesh.Count];
		float[] h = new float[AnimalMesh.Count];
		
		for(int i = 0; i < AnimalsRowCount; i++)
		{
			for(int j = 0; j < AnimalsRowCount; j++)
			{
				// The row-major cell index is the key for the position jitter, so with the same
				// Seed each cell's offset repeats. The type comes from Random.Range, not from this
				// key.
				int n = i * AnimalsRowCount + j;
				
				// The integer Random.Range excludes its upper bound, so the type lies in
				// 0..AnimalMesh.Count-1. Types 0 to 5 map to the six animal classes, and the
				// collider branches below handle the same six.
				int AnimalType = Random.Range(0,AnimalMesh.Count);
				
				Transform t = (Instantiate(AnimalMesh[AnimalType]) as GameObject).transform;
				ImpostersClasses iClass = ImpostersClasses.Elephant;
				if(AnimalType==1)
					iClass = ImpostersClasses.Rhinoceros;
				else if(AnimalType==2)
					iClass = ImpostersClasses.Hippopotamus;
				else if(AnimalType==3)
					iClass = ImpostersClasses.Zebra;
				else if(AnimalType==4)
					iClass = ImpostersClasses.Giraffe;
				else if(AnimalType==5)
					iClass = ImpostersClasses.Antelope;
				
				// Every lookup below takes the last entry of ImpostersLodHigh, ImpostersLod1 or
				// ImpostersLod0. This call must therefore run first, so that those entries belong
				// to this animal.
				AddImposter(t, AnimalsLodDistance,iClass,true);
				
				if(AnimalType==0)
				{
					// Bones are found by exact child names, one level at a time. A name that does
					// not match the prefab's hierarchy gives null, and the next FindChild on it
					// throws.
					Transform tChestBig = ImpostersLodHigh[ImpostersLodHigh.Count-1].transform.FindChild("ELEPHANT_");
					
					Transform tp = tChestBig.FindChild("ELEPHANT_ Pelvis");
					
					Transform t1 = tp.FindChild("ELEPHANT_ Spine");
					
					Transform t2 = t1.FindChild("ELEPHANT_ Spine1");
					Transform t3 = t2.FindChild("ELEPHANT_ Neck");
					Transform t4 = t3.FindChild("ELEPHANT_ Neck1").FindChild("ELEPHANT_ Head");
					Transform t5 = t4.FindChild("ELEPHANT_ Queue de cheval 1").FindChild("ELEPHANT_ Queue de cheval 11").FindChild("ELEPHANT_ Queue de cheval 12").FindChild("ELEPHANT_ Queue de cheval 13").FindChild("ELEPHANT_ Queue de cheval 14").FindChild("ELEPHANT_ Queue de cheval 15");
					
					Transform tL6 = t1.FindChild("ELEPHANT_ L Thigh").FindChild("ELEPHANT_ L Calf");
					Transform tR6 = t1.FindChild("ELEPHANT_ R Thigh").FindChild("ELEPHANT_ R Calf");
					
					Transform tL7 = t3.FindChild("ELEPHANT_ L Clavicle").FindChild("ELEPHANT_ L UpperArm").FindChild("ELEPHANT_ L Forearm").FindChild("ELEPHANT_ L Hand");
					Transform tR7 = t3.FindChild("ELEPHANT_ R Clavicle").FindChild("ELEPHANT_ R UpperArm").FindChild("ELEPHANT_ R Forearm").FindChild("ELEPHANT_ R Hand");
					
					// The elephant gets colliders on the second spine bone, the head, both calves,
					// both hands and the last tail bone. Only the head call passes 1 as its fifth
					// argument.
					AddCollider(t2,new Vector3(0.67f,0.0f,0.0f),1.19f,4.24f,0,true);
					
					AddCollider(t4,new Vector3(0.08f,-0.09f,0.0f),0.85f,0.87f,1,true);
					
					AddCollider(tL6,new Vector3(-0.55f,0.08f,0.05f),0.28f,1.45f,0,true);
					AddCollider(tR6,new Vector3(-0.55f,0.08f,0.05f),0.28f,1.45f,0,true);
					
					AddCollider(tL7,new Vector3(0.15f,0.0f,0.0f),0.28f,1.45f,0,true);
					AddCollider(tR7,new Vector3(0.15f,0.0f,0.0f),0.28f,1.45f,0,true);
					
					AddCollider(t5,new Vector3(-0.1f,0.0f,0.0f),0.2f,1.5f,0,true);
				}
				else if(AnimalType==1)
				{
					Transform tChestBig = ImpostersLodHigh[ImpostersLodHigh.Count-1].transform.FindChild("RHINOCEROS_");
					
					Transform tp = tChestBig.FindChild("RHINOCEROS_ Pelvis");
					
					Transform t1 = tp.FindChild("RHINOCEROS_ Spine");
					
					Transform t2 = t1.FindChild("RHINOCEROS_ Spine1");
					Transform t3 = t2.FindChild("RHINOCEROS_ Neck");
					Transform t4 = t3.FindChild("RHINOCEROS_ Neck1").FindChild("RHINOCEROS_ Neck2").FindChild("RHINOCEROS_ Head");
					
					Transform tL6 = t1.FindChild("RHINOCEROS_ L Thigh").FindChild("RHINOCEROS_ L Calf");
					Transform tR6 = t1.FindChild("RHINOCEROS_ R Thigh").FindChild("RHINOCEROS_ R Calf");
					
					Transform tL7 = t3.FindChild("RHINOCEROS_ L Clavicle").FindChild("RHINOCEROS_ L UpperArm").FindChild("RHINOCEROS_ L Forearm").FindChild("RHINOCEROS_ L Hand");
					Transform tR7 = t3.FindChild("RHINOCEROS_ R Clavicle").FindChild("RHINOCEROS_ R UpperArm").FindChild("RHINOCEROS_ R Forearm").FindChild("RHINOCEROS_ R Hand");
					
					// The rhinoceros gets the same set as the elephant without the tail, with its
					// own offsets and sizes. Its head sits one neck bone further down, under
					// Neck2.
					AddCollider(t2,new Vector3(0.15f,0.04f,0.0f),0.67f,3.18f,0,true);
					
					AddCollider(t4,new Vector3(-0.06f,0.1f,0.0f),0.35f,1.8f,1,true);
					
					AddCollider(tL6,new Vector3(-0.2f,0.08f,0.03f),0.2f,1.1f,0,true);
					AddCollider(tR6,new Vector3(-0.2f,0.08f,0.03f),0.2f,1.1f,0,true);
					
					AddCollider(tL7,new Vector3(0.15f,0.0f,0.0f),0.2f,1.1f,0,true);
					AddCollider(tR7,new Vector3(0.15f,0.0f,0.0f),0.2f,1.1f,0,true);
					
				}
				else if(AnimalType==2)
				{
					Transform tChestBig = ImpostersLodHigh[ImpostersLodHigh.Count-1].transform.FindChild("HIPPOPOTAMUS_");
					
					Transform tp = tChestBig.FindChild("HIPPOPOTAMUS_ Pelvis");
					
					Transform t1 = tp.FindChild("HIPPOPOTAMUS_ Spine");
					
					Transform t2 = t1.FindChild("HIPPOPOTAMUS_ Spine1");
					Transform t3 = t2.FindChild("HIPPOPOTAMUS_ Neck");
					Transform t4 = t3.FindChild("HIPPOPOTAMUS_ Neck1").FindChild("HIPPOPOTAMUS_ Neck2").FindChild("HIPPOPOTAMUS_ Head");
					
					Transform tL6 = t1.FindChild("HIPPOPOTAMUS_ L Thigh").FindChild("HIPPOPOTAMUS_ L Calf");
					Transform tR6 = t1.FindChild("HIPPOPOTAMUS_ R Thigh").FindChild("HIPPOPOTAMUS_ R Calf");
					
					Transform tL7 = t3.FindChild("HIPPOPOTAMUS_ L Clavicle").FindChild("HIPPOPOTAMUS_ L UpperArm").FindChild("HIPPOPOTAMUS_ L Forearm").FindChild("HIPPOPOTAMUS_ L Hand");
					Transform tR7 = t3.FindChild("HIPPOPOTAMUS_ R Clavicle").FindChild("HIPPOPOTAMUS_ R UpperArm").FindChild("HIPPOPOTAMUS_ R Forearm").FindChild("HIPPOPOTAMUS_ R Hand");
					
					// The hippopotamus uses the same bone layout as the rhinoceros. Its legs are
					// thinner, at 0.15 against 0.2.
					AddCollider(t2,new Vector3(0.15f,0.1f,0.0f),0.67f,2.6f,0,true);
					
					AddCollider(t4,new Vector3(0.02f,0.05f,0.0f),0.38f,1.3f,1,true);
					
					AddCollider(tL6,new Vector3(-0.3f,0.08f,0.0f),0.15f,0.7f,0,true);
					AddCollider(tR6,new Vector3(-0.3f,0.08f,0.0f),0.15f,0.7f,0,true);
					
					AddCollider(tL7,new Vector3(0.25f,0.00f,0.0f),0.15f,0.9f,0,true);
					AddCollider(tR7,new Vector3(0.25f,0.00f,0.0f),0.15f,0.9f,0,true);
				}
				else if(AnimalType==3)
				{
					Transform tChestBig = ImpostersLodHigh[ImpostersLodHigh.Count-1].transform.FindChild("ZEBRA_");
					
					Transform tp = tChestBig.FindChild("ZEBRA_ Pelvis");
					
					Transform t1 = tp.FindChild("ZEBRA_ Spine");
					
					Transform t2 = t1.FindChild("ZEBRA_ Spine1");
					Transform t3 = t2.FindChild("ZEBRA_ Neck");
					// The zebra's head is reached through three neck bones, one more than the
					// rhinoceros and hippopotamus need.
					Transform t4 = t3.FindChild("ZEBRA_ Neck1").FindChild("ZEBRA_ Neck2").FindChild("ZEBRA_ Neck3").FindChild("ZEBRA_ Head");
					
					Transform tL6 = t1.FindChild("ZEBRA_ L Thigh").FindChild("ZEBRA_ L Calf");
					Transform tR6 = t1.FindChild("ZEBRA_ R Thigh").FindChild("ZEBRA_ R Calf");
					
					Transform tL7 = t3.FindChild("ZEBRA_ L Clavicle").FindChild("ZEBRA_ L UpperArm").FindChild("ZEBRA_ L Forearm").FindChild("ZEBRA_ L Hand");
					Transform tR7 = t3.FindChild("ZEBRA_ R Clavicle").FindChild("ZEBRA_ R UpperArm").FindChild("ZEBRA_ R Forearm").FindChild("ZEBRA_ R Hand");
					
					AddCollider(t2,new Vector3(0.2f,0.1f,0.0f),0.4f,1.9f,0,true);
					
					AddCollider(t4,new Vector3(-0.1f,0.1f,0.0f),0.25f,1.1f,1,true);
					
					AddCollider(tL6,new Vector3(-0.2f,0.0f,0.0f),0.1f,0.85f,0,true);
					AddCollider(tR6,new Vector3(-0.2f,0.0f,0.0f),0.1f,0.85f,0,true);
					
					AddCollider(tL7,new Vector3(0.0f,0.0f,0.0f),0.1f,1.0f,0,true);
					AddCollider(tR7,new Vector3(0.0f,0.0f,0.0f),0.1f,1.0f,0,true);
				}
				
				
				
				else if(AnimalType==4)
				{
					// Types 4 and 5 share a quadruped rig, but the giraffe's root is named
					// "Quadruped_Skeleton_Quadruped_Skeleton" while the antelope's is
					// "Quadruped_Skeleton". The left front leg runs through "eff1" and the right
					// through "eff".
					Transform troot = ImpostersLodHigh[ImpostersLodHigh.Count-1].transform.FindChild("Quadruped_Skeleton_Quadruped_Skeleton");
					
					Transform tTop = troot.FindChild("Quadruped_Skeleton_GlobalSRT").FindChild("Quadruped_Skeleton_UpperBody");
					
					Transform tSpineRoot = tTop.FindChild("Quadruped_Skeleton_SpineRoot");
					Transform tSpine1 = tSpineRoot.FindChild("Quadruped_Skeleton_Spine1");
					Transform tSpine23 = tSpine1.FindChild("Quadruped_Skeleton_Spine2").FindChild("Quadruped_Skeleton_Spine3");
					
					Transform tRootBL = tTop.FindChild("Quadruped_Skeleton_BLLegRoot");
					Transform tFemurBL = tRootBL.FindChild("Quadruped_Skeleton_BLFemur");
					Transform tTibiaBL = tFemurBL.FindChild("Quadruped_Skeleton_BLTibia");
					Transform tMetarsalBL = tTibiaBL.FindChild("Quadruped_Skeleton_BLMetarsal");
					
					Transform tRootBR = tTop.FindChild("Quadruped_Skeleton_BRLegRoot");
					Transform tFemurBR = tRootBR.FindChild("Quadruped_Skeleton_BRFemur");
					Transform tTibiaBR = tFemurBR.FindChild("Quadruped_Skeleton_BRTibia");
					Transform tMetarsalBR = tTibiaBR.FindChild("Quadruped_Skeleton_BRMetarsal");
					
					Transform tChest = tSpine23.FindChild("Quadruped_Skeleton_Chest");
					Transform tEffector = tChest.FindChild("Quadruped_Skeleton_ChestEffector");
					
					Transform tLShoulderRoot = tEffector.FindChild("Quadruped_Skeleton_LShoulderRoot");
					Transform tLShoulder = tLShoulderRoot.FindChild("Quadruped_Skeleton_LShoulder");
					Transform tLShin = tLShoulder.FindChild("Quadruped_Skeleton_eff1").FindChild("Quadruped_Skeleton_LRoot").FindChild("Quadruped_Skeleton_LThigh").FindChild("Quadruped_Skeleton_LShin");
					
					Transform tRShoulderRoot = tEffector.FindChild("Quadruped_Skeleton_RShoulderRoot");
					Transform tRShoulder = tRShoulderRoot.FindChild("Quadruped_Skeleton_RShoulder");
					Transform tRShin = tRShoulder.FindChild("Quadruped_Skeleton_eff").FindChild("Quadruped_Skeleton_RRoot").FindChild("Quadruped_Skeleton_RThigh").FindChild("Quadruped_Skeleton_RShin");
					
					Transform tEffector2 = tEffector.FindChild("Quadruped_Skeleton_SpineRoot1");
					Transform tSpine456 = tEffector2.FindChild("Quadruped_Skeleton_Spine4").FindChild("Quadruped_Skeleton_Spine5").FindChild("Quadruped_Skeleton_Spine6");
					
					// All six giraffe colliders have a zero offset. The torso, the four lower legs
					// and the upper spine are each sized by the two size arguments alone.
					AddCollider(tSpine23,new Vector3(0.0f,0.0f,0.0f),2.0f,4.2f,0,true);
					AddCollider(tMetarsalBL,new Vector3(0.0f,0.0f,0.0f),0.5f,4.2f,0,true);
					AddCollider(tMetarsalBR,new Vector3(0.0f,0.0f,0.0f),0.5f,4.2f,0,true);
					AddCollider(tLShin,new Vector3(0.0f,0.0f,0.0f),0.5f,4.2f,0,true);
					AddCollider(tRShin,new Vector3(0.0f,0.0f,0.0f),0.5f,4.2f,0,true);
					AddCollider(tSpine456,new Vector3(0.0f,0.0f,0.0f),1.0f,5.0f,0,true);
				}
				
				else if(AnimalType==5)
				{
					Transform troot = ImpostersLodHigh[ImpostersLodHigh.Count-1].transform.FindChild("Quadruped_Skeleton");
					
					Transform tTop = troot.FindChild("Quadruped_Skeleton_GlobalSRT").FindChild("Quadruped_Skeleton_UpperBody");
					
					Transform tSpineRoot = tTop.FindChild("Quadruped_Skeleton_SpineRoot");
					Transform tSpine1 = tSpineRoot.FindChild("Quadruped_Skeleton_Spine1");
					Transform tSpine23 = tSpine1.FindChild("Quadruped_Skeleton_Spine2").FindChild("Quadruped_Skeleton_Spine3");
					
					Transform tRootBL = tTop.FindChild("Quadruped_Skeleton_BLLegRoot");
					Transform tFemurBL = tRootBL.FindChild("Quadruped_Skeleton_BLFemur");
					Transform tTibiaBL = tFemurBL.FindChild("Quadruped_Skeleton_BLTibia");
					Transform tMetarsalBL = tTibiaBL.FindChild("Quadruped_Skeleton_BLMetarsal");
					
					Transform tRootBR = tTop.FindChild("Quadruped_Skeleton_BRLegRoot");
					Transform tFemurBR = tRootBR.FindChild("Quadruped_Skeleton_BRFemur");
					Transform tTibiaBR = tFemurBR.FindChild("Quadruped_Skeleton_BRTibia");
					Transform tMetarsalBR = tTibiaBR.FindChild("Quadruped_Skeleton_BRMetarsal");
					
					Transform tChest = tSpine23.FindChild("Quadruped_Skeleton_Chest");
					Transform tEffector = tChest.FindChild("Quadruped_Skeleton_ChestEffector");
					
					Transform tLShoulderRoot = tEffector.FindChild("Quadruped_Skeleton_LShoulderRoot");
					Transform tLShoulder = tLShoulderRoot.FindChild("Quadruped_Skeleton_LShoulder");
					Transform tLShin = tLShoulder.FindChild("Quadruped_Skeleton_eff1").FindChild("Quadruped_Skeleton_LRoot").FindChild("Quadruped_Skeleton_LThigh").FindChild("Quadruped_Skeleton_LShin");
					
					Transform tRShoulderRoot = tEffector.FindChild("Quadruped_Skeleton_RShoulderRoot");
					Transform tRShoulder = tRShoulderRoot.FindChild("Quadruped_Skeleton_RShoulder");
					Transform tRShin = tRShoulder.FindChild("Quadruped_Skeleton_eff").FindChild("Quadruped_Skeleton_RRoot").FindChild("Quadruped_Skeleton_RThigh").FindChild("Quadruped_Skeleton_RShin");
					
					Transform tEffector2 = tEffector.FindChild("Quadruped_Skeleton_SpineRoot1");
					Transform tSpine456 = tEffector2.FindChild("Quadruped_Skeleton_Spine4").FindChild("Quadruped_Skeleton_Spine5").FindChild("Quadruped_Skeleton_Spine6");
					
					// These are the same six bones as the giraffe's, but smaller. The antelope's
					// upper spine collider is 2.5 long against the giraffe's 5.0.
					AddCollider(tSpine23,new Vector3(0.0f,0.0f,0.0f),1.25f,3.5f,0,true);
					AddCollider(tMetarsalBL,new Vector3(0.0f,0.0f,0.0f),0.4f,3.0f,0,true);
					AddCollider(tMetarsalBR,new Vector3(0.0f,0.0f,0.0f),0.4f,3.0f,0,true);
					AddCollider(tLShin,new Vector3(0.0f,0.0f,0.0f),0.4f,3.0f,0,true);
					AddCollider(tRShin,new Vector3(0.0f,0.0f,0.0f),0.4f,3.0f,0,true);
					AddCollider(tSpine456,new Vector3(0.0f,0.0f,0.0f),1.25f,2.5f,0,true);
				}
				
				// A height of zero or less means the type has not been seen yet, so its bounds are
				// read from this animal's Lod1 renderer once and reused for every later animal of
				// that type.
				if(h[AnimalType]<=0.0f)
				{
					b[AnimalType] = ImpostersLod1[ImpostersLod1.Count-1].renderer.bounds;
					h[AnimalType] = b[AnimalType].size.y;
				}
				
				// DZ equals DX, so each animal moves along the cell's diagonal. If RandomFloat
				// gives 0.9, then DX = DZ = (0.9 − 0.5) × 75 = 30.
				float DX = (Helpers.RandomFloat(n,Seed)-0.5f)*delta;
				float DZ = DX;
				
				// For row i=2 and column j=3, with SquareSize 100, TerrainSizeHalf 500 and DX 30,
				// x = 350 + 30 − 500 = −120 and z = 250 + 30 − 500 = −220.
				Vector3 RandomPosition = new Vector3((j+0.5f)*SquareSize+DX,0.0f,(i+0.5f)*SquareSize+DZ)-CenterOffset;
				
				BatchElementClass tCurrentBatchElement = new BatchElementClass();
				// The batch element follows the Lod0 imposter object, not the instantiated animal
				// t.
				tCurrentBatchElement.tTransform = ImpostersLod0[ImpostersLod0.Count-1].transform;
				
				tCurrentBatchElement.tHeight = h[AnimalType];
				// The cached height and bounds of this type go with the target position, so every
				// animal of one type is placed using its first animal's measurements.
				SetTransformOnTerrain(t.transform,RandomPosition,tCurrentBatchElement.tHeight,true,true,b[AnimalType]);
				
				tCurrentBatchElement.tTypeNumber = AnimalType;
				// The square number comes from the SectorsResolution grid. That grid is
				// independent of the animal grid, so one sector can hold several animals or none.
				tCurrentBatchElement.SquareNumber = GetSquareNumber(RandomPosition);
				
				
				
				// Each type has a fixed shadow offset stored on the element. Any type beyond 5
				// would keep 0.
				if(AnimalType==0)
					tCurrentBatchElement.shadowOffset = -0.5f;
				else if(AnimalType==1)
					tCurrentBatchElement.shadowOffset = -0.35f;
				else if(AnimalType==2)
					tCurrentBatchElement.shadowOffset = -0.44f;
				else if(AnimalType==3)
					tCurrentBatchElement.shadowOffset = -0.1f;
				else if(AnimalType==4)
					tCurrentBatchElement.shadowOffset = -0.25f;
				else if(AnimalType==5)
					tCurrentBatchElement.shadowOffset = -0.2f;
				
				Animals.Add(tCurrentBatchElement);
				
				
				
				// The 90° turn about the animal's own up axis comes after terrain placement, so it
				// acts in the orientation that placement left.
				t.Rotate(Vector3.up,90.0f,Space.Self);
				
				// Elephants and giraffes get level 3 for their shadow and the other types get 2.
				// The per-type shadow material, colour and width lists are indexed by the same
				// type number.
				int tLod = 2;
				if(AnimalType==0 || AnimalType==4)
					tLod = 3;
				
				InstantiateObjectShadow(Animals[ Animals.Count-1 ],tLod,AnimalShadowMaterial[AnimalType],AnimalShadowColors[AnimalType],AnimalShadowTextureShadowWidth[AnimalType]);
				// This depends on InstantiateObjectShadow having set the element's shadow.
				// Parenting it under the animal's Lod_High child makes it follow that child.
				Animals[ Animals.Count-1 ].shadow.parent = t.FindChild("Lod_High");
				
				
				// Every animal ends up under the single "Animals" object created above.
				t.parent = AnimalsTransform;
			}
		}
		
		// The shadow materials are dropped once all animals are made. Another call would index an
		// empty list unless AnimalShadowMaterial is filled again.
		AnimalShadowMaterial.Clear();
	}
	
	/// <summary>
	/// The ray starts at TerrainRaycastHeight above the point's x and z and points down, reaching
	/// at most TerrainRaycastDistance. A point outside the terrain square casts no ray and returns
	/// a default hit, whose point is the origin.
	/// </summary>
	public static RaycastHit GetTerrainRaycastHitAtPoint(Vector3 p)
	{
		RaycastHit tHit = new RaycastHit();
		
		// The two nested ifs together require both x and z to lie within the square, bounds
		// included.
		if(p.x >= -TerrainSizeHalf && p.x <= TerrainSizeHalf)
		if(p.z >= -TerrainSizeHalf && p.z <= TerrainSizeHalf)
		{
			Ray r = new Ray();
			r.origin = new Vector3(p.x,TerrainRaycastHeight,p.z);
			r.direction = Vector3.down;
			
			TerrainTransform.collider.Raycast(r,out tHit,TerrainRaycastDistance);
		}
		
		return tHit;
	}
	
	public static Quaternion GetTerrainRaycastHitRotationAtPoint(RaycastHit hit)
	{
		return Quaternion.FromToRotation(Vector3.up,hit.normal);
	}
	
	/// <summary>
	/// Outside the terrain square this gives 0, the y of the default hit's point.
	/// </summary>
	public static float GetTerrainHeightAtPoint(Vector3 p)
	{
		return GetTerrainHeightAtPoint(GetTerrainRaycastHitAtPoint(p));
	}
	
	public static float GetTerrainHeightAtPoint(RaycastHit hit)
	{
		return hit.point.y;
	}
	
	/// <summary>
	/// Both x and z come from the hit, so a default hit yields (0, OffsetY, 0).
	/// </summary>
	public static Vector3 GetVector3WithTerrainHeight(RaycastHit hit,float OffsetY)
	{
		return new Vector3(hit.point.x,GetTerrainHeightAtPoint(hit)+OffsetY,hit.point.z);
	}
	
	/// <summary>
	/// Unlike the hit overload, this keeps p's own x and z and takes only the height from the
	/// terrain.
	/// </summary>
	public static Vector3 GetVector3WithTerrainHeight(Vector3 p,float OffsetY)
	{
		return new Vector3(p.x,GetTerrainHeightAtPoint(p)+OffsetY,p.z);
	}
	
	public static float GetSquareSize()
	{
		return (float)TerrainSize / SectorsResolution;
	}
	
	/// <summary>
	/// Squares are numbered row by row: column n1 plus n2 rows of SectorsResolution. With
	/// SectorsResolution 10, column 3 in row 2 is square 23.
	/// </summary>
	public static int GetSquareNumber(Vector3 p)
	{
		Vector3 CenterOffset = new Vector3(TerrainSizeHalf,0.0f,TerrainSizeHalf);
		Vector3 PosCenter = p + CenterOffset;
		
		float SectorSize = GetSquareSize();
		
		int n1 = Mathf.FloorToInt( Helpers.FracInverted(PosCenter.x,SectorSize)/SectorSize );
		int n2 = Mathf.FloorToInt( Helpers.FracInverted(PosCenter.z,SectorSize)/SectorSize );
		
		return n2*SectorsResolution + n1;
	}
	
	/// <summary>
	/// For square 23 with 10 squares per row, this gives column 23 % 10 = 3.
	/// </summary>
	public static int GetSquareXNumber(int n)
	{
		return (n % SectorsResolution);
	}
	
	/// <summary>
	/// Subtracting the column before dividing gives the row, so square 23 is in row (23 − 3) / 10 =
	/// 2.
	/// </summary>
	public static int GetSquareZNumber(int n)
	{
		int nx = GetSquareXNumber(n);
		return ( (n - nx)/SectorsResolution );
	}
	
	/// <summary>
	/// With TerrainSize 1000, SectorsResolution 10 and TerrainSizeHalf 500, square 23 is centred at
	/// (350 − 500, 0, 250 − 500) = (−150, 0, −250).
	/// </summary>
	public static Vector3 GetSquareCenter(int n)
	{
		Vector3 CenterOffset = new Vector3(TerrainSizeHalf,0.0f,TerrainSizeHalf);
		int nx = GetSquareXNumber(n);
		int nz = GetSquareZNumber(n);
		float SectorSize = GetSquareSize();
		
		return new Vector3((nx + 0.5f)*SectorSize,0.0f,(nz + 0.5f)*SectorSize)-CenterOffset;
	}
	
	/// <summary>
	/// One placed object. InstantiateAnimals fills the tracked transform, type, height, sector
	/// square and shadow offset, and InstantiateObjectShadow sets the shadow.
	/// </summary>
	public class BatchElementClass
	{
		public Transform tTransform;
		public MeshFilter tMeshFilter;
		
		public int tTypeNumber;
		
		public float tHeight;
		
		public int SquareNumber;
		
		public Transform shadow;
		public Mesh shadowMesh;
		public Vector3[] shadowMeshVertices;
		
		public float shadowOffset;
	}
	
	/// <summary>
	/// Session's interface listing reads tPlane to decide whether the plane is on the Interface
	/// layer and active.
	/// </summary>
	public class TextPlane
	{
		public Transform tPlane;
		
		public TextAnchor textAnchor;
		public int tResolution;
		public float tSize;
		public Vector2 tPosition;
	}
	
	public class GameObjectsBatch
	{
		public int VertsCount;
		public List<int> ObjectsNumbersList;
		public Transform bTransform;
	}
	
	#region Imposters
	
	/// <summary>
	/// Count is last, so its value equals the number of classes before it. The animal classes
	/// follow the type numbers 0..5 used in InstantiateAnimals.
	/// </summary>
	public enum ImpostersClasses
	{
		Grass1,
		Grass2,
		Bush,
		Tree1,
		Tree2,
		Tree3,
		Tree4,
		
		Elephant,
		Rhinoceros,
		Hippopotamus,
		Zebra,
		Giraffe,
		Antelope,
		
		Car,
		
		Count
	}
	
	#endregion
	
	#region Cars
	
	/// <summary>
	/// Main.Car[0] is the player's car. CarControl, CarVisuals and CarSound look up their entry by
	/// CarNumber, and CarVisuals steers Brake[0] and Brake[1] and spins all four Tire entries.
	/// </summary>
	public class CarClass
	{
		public Transform cTransform;
		
		public Transform[] Wheel = new Transform[4];
		public Transform[] Brake = new Transform[4];
		public Transform[] Tire = new Transform[4];
		
		public Transform CarBody;
		
		public List<CarWheel> cCarWheel;
		
		public Rigidbody cRigidbody;
		
		public Transform shadow;
		public Mesh shadowMesh;
		public Vector3[] shadowMeshVertices;
		
		public CarControl cControl;
		public CarVisuals cVisuals;
		public CarSound cSound;
		
		public float TheSpeed;
		
		public bool cExternalInput;
		
		public float CarTargetPositionY;
		
		public Vector3 CarNextRaceHeightedSplinePoint;
		
		public int lastNearestTreeNumber = -1;
		public int lastNearestBushNumber = -1;
		
		public int lastNearestAnimalNumber = -1;
		
		public Transform TreeCollider;
		public MeshCollider TreeMeshCollider;
		
		public Transform AnimalCollider;
		public MeshCollider AnimalMeshCollider;
		
		public float TurboBoostTime;
		/// <summary>
		/// CarControl multiplies its target speed by this. With baseSpeed 50 and motorForceFactor
		/// 1, a boost of 1.5 raises the target from 50 to 75.
		/// </summary>
		public float TurboBoost = 1.0f;
		
		public float Speed;
		
		/// <summary>
		/// Both checkpoint counters start at −1, and Session's show prints them as they are.
		/// </summary>
		public int CarNextCheckPoint = -1;
		public Transform CarNextCheckPointTransform;
		public int CarPassedCheckPointsCount = -1;
		public float CarPassedCheckPointsLength = 0.0f;
		
		public Vector3 AdditionalPosition;
		
		public float minForce = 2.5f;
		public float multiplier = 0.2f;
		
		public float deformRadius = 0.5f;
		public float deformRadiusSqr;
		
		public float deformNoise = 0.03f;
		
		public float maxDeformSqr;
		public float maxDeform = 0.2f;
		
		public List<MeshFilter> DeformMeshes = new List<MeshFilter>();
		public List<MeshCollider> DeformColliders = new List<MeshCollider>();
		
		public List<Vector3[]> m_meshData = new List<Vector3[]>();
		public List<Vector3[]> m_colliderData = new List<Vector3[]>();
	}
	
	#endregion
	
	#region MenuScreens
	
	/// <summary>
	/// Main.CurrentScreen holds one of these and Session prints it. Count is last, so its value
	/// equals the number of screens.
	/// </summary>
	public enum MenuScreens
	{
		MainMenu,
		Info,
		CarChoosing,
		RaceChoosing,
		Pause,
		RaceStart,
		RaceStartTimer,
		RaceGo,
		Race,
		RaceFinish,
		Count
	}
	
	#endregion
}
